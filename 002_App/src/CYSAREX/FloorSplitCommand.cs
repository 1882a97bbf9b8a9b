/*
 * The ribbon's Separate Floors command: the licence gate and open-model check, then the window.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace CYSAREX
{
    [Transaction(TransactionMode.Manual)]
    public class FloorSplitCommand : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            UIDocument uiDoc = CommandGate.OpenModel(commandData);
            if (uiDoc == null) return Result.Cancelled;
            new SeparateFloorsWindow(uiDoc).ShowDialog();
            return Result.Succeeded;
        }
    }
}
