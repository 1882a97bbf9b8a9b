/*
 * Option sets for view categories, process and search scopes, join ends, tool commands,
 * duplication kinds and per-item outcomes, with the fixed labels and messages of a view-filter
 * dialog that has copy and remove tabs.
 */
namespace App.Sorting
{
    internal enum ViewCategory
    {
        Views,
        Sheets,
        Legends,
        DraftingViews,
        Schedules,
        ThreeDViews,
        Sections,
        Elevations,
        FloorPlans,
        CeilingPlans,
        AllSupported
    }

    /// <summary>
    /// ProcessScope and SearchScope order their members differently, and only CurrentView shares
    /// the value 1, so converting between them must go by name, not by integer cast.
    /// </summary>
    internal enum ProcessScope
    {
        EntireProject,
        CurrentView,
        SelectedElements
    }

    internal enum SearchScope
    {
        SelectedElements,
        CurrentView,
        WholeProject
    }

    internal enum JoinEnd
    {
        Start,
        End,
        Both
    }

    /// <summary>
    /// None is zero, so an unset command field means no tool is chosen.
    /// </summary>
    internal enum ToolCommand
    {
        None,
        Family,
        ViewFilter,
        Duplicate,
        ResetView,
        Elevation,
        Translate,
        EndJoin,
        AutoTypeMark,
        AutoNumbering,
        BatchRename,
        AutoJoin,
        AutoUnjoin,
        About,
        License,
        AutoWall,
        PurgeParams,
        FloorSplit
    }

    internal enum DuplicateOption
    {
        /// <summary>
        /// The first three members duplicate a view; the last three create sheets.
        /// </summary>
        ViewDuplicate,
        ViewWithDetailing,
        ViewAsDependent,
        EmptySheet,
        SheetWithViews,
        SheetWithViewsDetailing
    }

    internal enum ItemStatus
    {
        /// <summary>
        /// Ready is zero, so an item given no outcome yet reads as Ready.
        /// </summary>
        Ready,
        Success,
        Skipped,
        ReadOnly,
        NotSupported,
        Failed
    }

    /// <summary>
    /// Being const, these texts are copied into each caller at compile time, so changing one needs
    /// those callers rebuilt.
    /// </summary>
    internal static class ViewFilterText
    {
        public const string Title = "View Filters";
        public const string CopyTab = "Copy Filter";
        public const string RemoveTab = "Remove Filter";
        public const string SourceViewType = "Source View Type:";
        public const string SourceView = "Source View:";
        public const string FiltersToCopy = "Filters to Copy:";
        public const string TargetViewType = "Target View Type:";
        public const string TargetViews = "Target Views:";
        public const string Search = "Search Views:";
        public const string SelectAll = "Select All";
        public const string DeselectAll = "Deselect All";
        public const string InvertSelection = "Invert Selection";
        public const string SelectedViews = "Selected Views";
        public const string CopyFilter = "Copy Filter";
        public const string Close = "Close";
        public const string ViewType = "View Type:";
        public const string View = "View:";
        public const string FiltersInView = "Filters in View:";
        public const string RemoveFilter = "Remove Filter";
        /// <summary>
        /// Delete Filter goes beyond Remove Filter: as ConfirmDelete warns, it takes the filter off
        /// every view and deletes it from the project.
        /// </summary>
        public const string DeleteFilter = "Delete Filter";
        public const string ConfirmDeleteTitle = "Confirm Delete Filter";
        public const string ConfirmDelete = "Selected filters will be removed from all views and permanently deleted from the project. Continue?";
        public const string NoSelection = "Please select data to process.";
        public const string Copied = "Copied";
        public const string Removed = "Removed";
        public const string Deleted = "Deleted";
    }
}
