/*
 * Stand-in for IWshRuntimeLibrary, the Windows Script Host object model (a COM library of Windows),
 * compiled where MSBuild can't resolve COM. It holds only what MainWindow calls: the special folders
 * come from Environment.GetFolderPath, and Save() writes a shortcut as plain text (target, arguments,
 * description, a line each) instead of a .lnk file.
 */
using System;
using System.IO;

namespace IWshRuntimeLibrary
{
	public class WshShell
	{
		public WshSpecialFolders SpecialFolders = new WshSpecialFolders();

		public IWshShortcut CreateShortcut(string path)
		{
			return new IWshShortcut(path);
		}
	}

	public class WshSpecialFolders
	{
		public string Item(ref object name)
		{
			return Environment.GetFolderPath((Environment.SpecialFolder)Enum.Parse(typeof(Environment.SpecialFolder), (string)name, true));
		}
	}

	public class IWshShortcut
	{
		public string Description;
		public string TargetPath;
		public string Arguments;
		private string _Path;

		public IWshShortcut(string path)
		{
			_Path = path;
		}

		public void Save()
		{
			File.WriteAllLines(_Path, new string[] { TargetPath, Arguments, Description });
		}
	}
}
