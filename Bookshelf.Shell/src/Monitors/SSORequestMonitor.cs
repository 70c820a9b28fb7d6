/*
 * Decodes incoming SSO payloads, authenticates them, and holds each authenticated request until a
 * sign-in completes for the matching account. Authentication starts only when the network monitor
 * reports online. Success stores the message and publishes RequestSSOEvent, which the sign-in flow
 * consumes. When SignInCompleteEvent arrives, each held request whose access token equals the
 * current service token has its link activated and is removed. The others wait for a later sign-in
 * or for Cleanup.
 */
using Bookshelf.Base;
using Bookshelf.Core.Interfaces;
using Bookshelf.Shell.Events;
using Caliburn.Micro;
using System.Collections.Generic;

namespace Bookshelf.Shell.Monitors
{
    public class SSORequestMonitor : IMonitor, IHandle<SSOEvent>, IHandle<SignInCompleteEvent>
    {
        private readonly WHttpRequestManager    fRequestManager;
        private readonly SSOMessaging           fSSOMessaging;
        private readonly IEventAggregator       fEventAggregator;
        private readonly ILogEx                 fLog;
        private readonly WBookshelfServices     fServices;
        /// <summary>
        /// Authenticated requests waiting for a sign-in whose token matches theirs.
        /// </summary>
        private readonly List<SSOMessage>       fRequests;

        public SSORequestMonitor(IEventAggregator inEventAggregator,
                                 ILogEx inLog,
                                 SSOMessaging inSSOMessaging,
                                 WHttpRequestManager inRequestManager,
                                 WBookshelfServices inServices)
        {
            fEventAggregator = inEventAggregator;
            fLog = inLog;
            fSSOMessaging = inSSOMessaging;
            fRequestManager = inRequestManager;
            fServices = inServices;

            fRequests = new List<SSOMessage>();

            fEventAggregator.Subscribe(this);
        }

        #region IHandle<SSORequestEvent> Methods

        public void Handle(SSOEvent e)
        {
            // Handlers are attached before Authenticate so that a completion raised during that
            // call is not missed. When offline, the message is decoded but never authenticated or
            // stored.
            SSOMessage message = fSSOMessaging.DecodeSSOMessage(e.Payload);
            message.AuthenticationComplete += OnAuthenticationComplete;
            message.AuthenticationFailed += OnAuthenticationFailed;
            if (IoC.Get<NetworkMonitor>().IsOnline(true))
                message.Authenticate();
        }

        #endregion /// IHandle<SSORequestEvent> Methods

        #region IHandle<SignInCompleteEvent> Methods

        public void Handle(SignInCompleteEvent message)
        {
            OpenLinksForCurrentUser();   
        }

        #endregion

        #region Event Handlers

        private void OnAuthenticationComplete(object sender, System.EventArgs ea)
        {
            SSOMessage result = sender as SSOMessage;

            if (result == null)
                return;

            // Only the completion handler is detached; the failure handler stays attached to the
            // message.
            result.AuthenticationComplete -= OnAuthenticationComplete;
            fRequests.Add(result);
            fEventAggregator.Publish(new RequestSSOEvent(result));
        }

        private void OnAuthenticationFailed(object sender, System.EventArgs ea)
        {
            SSOMessage result = sender as SSOMessage;

            if (result == null)
                return;

            // A failure is only logged. The message is not stored, so its link is never opened.
            fLog.Error("SSO Authentication failed for {0} with user {1}", 
                result.Url, 
                result.Guid);
        }

        #endregion

        #region Private Helpers

        /// <summary>
        /// Matches are collected first and removed in a second loop because removing from a List
        /// inside its foreach throws InvalidOperationException. Example: three held requests, two
        /// carrying the current token, publish two ActivateLinkEvents and leave one request held.
        /// </summary>
        private void OpenLinksForCurrentUser()
        {
            var removal = new List<SSOMessage>();

            foreach (var request in fRequests)
            {
                // The current token is read again for each request and compared with plain string
                // equality.
                if (fServices.GetAccessToken() == request.AccessToken)
                {
                    fEventAggregator.Publish(new ActivateLinkEvent(request.Url));
                    removal.Add(request);
                }
            }

            foreach (var request in removal)
            {
                fRequests.Remove(request);
            }
            removal.Clear();
        }

        #endregion

        #region IMonitor Methods

        public void Cleanup()
        {
            // Drops pending requests without activating their links.
            fRequests.Clear();
        }

        #endregion /// IMonitor Methods
    }
}
