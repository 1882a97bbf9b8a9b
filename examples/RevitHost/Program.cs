/*
 * A host that does Revit's part and no more, on the Revit stand-in: it reads an .addin manifest
 * (a path, or the one the installer wrote for a Revit version), loads the add-in's assembly,
 * creates its FullClassName and calls OnStartup, then prints the ribbon's buttons. Given a button
 * name, it runs that button's command on an active model ("empty", or "sample": a level, two
 * walls and a plan view) and prints the result, the message and the dialogs the command showed.
 *
 *   mono RevitHost.exe <manifest.addin | version> [button] [empty|sample]
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace RevitHost
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("usage: RevitHost <manifest.addin | version> [button] [empty|sample]");
                return 2;
            }
            string manifest = File.Exists(args[0]) ? args[0] : Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Autodesk", "Revit", "Addins", args[0], "SMOB.addin");
            var xml = new XmlDocument();
            xml.Load(manifest);
            string assemblyPath = xml.SelectSingleNode("//AddIn/Assembly").InnerText.Trim();
            string className = xml.SelectSingleNode("//AddIn/FullClassName").InnerText.Trim();
            Console.WriteLine("Manifest: " + manifest);
            Console.WriteLine("Add-in:   " + className + " in " + assemblyPath);

            Assembly addin = Assembly.LoadFrom(assemblyPath);
            var application = (IExternalApplication)Activator.CreateInstance(addin.GetType(className, true));
            var controlled = new UIControlledApplication();
            Console.WriteLine("OnStartup: " + application.OnStartup(controlled));

            var buttons = controlled.Tabs
                .SelectMany(tab => controlled.GetRibbonPanels(tab).SelectMany(panel => panel.GetItems().OfType<PushButton>()
                    .Select(button => new { Tab = tab, Panel = panel.Name, Button = button })))
                .ToList();
            foreach (var b in buttons)
            {
                Console.WriteLine(b.Tab + " / " + b.Panel + " | " + b.Button.Name + " | " + b.Button.ItemText.Replace("\n", " ") + " | " + b.Button.ClassName);
            }
            if (args.Length < 2) return 0;

            var chosen = buttons.FirstOrDefault(b => b.Button.Name == args[1]);
            if (chosen == null)
            {
                Console.WriteLine("No button named " + args[1]);
                return 2;
            }
            var command = (IExternalCommand)Activator.CreateInstance(Assembly.LoadFrom(chosen.Button.AssemblyName).GetType(chosen.Button.ClassName, true));
            var uiApplication = new UIApplication(new Autodesk.Revit.ApplicationServices.Application())
            {
                ActiveUIDocument = new UIDocument(BuildModel(args.Length > 2 ? args[2] : "sample"))
            };
            string message = "";
            Result result;
            try
            {
                result = command.Execute(new ExternalCommandData(uiApplication), ref message, new ElementSet());
            }
            catch (Exception ex)
            {
                // Revit reports a command that throws as failed, with the exception's message.
                result = Result.Failed;
                message = ex.GetType().Name + ": " + ex.Message;
            }
            foreach (var dialog in TaskDialog.Shown)
            {
                Console.WriteLine("TaskDialog: " + dialog.Item1 + ": " + dialog.Item2);
            }
            Console.WriteLine("Result: " + result + (string.IsNullOrEmpty(message) ? "" : " (" + message + ")"));
            return 0;
        }

        private static Document BuildModel(string kind)
        {
            var doc = new Document();
            if (kind == "empty") return doc;
            var level = new Level { Name = "Level 1", Elevation = 0 };
            doc.Add(level);
            var plan = new View { Name = "Level 1 Plan", ViewType = ViewType.FloorPlan };
            doc.Add(plan);
            doc.ActiveView = plan;
            var wallType = new WallType { Name = "Generic - 200mm" };
            doc.Add(wallType);
            foreach (var end in new[] { new XYZ(10, 0, 0), new XYZ(0, 10, 0) })
            {
                using (var t = new Transaction(doc, "Wall"))
                {
                    t.Start();
                    Wall.Create(doc, Line.CreateBound(XYZ.Zero, end), wallType.Id, level.Id, 10, 0, false, false);
                    t.Commit();
                }
            }
            return doc;
        }
    }
}
