using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CYSAREX.Tests
{
    /// <summary>
    /// Runs a WinForms program's code on an STA thread and answers its dialogs, one step per
    /// dialog that comes to the top, the way a user would. Message box texts are recorded.
    /// </summary>
    internal sealed class UiDriver
    {
        private readonly Queue<Action<Form>> _steps = new Queue<Action<Form>>();
        public List<string> Messages { get; } = new List<string>();

        public UiDriver Then(Action<Form> step) { _steps.Enqueue(step); return this; }

        public UiDriver Answer(DialogResult result) => Then(f => { f.DialogResult = result; f.Close(); });

        // A step runs through BeginInvoke, so the tick ends before the step opens a nested dialog.
        public void Run(Action main)
        {
            Exception error = null;
            var thread = new Thread(() =>
            {
                Form last = null;
                var timer = new System.Windows.Forms.Timer { Interval = 100 };
                timer.Tick += (s, e) =>
                {
                    var top = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible);
                    if (top == null || top == last) return;
                    last = top;
                    var text = top.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                    if (text != null) Messages.Add((string)text.GetValue(top));
                    if (_steps.Count > 0) { var step = _steps.Dequeue(); top.BeginInvoke((Action)(() => step(top))); return; }
                    error = new InvalidOperationException("No step left for the dialog '" + top.Text + "'");
                    foreach (var f in Application.OpenForms.Cast<Form>().ToList()) f.Close();
                };
                timer.Start();
                try { main(); }
                catch (Exception ex) { error = ex; }
                finally { timer.Dispose(); }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            Assert.True(thread.Join(TimeSpan.FromSeconds(60)), "the program did not finish");
            if (error != null) throw new Xunit.Sdk.XunitException(error.ToString());
            Assert.Empty(_steps);
        }

        public static T Find<T>(Control root, string text = null) where T : Control =>
            All(root).OfType<T>().First(c => text == null || c.Text == text);

        private static IEnumerable<Control> All(Control root) =>
            root.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));

        public static void Click(Form form, string buttonText) => Find<Button>(form, buttonText).PerformClick();

        /// <summary>Calls a private static method of a program, such as its Main.</summary>
        public static object CallStatic(Type type, string name, params object[] args) =>
            type.GetMethod(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static).Invoke(null, args);
    }
}
