/*
 * The add-in's entry point, named by the SMOB.addin manifest the installer writes. OnStartup adds
 * the SMOB ribbon tab with one push button per tool; each button runs one of the commands in
 * ToolCommands.cs. An icon that cannot be rendered never keeps its button, or the add-in, from
 * loading: the button is then added without it.
 */
using System;
using System.Reflection;
using App.Sorting;
using App.Translation;
using Autodesk.Revit.UI;

namespace CYSAREX
{
    public class App : IExternalApplication
    {
        public const string TabName = "SMOB";

        /// <summary>Panel, button name, button text, icon, command class; in ribbon order.</summary>
        internal static readonly (string Panel, string Name, string Text, ToolCommand Icon, Type Command)[] Buttons =
        {
            ("Views", "Duplicate", "Duplicate\nViews", ToolCommand.Duplicate, typeof(DuplicateViewsCommand)),
            ("Views", "ViewFilter", "View\nFilters", ToolCommand.ViewFilter, typeof(ViewFilterCommand)),
            ("Views", "BatchRename", "Batch\nRename", ToolCommand.BatchRename, typeof(BatchRenameCommand)),
            ("Model", "AutoNumbering", "Auto\nNumbering", ToolCommand.AutoNumbering, typeof(AutoNumberingCommand)),
            ("Model", "PurgeParams", "Purge\nParameters", ToolCommand.PurgeParams, typeof(ParameterPurgerCommand)),
            ("Model", "Elevation", "Elevation\nCheck", ToolCommand.Elevation, typeof(ElevationCommand)),
            ("Model", "AutoWall", "Walls\nfrom CAD", ToolCommand.AutoWall, typeof(AutoWallCommand)),
            ("Model", "FloorSplit", "Separate\nFloors", ToolCommand.FloorSplit, typeof(FloorSplitCommand)),
            ("Translate", "Translate", "Translate\nModel", ToolCommand.Translate, typeof(TranslateCommand)),
            ("Translate", "TranslateEngines", "Translation\nEngines", ToolCommand.Translate, typeof(TranslationEngineCommand)),
            ("Join", "AutoJoin", "Auto\nJoin", ToolCommand.AutoJoin, typeof(AutoJoinCommand)),
            ("Join", "AutoUnjoin", "Batch\nUnjoin", ToolCommand.AutoUnjoin, typeof(AutoUnjoinCommand)),
            ("Help", "About", "About", ToolCommand.About, typeof(AboutCommand)),
            ("Help", "License", "License", ToolCommand.License, typeof(LicenseCommand)),
        };

        public Result OnStartup(UIControlledApplication application)
        {
            application.CreateRibbonTab(TabName);
            string assemblyPath = Assembly.GetExecutingAssembly().Location;
            RibbonPanel panel = null;
            foreach (var button in Buttons)
            {
                if (panel == null || panel.Name != button.Panel)
                {
                    panel = application.CreateRibbonPanel(TabName, button.Panel);
                }
                var data = new PushButtonData(button.Name, button.Text, assemblyPath, button.Command.FullName);
                try
                {
                    SetIcons(data, button.Icon);
                }
                catch (Exception)
                {
                    // The button is still added, without its icon.
                }
                panel.AddItem(data);
            }
            return Result.Succeeded;
        }

        public Result OnShutdown(UIControlledApplication application)
        {
            return Result.Succeeded;
        }

        /// <summary>
        /// Kept apart from OnStartup so that a missing imaging library fails here, inside the
        /// caller's try, and not when OnStartup itself is compiled.
        /// </summary>
        private static void SetIcons(PushButtonData data, ToolCommand command)
        {
            data.LargeImage = IconRenderer.RenderIcon(32, command);
            data.Image = IconRenderer.RenderIcon(16, command);
        }
    }
}
