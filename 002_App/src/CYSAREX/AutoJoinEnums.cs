/*
 * Category, scope and starting-mode choices for joining or unjoining elements; AutoJoin is zero,
 * so it is the default starting mode.
 */
namespace CYSAREX
{
    public enum JoinCategory
    {
        StructuralFraming,
        Walls,
        Floors,
        StructuralColumns,
        StructuralFoundation,
        Roofs,
        Ceilings,
        Stairs,
        Columns
    }

    public enum AutoJoinScopeMode
    {
        ActiveView,
        SelectedElements,
        EntireProject,
    }

    public enum AutoJoinInitialMode
    {
        AutoJoin,
        BatchUnjoin,
    }
}
