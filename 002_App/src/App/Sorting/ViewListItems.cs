/*
 * Wraps view categories, duplication methods and Revit views as list entries whose ToString
 * returns the label to show, so a list control can display them while keeping the underlying
 * value. ViewListItem works out all its texts once, in its constructor: sheets use their sheet
 * number and name, and other views use their name and a type label. The texts are joined into
 * SearchText for filtering, and SortGroup orders the entries with sheets first at 0, then views by
 * type in steps of ten, and unlisted types last at 200.
 */
using System;
using System.Text.RegularExpressions;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using CYSAREX;

namespace App.Sorting
{
    /// <summary>
    /// Holds a ViewCategory together with its label; ToString returns the label unchanged, so the
    /// label is what a list shows.
    /// </summary>
    internal class CategoryItem
    {
        private readonly string _name;

        public ViewCategory Category { get; private set; }

        public CategoryItem(ViewCategory category, string name)
        {
            Category = category;
            _name = name;
        }

        public override string ToString()
        {
            return _name;
        }
    }

    /// <summary>
    /// Holds a DuplicateOption together with its label, so a chosen list entry gives back the
    /// option it shows.
    /// </summary>
    internal class MethodItem
    {
        private readonly string _name;

        public DuplicateOption Method { get; private set; }

        public MethodItem(DuplicateOption method, string name)
        {
            Method = method;
            _name = name;
        }

        public override string ToString()
        {
            return _name;
        }
    }

    internal class ViewListItem
    {
        public View View { get; private set; }
        public string PrimaryText { get; private set; }
        public string SecondaryText { get; private set; }
        public string TypeName { get; private set; }
        public string SearchText { get; private set; }
        public int SortGroup { get; private set; }

        /// <summary>
        /// All properties are set here and never change afterwards, because the setters are
        /// private.
        /// </summary>
        public ViewListItem(View view)
        {
            View = view;

            ViewSheet sheet = view as ViewSheet;
            if (sheet != null)
            {
                // A null number or name becomes an empty string, so the concatenation into
                // SearchText never meets null.
                PrimaryText = sheet.SheetNumber ?? string.Empty;
                SecondaryText = sheet.Name ?? string.Empty;
                TypeName = Resources.UiStrings.mb();
                // Group 0 is lower than every view group, so sheets sort before all views.
                SortGroup = 0;
            }
            else
            {
                PrimaryText = view.Name ?? string.Empty;
                TypeName = GetTypeName(view);
                // For views the type label is shown twice, once as SecondaryText and once as
                // TypeName, so it appears twice in SearchText.
                SecondaryText = TypeName;
                SortGroup = GetSortGroup(view);
            }

            // The three texts are joined with the FA() separator, and Trim removes outer
            // whitespace, for example when the texts are empty.
            SearchText = (PrimaryText + Resources.UiStrings.FA() + SecondaryText + Resources.UiStrings.FA() + TypeName).Trim();
        }

        public override string ToString()
        {
            ViewSheet sheet = View as ViewSheet;
            if (sheet != null)
            {
                // Reads SheetNumber and Name live from the sheet, unlike PrimaryText and
                // SecondaryText, which were captured at construction.
                return Resources.UiStrings.mC() + sheet.SheetNumber + Resources.UiStrings.mc() + sheet.Name;
            }

            return TypeName + Resources.UiStrings.mc() + View.Name;
        }

        /// <summary>
        /// Example: a ceiling plan returns 20, so it sorts after floor plans (10) and before
        /// sections (40); area plans and any other type fall through to 200.
        /// </summary>
        private static int GetSortGroup(View view)
        {
            if (view.ViewType == ViewType.FloorPlan) return 10;
            if (view.ViewType == ViewType.CeilingPlan) return 20;
            if (view.ViewType == ViewType.EngineeringPlan) return 30;
            if (view.ViewType == ViewType.Section) return 40;
            if (view.ViewType == ViewType.Elevation) return 50;
            if (view.ViewType == ViewType.Detail) return 60;
            if (view.ViewType == ViewType.ThreeD) return 70;
            if (view.ViewType == ViewType.Legend) return 80;
            if (view.ViewType == ViewType.DraftingView) return 90;
            // Checks both the class and the ViewType, so a schedule is matched whichever of the
            // two identifies it.
            if (view is ViewSchedule || view.ViewType == ViewType.Schedule) return 100;
            return 200;
        }

        private static string GetTypeName(View view)
        {
            // Tested before the plan types, so schedules always get the mD() label.
            if (view is ViewSchedule || view.ViewType == ViewType.Schedule)
                return Resources.UiStrings.mD();

            if (view.ViewType == ViewType.FloorPlan) return Resources.UiStrings.md();
            if (view.ViewType == ViewType.CeilingPlan) return Resources.UiStrings.mE();
            if (view.ViewType == ViewType.EngineeringPlan) return Resources.UiStrings.me();
            if (view.ViewType == ViewType.ThreeD) return Resources.UiStrings.mF();
            if (view.ViewType == ViewType.DraftingView) return Resources.UiStrings.mf();
            if (view.ViewType == ViewType.AreaPlan) return Resources.UiStrings.mG();
            // Any other type gets its enum name rewritten by the mg() pattern, with mH() as the
            // replacement.
            return Regex.Replace(view.ViewType.ToString(), Resources.UiStrings.mg(), Resources.UiStrings.mH());
        }
    }
}
