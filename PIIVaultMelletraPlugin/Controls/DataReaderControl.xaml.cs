using PluginUtil;
using WorkbenchPlugin.Views.Plugin.v5;
using WorkbenchPlugin.Views.Plugin.v5.DataProvider;
using WorkbenchPlugin.Views.Plugin.v5.DataReader;

namespace PIIVaultMelletraPlugin.Controls
{
    /// <summary>
    /// Interaction logic for DataReaderControl.xaml
    /// </summary>
    public partial class DataReaderControl : IWorkbenchDataReaderPluginEditor
    {
        private readonly DataReaderControlViewModel ViewModel;

        public DataReaderControl(DataReaderControlViewModel viewModel)
        {
            InitializeComponent();
            // The view model is kept both as DataContext for bindings and as a field.
            DataContext = ViewModel = viewModel;
        }

        /// <summary>
        /// this method must return the UI 
        /// that will be shown in the "Edit Workbench Plugin" window 
        /// </summary>
        /// <returns></returns>
        public System.Windows.FrameworkElement GetWpfControl()
        {
            // The control itself is the UI returned to the host.
            return this;
        }

        /// <summary>
        /// Does nothing; the reader view model loads its properties when it is constructed.
        /// </summary>
        public void LoadReaderProperties()
        {
        }

        public void ReaderPropertiesSaved()
        {
        }
    }
}
