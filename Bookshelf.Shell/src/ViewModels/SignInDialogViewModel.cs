  /*
   * Adapts the sign-in view model so it can run inside a dialog. When the base class reports that
   * sign-in has finished, SignInComplete subscribers are notified first, and the dialog closes
   * only if a view has attached. Attaching a view also sets the window title to the brand name
   * captured at construction.
   */
  using System;
  using Bookshelf.Core.Interfaces;
  using Caliburn.Micro;
  
  namespace Bookshelf.Shell.ViewModels
  {
    public class SignInDialogViewModel : SignInViewModel
    {
      public SignInDialogViewModel( ILogEx log, IBrand brand, IEventAggregator eventAggregator, ImageResource imageResource, LicenseService licenseService,
                                    Monitors.NetworkMonitor netMon, Base.WViewerPrefs prefs, IResources res, Base.WBookshelfServices services ) :
      base( log, brand, eventAggregator, imageResource, licenseService, netMon, prefs, res, services )
      {
        fBrandName = brand.BrandName;
        ViewAttached += OnViewAttached;
      }

      public event EventHandler<EventArgs> SignInComplete;

      public bool IsDialog { get; set; }

      protected override void DoSignInComplete()
      {
        if (SignInComplete != null)
        {
          SignInComplete(this, EventArgs.Empty);
        }
        if ( !IsDialog ) return;

        // Close dialog
        try
        {
          // Closes with a false dialog result; a NotSupportedException from the close is
          // swallowed.
          TryClose( false );
        }
        catch ( NotSupportedException ) { }
      }

      private void OnViewAttached( object sender, ViewAttachedEventArgs e )
      {
        // IsDialog becomes true only here, so an instance that never gets a view of its own stays
        // open after sign-in completes.
        IsDialog = true;
        DisplayName = fBrandName;
      }

      private readonly string fBrandName;
    }
  }
