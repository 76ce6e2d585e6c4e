/*
 * Where the updater works: the file list's name, its own program folder, and the update server
 * with its FTP login, read from the appSettings of App.config.
 */
using System.Configuration;
using System.IO;
using System.Reflection;

namespace AppUpdater
{
	public static class Settings
	{
		public static readonly string FilelistFilename = "FileList.xml";

		public static string DirectoryToUpdate
		{
			get { return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location); }
		}

		public static string UpdateUrlBase
		{
			get { return ConfigurationManager.AppSettings["UpdateUrlBase"]; }
		}

		public static string FtpUser
		{
			get { return ConfigurationManager.AppSettings["FtpUser"]; }
		}

		public static string FtpPassword
		{
			get { return ConfigurationManager.AppSettings["FtpPassword"]; }
		}
	}
}
