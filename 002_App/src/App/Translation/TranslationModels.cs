/*
 * The translation tool's data: the languages offered in the pickers, the outcome of one lookup,
 * the rows the collector gathers and the applier writes back, the settings that choose what is
 * collected, and the counts of one apply run. LanguageCatalog answers from the language list in
 * TranslationService, the installed engine packages and the pack files, and PackPaths places
 * every translation folder and file under the user's roaming application data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using App.Sorting;

namespace App.Translation
{
    internal sealed class LanguageOption
    {
        public string Code { get; }
        public string Name { get; }

        public LanguageOption(string code, string name)
        {
            Code = code;
            Name = name;
        }

        public override string ToString()
        {
            return Name;
        }
    }

    internal static class LanguageCatalog
    {
        public static IEnumerable<LanguageOption> GetLanguages()
        {
            return TranslationService.GetLanguagePairs();
        }

        public static bool IsSupported(string code)
        {
            return GetLanguages().Any(language => string.Equals(language.Code, code, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// An installed engine package counts first; a pack file copied in for the language counts
        /// too, so an import shows up on the next refresh.
        /// </summary>
        public static string GetInstallStatus(string code)
        {
            if (ArgosEngine.IsLanguageAvailable(code)) return "Installed";
            if (File.Exists(PackPaths.GetPackPath(code))) return "Dictionary";
            return "Not installed";
        }

        /// <summary>
        /// Lists the installed pairs that touch the language with their size on disk, or is empty
        /// when none is installed.
        /// </summary>
        public static string DescribeLanguage(string code)
        {
            string packages = ArgosEngine.ListPackageNames(code);
            if (string.IsNullOrEmpty(packages)) return string.Empty;
            return packages + " (" + ArgosEngine.GetInstalledPackageSize(code) + ")";
        }
    }

    internal static class PackPaths
    {
        public static readonly string RootDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Resources.UiStrings.aX(), "Translation");
        public static readonly string ArgosPackageDirectory = Path.Combine(RootDirectory, "ArgosPackages");
        public static readonly string LanguagePackDirectory = Path.Combine(RootDirectory, "LanguagePacks");
        public static readonly string CustomDictionaryPath = Path.Combine(RootDirectory, "CustomDictionary.txt");

        public static void EnsureDirectories()
        {
            Directory.CreateDirectory(RootDirectory);
            Directory.CreateDirectory(ArgosPackageDirectory);
            Directory.CreateDirectory(LanguagePackDirectory);
        }

        /// <summary>
        /// One tab-separated text file per name, e.g. "vi" gives LanguagePacks\vi.txt.
        /// </summary>
        public static string GetPackPath(string name)
        {
            return Path.Combine(LanguagePackDirectory, name + ".txt");
        }
    }

    internal sealed class TranslationOutcome
    {
        public string Text { get; }
        public string Status { get; }
        public string Detail { get; }
        public string SourceLanguage { get; }

        public TranslationOutcome(string text, string status, string detail, string sourceLanguage)
        {
            Text = text;
            Status = status;
            Detail = detail;
            SourceLanguage = sourceLanguage;
        }
    }

    internal class TranslationItem
    {
        public Autodesk.Revit.DB.ElementId ElementId { get; set; }
        public string ElementIdText => CYSAREX.RevitIdUtils.ValueText(ElementId);
        public string Category { get; set; }
        public string Original { get; set; }
        public string Translation { get; set; }
        public string Operation { get; set; }
        public string ParameterName { get; set; }
        public Autodesk.Revit.DB.BuiltInParameter? BuiltInParameter { get; set; }
        public string Status { get; set; }
        public ItemStatus StatusCode { get; set; } = ItemStatus.Success;
        public bool Apply { get; set; } = true;
        public string Detail { get; set; }
    }

    internal class TranslationSettings
    {
        public ProcessScope Scope { get; set; }
        public HashSet<ReportCategory> Categories { get; } = new HashSet<ReportCategory>();

        public bool IsCategorySelected(ReportCategory category)
        {
            return Categories.Contains(category);
        }
    }

    internal class TranslationStats
    {
        public int Translated { get; set; }
        public int Skipped { get; set; }
        public int ReadOnly { get; set; }
        public int Failed { get; set; }
        public List<string> Details { get; } = new List<string>();
    }
}
