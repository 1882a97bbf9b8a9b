/*
 * Texts of the separate-floors window, in the window's language (Spanish).
 */
namespace CYSAREX.Localization
{
    public static class Strings
    {
        public const string SEPARAR_PISOS_BTN_SEPARAR = "Separar Pisos";
    }
}
