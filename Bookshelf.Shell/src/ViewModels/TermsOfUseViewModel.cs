  /*
   * Runs the terms-of-use dialog. Accept and Quit both close it and record the choice in Accepted,
   * which starts false and stays false if the window is closed any other way. The two link
   * commands open nothing themselves: they publish events through the event aggregator, one to
   * activate the license agreement link and one to show the privacy policy view.
   */
  using System.Windows.Input;
  using Bookshelf.Core.Interfaces;
  using Bookshelf.Shell.Events;
  using Caliburn.Micro;
  using JalreRio.Core;
  
  namespace Bookshelf.Shell.ViewModels
  {
    public class TermsOfUseViewModel : Screen
    {
      public TermsOfUseViewModel(ILogEx inLog, IEventAggregator inEventAggregator)
      {
        fLog = inLog;
        fEventAggregator = inEventAggregator;
        fAccepted = false;
        DisplayName = Properties.Resources.TermsOfUseTitle;
      }

      //* Interface -------------------------------------------------

      public bool Accepted { get { return fAccepted; } }

      //* Commands --------------------------------------------------

      public void Quit()
      {
        fLog.Info( "User did not accept terms of use. Quitting application." );

        fAccepted = false;
        TryClose();
      }

      public void Accept()
      {
        fLog.Verbose( "User accepted terms of use. Writing acceptance key to preferences." );

        // Set before TryClose so that anything reacting to the close already sees the accepted
        // state.
        fAccepted = true;
        TryClose();
      }

      public ICommand ShowTermsOfServiceCommand
      {
        // Created on first access and then reused, so the view always binds to the same command
        // instance; the command parameter is ignored.
        get { return fShowTermsOfServiceCommand ?? ( fShowTermsOfServiceCommand = new RelayCommand( param => ShowTermsOfService() ) ); }
      }

      public void ShowTermsOfService()
      {
        fEventAggregator.Publish(new ActivateLinkEvent(WebAddress.LicenseAgreement));
      }

      public ICommand ShowPrivacyPolicyCommand
      {
        get { return fShowPrivacyPolicyCommand ?? ( fShowPrivacyPolicyCommand = new RelayCommand( param => ShowPrivacyPolicy() ) ); }
      }

      public void ShowPrivacyPolicy()
      {
        fEventAggregator.Publish( new ShowViewEvent( ViewKind.PrivacyPolicy ) );
      }

      private readonly ILogEx fLog;
      private readonly IEventAggregator fEventAggregator;
      private bool fAccepted;
      private ICommand fShowTermsOfServiceCommand;
      private ICommand fShowPrivacyPolicyCommand;
    }
  }
