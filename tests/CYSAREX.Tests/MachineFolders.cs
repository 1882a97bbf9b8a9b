/*
 * Test fixture that redirects the user's application data through XDG_CONFIG_HOME to a fresh
 * temporary root and guards the common application data; Dispose undoes both. The static helpers
 * build the manifest and data-folder paths the tests check, and write files together with their
 * parent folders. UserManifest resolves ApplicationData at each call, so it follows the redirected
 * folder while an instance is alive.
 */
using System;
using System.IO;

namespace CYSAREX.Tests
{
    /// <summary>
    /// Points the user's application data (Mono: $XDG_CONFIG_HOME) at a temporary folder, and
    /// removes afterwards what a test wrote under the common application data (Mono: /usr/share).
    /// </summary>
    public sealed class MachineFolders : IDisposable
    {
        private readonly string _oldConfig = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        private readonly string[] _commonRoots;
        private readonly bool[] _existed;
        /// <summary>
        /// The Guid in the name gives every instance its own root.
        /// </summary>
        public string Root { get; } = Path.Combine(Path.GetTempPath(), "cysarex-" + Guid.NewGuid().ToString("N"));
        public string UserData { get; }
        public static string Common => Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

        public MachineFolders()
        {
            UserData = Path.Combine(Root, "config");
            Directory.CreateDirectory(UserData);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", UserData);
            _commonRoots = new[] { Path.Combine(Common, "SMOB"), Path.Combine(Common, "Autodesk") };
            _existed = Array.ConvertAll(_commonRoots, Directory.Exists);
            // Refusing to start when SMOB or Autodesk already exists means Dispose can delete
            // those folders whole without touching anything the machine held before.
            Assert(!_existed[0] && !_existed[1], "the common application data already holds SMOB or Autodesk folders");
        }

        public static string UserManifest(string version) => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Autodesk", "Revit", "Addins", version, "SMOB.addin");
        public static string CommonManifest(string version) => Path.Combine(Common, "Autodesk", "Revit", "Addins", version, "SMOB.addin");
        public static string DataDir(string version) => Path.Combine(Common, "SMOB", "Revit" + version);

        public static void Write(string path, string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }

        private static void Assert(bool ok, string why) { if (!ok) throw new InvalidOperationException(why); }

        public void Dispose()
        {
            // Restores the previous value. When the variable was unset, that value is null, and
            // setting it to null removes the variable.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _oldConfig);
            for (int i = 0; i < _commonRoots.Length; i++)
                if (!_existed[i] && Directory.Exists(_commonRoots[i])) Directory.Delete(_commonRoots[i], true);
            if (Directory.Exists(Root)) Directory.Delete(Root, true);
        }
    }
}
