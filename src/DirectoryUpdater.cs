/*
 * Brings a local directory up to date with a remote copy reached over FTP. CheckFilesToUpdate
 * downloads the remote file list into a temporary directory and loads it as a DirectoryInfo. It
 * subtracts the remote listing from the local one and caches the result, whose Files are the files
 * to fetch. Update then starts a worker thread that downloads each of those files into the
 * temporary directory and moves the downloaded tree over the local directory. Each stage retries
 * in a loop, asks its error event whether to try again, and rethrows when no handler is attached.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;

namespace AppUpdater {
    public class DirectoryUpdater {
        public delegate void BoolDelegate(DirectoryUpdater sender, bool value);
        /// <summary>
        /// Handlers of this type decide retries: returning true repeats the failed step, and
        /// returning false gives it up.
        /// </summary>
        public delegate bool ExceptionDelegate(DirectoryUpdater sender, Exception exception);
        public delegate void IntDelegate(DirectoryUpdater sender, int value);
        public delegate void SimpleDelegate(DirectoryUpdater sender);
        public delegate void StringDelegate(DirectoryUpdater sender, string value);

        public DirectoryInfo LocalDirectoryInfo;
        public DirectoryInfo RemoteDirectoryInfo;
        public string UpdateUrl;
        /// <summary>
        /// True from the moment Update creates the worker until the worker finishes or AbortUpdate
        /// runs, since both clear _WorkerThread.
        /// </summary>
        public bool UpdateInProgress { get { return _WorkerThread != null; } }

        /// <summary>
        /// Both properties write into the single NetworkCredential used by every download, so set
        /// them before the first check.
        /// </summary>
        public string FtpUser {
            get { return ftp_credential.UserName; }
            set { ftp_credential.UserName = value; }
        }
        public string FtpPassword {
            get { return ftp_credential.Password; }
            set { ftp_credential.Password = value; }
        }

        /// <summary>
        /// The first read creates a randomly named folder under the system temp path and reuses it
        /// afterwards; the setter accepts only a directory that already exists.
        /// </summary>
        public string TemporaryDirectory {
            get {
                if (_TemporaryDirectory == null) {
                    var temp_directory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
                    Directory.CreateDirectory(temp_directory);
                    _TemporaryDirectory = temp_directory;
                }
                return _TemporaryDirectory;
            }
            set {
                if (!Directory.Exists(value)) {
                    throw new ArgumentException("Provided temporary directory doesn't exists");
                }
                _TemporaryDirectory = value;
            }
        }

        /// <summary>
        /// Set together with RemoteDirectoryInfo by CheckFilesToUpdate; the worker iterates its
        /// Files, so it must be filled before the worker starts.
        /// </summary>
        public DirectoryInfo DifferenceInDirectories;
        private string _TemporaryDirectory;
        private NetworkCredential ftp_credential = new NetworkCredential();

        public DirectoryUpdater(string local_directory_path, string[] ignored_files = null) {
            LocalDirectoryInfo = new DirectoryInfo(local_directory_path, ignored_files);
        }

        public event IntDelegate GotFilesToUpdateInfo;
        public event ExceptionDelegate CheckFilesToUpdateError;
        /// <summary>
        /// Compare local and remote directories, return number of files needed to update
        /// </summary>
        public int CheckFilesToUpdate() {
            // Runs until the check succeeds or CheckFilesToUpdateError returns false, which leaves
            // the loop and yields -1.
            while (true) {
                try {
                    // The remote list is fetched and compared only once; later calls return the
                    // cached count until RemoteDirectoryInfo is set back to null.
                    if (RemoteDirectoryInfo == null) {
                        // The file list lands in the temporary directory like any other download,
                        // so the worker later moves it into the local directory too.
                        var filelist_file = DownloadFile(DirectoryInfo.FilelistFilename);
                        RemoteDirectoryInfo = DirectoryInfo.Load(filelist_file);
                        DifferenceInDirectories = LocalDirectoryInfo - RemoteDirectoryInfo;
                        // Raised only when the difference is freshly computed, not on cached
                        // calls.
                        if (GotFilesToUpdateInfo != null) { GotFilesToUpdateInfo(this, DifferenceInDirectories.Files.Count); }
                    }

                    return DifferenceInDirectories.Files.Count;
                } catch (Exception exception) {
                    if (CheckFilesToUpdateError == null) { throw; }
                    if (!CheckFilesToUpdateError(this, exception)) { break; }
                }
            }
            return -1;
        }

        public event SimpleDelegate UpdateStarted;
        public event SimpleDelegate UpdateFinished;
        public void Update(bool in_background = false) {
            var files_to_update = CheckFilesToUpdate();
            // A count of 0, or -1 from a failed check, returns without starting a worker or
            // raising any event.
            if (files_to_update <= 0) { return; }

            // Only one worker may run at a time; AbortUpdate or normal completion clears the field
            // again.
            if (_WorkerThread != null) { throw new ApplicationException("Worker thread already running, abort before starting new update"); }

            var worker_thread = _WorkerThread = new System.Threading.Thread(WorkerThreadMain);
            // A foreground thread keeps the process alive until the files have been moved.
            _WorkerThread.IsBackground = false;
            _WorkerThread.Name = "Directory update thread";
            _WorkerThread.Start();
            // Join uses the local copy because the worker clears _WorkerThread itself when it
            // finishes, possibly before this line runs.
            if (!in_background) {
                worker_thread.Join();
            }
        }
        public void AbortUpdate() {
            // Copied to a local because the worker may null the field concurrently.
            var worker_thread = _WorkerThread;
            if (worker_thread == null) { return; }
            try {
                worker_thread.Abort();
            } catch (System.Threading.ThreadAbortException) { }
            _WorkerThread = null;
            // Raised here as well, so handlers see UpdateFinished after an abort too.
            if (UpdateFinished != null) { UpdateFinished(this); }
        }

        public event ExceptionDelegate UpdateError;
        private volatile System.Threading.Thread _WorkerThread;
        private void WorkerThreadMain() {
            if (UpdateStarted != null) { UpdateStarted(this); }
            while (true) {
                try {
                    // A retry after an error starts over and downloads every file again, not only
                    // the one that failed.
                    foreach (var file in DifferenceInDirectories.Files) {
                        DownloadFile(file.Path);
                    }
                    // Moves everything downloaded into the local directory, then removes the
                    // temporary folder with its remaining contents.
                    UpdateDirectory(TemporaryDirectory, LocalDirectoryInfo.DirectoryPath);
                    Directory.Delete(TemporaryDirectory, true);
                    break;
                } catch (System.Threading.ThreadAbortException) { continue; } catch (Exception exception) {
                    if (UpdateError == null) { throw; }
                    if (!UpdateError(this, exception)) { break; }
                }
            }
            // Cleared before UpdateFinished so that handlers already see UpdateInProgress as
            // false.
            _WorkerThread = null;
            if (UpdateFinished != null) { UpdateFinished(this); }
        }

        public event ExceptionDelegate DirectoryUpdateError;
        /// <summary>
        /// Recursively visit files/directories in source_directory,
        /// moves then to destination_directory, replacing existing files
        /// .
        /// </summary>
        private void UpdateDirectory(string source_directory, string destination_directory) {
            DirectoryInfo.VisitAllFilesIn(source_directory, (string path) => {
                while (true) {
                    try {
                        // The relative path keeps the subfolder layout, for example temp/bin/a.dll
                        // becomes destination/bin/a.dll.
                        var relative_path = DirectoryInfo.MakeRelativePath(source_directory, path);
                        var destination_file = Path.Combine(destination_directory, relative_path);
                        Directory.CreateDirectory(Path.GetDirectoryName(destination_file));
                        // File.Move fails when the target exists, so a leftover .old from an
                        // earlier run is removed first.
                        if (File.Exists(destination_file + ".old")) { File.Delete(destination_file + ".old"); }
                        if (File.Exists(destination_file)) {
                            // The existing file is renamed rather than overwritten, then the new
                            // one takes its name.
                            File.Move(destination_file, destination_file + ".old");
                            File.Move(path, destination_file);
                            // A failure to delete the .old copy is ignored; the next update
                            // removes it before renaming.
                            try { File.Delete(destination_file + ".old"); } catch (Exception) { }
                        } else {
                            File.Move(path, destination_file);
                        }
                    } catch (Exception exception) {
                        // A true answer retries this file, and false skips it and goes on to the
                        // next file.
                        if (DirectoryUpdateError == null) { throw; }
                        if (!DirectoryUpdateError(this, exception)) { break; }
                        continue;
                    }
                    break;
                }
            }, false);
        }

        /// <summary>
        /// Raised when downloading file.
        /// </summary>
        public event StringDelegate FileDownloading;
        public event StringDelegate FileDownloaded;
        public event ExceptionDelegate FileDownloadError;
        /// <summary>
        /// Fetches the file with CustomWebClient and a 30000 ms value, treats an empty or missing
        /// payload as an error, and retries for as long as FileDownloadError returns true. It
        /// returns the local path, or null when the handler gives up.
        /// </summary>
        private string BetterDownloadFile(string filename) {
            if (string.IsNullOrEmpty(filename)) { throw new ArgumentNullException("remote_filename"); }

            while (true) {
                try {
                    var file_url = UpdateUrl + filename;
                    var local_path = GetLocalPath(filename);

                    if (FileDownloading != null) { FileDownloading(this, filename); }

                    Directory.CreateDirectory(Path.GetDirectoryName(local_path));
                    using (var web_client = new CustomWebClient(30000)) {
                        web_client.Credentials = ftp_credential;

                        var data = web_client.DownloadData(file_url);
                        if (data == null || data.Length == 0) {
                            throw new Exception("Error while downloading data");
                        }
                        using (var saveStream = File.OpenWrite(local_path)) {
                            if (saveStream == null) { throw new Exception("Cannot write to: " + local_path); }

                            saveStream.Write(data, 0, data.Length);
                            saveStream.Close();
                        }
                    }
                    if (FileDownloaded != null) { FileDownloaded(this, filename); }
                    return local_path;
                } catch (Exception exception) {
                    if (FileDownloadError == null) { throw; }
                    if (!FileDownloadError(this, exception)) { break; }
                }
            }
            return null;
        }

        /// <summary>
        /// Maps a remote name into the temporary directory and rejects any name that resolves
        /// outside it, such as "../x". The trailing separator keeps a sibling such as "tmpabc2"
        /// from passing a prefix check against "tmpabc". The comparison ignores case.
        /// </summary>
        private string GetLocalPath(string filename) {
            var local_path = Path.Combine(TemporaryDirectory, filename);
            var base_path = Path.GetFullPath(TemporaryDirectory);
            if (!base_path.EndsWith(Path.DirectorySeparatorChar.ToString())) { base_path += Path.DirectorySeparatorChar; }
            if (!Path.GetFullPath(local_path).StartsWith(base_path, StringComparison.OrdinalIgnoreCase)) {
                throw new ArgumentException("File path is outside of the temporary directory: " + filename);
            }
            return local_path;
        }


        /// <summary>
        /// Makes up to five silent attempts. When the fifth fails, it asks FileDownloadError: true
        /// grants five more attempts and false returns null. With no handler, the last exception is
        /// rethrown.
        /// </summary>
        private string DownloadFile(string filename) {
            if (string.IsNullOrEmpty(filename)) { throw new ArgumentNullException("remote_filename"); }

            int repeat_count = 5;
            while (repeat_count > 0) {
                try {
                    var file_url = UpdateUrl + filename;
                    var local_path = GetLocalPath(filename);

                    if (FileDownloading != null) { FileDownloading(this, filename); }

                    // The cast requires an ftp URL; any other scheme throws an invalid cast, which
                    // counts as a failed attempt.
                    var request = (FtpWebRequest)WebRequest.Create(file_url);
                    if (request == null) { throw new Exception("Cannot connect to remote server. Please check your internet connection"); }

                    request.Timeout = 30000;
                    request.Method = System.Net.WebRequestMethods.Ftp.DownloadFile;
                    request.Credentials = ftp_credential;

                    Directory.CreateDirectory(Path.GetDirectoryName(local_path));
                    var response = request.GetResponse() as FtpWebResponse;
                    if (response == null) { throw new Exception("No response from the server"); }

                    // Each of these status codes becomes an exception, so it uses up one of the
                    // five attempts like any other failure.
                    if (response.StatusCode == FtpStatusCode.FileActionAborted) {
                        throw new Exception("File action cannot be performed.");
                    } else if (response.StatusCode == FtpStatusCode.ServiceNotAvailable || response.StatusCode == FtpStatusCode.ServiceTemporarilyNotAvailable) {
                        throw new Exception("Service is not available. Please try again later.");
                    } else if (response.StatusCode == FtpStatusCode.ActionNotTakenFileUnavailable) {
                        throw new Exception("The specified file is not available!");
                    } else if (response.StatusCode == FtpStatusCode.ActionNotTakenFileUnavailableOrBusy) {
                        throw new Exception("The specified file is not available or it's used by the server!");
                    } else if (response.StatusCode == FtpStatusCode.CantOpenData) {
                        throw new Exception("Could not open the data connection!");
                    } else if (response.StatusCode == FtpStatusCode.FileActionAborted) {
                        throw new Exception("The file download action could not be completed!");
                    } else if (response.StatusCode == FtpStatusCode.ActionAbortedLocalProcessingError) {
                        throw new Exception("File request action failed due to local processing error!");
                    }
                    using (var response_stream = response.GetResponseStream()) {
                        if (response_stream == null) { throw new Exception("Server returned empty response"); }
                        // OpenWrite does not truncate, so a shorter download leaves the tail of an
                        // older, longer file at the same path.
                        using (var saveStream = File.OpenWrite(local_path)) {
                            if (saveStream == null) { throw new Exception("Cannot write to: " + local_path); }
                            // Each read waits at most 30 seconds, in addition to the 30 second
                            // request timeout set above.
                            response_stream.ReadTimeout = 30000;
                            response_stream.CopyTo(saveStream);
                            saveStream.Close();
                        }
                        if (FileDownloaded != null) { FileDownloaded(this, filename); }
                    }

                    repeat_count = 0;
                    return local_path;
                } catch (Exception exception) {
                    --repeat_count;
                    if (repeat_count == 0) {
                        if (FileDownloadError == null) { throw; }
                        if (!FileDownloadError(this, exception)) { break; }
                        repeat_count = 5;
                    }
                }
            }
            return null;
        }
    }
}
