namespace Bookshelf.Base
{
    using System;
    using System.Xml;

    /// <summary>
    /// The book services: sign-in (access token), token validation, the user, the service locations, authenticated
    /// redirects, code redemption and device deactivation. Each call is a WHttpRequest raised through
    /// WHttpRequestObserver to the address in the "ServicesURL" preference; the answer is an XML document
    /// &lt;response&gt;&lt;header&gt;&lt;code/&gt;&lt;text/&gt;&lt;/header&gt;...&lt;/response&gt; whose code "0" means success, and it is
    /// reported through the matching *Complete event.
    /// </summary>
    public class WBookshelfServices : IDisposable
    {
        #region delegates and events

        public delegate void AccessTokenCompleteHandler(string inAccessToken, string inErrorCode, string inErrorMessage);
        public delegate void ValidateAccessTokenCompleteHandler(bool inIsValid, string inErrorCode, string inErrorMessage);
        public delegate void UsersCompleteHandler(UserInfo inInfo, string inErrorCode, string inErrorMessage);
        public delegate void LocationsCompleteHandler(WebLocations inLocations, string inErrorCode, string inErrorMessage);
        public delegate void RedirectCompleteHandler(string inRedirectURL, string inErrorCode, string inErrorMessage);
        public delegate void ServiceCompleteHandler(string inErrorCode, string inErrorMessage);
        public delegate void OpenHandler(string inValue);

        public event AccessTokenCompleteHandler FetchAccessTokenComplete;
        public event ValidateAccessTokenCompleteHandler ValidateAccessTokenComplete;
        public event UsersCompleteHandler UsersComplete;
        public event LocationsCompleteHandler FetchLocationsComplete;
        public event RedirectCompleteHandler RedirectComplete;
        public event ServiceCompleteHandler RedeemCodeComplete;
        public event ServiceCompleteHandler DeleteDeviceComplete;

        /// <summary>A book asks to be shown in the store (its ISBN).</summary>
        public event OpenHandler OpenISBNInStore;

        /// <summary>The services ask to open an address.</summary>
        public event OpenHandler OpenURL;

        #endregion

        #region private variables

        internal const string NoAnswerCode = "-1";
        private const string TokenHeader = "X-JalreRio-Access-Token";

        private readonly WViewerPrefs fPrefs;
        private bool fValidated;
        private WebLocations fLocations;
        private bool fDisposed;

        #endregion

        public WBookshelfServices() : this(WViewerPrefs.Shared)
        {
        }

        internal WBookshelfServices(WViewerPrefs inPrefs)
        {
            fPrefs = inPrefs;
        }

        public void Dispose()
        {
            fDisposed = true;
        }

        #region access token

        public string GetAccessToken()
        {
            return fPrefs.GetStringValue("AccessToken", string.Empty);
        }

        public void SetAccessToken(string inAccessToken)
        {
            fPrefs.SetValue("AccessToken", inAccessToken ?? string.Empty);
            fValidated = false;
        }

        public bool HasAccessToken()
        {
            return GetAccessToken().Length > 0;
        }

        /// <summary>Whether the server confirmed the access token in this session.</summary>
        public bool AccessTokenValidated()
        {
            return fValidated && HasAccessToken();
        }

        public bool HasLocations()
        {
            return fLocations != null;
        }

        /// <summary>Forgets the token, its validation and the user's locations.</summary>
        public void Logout()
        {
            SetAccessToken(string.Empty);
            fLocations = null;
        }

        #endregion

        #region calls

        public void FetchAccessTokenAsync(string inEmail, string inPassword)
        {
            var doc = new XmlDocument();
            XmlElement credentials = doc.CreateElement("credentials");
            doc.AppendChild(credentials);
            credentials.AppendChild(doc.CreateElement("email")).InnerText = inEmail ?? string.Empty;
            credentials.AppendChild(doc.CreateElement("password")).InnerText = inPassword ?? string.Empty;

            WHttpRequest request = CreateRequest("tokens");
            request.SetPostData(doc.OuterXml);
            Send(request, (answer, code, text) =>
            {
                string token = Text(answer, "/response/token");
                if (code == "0" && token.Length > 0)
                {
                    SetAccessToken(token);
                    fValidated = true;
                }
                else
                {
                    token = string.Empty;
                }
                Raise(FetchAccessTokenComplete, h => h(token, code, text));
            });
        }

        /// <summary>Asks whether the token is valid; a valid token becomes the services' token.</summary>
        public void ValidateAccessTokenAsync(string inAccessToken)
        {
            Send(CreateRequest("tokens/" + Uri.EscapeDataString(inAccessToken ?? string.Empty)), (answer, code, text) =>
            {
                bool valid = code == "0";
                if (valid)
                {
                    SetAccessToken(inAccessToken);
                    fValidated = true;
                }
                Raise(ValidateAccessTokenComplete, h => h(valid, code, text));
            });
        }

        public void UsersAsync(string inGuid)
        {
            Send(CreateRequest("users/" + Uri.EscapeDataString(inGuid ?? string.Empty)), (answer, code, text) =>
            {
                var info = new UserInfo(Text(answer, "/response/user/email"));
                Raise(UsersComplete, h => h(info, code, text));
            });
        }

        /// <summary>The locations of the signed-in user's services.</summary>
        public void FetchLocationsAsync()
        {
            FetchLocations(CreateRequest("locations"), true);
        }

        /// <summary>The locations anyone may use (no sign-in).</summary>
        public void FetchGenericLocationsAsync()
        {
            WHttpRequest request = CreateRequest("locations");
            request.SetParam("generic", "true");
            FetchLocations(request, false);
        }

        private void FetchLocations(WHttpRequest inRequest, bool inForUser)
        {
            Send(inRequest, (answer, code, text) =>
            {
                WebLocations locations = code == "0"
                    ? new WebLocations((XmlElement)answer.SelectSingleNode("/response/locations"), null)
                    : new WebLocations(null, new Exception(text));
                if (inForUser && code == "0")
                {
                    fLocations = locations;
                }
                Raise(FetchLocationsComplete, h => h(locations, code, text));
            });
        }

        /// <summary>Asks for an address that signs the user in on the way to inURL; on failure inURL itself is reported.</summary>
        public void RedirectAsync(string inURL)
        {
            WHttpRequest request = CreateRequest("redirect");
            request.SetParam("url", inURL ?? string.Empty);
            Send(request, (answer, code, text) =>
            {
                string target = code == "0" ? Text(answer, "/response/redirect") : inURL;
                Raise(RedirectComplete, h => h(target, code, text));
            });
        }

        public void RedeemCodeAsync(string inCode)
        {
            var doc = new XmlDocument();
            doc.AppendChild(doc.CreateElement("redeem")).AppendChild(doc.CreateElement("code")).InnerText = inCode ?? string.Empty;
            WHttpRequest request = CreateRequest("redeem");
            request.SetPostData(doc.OuterXml);
            Send(request, (answer, code, text) => Raise(RedeemCodeComplete, h => h(code, text)));
        }

        /// <summary>Deactivates this machine for the user on the server.</summary>
        public void DeleteDeviceAsync(string inMachineCode, string inAuthToken)
        {
            WHttpRequest request = CreateRequest("devices/" + Uri.EscapeDataString(inMachineCode ?? string.Empty));
            request.SetDelete();
            if (!string.IsNullOrEmpty(inAuthToken))
            {
                request.SetParam("authToken", inAuthToken);
            }
            Send(request, (answer, code, text) => Raise(DeleteDeviceComplete, h => h(code, text)));
        }

        #endregion

        #region requests

        private WHttpRequest CreateRequest(string inPath)
        {
            string services = fPrefs.GetStringValue("ServicesURL", string.Empty);
            var request = new WHttpRequest(services.Length == 0 ? string.Empty : services.TrimEnd('/') + "/" + inPath);
            AddAccessToken(request);
            return request;
        }

        /// <summary>Gives a request the access token, by which the services know the reader, when there is one.</summary>
        internal void AddAccessToken(WHttpRequest inRequest)
        {
            if (HasAccessToken())
            {
                inRequest.SetHeader(TokenHeader, GetAccessToken());
            }
        }

        /// <summary>Raises the request and hands its answer (document, code, message) on once it has ended.</summary>
        private void Send(WHttpRequest inRequest, Action<XmlDocument, string, string> inDone)
        {
            if (inRequest.URL.Length == 0)
            {
                inDone(null, NoAnswerCode, "No address for the book services");
                return;
            }

            EventHandler changed = null;
            changed = (sender, e) =>
            {
                WHttpRequestState state = inRequest.RequestState;
                if (state != WHttpRequestState.Ended && state != WHttpRequestState.HasError &&
                    state != WHttpRequestState.Failed && state != WHttpRequestState.Cancelled)
                {
                    return;
                }
                inRequest.StateChanged -= changed;

                XmlDocument answer;
                string code;
                string text;
                ReadAnswer(inRequest, out answer, out code, out text);
                inDone(answer, code, text);
            };
            inRequest.StateChanged += changed;
            WHttpRequestObserver.Execute(inRequest);
        }

        internal static void ReadAnswer(WHttpRequest inRequest, out XmlDocument outAnswer, out string outCode, out string outText)
        {
            outAnswer = null;
            outCode = NoAnswerCode;
            outText = inRequest.RequestState == WHttpRequestState.Ended ? "The server's answer could not be read" : inRequest.Error;
            if (string.IsNullOrEmpty(outText))
            {
                outText = inRequest.RequestState.ToString();
            }
            if (inRequest.RequestState != WHttpRequestState.Ended)
            {
                return;
            }

            try
            {
                var doc = new XmlDocument { XmlResolver = null };
                doc.LoadXml(inRequest.ResponseString);
                string code = Text(doc, "/response/header/code");
                if (code.Length > 0)
                {
                    outAnswer = doc;
                    outCode = code;
                    outText = code == "0" ? string.Empty : Text(doc, "/response/header/text");
                }
            }
            catch (XmlException)
            {
            }
        }

        internal static string Text(XmlDocument inDoc, string inPath)
        {
            XmlNode node = inDoc == null ? null : inDoc.SelectSingleNode(inPath);
            return node == null ? string.Empty : node.InnerText.Trim();
        }

        private void Raise<T>(T inHandler, Action<T> inCall) where T : class
        {
            if (inHandler != null && !fDisposed)
            {
                inCall(inHandler);
            }
        }

        #endregion
    }
}
