/*
 * Shows the user bookmarks of one book as a selectable list of item view models. Init clears the
 * list, stores the book and loads the bookmarks stored under that book's ISBN from the marker
 * database. The database's BookmarksChanged event runs the same clear-and-reload, so the list
 * follows any change the database reports. The context menu has one delete entry that acts on
 * CurrentItem. FreeResources detaches from the database event, and Init must run before ISBN or a
 * reload is used because both read fBook.
 */
using Bookshelf.Base;
using Bookshelf.Core.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Media;

namespace Bookshelf.Shell.ViewModels
{
	/// <summary>
	/// Wraps one WUserBookmark for display and adds a label and a selection flag that raises change
	/// notification.
	/// </summary>
	public class BookmarkItemViewModel : Caliburn.Micro.PropertyChangedBase
	{
		public BookmarkItemViewModel(WUserBookmark inBookmark)
		{
			fBookmark = inBookmark;
		}

		/// <summary>
		/// Gets the local bookmark
		/// </summary>
		public WUserBookmark Bookmark
		{
			get
			{
				return fBookmark;
			}
		}

		/// <summary>
		/// Gets the first non-empty label of the bookmark.
		/// </summary>
		public string Label
		{
			get
			{
				string ret = string.Empty;
				// Labels are tried in order DashLabel, PDFLabel, EpubLabel. For example, an empty
				// DashLabel and a PDFLabel of "Chapter 2" give "Chapter 2". If all three are null
				// or empty, the result is an empty string.
				if( !string.IsNullOrEmpty( Bookmark.DashLabel ) )
				{
					ret = Bookmark.DashLabel;
				}
				else if( !string.IsNullOrEmpty( Bookmark.PDFLabel ) )
				{
					ret = Bookmark.PDFLabel;
				}
				else if( !string.IsNullOrEmpty( Bookmark.EpubLabel ) )
				{
					ret = Bookmark.EpubLabel;
				}
				return ret;
			}
		}

		/// <summary>
		/// Gets or sets the selected state of the bookmark item in list
		/// </summary>
		public bool IsSelected
		{
			get => fIsSelected;
			set
			{
				// Notifies only on a real change, so setting the same value again raises no
				// PropertyChanged.
				if (fIsSelected != value)
				{
					fIsSelected = value;
					NotifyOfPropertyChange(() => IsSelected);
				}
			}
		}

		private IBook GetBook()
		{
			IBook retVal = WVBKPictureBook.GetBook( fBookmark.URL );
			if( null == retVal )
			{
				retVal = WEPUBBook.GetBook( fBookmark.URL );
			}

			return retVal;
		}

		readonly WUserBookmark fBookmark;
		bool fIsSelected;
	}

	public class BookmarkListViewModel : BookDataViewModel
	{
		public BookmarkListViewModel(WMarkerDatabase inMDB, ImageResource inImageResource)
		{
			fMarkersDatabase = inMDB;
			fImageResource = inImageResource;
			fBookmarks = new ObservableCollection<BookmarkItemViewModel>();
			// This subscription is removed only in FreeResources, and until then the database
			// holds a reference to this view model.
			fMarkersDatabase.BookmarksChanged += OnBookmarksChanged;
		}

		public void Init(IBook inBook)
		{
			// Clearing before fBook is replaced drops the rows of the previous book, and LoadList
			// then reads the new book's ISBN.
			ClearList();

			fBook = inBook;

			LoadList();			
		}

		public override string Title
		{
			get { return Properties.Resources.Bookmarks; }
		}

		public override string ISBN
		{
			get { return fBook.ISBN; }
		}

		public override ImageSource Icon
		{
			get { return fImageResource.BookIcon32; }
		}

		/// <summary>
		/// Gets the list of bookmarks.
		/// </summary>
		public ObservableCollection<BookmarkItemViewModel> Bookmarks
		{
			get
			{
				return fBookmarks;
			}

			private set
			{
				fBookmarks = value;
			}
		}

		public BookmarkItemViewModel CurrentItem
		{
			get
			{
				return fCurrentItem;
			}

			set
			{
				if (value != fCurrentItem)
				{
					fCurrentItem = value;
					NotifyOfPropertyChange( () => CurrentItem );
				}
			}
		}

		/// <summary>
		/// Context menu items for individual bookmark items
		/// </summary>
		public List<MenuItemViewModel> ContextItems
		{
			get
			{
				return fContextItems;
			}

			private set
			{
				fContextItems = value;
			}
		}

		public bool HasBookmarks
		{
			get
			{
				return Bookmarks.Count > 0;
			}
		}

		/// <summary>
		/// Reloads the list when the bookmarks change.
		/// </summary>
		private void OnBookmarksChanged(object sender, EventArgs e)
		{
			// Rebuilds the whole list with new item objects, and CurrentItem is not reset here.
			ClearList();
			LoadList();
		}

		public void RefreshContextItems()
		{
			List<MenuItemViewModel> items = new List<MenuItemViewModel>();

			// The delete action ignores its parameter and acts on whatever CurrentItem holds when
			// it is invoked.
			items.Add(new MenuItemViewModel(Properties.Resources.DeleteBookmark, (param) => OnDeleteBookmark()));

			// Set up the context menu for individual items/rows
			ContextItems = items;
		}

		public override void FreeResources()
		{
			// After the first call the field is null, so a repeated call only runs
			// base.FreeResources.
			if ( null != fMarkersDatabase )
			{
				fMarkersDatabase.BookmarksChanged -= OnBookmarksChanged;
				fMarkersDatabase = null;
			}

			base.FreeResources();
		}
		
		public void ClearSelection()
		{
			if (CurrentItem != null)
			{
				CurrentItem = null;
			}
		}

		/// <summary>
		/// Handle delete bookmark.
		/// </summary>
		private void OnDeleteBookmark()
		{
			// With no current item, the delete does nothing.
			if (CurrentItem != null)
			{
				CurrentItem.Bookmark.Delete();
			}
		}

		private void ClearList()
		{
			Bookmarks.Clear();
		}

		private void LoadList()
		{
			// Needs both fBook and fMarkersDatabase set, and fMarkersDatabase is null after
			// FreeResources.
			foreach( WUserBookmark bm in fMarkersDatabase.GetUserBookmarks( fBook.ISBN ) )
			{
				Bookmarks.Add( new BookmarkItemViewModel( bm ) );
			}
			// The adds above already raise collection events, and this also reports that the
			// Bookmarks property changed.
			NotifyOfPropertyChange( () => Bookmarks );
		}

		IBook fBook;
		readonly ImageResource fImageResource;
		WMarkerDatabase fMarkersDatabase;
		ObservableCollection<BookmarkItemViewModel> fBookmarks;
		BookmarkItemViewModel fCurrentItem;
		List<MenuItemViewModel> fContextItems;
	}
}
