/*
 * Translates a text into a target language without any outside service. The whole text is first
 * looked up as one term in a table of known terms, keeping the text's prefix and suffix. If that
 * fails, known words inside the text are swapped one by one from a word map for the target
 * language. The term table is built once, when the type is first used, and is shared by every
 * call. A null result means nothing was translated. The second class always throws, so any caller
 * that uses it has to handle the exception.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using App.Translation;

namespace Localization
{
    internal class TermSubstitutor : IStringComposer
    {
        /// <summary>
        /// The source language is never used: the result depends only on the text and the target
        /// language, and it may be null.
        /// </summary>
        public string Compose(string text, string sourceLanguage, string targetLanguage)
        {
            return TranslateTerm(text, targetLanguage);
        }

        /// <summary>
        /// Returns null for null, empty or whitespace-only text. It tries the whole-term table
        /// first and word replacement second, so a term listed in the table is never broken up into
        /// words.
        /// </summary>
        public static string TranslateTerm(string text, string targetLanguage)
        {
            if (string.IsNullOrWhiteSpace(text))
                return null;

            // The key is trimmed and lowercased, and the table also ignores case, so "  Door " and
            // "door" reach the same entry.
            string key = NormalizeKey(text);
            Dictionary<string, string> translations;
            string translation;
            // Both lookups must succeed. A known term with no entry for the target language does
            // not fail here; it falls through to word replacement.
            if (Local.TryGetValue(key, out translations) && translations.TryGetValue(targetLanguage, out translation))
                return KeepSurroundings(text, translation);

            return ReplaceWords(text, targetLanguage);
        }

        /// <summary>
        /// Each row gives a term, then pairs of language and translation. A later row with the same
        /// normalized key replaces an earlier one. Rows list different sets of languages, so a
        /// language that is missing from a row falls back to word replacement for that term.
        /// </summary>
        private static Dictionary<string, Dictionary<string, string>> BuildLocalTable()
        {
            Dictionary<string, Dictionary<string, string>> table = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
            AddEntry(table, Resources.UiStrings.rB(), new string[] { Resources.UiStrings.jp(), Resources.UiStrings.rb(), Resources.UiStrings.nT(), Resources.UiStrings.rC(), Resources.UiStrings.nt(), Resources.UiStrings.rc(), Resources.UiStrings.nu(), Resources.UiStrings.rD(), Resources.UiStrings.nv(), Resources.UiStrings.rd() });
            AddEntry(table, Resources.UiStrings.rE(), new string[] { Resources.UiStrings.jp(), Resources.UiStrings.re(), Resources.UiStrings.nT(), Resources.UiStrings.rF(), Resources.UiStrings.nt(), Resources.UiStrings.rf(), Resources.UiStrings.nu(), Resources.UiStrings.rG(), Resources.UiStrings.nv(), Resources.UiStrings.rG() });
            AddEntry(table, Resources.UiStrings.rg(), new string[] { Resources.UiStrings.jp(), Resources.UiStrings.rH(), Resources.UiStrings.nT(), Resources.UiStrings.rh(), Resources.UiStrings.nt(), Resources.UiStrings.rI(), Resources.UiStrings.nu(), Resources.UiStrings.ri(), Resources.UiStrings.nv(), Resources.UiStrings.rJ() });
            AddEntry(table, Resources.UiStrings.rj(), new string[] { Resources.UiStrings.jp(), Resources.UiStrings.rK(), Resources.UiStrings.nT(), Resources.UiStrings.rk(), Resources.UiStrings.nt(), Resources.UiStrings.rL(), Resources.UiStrings.nu(), Resources.UiStrings.rl(), Resources.UiStrings.nv(), Resources.UiStrings.rM() });
            AddEntry(table, Resources.UiStrings.rm(), new string[] { Resources.UiStrings.jp(), Resources.UiStrings.rN(), Resources.UiStrings.nT(), Resources.UiStrings.rn(), Resources.UiStrings.nt(), Resources.UiStrings.rO(), Resources.UiStrings.nu(), Resources.UiStrings.ro(), Resources.UiStrings.nv(), Resources.UiStrings.rP() });
            AddEntry(table, Resources.UiStrings.rp(), new string[] { Resources.UiStrings.jp(), Resources.UiStrings.Qe(), Resources.UiStrings.nT(), Resources.UiStrings.QF(), Resources.UiStrings.nt(), Resources.UiStrings.Qf(), Resources.UiStrings.nu(), Resources.UiStrings.QG(), Resources.UiStrings.nv(), Resources.UiStrings.Qg() });
            AddEntry(table, Resources.UiStrings.rQ(), new string[] { Resources.UiStrings.jp(), Resources.UiStrings.pv(), Resources.UiStrings.nT(), Resources.UiStrings.pW(), Resources.UiStrings.nt(), Resources.UiStrings.pw(), Resources.UiStrings.nu(), Resources.UiStrings.pX(), Resources.UiStrings.nv(), Resources.UiStrings.px() });
            AddEntry(table, Resources.UiStrings.rq(), new string[] { Resources.UiStrings.jp(), Resources.UiStrings.rR(), Resources.UiStrings.nT(), Resources.UiStrings.rr(), Resources.UiStrings.nt(), Resources.UiStrings.rS(), Resources.UiStrings.nu(), Resources.UiStrings.rs(), Resources.UiStrings.nv(), Resources.UiStrings.rT() });
            // The key of this row is the same value that the row above gives as a translation, so
            // text that is already translated can be looked up again for the other languages.
            AddEntry(table, Resources.UiStrings.Qe(), new string[] { Resources.UiStrings.nT(), Resources.UiStrings.QF(), Resources.UiStrings.nt(), Resources.UiStrings.Qf(), Resources.UiStrings.nu(), Resources.UiStrings.QG(), Resources.UiStrings.nv(), Resources.UiStrings.Qg(), Resources.UiStrings.nx(), Resources.UiStrings.rt() });
            AddEntry(table, Resources.UiStrings.rU(), new string[] { Resources.UiStrings.nT(), Resources.UiStrings.ru(), Resources.UiStrings.nt(), Resources.UiStrings.rV(), Resources.UiStrings.nu(), Resources.UiStrings.rv(), Resources.UiStrings.nv(), Resources.UiStrings.rW(), Resources.UiStrings.nx(), Resources.UiStrings.rw() });
            // These three rows are keyed by translations from the row above, and each one maps
            // back to that row's key and to its sibling values.
            AddEntry(table, Resources.UiStrings.ru(), new string[] { Resources.UiStrings.jp(), Resources.UiStrings.rU(), Resources.UiStrings.nt(), Resources.UiStrings.rV(), Resources.UiStrings.nu(), Resources.UiStrings.rv(), Resources.UiStrings.nv(), Resources.UiStrings.rW() });
            AddEntry(table, Resources.UiStrings.rV(), new string[] { Resources.UiStrings.jp(), Resources.UiStrings.rU(), Resources.UiStrings.nT(), Resources.UiStrings.ru(), Resources.UiStrings.nu(), Resources.UiStrings.rv(), Resources.UiStrings.nv(), Resources.UiStrings.rW() });
            AddEntry(table, Resources.UiStrings.rv(), new string[] { Resources.UiStrings.jp(), Resources.UiStrings.rU(), Resources.UiStrings.nT(), Resources.UiStrings.ru(), Resources.UiStrings.nt(), Resources.UiStrings.rV(), Resources.UiStrings.nv(), Resources.UiStrings.rW() });
            return table;
        }

        /// <summary>
        /// Reads the pairs as language, then translation. The loop needs both elements, so an odd
        /// last element is dropped: 5 elements give pairs at indexes 0 and 2, and element 4 is
        /// ignored. If a language appears twice, its last translation wins.
        /// </summary>
        private static void AddEntry(Dictionary<string, Dictionary<string, string>> table, string term, params string[] pairs)
        {
            Dictionary<string, string> translations = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for (int index = 0; index + 1 < pairs.Length; index += 2)
                translations[pairs[index]] = pairs[index + 1];

            // The key goes through the same normalization as lookups, so entries and queries
            // always agree.
            table[NormalizeKey(term)] = translations;
        }

        /// <summary>
        /// Runs the resource pattern over the text and passes every match through the word map.
        /// Returns null if the map is empty or no match was replaced, so the caller can tell
        /// unchanged text from a translation.
        /// </summary>
        private static string ReplaceWords(string text, string targetLanguage)
        {
            // A new replacer is made on each call, so the map and the change flag belong to this
            // call only.
            MatchReplacer replacer = new MatchReplacer();
            replacer.words = GetWordMap(targetLanguage);
            if (replacer.words.Count == 0)
                return null;

            replacer.changed = false;
            string result = Regex.Replace(text, Resources.UiStrings.RV(), new MatchEvaluator(replacer.Evaluate));

            return replacer.changed ? result : null;
        }

        /// <summary>
        /// Builds a fresh map on every call. The language is compared with ==, which is
        /// case-sensitive, unlike the table lookups. An unknown language gets an empty map, which
        /// makes ReplaceWords return null.
        /// </summary>
        private static Dictionary<string, string> GetWordMap(string language)
        {
            Dictionary<string, string> words = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            if (language == Resources.UiStrings.jp())
            {
                words[Resources.UiStrings.rX()] = Resources.UiStrings.Qe();
                words[Resources.UiStrings.rx()] = Resources.UiStrings.pv();
                words[Resources.UiStrings.rY()] = Resources.UiStrings.qD();
                words[Resources.UiStrings.ry()] = Resources.UiStrings.rH();
                words[Resources.UiStrings.rZ()] = Resources.UiStrings.rz();
                words[Resources.UiStrings.SA()] = Resources.UiStrings.rK();
                return words;
            }

            if (language == Resources.UiStrings.nT())
            {
                words[Resources.UiStrings.dd()] = Resources.UiStrings.QF();
                words[Resources.UiStrings.de()] = Resources.UiStrings.QI();
                words[Resources.UiStrings.Sa()] = Resources.UiStrings.pW();
                words[Resources.UiStrings.SB()] = Resources.UiStrings.QC();
                words[Resources.UiStrings.Sb()] = Resources.UiStrings.rh();
                words[Resources.UiStrings.SC()] = Resources.UiStrings.Sc();
                words[Resources.UiStrings.SD()] = Resources.UiStrings.rk();
                // These keys also appear in the first branch, so the same source words map to a
                // different value for this language.
                words[Resources.UiStrings.rX()] = Resources.UiStrings.QF();
                words[Resources.UiStrings.rx()] = Resources.UiStrings.pW();
                words[Resources.UiStrings.rY()] = Resources.UiStrings.qd();
                words[Resources.UiStrings.ry()] = Resources.UiStrings.rh();
                return words;
            }

            if (language == Resources.UiStrings.nt())
            {
                words[Resources.UiStrings.dd()] = Resources.UiStrings.Qf();
                words[Resources.UiStrings.SB()] = Resources.UiStrings.Qc();
                words[Resources.UiStrings.Sa()] = Resources.UiStrings.pw();
                words[Resources.UiStrings.Sb()] = Resources.UiStrings.rI();
                return words;
            }

            // One branch serves two languages. Each value is picked per entry by checking the
            // language again, and the branch does not return early; it reaches the shared return
            // below.
            if (language == Resources.UiStrings.nu() || language == Resources.UiStrings.nv())
            {
                words[Resources.UiStrings.dd()] = language == Resources.UiStrings.nu() ? Resources.UiStrings.QG() : Resources.UiStrings.Qg();
                words[Resources.UiStrings.SB()] = language == Resources.UiStrings.nu() ? Resources.UiStrings.QD() : Resources.UiStrings.Qd();
                words[Resources.UiStrings.Sa()] = language == Resources.UiStrings.nu() ? Resources.UiStrings.pX() : Resources.UiStrings.px();
                words[Resources.UiStrings.Sb()] = language == Resources.UiStrings.nu() ? Resources.UiStrings.ri() : Resources.UiStrings.rJ();
            }

            return words;
        }

        /// <summary>
        /// Joins whatever the two resource patterns match at the start and end of the original text
        /// around the translation. A pattern that fails to match gives Value as an empty string, so
        /// that side simply adds nothing.
        /// </summary>
        private static string KeepSurroundings(string text, string translation)
        {
            string prefix = Regex.Match(text, Resources.UiStrings.Rv()).Value;
            string suffix = Regex.Match(text, Resources.UiStrings.RW()).Value;
            return prefix + translation + suffix;
        }

        /// <summary>
        /// Turns null into an empty string, trims it and lowercases it with the invariant culture.
        /// Table building, lookup and match evaluation all use it, so they compare keys the same
        /// way.
        /// </summary>
        private static string NormalizeKey(string text)
        {
            return text == null ? string.Empty : text.Trim().ToLowerInvariant();
        }

        /// <summary>
        /// Carries the word map and the change flag into the MatchEvaluator delegate that
        /// Regex.Replace calls.
        /// </summary>
        private sealed class MatchReplacer
        {
            public Dictionary<string, string> words;
            public bool changed;

            /// <summary>
            /// A match with no entry is returned exactly as found, so Regex.Replace leaves it in
            /// place. The flag becomes true once any match is replaced.
            /// </summary>
            public string Evaluate(Match match)
            {
                string replacement;
                if (words.TryGetValue(TermSubstitutor.NormalizeKey(match.Value), out replacement))
                {
                    changed = true;
                    return replacement;
                }

                return match.Value;
            }
        }

        /// <summary>
        /// Built once, when the type is first used. Nothing in this class changes the table after
        /// that.
        /// </summary>
        private static readonly Dictionary<string, Dictionary<string, string>> Local = BuildLocalTable();
    }

    /// <summary>
    /// Compose always throws InvalidOperationException with a message from resources, whatever its
    /// arguments are.
    /// </summary>
    internal class UnavailableTermLookup : IStringComposer
    {
        private readonly AppSettings _settings;

        public UnavailableTermLookup(AppSettings settings)
        {
            _settings = settings;
        }

        public string Compose(string text, string sourceLanguage, string targetLanguage)
        {
            throw new InvalidOperationException(Resources.UiStrings.Sd());
        }
    }
}
