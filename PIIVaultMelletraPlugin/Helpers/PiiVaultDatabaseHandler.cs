/*
 * Loads the PII Vault match list and serves it to the reader one row at a time. ExecuteQuery first
 * reads the vault parameters from the host's provider properties. It then builds an environment
 * from them, logs in for a token and fetches /api/match into a five-column DataTable. MoveNext and
 * GetRowData walk that table with a shared position counter. A failed login or fetch is only
 * logged, with a message box for the login, and no rows are counted, so MoveNext reports none.
 */
using PIIVaultMelletraPlugin.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows.Interop;
using WorkbenchPlugin.Views.Plugin.v5;
using WorkbenchPlugin.Views.Plugin.v5.DataProvider;

namespace PIIVaultMelletraPlugin.Helpers
{
    public class PiiVaultDatabaseHandler : IWorkbenchDataProviderPluginDatabaseHandler
    {
        //common fields
        private IWorkbenchHost _callbackHost;
        /// <summary>
        /// Counts rows added to the table; it is only ever incremented, and MoveNext compares the
        /// read position against it.
        /// </summary>
        private int _totalRecordCount;
        /// <summary>
        /// Index of the next row GetRowData returns, advanced by one on each call.
        /// </summary>
        private int _retrievedRecordCount;
        private HttpService _httpService;
        /// <summary>
        /// Set by login: the token on success, null on failure.
        /// </summary>
        public string _token;
        public int ColumnCount => 5;
        public string Driver { get; set; }
        public string Name => "PII Vault Database Handler";
        public string Version => "1.0.0";
        public string Database => "PII Vault API";

        DataTable _dataTable;

        /// <summary>
        /// Read by position in GetEnvironment: base URL, account id, then API key. Replaced from
        /// the provider properties at query time when any were saved.
        /// </summary>
        private List<PiiVaultParameterModel> _vaultParameters = new List<PiiVaultParameterModel>();

        public PiiVaultDatabaseHandler(IWorkbenchHost hostObj, List<PiiVaultParameterModel> vaultParameters)
        {
            _callbackHost = hostObj;
            _vaultParameters = vaultParameters;
        }

        public void Close()
        {
            
        }

        public void ExecuteQuery(string query, int timeout)
        {
            // Blocks until the table is loaded, so the host's MoveNext and GetRowData right after
            // see the rows, and a failure reaches the host instead of ending the process.
            Task.WaitAll(new List<Task> { GetVaultParameters() }.ToArray());
            // Runs only after the parameters are loaded, since the environment is built from them.
            Task.WaitAll(new List<Task> { GetMatchingTableAsync() }.ToArray());
        }

        private async Task GetVaultParameters()
        {
            var providerProperties = _callbackHost.GetProviderProperties();
            // The host may return null or the literal text null when nothing was saved; in that
            // case the parameters given to the constructor stay in use.
            if (providerProperties != null && providerProperties != "null")
            {
                var vaultConfiguration = PluginUtil.PropertyHelper.Deserialize<VaultConfigurationModel>(providerProperties);
                _vaultParameters = vaultConfiguration.VaultParameters;
            }
        }

        private async Task GetMatchingTableAsync()
        {
            var environment = GetEnvironment();
            _httpService = new HttpService(environment);
            // Without a token the match call is not sent; GetTokenAsync has shown why.
            if (!await GetTokenAsync(environment))
                return;

            var response = await _httpService.GetAsync<List<MatchedProfileModel>>("/api/match");
            if (response.Success)
            {
                // A new table replaces any earlier one. Its column names differ from those
                // GetColumnName reports, but rows are read by position, so only the column order
                // matters.
                _dataTable = new DataTable();
                _dataTable.Columns.Add("Poly-Match Id");
                _dataTable.Columns.Add("Poly-Anonymous Id1");
                _dataTable.Columns.Add("Poly-Anonymous Id2");
                _dataTable.Columns.Add("MatchedByProcess");
                _dataTable.Columns.Add("ConfidenceLevel");
                foreach (var row in response.Data)
                {
                    DataRow dr = _dataTable.NewRow();
                    dr["Poly-Match Id"] = row.MatchId;
                    dr["Poly-Anonymous Id1"] = row.ProfileId1;
                    dr["Poly-Anonymous Id2"] = row.ProfileId2;
                    dr["MatchedByProcess"] = row.MatchedByProcess;
                    dr["ConfidenceLevel"] = row.ConfidenceLevel;
                    _dataTable.Rows.Add(dr);
                    _totalRecordCount++;
                }

            }
            else
                _callbackHost.LogEvent(LogMessageType.Error, "PIIVault could not read the matches: " + response.Error.Message, null);
        }

        public string GetColumnName(int index)
        {
            // Fixed names by position, in the same order as the reader's header list; any other
            // index gives UnknownColumn.
            switch (index)
            {
                case 0:
                    return "MatchId";
                case 1:
                    return "PolyId1";
                case 2:
                    return "PolyId2";
                case 3:
                    return "MatchedByProcess";
                case 4:
                    return "ConfidenceLevel";
                default: return "UnknownColumn";
            }
        }

        public List<object> GetRowData()
        {
            List<object> row = new List<object>();
            // Values are read by column position and turned into strings, so the GUIDs and the
            // confidence number arrive as text, for example a ConfidenceLevel of 90 becomes "90".
            // Call this only after MoveNext returned true, or the index runs past the last row.
            var matchId = _dataTable.Rows[_retrievedRecordCount].ItemArray[0].ToString();
            var polyId1 = _dataTable.Rows[_retrievedRecordCount].ItemArray[1].ToString();
            var polyId2 = _dataTable.Rows[_retrievedRecordCount].ItemArray[2].ToString();
            var matchedBy = _dataTable.Rows[_retrievedRecordCount].ItemArray[3].ToString();
            var confidence = _dataTable.Rows[_retrievedRecordCount].ItemArray[4].ToString();

            row.Add(matchId);
            row.Add(polyId1);
            row.Add(polyId2);
            row.Add(matchedBy);
            row.Add(confidence);
            _retrievedRecordCount++;
            return row;
        }

        public bool MoveNext()
        {
            // Does not advance: with 3 rows loaded it returns true at positions 0, 1 and 2 and
            // false once three rows have been read.
            return _retrievedRecordCount < _totalRecordCount;
        }

        private async Task<bool> GetTokenAsync(PiiVaultEnvironment environment)
        {
            var tokenModel = new TokenModel();
            var tokenHelper = new TokenHelper(tokenModel);

            // Blocks until the login task finishes, so tokenSet and the token model are filled
            // before they are read below.
            Task.WaitAll(new List<Task>
            {
                tokenHelper.GetTokenAsync(environment, _httpService),
            }.ToArray());

            if (tokenHelper.tokenSet)
            {
                _token = tokenModel.Token;
                // The match call after this uses this client, which is built with the token.
                _httpService = new HttpService(_token, environment);
            }
            else //we could not get the token, probably a bad URL
            {
                _token = null;
                _callbackHost.LogEvent(LogMessageType.Error, "PIIVault could not obtain security token", null);
                System.Windows.MessageBox.Show("Could not access the PII Vault to obtain security token. Please verify PII Vault URL, Account Id and API Key", "Cannot connect to PII Vault");
            }

            return tokenHelper.tokenSet;
        }
        private PiiVaultEnvironment GetEnvironment()
        {
            // With no parameters, every value in the environment keeps its default.
            if (_vaultParameters == null)
            {
                return new PiiVaultEnvironment();
            }

            var environment = new PiiVaultEnvironment();
            // The three values are copied only when the second entry parses as a GUID; otherwise
            // the environment keeps its defaults. At least three entries are expected.
            if (Guid.TryParse(_vaultParameters[1].VaultParameterValue, out Guid newGuid))
            {
                environment.BaseApiUrl = _vaultParameters[0].VaultParameterValue;
                environment.AccountId = Guid.Parse(_vaultParameters[1].VaultParameterValue);
                environment.ApiKey = _vaultParameters[2].VaultParameterValue;
            }

            return environment;
        }
    }
}
