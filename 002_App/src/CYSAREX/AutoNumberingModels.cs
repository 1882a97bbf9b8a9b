/*
 * Holds the data of the numbering tool: a category offered in the picker, a target parameter
 * that can be ticked, one element and parameter pair with its view position and old and new
 * values, and the options read from the window. TargetParameterItem raises PropertyChanged when
 * its tick changes; ElementId, OldValue and ParameterName are read-only views the preview grid
 * binds to.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Autodesk.Revit.DB;

namespace CYSAREX
{
    public class NumberingCategoryItem
    {
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string GroupName { get; set; }
        public int ElementCount { get; set; }
        public string DefaultPrefix { get; set; }
        public ElementId Id { get; set; }
        public BuiltInCategory BuiltInCat { get; set; }
        public long CategoryIdInteger => RevitIdUtils.Value(Id);
    }

    public class TargetParameterItem : INotifyPropertyChanged
    {
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public bool IsTypeParameter { get; set; }
        public bool IsReadOnly { get; set; }
        public StorageType StorageType { get; set; }
        public BuiltInParameter BuiltInParam { get; set; }
        public string ScopeLabel => IsTypeParameter ? "Type" : "Instance";

        private bool _isSelected;
        public bool IsSelected { get => _isSelected; set { _isSelected = value; OnPropertyChanged("IsSelected"); } }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
    }

    public class AutoNumberingWorkItem
    {
        public Element Element { get; set; }
        public ElementType ElementType { get; set; }
        public string CategoryName { get; set; }
        public string ElementName { get; set; }
        public string TargetParameterName { get; set; }
        public bool IsTypeParam { get; set; }
        public string CurrentValue { get; set; }
        public double ViewX { get; set; }
        public double ViewY { get; set; }
        public TargetParameterItem ParamDefinition { get; set; }
        public string Status { get; set; }
        public int Index { get; set; }
        public string NewValue { get; set; }

        public long ElementId => Element == null ? -1L : RevitIdUtils.Value(Element.Id);
        public string OldValue => CurrentValue;
        public string ParameterName => TargetParameterName;
    }

    public class AutoNumberingOptions
    {
        public NumberingCategoryItem Category { get; set; }
        public AutoNumberingScope Scope { get; set; }
        public AutoNumberingSortMethod SortMethod { get; set; }
        public List<TargetParameterItem> TargetParameters { get; set; }
        public string Prefix { get; set; }
        public string Suffix { get; set; }
        public int StartNumber { get; set; }
        public int Increment { get; set; }
        public string FormatString { get; set; }
        public bool SkipExisting { get; set; }
    }
}
