/*
 * A WebClient that sets the timeout given at construction, in milliseconds, on each request it
 * creates, before returning that request from GetWebRequest.
 */
using System;
using System.Net;

namespace Infragistics.Reports.Engine
{
    internal class WebDownload : WebClient
    {
        /// <summary>
        /// Time in milliseconds
        /// </summary>
        private readonly int _timeout;

        public WebDownload(int timeout)
        {
            _timeout = timeout;
        }

        protected override WebRequest GetWebRequest(Uri address)
        {
            var res = base.GetWebRequest(address);
            res.Timeout = _timeout;
            return res;
        }
    }
}
