// Stand-in for the book services. Answers (XML <response><header><code/><text/></header>...</response>, code 0 = success):
//   POST services/tokens (credentials)    token for the e-mail address; empty e-mail or password refused (466)
//   GET  services/tokens/<token>          valid when this stand-in issued it
//   GET  services/users/<token>           the user's e-mail address
//   GET  services/locations[?generic=]    the service and page addresses (all on this stand-in)
//   GET  services/redirect?url=           the address itself (signed-in users only)
//   POST services/redeem                  refused: unpaid (402)
//   DELETE services/devices/<machine>     device deactivated
//   POST booklist (credentials)           the .vbk files of the downloads folder as the user's book list
//   POST license (credentials)            always refused (403)
//   GET  redirector/url/<file>            the asset's build date and download address
//   GET  files/<file>                     the file from the downloads folder
//   GET  version?appVersion=              240 current, or 250 with the newer version and its address
//   GET  pages/<name>                     a placeholder page
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml;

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
                if (request.QueryString["generic"] != "true")
                {
                    locations.Append(Element("LicenseUrl", BaseURL + "license"));
                }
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
            else if (path == "booklist")
            {
                if (string.IsNullOrEmpty(ParseForm(body)["email"]))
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
