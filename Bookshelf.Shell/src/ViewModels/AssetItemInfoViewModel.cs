  /*
   * Shows information about one book in a dialog by passing through the tooltip data of the
   * AssetItemViewModel given to Init, and lets the user copy that item's URL to the clipboard.
   * Init must run before any pass-through property or CopyUrl is used, because they all
   * dereference the stored view model.
   */
  using System;
  using System.Windows;
  using Bookshelf.Base;
  using Bookshelf.Core.Interfaces;
  using Bookshelf.Shell.Properties;
  using Caliburn.Micro;
  
  namespace Bookshelf.Shell.ViewModels
  {
    public class AssetItemInfoViewModel : Screen
    {
      public AssetItemInfoViewModel( ILogEx log, WViewerPrefs prefs )
      {
        fLog = log;
        fPrefs = prefs;
        ViewAttached += OnViewAttached;
      }

      public void Init( AssetItemViewModel aivm )
      {
        // Only the first Init call takes effect; later calls keep the original item and title.
        if ( fViewModel != null ) return;

        fViewModel = aivm;
	      DisplayName = Resources.BookInformation;
      }

      private void OnViewAttached( object sender, ViewAttachedEventArgs e )
      {
        PersistState.AttachView( e.View, false );
      }

      //* Interface --------------------------------------------------------------------------

      public PersistState PersistState { get { return fPersistState ?? ( fPersistState = new PersistState( fLog, fPrefs, "AssetInfoDialog" ) ); } }

      public string OToolTipText => OToolTip.GetText();

      public WToolTip OToolTip => fViewModel.OToolTip;

      public AssetTooltipViewModel ToolTip => fViewModel.ToolTip;

      public void CopyUrl()
      {
        try
        {
          // Setting the clipboard can throw, for example when another process holds it open, so
          // the failure is logged instead of propagated.
          Clipboard.SetText( fViewModel.Data.CopyableURL );
        }
        catch (Exception exc )
        {
          fLog.Error(exc);
        }
      }

      private readonly ILogEx fLog;
      private readonly WViewerPrefs fPrefs;

      private AssetItemViewModel fViewModel;
      private PersistState fPersistState;
    }
  }
