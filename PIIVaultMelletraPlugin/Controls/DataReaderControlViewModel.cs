/*
 * Backs the data reader editor by loading the reader properties from the host once, when it is
 * constructed, and exposing their RowCount. Every assignment to RowCount writes a new serialized
 * property object back to the host.
 */
using PluginUtil;
using WorkbenchPlugin.Views.Plugin.v5;
using WorkbenchPlugin.Views.Plugin.v5.DataProvider;

namespace PIIVaultMelletraPlugin.Controls
{
    public class DataReaderControlViewModel : BaseViewModel
    {
        private readonly IWorkbenchHost _callbackHost;


        public DataReaderControlViewModel(IWorkbenchHost callbackHost,
            IWorkbenchDataProviderPlugin dataProvider)
        {
            _callbackHost = callbackHost;

            var properties = PropertyHelper.Deserialize<MyDataReaderProperties>(_callbackHost.GetReaderProperties());
            // Assigns the field directly rather than the property, so loading the stored value
            // does not save it straight back.
            _rowCount = properties.RowCount;
        }

        
        private int _rowCount;
        public int RowCount
        {
            get => _rowCount;
            set
            {
                Set(nameof(RowCount), ref _rowCount, value);
                // Runs after every assignment, even when the value is unchanged, because it does
                // not depend on anything Set reports.
                SavePropertyChanges();
            }
        }

        private void SavePropertyChanges()
        {
            var properties = new MyDataReaderProperties
            {
                RowCount = _rowCount
            };
            _callbackHost.SetReaderProperties(properties.Serialize());
        }
    }
}
