/*
 * Plain data holders for one translation run: its options, and named choices of scope and
 * category. ToString returns Name, so anything that shows these objects as text shows their name.
 */
namespace App.Translation
{
    internal class TranslationOptions
    {
        public ScopeSelection Scope;
        public CategorySelection Category;
        /// <summary>
        /// Both language codes come from resources by default. SkipTechnicalText starts as true;
        /// the two include flags start as false.
        /// </summary>
        public string SourceLanguageCode = Resources.UiStrings.Ni();
        public string TargetLanguageCode = Resources.UiStrings.jp();
        public bool IncludeFamilyTypeNames;
        public bool IncludeFamilyNames;
        public bool SkipTechnicalText = true;
    }

    internal class ScopedName
    {
        public ScopeSelection Scope;
        public string Name;

        public ScopedName(ScopeSelection scope, string name)
        {
            Scope = scope;
            Name = name;
        }

        public override string ToString()
        {
            return Name;
        }
    }

    internal class CategoryName
    {
        public CategorySelection Category;
        public string Name;

        public CategoryName(CategorySelection category, string name)
        {
            Category = category;
            Name = name;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
