/*
 * Checks the Norwegian translator's lookup and formatting, and that CustomWebClient gives up on a
 * server that never answers.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using AppUpdater.Translations;
using Xunit;

namespace AppUpdater.Tests
{
	public class TranslationAndWebClientTests
	{
		[Fact]
		public void NorwegianTranslatesKeysWithArgumentsAndGivesUnknownTextBack()
		{
			var translator = new NorwegianTranslation();
			Assert.Equal("Laster ned a.zip...", translator.Translate("Downloading {0}...", "a.zip"));
			// A text with no translation comes back unchanged.
			Assert.Equal("No such key", translator.Translate("No such key"));
		}

		[Fact]
		public void CustomWebClientTimesOutOnAServerThatNeverAnswers()
		{
			// The listener is started but never accepts, so a connection can open yet no HTTP
			// reply ever arrives.
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			try
			{
				var url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";
				var watch = Stopwatch.StartNew();
				using (var client = new CustomWebClient(500))
				{
					var exception = Assert.Throws<WebException>(() => client.DownloadData(url));
					Assert.Equal(WebExceptionStatus.Timeout, exception.Status);
				}
				// The lower bound shows the client waited about the 500 given; the upper bound
				// shows it did not hang far longer.
				Assert.InRange(watch.ElapsedMilliseconds, 400, 20000);
			}
			finally
			{
				listener.Stop();
			}
		}
	}
}
