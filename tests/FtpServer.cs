/*
 * Runs a local FTP server process for the tests on a free loopback port and returns only once it
 * accepts connections; Dispose stops it.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace AppUpdater.Tests
{
	/// <summary>
	/// The update server: Debian's pyftpdlib serving a folder on 127.0.0.1, with a login.
	/// </summary>
	sealed class FtpServer : IDisposable
	{
		public const string User = "updater";
		public const string Password = "secret";
		public readonly string Url;
		private readonly Process _process;

		public FtpServer(string directory)
		{
			// Binding to port 0 lets the system pick a free port, which is freed again for the
			// server to use.
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			var port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();

			_process = Process.Start(new ProcessStartInfo("/usr/bin/python3",
				$"-m pyftpdlib -i 127.0.0.1 -p {port} -d \"{directory}\" -u {User} -P {Password}")
				{ UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true });
			// The redirected output is drained so the child does not stall on a full pipe.
			_process.BeginErrorReadLine();
			_process.BeginOutputReadLine();
			Url = $"ftp://127.0.0.1:{port}/";

			// Tries every 100 ms; after about 10 s, or once the process has exited, the filter no
			// longer matches and the SocketException escapes.
			for (var waited = 0; ; waited += 100)
			{
				try
				{
					using (new TcpClient("127.0.0.1", port)) { return; }
				}
				catch (SocketException) when (waited < 10000 && !_process.HasExited)
				{
					Thread.Sleep(100);
				}
			}
		}

		public void Dispose()
		{
			// Waiting for the exit means the served folder is no longer in use when the test
			// deletes it.
			_process.Kill();
			_process.WaitForExit();
		}
	}
}
