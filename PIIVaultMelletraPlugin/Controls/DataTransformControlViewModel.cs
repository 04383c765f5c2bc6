using System;
using System.Linq;
using PIIVaultMelletraPlugin.Models;
using PluginUtil;
using WorkbenchPlugin.Views.Plugin.v5;

namespace PIIVaultMelletraPlugin.Controls
{
    public class DataTransformControlViewModel : BaseViewModel
    {
        private readonly IWorkbenchHost _callbackHost;
        private readonly IWorkbenchPluginColumn _transformColumn;


        public DataTransformControlViewModel(IWorkbenchHost callbackHost,
            IWorkbenchPluginColumn transformColumn)
        {
            _callbackHost = callbackHost;
            _transformColumn = transformColumn;

            // Kept as the final step of construction.
            _callbackHost.GetTransformProperties(); //Include As Last Step

        }

        private string _columnName;
        public string ColumnName
        {
            get => _columnName;
            set
            {
                Set(nameof(ColumnName), ref _columnName, value);
                SavePropertyChanges();
            }
        }
        private SchemaColumnModel _schemaColumn;

        private void SavePropertyChanges()
        {
            // Nothing in this class assigns _schemaColumn, and Serialize gives null for null, so
            // this writes null as the transform properties.
            _callbackHost.SetTransformProperties(_schemaColumn.Serialize(), _transformColumn);
        }


        public void SavePropertyChanges(SchemaColumnModel schemaColumn, string json)
        {
            // The job schema column of that name, or the first one when none has it.
            var transformColumn = GetSchemaColumn(schemaColumn.ColumnName);
            _callbackHost.SetTransformProperties(json, transformColumn);
            // Re-reads the transform properties after each write.
            _callbackHost.GetTransformProperties();
        }

        private void LogEvent(LogMessageType logMessageType, string message, Exception ex = null)
        {
            _callbackHost.LogEvent(logMessageType, message, ex);
        }
        private IWorkbenchPluginColumn GetSchemaColumn(string colName)
        {
            IWorkbenchPluginColumn schemaColumn;
            var source = _callbackHost.GetJobSchemaColumns();

            try
            {
                // First throws when no column has that name; the fallback then takes the first
                // column, and on an empty schema it throws as well.
                schemaColumn = source.First(item => item.Name == colName);
            }
            catch (Exception)
            {
                schemaColumn = source[0];

            }

            return schemaColumn;
        }

    }
}
