// Does what the Melletra Workbench host does with the PII Vault plug-in, and no more: keeps the
// plug-in's properties, sets them as the editors save them, runs the transform over a few rows,
// then reads the vault's matches through the provider and reader. The plug-in classes are created
// directly, as there is no add-in discovery here.
using System;
using System.Collections.Generic;
using PIIVaultMelletraPlugin;
using PIIVaultMelletraPlugin.Models;
using PluginUtil;
using WorkbenchPlugin.Views.Plugin.v5;

namespace HostExample
{
    /// <summary>
    /// Holds the three property strings in public fields, so each getter returns null until the
    /// program or a setter fills it. The plug-ins read and write their settings only through these
    /// members.
    /// </summary>
    internal class ExampleHost : IWorkbenchHost
    {
        public string ProviderProperties;
        public string ReaderProperties;
        public string TransformProperties;
        public List<IWorkbenchPluginColumn> JobSchemaColumns = new List<IWorkbenchPluginColumn>();

        public string GetProviderProperties() => ProviderProperties;
        public void SetProviderProperties(string properties) => ProviderProperties = properties;
        public string GetReaderProperties() => ReaderProperties;
        public void SetReaderProperties(string properties) => ReaderProperties = properties;
        public string GetTransformProperties() => TransformProperties;
        /// <summary>
        /// The column argument is dropped, so one transform string serves every column it is saved
        /// for.
        /// </summary>
        public void SetTransformProperties(string properties, IWorkbenchPluginColumn transformColumn) => TransformProperties = properties;
        public IList<IWorkbenchPluginColumn> GetJobSchemaColumns() => JobSchemaColumns;

        public void LogEvent(LogMessageType logMessageType, string message, Exception exception)
        {
            // Only the exception's Message is appended, so its type and stack trace are not
            // printed.
            Console.WriteLine("[" + logMessageType + "] " + message + (exception == null ? "" : " " + exception.Message));
        }
    }

    internal static class Program
    {
        private static void Main(string[] args)
        {
            // Needs exactly the URL, account id and API key, in that order. Any other count prints
            // the usage and exits with code 2.
            if (args.Length != 3)
            {
                Console.Error.WriteLine("usage: HostExample.exe <PII Vault URL> <PII Vault Account Id> <PII Vault API Key>");
                Environment.ExitCode = 2;
                return;
            }

            // Each vault parameter is given by its display name, with its value taken from the
            // matching argument.
            var vaultParameters = new List<PiiVaultParameterModel>
            {
                new PiiVaultParameterModel { VaultParameterName = "PII Vault URL", VaultParameterValue = args[0] },
                new PiiVaultParameterModel { VaultParameterName = "PII Vault Account Id", VaultParameterValue = args[1] },
                new PiiVaultParameterModel { VaultParameterName = "PII Vault API Key", VaultParameterValue = args[2] }
            };
            // ColumnType holds description texts like those of PIIType. The values in each row
            // below follow this column order, and only GivenName is marked redacted.
            var schemaColumns = new List<SchemaColumnModel>
            {
                new SchemaColumnModel { ColumnName = "CustomerId", ColumnType = "Unique Key to Individual" },
                new SchemaColumnModel { ColumnName = "GivenName", ColumnType = "First Name", IsRedacted = true },
                new SchemaColumnModel { ColumnName = "FamilyName", ColumnType = "Last Name" },
                new SchemaColumnModel { ColumnName = "BirthDate", ColumnType = "Date of Birth" },
                new SchemaColumnModel { ColumnName = "Amount", ColumnType = "Non-PII Data Field" }
            };

            var host = new ExampleHost();
            // The host's job columns copy the schema column names one for one, in the same order.
            foreach (var column in schemaColumns)
            {
                host.JobSchemaColumns.Add(new WorkbenchPluginColumn { Name = column.ColumnName });
            }
            // Both property strings are in place before any plug-in is initialized with this host.
            // The transform gets the schema and the vault parameters, while the provider gets only
            // the vault parameters.
            host.TransformProperties = new VaultConfigurationModel { SchemaColumns = schemaColumns, VaultParameters = vaultParameters }.Serialize();
            host.ProviderProperties = new VaultConfigurationModel { VaultParameters = vaultParameters }.Serialize();

            var transform = new DataTransform();
            // No transform column is passed, as this host keeps one transform string for all
            // columns.
            transform.Initialize(host, null);
            // The first two rows differ only in the case of the given name, while the third
            // differs in every value.
            var rows = new List<List<object>>
            {
                new List<object> { "C-1", "Ann", "Lee", "1980-01-02", 10 },
                new List<object> { "C-2", "ann", "Lee", "1980-01-02", 20 },
                new List<object> { "C-3", "Bob", "Ray", "1975-05-06", 30 }
            };
            foreach (var row in rows)
            {
                var result = transform.ExecuteDataTransform(row, out var requiresSchemaUpdate);
                Console.WriteLine("row: " + string.Join(" | ", result) + "   requiresSchemaUpdate: " + requiresSchemaUpdate);
            }

            // The reader gets the provider, which was initialized from the same host, and it is
            // opened before its headers and rows are read.
            var provider = new DataProvider();
            provider.Initialize(host);
            var reader = new DataReader();
            reader.Initialize(host, provider);
            reader.Open();
            Console.WriteLine("match: " + string.Join(" | ", reader.GetHeaders()));
            // Prints one line per match until MoveNext returns false.
            while (reader.MoveNext())
            {
                Console.WriteLine("match: " + string.Join(" | ", reader.GetRowData()));
            }
        }
    }
}
