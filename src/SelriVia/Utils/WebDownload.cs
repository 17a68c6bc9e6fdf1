/*
 * WebClient subclass that applies a configurable timeout in milliseconds to every request it
 * creates, with 60 seconds as the default.
 */
using System;
using System.Net;

namespace SelriVia.Utils
{
    public class WebDownload : WebClient
    {
        private int _timeout;
        public int Timeout
        {
            get
            {
                return _timeout;
            }
            set
            {
                _timeout = value;
            }
        }

        public WebDownload()
        {
            // Timeout of 60 seconds
            this._timeout = 60000;
        }

        public WebDownload(int timeout)
        {
            // Timeout of {timeout} milliseconds
            this._timeout = timeout;
        }

        /// <summary>
        /// WebClient calls this for each request, so a changed Timeout affects the next request.
        /// </summary>
        protected override WebRequest GetWebRequest(Uri address)
        {
            var result = base.GetWebRequest(address);
            result.Timeout = this._timeout;
            return result;
        }
    }
}
