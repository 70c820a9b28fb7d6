/*
 * Shows the rows inside the currently selected book (highlights, level-one headings, glossary
 * terms, figures and other entries), which a WBookItemsManager created for the book's URL
 * supplies. SetCurrentAsset swaps that manager, wires its highlight events, applies the filter and
 * search results, then rebuilds Items and refreshes Summary and PanelLabel. Every rebuild is
 * wrapped in SaveSelection and RestoreSelection, which carry the selected row across by its unique
 * id. PersistState load and save events store that id with the book URL. Commands publish
 * activation events through the aggregator, or gather highlight annotations into WAnnotationToRTF
 * for the clipboard or a file.
 */
namespace Bookshelf.Shell.ViewModels
{
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.Collections.ObjectModel;
  using System.Windows;
  using Bookshelf.Base;
  using Bookshelf.Core.Interfaces;
  using Bookshelf.Shell.Events;
  using Bookshelf.Shell.Properties;

  using Caliburn.Micro;

  public class AssetDetailsViewModel : PropertyChangedBase, IHandle<HighlighterEvent>
  {
    private readonly ILogEx                   fLog;
    private readonly IEventAggregator         fEventAggregator;

    /// <summary>
    /// Manager for the current book, or null when none is set. The sort, copy, export, Activate and
    /// CanSortByLastModified members dereference it directly, so callers must set a book before
    /// using them.
    /// </summary>
    private WBookItemsManager                 fItemsMgr;
    /// <summary>
    /// Search terms of the current book when a search was applied, otherwise null. They are passed
    /// to every row and to the activation events.
    /// </summary>
    private WSearchTerms                      fTerms;
    /// <summary>
    /// URL of the current book. SetCurrentAsset(null) leaves it unchanged, so clearing and then
    /// reselecting the same book still counts as the same book for restoring the selection.
    /// </summary>
    private string                            fAssetUrl;
    /// <summary>
    /// Unique row id of the last saved selection. Empty means there is nothing to restore.
    /// </summary>
    private string                            fSelectionId;
    /// <summary>
    /// Set by SetCurrentAsset when it receives a non-empty filter. UpdateDescription uses it to
    /// choose the notes-and-highlights label.
    /// </summary>
    private Boolean                           fRestrictToHighlights;
    private ReadOnlyCollection<MenuItemViewModel> fContextItems;
    private AssetDetailItemViewModel          fCurrentItem;
    private String                            fSummary;
    private Boolean                           fIsVisible;
    /// <summary>
    /// Starts at 0, so SavedDetailWidth reads 200 until a width above 1 is stored.
    /// </summary>
    private double                            fSavedDetailWidth;
    private GridLength                        fDetailWidth;
    private PersistState                      fPersistState;
    private String                            fPanelLabel;

    public AssetDetailsViewModel( ILogEx log, IEventAggregator eventAggregator )
    {
      fLog             = log;
      fEventAggregator = eventAggregator;

      // Subscribing here is what routes published HighlighterEvent instances to Handle.
      fEventAggregator.Subscribe( this );

      Items         = new ObservableCollection<AssetDetailItemViewModel>();
      
      fIsVisible    = true;
      fAssetUrl     = string.Empty;
      Summary       = Resources.NoBookSelected;

      fRestrictToHighlights = false;

      // The manager is still null at this point, so PanelLabel becomes an empty string.
      UpdateDescription();
    }

    public ObservableCollection<AssetDetailItemViewModel> Items { get; private set; }

    public ReadOnlyCollection<MenuItemViewModel> ContextItems
    {
      get => fContextItems;
      private set
      {
        if ( fContextItems != value )
        {
          fContextItems = value;
          NotifyOfPropertyChange( () => ContextItems );
        }
      }
    }

    public AssetDetailItemViewModel CurrentItem
    {
      get => fCurrentItem;
      set
      {
        if ( fCurrentItem != value )
        {
          fCurrentItem = value;
          NotifyOfPropertyChange( () => CurrentItem );
        }
      }
    }

    public String Summary
    {
      get => fSummary;
      set
      {
        // Unlike the other setters, this one raises the change notification even when the value is
        // the same.
        fSummary = value;
        NotifyOfPropertyChange(() => Summary);
      }
    }

    public Boolean IsVisible
    {
      get => fIsVisible;
      set
      {
        if ( fIsVisible == value )
        {
          return;
        }

        fIsVisible = value;
        NotifyOfPropertyChange(() => IsVisible );
        // InsideBooksLabel is computed from IsVisible, so it must be notified as well, or the
        // toggle text would stay stale.
        NotifyOfPropertyChange(() => InsideBooksLabel );
      }
    }

    public String InsideBooksLabel =>
      IsVisible ? Resources.HideInsideBook : Resources.ShowInsideBook;

    public double SavedDetailWidth
    {
      // Values of 1 or less never reach the field, so the getter falls back to 200 only before the
      // first valid width. For example, setting 0 and then reading gives 200, or the last width
      // above 1.
      get => ( fSavedDetailWidth > 1 ) ? fSavedDetailWidth : 200;
      set
      {
        if ( value > 1 )
        {
          fSavedDetailWidth = value;
        }
      }
    }

    public GridLength DetailWidth
    {
      get => fDetailWidth;
      set
      {
        if ( fDetailWidth != value )
        {
          fDetailWidth = value;
          NotifyOfPropertyChange(() => DetailWidth);
        }
      }
    }

    public PersistState PersistState
    {
      get => fPersistState;
      set
      {
        // A new state object is accepted only while none is held. OnSaveState releases it, and
        // only then can a later assignment take effect.
        if ( fPersistState == null )
        {
          fPersistState = value;
          fPersistState.LoadStateEvent += OnLoadState;
          fPersistState.SaveStateEvent += OnSaveState;
        }
      }
    }
    
    public String PanelLabel
    {
      get => fPanelLabel;
      private set
      {
        if ( fPanelLabel != value )
        {
          fPanelLabel = value;
          NotifyOfPropertyChange(() => PanelLabel);
        }
      }
    }

    /// <summary>
    /// Reads the stored book URL and row id. The selection is restored at once only if a book is
    /// loaded. Otherwise the id waits until SetCurrentAsset loads a book whose URL matches the
    /// stored one.
    /// </summary>
    private void OnLoadState( Object sender, EventArgs e )
    {
      fAssetUrl   =
      fPersistState.GetStringValue( "SelectedBookUri", string.Empty );

      fSelectionId =
      fPersistState.GetStringValue( "SelectedBookItem", string.Empty );

      if ( fItemsMgr != null )
      {
        RestoreSelection();
      }
    }

    private void OnSaveState( Object sender, EventArgs e )
    {
      // The current selection is captured first so the stored id matches the row the user has
      // selected.
      SaveSelection();
      fPersistState.SetValue( "SelectedBookUri", fAssetUrl );
      fPersistState.SetValue( "SelectedBookItem", fSelectionId );

      // After saving, the handlers are detached and the object dropped, so each assigned state
      // object is saved once.
      fPersistState.LoadStateEvent -= OnLoadState;
      fPersistState.SaveStateEvent -= OnSaveState;
      fPersistState = null;
    }

    public void Clear()
    {
      // Passing null disposes the manager and empties Items. Summary then reads NoBookSelected and
      // PanelLabel becomes empty.
      SetCurrentAsset( null, false, null );
    }

    public void SetCurrentAsset( AssetItemViewModel ivm, Boolean searchIsSet, ArrayList filter )
    {
      // Captured before fAssetUrl is overwritten. Comparing it afterwards tells whether the same
      // book was reselected, for instance with a different filter, in which case the selected row
      // is restored.
      String prevUri = fAssetUrl;

      // The save is skipped when nothing is selected. This keeps an id loaded by OnLoadState until
      // it can be restored.
      if ( CurrentItem != null )
      {
        SaveSelection();
      }

      // The old manager's handlers are detached and the manager disposed before the new one
      // replaces it.
      ClearBookItemsManager();
      if ( ivm == null )
      {
        fItemsMgr = null;
      }
      else
      {
        // Reset so that search terms from an earlier book don't carry over when searchIsSet is
        // false.
        fTerms = null;

        fAssetUrl = ivm.Data.URL;

        fItemsMgr = new WBookItemsManager( ivm.Data.URL );
        fItemsMgr.HighlightAdded   += OnHighlightAddRemove;
        fItemsMgr.HighlightRemoved += OnHighlightAddRemove;
        fItemsMgr.HighlightChanged += OnHighlightChanged;

        // A null filter is replaced with an empty list, so FilterHighlights always receives a
        // list.
        fItemsMgr.FilterHighlights( filter ?? new ArrayList());

        if ( searchIsSet )
        {
          fTerms = ivm.Data.SearchTerms;
          fItemsMgr.SetSearchResults( ivm.Data.SearchTerms, ivm.Data.SearchResults );
        }
      }

      LoadDetailList();
      // Restore only when a book is loaded and its URL equals a previous non-empty URL. Switching
      // to a different book does not restore a selection.
      if ( fItemsMgr != null && 
           !string.IsNullOrEmpty( prevUri ) &&
           prevUri.Equals( fAssetUrl ) )
      {
        RestoreSelection();
      }

      // Computed after the list is built, and read only by UpdateDescription.
      fRestrictToHighlights = ( filter != null && filter.Count > 0 );
      UpdateDescription();
    }

    public void Handle( HighlighterEvent e )
    {
      // The Changed status is ignored. Every other status rebuilds the list.
      if ( e.Status == HighlighterStatus.Changed )
      {
        return;
      }

      if ( fItemsMgr != null )
      {
        // SaveSelection reads the unique id through CurrentItem's row index, so it must run before
        // Reset changes the rows.
        SaveSelection();
        fItemsMgr.Reset();

        LoadDetailList();
        RestoreSelection();
      }
    }

    /// <summary>
    /// Uses the same save, reset, reload and restore sequence as Handle, for highlights added to or
    /// removed from the manager.
    /// </summary>
    private void OnHighlightAddRemove(Object sender, HighlightEventArgs mea)
    {
      if ( fItemsMgr != null )
      {
        SaveSelection();
        fItemsMgr.Reset();

        LoadDetailList();
        RestoreSelection();
      }
    }

    /// <summary>
    /// Identical rebuild for highlights the manager reports as changed.
    /// </summary>
    private void OnHighlightChanged(Object sender, HighlightEventArgs mea)
    {
      if ( fItemsMgr != null )
      {
        SaveSelection();
        fItemsMgr.Reset();

        LoadDetailList();
        RestoreSelection();
      }
    }

    /// <summary>
    /// Chooses the label by priority: search results, then a highlight filter, then any rows, else
    /// empty. For example, a search combined with a non-empty filter yields SearchResults.
    /// </summary>
    private void UpdateDescription()
    {
      String desc = string.Empty;

      if ( fItemsMgr != null )
      {
        if ( fTerms != null && !fTerms.IsEmpty() )
        {
          desc = Resources.SearchResults;
        }
        else if ( fRestrictToHighlights )
        {
          desc = Resources.NotesAndHighlights;
        }
        else if ( fItemsMgr.Count > 0 )
        {
          desc = Resources.InsideTheBook;
        }
      }

      PanelLabel = desc;
    }

    public Boolean CanSortByLastModified
    {
      // Reads the manager without a null check, so a book must be loaded.
      get { return fItemsMgr.HasNoteResults; }
    }

    /// <summary>
    /// Each sort setter stores the order in the manager and rebuilds Items. The selection is
    /// neither saved nor restored here.
    /// </summary>
    public void SortByLastModified()
    {
      fItemsMgr.SetNotesOrderBy( NotesSort.kLastModified );
      LoadDetailList();
    }

    public void SortByBookOrder()
    {
      fItemsMgr.SetNotesOrderBy( NotesSort.kBookSequence );
      LoadDetailList();
    }

    public void SortByHighlighter()
    {
      fItemsMgr.SetNotesOrderBy( NotesSort.kHighlighter );
      LoadDetailList();
    }

    public void SortByNote()
    {
      fItemsMgr.SetNotesOrderBy( NotesSort.kNote );
      LoadDetailList();
    }

    /// <summary>
    /// Highlights publish an annotation event. Headings, figures and glossary terms navigate by
    /// CFI, or fall back to the element id when the CFI is blank. A negative id, or any other row
    /// type, publishes nothing.
    /// </summary>
    public void Activate()
    {
      if ( CurrentItem != null )
      {
        UInt32 id = (UInt32)CurrentItem.ItemIndex;

        BookItemType type = fItemsMgr.GetItemType( id );
        if ( type == BookItemType.Highlight )
        {
          WAnnotation ann = fItemsMgr.GetAnnotation( id );
          if ( ann != null )
          {
            fEventAggregator.Publish( new ActivateAnnotationEvent( ann, fTerms ) );
          }
        }
        else
        if ( type == BookItemType.HeadingLevel1 || 
             type == BookItemType.Figure ||
             type == BookItemType.GlossaryTerm )
        {
          String cfi = fItemsMgr.GetCFI( id );
          if ( !string.IsNullOrWhiteSpace( cfi ) )
          {
            // The overload that carries search terms is used only when terms exist, so the reader
            // receives them only for searches.
            fEventAggregator.Publish( fTerms == null ? 
              new ActivateElementEvent( fAssetUrl, cfi ) : 
              new ActivateElementEvent( fAssetUrl, cfi, fTerms ) );
          }
          else
          {
            int elementID = fItemsMgr.GetElementID( id );
            if ( elementID >= 0 )
            {
              fEventAggregator.Publish( fTerms == null ?
                new ActivateElementEvent( fAssetUrl, elementID ) :
                new ActivateElementEvent( fAssetUrl, elementID, fTerms ) );
            }
          }
        }
      }
    }

    /// <summary>
    /// Copies the selected row's annotation as RTF. A null annotation copies nothing. Passing true
    /// keeps the data on the clipboard after the application exits. Exceptions are logged, not
    /// rethrown.
    /// </summary>
    public void CopyHighlight()
    {
      try
      {
        if ( CurrentItem != null )
        {
          WAnnotation ann = fItemsMgr.GetAnnotation( (UInt32)CurrentItem.ItemIndex );
          if ( ann != null )
          {
            WAnnotationToRTF rtf = new WAnnotationToRTF();

            rtf.AddAnnotation( ann );

            Clipboard.SetDataObject( rtf.GetDataObject(), true );

            rtf.Dispose();
          }
        }
      }
      catch ( Exception e )
      {
        fLog.Error( e );
      }
    }

    /// <summary>
    /// Walks Items rather than the manager's rows, so highlights whose marker is hidden (never
    /// added to Items) are left out. If no selected highlight is found, the clipboard is left
    /// untouched.
    /// </summary>
    public void CopySelectedHighlights()
    {
      try
      {
        var rtf = new WAnnotationToRTF();
        foreach ( AssetDetailItemViewModel ad in Items )
        {
          if ( ad.IsSelected )
          {
            UInt32 id = (UInt32)ad.ItemIndex;

            if ( fItemsMgr.GetItemType( id ) == BookItemType.Highlight )
            {
              WAnnotation ann = fItemsMgr.GetAnnotation( id );
              if ( ann != null )
              {
                rtf.AddAnnotation( ann );
              }
            }
          }
        }

        if ( !rtf.Empty() )
        {
          Clipboard.SetDataObject( rtf.GetDataObject(), true );
        }

        rtf.Dispose();
      }
      catch ( Exception e )
      {
        fLog.Error( e );
      }
    }

    /// <summary>
    /// Like the selected variant, but includes every highlight row currently listed.
    /// </summary>
    public void CopyAllHighlights()
    {
      try
      {
        var rtf = new WAnnotationToRTF();
        foreach ( AssetDetailItemViewModel ad in Items )
        {
          UInt32 id = (UInt32)ad.ItemIndex;

          if ( fItemsMgr.GetItemType( id ) == BookItemType.Highlight )
          {
            WAnnotation ann = fItemsMgr.GetAnnotation( id );
            if ( ann != null )
            {
              rtf.AddAnnotation( ann );
            }
          }
        }

        if ( !rtf.Empty() )
        {
          Clipboard.SetDataObject( rtf.GetDataObject(), true );
        }

        rtf.Dispose();
      }
      catch ( Exception e )
      {
        fLog.Error( e );
      }
    }

    /// <summary>
    /// Collects the same way as CopySelectedHighlights, but writes the result through ExportToFile.
    /// </summary>
    public void ExportSelectedHighlights()
    {
      try
      {
        var rtf = new WAnnotationToRTF();
        foreach ( AssetDetailItemViewModel ad in Items )
        {
          if ( ad.IsSelected )
          {
            UInt32 id = (UInt32)ad.ItemIndex;

            if ( fItemsMgr.GetItemType(id) == BookItemType.Highlight )
            {
              WAnnotation ann = fItemsMgr.GetAnnotation( id );
              if ( ann != null )
              {
                rtf.AddAnnotation( ann );
              }
            }
          }
        }

        if ( !rtf.Empty() )
        {
          rtf.ExportToFile();
        }

        rtf.Dispose();
      }
      catch ( Exception e )
      {
        fLog.Error( e );
      }
    }

    /// <summary>
    /// Exports every listed highlight. Nothing is written when none is found.
    /// </summary>
    public void ExportAllHighlights()
    {
      try
      {
        var rtf = new WAnnotationToRTF();
        foreach ( AssetDetailItemViewModel ad in Items )
        {
          UInt32 id = (UInt32)ad.ItemIndex;

          if ( fItemsMgr.GetItemType(id) == BookItemType.Highlight )
          {
            WAnnotation ann = fItemsMgr.GetAnnotation( id );
            if ( ann != null )
            {
              rtf.AddAnnotation( ann );
            }
          }
        }

        if ( !rtf.Empty() )
        {
          rtf.ExportToFile();
        }

        rtf.Dispose();
      }
      catch ( Exception e )
      {
        fLog.Error( e );
      }
    }

    /// <summary>
    /// Only flips the marker's Visible flag. The row leaves the list the next time LoadDetailList
    /// runs, since that method skips hidden markers.
    /// </summary>
    public void HideHighlighter()
    {
      if ( CurrentItem == null )
      {
        return;
      }

      WAnnotation ann = fItemsMgr.GetAnnotation( (UInt32)CurrentItem.ItemIndex );
      if ( ann == null )
      {
        return;
      }

      WMarker marker = ann.Marker;
      if ( marker != null )
      {
        if ( marker.Visible )
        {
          marker.Visible = false;
        }
      }
    }

    /// <summary>
    /// Builds the context menu for the selected row. With no selection the menu is an empty
    /// collection.
    /// </summary>
    public void RefreshContextItems()
    {
      var items = new List<MenuItemViewModel>();
      if ( CurrentItem != null )
      {
        UInt32 id = (UInt32)CurrentItem.ItemIndex;

        items.Add( new MenuItemViewModel( Resources.SortNotesByMenu ) );

        var subItems = new List<MenuItemViewModel>();
        var subItem  = new MenuItemViewModel( Resources.LastModifiedMenu, param => SortByLastModified() )
        { 
          IsChecked = fItemsMgr.GetNotesOrderBy() == NotesSort.kLastModified
        };
        subItems.Add( subItem );

        subItem = new MenuItemViewModel( Resources.BookOrderMenu, param => SortByBookOrder() )
        {
          IsChecked = fItemsMgr.GetNotesOrderBy() == NotesSort.kBookSequence
        };
        subItems.Add( subItem );

        subItem = new MenuItemViewModel( Resources.MarkerMenu, param => SortByHighlighter() )
        {
          IsChecked = fItemsMgr.GetNotesOrderBy() == NotesSort.kHighlighter
        };
        subItems.Add( subItem );

        subItem = new MenuItemViewModel( Resources.NoteMenu, param => SortByNote() )
        {
          IsChecked = fItemsMgr.GetNotesOrderBy() == NotesSort.kNote
        };
        subItems.Add( subItem );

        // items[0] is the sort header added above, and these entries become its submenu.
        items[0].Items = new ReadOnlyCollection<MenuItemViewModel>(subItems);

        if ( fItemsMgr.GetItemType(id) == BookItemType.Highlight )
        {
          items.Add( new MenuItemViewModel( Resources.GoToHighlight, param => Activate() ) );
          // An item built with no arguments, placed between navigation and the copy entries.
          items.Add( new MenuItemViewModel() );

          // Copy and export entries appear only when the manager allows highlight copying.
          if ( fItemsMgr.AllowHighlightCopying )
          {
            items.Add( new MenuItemViewModel(Resources.CopyHighlight, param => CopyHighlight() ) );
            items.Add( new MenuItemViewModel(Resources.CopySelectedHighlights, param => CopySelectedHighlights() ) );
            items.Add( new MenuItemViewModel(Resources.CopyAllHighlights, param => CopyAllHighlights()  ) );

            items.Add( new MenuItemViewModel( Resources.ExportSelectedHighlights, param => ExportSelectedHighlights() ) );
            items.Add( new MenuItemViewModel( Resources.ExportAllHighlights, param => ExportAllHighlights() ) );
          }

          WAnnotation ann = fItemsMgr.GetAnnotation( id );
          if ( ann != null )
          {
            // The label is formatted with the marker's own label.
            items.Add( new MenuItemViewModel( string.Format( Resources.HideHighlighter, ann.Marker.Label ), param => HideHighlighter() ) );
          }
        }
      }

      // A new collection is created every time, so the setter's reference check always raises the
      // change notification.
      ContextItems = new ReadOnlyCollection<MenuItemViewModel>( items );
    }

    /// <summary>
    /// Rebuilds Items from manager rows 0 to Count-1. ItemIndex keeps the manager row, not the list
    /// position. For example, if rows 0 to 4 include a hidden highlight at row 2, Items holds four
    /// entries with indices 0, 1, 3 and 4.
    /// </summary>
    private void LoadDetailList()
    {
      Items.Clear();

      if ( fItemsMgr != null )
      {
        Int32 cnt = fItemsMgr.Count;
        for ( Int32 index = 0 ; index < cnt ; index++ )
        {
          BookItemType type = fItemsMgr.GetItemType( (UInt32)index );

          AssetDetailItemViewModel ad;
          switch ( type )
          {
            case BookItemType.Highlight:
              WAnnotation ann = fItemsMgr.GetAnnotation( (UInt32)index );
              // Only a hidden marker removes a row. A highlight whose annotation is null is still
              // listed.
              if ( ann != null && !ann.Marker.Visible )
              {
                continue;
              }
              ad = new AssetDetailHighlightItemViewModel( fItemsMgr, index );
              break;

            case BookItemType.HeadingLevel1:
              ad = new AssetDetailLevelItemViewModel( fItemsMgr, index );
              break;

            case BookItemType.GlossaryTerm:
              ad = new AssetDetailTermItemViewModel( fItemsMgr, index );
              break;

            case BookItemType.Figure:
              ad = new AssetDetailFigureItemViewModel( fItemsMgr, index );
              break;

            default:
              ad = new AssetDetailItemViewModel( fItemsMgr, index );
              break;
          }

          // Every row receives the terms, which are null when no search is active.
          ad.SearchTerms = fTerms;
          Items.Add( ad );
        }
      }

      SetAssetDetailSummary();
    }

    private void SetAssetDetailSummary()
    {
      // Even with a book loaded, zero rows shows the no-book text.
      if ( fItemsMgr == null || fItemsMgr.Count == 0 )
      {
        Summary = Resources.NoBookSelected;
        return;
      }

      Summary = fItemsMgr.StatusText;
    }

    private void ClearBookItemsManager()
    {
      if ( fItemsMgr != null )
      {
        // The handlers are detached before Dispose so the discarded manager no longer calls into
        // this view model.
        fItemsMgr.HighlightAdded   -= OnHighlightAddRemove;
        fItemsMgr.HighlightRemoved -= OnHighlightAddRemove;
        fItemsMgr.HighlightChanged -= OnHighlightChanged;

        fItemsMgr.Dispose();
        fItemsMgr = null;
      }
    }

    private void SaveSelection()
    {
      // Cleared first, so having no selection saves an empty id.
      fSelectionId = string.Empty;
      if ( CurrentItem != null )
      {
        fSelectionId = fItemsMgr.GetUniqueIDForRow((UInt32)CurrentItem.ItemIndex);
      }
    }

    /// <summary>
    /// Matches by ItemIndex because positions in Items can differ from manager rows. If no listed
    /// row matches the id, CurrentItem stays as it was. The id is not cleared, so a later restore
    /// can retry.
    /// </summary>
    private void RestoreSelection()
    {
      if ( fItemsMgr != null && !string.IsNullOrEmpty(fSelectionId) )
      {
        int row = fItemsMgr.FindRowWithUniqueID(fSelectionId);
        foreach ( AssetDetailItemViewModel ad in Items )
        {
          if ( ad.ItemIndex == row )
          {
            CurrentItem = ad;
            break;
          }
        }
      }
    }
  }
}
