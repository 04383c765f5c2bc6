/*
 * WPF editor the host shows for the data provider's vault settings; the view model passed in
 * becomes the binding source. A save is queued on the dispatcher when a grid row edit ends or a
 * parameter field loses focus. The save wraps the grid rows in a VaultConfigurationModel,
 * serializes it to JSON and hands the string to the view model. The grid's ItemsSource must be a
 * List of PiiVaultParameterModel for that step to work.
 */
using PIIVaultMelletraPlugin.Models;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Packaging;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using WorkbenchPlugin.Views.Plugin.v5.DataProvider;

namespace PIIVaultMelletraPlugin.Controls
{
    public partial class DataProviderControl : UserControl, INotifyPropertyChanged, IWorkbenchDataProviderPluginEditor
    {
        private readonly DataProviderControlViewModel _viewModel;
        public event PropertyChangedEventHandler PropertyChanged;
        public DataProviderControl(DataProviderControlViewModel viewModel)
        {
            InitializeComponent();

            DataContext = _viewModel = viewModel;
        }

        public string DataProviderDescription => "MelletraPlugin1 description";


        public System.Windows.FrameworkElement GetWpfControl() // Required by IWorkbenchDataProviderPluginEditor
        {
            // Return your main plugin control
            return this;
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void dgVault_RowEditEnding(object sender, DataGridRowEditEndingEventArgs e)
        {            
            // Queued rather than run inside the handler, so the save runs only after this event
            // has finished.
            Dispatcher.InvokeAsync(() => SaveChanges());
        }

        public void ProviderPropertiesSaved()
        {
        }

        private void VaultParm_LostFocusEvent(object sender, RoutedEventArgs e)
        {
            Dispatcher.InvokeAsync(() => SaveChanges());
        }
        private void SaveChanges()
        {
            Task.Delay(100);
            // Only VaultParameters is filled, so SchemaColumns is written as null in the saved
            // JSON.
            string json = Newtonsoft.Json.JsonConvert.SerializeObject(new VaultConfigurationModel { VaultParameters = (List<PiiVaultParameterModel>)dgVault.ItemsSource});
            _viewModel.SavePropertyChanges(json);
        }
    }
}
