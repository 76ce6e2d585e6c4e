/*
 * The listing of a program folder, and the XML form of the update server's file list:
 * <DirectoryInfo><Files><FileEntry Version="3" Size="1024">sub\file.dll</FileEntry>...</Files></DirectoryInfo>.
 * Subtracting the remote list from the local listing gives the files that need an update.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace AppUpdater {
    [Serializable]
    public class DirectoryInfo {
        public static string FilelistFilename;

        public List<FileEntry> Files = new List<FileEntry>();
        [XmlIgnore]
        public string DirectoryPath;
        private string[] _IgnoredFiles = new string[0];

        public DirectoryInfo() { }

        /// <summary>
        /// Lists every file under directory_path but the ignored ones, each with the version that
        /// the folder's own copy of the file list gives for it, else 0.
        /// </summary>
        public DirectoryInfo(string directory_path, string[] ignored_files = null) {
            DirectoryPath = directory_path;
            if (ignored_files != null) { _IgnoredFiles = ignored_files; }

            var filelist_path = Path.Combine(directory_path, FilelistFilename);
            var listed_files = File.Exists(filelist_path) ? Load(filelist_path).Files : new List<FileEntry>();
            VisitAllFilesIn(directory_path, (string relative_path) => {
                if (IsIgnored(relative_path)) { return; }
                var listed_file = listed_files.FirstOrDefault(entry => SamePath(entry.Path, relative_path));
                var size = new FileInfo(Path.Combine(directory_path, relative_path)).Length;
                Files.Add(new FileEntry(relative_path, size, listed_file == null ? 0 : listed_file.Version));
            }, true);
        }

        public static DirectoryInfo Load(string path) {
            using (var stream = File.OpenRead(path)) {
                return (DirectoryInfo)new XmlSerializer(typeof(DirectoryInfo)).Deserialize(stream);
            }
        }

        /// <summary>
        /// The remote entries that the local listing lacks, or has with another size or version;
        /// ignored files are never among them.
        /// </summary>
        public static DirectoryInfo operator -(DirectoryInfo local, DirectoryInfo remote) {
            var difference = new DirectoryInfo();
            difference.Files = remote.Files.Where(remote_file => !local.IsIgnored(remote_file.Path) && !local.Files.Any(local_file =>
                SamePath(local_file.Path, remote_file.Path) && local_file.Size == remote_file.Size && local_file.Version == remote_file.Version)).ToList();
            return difference;
        }

        public static void VisitAllFilesIn(string directory, Action<string> visitor, bool relative_paths) {
            foreach (var path in Directory.GetFiles(directory, "*", SearchOption.AllDirectories)) {
                visitor(relative_paths ? MakeRelativePath(directory, path) : path);
            }
        }

        public static string MakeRelativePath(string base_directory, string path) {
            var base_path = Path.GetFullPath(base_directory).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).Substring(base_path.Length);
        }

        private bool IsIgnored(string path) {
            return _IgnoredFiles.Contains(Path.GetFileName(path), StringComparer.OrdinalIgnoreCase);
        }

        // As on Windows: case doesn't count, and both separators are the same.
        private static bool SamePath(string first_path, string second_path) {
            return string.Equals(first_path.Replace('/', '\\'), second_path.Replace('/', '\\'), StringComparison.OrdinalIgnoreCase);
        }
    }
}
