/*
 * Keeps the join rules as JSON: the user's own rules in a file under the application data folder,
 * loaded each time AutoJoinWindow opens, and rule files the user exports and imports.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Json;

namespace CYSAREX
{
    public static class AutoJoinRuleStorage
    {
        private static string DefaultRulesPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Resources.UiStrings.aX(), "AutoJoinRules.json");

        /// <summary>The stored rules; null when none are stored or the file cannot be read.</summary>
        public static List<JoinRuleItem> LoadOrDefaultRules()
        {
            try
            {
                return File.Exists(DefaultRulesPath) ? LoadRules(DefaultRulesPath) : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static void SaveDefaultRules(List<JoinRuleItem> rules) => SaveRules(rules, DefaultRulesPath);

        public static void SaveRules(List<JoinRuleItem> rules, string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            using (var stream = File.Create(path)) new DataContractJsonSerializer(typeof(List<JoinRuleItem>)).WriteObject(stream, rules);
        }

        public static List<JoinRuleItem> LoadRules(string path)
        {
            using (var stream = File.OpenRead(path)) return (List<JoinRuleItem>)new DataContractJsonSerializer(typeof(List<JoinRuleItem>)).ReadObject(stream);
        }
    }
}
