  /*
   * Backs a small go-to-page dialog: the view binds the typed text to PageValue, and Accept closes
   * the dialog with a true result without parsing or checking that text. Window placement is
   * persisted under the "GoToPageDialog" key through a PersistState that is created the first time
   * a view attaches.
   */
  using System;
  using Bookshelf.Base;
  using Bookshelf.Core.Interfaces;
  using Bookshelf.Shell.Properties;
  using Caliburn.Micro;
  using JalreRio.Core;
  
  namespace Bookshelf.Shell.ViewModels
  {
    public class GoToPageViewModel : Screen
    {
      private readonly ILogEx fLog;
      private readonly WViewerPrefs fPrefs;

      private PersistState fPersistState;
      public GoToPageViewModel( ILogEx log, WViewerPrefs prefs )
      {
        fLog = log;
        fPrefs = prefs;
        DisplayName = Resources.GoToPageTitle;
        ViewAttached += OnViewAttached;
      }
      private void OnViewAttached(object sender, ViewAttachedEventArgs e)
      {
        PersistState.AttachView( e.View, false );
      }

      //* Interface -------------------------------------------------

      public PersistState PersistState { get { return fPersistState ?? ( fPersistState = new PersistState( fLog, fPrefs, "GoToPageDialog" ) ); } }

      public string PageValue { get; set; }

      //* Commands --------------------------------------------------

      public void Accept()
      {
        try
        {
          // A NotSupportedException from TryClose is swallowed, so Accept never throws it to the
          // view.
          TryClose(true);
        }
        catch ( NotSupportedException ) { }
      }
    }
  }
