/*
 * Runs as a Revit external command: it checks the licence through LicenseManager, requires an
 * active model, and only then opens the purger window modally; either failed check returns
 * Cancelled.
 */
using System.Windows;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace CYSAREX
{
    /// <summary>
    /// Revit external command for launching the Parameter Purger tool.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class ParameterPurgerCommand : IExternalCommand
    {
        public Autodesk.Revit.UI.Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // A false result cancels before the active document is read.
            if (!LicenseManager.EnsureLicensed(commandData.Application.MainWindowHandle)) return Autodesk.Revit.UI.Result.Cancelled;
            
            UIDocument uiDoc = commandData.Application.ActiveUIDocument;

            if (uiDoc == null || uiDoc.Document == null)
            {
                MessageBox.Show("Please open a Revit model first.", "No Document", MessageBoxButton.OK, MessageBoxImage.Warning);
                return Autodesk.Revit.UI.Result.Cancelled;
            }

            var window = new ParameterPurgerWindow(uiDoc);
            // ShowDialog blocks until the window closes, so Succeeded is returned whatever the
            // user did inside it.
            window.ShowDialog();

            return Autodesk.Revit.UI.Result.Succeeded;
        }
    }
}
