/*
 * Checks that DataTransformControlViewModel.SavePropertyChanges passes the property text unchanged
 * to the host. It saves that text for the job column named by the given schema column, or for the
 * first job column when no name matches.
 */
using System;
using System.Collections.Generic;
using PIIVaultMelletraPlugin.Controls;
using PIIVaultMelletraPlugin.Models;
using WorkbenchPlugin.Views.Plugin.v5;
using Xunit;

namespace Tests
{
    public class TransformEditorTests
    {
        /// <summary>
        /// A fake host that keeps only the job columns, the transform text and the column that text
        /// was last saved for. Its provider and reader members return null or do nothing.
        /// </summary>
        private class Host : IWorkbenchHost
        {
            public readonly List<IWorkbenchPluginColumn> Columns = new List<IWorkbenchPluginColumn>();
            public string TransformProperties;
            public IWorkbenchPluginColumn SavedFor;

            public string GetProviderProperties() => null;
            public void SetProviderProperties(string properties) { }
            public string GetReaderProperties() => null;
            public void SetReaderProperties(string properties) { }
            public string GetTransformProperties() => TransformProperties;
            public IList<IWorkbenchPluginColumn> GetJobSchemaColumns() => Columns;
            public void LogEvent(LogMessageType logMessageType, string message, Exception exception) { }

            public void SetTransformProperties(string properties, IWorkbenchPluginColumn transformColumn)
            {
                TransformProperties = properties;
                SavedFor = transformColumn;
            }
        }

        [Fact]
        public void SaveGoesToTheNamedColumnOrElseTheFirst()
        {
            var host = new Host();
            host.Columns.Add(new WorkbenchPluginColumn { Name = "CustomerId" });
            host.Columns.Add(new WorkbenchPluginColumn { Name = "GivenName" });
            // The view model is built with no transform column.
            var viewModel = new DataTransformControlViewModel(host, null);

            viewModel.SavePropertyChanges(new SchemaColumnModel { ColumnName = "GivenName" }, "{\"SchemaColumns\":[]}");
            Assert.Equal("GivenName", host.SavedFor.Name);
            Assert.Equal("{\"SchemaColumns\":[]}", host.TransformProperties);

            // The editor saves for its "Default" column, which names no job column.
            viewModel.SavePropertyChanges(new SchemaColumnModel { ColumnName = "Default" }, "{}");
            // No job column is named Default, so the save lands on CustomerId, the first column
            // added.
            Assert.Equal("CustomerId", host.SavedFor.Name);
        }
    }
}
