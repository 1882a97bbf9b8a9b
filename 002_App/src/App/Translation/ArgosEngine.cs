/*
 * Runs an offline translation engine in a Python virtual environment. InstallEngine finds a base
 * Python, creates the environment and writes a bridge script; every later operation starts that
 * environment's Python with the script and some arguments. Results come back as exit codes and
 * combined stdout and stderr, and for batches as tab-separated files whose texts are Base64
 * encoded. Installed packages are read once into _packageCache, and each install or removal clears
 * it so the next query reloads it. Every process call blocks the caller until the process exits or
 * its timeout passes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace App.Translation
{
    internal static class ArgosEngine
    {
        private const string ArgosVersion = "1.11.0";
        private static readonly string EngineDirectory = Path.Combine(PackPaths.RootDirectory, Resources.UiStrings.pH());
        private static readonly string VenvDirectory = Path.Combine(EngineDirectory, Resources.UiStrings.ph());
        private static readonly string DownloadDirectory = Path.Combine(EngineDirectory, Resources.UiStrings.pI());
        private static readonly string BridgePath = Path.Combine(EngineDirectory, Resources.UiStrings.pi());
        private static readonly string PythonPathFile = Path.Combine(EngineDirectory, Resources.UiStrings.pJ());
        /// <summary>
        /// Null means not loaded yet. An empty dictionary is also cached after a failed load, so
        /// nothing is retried until an install or removal resets the cache to null.
        /// </summary>
        private static Dictionary<string, LanguagePackage> _packageCache;

        private sealed class ProcessResult
        {
            public int ExitCode;
            public string Output;
            public ProcessResult(int code, string output) { ExitCode = code; Output = output ?? string.Empty; }
        }

        private sealed class LanguagePackage
        {
            public string FromCode;
            public string ToCode;
            public string Path;
        }

        /// <summary>
        /// True only when the environment's Python file exists and a bridge call exits with 0
        /// within 30 seconds. A failure to start the process gives false instead of throwing.
        /// </summary>
        public static bool IsEngineReady()
        {
            return File.Exists(VenvPython) && RunCommand(new[] { Resources.UiStrings.PG() }, 30000, false).ExitCode == 0;
        }

        /// <summary>
        /// Checks only for the environment's Python file and starts no process, so the form can
        /// call it on every refresh.
        /// </summary>
        public static string DescribeEngineStatus()
        {
            if (!File.Exists(VenvPython)) return Resources.UiStrings.Pg() + PackPaths.ArgosPackageDirectory;
            return Resources.UiStrings.PH() + VenvPython + Resources.UiStrings.Ph() + PackPaths.ArgosPackageDirectory;
        }

        /// <summary>
        /// A code counts as available when it is the source or the target of any installed pair.
        /// </summary>
        public static bool IsLanguageAvailable(string languageCode)
        {
            string normalized = NormalizeLanguageCode(languageCode);
            return LoadInstalledPackages().Values.Any(package => string.Equals(package.FromCode, normalized, StringComparison.OrdinalIgnoreCase) || string.Equals(package.ToCode, normalized, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Lists each installed pair that touches the code, with from and to joined by a resource
        /// separator. Duplicates are removed ignoring case and the list is sorted; with no match
        /// the result is an empty string.
        /// </summary>
        public static string ListPackageNames(string languageCode)
        {
            string normalized = NormalizeLanguageCode(languageCode);
            var pairNames = LoadInstalledPackages().Values
                .Where(package => string.Equals(package.FromCode, normalized, StringComparison.OrdinalIgnoreCase) || string.Equals(package.ToCode, normalized, StringComparison.OrdinalIgnoreCase))
                .Select(package => package.FromCode + Resources.UiStrings.pF() + package.ToCode)
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .OrderBy(code => code)
                .ToList();
            return string.Join(Resources.UiStrings.hA(), pairNames.ToArray());
        }

        /// <summary>
        /// Adds up the sizes of the distinct package folders that touch the code and reports whole
        /// megabytes, raising small results to 1. For example, 5,500,000 bytes gives 5,500,000 /
        /// 1024 = 5371 and then 5371 / 1024 = 5. 300,000 bytes gives 0, which is shown as 1. Zero
        /// bytes, from no match or missing folders, gives a separate text.
        /// </summary>
        public static string GetInstalledPackageSize(string languageCode)
        {
            string normalized = NormalizeLanguageCode(languageCode);
            var packages = LoadInstalledPackages().Values
                .Where(package => string.Equals(package.FromCode, normalized, StringComparison.OrdinalIgnoreCase) || string.Equals(package.ToCode, normalized, StringComparison.OrdinalIgnoreCase))
                .Select(package => package.Path)
                .Distinct(StringComparer.OrdinalIgnoreCase);
            long bytes = packages.Sum(FolderSize);
            if (bytes <= 0) return Resources.UiStrings.PI();
            return Math.Max(1, bytes / 1024 / 1024).ToString() + Resources.UiStrings.Pi();
        }

        /// <summary>
        /// The order matters. First the base Python is found and remembered. The virtual
        /// environment is created only if its Python is missing. Two setup commands then run with 3
        /// and 10 minute limits. Last, the bridge script is written and the cache is cleared. Only
        /// a failure to start a process throws here; exit codes from these commands are not
        /// checked.
        /// </summary>
        public static void InstallEngine(IWin32Window owner)
        {
            PackPaths.EnsureDirectories();
            Directory.CreateDirectory(EngineDirectory);
            var basePython = FindPythonExecutable();
            if (string.IsNullOrWhiteSpace(basePython))
                throw new InvalidOperationException(Resources.UiStrings.PJ() + PythonPathFile);
            // Remembering the path lets FindPythonExecutable return it first next time, as long as
            // that file still exists.
            File.WriteAllText(PythonPathFile, basePython, Encoding.UTF8);
            if (!File.Exists(VenvPython))
            {
                RunCommand(basePython, Quote(Resources.UiStrings.Pj()) + Resources.UiStrings.PK() + Quote(VenvDirectory), EngineDirectory, 180000, true);
            }
            RunCommand(VenvPython, Resources.UiStrings.Pk(), EngineDirectory, 180000, true);
            RunCommand(VenvPython, Resources.UiStrings.PL(), EngineDirectory, 600000, true);
            WriteBridgeScript();
            _packageCache = null;
            MessageBox.Show(owner, Resources.UiStrings.Pl() + PackPaths.ArgosPackageDirectory, Resources.UiStrings.ox(), MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        public static void InstallLanguagePair(IWin32Window owner, string fromCode, string toCode)
        {
            // Throws before anything else when the engine does not answer; otherwise rewrites the
            // bridge script.
            EnsureInstalled();
            string source = NormalizeLanguageCode(fromCode);
            string target = NormalizeLanguageCode(toCode);
            // Codes are compared after normalization, so two aliases of the same language are also
            // refused, with a message rather than an error.
            if (string.Equals(source, target, StringComparison.OrdinalIgnoreCase))
            {
                MessageBox.Show(owner, Resources.UiStrings.PM(), Resources.UiStrings.ox(), MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            var result = RunCommand(new[] { Resources.UiStrings.Pm(), source, target }, 600000, true);
            if (result.ExitCode != 0) throw new InvalidOperationException(result.Output);
            _packageCache = null;
            MessageBox.Show(owner, Resources.UiStrings.PN() + source + Resources.UiStrings.Pd() + target, Resources.UiStrings.ox(), MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        public static void InstallLanguagePackage(IWin32Window owner, string packagePath)
        {
            EnsureInstalled();
            var result = RunCommand(new[] { Resources.UiStrings.Pn(), packagePath }, 600000, true);
            if (result.ExitCode != 0) throw new InvalidOperationException(result.Output);
            _packageCache = null;
            MessageBox.Show(owner, Resources.UiStrings.PO() + packagePath, Resources.UiStrings.ox(), MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Writes all requests to one input file, runs the bridge once with a 10 minute limit, and
        /// reads the output file back. An empty list returns an empty dictionary without checking
        /// the engine.
        /// </summary>
        public static Dictionary<string, TranslationResult> TranslateBatch(List<TranslationRequest> requests)
        {
            var results = new Dictionary<string, TranslationResult>(StringComparer.Ordinal);
            if (requests.Count == 0) return results;
            EnsureInstalled();
            // Each batch gets its own folder named from the current time, so it does not overwrite
            // the files of an earlier batch.
            string workDirectory = Path.Combine(EngineDirectory, Resources.UiStrings.Po() + DateTime.Now.ToString(Resources.UiStrings.PP()));
            Directory.CreateDirectory(workDirectory);
            string inputPath = Path.Combine(workDirectory, Resources.UiStrings.Pp());
            string outputPath = Path.Combine(workDirectory, Resources.UiStrings.PQ());
            var lines = new List<string>();
            for (int i = 0; i < requests.Count; i++)
            {
                var request = requests[i];
                // Each line holds the index, the source code, the target code and the text as
                // Base64 of its UTF-8 bytes. Base64 keeps tabs and line breaks inside a text from
                // breaking the line format; for example, "Wall" becomes "V2FsbA==". A null text is
                // sent as an empty string.
                lines.Add(i.ToString() + Resources.UiStrings.Pq() + request.SourceLanguage + Resources.UiStrings.Pq() + request.TargetLanguage + Resources.UiStrings.Pq() + Convert.ToBase64String(Encoding.UTF8.GetBytes(request.Text ?? string.Empty)));
            }
            File.WriteAllLines(inputPath, lines.ToArray(), new UTF8Encoding(false));
            var result = RunCommand(new[] { Resources.UiStrings.PR(), inputPath, outputPath }, 600000, true);
            if (result.ExitCode != 0) throw new InvalidOperationException(result.Output);
            foreach (string line in File.ReadAllLines(outputPath, Encoding.UTF8))
            {
                string[] parts = line.Split(new[] { '\t' });
                // Output lines are split on tabs into index, status, Base64 text and Base64
                // detail. Lines with fewer than four fields, or with an index outside the request
                // list, are skipped.
                if (parts.Length < 4) continue;
                int index;
                if (!int.TryParse(parts[0], out index) || index < 0 || index >= requests.Count) continue;
                // Results are keyed by the request's text, compared ordinally. Requests with the
                // same text therefore share one entry, and a later line replaces an earlier one. A
                // null text is keyed as the empty string it was sent as.
                results[requests[index].Text ?? string.Empty] = new TranslationResult { Status = parts[1], Text = DecodeBase64(parts[2]), Detail = DecodeBase64(parts[3]) };
            }
            return results;
        }

        /// <summary>
        /// Two resource aliases, compared ignoring case and before trimming, map to one code. Any
        /// other value is trimmed, and null becomes an empty string.
        /// </summary>
        public static string NormalizeLanguageCode(string value)
        {
            if (string.Equals(value, Resources.UiStrings.nu(), StringComparison.OrdinalIgnoreCase) || string.Equals(value, Resources.UiStrings.nv(), StringComparison.OrdinalIgnoreCase)) return Resources.UiStrings.Pr();
            return (value ?? string.Empty).Trim();
        }

        private static Dictionary<string, LanguagePackage> LoadInstalledPackages()
        {
            if (_packageCache != null) return _packageCache;
            var packages = new Dictionary<string, LanguagePackage>(StringComparer.OrdinalIgnoreCase);
            if (!File.Exists(VenvPython))
            {
                _packageCache = packages;
                return packages;
            }
            // The listing runs with a one minute limit and does not throw, so a broken engine
            // produces an empty list, which is then cached.
            var result = RunCommand(new[] { Resources.UiStrings.PS() }, 60000, false);
            if (result.ExitCode != 0)
            {
                _packageCache = packages;
                return packages;
            }
            var lines = result.Output.Split(new[] { Resources.UiStrings.Ps(), Resources.UiStrings.EC() }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var line in lines)
            {
                var parts = line.Split(new[] { '\t' });
                // Only lines with at least four tab fields whose first field equals the resource
                // marker count as packages: from code, to code and folder path.
                if (parts.Length < 4 || parts[0] != Resources.UiStrings.PT()) continue;
                var package = new LanguagePackage { FromCode = parts[1], ToCode = parts[2], Path = parts[3] };
                // Keys join the from and to codes and ignore case, so a repeated pair keeps the
                // last line read.
                packages[package.FromCode + Resources.UiStrings.Pt() + package.ToCode] = package;
            }
            _packageCache = packages;
            return packages;
        }

        private static void EnsureInstalled()
        {
            if (!IsEngineReady()) throw new InvalidOperationException(Resources.UiStrings.PU());
            WriteBridgeScript();
        }

        private static string VenvPython
        {
            get { return Path.Combine(VenvDirectory, Resources.UiStrings.Pu(), Resources.UiStrings.PV()); }
        }

        /// <summary>
        /// Returns the first candidate that qualifies, trying them in order: the remembered path,
        /// then matching executables found recursively under a roaming app-data tools folder, then
        /// one path per listed version under local app data, and finally the bare executable name.
        /// A candidate qualifies if it exits with 0 within 30 seconds and its output contains one
        /// of three resource strings. Candidates that fail to start are skipped, and null means
        /// none qualified.
        /// </summary>
        private static string FindPythonExecutable()
        {
            if (File.Exists(PythonPathFile))
            {
                string remembered = File.ReadAllText(PythonPathFile, Encoding.UTF8).Trim().Trim('"');
                if (File.Exists(remembered)) return remembered;
            }

            var candidates = new List<string>();
            string appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            string local = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            string toolsRoot = Path.Combine(appData, Resources.UiStrings.Pv(), Resources.UiStrings.PW());
            if (Directory.Exists(toolsRoot))
                candidates.AddRange(Directory.GetFiles(toolsRoot, Resources.UiStrings.PV(), SearchOption.AllDirectories).Where(p => p.Contains(Resources.UiStrings.pf()) || p.Contains(Resources.UiStrings.pG()) || p.Contains(Resources.UiStrings.pg())));
            string[] versions = new[] { Resources.UiStrings.Pw(), Resources.UiStrings.PX(), Resources.UiStrings.Px() };
            for (int i = 0; i < versions.Length; i++)
            {
                string version = versions[i];
                candidates.Add(Path.Combine(local, Resources.UiStrings.PY(), Resources.UiStrings.Py(), Resources.UiStrings.Py() + version, Resources.UiStrings.PV()));
            }
            candidates.Add(Resources.UiStrings.PV());
            foreach (var candidate in candidates)
            {
                try
                {
                    var result = RunCommand(candidate, Resources.UiStrings.PZ(), EngineDirectory, 30000, false);
                    if (result.ExitCode == 0 && (result.Output.Contains(Resources.UiStrings.Pz()) || result.Output.Contains(Resources.UiStrings.pA()) || result.Output.Contains(Resources.UiStrings.pa()))) return candidate;
                }
                catch { }
            }
            return null;
        }

        /// <summary>
        /// Rewrites the bridge script before every call, then runs the environment's Python with
        /// the quoted script path followed by each quoted argument.
        /// </summary>
        private static ProcessResult RunCommand(string[] bridgeArgs, int timeoutMs, bool throwOnError)
        {
            WriteBridgeScript();
            string arguments = Quote(BridgePath);
            for (int i = 0; i < bridgeArgs.Length; i++) arguments += Resources.UiStrings.FA() + Quote(bridgeArgs[i]);
            return RunCommand(VenvPython, arguments, EngineDirectory, timeoutMs, throwOnError);
        }

        /// <summary>
        /// Both output streams are read asynchronously before the wait, so a child process that
        /// writes a lot cannot stall on a full pipe. On timeout the process is killed and exit code
        /// 1 comes back with a message naming the command. Otherwise stdout and then stderr are
        /// joined and trimmed. throwOnError decides only whether a failure to start throws or
        /// becomes exit code 1 with the exception message.
        /// </summary>
        private static ProcessResult RunCommand(string fileName, string arguments, string workingDirectory, int timeoutMs, bool throwOnError)
        {
            try
            {
                var startInfo = new ProcessStartInfo();
                startInfo.FileName = fileName;
                startInfo.Arguments = arguments;
                startInfo.WorkingDirectory = Directory.Exists(workingDirectory) ? workingDirectory : PackPaths.RootDirectory;
                startInfo.CreateNoWindow = true;
                startInfo.UseShellExecute = false;
                startInfo.RedirectStandardOutput = true;
                startInfo.RedirectStandardError = true;
                startInfo.StandardOutputEncoding = Encoding.UTF8;
                startInfo.StandardErrorEncoding = Encoding.UTF8;
                startInfo.EnvironmentVariables[Resources.UiStrings.pB()] = Resources.UiStrings.pb();
                startInfo.EnvironmentVariables[Resources.UiStrings.pC()] = PackPaths.ArgosPackageDirectory;
                startInfo.EnvironmentVariables[Resources.UiStrings.pc()] = DownloadDirectory;
                using (var process = Process.Start(startInfo))
                {
                    var outputTask = process.StandardOutput.ReadToEndAsync();
                    var errorTask = process.StandardError.ReadToEndAsync();
                    if (!process.WaitForExit(timeoutMs))
                    {
                        try { process.Kill(); } catch { }
                        return new ProcessResult(1, Resources.UiStrings.pD() + fileName + Resources.UiStrings.FA() + arguments);
                    }
                    string output = outputTask.Result + errorTask.Result;
                    return new ProcessResult(process.ExitCode, output.Trim());
                }
            }
            catch (Exception ex)
            {
                if (throwOnError) throw;
                return new ProcessResult(1, ex.Message);
            }
        }

        private static void WriteBridgeScript()
        {
            Directory.CreateDirectory(EngineDirectory);
            PackPaths.EnsureDirectories();
            File.WriteAllText(BridgePath, GetBridgeScript(), new UTF8Encoding(false));
        }

        private static string GetBridgeScript()
        {
            return Resources.UiStrings.pd();
        }

        /// <summary>
        /// Wraps the value in the resource delimiter and replaces each delimiter inside it with a
        /// second resource string; null becomes an empty quoted value.
        /// </summary>
        private static string Quote(string value)
        {
            return Resources.UiStrings.hn() + (value ?? string.Empty).Replace(Resources.UiStrings.hn(), Resources.UiStrings.pE()) + Resources.UiStrings.hn();
        }

        /// <summary>
        /// Returns an empty string for null or invalid Base64, so one bad field does not stop the
        /// batch.
        /// </summary>
        private static string DecodeBase64(string value)
        {
            try { return Encoding.UTF8.GetString(Convert.FromBase64String(value ?? string.Empty)); }
            catch { return string.Empty; }
        }

        /// <summary>
        /// Adds up the lengths of all files under the folder, recursively, that match the resource
        /// pattern. A blank or missing folder, or any IO error, gives 0.
        /// </summary>
        private static long FolderSize(string folder)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(folder) || !Directory.Exists(folder)) return 0;
                return Directory.GetFiles(folder, Resources.UiStrings.pe(), SearchOption.AllDirectories).Sum(file => new FileInfo(file).Length);
            }
            catch { return 0; }
        }
    }
}
