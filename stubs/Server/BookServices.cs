// Stand-in for the book services. Answers (XML <response><header><code/><text/></header>...</response>, code 0 = success):
//   POST services/tokens (credentials)    token for the e-mail address; empty e-mail or password refused (466)
//   GET  services/tokens/<token>          valid when this stand-in issued it
//   GET  services/users/<token>           the user's e-mail address
//   GET  services/locations[?generic=]    the service and page addresses (all on this stand-in)
//   GET  services/redirect?url=           the address itself (signed-in users only)
//   POST services/redeem                  refused: unpaid (402)
//   DELETE services/devices/<machine>     device deactivated
//   POST booklist (token/credentials)     the .vbk files of the downloads folder as the user's book list (the user
//                                         of the access token; the form's e-mail only when no token comes)
//   POST license (credentials)            always refused (403)
//   GET  redirector/url/<file>            the asset's build date and download address
//   GET  files/<file>                     the file from the downloads folder
//   GET  version?appVersion=              240 current, or 250 with the newer version and its address
//   GET  pages/<name>                     a placeholder page
//   POST services/notes/<task> (token)    note sharing, kept in memory per user: sync (the user's highlights changed
//                                         elsewhere since a time; a posted highlight changed here since then is refused
//                                         and ours is sent back), friends, subscribe (a reader's shared highlighters;
//                                         404 for an unknown reader), subscriptions, positions
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml;
using System.Linq;
using System.Xml.Linq;

namespace Bookshelf.Server
{
    public class BookServices : IDisposable
    {
        private readonly HttpListener fListener = new HttpListener();
        private readonly string fDownloads;
        private readonly string fAppVersion;
        private readonly string fAppURL;
        private readonly string fAssetBuilt;
        private readonly Dictionary<string, string> fTokens = new Dictionary<string, string>();
        private readonly Dictionary<string, Notes> fNotes = new Dictionary<string, Notes>(StringComparer.OrdinalIgnoreCase);
        private long fClock;

        /// <summary>What a user posted to the note-sharing service: highlighters, highlights (with the time they came), friends, positions.</summary>
        private class Notes
        {
            public readonly Dictionary<string, XElement> Markers = new Dictionary<string, XElement>();
            public readonly Dictionary<string, XElement> Highlights = new Dictionary<string, XElement>();
            public readonly Dictionary<string, long> Deleted = new Dictionary<string, long>();
            public readonly Dictionary<string, XElement> Positions = new Dictionary<string, XElement>();
            public XElement Friends = new XElement("friends");
        }

        public BookServices(int inPort, string inDownloads, string inAppVersion, string inAppURL, string inAssetBuilt)
        {
            BaseURL = string.Format("http://127.0.0.1:{0}/", inPort);
            fDownloads = inDownloads;
            fAppVersion = string.IsNullOrEmpty(inAppVersion) ? "0.0" : inAppVersion;
            fAppURL = inAppURL ?? string.Empty;
            fAssetBuilt = inAssetBuilt;
            fListener.Prefixes.Add(BaseURL);
        }

        public string BaseURL { get; private set; }

        public void Start()
        {
            fListener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            fListener.Close();
        }

        private void Listen()
        {
            while (fListener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = fListener.GetContext();
                }
                catch (Exception)
                {
                    return; // stopped
                }
                try
                {
                    Answer(context);
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine(ex);
                    context.Response.StatusCode = 500;
                }
                context.Response.Close();
            }
        }

        private void Answer(HttpListenerContext inContext)
        {
            HttpListenerRequest request = inContext.Request;
            string path = request.Url.AbsolutePath.Trim('/');
            string[] parts = path.Split('/');
            string last = Uri.UnescapeDataString(parts[parts.Length - 1]);
            string body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
            Console.WriteLine("{0} {1}", request.HttpMethod, request.Url.PathAndQuery);

            if (path == "services/tokens" && request.HttpMethod == "POST")
            {
                var credentials = new XmlDocument { XmlResolver = null };
                credentials.LoadXml(body);
                string email = Value(credentials, "/credentials/email");
                if (email.Length == 0 || Value(credentials, "/credentials/password").Length == 0)
                {
                    Reply(inContext, "466", "The e-mail address or password is not valid.", string.Empty);
                    return;
                }
                Reply(inContext, "0", string.Empty, Element("token", IssueToken(email)));
            }
            else if (path.StartsWith("services/tokens/"))
            {
                Reply(inContext, Known(last) ? "0" : "401", Known(last) ? string.Empty : "The access token is not valid.", string.Empty);
            }
            else if (path.StartsWith("services/users/"))
            {
                if (Known(last))
                {
                    Reply(inContext, "0", string.Empty, "<user>" + Element("email", fTokens[last]) + "</user>");
                }
                else
                {
                    Reply(inContext, "404", "No such user.", string.Empty);
                }
            }
            else if (path == "services/locations")
            {
                var locations = new StringBuilder("<locations>");
                locations.Append(Element("LandingUrl", BaseURL + "pages/landing"));
                locations.Append(Element("HelpUrl", BaseURL + "pages/help/"));
                locations.Append(Element("StoreUrl", BaseURL + "pages/store/"));
                locations.Append(Element("UserUrl", BaseURL + "pages/account"));
                locations.Append(Element("ForgotUrl", BaseURL + "pages/forgot"));
                locations.Append(Element("RegistrationUrl", BaseURL + "pages/register?next={url-to-redirect-to}"));
                locations.Append(Element("CoversUrl", BaseURL + "covers/"));
                locations.Append(Element("LicenseUrl", BaseURL + "license"));
                locations.Append(Element("LicenseAgreementUrl", BaseURL + "pages/license-agreement"));
                locations.Append(Element("PrivacyUrl", BaseURL + "pages/privacy"));
                locations.Append(Element("FeedbackUrl", BaseURL + "pages/feedback"));
                locations.Append(Element("ActivationHelpUrl", BaseURL + "pages/activation-help"));
                locations.Append(Element("SupportUrl", BaseURL + "pages/support"));
                locations.Append(Element("BuyBookUrl", BaseURL + "pages/store/buy/"));
                locations.Append(Element("OnlineUrl", BaseURL + "pages/online"));
                locations.Append(Element("NotesUrl", BaseURL + "services/notes/"));
                locations.Append(Element("CrashUrl", BaseURL + "pages/crash"));
                locations.Append(Element("EventsUrl", BaseURL + "pages/events"));
                locations.Append(Element("ScoresUrl", BaseURL + "pages/scores"));
                Reply(inContext, "0", string.Empty, locations.Append("</locations>").ToString());
            }
            else if (path == "services/redirect")
            {
                if (Known(request.Headers["X-JalreRio-Access-Token"] ?? string.Empty))
                {
                    Reply(inContext, "0", string.Empty, Element("redirect", request.QueryString["url"] ?? string.Empty));
                }
                else
                {
                    Reply(inContext, "401", "Sign in first.", string.Empty);
                }
            }
            else if (path == "services/redeem")
            {
                Reply(inContext, "402", "The code has not been paid for.", string.Empty);
            }
            else if (path.StartsWith("services/devices/") && request.HttpMethod == "DELETE")
            {
                Reply(inContext, "0", string.Empty, string.Empty);
            }
            else if (path.StartsWith("services/notes/") && request.HttpMethod == "POST")
            {
                string email = Reader(request);
                if (email == null)
                {
                    Reply(inContext, "401", "Sign in first.", string.Empty);
                    return;
                }
                lock (fNotes)
                {
                    ShareNotes(inContext, last, email, XElement.Parse(body));
                }
            }
            else if (path == "booklist")
            {
                if (request.Headers["X-JalreRio-Access-Token"] != null && Reader(request) == null)
                {
                    Reply(inContext, "401", "The access token is not valid.", string.Empty);
                    return;
                }
                if (request.Headers["X-JalreRio-Access-Token"] == null && ParseForm(body)["email"].Length == 0)
                {
                    Reply(inContext, "466", "The e-mail address or password is not valid.", string.Empty);
                    return;
                }
                var books = new StringBuilder("<books>");
                foreach (string file in Directory.GetFiles(fDownloads, "*.vbk"))
                {
                    books.AppendFormat("<book url=\"/{0}\" title=\"{1}\"/>", Escape(Path.GetFileName(file)), Escape(Path.GetFileNameWithoutExtension(file)));
                }
                Reply(inContext, "0", string.Empty, books.Append("</books>").ToString());
            }
            else if (path == "license")
            {
                Reply(inContext, "403", "The licence server refuses every licence request.", string.Empty);
            }
            else if (path.StartsWith("redirector/"))
            {
                string file = Path.Combine(fDownloads, Path.GetFileName(last));
                string asset = !File.Exists(file) ? "<file_header_placeholder/>" : string.Format(
                    "<file_header><file built=\"{0}\"/></file_header><download href=\"{1}files/{2}\"/>",
                    Escape(fAssetBuilt ?? File.GetLastWriteTimeUtc(file).ToString("yyyy-MM-ddTHH:mm:ssZ")), BaseURL, Uri.EscapeDataString(Path.GetFileName(file)));
                Send(inContext, "<response><asset>" + asset + "</asset></response>");
            }
            else if (path.StartsWith("files/") && File.Exists(Path.Combine(fDownloads, Path.GetFileName(last))))
            {
                string file = Path.Combine(fDownloads, Path.GetFileName(last));
                inContext.Response.ContentType = "application/octet-stream";
                inContext.Response.AddHeader("ETag", "\"" + File.GetLastWriteTimeUtc(file).Ticks + "\"");
                using (Stream input = File.OpenRead(file))
                {
                    inContext.Response.ContentLength64 = input.Length;
                    input.CopyTo(inContext.Response.OutputStream);
                }
            }
            else if (path == "version")
            {
                Version asked;
                bool newer = Version.TryParse(request.QueryString["appVersion"] ?? string.Empty, out asked) && new Version(fAppVersion) > asked;
                string version = newer ? "<version>" + Element("currentVersion", fAppVersion) + Element("url", fAppURL) + "</version>" : string.Empty;
                Reply(inContext, newer ? "250" : "240", string.Empty, version);
            }
            else if (path.StartsWith("pages/"))
            {
                inContext.Response.ContentType = "text/html; charset=utf-8";
                Write(inContext, "<html><body><p>Book services stand-in: " + Escape(path) + "</p></body></html>");
            }
            else
            {
                inContext.Response.StatusCode = 404;
            }
        }

        private void ShareNotes(HttpListenerContext inContext, string inTask, string inEmail, XElement inPost)
        {
            Notes mine = NotesOf(inEmail);
            XElement answer = new XElement(inTask);
            if (inTask == "sync")
            {
                long time = ++fClock;
                long since = (long?)inPost.Attribute("since") ?? 0;
                var posted = new HashSet<string>(inPost.Elements().Select(e => (string)e.Attribute("guid")));
                foreach (XElement marker in inPost.Elements("marker"))
                {
                    mine.Markers[(string)marker.Attribute("guid")] = marker;
                }
                foreach (XElement highlight in inPost.Elements("highlight"))
                {
                    // changed here since the poster's last sync: refused, and our copy goes back
                    XElement kept;
                    if (mine.Highlights.TryGetValue((string)highlight.Attribute("guid"), out kept) && (long)kept.Attribute("stamp") > since)
                    {
                        posted.Remove((string)highlight.Attribute("guid"));
                        continue;
                    }
                    highlight.SetAttributeValue("stamp", time);
                    mine.Highlights[(string)highlight.Attribute("guid")] = highlight;
                    mine.Deleted.Remove((string)highlight.Attribute("guid"));
                }
                foreach (string guid in inPost.Elements("deleted").Select(e => (string)e.Attribute("guid")))
                {
                    mine.Highlights.Remove(guid);
                    mine.Deleted[guid] = time;
                }
                answer.Add(new XAttribute("time", time),
                    mine.Highlights.Values.Where(h => (long)h.Attribute("stamp") > since && !posted.Contains((string)h.Attribute("guid"))).Select(Sent),
                    mine.Deleted.Where(d => d.Value > since && !posted.Contains(d.Key)).Select(d => new XElement("deleted", new XAttribute("guid", d.Key))));
            }
            else if (inTask == "friends")
            {
                mine.Friends = new XElement("friends", inPost.Elements("friend").Select(f => With(f, "valid", HasAccount((string)f.Attribute("email")))));
                answer = mine.Friends;
            }
            else if (inTask == "subscribe" || inTask == "subscriptions")
            {
                var wanted = new HashSet<string>(inPost.Elements("marker").Select(m => (string)m.Attribute("guid")));
                string owner = (string)inPost.Attribute("email") ?? string.Empty;
                foreach (KeyValuePair<string, Notes> reader in fNotes.Where(n => !n.Key.Equals(inEmail, StringComparison.OrdinalIgnoreCase) &&
                    (inTask == "subscriptions" || n.Key.Equals(owner, StringComparison.OrdinalIgnoreCase))))
                {
                    bool friend = reader.Value.Friends.Elements("friend").Any(f => string.Equals((string)f.Attribute("email"), inEmail, StringComparison.OrdinalIgnoreCase));
                    foreach (XElement marker in reader.Value.Markers.Values.Where(m => (bool?)m.Attribute("shared") == true &&
                        (friend || (bool?)m.Attribute("friendsOnly") != true) && (inTask == "subscribe" || wanted.Contains((string)m.Attribute("guid")))))
                    {
                        answer.Add(With(marker, "owner", reader.Key));
                        answer.Add(reader.Value.Highlights.Values.Where(h => (string)h.Attribute("marker") == (string)marker.Attribute("guid")).Select(Sent));
                    }
                }
                if (inTask == "subscribe" && !answer.HasElements)
                {
                    Reply(inContext, "404", "No reader with this e-mail address shares highlights with you.", string.Empty);
                    return;
                }
                answer.Name = inTask == "subscribe" ? "subscription" : inTask;
            }
            else if (inTask == "positions")
            {
                foreach (XElement position in inPost.Elements("position"))
                {
                    XElement kept;
                    if (!mine.Positions.TryGetValue((string)position.Attribute("isbn"), out kept) ||
                        ((long?)kept.Attribute("modified") ?? 0) < ((long?)position.Attribute("modified") ?? 0))
                    {
                        mine.Positions[(string)position.Attribute("isbn")] = position;
                    }
                }
                answer.Add(mine.Positions.Values);
            }
            else
            {
                Reply(inContext, "404", "No such note-sharing task.", string.Empty);
                return;
            }
            Reply(inContext, "0", string.Empty, answer.ToString(SaveOptions.DisableFormatting));
        }

        private Notes NotesOf(string inEmail)
        {
            Notes notes;
            if (!fNotes.TryGetValue(inEmail, out notes))
            {
                fNotes[inEmail] = notes = new Notes();
            }
            return notes;
        }

        /// <summary>A kept highlight as it goes out: without the time it came.</summary>
        private static XElement Sent(XElement inHighlight)
        {
            return With(inHighlight, "stamp", null);
        }

        private static XElement With(XElement inElement, string inAttribute, object inValue)
        {
            XElement copy = new XElement(inElement);
            copy.SetAttributeValue(inAttribute, inValue);
            return copy;
        }

        /// <summary>The token of an e-mail address: a GUID made from it, the same at each sign-in.</summary>
        private string IssueToken(string inEmail)
        {
            using (var sha = SHA1.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(inEmail.Trim().ToLowerInvariant()));
                Array.Resize(ref hash, 16);
                string token = new Guid(hash).ToString();
                lock (fTokens)
                {
                    fTokens[token] = inEmail;
                }
                return token;
            }
        }

        /// <summary>The e-mail address of the reader whose access token the request carries; null without a known token.</summary>
        private string Reader(HttpListenerRequest inRequest)
        {
            string email;
            lock (fTokens)
            {
                fTokens.TryGetValue(inRequest.Headers["X-JalreRio-Access-Token"] ?? string.Empty, out email);
            }
            return email;
        }

        private bool HasAccount(string inEmail)
        {
            lock (fTokens)
            {
                return fTokens.Values.Any(e => string.Equals(e, inEmail, StringComparison.OrdinalIgnoreCase));
            }
        }

        private bool Known(string inToken)
        {
            lock (fTokens)
            {
                return fTokens.ContainsKey(inToken);
            }
        }

        private static Dictionary<string, string> ParseForm(string inBody)
        {
            var form = new Dictionary<string, string>();
            foreach (string pair in inBody.Split('&'))
            {
                int equals = pair.IndexOf('=');
                if (equals > 0)
                {
                    form[pair.Substring(0, equals)] = Uri.UnescapeDataString(pair.Substring(equals + 1).Replace('+', ' '));
                }
            }
            if (!form.ContainsKey("email"))
            {
                form["email"] = string.Empty;
            }
            return form;
        }

        private static string Value(XmlDocument inDoc, string inPath)
        {
            XmlNode node = inDoc.SelectSingleNode(inPath);
            return node == null ? string.Empty : node.InnerText.Trim();
        }

        private static string Element(string inName, string inText)
        {
            return "<" + inName + ">" + Escape(inText) + "</" + inName + ">";
        }

        private static string Escape(string inText)
        {
            return System.Security.SecurityElement.Escape(inText);
        }

        private static void Reply(HttpListenerContext inContext, string inCode, string inText, string inBody)
        {
            Send(inContext, "<response><header>" + Element("code", inCode) + Element("text", inText) + "</header>" + inBody + "</response>");
        }

        private static void Send(HttpListenerContext inContext, string inXml)
        {
            inContext.Response.ContentType = "application/xml; charset=utf-8";
            Write(inContext, inXml);
        }

        private static void Write(HttpListenerContext inContext, string inText)
        {
            byte[] data = Encoding.UTF8.GetBytes(inText);
            inContext.Response.ContentLength64 = data.Length;
            inContext.Response.OutputStream.Write(data, 0, data.Length);
        }
    }
}
