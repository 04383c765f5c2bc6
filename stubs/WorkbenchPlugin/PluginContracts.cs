// Stand-in for the Melletra Workbench host's plug-in contract (WorkbenchPlugin.Views.Plugin.v5):
// the provider, reader and transform add-in views, with the members the host and the plug-in call.
using System.Collections.Generic;
using System.Windows;
using WorkbenchPlugin.Views.Plugin.v5.DataProvider;

namespace WorkbenchPlugin.Views.Plugin.v5.DataProvider
{
    public interface IWorkbenchDataProviderPlugin
    {
        void Initialize(IWorkbenchHost hostObj);
        IWorkbenchDataProviderPluginEditor GetDataProviderEditor();
        IWorkbenchDataProviderPluginDatabaseHandler GetDatabaseResultHandler();
    }

    public interface IWorkbenchDataProviderPluginDatabaseHandler
    {
        void ExecuteQuery(string query, int timeout);
        bool MoveNext();
        List<object> GetRowData();
    }

    public interface IWorkbenchDataProviderPluginEditor
    {
        FrameworkElement GetWpfControl();
    }
}

namespace WorkbenchPlugin.Views.Plugin.v5.DataReader
{
    public interface IWorkbenchDataReaderPlugin
    {
        void Initialize(IWorkbenchHost workbenchHost, IWorkbenchDataProviderPlugin dataProvider);
        IWorkbenchDataReaderPluginEditor GetDataReaderEditor();
        void Open();
        IList<string> GetHeaders();
        bool MoveNext();
        List<object> GetRowData();
    }

    public interface IWorkbenchDataReaderPluginEditor
    {
        FrameworkElement GetWpfControl();
    }

    public interface IWorkbenchDataReaderPluginBulkEditor
    {
    }

    public interface IWorkbenchDataReaderPluginExecutionCharacteristics
    {
    }

    public interface IWorkbenchDataReaderPluginValidationResult
    {
    }
}

namespace WorkbenchPlugin.Views.Plugin.v5.DataTransform
{
    public interface IWorkbenchDataTransformPlugin
    {
        void Initialize(IWorkbenchHost hostObj, IWorkbenchPluginColumn transformColumn);
        IWorkbenchDataTransformPluginEditor GetMelletraTransformEditor();
        IList<object> ExecuteDataTransform(IList<object> rowData, out bool requiresSchemaUpdate);
    }

    public interface IWorkbenchDataTransformPluginEditor
    {
        FrameworkElement GetWpfControl();
    }
}
