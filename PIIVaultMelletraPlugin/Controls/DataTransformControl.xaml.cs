/*
 * Provides the WPF editor for the transform plugin, with one grid of schema columns (dgColumnList)
 * and one of vault parameters (dgVault). Cell edits, row edits, selection changes, checkbox ticks
 * and combo box changes all lead to SaveChanges. SaveChanges copies both grids' item lists into
 * the shared _VaultConfigurationModel and serializes that model with Json.NET. It then hands the
 * JSON and a schema column to the view model, which stores them as the host's transform properties
 * for the matching job column.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using Newtonsoft.Json;
using PIIVaultMelletraPlugin.Models;
using PluginUtil;
using WorkbenchPlugin.Views.Plugin.v5;
using WorkbenchPlugin.Views.Plugin.v5.DataTransform;
using Console = System.Console;

namespace PIIVaultMelletraPlugin.Controls
{
    /// <summary>
    /// Interaction logic for DataTransformControl.xaml
    /// </summary>
    public partial class DataTransformControl : IWorkbenchDataTransformPluginEditor, INotifyPropertyChanged
    {
        private readonly DataTransformControlViewModel _viewModel;
        /// <summary>
        /// Holds both grids' lists between saves, and every save serializes it whole.
        /// </summary>
        private VaultConfigurationModel _VaultConfigurationModel  = new VaultConfigurationModel();
        /// <summary>
        /// Its name is what the view model looks up among the job schema columns. When no column
        /// has the name "Default", the view model takes the first column.
        /// </summary>
        private SchemaColumnModel _mostRecentSchemaColumn = new SchemaColumnModel() {  ColumnName = "Default" };
        public event EventHandler<string> TransformPropertiesChanging;
        public event PropertyChangedEventHandler PropertyChanged;

        public DataTransformControl(DataTransformControlViewModel viewModel)
        {
            InitializeComponent();
            DataContext = _viewModel = viewModel;
        }

        protected virtual void OnTransformPropertiesChanging(string eventArg)
        {
        }

        /// <summary>
        /// this method must return the UI 
        /// that will be shown in the "Edit Workbench Plugin" window 
        /// </summary>
        /// <returns></returns>
        public FrameworkElement GetWpfControl()
        {
            return this;
        }

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void TransformPropertiesSaved()
        {
        }

        private void ComboBox_SourceChanged(object sender, SourceChangedEventArgs e)
        {

        }

        private void DataGrid_RowEditEnding(object sender, DataGridRowEditEndingEventArgs e)
        {
            // Queues the save on the dispatcher rather than running it now, because at
            // RowEditEnding the edited values have not yet been committed to the bound items.
            Dispatcher.InvokeAsync(() => SaveChanges());
        }

        private void SetSchemaColumns()
        {
            // The cast throws if the grid's ItemsSource is any type other than
            // List<SchemaColumnModel>.
            _VaultConfigurationModel.SchemaColumns = (List<SchemaColumnModel>)dgColumnList.ItemsSource;
        }

        private void SetParameters()
        {
            _VaultConfigurationModel.VaultParameters = (List<PiiVaultParameterModel>)dgVault.ItemsSource;
        }

        private string GetVaultParametersJson()
        {
            return JsonConvert.SerializeObject(_VaultConfigurationModel);
        }

        /// <summary>
        /// Both lists must be copied in before serializing, so the JSON reflects the grids' current
        /// contents. The method returns true in every case.
        /// </summary>
        private bool SaveChanges()
        {
            SetSchemaColumns();
            SetParameters();
            _viewModel.SavePropertyChanges(_mostRecentSchemaColumn, GetVaultParametersJson());

            return true;
        }

        private void dgColumnList_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            SaveChanges();
        }

        private void dgVault_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            // Deferred for the same reason as the row edit: the cell's new value reaches its item
            // only after CellEditEnding returns.
            Dispatcher.InvokeAsync(() => SaveChanges());

        }

        private void dgColumnList_CurrentCellChanged(object sender, EventArgs e)
        {

        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            SaveChanges();
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SaveChanges();
        }
    }



}
