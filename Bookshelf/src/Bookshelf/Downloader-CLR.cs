/*
 * Immutable EventArgs types that carry an asset URL to event handlers. One adds the installed file
 * reference, one adds a message and a redirector flag, and one adds a progress position and
 * maximum along with that flag. Each value is set once by a constructor and exposed only through
 * read-only properties.
 */
using System;

namespace Bookshelf {
namespace Base {

		public sealed class AssetInstallEventArgs : EventArgs
		{
			private string fAssetURL ;
			private WOFileRef fFile ;

			public AssetInstallEventArgs(
				string inAssetURL,
				WOFileRef inFile
			)
			{
				fAssetURL = inAssetURL ;
				fFile = inFile ;
			}

			public string AssetURL
			{
				get { return fAssetURL ; }
			}
			public WOFileRef File
			{
				get { return fFile ; }
			}
		}

		public sealed class DownloadEventArgs : EventArgs
		{
			private string fAssetURL ;
			private string fMessage ;
			private bool fIsRedir ;

			public DownloadEventArgs(
				string inAssetURL,
				bool isRedir
			)
			{
				fAssetURL = inAssetURL ;
				// The message is set to empty rather than null, so handlers can read Message
				// without a null check when no message was given.
				fMessage = string.Empty ;
				fIsRedir = isRedir ;
			}

			public DownloadEventArgs(
				string inAssetURL,
				string inMessage,
				bool isRedir
			)
			{
				fAssetURL = inAssetURL ;
				fMessage = inMessage ;
				fIsRedir = isRedir ;
			}

			public string AssetURL
			{
				get { return fAssetURL ; }
			}
			public string Message
			{
				get { return fMessage ; }
			}

			public bool IsRedirectorCall
			{
				get { return fIsRedir ; }
			}
		}



		public sealed class DownloadProgressEventArgs : EventArgs
		{
			private string fAssetURL ;
			/// <summary>
			/// Max and Pos are stored exactly as passed: Pos is not clamped to Max, and Max may be
			/// zero.
			/// </summary>
			private int fMax ;
			private int fPos ;
			private bool fIsRedir ;

			public DownloadProgressEventArgs
			(
				string inAssetURL,
				bool isRedir,
				int max,
				int pos
			)
			{
				fAssetURL = inAssetURL ;
				fMax = max ;
				fPos = pos ;
				fIsRedir = isRedir ;
			}

			public string AssetURL
			{
				get { return fAssetURL ; }
			}

			public bool IsRedirectorCall
			{
				get { return fIsRedir ; }
			}

			public int Max
			{
				get { return fMax ; }
			}

			public int Pos
			{
				get { return fPos ; }
			}

		}

} /* Base */
} /* Bookshelf */
