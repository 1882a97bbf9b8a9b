/*
 * Defines a bindable entry for a category export list, holding a selection flag, a name and a
 * parameter count. Each setter stores the value and raises PropertyChanged only when the value
 * actually differs, so bound WPF controls refresh without redundant notifications.
 */
using System.ComponentModel;

namespace CYSAREX
{
    /// <summary>
    /// Data model for a category in the Parameter Purger export list.
    /// </summary>
    public class FamilyCategoryExportItem : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing fields are written only through the property setters, so every change to them is
        /// announced.
        /// </summary>
        private bool _isSelected;
        private string _name;
        private int _count;

        public bool IsSelected
        {
            get => _isSelected;
            set { if (_isSelected != value) { _isSelected = value; OnPropertyChanged("IsSelected"); } }
        }

        public string Name
        {
            get => _name;
            set { if (_name != value) { _name = value; OnPropertyChanged("Name"); } }
        }

        public int Count
        {
            get => _count;
            // CountFormatted has no setter of its own and reads _count, so it is announced here
            // too; setting Count from 3 to 5 makes bound text show "5 parameters".
            set { if (_count != value) { _count = value; OnPropertyChanged("Count"); OnPropertyChanged("CountFormatted"); } }
        }

        public string CountFormatted => $"{_count} parameters";

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string prop)
        {
            // The null-conditional call means a change with no subscribers does nothing.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(prop));
        }
    }
}
