/*
 * Drives DirectoryUpdater against an FTP server that serves a release folder, and checks what it
 * finds, downloads, reports and refuses. Each test gets its own temporary work folder holding a
 * program folder and a release folder, and Dispose deletes it. Release puts a file into the
 * release folder and rewrites the release FileList.xml from every entry released so far. Updater
 * builds a fresh updater for the program folder with the server's address and login.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace AppUpdater.Tests
{
	/// <summary>
	/// The jobs of DirectoryUpdater against a real FTP server, joined as MainWindow joins them.
	/// </summary>
	public class DirectoryUpdaterTests : IDisposable
	{
		private static readonly string[] IgnoredFiles = { "data.bin", "LicenseFile.xml" }; // as App.IgnoredFiles
		/// <summary>
		/// A random name under the temp folder, so tests do not share files.
		/// </summary>
		private readonly string _Work = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
		private readonly string _Program, _Release;
		private readonly List<FileEntry> _ReleaseList = new List<FileEntry>();

		public DirectoryUpdaterTests()
		{
			DirectoryInfo.FilelistFilename = Settings.FilelistFilename; // as App.OnStartup
			_Program = Directory.CreateDirectory(Path.Combine(_Work, "program")).FullName;
			_Release = Directory.CreateDirectory(Path.Combine(_Work, "release")).FullName;
		}

		public void Dispose()
		{
			Directory.Delete(_Work, true);
		}

		/// <summary>
		/// Builds the XML form that DirectoryInfo.Load reads, with Version and Size as attributes
		/// and the path as the element text.
		/// </summary>
		internal static string FileList(IEnumerable<FileEntry> entries)
		{
			return "<DirectoryInfo><Files>"
				+ string.Concat(entries.Select(entry => $"<FileEntry Version=\"{entry.Version}\" Size=\"{entry.Size}\">{entry.Path}</FileEntry>"))
				+ "</Files></DirectoryInfo>";
		}

		internal static void Write(string directory, string path, string content)
		{
			var full_path = Path.Combine(directory, path);
			Directory.CreateDirectory(Path.GetDirectoryName(full_path));
			File.WriteAllText(full_path, content);
		}

		/// <summary>
		/// Size is the character count, which equals the byte count for the ASCII content used
		/// here.
		/// </summary>
		private void Release(string path, string content, long version = 1)
		{
			Write(_Release, path, content);
			_ReleaseList.Add(new FileEntry(path, content.Length, version));
			File.WriteAllText(Path.Combine(_Release, "FileList.xml"), FileList(_ReleaseList));
		}

		private DirectoryUpdater Updater(FtpServer server)
		{
			var updater = new DirectoryUpdater(_Program, IgnoredFiles);
			updater.UpdateUrl = server.Url;
			updater.FtpUser = FtpServer.User;
			updater.FtpPassword = FtpServer.Password;
			return updater;
		}

		[Fact]
		public void CheckCountsMissingResizedAndNewVersionFilesButNotIgnoredOrMatching()
		{
			Write(_Program, "same.dll", "same");
			Write(_Program, "resized.dll", "old");
			Write(_Program, "versioned.dll", "v");
			Write(_Program, "data.bin", "the user's data");
			// The program's own list gives version 1 and the on-disk size for all three files, so
			// only the release side differs.
			Write(_Program, "FileList.xml", FileList(new[] { new FileEntry("same.dll", 4, 1), new FileEntry("resized.dll", 3, 1), new FileEntry("versioned.dll", 1, 1) }));
			Release("same.dll", "same");
			Release("resized.dll", "new content");
			Release("versioned.dll", "v", 2);
			Release("missing.dll", "m");
			Release("data.bin", "release data");

			using (var server = new FtpServer(_Release))
			{
				var updater = Updater(server);
				// same.dll matches (4, 1); resized.dll differs in size (3 against 11);
				// versioned.dll in version (1 against 2); missing.dll is absent locally; data.bin
				// is ignored: 3 files.
				Assert.Equal(3, updater.CheckFilesToUpdate());
				// The differing files come in the order of the release list.
				Assert.Equal(new[] { "resized.dll", "versioned.dll", "missing.dll" }, updater.DifferenceInDirectories.Files.Select(file => file.Path));
			}
		}

		[Fact]
		public void UpdateDownloadsAndMovesFilesIntoTheProgramFolder()
		{
			Write(_Program, "app.dll", "old");
			Release("app.dll", "new content");
			Release("sub/lib.dll", "lib");
			var events = new List<string>();

			using (var server = new FtpServer(_Release))
			{
				var updater = Updater(server);
				updater.FileDownloading += (sender, file_name) => events.Add("downloading " + file_name);
				updater.FileDownloaded += (sender, file_name) => events.Add("downloaded " + file_name);
				updater.UpdateFinished += sender => events.Add("finished");
				updater.Update();

				// The release file list is fetched first, then each differing file in list order,
				// then the finish is reported.
				Assert.Equal(new[] { "downloading FileList.xml", "downloaded FileList.xml", "downloading app.dll", "downloaded app.dll",
					"downloading sub/lib.dll", "downloaded sub/lib.dll", "finished" }, events);
				Assert.Equal("new content", File.ReadAllText(Path.Combine(_Program, "app.dll")));
				Assert.Equal("lib", File.ReadAllText(Path.Combine(_Program, "sub", "lib.dll")));
				// The program folder ends up with the release list itself, so a fresh check at 309
				// takes versions from it and finds nothing to do.
				Assert.Equal(FileList(_ReleaseList), File.ReadAllText(Path.Combine(_Program, "FileList.xml")));
				Assert.Equal(0, Updater(server).CheckFilesToUpdate());
				Assert.False(updater.UpdateInProgress);
				updater.Update(); // a finished update leaves the updater free for the next one
			}
		}

		[Fact]
		public void AbortStopsTheUpdateAndLeavesTheOldFile()
		{
			Write(_Program, "app.dll", "old");
			Release("app.dll", "new content");
			var downloading = new ManualResetEventSlim();
			var finished = false;

			using (var server = new FtpServer(_Release))
			{
				var updater = Updater(server);
				updater.FileDownloading += (sender, file_name) =>
				{
					// Blocks the update thread for good once app.dll starts, holding the update
					// mid-download.
					if (file_name == "app.dll") { downloading.Set(); Thread.Sleep(Timeout.Infinite); }
				};
				updater.UpdateFinished += sender => finished = true;
				// The test relies on this call returning while the download runs on another
				// thread; otherwise the blocking handler would hang the test.
				updater.Update(true);
				Assert.True(downloading.Wait(30000));
				// Aborting is expected to report the finish, clear the in-progress flag and leave
				// the old content in place.
				updater.AbortUpdate();

				Assert.True(finished);
				Assert.False(updater.UpdateInProgress);
				Assert.Equal("old", File.ReadAllText(Path.Combine(_Program, "app.dll")));
			}
		}

		[Fact]
		public void ErrorsReachTheHandlers()
		{
			var errors = new List<Exception>();
			using (var server = new FtpServer(_Release))
			{
				var updater = Updater(server);
				updater.CheckFilesToUpdateError += (sender, exception) => { errors.Add(exception); return false; };
				// No release FileList.xml exists yet, so the check returns -1 and reports one
				// error.
				Assert.Equal(-1, updater.CheckFilesToUpdate());
				Assert.Single(errors);

				Release("../escaped.dll", "x");
				updater = Updater(server);
				// The temporary folder sits one level below _Work/temp, so "../escaped.dll" would
				// land at _Work/temp/escaped.dll, which must not appear.
				updater.TemporaryDirectory = Directory.CreateDirectory(Path.Combine(_Work, "temp", "download")).FullName;
				updater.UpdateError += (sender, exception) => { errors.Add(exception); return false; };
				updater.Update();
				Assert.IsType<ArgumentException>(errors[1]);
				Assert.False(File.Exists(Path.Combine(_Work, "temp", "escaped.dll")));

				// a file missing on the server is retried, reported, and fetched when the handler asks for a retry
				File.Delete(Path.Combine(_Release, "../escaped.dll"));
				// The release list is rebuilt with only late.dll, whose file is then removed so
				// the download has to fail once.
				_ReleaseList.Clear();
				Release("late.dll", "late");
				File.Delete(Path.Combine(_Release, "late.dll"));
				updater = Updater(server);
				updater.FileDownloadError += (sender, exception) => { errors.Add(exception); Write(_Release, "late.dll", "late"); return true; };
				updater.Update();
				// Two earlier errors plus exactly one download error before the retry succeeds.
				Assert.Equal(3, errors.Count);
				Assert.Equal("late", File.ReadAllText(Path.Combine(_Program, "late.dll")));
			}
		}
	}
}
