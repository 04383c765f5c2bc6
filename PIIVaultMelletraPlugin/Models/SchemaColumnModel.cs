/*
 * Describes one schema column for a bound grid: a name, a type and a redaction flag. ColumnType
 * and IsRedacted raise PropertyChanged on every set, even with an unchanged value, so bound
 * controls refresh. ColumnName does not notify, so a change to it after binding does not reach the
 * view.
 */
using System.ComponentModel;

namespace PIIVaultMelletraPlugin.Models
{
    /// <summary>
    /// Schema Columns for Identifiability Creation
    /// </summary>
    public class SchemaColumnModel : INotifyPropertyChanged
    {
        string _columnType;
        bool _isRedacted;
        public string ColumnName { get; set; }
        public string ColumnType
        {
            get
            {
                return _columnType;
            }
            set
            {
                _columnType = value;
                OnPropertyChanged("ColumnType");
            }
        }
        public bool IsRedacted
        {
            get
            {
                return _isRedacted;
            }

            set
            {
                _isRedacted = value;
                OnPropertyChanged("IsRedacted");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
