/*
 * The ribbon's join commands: both open AutoJoinWindow, one in auto-join mode, one in batch-unjoin
 * mode, after the licence gate and the open-model check (see ToolCommands.cs).
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace CYSAREX
{
    [Transaction(TransactionMode.Manual)]
    public class AutoJoinCommand : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            UIDocument uiDoc = CommandGate.OpenModel(commandData);
            if (uiDoc == null) return Result.Cancelled;
            new AutoJoinWindow(uiDoc, AutoJoinInitialMode.AutoJoin).ShowDialog();
            return Result.Succeeded;
        }
    }

    [Transaction(TransactionMode.Manual)]
    public class AutoUnjoinCommand : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            UIDocument uiDoc = CommandGate.OpenModel(commandData);
            if (uiDoc == null) return Result.Cancelled;
            new AutoJoinWindow(uiDoc, AutoJoinInitialMode.BatchUnjoin).ShowDialog();
            return Result.Succeeded;
        }
    }
}
