/*
 * Defines the item shown in a list box, pairing a JoinCategory with a display label and a Revit
 * BuiltInCategory. ToString returns the label, so a ListBox without an item template shows it
 * directly.
 */
using Autodesk.Revit.DB;

namespace CYSAREX
{
    /// <summary>
    /// Item hiển thị trong ListBox của AutoJoinWindow
    /// </summary>
    public class JoinCategoryItem
    {
        public JoinCategory Category { get; set; }
        public string DisplayName { get; set; }
        public BuiltInCategory BuiltInCat { get; set; }

        public override string ToString()
        {
            return DisplayName;
        }
    }
}
