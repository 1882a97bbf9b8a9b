/*
 * Holds one parameter row of the purge window and the outcome of a purge. ParameterPurgeItem
 * raises PropertyChanged when its tick changes, so the grid check boxes, the chip buttons and the
 * header check box that all set IsSelected show one selection state. ParameterPurgeResult carries
 * the counts, the deleted names and the error messages of one run.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Autodesk.Revit.DB;

namespace CYSAREX
{
    public class ParameterPurgeItem : INotifyPropertyChanged
    {
        public string Name { get; set; }
        public string GroupName { get; set; }
        public ParameterBindingScope BindingScope { get; set; }
        public ParameterTypeKind TypeKind { get; set; }
        public string DataTypeLabel { get; set; }
        public string BoundCategoriesDisplay { get; set; }
        public List<string> BoundCategories { get; set; }
        public FamilyParameter FamilyParam { get; set; }
        public Definition Definition { get; set; }
        public ElementId ParameterElementId { get; set; }
        public bool IsBuiltIn { get; set; }
        public bool IsDeletable { get; set; }

        private bool _isSelected;
        public bool IsSelected { get => _isSelected; set { _isSelected = value; OnPropertyChanged("IsSelected"); } }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
    }

    public class ParameterPurgeResult
    {
        public int TotalSelected { get; set; }
        public int DeletedCount { get; set; }
        public int FailedCount { get; set; }
        public List<string> ErrorMessages { get; } = new List<string>();
        public List<string> DeletedNames { get; } = new List<string>();
    }
}
