/*
 * Translates collected texts and decides which texts are worth translating. TranslateEntries
 * gathers the distinct originals of items still marked Success and translates each one once. The
 * lookup order is the process-wide cache, then the term table, then Translator.TranslateWithLookup
 * (custom dictionary, the target's pack file, the glossary, then the installed engine), then the
 * TermSubstitutor composer. With no engine installed the engine step throws before any process
 * starts, and the composer answers.
 * Each result is passed through RestoreTokens and MatchCase before being cached and written back
 * to every item with that original. IsTranslatableText is the shared filter the collector also
 * uses when deciding which rows to create.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using App.Sorting;
using Localization;
using UiStrings = Resources.UiStrings;

namespace App.Translation
{
    internal static class TranslationService
    {
        public static List<LanguageOption> GetLanguagePairs()
        {
            return new List<LanguageOption>
            {
                new LanguageOption(UiStrings.LanguageCode1(), UiStrings.LanguageName1()),
                new LanguageOption(UiStrings.LanguageCode2(), UiStrings.LanguageName2()),
                new LanguageOption(UiStrings.LanguageCode3(), UiStrings.LanguageName3()),
                new LanguageOption(UiStrings.LanguageCode4(), UiStrings.LanguageName4()),
                new LanguageOption(UiStrings.LanguageCode5(), UiStrings.LanguageName5()),
                new LanguageOption(UiStrings.LanguageCode6(), UiStrings.LanguageName6()),
                new LanguageOption(UiStrings.LanguageCode7(), UiStrings.LanguageName7()),
                new LanguageOption(UiStrings.LanguageCode8(), UiStrings.LanguageName8()),
                new LanguageOption(UiStrings.LanguageCode9(), UiStrings.LanguageName9()),
                new LanguageOption(UiStrings.LanguageCode10(), UiStrings.LanguageName10()),
                new LanguageOption(UiStrings.LanguageCode11(), UiStrings.LanguageName11())
            };
        }

        /// <summary>
        /// Works in three passes: collect distinct texts, translate each one once, then write
        /// results to the items. For example, 40 items sharing 12 distinct texts cause 12 lookups,
        /// with progress running from 1/12 to 12/12.
        /// </summary>
        public static void TranslateEntries(IList<TranslationItem> items, string sourceLanguage, string targetLanguage, Action<string, int, int> progress)
        {
            IStringComposer composer = new TermSubstitutor();
            Dictionary<string, string> translations = new Dictionary<string, string>(StringComparer.Ordinal);
            foreach (TranslationItem item in items)
            {
                if (item.StatusCode == ItemStatus.Success && IsTranslatableText(item.Original) && !translations.ContainsKey(item.Original))
                {
                    // Keys are compared ordinally, so texts that differ only in letter case are
                    // translated separately.
                    translations.Add(item.Original, null);
                }
            }

            int index = 0;
            foreach (string text in translations.Keys.ToList())
            {
                index++;
                if (progress != null)
                {
                    progress(UiStrings.TranslatingTexts(), index, translations.Count);
                }

                // Both languages are part of the key, so the same text cached for another language
                // pair is not reused.
                string cacheKey = sourceLanguage + UiStrings.KeySeparator() + targetLanguage + UiStrings.KeySeparator() + text;
                string translation;
                // Only non-blank results are stored, so texts that failed to translate are tried
                // again on later calls.
                if (!Cache.TryGetValue(cacheKey, out translation))
                {
                    translation = null;
                    // A term-table hit is used as it is; otherwise the translator's dictionaries
                    // and engine are asked, and the composer is only called when they miss.
                    string term = TermSubstitutor.TranslateTerm(text, targetLanguage);
                    if (!string.IsNullOrWhiteSpace(term))
                    {
                        translation = term;
                    }
                    else
                    {
                        try
                        {
                            TranslationOutcome found = Translator.TranslateWithLookup(text, sourceLanguage, targetLanguage);
                            if (found.Status == UiStrings.TranslatedStatus())
                                translation = found.Text;
                        }
                        catch
                        {
                            // No engine ready: the local sources have already missed.
                        }

                        try
                        {
                            translation = translation ?? composer.Compose(text, sourceLanguage, targetLanguage);
                        }
                        catch
                        {
                            translation = null;
                        }
                    }

                    if (!string.IsNullOrWhiteSpace(translation))
                    {
                        translation = RestoreTokens(text, translation);
                        Cache[cacheKey] = translation;
                    }
                }
                translations[text] = translation;
            }

            foreach (TranslationItem item in items)
            {
                if (item.StatusCode != ItemStatus.Success)
                    continue;

                string translated = translations.ContainsKey(item.Original) ? translations[item.Original] : null;
                // Untranslated items become NotSupported with Apply false and Translation reset to
                // Original, so the applier skips them at its StatusCode check.
                if (string.IsNullOrWhiteSpace(translated))
                {
                    item.Translation = item.Original;
                    item.Status = UiStrings.NotTranslatedStatus();
                    item.StatusCode = ItemStatus.NotSupported;
                    item.Apply = false;
                    item.Detail = UiStrings.NotTranslatedDetail();
                }
                else
                {
                    item.Translation = translated;
                    // StatusCode is left as Success, which is what lets the applier write this
                    // item.
                    item.Status = UiStrings.TranslatedStatus();
                }
            }
        }

        /// <summary>
        /// The checks run in order and the first failing one rejects the text: blank input, fewer
        /// than 2 characters after trimming, the five exclusion patterns, and no LetterPattern
        /// match. Finally, the number of LetterPattern matches must be at least max(2, length/5). A
        /// 20-character text needs 4 matches, and a 7-character text needs 2 because 7/5 is 1.
        /// </summary>
        public static bool IsTranslatableText(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return false;

            string trimmed = text.Trim();
            if (trimmed.Length < 2)
                return false;

            if (Regex.IsMatch(trimmed, UiStrings.ExcludedPattern1(), RegexOptions.IgnoreCase))
                return false;

            if (Regex.IsMatch(trimmed, UiStrings.ExcludedPattern2(), RegexOptions.IgnoreCase) || Regex.IsMatch(trimmed, UiStrings.ExcludedPattern3(), RegexOptions.IgnoreCase) || Regex.IsMatch(trimmed, UiStrings.ExcludedPattern4(), RegexOptions.IgnoreCase))
                return false;

            if (Regex.IsMatch(trimmed, UiStrings.ExcludedPattern5(), RegexOptions.IgnoreCase))
                return false;

            if (!Regex.IsMatch(trimmed, UiStrings.LetterPattern()))
                return false;

            int letterCount = Regex.Matches(trimmed, UiStrings.LetterPattern()).Count;
            return letterCount >= Math.Max(2, trimmed.Length / 5);
        }

        /// <summary>
        /// Any PreservedTokenPattern match from the original that is not found in the translation
        /// (ordinal Contains) is appended to the end after TokenSeparator, so such tokens are never
        /// lost, though they may move.
        /// </summary>
        private static string RestoreTokens(string original, string translated)
        {
            foreach (Match match in Regex.Matches(original, UiStrings.PreservedTokenPattern(), RegexOptions.IgnoreCase))
            {
                if (!translated.Contains(match.Value))
                {
                    translated = translated.TrimEnd() + UiStrings.TokenSeparator() + match.Value;
                }
            }
            return MatchCase(original, translated);
        }

        /// <summary>
        /// When the original has more than one letter and all of them are unchanged by uppercasing,
        /// the translation is uppercased with the invariant culture. A single-letter or mixed-case
        /// original leaves the translation as it is.
        /// </summary>
        private static string MatchCase(string original, string translated)
        {
            if (string.IsNullOrWhiteSpace(original) || string.IsNullOrWhiteSpace(translated))
                return translated;

            string letters = new string(original.Where(char.IsLetter).ToArray());
            if (letters.Length > 1 && letters.ToUpperInvariant() == letters)
                return translated.ToUpperInvariant();

            return translated;
        }

        /// <summary>
        /// Static and ordinal, so it lasts across TranslateEntries calls for as long as the type is
        /// loaded. Each new language pair and text adds an entry, and nothing here removes entries.
        /// </summary>
        private static readonly Dictionary<string, string> Cache = new Dictionary<string, string>(StringComparer.Ordinal);
    }
}
