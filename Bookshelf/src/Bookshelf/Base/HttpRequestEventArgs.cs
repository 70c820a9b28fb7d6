/*
 * Event data that carries one WHttpRequest, set once by the constructor and read back through the
 * read-only RequestData property.
 */
namespace Bookshelf.Base
{
    using System;

    public sealed class HttpRequestEventArgs : EventArgs
    {
        public HttpRequestEventArgs(WHttpRequest inData)
        {
            this.fRequestData = inData;
        }

        private WHttpRequest fRequestData;
        public WHttpRequest RequestData
        {
            get { return this.fRequestData; }
        }
    }
}
