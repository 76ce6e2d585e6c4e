/*
 * Stand-in for System.Windows.MessageBox of WPF's PresentationFramework, which Mono lacks, so that
 * DirectoryUpdater.DownloadFile can be compiled and run under Mono in the tests. It holds only
 * MessageBox.Show(string), which writes the text to standard error, and the result it returns.
 * On Windows the real assembly wins.
 */
using System;

namespace System.Windows
{
	public enum MessageBoxResult
	{
		OK = 1
	}

	public static class MessageBox
	{
		public static MessageBoxResult Show(string messageBoxText)
		{
			Console.Error.WriteLine(messageBoxText);
			return MessageBoxResult.OK;
		}
	}
}
