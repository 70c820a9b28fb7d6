using System;
using Bookshelf.Base;
using Bookshelf.Core.Interfaces;

namespace Bookshelf.Shell
{
	/// <summary>
	/// Sets the service addresses of the server chosen in ServerSelection (kept in the preferences; Debug Options
	/// changes it). Each choice's server is the preference "ServerAddress.&lt;choice&gt;"; without one it is the book
	/// services stand-in on this computer, http://127.0.0.1:&lt;ServerPort&gt;/. The engine's own service calls go to
	/// the "ServicesURL" preference set here, its downloads to "RedirectorURL". Changing the server signs the user out
	/// of the old one.
	/// </summary>
	public class WebAddressBuilder
	{
		private const string cServerSelection = "ServerSelection";
		private const string cDefaultServerSelection = "USE_PRODUCTION";
		private const string cServerAddress = "ServerAddress.";
		private const string cServerPort = "ServerPort";
		private const int cDefaultServerPort = 8080;

		private readonly WViewerPrefs fPrefs;
		private readonly IBrand fBrand;
		private readonly WBookshelfServices fServices;

		public WebAddressBuilder(WViewerPrefs prefs, WAssetManager assetManager, LicenseService licenseService, IBrand brand, WBookshelfServices services)
		{
			fPrefs = prefs;
			fBrand = brand;
			fServices = services;
			Build(fPrefs.GetStringValue(cServerSelection, cDefaultServerSelection));
			WebAddress.ServerSelectionChanged += OnServerSelectionChanged;
		}

		private void OnServerSelectionChanged(object sender, EventArgs e)
		{
			fPrefs.SetValue(cServerSelection, WebAddress.ServerSelection);
			fServices.Logout();
			Build(WebAddress.ServerSelection);
		}

		private void Build(string selection)
		{
			WebAddress.ServerSelection = selection;
			string server = fPrefs.GetStringValue(cServerAddress + selection, string.Empty);
			if (server.Length == 0)
			{
				server = string.Format("http://127.0.0.1:{0}/", fPrefs.GetIntValue(cServerPort, cDefaultServerPort));
			}
			if (!server.EndsWith("/"))
			{
				server += "/";
			}

			WebAddress.License = server + "license";
			WebAddress.Locations = server + "services/locations";
			WebAddress.MetadataBase = server + "booklist";
			WebAddress.PickLists = server + "picklists";
			WebAddress.BookshelfVersionCheck = server + "version";
			fPrefs.SetValue("ServicesURL", server + "services/");
			fPrefs.SetValue("RedirectorURL", server + "redirector/isbn/");

			// the brand's pages until the services send theirs
			if (string.IsNullOrEmpty(WebAddress.Help))
			{
				WebAddress.Help = fBrand.HelpUrl;
			}
			if (string.IsNullOrEmpty(WebAddress.Support))
			{
				WebAddress.Support = fBrand.SupportUrl;
			}
			if (string.IsNullOrEmpty(WebAddress.CrashReport))
			{
				WebAddress.CrashReport = fBrand.CrashUrl;
			}
		}
	}
}
