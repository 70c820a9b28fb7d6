using System;

namespace Bookshelf.Shell
{
	/// <summary>
	/// The addresses of the book services and their pages. The service bases (License, Locations, MetadataBase,
	/// PickLists, BookshelfVersionCheck) follow ServerSelection (WebAddressBuilder); the pages come with the locations
	/// the services send (LocationsViewModel). An address not known yet is empty.
	/// </summary>
	public static class WebAddress
	{
		private static string fServerSelection = string.Empty;

		/// <summary>Raised when ServerSelection takes a new value.</summary>
		public static event EventHandler ServerSelectionChanged;

		/// <summary>USE_LOCALHOST, USE_DEVELOPMENT, USE_STAGING or USE_PRODUCTION.</summary>
		public static string ServerSelection
		{
			get { return fServerSelection; }
			set
			{
				if (value == null || value.Equals(fServerSelection))
				{
					return;
				}
				fServerSelection = value;
				if (ServerSelectionChanged != null)
				{
					ServerSelectionChanged(null, EventArgs.Empty);
				}
			}
		}

		public static string License { get; set; } = string.Empty;
		public static string Locations { get; set; } = string.Empty;
		public static string MetadataBase { get; set; } = string.Empty;
		public static string PickLists { get; set; } = string.Empty;
		public static string BookshelfVersionCheck { get; set; } = string.Empty;

		public static string Account { get; set; } = string.Empty;
		public static string ActivationHelp { get; set; } = string.Empty;
		public static string BuyBook { get; set; } = string.Empty;
		public static string Covers { get; set; } = string.Empty;
		public static string CrashReport { get; set; } = string.Empty;
		public static string Events { get; set; } = string.Empty;
		public static string Feedback { get; set; } = string.Empty;
		public static string Forgot { get; set; } = string.Empty;
		public static string Help { get; set; } = string.Empty;
		public static string Landing { get; set; } = string.Empty;
		public static string LicenseAgreement { get; set; } = string.Empty;
		public static string NotesBase { get; set; } = string.Empty;
		public static string Online { get; set; } = string.Empty;
		public static string PrivacyPolicy { get; set; } = string.Empty;
		public static string Registration { get; set; } = string.Empty;
		public static string Scores { get; set; } = string.Empty;
		public static string StoreBase { get; set; } = string.Empty;
		public static string Support { get; set; } = string.Empty;
	}
}
