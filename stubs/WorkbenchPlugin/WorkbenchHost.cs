// Stand-in for the Melletra Workbench host's plug-in contract (WorkbenchPlugin.Views.Plugin.v5).
// The host itself can't be had here; this holds only what the PII Vault plug-in names and what
// the host calls on it.
using System;
using System.Collections.Generic;

namespace WorkbenchPlugin.Views.Plugin.v5
{
    public enum LogMessageType
    {
        Info,
        Error
    }

    public enum ColumnType
    {
        OutputField
    }

    public enum DataType
    {
        String
    }

    /// <summary>
    /// What the host offers a plug-in: its stored properties, the job's columns and its log.
    /// </summary>
    public interface IWorkbenchHost
    {
        string GetProviderProperties();
        void SetProviderProperties(string properties);
        string GetReaderProperties();
        void SetReaderProperties(string properties);
        string GetTransformProperties();
        void SetTransformProperties(string properties, IWorkbenchPluginColumn transformColumn);
        IList<IWorkbenchPluginColumn> GetJobSchemaColumns();
        void LogEvent(LogMessageType logMessageType, string message, Exception exception);
    }

    public interface IWorkbenchJobChange
    {
    }

    public interface IWorkbenchPluginColumn
    {
        string Name { get; }
    }

    public class WorkbenchPluginColumn : IWorkbenchPluginColumn
    {
        public string ColumnId { get; set; }
        public ColumnType ColumnType { get; set; }
        public string DestinationColumn { get; set; }
        public bool Include { get; set; }
        public WorkbenchPluginColumnMetadata Metadata { get; set; }
        public string Name { get; set; }
        public string SourceColumn { get; set; }
        public string TransformId { get; set; }
        public DataType Type { get; set; }
    }

    public class WorkbenchPluginColumnMetadata
    {
        public bool Encrypted { get; set; }
    }

    public class WorkbenchPluginException : Exception
    {
        public WorkbenchPluginException(string message) : base(message)
        {
        }
    }
}
