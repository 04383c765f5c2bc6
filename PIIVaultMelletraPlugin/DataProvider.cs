/*
 * Supplies a Workbench data-provider plugin whose only working data is the list of PII vault
 * connection parameters. The host calls Initialize first to hand over its callback object.
 * GetDataProviderEditor then reads the saved provider properties from that host, either
 * deserializes the parameter list or seeds placeholders, and binds the list to the editor grid.
 * GetDatabaseResultHandler passes the same host and the current list to the database handler.
 * Schema queries are refused.
 */
using System;
using System.AddIn;
using System.Collections.Generic;
using WorkbenchPlugin.Views.Plugin.v5;
using WorkbenchPlugin.Views.Plugin.v5.DataProvider;
using PluginUtil;
using PIIVaultMelletraPlugin.Models;
using PIIVaultMelletraPlugin.Helpers;

namespace PIIVaultMelletraPlugin
{
    [AddIn("PIIVault Provider", Publisher = "Sellator", Description = "PIIVault Provider Workbench Plugin", Version = "1.0.0.0")]
        public partial class DataProvider : IWorkbenchDataProviderPlugin
    {
            #region Fields
            /// <summary>
            /// Set only by Initialize. GetDataProviderEditor and GetDatabaseResultHandler both
            /// dereference it, so Initialize must run before either of them.
            /// </summary>
            private IWorkbenchHost _callbackHost;
            /// <summary>
            /// Starts empty. GetDataProviderEditor replaces it with the saved or placeholder list,
            /// and GetDatabaseResultHandler passes whichever list is current at the moment it is
            /// called.
            /// </summary>
            private  List<PiiVaultParameterModel> _vaultParameters=new List<PiiVaultParameterModel>();

            #endregion


            #region [ IWorkbenchPlugin Interface Implementation ]

            public bool RequiresVerification => false;
            public bool RequiresInteractiveSession => false;
            public bool SupportsFileWatcher => false;
            public bool AllowLocalFileCopy { get; set; }
            public bool SupportsHighBandwidthExecutionPipeline => false;
            public string Description => "PIIVault Provider";
            public string Name => "PIIVaultProvider";
            public string DataProviderType => "other";
            public bool Requires32Bit => false;
            public string ProviderSourceType => "DbConnection";


        public void ApplyJobChanges(IList<IWorkbenchJobChange> jobChanges)
        {
        }

            public void Cancel()
            {
                _cancelRequested = true;
            }

            public void Dispose()
            {
                
            }

            public IWorkbenchDataProviderPluginDatabaseHandler GetDatabaseResultHandler()
            {

            // A handler created before the editor has loaded anything receives the initial empty
            // list.
            return new Helpers.PiiVaultDatabaseHandler(_callbackHost,_vaultParameters);
            }

            public IWorkbenchDataProviderPluginEditor GetDataProviderEditor()
            {
            var DataEditor = new Controls.DataProviderControl(new Controls.DataProviderControlViewModel(_callbackHost));
            var props = _callbackHost.GetProviderProperties();
            // Both a null reference and the literal text "null" count as no saved properties and
            // lead to the placeholder list.
            if (props !=null && props !="null")
            {
                // The saved properties use the same configuration model as the transform, and only
                // its VaultParameters part is used here.
                var vConfig = PropertyHelper.Deserialize<VaultConfigurationModel>(props);
                _vaultParameters = vConfig.VaultParameters;
            }
            else
            {
                // The position-based order (URL, account id, API key) must match what consumers
                // read.
                _vaultParameters = new List<PiiVaultParameterModel>();
                PiiVaultParameterModel p0 = new PiiVaultParameterModel() { VaultParameterName = "PII Vault URL", VaultParameterValue = "https://<servername>:<port number>" };
                _vaultParameters.Add(p0);
                PiiVaultParameterModel p1 = new PiiVaultParameterModel() { VaultParameterName = "PII Vault Account Id", VaultParameterValue = "<vault account id>" };
                _vaultParameters.Add(p1);
                PiiVaultParameterModel p2 = new PiiVaultParameterModel() { VaultParameterName = "PII Vault API Key", VaultParameterValue = "<vault API key>" };
                _vaultParameters.Add(p2);
            }
            // The grid is bound after the list is chosen, so it shows either the saved values or
            // the three placeholders.
            DataEditor.dgVault.DataContext = _vaultParameters;
            return DataEditor;
        }

            public List<Dictionary<string, string>> GetSchema(string collection, string[] filters)
            {
                // This provider exposes no schema collections, so every call ends in this
                // exception, whatever the arguments.
                throw new WorkbenchPlugin.Views.Plugin.v5.WorkbenchPluginException(GetType().Name + " does not support GetSchema");
            }

            public void Initialize(IWorkbenchHost hostObj)
            {
                _callbackHost = hostObj;
            }

        #region [ Internal State ]
        private bool _cancelRequested;
        #endregion


        #endregion
    }
}
