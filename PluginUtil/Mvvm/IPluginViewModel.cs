namespace PluginUtil.Mvvm
{
    /// <summary>
    /// Implemented by every type PluginModelFactory emits; raises PropertyChanged for the named
    /// property.
    /// </summary>
    public interface IPluginViewModel
    {
        void RaisePropertyChanged(string propertyName);
    }
}
