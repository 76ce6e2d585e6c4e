/*
 * Every request this WebClient creates gets the Timeout value, in milliseconds, so requests fail
 * after 60000 ms (one minute) unless another value is passed to the constructor.
 */
using System;
using System.Net;

namespace AppUpdater
{
	public class CustomWebClient : WebClient
	{
		public int Timeout { get; set; }

		public CustomWebClient() : this(60000) { }

		public CustomWebClient(int timeout)
		{
			Timeout = timeout;
		}

        protected override WebRequest GetWebRequest(Uri address)
        {
            var request = base.GetWebRequest(address);
            if (request != null)
            {
                request.Timeout = Timeout;
            }

            return request;
        }
	}
}
