/*
 * Writes the duplication summary and unhandled exception details as UTF-8 text files in a folder
 * under the user's roaming application data. Each file gets a name built from a prefix, the
 * current time formatted by mQ(), and the mq() extension. Both writers return the file path, or
 * null when anything fails, so logging never throws back to the caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace App.Sorting
{
    internal static class DuplicationLogWriter
    {
        public static string WriteDuplicationLog(DuplicateReport report)
        {
            try
            {
                // CreateDirectory does nothing when the folder already exists, so it can run
                // before every write.
                string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Resources.UiStrings.aX(), Resources.UiStrings.mP());
                Directory.CreateDirectory(folder);
                string path = Path.Combine(folder, Resources.UiStrings.mp() + DateTime.Now.ToString(Resources.UiStrings.mQ()) + Resources.UiStrings.mq());
                List<string> lines = new List<string>();
                lines.Add(Resources.UiStrings.mR());
                lines.Add(DateTime.Now.ToString(Resources.UiStrings.gO()));
                // The counts go first, in the same order the report keeps them, followed by a
                // blank line and then one line per message.
                lines.Add(Resources.UiStrings.ML() + report.Created);
                lines.Add(Resources.UiStrings.lv() + report.Skipped);
                lines.Add(Resources.UiStrings.bE() + report.Failed);
                lines.Add(string.Empty);
                lines.AddRange(report.Messages);
                // UTF8Encoding(true) writes a byte order mark, and WriteAllLines overwrites a file
                // that has the same timestamped name.
                File.WriteAllLines(path, lines.ToArray(), new UTF8Encoding(true));
                return path;
            }
            catch
            {
                // Returning null instead of throwing means a logging failure never hides the
                // duplication result.
                return null;
            }
        }

        public static string WriteExceptionLog(Exception exception)
        {
            try
            {
                string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Resources.UiStrings.aX(), Resources.UiStrings.mP());
                Directory.CreateDirectory(folder);
                string path = Path.Combine(folder, Resources.UiStrings.mr() + DateTime.Now.ToString(Resources.UiStrings.mQ()) + Resources.UiStrings.mq());
                List<string> lines = new List<string>();
                lines.Add(Resources.UiStrings.mS());
                lines.Add(DateTime.Now.ToString(Resources.UiStrings.gO()));
                AppendException(lines, exception, 0);
                File.WriteAllLines(path, lines.ToArray(), new UTF8Encoding(true));
                return path;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Adds the type, message and stack trace, then recurses into InnerException with depth +
        /// 1, so a chain of three gives depths 0, 1 and 2.
        /// </summary>
        private static void AppendException(List<string> lines, Exception exception, int depth)
        {
            if (exception == null)
                return;

            // The outermost exception has no prefix; inner ones are marked with ms(), their depth
            // and Lr().
            string prefix = depth == 0 ? string.Empty : Resources.UiStrings.ms() + depth + Resources.UiStrings.Lr();
            lines.Add(prefix + exception.GetType().FullName);
            lines.Add(Resources.UiStrings.mT() + exception.Message);
            lines.Add(Resources.UiStrings.mt());
            // StackTrace is null for an exception that was never thrown, so an empty line is
            // written instead.
            lines.Add(exception.StackTrace ?? string.Empty);

            if (exception.InnerException != null)
            {
                lines.Add(string.Empty);
                AppendException(lines, exception.InnerException, depth + 1);
            }
        }
    }
}
