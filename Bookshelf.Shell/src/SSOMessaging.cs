using System;
using System.Collections.Generic;
using Bookshelf.Base;

namespace Bookshelf.Shell
{
	/// <summary>
	/// Reads the single sign-on messages that come in vbk: links (vbk:...?sso=...). The payload is a URL-encoded query
	/// string: token=&lt;access token&gt;&amp;guid=&lt;user id&gt;&amp;url=&lt;link to open&gt;.
	/// </summary>
	public class SSOMessaging
	{
		private readonly WBookshelfServices fServices;

		public SSOMessaging(WBookshelfServices services)
		{
			fServices = services;
		}

		public SSOMessage DecodeSSOMessage(string payload)
		{
			var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			foreach (string pair in Uri.UnescapeDataString(payload ?? string.Empty).Split('&'))
			{
				int equals = pair.IndexOf('=');
				if (equals > 0)
				{
					values[pair.Substring(0, equals)] = Uri.UnescapeDataString(pair.Substring(equals + 1));
				}
			}
			return new SSOMessage(fServices, Value(values, "token"), Value(values, "guid"), Value(values, "url"));
		}

		private static string Value(Dictionary<string, string> values, string name)
		{
			string value;
			return values.TryGetValue(name, out value) ? value : string.Empty;
		}
	}

	/// <summary>
	/// A single sign-on request: a user (Guid) with an access token asks to open a link. Authenticate asks the book
	/// services for the user; the message is authentic when they know the user and it carries a token.
	/// </summary>
	public class SSOMessage
	{
		private readonly WBookshelfServices fServices;

		public SSOMessage(WBookshelfServices services, string accessToken, string guid, string url)
		{
			fServices = services;
			AccessToken = accessToken;
			Guid = guid;
			Url = url;
		}

		public event EventHandler AuthenticationComplete;
		public event EventHandler AuthenticationFailed;

		public string AccessToken { get; private set; }
		public string Guid { get; private set; }
		public string Url { get; private set; }

		public bool HasAccessToken
		{
			get { return !string.IsNullOrEmpty(AccessToken); }
		}

		public void Authenticate()
		{
			if (!HasAccessToken || string.IsNullOrEmpty(Guid))
			{
				Raise(AuthenticationFailed);
				return;
			}
			fServices.UsersComplete += OnUsersComplete;
			fServices.UsersAsync(Guid);
		}

		private void OnUsersComplete(UserInfo info, string errorCode, string errorMessage)
		{
			fServices.UsersComplete -= OnUsersComplete;
			bool known = info != null && errorCode == "0";
			Raise(known ? AuthenticationComplete : AuthenticationFailed);
		}

		private void Raise(EventHandler handler)
		{
			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}
	}
}
