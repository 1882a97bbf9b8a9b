/*
 * Scope and category choices, plus a contract that composes one string from a parameter value with
 * a prefix and a suffix.
 */
namespace App.Translation
{
    internal enum ScopeSelection
    {
        CurrentView,
        SelectedElements,
        ByCategory,
        WholeProject
    }

    internal enum CategorySelection
    {
        TextNotes,
        Rooms,
        Areas,
        Views,
        Sheets,
        Legends,
        DraftingViews,
        Materials,
        Schedules,
        ProjectInformation,
        TextParameters,
        AllSupported
    }

    internal interface IStringComposer
    {
        /// <summary>
        /// Implementations decide how the three parts are joined; nothing here fixes their order.
        /// </summary>
        string Compose(string parameterValue, string prefix, string suffix);
    }
}
