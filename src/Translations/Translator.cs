/*
 * Looks up display strings by their English text and returns the stored translation, falling back
 * to the English text itself when there is no usable entry.
 */
using System;
using System.Collections.Generic;
namespace AppUpdater.Translations
{
    public class Translator
    {
        private Dictionary<string, string> _translations;

        public Translator(Dictionary<string, string> translations)
        {
            if (translations == null)
            {
                throw new ArgumentNullException("translations");
            }

            _translations = translations;
        }

        public string Translate(string base_text)
        {
            // A key that is missing, or mapped to a null, empty or whitespace value, yields
            // base_text unchanged; a null base_text makes ContainsKey throw ArgumentNullException.
            if (_translations.ContainsKey(base_text) && !String.IsNullOrWhiteSpace(_translations[base_text]))
            {
                return _translations[base_text];
            }
            return base_text;
        }

        /// <summary>
        /// Same fallback rule, then String.Format; with the Norwegian table, Translate("Downloading
        /// {0}...", "a.zip") returns "Laster ned a.zip...", and a placeholder index beyond
        /// format_arguments throws FormatException.
        /// </summary>
        public string Translate(string base_text_format, params object[] format_arguments)
        {
            if (_translations.ContainsKey(base_text_format) && !String.IsNullOrWhiteSpace(_translations[base_text_format]))
            {
                return String.Format(_translations[base_text_format], format_arguments);
            }
            return String.Format(base_text_format, format_arguments);
        }
    }
}
