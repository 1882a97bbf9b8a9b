/*
 * Starts the add-in against a bare UIControlledApplication and checks its SMOB ribbon panels. The
 * panels must hold exactly the listed push buttons, in that order, and each button must name an
 * IExternalCommand type that lives in the add-in's own assembly file.
 */
using System.Linq;
using Autodesk.Revit.UI;
using Xunit;

namespace CYSAREX.Tests
{
    public class StartTests
    {
        [Fact]
        public void OnStartup_adds_one_button_per_tool_each_running_an_external_command()
        {
            var application = new UIControlledApplication();
            Assert.Equal(Result.Succeeded, new App().OnStartup(application));

            var buttons = application.GetRibbonPanels("SMOB").SelectMany(p => p.GetItems()).Cast<PushButton>().ToList();
            Assert.Equal(new[] { "Duplicate", "ViewFilter", "BatchRename", "AutoNumbering", "PurgeParams", "Elevation", "AutoWall", "FloorSplit", "Translate", "TranslateEngines", "AutoJoin", "AutoUnjoin", "About", "License" },
                buttons.Select(b => b.Name));
            foreach (var button in buttons)
            {
                // GetType returns null when no type has that name, so the assertion fails with the
                // class name as its message.
                var command = typeof(App).Assembly.GetType(button.ClassName);
                Assert.True(command != null && typeof(IExternalCommand).IsAssignableFrom(command), button.ClassName);
                Assert.Equal(typeof(App).Assembly.Location, button.AssemblyName);
            }
            Assert.Equal(Result.Succeeded, new App().OnShutdown(application));
        }
    }
}
