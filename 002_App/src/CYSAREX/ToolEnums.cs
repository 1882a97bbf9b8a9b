/*
 * Filters for parameter scope, kind and binding, with scope, rename target, sort order and
 * text-case choices for numbering and renaming; a second namespace adds report categories.
 */
namespace CYSAREX
{
    public enum ParameterScopeFilter
    {
        /// <summary>
        /// Explicit values fix the integers, so casts keep their meaning even if members are
        /// reordered.
        /// </summary>
        All = 0,
        InstanceOnly = 1,
        TypeOnly = 2
    }

    public enum ParameterTypeKind
    {
        All = 0,
        Project = 1,
        Shared = 2,
        Family = 3,
        Global = 4
    }

    /// <summary>
    /// Unlike ParameterTypeKind, Global is 3 here and Family is 4, so the two enums cannot be cast
    /// into each other.
    /// </summary>
    public enum ParameterBindingScope
    {
        All = 0,
        Instance = 1,
        Type = 2,
        Global = 3,
        Family = 4
    }

    public enum SelectionScope
    {
        ActiveView,
        EntireProject,
    }

    public enum GeneralRenameTarget
    {
        Families,
        FamilyTypes,
        Views,
        Levels,
        Grids,
        Rooms
    }

    public enum AutoNumberingSortMethod
    {
        LeftToRight,
        TopToBottom,
        LeftToRightTopToBottom,
        RightToLeft,
        BottomToTop,
        Zigzag
    }

    public enum AutoNumberingScope
    {
        CurrentView,
        EntireModel,
        SelectedElements
    }

    public enum TextCaseMode
    {
        /// <summary>
        /// None is zero, the value an unset case mode takes.
        /// </summary>
        None,
        UpperCase,
        LowerCase,
        TitleCase
    }
}

namespace App.Sorting
{
    internal enum ReportCategory
    {
        TextNotes,
        Tags,
        Annotation,
        Views,
        Sheets,
        RoomsSpaces,
        FamilyTypes,
        ParameterValues,
        FamilyNames,
        FamilyParametersAdvanced
    }
}
