/*
 * Checks a program folder listing against its own file list, and the subtraction of a remote list,
 * on a real temporary folder that is always deleted afterwards.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace AppUpdater.Tests
{
	public class DirectoryInfoTests
	{
		[Fact]
		public void ListingTakesRelativePathsAndListedVersionsAndLeavesOutIgnoredFiles()
		{
			// The listing constructor combines the folder with this static name, so it has to be
			// set before any listing is built.
			DirectoryInfo.FilelistFilename = Settings.FilelistFilename;
			var program = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
			try
			{
				DirectoryUpdaterTests.Write(program, Path.Combine("Sub Dir", "a b.dll"), "12345");
				DirectoryUpdaterTests.Write(program, Path.Combine("Sub Dir", "data.bin"), "the user's data");
				// The folder's own list names the file in other case and with a backslash; size 5
				// equals the five characters of "12345" and version 7 is what the listing should
				// take from it.
				File.WriteAllText(Path.Combine(program, "FileList.xml"), DirectoryUpdaterTests.FileList(new[] { new FileEntry("sub dir\\A B.dll", 5, 7) }));

				var listed = DirectoryInfo.Load(Path.Combine(program, "FileList.xml")).Files.Single();
				Assert.Equal(new object[] { "sub dir\\A B.dll", 5L, 7L }, new object[] { listed.Path, listed.Size, listed.Version });

				var local = new DirectoryInfo(program, new[] { "data.bin" });
				// FileList.xml is not ignored, so it is itself listed and is filtered out here.
				var file = local.Files.Single(entry => entry.Path != "FileList.xml");
				Assert.Equal(new object[] { Path.Combine("Sub Dir", "a b.dll"), 5L, 7L }, new object[] { file.Path, file.Size, file.Version });

				var remote = new DirectoryInfo();
				remote.Files.Add(listed);
				remote.Files.Add(new FileEntry("SUB DIR/DATA.BIN", 1, 1));
				// The listed entry matches the local one (same path apart from case and separator,
				// size 5, version 7), and DATA.BIN is dropped because the ignore check compares
				// only the file name, case-insensitively, so the difference is empty.
				Assert.Empty((local - remote).Files);
			}
			finally
			{
				Directory.Delete(program, true);
			}
		}
	}
}
