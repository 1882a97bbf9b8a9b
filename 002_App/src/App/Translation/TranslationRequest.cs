/*
 * Carries one text to translate, with its source and target codes, as input to
 * ArgosEngine.TranslateBatch.
 */
using System.Windows.Forms;

namespace App.Translation
{
    internal sealed class TranslationRequest
    {
        public string SourceLanguage;
        public string TargetLanguage;
        public string Text;
        public TranslationRequest(string sourceLanguage, string targetLanguage, string text)
        {
            SourceLanguage = sourceLanguage;
            TargetLanguage = targetLanguage;
            Text = text;
        }
    }
}
