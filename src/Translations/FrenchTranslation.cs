/*
 * Supplies a French text table by passing a fixed English-to-French dictionary to Translator,
 * which returns the French value for an exact English key and otherwise falls back to the English
 * text itself.
 */
using System.Collections.Generic;

namespace AppUpdater.Translations
{
    /// <summary>
    /// Public and parameterless, so it can be created wherever a Translator is expected.
    /// </summary>
    public class FrenchTranslation : Translator
    {
        /// <summary>
        /// Keys must match the English text passed to Translate character for character, including
        /// the trailing space in the version entry, or the English text is shown instead. Values
        /// with placeholders are filled by String.Format, e.g. "{0} copied" with "data.dll" gives
        /// "data.dll copié". An index beyond the supplied arguments throws FormatException, and a
        /// repeated key would make Add throw ArgumentException during construction.
        /// </summary>
        public FrenchTranslation() :
            base((new Dictionary<string, string>()
            {
                {"Update complete", "Mise à jour complète" },
                {"Update complete!", "Mise à jour terminée!" },
                {"Temporary directory:", "Répertoire temporaire:" },
                {"Success", "Succès"},
                {"Source directory doesn't exists or cannot be found: {0}", "Le répertoire source n'existe ou ne peut être trouvé: {0}" },
                {"Server returned empty response", "Le serveur a renvoyé la réponse vide" },
                {"Provided temporary directory doesn't exists", "Répertoire temporaire prévue n'existe pas" },
                {"No response from the server", "Pas de réponse du serveur" },
                {"Invalid program directory specified", "Invalide répertoire du programme spécifié" },
                {"Install", "Installez" },
                {"files", "fichiers" },
                {"Copied '{0}' file from old installation directory: {1}", "Copié '{0}' file de l'ancien répertoire d'installation: {1}" },
                {"Copied '{0}' directory from old installation directory: {1}", "Copié '{0}' répertoire de l'ancien répertoire d'installation: {1}" },
                {"file", "fichier" },
                {"Error while launching application!", "Erreur lors du lancement de l'application!" },
                {"Error while downloading data", "Erreur lors du téléchargement de données" },
                {"Error during update", "Erreur lors de mise à jour" },
                {"Downloading {0}...", "Téléchargement {0}..."},
                {"Cannot write to: {0}", "Impossible d'écrire sur: {0}" },
                {"Cannot launch main application!", "Impossible de lancer l'application principale!" },
                {"Cannot connect to remote server. Please check your internet connection", "Impossible de se connecter au serveur distant. S'il vous plaît vérifier votre connexion internet" },
                {"Aborted", "Avorté" },
                {"Abort", "Abandonner" },
                {"{0} {1} need update", "{0} {1} doivent mettre à jour" },
                {"Update", "mettre à jour" },
                {"Handheld Reader Update - Version: ", "Handheld Reader Update - Version: "},
                {"Downloading...", "Téléchargement..." },
                {"{0} copied", "{0} copié"},
                {"Handheld Reader update not found", "Aucune mise à jour pour Handheld Reader"},
                {"Handheld Reader update found", "Mise à jourHandheld Reader trouvé"},
                {"Download .NET 4.5", "Télécharger .NET 4.5"},
                {"Retry?", "Réessayez?" }
                }))
        {

        }
    }
}
