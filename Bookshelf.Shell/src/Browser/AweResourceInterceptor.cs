using Awesomium.Core;
using Bookshelf.Base;
using Bookshelf.Core.Interfaces;
using Bookshelf.Shell.Events;
using Caliburn.Micro;

namespace Bookshelf.Shell.Browser
{
    /// <summary>
    /// Sees every request of the Awesomium web core (one for all its views): each navigation and each resource is
    /// announced as a PageRequestEvent, and the request is cancelled when a listener cancels it (e.g. a web page
    /// asked from inside a book); a book's epub:// documents are answered from WEPUBHttpAPP.
    /// </summary>
    public class AweResourceInterceptor : IResourceInterceptor
    {
        private readonly ILogEx fLog;
        private readonly IEventAggregator fEventAggregator;

        public AweResourceInterceptor(ILogEx inLog, IEventAggregator inEventAggregator)
        {
            fLog = inLog;
            fEventAggregator = inEventAggregator;
        }

        public ResourceResponse OnRequest(ResourceRequest request)
        {
            if (IsCancelled(request.Url.AbsoluteUri, false))
            {
                request.Cancel();
                return null;
            }
            string mediaType;
            byte[] document = WEPUBHttpAPP.GetDocument(request.Url.AbsoluteUri, out mediaType);
            return document != null ? new ResourceResponse(document, mediaType) : null;
        }

        public bool OnFilterNavigation(NavigationRequest request)
        {
            return IsCancelled(request.Url.AbsoluteUri, true);
        }

        private bool IsCancelled(string inUrl, bool inIsNavigation)
        {
            PageRequestEvent message = new PageRequestEvent(inUrl) { IsNavigation = inIsNavigation };
            fEventAggregator.Publish(message);
            if (message.Cancel)
            {
                fLog.General("Request cancelled: {0}", inUrl);
            }
            return message.Cancel;
        }
    }
}
