/*
 * Decides what a text value becomes in another language by working through a fixed chain of
 * sources and stopping at the first one that yields a non-blank answer. Translate first resolves
 * the source language, detecting it from the value when the auto code is given. It returns the
 * value unchanged when source and target normalize to the same code. Otherwise it consults the
 * custom dictionary file, then the pack file for the target, then the in-memory built-in glossary.
 * TranslateWithLookup wraps Translate and calls ArgosEngine with a one-item batch only when every
 * local source missed, and every hit from either path goes through ApplyCase so the source's
 * identifier affixes are carried onto the result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using UiStrings = Resources.UiStrings;

namespace App.Translation
{
    /// <summary>
    /// The only state is the BuiltIn map, which is filled when the type is first used, so every
    /// public method can be called without any setup step.
    /// </summary>
    internal static class Translator
    {
        /// <summary>
        /// Glossary keyed by trimmed, lower-cased source text (also compared case-insensitively),
        /// each entry mapping a language code to that term's translation; targets are stored under
        /// the exact codes used in CreateBuiltIn, so the two Chinese variant codes are separate
        /// keys.
        /// </summary>
        private static readonly Dictionary<string, Dictionary<string, string>> BuiltIn = CreateBuiltIn();

        /// <summary>
        /// The target is checked first, so when both codes are unsupported only the target message
        /// is reported. The auto code is accepted as a source without consulting LanguageCatalog,
        /// while a target must always be listed there. On success message is set to an empty string
        /// rather than left null.
        /// </summary>
        public static bool ValidateLanguagePair(string sourceCode, string targetCode, out string message)
        {
            if (!LanguageCatalog.IsSupported(targetCode))
            {
                message = UiStrings.TargetLanguageUnsupported();
                return false;
            }

            if (!string.Equals(sourceCode, UiStrings.AutoLanguageCode(), StringComparison.OrdinalIgnoreCase)
                && !LanguageCatalog.IsSupported(sourceCode))
            {
                message = UiStrings.SourceLanguageUnsupported();
                return false;
            }

            message = string.Empty;
            return true;
        }

        public static TranslationOutcome Translate(string value, string sourceCode, string targetCode)
        {
            // Null, empty and whitespace-only values come back unchanged, with the skipped status
            // used as both status and detail and the default language code as source; no
            // dictionary file is opened.
            if (string.IsNullOrWhiteSpace(value))
            {
                return new TranslationOutcome(value, UiStrings.SkippedEmptyStatus(), UiStrings.SkippedEmptyStatus(), UiStrings.DefaultLanguageCode());
            }

            // With the auto code the value itself decides the source through DetectLanguage; any
            // other code is only normalized here and is not checked against the catalog.
            var resolvedSource = string.Equals(sourceCode, UiStrings.AutoLanguageCode(), StringComparison.OrdinalIgnoreCase)
                ? DetectLanguage(value)
                : NormalizeCode(sourceCode);
            var normalizedTarget = NormalizeCode(targetCode);

            // Chinese variant codes normalize to one code, so a value detected as Chinese with a
            // traditional-Chinese target counts as the same language and is returned as is, with
            // the resolved source's display name in the detail.
            if (AreSameCode(resolvedSource, normalizedTarget))
            {
                return new TranslationOutcome(value, UiStrings.SameLanguageStatus(), UiStrings.SameLanguageDetailPrefix() + LanguageDisplayName(resolvedSource) + UiStrings.SameLanguageDetailSuffix(), resolvedSource);
            }

            // The custom file is tried before the pack, so user entries win over bundled ones.
            // Both lookups receive the raw targetCode rather than normalizedTarget, so a pack line
            // must carry the code as the caller passed it, ignoring case.
            var customExact = FindCustomExact(value, targetCode);
            if (!string.IsNullOrWhiteSpace(customExact))
            {
                return new TranslationOutcome(ApplyCase(value, customExact), UiStrings.TranslatedStatus(), UiStrings.CustomDictionaryTranslatedDetail(), resolvedSource);
            }

            var packExact = FindDictionaryExact(value, targetCode);
            if (!string.IsNullOrWhiteSpace(packExact))
            {
                return new TranslationOutcome(ApplyCase(value, packExact), UiStrings.TranslatedStatus(), UiStrings.PhraseDictionaryTranslatedDetail(), resolvedSource);
            }

            // The glossary is only reached after both files missed; its key uses the same
            // normalization as the keys stored by Add.
            var key = NormalizeKey(value);
            Dictionary<string, string> targetMap;
            if (BuiltIn.TryGetValue(key, out targetMap))
            {
                string translated;
                if (targetMap.TryGetValue(targetCode, out translated))
                {
                    return new TranslationOutcome(ApplyCase(value, translated), UiStrings.TranslatedStatus(), UiStrings.TranslatedDetail(), resolvedSource);
                }

                // The normalized code differs from the raw one only for Chinese variant codes or
                // surrounding spaces, so this second try helps only when an entry stores the
                // general Chinese code or the raw code carried stray whitespace.
                var normalizedTargetKey = NormalizeCode(targetCode);
                if (targetMap.TryGetValue(normalizedTargetKey, out translated))
                {
                    return new TranslationOutcome(ApplyCase(value, translated), UiStrings.TranslatedStatus(), UiStrings.TranslatedDetail(), resolvedSource);
                }
            }

            // Reaching here means no local source matched. The value is returned unchanged, and
            // TranslateWithLookup treats this exact status as its cue to call the engine. The
            // source is passed through ArgosEngine.NormalizeLanguageCode so it can be handed
            // straight to the engine.
            return new TranslationOutcome(value, UiStrings.NoTranslationRuleStatus(), UiStrings.LocalNoDictionaryDetail(), ArgosEngine.NormalizeLanguageCode(resolvedSource));
        }

        /// <summary>
        /// Any local outcome other than the no-rule status, including skipped-empty and
        /// same-language, is returned without contacting the engine. Only the engine's translated
        /// status with non-blank text counts as a translation, and the engine's detail text is kept
        /// in every engine outcome.
        /// </summary>
        public static TranslationOutcome TranslateWithLookup(string value, string sourceCode, string targetCode)
        {
            var local = Translate(value, sourceCode, targetCode);
            if (local.Status != UiStrings.NoTranslationRuleStatus())
            {
                return local;
            }

            // The single request pairs the engine-normalized source taken from the local result
            // with the engine-normalized target, so both sides reach the engine in the same code
            // form.
            var requests = new List<TranslationRequest>
            {
                new TranslationRequest(local.SourceLanguage, ArgosEngine.NormalizeLanguageCode(targetCode), value)
            };

            // The batch entry point is reused for one value, and the result dictionary is then
            // searched by the original value text.
            var remote = ArgosEngine.TranslateBatch(requests);
            TranslationResult result;
            // A missing key means the engine produced nothing for this value; the value stays
            // unchanged and a generic engine no-result detail is used, since there is no engine
            // detail to copy.
            if (!remote.TryGetValue(value, out result))
            {
                return new TranslationOutcome(value, UiStrings.NoResultStatus(), UiStrings.EngineNoResultDetail(), local.SourceLanguage);
            }

            // Engine text goes through ApplyCase just like dictionary hits, so the source's
            // affixes are reapplied to engine output too.
            if (result.Status == UiStrings.EngineTranslatedStatus() && !string.IsNullOrWhiteSpace(result.Text))
            {
                return new TranslationOutcome(ApplyCase(value, result.Text), UiStrings.TranslatedStatus(), result.Detail, local.SourceLanguage);
            }

            // The engine's own same-language status is reported as a distinct skipped status
            // rather than the local same-language status.
            if (result.Status == UiStrings.EngineSameLanguageStatus())
            {
                return new TranslationOutcome(value, UiStrings.SkippedSameLanguageStatus(), result.Detail, local.SourceLanguage);
            }

            // Any other engine status, or a translated status with blank text, falls back to the
            // unchanged value.
            return new TranslationOutcome(value, UiStrings.NoResultStatus(), result.Detail, local.SourceLanguage);
        }

        /// <summary>
        /// All three conditions must hold. The pattern is tested against the untrimmed value but
        /// the length rule uses the trimmed one, so " a " fails with a trimmed length of 1, while
        /// "ab" passes if the pattern accepts it.
        /// </summary>
        public static bool IsValidWord(string value)
        {
            return !string.IsNullOrWhiteSpace(value)
                && Regex.IsMatch(value, UiStrings.TranslatableTextPattern())
                && value.Trim().Length > 1;
        }

        /// <summary>
        /// Blank input counts as skippable. The remaining checks run on the trimmed text and the
        /// first match returns true. The ID and date patterns ignore case; the number pattern does
        /// not.
        /// </summary>
        public static bool IsSkippable(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return true;
            }

            var text = value.Trim();
            if (Regex.IsMatch(text, UiStrings.SkipIdPattern(), RegexOptions.IgnoreCase)) return true;
            if (Regex.IsMatch(text, UiStrings.SkipDateNormalPattern(), RegexOptions.IgnoreCase)) return true;
            if (Regex.IsMatch(text, UiStrings.SkipDateCjkPattern(), RegexOptions.IgnoreCase)) return true;
            if (Regex.IsMatch(text, UiStrings.SkipDateEuPattern(), RegexOptions.IgnoreCase)) return true;
            if (Regex.IsMatch(text, UiStrings.SkipDateUsPattern(), RegexOptions.IgnoreCase)) return true;
            if (Regex.IsMatch(text, UiStrings.SkipDateEnglishPattern(), RegexOptions.IgnoreCase)) return true;
            if (Regex.IsMatch(text, UiStrings.SkipNumberPattern())) return true;

            // Any layout Guid.TryParse accepts, such as hyphenated or braced forms, marks the
            // value as skippable.
            Guid guid;
            if (Guid.TryParse(text, out guid)) return true;

            // The two user names are compared against the whole trimmed text, ignoring case, so a
            // longer string that merely contains a user name is not skipped.
            if (string.Equals(text, UiStrings.CurrentUserName(), StringComparison.OrdinalIgnoreCase)
                || string.Equals(text, UiStrings.SystemUserName(), StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Derived from the glossary size, not from processor count: integer half of the number of
        /// distinct keys, floored at 1. With 49 keys this gives 24; with 1 key the 0 is raised to
        /// 1.
        /// </summary>
        public static int GetWorkerCount()
        {
            return Math.Max(1, BuiltIn.Count / 2);
        }

        /// <summary>
        /// No letter case is changed here. The result is the target wrapped in whatever the two
        /// identifier affix patterns match in the source.
        /// </summary>
        public static string ApplyCase(string source, string target)
        {
            return MatchSourceIdentifierAffixes(source, target);
        }

        /// <summary>
        /// Patterns are tried in a fixed order and the first match wins. A value matching both the
        /// Hiragana/Katakana and Han patterns comes out Japanese, and one matching both the
        /// Vietnamese and Latin patterns comes out Vietnamese. Blank values and values matching
        /// nothing get the default code, and for Chinese only the general code is returned, never a
        /// variant.
        /// </summary>
        public static string DetectLanguage(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return UiStrings.DefaultLanguageCode();
            }

            if (Regex.IsMatch(value, UiStrings.SourceHangulPattern()))
            {
                return UiStrings.KoreanLanguageCode();
            }

            if (Regex.IsMatch(value, UiStrings.SourceHiraganaKatakanaPattern()))
            {
                return UiStrings.JapaneseLanguageCode();
            }

            if (Regex.IsMatch(value, UiStrings.SourceHanPattern()))
            {
                return UiStrings.ChineseLanguageCode();
            }

            if (Regex.IsMatch(value, UiStrings.SourceVietnamesePattern()))
            {
                return UiStrings.VietnameseLanguageCode();
            }

            if (Regex.IsMatch(value, UiStrings.SourceLatinPattern()))
            {
                return UiStrings.EnglishLanguageCode();
            }

            return UiStrings.DefaultLanguageCode();
        }

        /// <summary>
        /// Folds both Chinese variant codes, in any case, into the general Chinese code. Every
        /// other code is only trimmed and keeps its case, and null becomes an empty string. The
        /// variant comparison runs before trimming, so a variant code with surrounding spaces is
        /// only trimmed, not folded.
        /// </summary>
        private static string NormalizeCode(string value)
        {
            if (string.Equals(value, UiStrings.ChineseSimplifiedLanguageCode(), StringComparison.OrdinalIgnoreCase)
                || string.Equals(value, UiStrings.ChineseTraditionalLanguageCode(), StringComparison.OrdinalIgnoreCase))
            {
                return UiStrings.ChineseLanguageCode();
            }

            return (value ?? string.Empty).Trim();
        }

        /// <summary>
        /// Both sides are normalized before a case-insensitive compare, so the two Chinese variant
        /// codes equal each other and the general code, and null equals an empty string.
        /// </summary>
        private static bool AreSameCode(string first, string second)
        {
            return string.Equals(NormalizeCode(first), NormalizeCode(second), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns the name of the first catalog language whose code normalizes to the same value,
        /// so for the general Chinese code the first listed Chinese variant supplies the name. The
        /// built-in Chinese name is used only when the catalog has no such entry; any other unknown
        /// code is shown as the code itself.
        /// </summary>
        private static string LanguageDisplayName(string code)
        {
            foreach (var language in LanguageCatalog.GetLanguages())
            {
                if (AreSameCode(language.Code, code))
                {
                    return language.Name;
                }
            }

            if (string.Equals(code, UiStrings.ChineseLanguageCode(), StringComparison.OrdinalIgnoreCase))
            {
                return UiStrings.ChineseLanguageName();
            }

            return code;
        }

        /// <summary>
        /// One custom file serves every target language, so its path does not depend on targetCode.
        /// Passing true enables the looser line formats accepted below.
        /// </summary>
        private static string FindCustomExact(string value, string targetCode)
        {
            if (!File.Exists(PackPaths.CustomDictionaryPath))
            {
                return null;
            }

            return FindDictionaryExact(value, targetCode, PackPaths.CustomDictionaryPath, true);
        }

        /// <summary>
        /// Each target language has its own pack file. A missing file simply means no pack match,
        /// and Translate moves on to the glossary.
        /// </summary>
        private static string FindDictionaryExact(string value, string targetCode)
        {
            var path = PackPaths.GetPackPath(targetCode);
            if (!File.Exists(path))
            {
                return null;
            }

            return FindDictionaryExact(value, targetCode, path, false);
        }

        /// <summary>
        /// The whole file is read on every call and scanned from top to bottom, so the first
        /// matching line wins and edits to the file take effect on the next lookup. Keys go through
        /// NormalizeKey on both sides, so case and surrounding spaces are ignored.
        /// </summary>
        private static string FindDictionaryExact(string value, string targetCode, string path, bool customDictionary)
        {
            var key = NormalizeKey(value);
            try
            {
                foreach (var line in File.ReadAllLines(path, System.Text.Encoding.UTF8))
                {
                    var trimmed = line.Trim();
                    // Blank lines are skipped, and so are lines that begin with the comment prefix
                    // once trimmed.
                    if (trimmed.Length == 0 || trimmed.StartsWith(UiStrings.CommentPrefix(), StringComparison.Ordinal))
                    {
                        continue;
                    }

                    // The tab format is key, language code, translation, and columns after the
                    // third are ignored. For example, the line "door\tvi\tX" with value " Door "
                    // and target "vi" returns "X". The code column is compared with targetCode as
                    // given, ignoring case.
                    var parts = trimmed.Split(new[] { '\t' });
                    if (parts.Length >= 3 && string.Equals(NormalizeKey(parts[0]), key, StringComparison.OrdinalIgnoreCase)
                        && string.Equals(parts[1].Trim(), targetCode, StringComparison.OrdinalIgnoreCase))
                    {
                        return parts[2].Trim();
                    }

                    // In the custom file a two-column line whose first column matches returns its
                    // second column for every target, so "door\tX" answers for every target, while
                    // "door\tko\tY" answers only for ko.
                    if (customDictionary && parts.Length == 2 && string.Equals(NormalizeKey(parts[0]), key, StringComparison.OrdinalIgnoreCase))
                    {
                        return parts[parts.Length - 1].Trim();
                    }

                    // Only the custom file accepts key=value lines. The split is at the first '=',
                    // so "a=b=c" maps "a" to "b=c", and separator > 0 rejects lines that begin
                    // with '='.
                    var separator = trimmed.IndexOf('=');
                    if (customDictionary && separator > 0)
                    {
                        var source = trimmed.Substring(0, separator).Trim();
                        var target = trimmed.Substring(separator + 1).Trim();
                        if (string.Equals(NormalizeKey(source), key, StringComparison.OrdinalIgnoreCase))
                        {
                            return target;
                        }
                    }
                }
            }
            catch
            {
            }

            // Any exception while reading, such as a locked or unreadable file, is swallowed by
            // the empty catch and ends here, so a read error looks the same as no match.
            return null;
        }

        /// <summary>
        /// Keys compare case-insensitively. A later Add with the same normalized key replaces the
        /// earlier entry outright rather than merging, so the order of these calls decides which
        /// entry survives when terms coincide.
        /// </summary>
        private static Dictionary<string, Dictionary<string, string>> CreateBuiltIn()
        {
            var map = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

            // Each block keys an English term and lists code and translation pairs for Vietnamese,
            // Korean, both Chinese variants, Japanese and English, with the English pair mapping
            // the term to itself.
            Add(map, UiStrings.Term1(),
                UiStrings.VietnameseLanguageCode(), UiStrings.Term1Vietnamese(),
                UiStrings.KoreanLanguageCode(), UiStrings.Term1Korean(),
                UiStrings.ChineseSimplifiedLanguageCode(), UiStrings.Term1ChineseSimplified(),
                UiStrings.ChineseTraditionalLanguageCode(), UiStrings.Term1ChineseTraditional(),
                UiStrings.JapaneseLanguageCode(), UiStrings.Term1Japanese(),
                UiStrings.EnglishLanguageCode(), UiStrings.Term1());

            Add(map, UiStrings.Term2(),
                UiStrings.VietnameseLanguageCode(), UiStrings.Term2Vietnamese(),
                UiStrings.KoreanLanguageCode(), UiStrings.Term2Korean(),
                UiStrings.ChineseSimplifiedLanguageCode(), UiStrings.Term2ChineseSimplified(),
                UiStrings.ChineseTraditionalLanguageCode(), UiStrings.Term2ChineseTraditional(),
                UiStrings.JapaneseLanguageCode(), UiStrings.Term2Japanese(),
                UiStrings.EnglishLanguageCode(), UiStrings.Term2());

            Add(map, UiStrings.Term3(),
                UiStrings.VietnameseLanguageCode(), UiStrings.Term3Vietnamese(),
                UiStrings.KoreanLanguageCode(), UiStrings.Term3Korean(),
                UiStrings.ChineseSimplifiedLanguageCode(), UiStrings.Term3ChineseSimplified(),
                UiStrings.ChineseTraditionalLanguageCode(), UiStrings.Term3ChineseTraditional(),
                UiStrings.JapaneseLanguageCode(), UiStrings.Term3Japanese(),
                UiStrings.EnglishLanguageCode(), UiStrings.Term3());

            Add(map, UiStrings.Term4(),
                UiStrings.VietnameseLanguageCode(), UiStrings.Term4Vietnamese(),
                UiStrings.KoreanLanguageCode(), UiStrings.Term4Korean(),
                UiStrings.ChineseSimplifiedLanguageCode(), UiStrings.Term4ChineseSimplified(),
                UiStrings.ChineseTraditionalLanguageCode(), UiStrings.Term4ChineseTraditional(),
                UiStrings.JapaneseLanguageCode(), UiStrings.Term4Japanese(),
                UiStrings.EnglishLanguageCode(), UiStrings.Term4());

            Add(map, UiStrings.Term5(),
                UiStrings.VietnameseLanguageCode(), UiStrings.Term5Vietnamese(),
                UiStrings.KoreanLanguageCode(), UiStrings.Term5Korean(),
                UiStrings.ChineseSimplifiedLanguageCode(), UiStrings.Term5ChineseSimplified(),
                UiStrings.ChineseTraditionalLanguageCode(), UiStrings.Term5ChineseSimplified(),
                UiStrings.JapaneseLanguageCode(), UiStrings.Term5Japanese(),
                UiStrings.EnglishLanguageCode(), UiStrings.Term5());

            Add(map, UiStrings.Term6(),
                UiStrings.VietnameseLanguageCode(), UiStrings.Term6Vietnamese(),
                UiStrings.KoreanLanguageCode(), UiStrings.Term6Korean(),
                UiStrings.ChineseSimplifiedLanguageCode(), UiStrings.Term6ChineseSimplified(),
                UiStrings.ChineseTraditionalLanguageCode(), UiStrings.Term6ChineseTraditional(),
                UiStrings.JapaneseLanguageCode(), UiStrings.Term6Japanese(),
                UiStrings.EnglishLanguageCode(), UiStrings.Term6());

            Add(map, UiStrings.Term7(),
                UiStrings.VietnameseLanguageCode(), UiStrings.Term7Vietnamese(),
                UiStrings.KoreanLanguageCode(), UiStrings.Term7Korean(),
                UiStrings.ChineseSimplifiedLanguageCode(), UiStrings.Term7ChineseSimplified(),
                UiStrings.ChineseTraditionalLanguageCode(), UiStrings.Term7ChineseTraditional(),
                UiStrings.JapaneseLanguageCode(), UiStrings.Term7Japanese(),
                UiStrings.EnglishLanguageCode(), UiStrings.Term7());

            Add(map, UiStrings.Term8(),
                UiStrings.VietnameseLanguageCode(), UiStrings.Term8Vietnamese(),
                UiStrings.KoreanLanguageCode(), UiStrings.Term8Korean(),
                UiStrings.ChineseSimplifiedLanguageCode(), UiStrings.Term8ChineseSimplified(),
                UiStrings.ChineseTraditionalLanguageCode(), UiStrings.Term8ChineseSimplified(),
                UiStrings.JapaneseLanguageCode(), UiStrings.Term8Japanese(),
                UiStrings.EnglishLanguageCode(), UiStrings.Term8());

            Add(map, UiStrings.Term9(),
                UiStrings.VietnameseLanguageCode(), UiStrings.Term9Vietnamese(),
                UiStrings.KoreanLanguageCode(), UiStrings.Term9Korean(),
                UiStrings.ChineseSimplifiedLanguageCode(), UiStrings.Term9ChineseSimplified(),
                UiStrings.ChineseTraditionalLanguageCode(), UiStrings.Term9ChineseSimplified(),
                UiStrings.JapaneseLanguageCode(), UiStrings.Term9ChineseSimplified(),
                UiStrings.EnglishLanguageCode(), UiStrings.Term9());

            Add(map, UiStrings.Term10(),
                UiStrings.VietnameseLanguageCode(), UiStrings.Term10Vietnamese(),
                UiStrings.KoreanLanguageCode(), UiStrings.Term10Korean(),
                UiStrings.ChineseSimplifiedLanguageCode(), UiStrings.Term10ChineseSimplified(),
                UiStrings.ChineseTraditionalLanguageCode(), UiStrings.Term10ChineseSimplified(),
                UiStrings.JapaneseLanguageCode(), UiStrings.Term10ChineseSimplified(),
                UiStrings.EnglishLanguageCode(), UiStrings.Term10());

            Add(map, UiStrings.Term11(),
                UiStrings.VietnameseLanguageCode(), UiStrings.Term11Vietnamese(),
                UiStrings.KoreanLanguageCode(), UiStrings.Term11Korean(),
                UiStrings.ChineseSimplifiedLanguageCode(), UiStrings.Term11ChineseSimplified(),
                UiStrings.ChineseTraditionalLanguageCode(), UiStrings.Term11ChineseTraditional(),
                UiStrings.JapaneseLanguageCode(), UiStrings.Term11ChineseTraditional(),
                UiStrings.EnglishLanguageCode(), UiStrings.Term11());

            Add(map, UiStrings.Term12(),
                UiStrings.VietnameseLanguageCode(), UiStrings.Term12Vietnamese(),
                UiStrings.KoreanLanguageCode(), UiStrings.Term12Korean(),
                UiStrings.ChineseSimplifiedLanguageCode(), UiStrings.Term12ChineseSimplified(),
                UiStrings.ChineseTraditionalLanguageCode(), UiStrings.Term12ChineseSimplified(),
                UiStrings.JapaneseLanguageCode(), UiStrings.Term12Japanese(),
                UiStrings.EnglishLanguageCode(), UiStrings.Term12());

            Add(map, UiStrings.Term13(),
                UiStrings.VietnameseLanguageCode(), UiStrings.Term13Vietnamese(),
                UiStrings.KoreanLanguageCode(), UiStrings.Term13Korean(),
                UiStrings.ChineseSimplifiedLanguageCode(), UiStrings.Term13ChineseSimplified(),
                UiStrings.ChineseTraditionalLanguageCode(), UiStrings.Term13ChineseTraditional(),
                UiStrings.JapaneseLanguageCode(), UiStrings.Term13Japanese(),
                UiStrings.EnglishLanguageCode(), UiStrings.Term13());

            Add(map, UiStrings.Term14(),
                UiStrings.VietnameseLanguageCode(), UiStrings.Term14Vietnamese(),
                UiStrings.KoreanLanguageCode(), UiStrings.Term14Korean(),
                UiStrings.ChineseSimplifiedLanguageCode(), UiStrings.Term14ChineseSimplified(),
                UiStrings.ChineseTraditionalLanguageCode(), UiStrings.Term14ChineseSimplified(),
                UiStrings.JapaneseLanguageCode(), UiStrings.Term14Japanese(),
                UiStrings.EnglishLanguageCode(), UiStrings.Term14());

            Add(map, UiStrings.Term15(),
                UiStrings.VietnameseLanguageCode(), UiStrings.Term15Vietnamese(),
                UiStrings.KoreanLanguageCode(), UiStrings.Term15Korean(),
                UiStrings.ChineseSimplifiedLanguageCode(), UiStrings.Term15ChineseSimplified(),
                UiStrings.ChineseTraditionalLanguageCode(), UiStrings.Term15ChineseSimplified(),
                UiStrings.JapaneseLanguageCode(), UiStrings.Term15Japanese(),
                UiStrings.EnglishLanguageCode(), UiStrings.Term15());

            Add(map, UiStrings.Term16(),
                UiStrings.VietnameseLanguageCode(), UiStrings.Term16Vietnamese(),
                UiStrings.KoreanLanguageCode(), UiStrings.Term16Korean(),
                UiStrings.ChineseSimplifiedLanguageCode(), UiStrings.Term16ChineseSimplified(),
                UiStrings.ChineseTraditionalLanguageCode(), UiStrings.Term16ChineseTraditional(),
                UiStrings.JapaneseLanguageCode(), UiStrings.Term16Japanese(),
                UiStrings.EnglishLanguageCode(), UiStrings.Term16());

            Add(map, UiStrings.Term17(),
                UiStrings.VietnameseLanguageCode(), UiStrings.Term17Vietnamese(),
                UiStrings.KoreanLanguageCode(), UiStrings.Term17Korean(),
                UiStrings.ChineseSimplifiedLanguageCode(), UiStrings.Term17ChineseSimplified(),
                UiStrings.ChineseTraditionalLanguageCode(), UiStrings.Term17ChineseTraditional(),
                UiStrings.JapaneseLanguageCode(), UiStrings.Term17Japanese(),
                UiStrings.EnglishLanguageCode(), UiStrings.Term17());

            Add(map, UiStrings.Term18(),
                UiStrings.VietnameseLanguageCode(), UiStrings.Term18Vietnamese(),
                UiStrings.KoreanLanguageCode(), UiStrings.Term18Korean(),
                UiStrings.ChineseSimplifiedLanguageCode(), UiStrings.Term18ChineseSimplified(),
                UiStrings.ChineseTraditionalLanguageCode(), UiStrings.Term18ChineseTraditional(),
                UiStrings.JapaneseLanguageCode(), UiStrings.Term18Japanese(),
                UiStrings.EnglishLanguageCode(), UiStrings.Term18());

            Add(map, UiStrings.Term19(),
                UiStrings.VietnameseLanguageCode(), UiStrings.Term19Vietnamese(),
                UiStrings.KoreanLanguageCode(), UiStrings.Term19Korean(),
                UiStrings.ChineseSimplifiedLanguageCode(), UiStrings.Term19ChineseSimplified(),
                UiStrings.ChineseTraditionalLanguageCode(), UiStrings.Term19ChineseTraditional(),
                UiStrings.JapaneseLanguageCode(), UiStrings.Term19Japanese(),
                UiStrings.EnglishLanguageCode(), UiStrings.Term19());

            Add(map, UiStrings.Term20(),
                UiStrings.VietnameseLanguageCode(), UiStrings.Term20Vietnamese(),
                UiStrings.KoreanLanguageCode(), UiStrings.Term20Korean(),
                UiStrings.ChineseSimplifiedLanguageCode(), UiStrings.Term20ChineseSimplified(),
                UiStrings.ChineseTraditionalLanguageCode(), UiStrings.Term20ChineseTraditional(),
                UiStrings.JapaneseLanguageCode(), UiStrings.Term20ChineseTraditional(),
                UiStrings.EnglishLanguageCode(), UiStrings.Term20());

            Add(map, UiStrings.Term21(),
                UiStrings.VietnameseLanguageCode(), UiStrings.Term21Vietnamese(),
                UiStrings.KoreanLanguageCode(), UiStrings.Term21Korean(),
                UiStrings.ChineseSimplifiedLanguageCode(), UiStrings.Term21ChineseSimplified(),
                UiStrings.ChineseTraditionalLanguageCode(), UiStrings.Term21ChineseTraditional(),
                UiStrings.JapaneseLanguageCode(), UiStrings.Term21Japanese(),
                UiStrings.EnglishLanguageCode(), UiStrings.Term21());

            Add(map, UiStrings.Term22(),
                UiStrings.VietnameseLanguageCode(), UiStrings.Term22Vietnamese(),
                UiStrings.KoreanLanguageCode(), UiStrings.Term22Korean(),
                UiStrings.ChineseSimplifiedLanguageCode(), UiStrings.Term22ChineseSimplified(),
                UiStrings.ChineseTraditionalLanguageCode(), UiStrings.Term22ChineseSimplified(),
                UiStrings.JapaneseLanguageCode(), UiStrings.Term22Japanese(),
                UiStrings.EnglishLanguageCode(), UiStrings.Term22());

            Add(map, UiStrings.Term23(),
                UiStrings.VietnameseLanguageCode(), UiStrings.Term23Vietnamese(),
                UiStrings.KoreanLanguageCode(), UiStrings.Term23Korean(),
                UiStrings.ChineseSimplifiedLanguageCode(), UiStrings.Term23ChineseSimplified(),
                UiStrings.ChineseTraditionalLanguageCode(), UiStrings.Term23ChineseSimplified(),
                UiStrings.JapaneseLanguageCode(), UiStrings.Term23Japanese(),
                UiStrings.EnglishLanguageCode(), UiStrings.Term23());

            Add(map, UiStrings.Term24(),
                UiStrings.VietnameseLanguageCode(), UiStrings.Term24Vietnamese(),
                UiStrings.KoreanLanguageCode(), UiStrings.Term24Korean(),
                UiStrings.ChineseSimplifiedLanguageCode(), UiStrings.Term24ChineseSimplified(),
                UiStrings.ChineseTraditionalLanguageCode(), UiStrings.Term24ChineseSimplified(),
                UiStrings.JapaneseLanguageCode(), UiStrings.Term24Japanese(),
                UiStrings.EnglishLanguageCode(), UiStrings.Term24());

            Add(map, UiStrings.Term25(),
                UiStrings.VietnameseLanguageCode(), UiStrings.Term25Vietnamese(),
                UiStrings.KoreanLanguageCode(), UiStrings.Term25Korean(),
                UiStrings.ChineseSimplifiedLanguageCode(), UiStrings.Term25ChineseSimplified(),
                UiStrings.ChineseTraditionalLanguageCode(), UiStrings.Term25ChineseTraditional(),
                UiStrings.JapaneseLanguageCode(), UiStrings.Term25Japanese(),
                UiStrings.EnglishLanguageCode(), UiStrings.Term25());

            Add(map, UiStrings.Term26(),
                UiStrings.VietnameseLanguageCode(), UiStrings.Term26Vietnamese(),
                UiStrings.KoreanLanguageCode(), UiStrings.Term26Korean(),
                UiStrings.ChineseSimplifiedLanguageCode(), UiStrings.Term26ChineseSimplified(),
                UiStrings.ChineseTraditionalLanguageCode(), UiStrings.Term26ChineseTraditional(),
                UiStrings.JapaneseLanguageCode(), UiStrings.Term26Japanese(),
                UiStrings.EnglishLanguageCode(), UiStrings.Term26());

            Add(map, UiStrings.Term27(),
                UiStrings.VietnameseLanguageCode(), UiStrings.Term27Vietnamese(),
                UiStrings.KoreanLanguageCode(), UiStrings.Term27Korean(),
                UiStrings.ChineseSimplifiedLanguageCode(), UiStrings.Term27ChineseSimplified(),
                UiStrings.ChineseTraditionalLanguageCode(), UiStrings.Term27ChineseSimplified(),
                UiStrings.JapaneseLanguageCode(), UiStrings.Term27Japanese(),
                UiStrings.EnglishLanguageCode(), UiStrings.Term27());

            Add(map, UiStrings.Term28(),
                UiStrings.VietnameseLanguageCode(), UiStrings.Term28Vietnamese(),
                UiStrings.KoreanLanguageCode(), UiStrings.Term28Korean(),
                UiStrings.ChineseSimplifiedLanguageCode(), UiStrings.Term28ChineseSimplified(),
                UiStrings.ChineseTraditionalLanguageCode(), UiStrings.Term28ChineseTraditional(),
                UiStrings.JapaneseLanguageCode(), UiStrings.Term28ChineseTraditional(),
                UiStrings.EnglishLanguageCode(), UiStrings.Term28());

            Add(map, UiStrings.Term29(),
                UiStrings.VietnameseLanguageCode(), UiStrings.Term29Vietnamese(),
                UiStrings.KoreanLanguageCode(), UiStrings.Term29Korean(),
                UiStrings.ChineseSimplifiedLanguageCode(), UiStrings.Term29ChineseSimplified(),
                UiStrings.ChineseTraditionalLanguageCode(), UiStrings.Term29ChineseSimplified(),
                UiStrings.JapaneseLanguageCode(), UiStrings.Term29Japanese(),
                UiStrings.EnglishLanguageCode(), UiStrings.Term29());

            // Reverse entries keyed by Korean, Chinese or Japanese forms of selected terms. Each
            // maps back only to English and Vietnamese, so these values translate only to those
            // two targets. Any such key that coincides with an earlier one replaces it.
            Add(map, UiStrings.Term25Korean(), UiStrings.EnglishLanguageCode(), UiStrings.Term25(), UiStrings.VietnameseLanguageCode(), UiStrings.Term25Vietnamese());
            Add(map, UiStrings.Term1Korean(), UiStrings.EnglishLanguageCode(), UiStrings.Term1(), UiStrings.VietnameseLanguageCode(), UiStrings.Term1Vietnamese());
            Add(map, UiStrings.Term2Korean(), UiStrings.EnglishLanguageCode(), UiStrings.Term2(), UiStrings.VietnameseLanguageCode(), UiStrings.Term2Vietnamese());
            Add(map, UiStrings.Term3Korean(), UiStrings.EnglishLanguageCode(), UiStrings.Term3(), UiStrings.VietnameseLanguageCode(), UiStrings.Term3Vietnamese());
            Add(map, UiStrings.Term18Korean(), UiStrings.EnglishLanguageCode(), UiStrings.Term18(), UiStrings.VietnameseLanguageCode(), UiStrings.Term18Vietnamese());
            Add(map, UiStrings.Term13Korean(), UiStrings.EnglishLanguageCode(), UiStrings.Term13(), UiStrings.VietnameseLanguageCode(), UiStrings.Term13Vietnamese());
            Add(map, UiStrings.Term30Korean(), UiStrings.EnglishLanguageCode(), UiStrings.Term30(), UiStrings.VietnameseLanguageCode(), UiStrings.Term30Vietnamese());
            Add(map, UiStrings.Term1ChineseSimplified(), UiStrings.EnglishLanguageCode(), UiStrings.Term1(), UiStrings.VietnameseLanguageCode(), UiStrings.Term1Vietnamese());
            Add(map, UiStrings.Term2ChineseSimplified(), UiStrings.EnglishLanguageCode(), UiStrings.Term2(), UiStrings.VietnameseLanguageCode(), UiStrings.Term2Vietnamese());
            Add(map, UiStrings.Term3ChineseSimplified(), UiStrings.EnglishLanguageCode(), UiStrings.Term3(), UiStrings.VietnameseLanguageCode(), UiStrings.Term3Vietnamese());
            Add(map, UiStrings.Term1ChineseTraditional(), UiStrings.EnglishLanguageCode(), UiStrings.Term1(), UiStrings.VietnameseLanguageCode(), UiStrings.Term1Vietnamese());
            Add(map, UiStrings.Term2ChineseTraditional(), UiStrings.EnglishLanguageCode(), UiStrings.Term2(), UiStrings.VietnameseLanguageCode(), UiStrings.Term2Vietnamese());
            Add(map, UiStrings.Term3ChineseTraditional(), UiStrings.EnglishLanguageCode(), UiStrings.Term3(), UiStrings.VietnameseLanguageCode(), UiStrings.Term3Vietnamese());
            Add(map, UiStrings.Term1Japanese(), UiStrings.EnglishLanguageCode(), UiStrings.Term1(), UiStrings.VietnameseLanguageCode(), UiStrings.Term1Vietnamese());
            Add(map, UiStrings.Term2Japanese(), UiStrings.EnglishLanguageCode(), UiStrings.Term2(), UiStrings.VietnameseLanguageCode(), UiStrings.Term2Vietnamese());
            Add(map, UiStrings.Term3Japanese(), UiStrings.EnglishLanguageCode(), UiStrings.Term3(), UiStrings.VietnameseLanguageCode(), UiStrings.Term3Vietnamese());
            // Vietnamese forms of a few terms map back to English only.
            Add(map, UiStrings.Term1Vietnamese(), UiStrings.EnglishLanguageCode(), UiStrings.Term1());
            Add(map, UiStrings.Term2Vietnamese(), UiStrings.EnglishLanguageCode(), UiStrings.Term2());
            Add(map, UiStrings.Term3Vietnamese(), UiStrings.EnglishLanguageCode(), UiStrings.Term3());
            Add(map, UiStrings.Term18Vietnamese(), UiStrings.EnglishLanguageCode(), UiStrings.Term18());

            return map;
        }

        /// <summary>
        /// Pairs are read as code, translation, code, translation. A repeated code keeps its last
        /// translation, and a trailing unpaired element is ignored: for five items
        /// ("vi","A","ko","B","en"), the loop stops at i=4 because 5 is not greater than 5, giving
        /// vi→A and ko→B.
        /// </summary>
        private static void Add(Dictionary<string, Dictionary<string, string>> map, string source, params string[] pairs)
        {
            var target = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for (var i = 0; i + 1 < pairs.Length; i += 2)
            {
                target[pairs[i]] = pairs[i + 1];
            }

            map[NormalizeKey(source)] = target;
        }

        /// <summary>
        /// Regex.Match yields an empty Value when nothing matches, so a missing affix adds nothing.
        /// For example, a prefix match "p", a suffix match "s" and target "t" give "pts". Both
        /// affixes are taken from the source text only.
        /// </summary>
        private static string MatchSourceIdentifierAffixes(string source, string target)
        {
            var prefix = Regex.Match(source, UiStrings.SourceIdentifierPrefixPattern()).Value;
            var suffix = Regex.Match(source, UiStrings.SourceIdentifierSuffixPattern()).Value;
            return prefix + target + suffix;
        }

        /// <summary>
        /// Null becomes an empty key. Otherwise surrounding whitespace is removed and letters are
        /// lower-cased with the invariant culture, so " Door " and "door" share a key whatever the
        /// current culture.
        /// </summary>
        private static string NormalizeKey(string value)
        {
            return value == null ? string.Empty : value.Trim().ToLowerInvariant();
        }
    }
}
