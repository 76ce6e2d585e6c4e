/*
 * Sets up shared state before the first window opens: picks the Norwegian translator, copies the
 * file-list name into DirectoryInfo, detects a first run and chooses which program to start from
 * the command line. base.OnStartup, called last, then opens MainWindow from StartupUri, so all
 * these fields are set before that window uses them.
 */
using System;
using System.IO;
using System.Windows;
using AppUpdater.Translations;

namespace AppUpdater
{
	public partial class App : Application
	{
		public static string[] IgnoredFiles = new string[] { "data.bin", "LicenseFile.xml" };
		public Translator translator;
        public bool PreventApplicationRun;
        public bool FirstRun;
        public string app_to_run;

		protected override void OnStartup(StartupEventArgs e)
		{
            translator = new NorwegianTranslation();
			DirectoryInfo.FilelistFilename = Settings.FilelistFilename;

            // Deteksjon at første run
            FirstRun = !File.Exists(Settings.DirectoryToUpdate+"\\FileList.xml");
            
            // Sjekke kommandolinja om det er valgt å starte med en annen app
            try
            {
                // args[0] is the updater's own path, so args[1] is the first user argument.
                // Matching is exact and case-sensitive, so "hhrpl" or any unknown word falls
                // through to "HHR Melrovik.exe".
                var args = Environment.GetCommandLineArgs();

                if (args != null && args.Length > 1 && args[1] != null)
                {
                    app_to_run = args[1];
                    if (app_to_run.Equals("HHRManager"))
                    {
                        app_to_run = "HHR Manager.exe";
                    }
                    else if (app_to_run.Equals("HHRPL"))
                    {
                        app_to_run = "HHR ProgramLoader.exe";
                    }
                    else
                    {
                        app_to_run = "HHR Melrovik.exe";
                    }
                }
                else
                {
                    app_to_run = "HHR Melrovik.exe";
                }
            }
            catch (Exception)
            {
                // If reading the command line throws, the manager application is chosen instead of
                // the usual default.
                app_to_run = "HHR Manager.exe";
            }

			base.OnStartup(e);
		}

		private string GetExceptionMessage(Exception ex)
		{
			if (ex == null)
			{
				return "";
			}

			// Walks the InnerException chain recursively, one line per level: an outer "A" with an
			// inner "B" gives "Message: A\nMessage: B\n", and a null exception gives an empty
			// string.
			return "Message: " + ex.Message + "\n" + GetExceptionMessage(ex.InnerException);
		}
	}
}
