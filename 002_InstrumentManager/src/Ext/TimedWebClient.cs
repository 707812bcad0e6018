/*
 * Wraps WebClient so that every request it creates gets the timeout in milliseconds given to the
 * constructor, which is set in GetWebRequest.
 */
using System;
using System.Net;

namespace InstrumentManager.Ext
{
    public class TimedWebClient : WebClient
    {
        private readonly int timeout;

        public TimedWebClient(int timeout)
        {
            this.timeout = timeout;
        }

        protected override WebRequest GetWebRequest(Uri address)
        {
            var result = base.GetWebRequest(address);
            result.Timeout = timeout;
            return result;
        }
    }
}
