/*
 * Defines the contract for a book viewer control. It raises events for search, loading, mode and
 * location changes, link activation and tooltips. It exposes back/forward navigation, selection
 * and highlighting, search results, bookmarks, printing, saved state and sizing. Implementers are
 * IDisposable, so an owner must call Dispose when it drops a viewer.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Bookshelf.Base;
using Bookshelf.Shell.Events;
using Bookshelf.Shell.Controls;

namespace Bookshelf.Shell.Controls
{
	/// <summary>
	/// Two modes with implicit values 0 and 1.
	/// </summary>
	public enum SearchMode
	{
		Instant,
		Delayed
	}

	public interface IBookViewer : IDisposable
	{
        event EventHandler<SearchBookEventArgs> SearchBook;
		event RoutedEventHandler Loaded;

        event EventHandler ViewModeChanged;
        event LocationChangedHandler ViewerLocationChanged;
        event RoutedEventHandler VisualChildrenChanged;
        event DRMStateChangedHandler CopyDRMStateChanged;
        event UpdateSectionNavigationHandler UpdateSectionNavigation;
        event LinkEventHandler ActivateLink;
        event ToolTipEventHandler ToolTipChanged;
        BookLocation GetCurrentBookLocation();
		void	GoToBookLocation( BookLocation location );
        /// <summary>
        /// This overload takes an explicit addToNavHistory flag; the one-argument form leaves that
        /// choice to the implementation.
        /// </summary>
        void GoToBookLocation( BookLocation location, bool addToNavHistory );
		bool	CanNavBackward();
		bool	CanNavForward();
		void	NavBackward();
		void	NavForward();
		
		void	SaveState( WViewerPrefs inPrefs, PersistState persistState );
		void	RestoreState( WViewerPrefs inPrefs, PersistState persistState );

        void CopySelection();
		void	SelectAll();
		void	ClearSelection();
		bool	HasSelection();

        bool AllowHighlights();
		void	MakeHighlight();
		void	MakeHighlightWithNote();
        
        void SetSearchResults(SearchResults results);
        void ClearSearchResults();
		
		IEnumerable<UIElement>	Children { get; }
		UIElement				ContentElement { get; }

		ViewerModeType	ViewerMode { get; set; }

		void			Print();

		void	SaveBookmark();
		/// <summary>
		/// The parameterless form returns a bool so callers can check the outcome; the overload
		/// goes to a given WUserBookmark instead.
		/// </summary>
		bool	GoToBookmark();
		void	GoToBookmark( WUserBookmark inBookmark );

		void	MakeBookmark();

		void	GoToBookHome();
		
		bool	HasNextSection	{ get; }
		bool	HasPreviousSection	{ get; }

		void	SetViewerSize( double inWidth, double inHeight );

		bool	Focus();
		void	Invalidate();
	}
}
