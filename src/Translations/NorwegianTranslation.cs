/*
 * Supplies the Norwegian text table: the constructor hands a fixed English-to-Norwegian dictionary
 * to Translator, whose Translate methods look up each English message and fall back to the English
 * text for any key that is absent or has a blank value.
 */
using System.Collections.Generic;

namespace AppUpdater.Translations
{
    /// <summary>
    /// Has no access modifier, so it is internal to the assembly; App.OnStartup always creates this
    /// translation as the application's translator.
    /// </summary>
    class NorwegianTranslation : Translator
    {
        /// <summary>
        /// Keys must match the English text passed to Translate exactly, including case, trailing
        /// spaces and placeholders, or the English text is shown. Values with {0} or {1} go through
        /// String.Format, so "Downloading {0}..." with "setup.exe" gives "Laster ned setup.exe...",
        /// and an index beyond the supplied arguments throws FormatException. The collection
        /// initializer calls Add, so a repeated key would throw ArgumentException when the object
        /// is built.
        /// </summary>
        public NorwegianTranslation() : 
            base( (new Dictionary<string, string>() 
            {
                { "Update complete", "Oppdatering fullført" },
                { "Update complete!", "Oppdatering fullført!" },
                { "Temporary directory:", "Midlertidlig mappe: " },
                { "Success", "Vellykket"},
                { "Source directory doesn't exists or cannot be found: {0}", "Kildemappen eksisterer ikke eller kan ikke bli funnet: {0}" },
                { "Server returned empty response", "Serveren har sendt et tomt svar" },
                { "Provided temporary directory doesn't exists", "Angitt midlertidig mappe eksisterer ikke" },
                { "No response from the server", "Mottar ingen svar far serveren" },
                { "Invalid program directory specified", "Ugyldig programmappe angitt" },
                { "Install", "Installer" },
                { "files", "filer" },
                { "Copied '{0}' file from old installation directory: {1}", "Copierte '{0}' fil fra gammel installasjonsmappe: {1}" },
                { "Copied '{0}' directory from old installation directory: {1}", "Copierte '{0}' mapper fra gammel installasjonsmappe: {1}" },
                { "file", "fil" },
                { "Error while launching application!", "Error ved oppstart av applikasjon!" },
                { "Error while downloading data", "Error ved nedlasting av data" },
                { "Error during update", "Error ved oppdatering" },
                { "Downloading {0}...", "Laster ned {0}..."},
                {"Cannot write to: {0}", "Kan ikke skrive til: {0}"},
                { "Cannot launch main application!", "Kan ikke starte hovedapplikasjon!" },
                { "Cannot connect to remote server. Please check your internet connection", "Kan ikke koble til ekstern server. Vennligst sjekk Internett-tilkoblingen din." },
                { "Aborted", "Avbrutt" },
                { "Abort", "Avbryt" },
                { "{0} {1} need update", "{0} {1} må oppdateres" },
                { "Update", "Oppdater" },
                { "Handheld Reader Update - Version: ", "Håndholdt Leser Oppdatering - Versjon: "},
                { "Downloading...", "Laster ned..." },
                { "{0} copied", "{0} kopiert"},
                { "Handheld Reader update not found", "Kan ikke finne noen oppdatering for håndholdt leser"},
                { "Handheld Reader update found", "Oppdatering for håndholdt leser funnet"},
                { "Download .NET 4.5", "Last ned .NET 4.5"},
                {"Retry?", "Prøv igjen?" }
            }))
        {
        }
    }
}
