#region using

using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

#endregion

namespace Bookshelf.Base
{
	#region public sealed class PreferenceEventArgs

	/// <summary>
	/// Provides data for the PreferenceChanged event.
	/// <seealso cref="Bookshelf.Base.BookSearcher"/>
	/// </summary>
	public sealed class PreferenceEventArgs : EventArgs
	{
		#region private variables

		/// <summary>
		/// Name of the changed preference.
		/// </summary>
		private string fName;
		
		#endregion
		
		#region public string Name
		
		/// <summary>
		/// The name of the changed preference.
		/// </summary>
		public string Name
		{
			get { return fName; }
		}
		
		#endregion

		#region public PreferenceEventArgs (string name)
		
		/// <summary>
		/// Create a new instance of the PreferenceEventArgs class.
		/// </summary>
		/// <param name="name">The name of the changed preference.</param>
		public PreferenceEventArgs(string name)
		{
			// Stored as given; a null name is not rejected.
			fName = name;
		}

		#endregion
	}
	
	#endregion
	
	#region public sealed class SearchEventArgs
	
	/// <summary>
	/// Provides data for the SearchEvent event.
	/// <seealso cref="Bookshelf.Base.BookSearcher"/>
	/// </summary>
	public sealed class SearchEventArgs : EventArgs
	{
		#region private variables
		
		/// <summary>
		/// Total number of books that will be added to the Library.
		/// </summary>
		private int fTotalCount;
		
		/// <summary>
		/// Number of books that have been added to the Library.
		/// </summary>
		private int fCurrentCount;

		/// <summary>
		/// Has the search been cancelled?
		/// </summary>
		bool fCancel;
		
		#endregion
		
		#region public int TotalBookCount
		
		/// <summary>
		/// Total number of books that will be added to the Library.
		/// </summary>
		public int TotalBookCount
		{
			get
			{
				return fTotalCount;
			}
		}
		
		#endregion
		
		#region public int CurrentCount

		/// <summary>
		/// Number of books that have been added to the Library.
		/// </summary>
		public int CurrentCount
		{
			get
			{
				return fCurrentCount;
			}
		}
		
		#endregion
		
		#region public bool Cancel
		
		/// <summary>
		/// Has the search been cancelled?
		/// </summary>
		public bool Cancel
		{
			// The getter's return value is marshalled as a one-byte bool rather than the default
			// four-byte Win32 BOOL, so unmanaged callers see 0 or 1 in a single byte.
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return fCancel;
			}
			// The setter's incoming value uses the same one-byte layout as the getter, so reads
			// and writes across interop agree.
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				// Cancel is the only writable member on this class, so a handler can pass a
				// cancellation request back through the same instance.
				fCancel = value;
			}
		}
		
		#endregion

		#region public SearchEventArgs (int inTotalCount, int inCurrentCount)
		
		/// <summary>
		/// Create a new instance of the SearchEventArgs class.
		/// </summary>
		/// <param name="inTotalCount">The total amount of books that will be added.</param>
		/// <param name="inCurrentCount">The amount of books that have been added.</param>
		/// <seealso cref="Bookshelf.Base.SearchEventArgs.TotalBookCount"/>
		/// <seealso cref="Bookshelf.Base.SearchEventArgs.CurrentCount"/>
		public SearchEventArgs(int inTotalCount, int inCurrentCount)
		{
			// Both counts are stored unchecked; nothing here keeps CurrentCount between 0 and
			// TotalBookCount.
			fTotalCount = inTotalCount;
			fCurrentCount = inCurrentCount;
			// Each new instance starts uncancelled; a true value can only come from a later set.
			fCancel = false;
		}
		
		#endregion
	}
	
	#endregion
	
	#region public sealed class SearchResultsEventArgs

	/// <summary>
	/// Provides data for the SearchResults event.
	/// <seealso cref="Bookshelf.Base.BookSearcher"/>
	/// </summary>
	public sealed class SearchResultsEventArgs : EventArgs
	{
		#region private variables
		
		/// <summary>
		/// List of books that were no longer found.
		/// </summary>
		private System.Collections.ArrayList fMissingBooks;
		
		/// <summary>
		/// Was the search cancelled?
		/// </summary>
		private bool fCancelled;
		
		#endregion
		
		#region public System.Collections.ArrayList MissingBooks

		/// <summary>
		/// A list of Book objects containing books that are missing.
		/// </summary>
		public System.Collections.ArrayList MissingBooks
		{
			get
			{
				// Returns the stored list itself, so handlers share one list with the raiser.
				return fMissingBooks;
			}
		}
		
		#endregion
		
		#region public bool Cancelled
		
		/// <summary>
		/// Whether or not the search was cancelled.
		/// </summary>
		public bool Cancelled
		{
			// Marshalled as a one-byte bool, matching SearchEventArgs.Cancel.
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return fCancelled;
			}
		}
		
		#endregion

		#region public SearchResultsEventArgs (System.Collections.ArrayList inMissingBooks, bool inCancelled)
		
		/// <summary>
		/// Create a new instance of the SearchResultsEventArgs class.
		/// </summary>
		/// <param name="inMissingBooks">The list of missing books.</param>
		/// <param name="inCancelled">Whether the search was cancelled.</param>
		/// <seealso cref="Bookshelf.Base.SearchResultsEventArgs.MissingBooks"/>
		/// <seealso cref="Bookshelf.Base.SearchResultsEventArgs.Cancelled"/>
		public SearchResultsEventArgs(System.Collections.ArrayList inMissingBooks, [MarshalAs(UnmanagedType.U1)] bool inCancelled)
		{
			// The list reference is kept as given, not copied, and may be null. Later changes made
			// through it by the raiser or any handler show up in MissingBooks.
			fMissingBooks = inMissingBooks;
			fCancelled = inCancelled;
		}
		
		#endregion
	}
	
	#endregion

	#region public sealed class LibraryFolderEventArgs

	/// <summary>
	/// Provides data for the FolderChanged event.
	/// <seealso cref="Bookshelf.Base.BookManager"/>
	/// </summary>
	public sealed class LibraryFolderEventArgs : EventArgs
	{
		#region private variables

		/// <summary>
		/// Path of the changed folder.
		/// </summary>
		private string fFolderPath;
		
		#endregion
		
		#region public string FolderPath
		
		/// <summary>
		/// The path of the changed folder.
		/// </summary>
		public string FolderPath
		{
			get { return fFolderPath; }
		}
		
		#endregion

		#region public LibraryFolderEventArgs (string inFolderPath)
		
		/// <summary>
		/// Create a new instance of the LibraryFolderEventArgs class.
		/// </summary>
		/// <param name="inFolderPath">The path of the changed folder.</param>
		public LibraryFolderEventArgs(string inFolderPath)
		{
			// Stored as given; a null path is not rejected.
			fFolderPath = inFolderPath;
		}

		#endregion
	}
	
	#endregion
}
