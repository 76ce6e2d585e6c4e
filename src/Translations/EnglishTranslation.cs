/*
 * With an empty table, every Translate call returns its English input, formatted if needed.
 */
using System.Collections.Generic;

namespace AppUpdater.Translations
{
    public class EnglishTranslation : Translator
    {
        public EnglishTranslation() : base(new Dictionary<string, string>()) { }
    }
}
