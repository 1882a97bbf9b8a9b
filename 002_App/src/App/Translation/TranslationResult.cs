/*
 * Holds one translated text, its status and detail, as decoded by TranslateBatch.
 */
using System.Windows.Forms;

namespace App.Translation
{
    internal sealed class TranslationResult
    {
        public string Text;
        public string Status;
        public string Detail;
    }
}
