  /*
   * Edits three advanced-search fields (title or author, book content, note) and stores them in a
   * static WSearchTerms shared by every instance. Each new dialog therefore opens prefilled with
   * the terms that were last accepted. Window placement is persisted under the
   * "AdvancedSearchDialog" key, and the PersistState for it is created lazily when a view
   * attaches.
   */
  using System;
  using Bookshelf.Base;
  using Bookshelf.Core.Interfaces;
  using Bookshelf.Shell.Properties;
  using Caliburn.Micro;
  
  namespace Bookshelf.Shell.ViewModels
  {
    public class AdvancedSearchViewModel : Screen
    {
      static AdvancedSearchViewModel()
      {
        // Created once per process: the constructor reads from it and Accept writes into it.
        Terms = new WSearchTerms();
      }
      public AdvancedSearchViewModel( ILogEx log, WViewerPrefs prefs )
      {
        fLog = log;
        fPrefs = prefs;
        TitleAuthor = Terms.TitleAuthor;
        InsideBook = Terms.Content;
        Note = Terms.Note;
        ViewAttached += OnViewAttached;
      }

      private void OnViewAttached( object sender, ViewAttachedEventArgs e )
      {
        DisplayName = Resources.AdvancedSearchTitle;
        PersistState.AttachView( e.View, false );
      }

      public PersistState PersistState { get { return fPersistState ?? ( fPersistState = new PersistState( fLog, fPrefs, "AdvancedSearchDialog" ) ); } }

      public string TitleAuthor { get; set; }

      public string InsideBook { get; set; }

      public string Note { get; set; }

      public WSearchTerms SearchTerms
      {
        // Built from the shared terms on first read and cached afterwards, so it holds the terms
        // as they were at that moment.
        get { return fTerms ?? ( fTerms = new WSearchTerms() { TitleAuthor = Terms.TitleAuthor, Content = Terms.Content, Note = Terms.Note } ); }
        set
        {
          // A null assignment is ignored; otherwise only the three editable fields are copied.
          if ( value == null ) return;

          TitleAuthor = value.TitleAuthor;
          InsideBook = value.Content;
          Note = value.Note;
        }
      }

      public bool HasSearchTerms()
      {
          return !SearchTerms.IsEmpty();
      }

      //* Commands --------------------------------------------------

      public void Accept()
      {
        // Null fields become empty strings and other fields are trimmed before they are stored, so
        // "  war " is saved as "war".
        Terms.TitleAuthor = TitleAuthor == null ? string.Empty : TitleAuthor.Trim();
        Terms.Content = InsideBook == null ? string.Empty : InsideBook.Trim();
        Terms.Note = Note == null ? string.Empty : Note.Trim();

        try
        {
          // TryClose(true) reports acceptance as the dialog result; a NotSupportedException from
          // it is swallowed rather than propagated.
          TryClose(true);
        }
        catch ( NotSupportedException ) { }
      }

      private readonly ILogEx fLog;
      private readonly WViewerPrefs fPrefs;
      private static readonly WSearchTerms Terms;
      private PersistState fPersistState;
      private WSearchTerms fTerms;
    }
  }
