/*
 * Appends a vault-issued identifier to each row of a Workbench job and overwrites configured
 * personal-data columns with a fixed marker. The host calls Initialize, then ExecuteDataTransform
 * once per row. The first row runs TransformRunOnce, which loads column roles and vault
 * parameters, ensures a PolyAnonymous-Id output column and obtains a token into a new HttpService.
 * Whenever the key changes, BuildProfile maps the row's values by column role into a profile
 * request and rebuilds the redaction list, and GetPolyId sends that request, retrying once with a
 * fresh token. GetMelletraTransformEditor builds the configuration editor from saved properties or
 * from the job's columns.
 */
using System;
using System.AddIn;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using WorkbenchPlugin.Views.Plugin.v5;
using WorkbenchPlugin.Views.Plugin.v5.DataTransform;
using PIIVaultMelletraPlugin.Models;
using PIIVaultMelletraPlugin.Helpers;
using PluginUtil;
using System.Text.Json;
using System.Threading.Tasks;
using System.ComponentModel;

namespace PIIVaultMelletraPlugin
{
    [AddIn("PIIVault Transform", Publisher = "Sellator", Description = "PIIVault Transform Workbench Plugin", Version = "1.0.0.0")]
    public class DataTransform : IWorkbenchDataTransformPlugin
    {
        /// <summary>
        /// Reported to the host through requiresSchemaUpdate. It is true after a completed setup
        /// and false on every later row.
        /// </summary>
        private bool _schemaChanged;
        private PiiVaultEnvironment _environment;
        private HttpService _httpService;
        /// <summary>
        /// The job's column list. TransformRunOnce and Initialize store the host's list object
        /// directly, and setup may add the output column to that same object.
        /// </summary>
        private IList<IWorkbenchPluginColumn> _originalExecutionSchema;
        /// <summary>
        /// Column roles from the saved configuration, in the same order as the row's values, so
        /// BuildProfile uses a role's position as its row index. It stays null until
        /// TransformRunOnce finds a configuration.
        /// </summary>
        private IList<SchemaColumnModel> _originalTransformProperties;
        /// <summary>
        /// Only ever incremented, so the one-time setup runs once for the lifetime of a transform
        /// object.
        /// </summary>
        private int _rowCount;
        /// <summary>
        /// Remains 0 until TransformRunOnce finds exactly one key column.
        /// </summary>
        private int _schemaIdColIndex;
        private IWorkbenchHost _callbackHost;
        /// <summary>
        /// Set only when TransformRunOnce creates the output column. The editor's view model
        /// receives this value, so it is null there if the editor opens before any row has run.
        /// </summary>
        private IWorkbenchPluginColumn _transformColumn;
        /// <summary>
        /// The single configured key column, or null when there are zero or several.
        /// </summary>
        private SchemaColumnModel _schemaIdCol;
        /// <summary>
        /// The identifier from the latest lookup. It is appended to every row, including rows that
        /// reuse the previous key, and becomes null when both attempts fail.
        /// </summary>
        private string polyId;
        public PIIType pIIType;

        /// <summary>
        /// Row positions to overwrite with the redaction marker. BuildProfile replaces the list,
        /// and RedactPii applies it to every row, lookup or not.
        /// </summary>
        private List<int> _redactedColumnIndexes = new List<int>();
        public enum OrderStatus
        {
            None,
            New,
            Processing,
            Shipped,
            Received
        }
        public List<string> DataTypes { get; set; }
        public IList<IWorkbenchPluginColumn> ExecutionSchema
        {
            get { return _originalExecutionSchema; }
            // Stores a copy, so later changes to the caller's list do not reach this transform.
            // The getter, by contrast, returns the internal list itself.
            set { _originalExecutionSchema = new List<IWorkbenchPluginColumn>(value); }
        }

        public PiiVaultEnvironment Environment
        {
            get { return _environment; }
            set { _environment = value; }
            
        }

        public string Name
        {
            get
            {
                return "PIIVault-Transform";
            }
        }

        /// <summary>
        /// Vault parameters from the configuration, filled by TransformRunOnce. GetEnvironment
        /// reads them by position.
        /// </summary>
        private  List<PiiVaultParameterModel> _vaultParameters=new List<PiiVaultParameterModel>();
        /// <summary>
        /// Holds the token from the last GetToken call, or null after a failed one. The retry in
        /// GetPolyId builds its own token and does not update this field.
        /// </summary>
        public string _token;
        private List<Task> taskList = new List<Task>();
        public void ApplyJobChanges(IList<IWorkbenchJobChange> jobChanges)
        {
            LogEvent(LogMessageType.Info, "*** PIIVault Plugin ApplyJobChanges() called");
        }



        public void Dispose()
        {
            
        }

        public void Cancel()
        {
            LogEvent(LogMessageType.Info, "*** PIIVault Plugin Cancel() called");
        }

        /// <summary>
        /// Called once per row. The first call loads the configuration, adds the output column and
        /// fetches a token; later calls reuse that state. The returned row always gains one
        /// trailing value, the identifier, which may be null when the vault lookup failed or the
        /// configuration has no single key column.
        /// </summary>
        public IList<object> ExecuteDataTransform(IList<object> rowData, out bool requiresSchemaUpdate)
        {
            _rowCount++;
            if (_rowCount==1)
            {
                TransformRunOnce(taskList);
                
            }
            else
            {
                // Later rows report no schema change, so the host is asked to update the schema at
                // most once.
                _schemaChanged = false;
            }

            requiresSchemaUpdate = _schemaChanged;

            string ptId=rowData[_schemaIdColIndex]?.ToString();

            // The vault is called only when the key differs from the previous row's key, so rows
            // sorted by the key column reuse polyId. Unsorted data with repeated keys causes one
            // call per change of key. Without a configuration there is nothing to build or redact.
            if (_originalTransformProperties != null && rowData[_schemaIdColIndex]?.ToString() != _lastId)
            {
                
               // BuildProfile also rebuilds _redactedColumnIndexes, so the redaction list is
               // refreshed only on rows that reach this branch. Rows with a repeated key reuse the
               // list from the last lookup.
               var ProfileRq = BuildProfile(rowData);
                // Only a configuration with exactly one key column (_schemaIdCol) is looked up;
                // otherwise the key would be read from the wrong column and polyId stays null.
                if (_schemaIdCol != null)
                {
                    // The call blocks here so that polyId is set before the row is returned. The
                    // identifier is then read from the field, not from the task result.
                    var tsk2 = GetPolyId(ProfileRq);
                    var tl = new List<Task>();
                    tl.Add(tsk2);
                    Task.WaitAll(tl.ToArray());
                }
                // The key is recorded even when the lookup failed or was skipped. Following rows
                // with the same key therefore keep a null identifier instead of retrying.
                _lastId = ProfileRq.SourceSystemKey;
     
            }
            // Redaction happens after BuildProfile has read the original values. The identifier is
            // then appended last, matching the position where setup places the PolyAnonymous-Id
            // column.
            RedactPii(rowData);
            rowData.Add(polyId);

            return rowData;

        }

        /// <summary>
        /// Overwrites values in place in the caller's row list, writing the same marker text
        /// whatever the column's data type.
        /// </summary>
        private void RedactPii(IList<object> rowData)
        {
            foreach (int c in _redactedColumnIndexes)
            {
                rowData[c] = "<Redacted>";
            }
        }

        /// <summary>
        /// Key of the row that last reached the lookup branch, compared as text with each new row's
        /// key.
        /// </summary>
        private string _lastId = "";
        /// <summary>
        /// Makes up to two PUT calls to api/profiles/GetPolyId. If the first fails, it requests a
        /// new token from the current parameters and replaces _httpService only if that succeeds.
        /// Otherwise the second call repeats on the old service. Both outcomes also set polyId.
        /// </summary>
        private async Task<string> GetPolyId(ProfileRequestModel.Profile profile)
        {

           
            var response = await _httpService.PutAsync<ProfileResponseModel.Datum> ("api/profiles/GetPolyId", profile);
            if (response.Success)
            {
                var data = response.Data;
                polyId = data.PolyId.ToString();
                return polyId;
            }
            else
            {
                var Env = GetEnvironment();
                var tkn = new TokenModel();
                var th = new TokenHelper(tkn);
                var tsk= th.GetTokenAsync(Env, _httpService);
                var tl = new List<Task>();
                tl.Add(tsk);
                // The token task is waited on synchronously, so the second PUT starts only after
                // the token attempt has ended.
                Task.WaitAll(tl.ToArray());
                if (th.tokenSet)
                    _httpService = new HttpService(tkn.Token, Env);
            }
            response = await _httpService.PutAsync<ProfileResponseModel.Datum>("api/profiles/GetPolyId", profile);
            if (response.Success)
            {
                polyId = response.Data.PolyId.ToString();
                return polyId;
            }

            // This message reads response.Error.Status, so a failed response must carry an Error
            // object here. The failure is logged at Info level.
            LogEvent(LogMessageType.Info, "*** PIIVault Plugin GetPolyId FAILED to obtain Poly-Id for: " + profile.SourceSystemKey +
                " error was: " + response.Error.Status);
            polyId = null;
            return null;
        }

        /// <summary>
        /// Walks the configured roles in order, reads the row value at each role's position, and
        /// fills the profile while rebuilding the redaction list from the IsRedacted flags. Roles
        /// with no matching case add nothing and are never redacted. Example: roles [Unique Key to
        /// Individual, First Name (redacted), Last Name] on the row [42, Ann, Lee] give key "42",
        /// first name Ann, last name Lee, and the redaction list [1].
        /// </summary>
        private ProfileRequestModel.Profile BuildProfile(IList<object> rowData)
        {

            var profile = new ProfileRequestModel.Profile();

            string phoneNumber = null;
            string emailAddress = null;

            string streetAddress1 = null;
            string streetAddress2 = null;
            string streetAddress3 = null;
            string streetAddress4 = null;
            string postalCode = null;
            string state = null;
            string city = null;
            string county = null;
            string country = null;

            List<string> keyTypes = new List<string>();
            List<string> keyValues = new List<string>();

            _redactedColumnIndexes = new List<int>();
            // Starts at -1 and is incremented first, so the first role maps to row index 0.
            int i = -1;
            int j = 0;
            bool foundMainId = false;

            foreach (var piiCol in _originalTransformProperties)
            {
                i++;
                switch (piiCol.ColumnType)
                {
                    // With several key columns the last one's value becomes the key, but
                    // ExecuteDataTransform then skips the vault call.
                    case "Unique Key to Individual":
                        profile.SourceSystemKey = rowData[i]?.ToString();
                        foundMainId = true;
                        if (piiCol.IsRedacted)
                            _redactedColumnIndexes.Add(i);
                        break;
                    case "First Name":
                        profile.FirstName = rowData[i]?.ToString();
                        if (piiCol.IsRedacted)
                            _redactedColumnIndexes.Add(i);
                        j++;
                        break;
                    case "Middle Name":
                        profile.MiddleName = rowData[i]?.ToString();
                        if (piiCol.IsRedacted)
                            _redactedColumnIndexes.Add(i);
                        j++;
                        break;
                    case "Last Name":
                        profile.LastName = rowData[i]?.ToString();
                        if (piiCol.IsRedacted)
                            _redactedColumnIndexes.Add(i);
                        j++;
                        break;
                    case "Date of Birth":
                        // Throws on a value DateTime.Parse cannot read, which fails the whole row; a
                        // null value leaves the date unset.
                        if (rowData[i] != null)
                            profile.DateOfBirth = DateTime.Parse(rowData[i].ToString());
                        if (piiCol.IsRedacted)
                            _redactedColumnIndexes.Add(i);
                        j++;
                        break;
                    case "Gender":
                        profile.Gender = rowData[i]?.ToString();
                        if (piiCol.IsRedacted)
                            _redactedColumnIndexes.Add(i);
                        j++;
                        break;
                    case "Phone Number":
                        phoneNumber = rowData[i]?.ToString();
                        if (piiCol.IsRedacted)
                            _redactedColumnIndexes.Add(i);
                        j++;
                        break;
                    case "Phone Type (Home/Cell/Work)":
                        var PhoneType = rowData[i]?.ToString();
                        if (piiCol.IsRedacted)
                            _redactedColumnIndexes.Add(i);
                        j++;
                        break;
                    case "Email Address":
                        emailAddress = rowData[i]?.ToString();
                        if (piiCol.IsRedacted)
                            _redactedColumnIndexes.Add(i);
                        j++;
                        break;
                    case "Type of Address":
                        string AddressType = rowData[i]?.ToString();
                        if (piiCol.IsRedacted)
                            _redactedColumnIndexes.Add(i);
                        j++;
                        break;
                    case "Address Line 1":
                        streetAddress1 = rowData[i]?.ToString();
                        if (piiCol.IsRedacted)
                            _redactedColumnIndexes.Add(i);
                        j++;
                        break;
                    case "Address Line 2":
                        streetAddress2 = rowData[i]?.ToString();
                        if (piiCol.IsRedacted)
                            _redactedColumnIndexes.Add(i);
                        j++;
                        break;
                    case "Address Line 3":
                        streetAddress3 = rowData[i]?.ToString();
                        if (piiCol.IsRedacted)
                            _redactedColumnIndexes.Add(i);
                        j++;
                        break;
                    case "Address Line 4":
                        streetAddress4 = rowData[i]?.ToString();
                        if (piiCol.IsRedacted)
                            _redactedColumnIndexes.Add(i);
                        j++;
                        break;
                    case "City":
                        city = rowData[i]?.ToString();
                        if (piiCol.IsRedacted)
                            _redactedColumnIndexes.Add(i);
                        j++;
                        break;
                    case "State / State Code":
                        state = rowData[i]?.ToString();
                        if (piiCol.IsRedacted)
                            _redactedColumnIndexes.Add(i);
                        j++;
                        break;
                    case "Post / Zip Code":
                        postalCode = rowData[i]?.ToString();
                        if (piiCol.IsRedacted)
                            _redactedColumnIndexes.Add(i);
                        j++;
                        break;
                    case "County":
                        county = rowData[i]?.ToString();
                        if (piiCol.IsRedacted)
                            _redactedColumnIndexes.Add(i);
                        j++;
                        break;
                    case "Country":
                        country = rowData[i]?.ToString();
                        if (piiCol.IsRedacted)
                            _redactedColumnIndexes.Add(i);
                        j++;
                        break;
                    // Key types and key values are collected separately in column order and paired
                    // by position after the loop.
                    case "Additional Key Type (SSN/DL#/Etc.)":
                        keyTypes.Add(rowData[i]?.ToString());
                        if (piiCol.IsRedacted)
                            _redactedColumnIndexes.Add(i);
                        j++;
                        break;
                    case "Additional Key Value":
                        keyValues.Add(rowData[i]?.ToString());
                        if (piiCol.IsRedacted)
                            _redactedColumnIndexes.Add(i);
                        j++;
                        break;
                    default:
                        j++;
                        break;
                }


            }

            // Phones, emails, keys and an address are attached to the profile of the 'Unique Key to
            // Individual' column; the profile's lists start out null, so each is made here.
            if (foundMainId)
            {
                // One phone entry and one email entry are always sent, even when the row had no
                // such column; their fields then stay unset.
                var phone = new ProfileRequestModel.Phone();
                if (phoneNumber != null)
                    phone.PhoneNumber = phoneNumber;
                profile.Phones = new List<ProfileRequestModel.Phone> { phone };

                var email = new ProfileRequestModel.Email();
                if (emailAddress != null)
                    email.EmailAddress = emailAddress;
                profile.Emails = new List<ProfileRequestModel.Email> { email };

                profile.Keys = new List<ProfileRequestModel.Key>();
                // Key p takes the p-th value and, if one exists, the p-th type. Extra types with
                // no value are dropped. For example, values [A, B] with types [SSN] give the keys
                // (SSN, A) and (unset, B).
                int p = -1;
                foreach (var val in keyValues)
                {
                     p++;
                    ProfileRequestModel.Key key = new ProfileRequestModel.Key();
                    
                    key.KeyValue = val;
                    if (keyTypes.Count > p)
                         key.KeyType = keyTypes[p];
                    profile.Keys.Add(key);

                }
                // One address is likewise always sent, with only the parts the row supplied filled
                // in.
                var Address = new ProfileRequestModel.Address();
                if (streetAddress1 != null)
                    Address.StreetAddress1 = streetAddress1;
                if (streetAddress2 != null)
                    Address.StreetAddress2 = streetAddress2;
                if (streetAddress3 != null)
                    Address.StreetAddress3 = streetAddress3;
                if (streetAddress4 != null)
                    Address.StreetAddress4 = streetAddress4;
                if (city != null)
                    Address.City = city;
                if (state != null)
                    Address.StateCode = state;
                if (postalCode != null)
                    Address.PostalCode = postalCode;
                if (county != null)
                    Address.County = county;
                if (country != null)
                    Address.Country = country;
                profile.Addresses = new List<ProfileRequestModel.Address> { Address };
            }

            // Without a key-role column, the profile carries only name, birth date and gender, and
            // its lists stay null.
            return profile;
        }

        /// <summary>
        /// Saved transform properties supply the column roles and vault parameters. Otherwise every
        /// job column is listed with only its name set and redaction off, and three placeholder
        /// vault parameters are offered in URL, account id, API key order.
        /// </summary>
        public IWorkbenchDataTransformPluginEditor GetMelletraTransformEditor()
        {

            var transformEditor = new Controls.DataTransformControl(
                new Controls.DataTransformControlViewModel(_callbackHost, _transformColumn));


            var cols = _callbackHost.GetJobSchemaColumns();
            var props = new List<SchemaColumnModel>();
            var PiiColTypes = new List<PIIType>();
            var vp = new List<PiiVaultParameterModel>();

            transformEditor.dgColumnList.DataContext = PiiColTypes;

            var transformProps = _callbackHost.GetTransformProperties();
            // Here only a null reference counts as no saved properties; any other text goes to
            // Deserialize.
            if (transformProps != null)
            {
                var vConfig = PropertyHelper.Deserialize<VaultConfigurationModel>(transformProps);
                props = vConfig.SchemaColumns;
               
                
                vp = vConfig.VaultParameters;
            }
            else
            {
                foreach (var col in cols)
                {
                    var ProfileSchemaCol = new SchemaColumnModel();

                    ProfileSchemaCol.ColumnName = col.Name;
                    ProfileSchemaCol.IsRedacted = false;
                    props.Add(ProfileSchemaCol);
                }
                PiiVaultParameterModel p0 = new PiiVaultParameterModel() { VaultParameterName = "PII Vault URL", VaultParameterValue = "https://<servername>:<port number>" };
                vp.Add(p0);
                PiiVaultParameterModel p1 = new PiiVaultParameterModel() { VaultParameterName = "PII Vault Account Id", VaultParameterValue = "<vault account id>" };
                vp.Add(p1);
                PiiVaultParameterModel p2 = new PiiVaultParameterModel() { VaultParameterName = "PII Vault API Key", VaultParameterValue = "<vault API key>" };
                vp.Add(p2);
           }

            transformEditor.dgColumnList.DataContext = props;
            transformEditor.dgVault.DataContext = vp;
            return transformEditor;
        }

        /// <summary>
        /// One-time setup for the first row: loads the configuration, checks that exactly one key
        /// column exists, adds the output column if it is missing, and fetches a token. If the
        /// configuration is null it returns early, and the rows come back with a null identifier.
        /// </summary>
        private void TransformRunOnce(List<Task> taskList)
        {

            // Re-reads the job's columns, so the output-column check below sees the current
            // schema.
            _originalExecutionSchema = _callbackHost.GetJobSchemaColumns();
            var vConfig = PropertyHelper.Deserialize<VaultConfigurationModel>(_callbackHost.GetTransformProperties());
            if (vConfig == null)
                return;
            _vaultParameters = vConfig.VaultParameters;
            _originalTransformProperties = vConfig.SchemaColumns;

            LogEvent(LogMessageType.Info, "*************************************** PII Vault **************************************");
            LogEvent(LogMessageType.Info, "** For best performance, ORDER BY your data on the schema column defined as 'Unique Key to Individual' **");
            LogEvent(LogMessageType.Info, "*************************************** PII Vault **************************************");
            var count = -1;
           


            try
            {
                // Wrapped so that a null column list counts as -1 and lands in the error branch
                // instead of throwing.
                count = _originalTransformProperties.Count(item => item.ColumnType == "Unique Key to Individual");
            }
            catch (Exception e)
            {
                count = -1;
            }

            // Setup continues in this case: the output column and token are still set up, but
            // _schemaIdCol stays null, so no row is looked up.
            if (count != 1)
            {
                LogEvent(LogMessageType.Error, "!!! PII Vault requires one, and ONLY one column, to be defined a 'Unique Key to Individual'. Cannot anonymize data !!!");
                // The modal box halts the run until the user dismisses it.
                System.Windows.MessageBox.Show("PII Vault requires one, and ONLY one column, to be defined a 'Unique Key to Individual'. Cannot anonymize data", "Error in PII Vault Configuration");

            }
            else
            {

                // The cast requires SchemaColumns to be a List. IndexOf gives the key column's
                // position, which is also its index in the row.
                var ltProps = (List<SchemaColumnModel>)_originalTransformProperties;
                _schemaIdCol = ltProps.Find(item => item.ColumnType == "Unique Key to Individual");
                _schemaIdColIndex = ltProps.IndexOf(_schemaIdCol);

            }
            var lCount = _originalExecutionSchema.Count;

            // The output column is expected to be last, matching ExecuteDataTransform, which
            // appends the identifier as the final value.
            if (_originalExecutionSchema[lCount - 1].Name != "PolyAnonymous-Id")
            {
                // Both ids get fresh GUIDs on each run. The column is a string output field named
                // PolyAnonymous-Id for both source and destination.
                var tCol = new WorkbenchPluginColumn
                {
                    ColumnId = Guid.NewGuid().ToString(),
                    ColumnType = WorkbenchPlugin.Views.Plugin.v5.ColumnType.OutputField,
                    DestinationColumn = "PolyAnonymous-Id",
                    Include = true,
                    Metadata = new WorkbenchPluginColumnMetadata { Encrypted = false },
                    Name = "PolyAnonymous-Id",
                    SourceColumn = "PolyAnonymous-Id",
                    TransformId = Guid.NewGuid().ToString(),
                    Type = DataType.String
                };
                _transformColumn = tCol;
            
                _originalExecutionSchema.Add(tCol);
                _schemaChanged = true;
            }
            else
                _schemaChanged = false;


            var environment = GetEnvironment();
            // This first service carries no token; GetToken replaces it with one that does when a
            // token is obtained.
            _httpService = new HttpService(environment);

            GetToken(environment);
            // Set again here so the first row always reports a schema change, even when the output
            // column already existed.
            _schemaChanged = true;

        }

        /// <summary>
        /// Reads parameters by position: 0 is the URL, 1 the account id, 2 the API key. The list
        /// needs at least two entries for the check and three once it passes. The fields are filled
        /// only when the account id parses as a GUID; otherwise, and for a null list, an empty
        /// environment is returned.
        /// </summary>
        private PiiVaultEnvironment GetEnvironment()
        {
            if (_vaultParameters == null)
                return new PiiVaultEnvironment();

            var retVal = new PiiVaultEnvironment();
            if (Guid.TryParse(_vaultParameters[1].VaultParameterValue, out Guid testGuid))
            {
                retVal.BaseApiUrl = _vaultParameters[0].VaultParameterValue;
                retVal.AccountId = Guid.Parse(_vaultParameters[1].VaultParameterValue);
                retVal.ApiKey = _vaultParameters[2].VaultParameterValue;
            }
            return retVal;
        }

        public IWorkbenchPluginColumn GetSchemaColumnModel(string colName)
        {
            // First throws InvalidOperationException when no column has the given name.
            return _originalExecutionSchema.First(item => item.Name == colName);
        }

        public SchemaColumnModel GetSchemaPiiColumn(string colName)
        {
            // This reads the configuration, which is null before the first row has run setup.
            return _originalTransformProperties.First(item => item.ColumnName == colName);
        }

        public IList<SchemaColumnModel> GetSchemaPiiColumns()
        {
            return _originalTransformProperties;
        }


        private void LogCounts(string location)
        {
        }

        public void Initialize(IWorkbenchHost hostObj, IWorkbenchPluginColumn transformColumn)
        {

            // Stores the host and its current column list. The configuration is not read until the
            // first row.
            _callbackHost = hostObj;
            _originalExecutionSchema = _callbackHost.GetJobSchemaColumns();
            return;

        }

        public void TransformRemoved()
        {

        }



        #region Host Callback Helpers

        private void LogEvent(LogMessageType logMessageType, string message, Exception ex = null)
        {
            // Every log call depends on Initialize having set the host.
            _callbackHost.LogEvent(logMessageType, message, ex);
        }
        #endregion


        /// <summary>
        /// Blocks until the token request finishes. On success it stores the token and swaps in an
        /// HttpService that carries it. On failure it clears _token, logs an error and shows a
        /// modal box, and the existing tokenless service stays in use. The return value reports
        /// whether a token was set.
        /// </summary>
        private bool GetToken(PiiVaultEnvironment environment)
        {
            var tkn = new TokenModel();

            var th = new TokenHelper(tkn);
            var taskList = new List<Task>();
            var t = th.GetTokenAsync(environment, _httpService);
            taskList.Add(t);
           
            Task.WaitAll(taskList.ToArray());
        
            if (th.tokenSet)
            {
                _token = tkn.Token;
                _httpService = new HttpService(_token,environment);
            }
            else
            {
                _token = null;
                LogEvent(LogMessageType.Error, "PIIVault could not obtain security token");
                System.Windows.MessageBox.Show("Could not access the PII Vault to obtain security token. Please verify PII Vault URL, Account Id and API Key", "Cannot connect to PII Vault");
            }
            return th.tokenSet;
        }

     }
}
