/*
 * Data passed between the view, filter, duplication and wall-import tools and their services: the
 * duplication options and report, the list entries of the view-filter window (a view, a view type
 * with its count, a named element id), the case-insensitive name order of the rename lists, and
 * the settings of one CAD wall import.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace App.Sorting
{
    /// <summary>
    /// Counts for one duplication run; Messages is created with the report and has no setter, so
    /// callers add to it rather than replace it.
    /// </summary>
    internal class DuplicateReport
    {
        public int Created { get; set; }
        public int Skipped { get; set; }
        public int Failed { get; set; }
        public List<string> Messages { get; } = new List<string>();
        public string LogPath { get; set; }
    }

    internal class DuplicateOptions
    {
        /// <summary>
        /// A read-only reference to a list made with the options; callers fill it with Add.
        /// </summary>
        public List<ElementId> SelectedIds { get; } = new List<ElementId>();
        public DuplicateOption Method { get; set; }
        public int NumberOfCopies { get; set; }
        public string Prefix { get; set; }
        public string Suffix { get; set; }
        public string Find { get; set; }
        public string Replace { get; set; }
        public bool AutoNumber { get; set; }
        public int AutoNumberStart { get; set; }
    }

    internal class ViewEntry
    {
        public View View { get; }
        public string TypeName { get; }

        /// <summary>
        /// The view must not be null, since its ViewType is read here.
        /// </summary>
        public ViewEntry(View view)
        {
            View = view;
            TypeName = ViewFilterForm.GetViewTypeLabel(view.ViewType);
        }

        /// <summary>
        /// List text is the bracketed type label followed by the view name.
        /// </summary>
        public override string ToString()
        {
            return "[" + TypeName + "] " + View.Name;
        }
    }

    internal class ViewSummary
    {
        public string Label { get; }
        public ViewType? ViewType { get; }
        public int Count { get; }

        /// <summary>
        /// ViewType is nullable, so a summary can exist with no view type.
        /// </summary>
        public ViewSummary(string label, ViewType? viewType, int count)
        {
            Label = label;
            ViewType = viewType;
            Count = count;
        }

        public override string ToString()
        {
            // A label "Walls" with a count of 3 shows as "Walls (3)".
            return Label + " (" + Count + ")";
        }
    }

    internal class ElementIdName
    {
        public ElementId Id { get; }
        public string Name { get; }

        public ElementIdName(ElementId id, string name)
        {
            Id = id;
            Name = name;
        }

        public override string ToString()
        {
            // Returns only the name, so lists that call ToString show it without the id.
            return Name;
        }
    }

    internal class CaseInsensitiveComparer : IComparer<string>
    {
        public int Compare(string x, string y)
        {
            // Compares in the current culture and ignores case, so "abc" and "ABC" return 0, and
            // the order can change with the user's culture.
            return string.Compare(x, y, StringComparison.CurrentCultureIgnoreCase);
        }
    }

    public class WallImportSettings
    {
        public ImportInstance CadInstance { get; set; }
        public string SelectedLayer { get; set; }
        public WallType BaseWallType { get; set; }
        public Level BaseLevel { get; set; }
        /// <summary>
        /// When walls are created, millimetre values are divided by 304.8, and an
        /// UnconnectedHeightMm of 100 or less becomes 3000 mm.
        /// </summary>
        public double BaseOffsetMm { get; set; }
        public bool IsUnconnected { get; set; }
        /// <summary>
        /// Read only when IsUnconnected is false, and TopOffsetMm is applied only in that case.
        /// </summary>
        public Level TopLevel { get; set; }
        public double UnconnectedHeightMm { get; set; }
        public double TopOffsetMm { get; set; }
        public bool AutoDetectThickness { get; set; }
        /// <summary>
        /// This and FilterShortLines set the minimum pair gap (60 mm, otherwise 20 mm) and the
        /// minimum centreline length (300 mm, otherwise 0.1 ft).
        /// </summary>
        public bool FilterPlasterLines { get; set; }
        public bool FilterShortLines { get; set; }
        public bool MergeCollinearLines { get; set; }
        public bool AutoJoinElements { get; set; }
        /// <summary>
        /// Cast to int when it is written to the wall's location-line parameter.
        /// </summary>
        public WallLocationLine LocationLine { get; set; }
    }
}
