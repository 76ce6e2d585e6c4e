/*
 * Runs the updater window. The constructor translates the UI and checks the .NET registry Release
 * value; if it is high enough, it builds a DirectoryUpdater and arms a one-shot timer. When the
 * timer fires, the file check runs on the UI thread. With nothing to update the app shuts down;
 * otherwise the button starts or aborts the download, and updater events drive the progress bar
 * and status text. After a successful finish, a first run also creates shortcuts and copies data
 * files from fixed install folders. When the window then closes, the target program is launched
 * unless PreventApplicationRun is still set.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Navigation;
using System.Windows.Threading;
using AppUpdater.Translations;

namespace AppUpdater
{
	/// <summary>
	/// Логика взаимодействия для MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window
	{
        /// <summary>
        /// Translator taken from the App, used for every user-visible string, including formatted
        /// ones such as "{0} {1} need update".
        /// </summary>
        private Translator _translator;
        private App _App;
        /// <summary>
        /// Stays null when the .NET check fails, so Window_Closing and Window_Closed test it before
        /// use.
        /// </summary>
        private DirectoryUpdater _Updater;
        /// <summary>
        /// Set when the user aborts or answers No to a retry prompt; _Updater_UpdateFinished then
        /// skips the success path and shutdown.
        /// </summary>
        private bool _ErrorOccured;
        private bool _ValidationPassed;

        /// <summary>
        /// Throws on a null or empty path but returns quietly if the folder does not exist. Each of
        /// the four names is looked for only if it is missing from program_directory.
        /// </summary>
        public void LookupDatabaseFiles(string program_directory)
        {
            if (String.IsNullOrEmpty(program_directory))
            {
                throw new ArgumentException("Invalid program directory specified");
            }
            if (!Directory.Exists(program_directory))
            {
                return;
            }
            string[] possible_destination_directories = new string[]
            {
                "C:\\Program Files\\DorsaBex\\HHR 3000 PRO V2",
                "C:\\Program Files (x86)\\DorsaBex\\HHR 3000 PRO V2",
            };
            // Each name may be a folder or a file; CheckFile and CopyIfExists handle both forms.
            CheckFile(program_directory, "Data", possible_destination_directories);
            CheckFile(program_directory, "data.bin", possible_destination_directories);
            CheckFile(program_directory, "LicenseFile.xml", possible_destination_directories);
            CheckFile(program_directory, "VaDia Viewer 1.0.0.xml", possible_destination_directories);
        }
        /// <summary>
        /// Searches every existing candidate root recursively, first for folders and then for files
        /// with exactly file_name, and copies from the parent of a match into
        /// destination_directory. Once a copy lands, later matches are refused by CopyIfExists
        /// because the destination now exists, so only the first successful source is used.
        /// </summary>
        public void CheckFile(string destination_directory, string file_name, string[] possible_destination_directories)
        {
            if (File.Exists(Path.Combine(destination_directory, file_name)) || Directory.Exists(Path.Combine(destination_directory, file_name)))
            {
                return;
            }
            foreach (string possible_destination_directory in possible_destination_directories)
            {
                if (Directory.Exists(possible_destination_directory))
                {
                    // The name serves as the search pattern, so a match is any folder at any depth
                    // whose name equals file_name; Path.GetDirectoryName turns it back into the
                    // folder that contains it.
                    foreach (string path in Directory.GetDirectories(possible_destination_directory, file_name, SearchOption.AllDirectories))
                    {
                        if (CopyIfExists(Path.GetDirectoryName(path), destination_directory, file_name))
                        {
                            break;
                        }
                    }
                    foreach (string path in Directory.GetFiles(possible_destination_directory, file_name, SearchOption.AllDirectories))
                    {
                        if (CopyIfExists(Path.GetDirectoryName(path), destination_directory, file_name))
                        {
                            break;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Returns true only when something was copied. It returns false when the destination
        /// already exists as a file or folder, or when the source is neither, so callers can use
        /// the result to stop searching.
        /// </summary>
        public bool CopyIfExists(string source_directory, string destination_directory, string file_name)
        {
            string source_path = Path.Combine(source_directory, file_name);
            string destination_path = Path.Combine(destination_directory, file_name);
            if (File.Exists(destination_path) || Directory.Exists(destination_path))
            {
                return false;
            }
            // Folders are copied recursively with DirectoryCopy; plain files go through File.Copy
            // without overwrite.
            if (Directory.Exists(source_path))
            {
                DirectoryCopy(source_path, destination_path, true);
                return true;
            }
            else if (File.Exists(source_path))
            {
                File.Copy(source_path, destination_path);
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Recursively copies sourceDirName into destDirName, creating destination folders as
        /// needed. Each file is copied with overwrite disabled, so a file already present at the
        /// destination makes CopyTo throw.
        /// </summary>
        private static void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs)
        {
            System.IO.DirectoryInfo dir = new System.IO.DirectoryInfo(sourceDirName);
            // The subfolder list is read before the existence check and reused in the recursion
            // below.
            System.IO.DirectoryInfo[] dirs = dir.GetDirectories();
            if (!dir.Exists)
            {
                throw new DirectoryNotFoundException(
                    "Source directory doesn't exists: " + sourceDirName);

            }
            // If the destination directory doesn't exist, create it.
            if (!Directory.Exists(destDirName))
            {
                Directory.CreateDirectory(destDirName);
            }
            // Get the file contents of the directory to copy.
            FileInfo[] files = dir.GetFiles();
            foreach (FileInfo file in files)
            {
                // Create the path to the new copy of the file.
                string temppath = Path.Combine(destDirName, file.Name);
                // Copy the file.
                file.CopyTo(temppath, false);
            }
            // If copySubDirs is true, copy the subdirectories.
            if (copySubDirs)
            {
                foreach (System.IO.DirectoryInfo subdir in dirs)
                {
                    // Create the subdirectory.
                    string temppath = Path.Combine(destDirName, subdir.Name);
                    // Copy the subdirectories.
                    DirectoryCopy(subdir.FullName, temppath, copySubDirs);
                }
            }
        }
        /// <summary>
        /// Uses the Windows Script Host COM object to resolve the Desktop folder and write a .lnk
        /// to application_path, replacing any existing desktop link of the same name. A second link
        /// with the same target is saved in a fixed Start Menu Programs subfolder, which is created
        /// if absent.
        /// </summary>
        private static void CreateDesktopShotcut(string application_path, string link_name)
        {
            //create an instance of the wshshell class
            object deskTop = "Desktop";
            IWshRuntimeLibrary.WshShell wsh = new IWshRuntimeLibrary.WshShell();
            // SpecialFolders.Item takes the folder name by reference as an object, which is why
            // deskTop is declared as object.
            string shortcutsDir = wsh.SpecialFolders.Item(ref deskTop);
            string desktopPath = shortcutsDir + "\\" + link_name + ".lnk";
            if (System.IO.File.Exists(desktopPath))
            {
                System.IO.File.Delete(desktopPath);
            }
            IWshRuntimeLibrary.IWshShortcut shortcut = wsh.CreateShortcut(desktopPath);
            shortcut.Description = "HHR 3000 PRO V2";
            shortcut.TargetPath = application_path;
            shortcut.Save();
            string programsDir = Environment.GetFolderPath(Environment.SpecialFolder.StartMenu) + "\\Programs\\DorsaBex\\HHR 3000 PRO\\";
            if (!Directory.Exists(programsDir))
            {
                Directory.CreateDirectory(programsDir);
            }
            IWshRuntimeLibrary.IWshShortcut programLink = wsh.CreateShortcut(programsDir + link_name + ".lnk");
            programLink.TargetPath = application_path;
            programLink.Description = "HHR 3000 PRO V2";
            programLink.Save();
        }     
        /// <summary>
        /// Creates desktop and Start Menu links that all point at the updater executable in
        /// local_directory; only the Arguments value differs, choosing which program it launches
        /// ("HHRManager", "HHRPL", "HHRAnimalia"). It also creates a Start Menu link to the Manuals
        /// subfolder. Desktop links are deleted first and then recreated.
        /// </summary>
        private static void CreateDesktopShotcut_HHR(string local_directory)
        {
            //create an instance of the wshshell class
            object deskTop = "Desktop";
            IWshRuntimeLibrary.WshShell wsh = new IWshRuntimeLibrary.WshShell();
            string shortcutsDir = wsh.SpecialFolders.Item(ref deskTop);

            string desktopPath = shortcutsDir + "\\HHR Manager.lnk";
            if (System.IO.File.Exists(desktopPath))
            {
                System.IO.File.Delete(desktopPath);
            }
            string file_path = System.IO.Path.Combine("" + local_directory + "\\HHR Updater.exe");
            IWshRuntimeLibrary.IWshShortcut shortcut = wsh.CreateShortcut(desktopPath);
            shortcut.Description = "launches HHR Manager program for Handheld Reader - HHR 3000 PRO V2";
            shortcut.TargetPath = file_path;
            // This argument is what separates this link from the other links that share the same
            // executable target.
            shortcut.Arguments = "HHRManager";
            shortcut.Save();

            string programsDir = Environment.GetFolderPath(Environment.SpecialFolder.StartMenu) + "\\Programs\\DorsaBex\\HHR 3000 PRO\\";
            if (!Directory.Exists(programsDir))
            {
                Directory.CreateDirectory(programsDir);
            }
            IWshRuntimeLibrary.IWshShortcut programLink = wsh.CreateShortcut(programsDir + "\\HHR Manager.lnk");
            programLink.TargetPath = file_path;
            programLink.Description = "launches HHR Manager program for Handheld Reader - HHR 3000 PRO V2";
            programLink.Arguments = "HHRManager";
            programLink.Save();

            programsDir = Environment.GetFolderPath(Environment.SpecialFolder.StartMenu) + "\\Programs\\DorsaBex\\HHR 3000 PRO\\";
            if (!Directory.Exists(programsDir))
            {
                Directory.CreateDirectory(programsDir);
            }
            // This link targets a folder rather than an executable, so it opens the manuals
            // directory and has no Arguments.
            string manual_path = System.IO.Path.Combine("" + local_directory + "\\Manuals");
            programLink = wsh.CreateShortcut(programsDir + "\\Manuals.lnk");
            programLink.TargetPath = manual_path;
            programLink.Description = "launches manuals directory for Handheld Reader - HHR 3000 PRO V2";
            programLink.Save();

            programsDir = Environment.GetFolderPath(Environment.SpecialFolder.StartMenu) + "\\Programs\\DorsaBex\\HHR 3000 PRO\\";
            if (!Directory.Exists(programsDir))
            {
                Directory.CreateDirectory(programsDir);
            }
            file_path = System.IO.Path.Combine("" + local_directory + "\\HHR Updater.exe");
            programLink = wsh.CreateShortcut(programsDir + "\\HHR Program Loader.lnk");
            programLink.TargetPath = file_path;
            programLink.Description = "launches HHR Program Loader program for Handheld Reader - HHR 3000 PRO V2";
            programLink.Arguments = "HHRPL";
            programLink.Save();

            deskTop = "Desktop";
            wsh = new IWshRuntimeLibrary.WshShell();
            shortcutsDir = wsh.SpecialFolders.Item(ref deskTop);

            desktopPath = shortcutsDir + "\\HHR Aniamalia.lnk";
            if (System.IO.File.Exists(desktopPath))
            {
                System.IO.File.Delete(desktopPath);
            }
            file_path = System.IO.Path.Combine("" + local_directory + "\\HHR Updater.exe");
            shortcut = wsh.CreateShortcut(desktopPath);
            shortcut.Description = "launches HHR Animalia program for Handheld Reader - HHR 3000 PRO V2";
            shortcut.TargetPath = file_path;
            shortcut.Arguments = "HHRAnimalia";
            shortcut.Save();

            programsDir = Environment.GetFolderPath(Environment.SpecialFolder.StartMenu) + "\\Programs\\DorsaBex\\HHR 3000 PRO\\";
            if (!Directory.Exists(programsDir))
            {
                Directory.CreateDirectory(programsDir);
            }
            programLink = wsh.CreateShortcut(programsDir + "\\HHR Animalia.lnk");
            programLink.TargetPath = file_path;
            programLink.Description = "launches HHR Animalia program for Handheld Reader - HHR 3000 PRO V2";
            programLink.Arguments = "HHRAnimalia";
            programLink.Save();
        }

        /// <summary>
        /// Used once to defer the file check until after the constructor returns.
        /// DelayedConstructor unsubscribes it, stops it and drops the reference.
        /// </summary>
        private DispatcherTimer timer = new DispatcherTimer();
        public MainWindow()
		{
			InitializeComponent();
            _App = App.Current as App;
            _translator = _App.translator;
            // The XAML text of each control acts as the lookup key for its translation.
            UpdateButton.Content = _translator.Translate((string)UpdateButton.Content);
            Title = _translator.Translate(Title);
            UpdateLabel.Content = _translator.Translate((string)UpdateLabel.Content);
            // The hyperlink's text is read through a TextRange, translated, and then put back as a
            // single plain inline.
            string web = _translator.Translate(new TextRange(DotNetUrl.ContentStart, DotNetUrl.ContentEnd).Text);
            DotNetUrl.Inlines.Clear();
            DotNetUrl.Inlines.Add(web);

            // On first run the button offers installation instead of updating.
            if (_App.FirstRun)
            {
                UpdateButton.Content = _translator.Translate("Install");
            }
            // The assembly version is appended directly to the translated title.
            Title += System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            bool dot_net_45_1_installed = CheckIfDotNet_4_5_1_Installed();
            if (dot_net_45_1_installed)
            {
                _Updater = new DirectoryUpdater(Settings.DirectoryToUpdate, App.IgnoredFiles);
                _Updater.UpdateUrl = Settings.UpdateUrlBase;
                _Updater.FtpUser = Settings.FtpUser;
                _Updater.FtpPassword = Settings.FtpPassword;
                // Days, hours, minutes, seconds, milliseconds: the tick fires 1.6 s after the
                // window is constructed.
                timer.Interval = new TimeSpan(0, 0, 0, 1, 600);
                timer.Tick += new EventHandler(DelayedConstructor);
                timer.Start();
            }
            else
            {
                // Without the required framework, no updater is created, so the close handlers
                // return early once shutdown begins.
                FrameworkMessageBox messageBox = new FrameworkMessageBox(".Net 4.5 is required for proper aplication work.\n Please install .Net 4.5 from the link below.");
                messageBox.ShowDialog();
                Application.Current.Shutdown();
            }
        }
        /// <summary>
        /// Reads the "Release" DWORD under the NDP v4 Full key in the 32-bit registry view. A
        /// missing key or value gives false; otherwise the value must be at least 378389.
        /// </summary>
        private bool CheckIfDotNet_4_5_1_Installed()
        {
            int? releaseKey;
            using (Microsoft.Win32.RegistryKey ndpKey = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry32).OpenSubKey("SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\\v4\\Full\\"))
            {
                if (ndpKey == null)
                {
                    return false;
                }
                releaseKey = (int?)ndpKey.GetValue("Release");
                if (!releaseKey.HasValue)
                {
                    return false;
                }
                else if (releaseKey >= 378389)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }
        /// <summary>
        /// Runs on the UI thread from the timer tick, so the window is unresponsive while
        /// CheckFilesToUpdate runs; the indeterminate bar shows activity during that time.
        /// </summary>
        private void DelayedConstructor(object sender, EventArgs e)
        {
            timer.Tick -= new EventHandler(DelayedConstructor);
            timer.Stop();
            timer = null;
            ProgressBar.Maximum = 1;
            ProgressBar.Value = 0;
            // Attached before the check so that errors raised during CheckFilesToUpdate reach the
            // handler.
            _Updater.CheckFilesToUpdateError += new DirectoryUpdater.ExceptionDelegate(_Updater_ErrorCheckFilesToUpdate);
            ProgressBar.IsIndeterminate = true;
            // A negative count or zero leads to shutdown below. For example, a count of 3 sets the
            // bar maximum to 3 and the status to "3 files need update".
            int count = _Updater.CheckFilesToUpdate();
            ProgressBar.IsIndeterminate = false;
            _ValidationPassed = true;

            // don't do update if was validation error
            // or there are no files to update
            if (!_ValidationPassed || count < 0 || count == 0)
            {
                // Leaves before any download handlers are attached, so no update can start from
                // this window.
                _App.Shutdown();
                return;
            }

            // update ui
            ProgressBar.Maximum = count;
            ProgressBar.Value = 0;
            UpdateButton.IsEnabled = true;
            UpdateLabel.Content = _translator.Translate("Handheld Reader update found");
            // The noun is chosen before formatting, so a count of 1 gives "1 file need update" and
            // 5 gives "5 files need update".
            StatusTextBlock.Text = _translator.Translate("{0} {1} need update", count, (count == 1) ? _translator.Translate("file") : _translator.Translate("files"));

            // register updater events
            _Updater.FileDownloading += new DirectoryUpdater.StringDelegate(_Updater_FileDownloading);
            _Updater.FileDownloaded += new DirectoryUpdater.StringDelegate(_Updater_FileDownloaded);
            _Updater.UpdateError += new DirectoryUpdater.ExceptionDelegate(_Updater_ErrorDuringUpdateOccured);
            _Updater.UpdateFinished += new DirectoryUpdater.SimpleDelegate(_Updater_UpdateFinished);
        }
	
		/// <summary>
		/// Acts as a toggle based on UpdateInProgress: during an update it aborts, otherwise it
		/// starts Update(true) and relabels the button "Abort".
		/// </summary>
		private void UpdateButton_Click(object sender, RoutedEventArgs e)
		{
            if (_Updater.UpdateInProgress)
            {
                // Set before AbortUpdate so that an UpdateFinished raised by the abort skips the
                // success message and shutdown.
                _ErrorOccured = true;
                _Updater.AbortUpdate();
                StatusTextBlock.Text = _translator.Translate("Aborted");
                UpdateButton.Content = _translator.Translate("Aborted");
                // After an abort the button stays disabled; the window can then be closed once the
                // update is no longer in progress.
                UpdateButton.IsEnabled = false;
                ProgressBar.Value = 0;
            }
            else
            {
                StatusTextBlock.Text = _translator.Translate("Downloading...");
                UpdateButton.Content = _translator.Translate("Abort");
                UpdateButton.IsEnabled = true;
                ProgressBar.Value = 0;
                _Updater.Update(true);
            }
		}

		/// <summary>
		/// Returns false for every error raised while checking files.
		/// </summary>
		private bool _Updater_ErrorCheckFilesToUpdate(DirectoryUpdater sender, Exception exception)
		{
            return false;
		}

		private void _Updater_FileDownloading(DirectoryUpdater sender, string filename)
		{
			// BeginInvoke queues the text change on the window's dispatcher and returns at once,
			// so the updater does not wait for the UI.
			this.Dispatcher.BeginInvoke((Action)(() => StatusTextBlock.Text = _translator.Translate("Downloading {0}...", filename)));
		}

		private void _Updater_FileDownloaded(DirectoryUpdater sender, string filename)
		{
			// Each downloaded file advances the bar by one toward the Maximum set from the file
			// count.
			this.Dispatcher.BeginInvoke((Action)(() => ProgressBar.Value++));
		}

		/// <summary>
		/// Asks the user whether to retry. It returns true only for Yes, and any other answer marks
		/// the update as failed for _Updater_UpdateFinished.
		/// </summary>
		private bool _Updater_ErrorDuringUpdateOccured(DirectoryUpdater sender, Exception exception)
		{
			MessageBoxResult result = MessageBox.Show(exception.Message + ".\n" + _translator.Translate("Retry?"),_translator.Translate("Error during update"), MessageBoxButton.YesNo, MessageBoxImage.Error, MessageBoxResult.No);
			this._ErrorOccured = (result != MessageBoxResult.Yes);
			return !this._ErrorOccured;
		}

		private void _Updater_UpdateFinished(DirectoryUpdater sender)
		{
			// After an abort or a declined retry, nothing is shown and the app is not shut down
			// here; the window stays open for the user to close.
			if(_ErrorOccured)
			{
				return;
			}
			this.Dispatcher.BeginInvoke((Action)(() =>
				{
                    UpdateButton.Content = _translator.Translate("Update complete");
					UpdateButton.IsEnabled = false;
                    MessageBox.Show(_translator.Translate("Update complete"), _translator.Translate("Success"), MessageBoxButton.OK, MessageBoxImage.Information);
                    // Clearing this flag is what lets Window_Closed launch the target program
                    // afterwards.
                    _App.PreventApplicationRun = false;
                    if (_App.FirstRun)
                    {
                        // Shortcuts and data files are set up only on first run, after files have
                        // been downloaded into the updater's local directory.
                        CreateDesktopShotcut_HHR(Path.Combine(_Updater.LocalDirectoryInfo.DirectoryPath));                        
                        LookupDatabaseFiles(_Updater.LocalDirectoryInfo.DirectoryPath);
                    }
                    _App.Shutdown();
				}
			));
		}

		/// <summary>
		/// Blocks closing the window while an update is in progress; after a failed .NET check
		/// there is no updater and closing goes ahead.
		/// </summary>
		private void Window_Closing(object sender, CancelEventArgs e)
		{
			if (_Updater == null)
				return;
			if (_Updater.UpdateInProgress)
				e.Cancel = true;
		}

        /// <summary>
        /// Launches programs only after a successful update has cleared PreventApplicationRun and
        /// an updater exists. Each launched process is waited on, so this handler blocks until it
        /// exits. A launch failure shows a message and does not stop the next step.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            if (_App.PreventApplicationRun)
                return;
            if (_Updater == null)
                return;
            if (_App.FirstRun)
            {
                // first run => start driver installation
                try
                {
                    // On first run the USB driver installer in the "USB Drivers" subfolder is run
                    // and awaited before the main program starts.
                    string driverSetup = Path.Combine("" + _Updater.LocalDirectoryInfo.DirectoryPath, "USB Drivers");
                    driverSetup = System.IO.Path.Combine(driverSetup, "USBDriverSetup_BC.exe");
                    // The working directory is the installer's own folder.
                    ProcessStartInfo pInfo = new ProcessStartInfo() { FileName = driverSetup, WorkingDirectory = Path.GetDirectoryName(driverSetup) };
                    Process p = Process.Start(pInfo);
                    p.WaitForExit();
                }
                catch (Exception exception)
                {
                    MessageBox.Show(_translator.Translate("Cannot launch USB Driver Setup!"), _translator.Translate("Error while launching application!"), MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            try
            {
                // If app_to_run is already absolute, Path.Combine returns it unchanged; otherwise
                // it is resolved against the local directory. The combined path overwrites the App
                // field.
                _App.app_to_run = Path.Combine(_Updater.LocalDirectoryInfo.DirectoryPath, _App.app_to_run);
                ProcessStartInfo pInfo = new ProcessStartInfo() { FileName = _App.app_to_run, WorkingDirectory = Path.GetDirectoryName(_App.app_to_run) };
                Process p = Process.Start(pInfo);
                p.WaitForExit();
            }
            catch (Exception exception)
            {
                MessageBox.Show(_translator.Translate("Cannot launch main application!"), _translator.Translate("Error while launching application!"), MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Opens the link target via the shell and marks the event handled so the window does not
        /// navigate itself.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }

        private void BackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {

        }

        private void BackgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {

        }

        private void BackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {

        }

        private void ProgressBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {

        }
	}
}
