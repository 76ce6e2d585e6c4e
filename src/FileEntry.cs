/*
 * Describes one file as an XML-serializable record: version and size become attributes, and the
 * path becomes element text.
 */
using System;
using System.Xml.Serialization;

namespace AppUpdater
{
	[Serializable]
	public class FileEntry
	{
		[XmlAttribute]
		public Int64 Version;
		[XmlAttribute]
		public Int64 Size;
		[XmlText]
		public string Path;

		public FileEntry() { }
		public FileEntry(string path, Int64 size, Int64 version = 0)
		{
			this.Path = path;
			this.Size = size;
			this.Version = version;
		}
	}
}
