/*
 * Base for bindable view models: Set writes the new value into the caller's backing field by ref
 * and then raises PropertyChanged, even when the value did not change.
 */
using System.ComponentModel;

namespace PIIVaultMelletraPlugin.Controls
{
    public abstract class BaseViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void RaisePropertyChanged( string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected virtual void Set<T>(string propertyName, ref T propertyBacker, T newValue)
        {
            propertyBacker = newValue;
            RaisePropertyChanged(propertyName);
        }
    }
}
