/*
 * Backs the data provider editor by holding a Filename with change notification and an apply
 * command. Running the command raises OnPropertiesUpdated, so a subscriber can build the property
 * JSON and pass it to SavePropertyChanges. That method writes the JSON to the host and then asks
 * the host for the provider properties.
 */
using System;
using PluginUtil;
using WorkbenchPlugin.Views.Plugin.v5;

namespace PIIVaultMelletraPlugin.Controls
{
    public class DataProviderControlViewModel : BaseViewModel
    {
        private readonly IWorkbenchHost _callbackHost;

        public DataProviderControlViewModel(IWorkbenchHost callbackHost)
        {
            _callbackHost = callbackHost;
        }

        public event EventHandler OnPropertiesUpdated;

        private string _filename;
        public string Filename
        {
            get => _filename;
            set => Set(nameof(Filename), ref _filename, value);
        }

        private RelayCommand _applyChangesCommand;
        /// <summary>
        /// Builds the command on first read and then returns that same instance, so a binding keeps
        /// a single command object.
        /// </summary>
        public RelayCommand ApplyChangesCommand =>
            _applyChangesCommand ?? (_applyChangesCommand = new RelayCommand(ExecuteApplyChangesCommand));

        private void ExecuteApplyChangesCommand()
        {
            OnPropertiesUpdated?.Invoke(this, EventArgs.Empty);
        }

        public void SavePropertyChanges(string json)
        {
            _callbackHost.SetProviderProperties(json);
            _callbackHost.GetProviderProperties();
        }
    }
}
