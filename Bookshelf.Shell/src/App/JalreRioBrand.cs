using System;
using Bookshelf.Core.Interfaces;

namespace Bookshelf.Shell.App
{
	/// <summary>
	/// The JalreRio brand: its names and labels, its pages on the book services' server (WebAddress), and the file
	/// names of its images (IResources answers each; without the art it is the blank placeholder).
	/// </summary>
	public class JalreRioBrand : IBrand
	{
		#region names and labels
		public string AppIdentifier => "JalreRio.Bookshelf";
		public string ProductName => "Bookshelf";
		public string BrandName => "JalreRio Bookshelf";
		public string BrandHeader => "JalreRio";
		public string Trademarks => "JalreRio and Bookshelf are trademarks of JalreRio.";
		public string SyncNotesLabel => "Sync my notes with my JalreRio account";
		public string SignInLabel => "Sign in with your JalreRio account";
		public string ShowStoreMenuLabel => "JalreRio Store";
		public string StoreButtonLabel => "Store";
		public string NoBookLicenseStoreButtonLabel => "Buy in the JalreRio Store";
		public string HockeyAppId => AppIdentifier;

		public bool IsJalreRioBrand()
		{
			return true;
		}

		public bool IsBridenexBrand()
		{
			return false;
		}
		#endregion

		#region pages
		public string SupportUrl => Page("support");
		public string HelpUrl => Page("help/");
		public string CrashUrl => Page("crash");

		/// <summary>A page of the server the licence address lies on; empty while no server is chosen.</summary>
		private static string Page(string name)
		{
			Uri license;
			if (!Uri.TryCreate(WebAddress.License, UriKind.Absolute, out license))
			{
				return string.Empty;
			}
			return new Uri(license, "pages/" + name).ToString();
		}
		#endregion

		#region image files
		public string StoreIcon16 => "StoreIcon16.png";
		public string AppIcon => "AppIcon.png";
		public string AppIcon16 => "AppIcon16.png";
		public string AppIcon48 => "AppIcon48.png";
		public string AboutImage => "AboutImage.png";
		public string General32 => "General32.png";
		public string Colors32 => "Colors32.png";
		public string References32 => "References32.png";
		public string BrowserView32 => "BrowserView32.png";
		public string ReadingView32 => "ReadingView32.png";
		public string ColumnView32 => "ColumnView32.png";
		public string ContinuousView32 => "ContinuousView32.png";
		public string BrowserViewMenu32 => "BrowserViewMenu32.png";
		public string ReadingViewMenu32 => "ReadingViewMenu32.png";
		public string ColumnViewMenu32 => "ColumnViewMenu32.png";
		public string ContinuousViewMenu32 => "ContinuousViewMenu32.png";
		public string ShowNav32 => "ShowNav32.png";
		public string HideNav32 => "HideNav32.png";
		public string Back32 => "Back32.png";
		public string Forward32 => "Forward32.png";
		public string RelatedItems32 => "RelatedItems32.png";
		public string MakeHighlight32 => "MakeHighlight32.png";
		public string MakeNote32 => "MakeNote32.png";
		public string Bookshelf32 => "Bookshelf32.png";
		public string BookHome32 => "BookHome32.png";
		public string Hand32 => "Hand32.png";
		public string ToggleCaption32 => "ToggleCaption32.png";
		public string ZoomActual32 => "ZoomActual32.png";
		public string ZoomToFit32 => "ZoomToFit32.png";
		public string ZoomOut32 => "ZoomOut32.png";
		public string ZoomIn32 => "ZoomIn32.png";
		public string FontSizeLarger32 => "FontSizeLarger32.png";
		public string FontSizeSmaller32 => "FontSizeSmaller32.png";

		public string BrowserViewMenu16 => "BrowserViewMenu16.png";
		public string ReadingViewMenu16 => "ReadingViewMenu16.png";
		public string ColumnViewMenu16 => "ColumnViewMenu16.png";
		public string ContinuousViewMenu16 => "ContinuousViewMenu16.png";
		public string ShowNav16 => "ShowNav16.png";
		public string HideNav16 => "HideNav16.png";
		public string Back16 => "Back16.png";
		public string Forward16 => "Forward16.png";
		public string Next16 => "Next16.png";
		public string Prev16 => "Prev16.png";
		public string RelatedItems16 => "RelatedItems16.png";
		public string MakeHighlight16 => "MakeHighlight16.png";
		public string MakeNote16 => "MakeNote16.png";
		public string Bookshelf16 => "Bookshelf16.png";
		public string FontSizeLarger16 => "FontSizeLarger16.png";
		public string FontSizeSmaller16 => "FontSizeSmaller16.png";
		public string References16 => "References16.png";
		public string BookHome16 => "BookHome16.png";
		public string Print16 => "Print16.png";
		public string Hand16 => "Hand16.png";
		public string ZoomOut16 => "ZoomOut16.png";
		public string ZoomIn16 => "ZoomIn16.png";
		public string ZoomToFit16 => "ZoomToFit16.png";
		public string ZoomActual16 => "ZoomActual16.png";
		public string ToggleCaption16 => "ToggleCaption16.png";
		#endregion
	}
}
