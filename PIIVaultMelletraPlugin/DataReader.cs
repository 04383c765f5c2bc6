/*
 * Reader plugin the host loads to stream PII Vault match rows. Initialize keeps the host and data
 * provider and takes the provider's database handler. Open runs the query through that handler.
 * The host then pairs MoveNext with GetRowData to pull one row at a time, each a list of five
 * values in the order of the fixed header list. Every data call goes through the handler, so
 * Initialize must run first; the editor it builds gets the same host and provider.
 */
using PIIVaultMelletraPlugin.Controls;
using System;
using System.AddIn;
using System.Collections.Generic;
using System.Linq;
using WorkbenchPlugin.Views.Plugin.v5;
using WorkbenchPlugin.Views.Plugin.v5.DataProvider;
using WorkbenchPlugin.Views.Plugin.v5.DataReader;

namespace PIIVaultMelletraPlugin
{
    [AddIn("PIIVault Reader",
    Publisher = "Sellator",
    Description = "PIIVault Reader Workbench Plugin",
    Version = "1.0.0.0")]
    public class DataReader : IWorkbenchDataReaderPlugin
    {
        private IWorkbenchHost _callbackHost;
        private bool _cancelRequested;
        private IWorkbenchDataProviderPlugin _dataProvider;
        private MyDataReaderProperties _properties;
        private int _currentRowIndex = -1;
        /// <summary>
        /// Header names returned by GetHeaders; their order matches the position of each value in
        /// the rows the handler returns.
        /// </summary>
        private List<string> _headers = new List<string>()
                {
                        "MatchId", "PolyId1", "PolyId2", "MatchedByProcess", "ConfidenceLevel"
                };
        private List<SortedList<string, object>> _rowData;
        public IWorkbenchDataReaderPluginExecutionCharacteristics ExecutionCharacteristics => null;

        public string Name => "PIIVaultMelletraPlugin";

        public byte[] NavigationImage => null;

        public string RecommendedDataSetType => "other";

        public bool Requires32Bit => false;

        public bool RequiresInteractiveSession => false;

        public string SupportedSourceTypes => "DbConnection";

        private IWorkbenchDataProviderPluginDatabaseHandler _handler;

        public void ApplyJobChanges(IList<IWorkbenchJobChange> jobChanges)
        {
        }

        public void Cancel()
        {
            _cancelRequested = true;
        }

        public void Dispose()
        {
            _dataProvider = null;
        }

        public IWorkbenchDataReaderPluginBulkEditor GetBulkEditor()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// this is where we would build our control for entering custom connection details ot the plugin (non-DB account), choose object to read from, etc.
        /// </summary>
        /// <returns></returns>
        public IWorkbenchDataReaderPluginEditor GetDataReaderEditor()
        {
            // this is kind of like the DataProviderControl class, except we're building the UI for a data reader (a specific query command, table/object name, etc.), instead of building the UI for the data provider (server/username/password)
            LogEvent(LogMessageType.Info, "GetDataReader called");
            return new DataReaderControl(new DataReaderControlViewModel(_callbackHost, _dataProvider));
        }

        public IList<string> GetHeaders()
        {
            LogEvent(LogMessageType.Info, "GetHeaders called");
            return _headers;
        }

        public List<object> GetRowData()
        {
            // Each call consumes one row from the handler, so call it only after MoveNext has
            // returned true.
            var result = _handler.GetRowData();

            //Create SortedList so Melletra can receive it   
            var sortedList = new SortedList<string, object>();

            for ( int i = 0; i < _headers.Count; i++ ) 
            {
                sortedList.Add(_headers[i], result[i]);
            }

            return result;
        }

        public void Initialize(IWorkbenchHost workbenchHost, IWorkbenchDataProviderPlugin dataProvider)
        {
            _callbackHost = workbenchHost;
            _dataProvider = dataProvider;
            // The handler is fetched once here and used by Open, MoveNext and GetRowData, so
            // calling any of them before Initialize fails on a null handler.
            _handler = _dataProvider.GetDatabaseResultHandler();
        }

        public bool MoveNext()
        {
            // True while the handler still has unread rows; this call does not advance, GetRowData
            // does.
            return _handler.MoveNext();
        }

        public void Open()
        {
            _rowData = new List<SortedList<string, object>>();

            // The handler ignores the query text and timeout and loads every match, blocking until
            // the load is done.
            _handler.ExecuteQuery("", 0);
        }

        public String PerformBulkActions(string properties)
        {
            throw new NotSupportedException();
        }

        public IWorkbenchDataReaderPluginValidationResult ValidateProviderSettings()
        {
            return null;
        }

        private void LogEvent(LogMessageType logMessageType, string message, Exception ex = null)
        {
            // Routes messages to the host log, so it also needs Initialize to have set the host.
            _callbackHost.LogEvent(logMessageType, message, ex);
        }
    }
}
