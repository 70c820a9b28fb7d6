/*
 * Hosts an embedded browser that shows a start page taken from a WebViewModel and limits where it
 * may navigate. When DataContext becomes a WebViewModel, the view listens for its property changes
 * and navigates, and each later StartUrl change navigates again. A navigation may first resolve a
 * redirect URL asynchronously and may send an Accept header built from the model's content type.
 * Every navigation the browser starts is checked; refused ones are cancelled and published as an
 * ActivateLinkEvent for handling elsewhere.
 */
using System;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using Bookshelf.Core.Interfaces;
using Bookshelf.Shell.Events;
using Bookshelf.Shell.ViewModels;
using Caliburn.Micro;

namespace Bookshelf.Shell.Views
{
    /// <summary>
    /// Interaction logic for LandingView.xaml
    /// </summary>
    public partial class LandingView
    {
        #region Fields

        /// <summary>
        /// Resolved once from IoC in the constructor and used only by OnBackToApp; the other
        /// handlers resolve their own services on each call.
        /// </summary>
        private readonly IEventAggregator fEventAggregator;

        #endregion

        #region Methods

        public LandingView()
        {
            InitializeComponent();
            Unloaded += OnUnloaded;
            DataContextChanged += OnDataContextChanged;
            fEventAggregator = IoC.Get<IEventAggregator>();
        }

        private void OnUnloaded( object sender, RoutedEventArgs e )
        {
            //Closing the embedded browser isn't enough.  Get rid of the thing or we get XP failures on exit.
            fBrowser.Dispose();
            fBrowser = null;
        }

        #endregion Methods

        #region Event Handlers

        private void OnDataContextChanged( object sender, DependencyPropertyChangedEventArgs e )
        {
            var vm = DataContext as WebViewModel;
            if ( vm == null )
            {
                return;
            }
            // Navigating right after subscribing shows the current StartUrl without waiting for it
            // to change.
            vm.PropertyChanged += OnPropertyChanged;
            NavigateToStartUrl();
        }

        private void OnPropertyChanged( object sender, System.ComponentModel.PropertyChangedEventArgs e )
        {
            // Only a StartUrl change starts a new navigation; the property name must match
            // exactly.
            if ( e.PropertyName.Equals( "StartUrl" ) )
            {
                NavigateToStartUrl();
            }
        }

        /// <summary>
        /// Because this is async void, no caller can observe a failure, so every exception,
        /// including one from GetRedirectUrl, is caught here and logged through ILogEx when one is
        /// registered.
        /// </summary>
        private async void NavigateToStartUrl()
        {
            var vm = DataContext as WebViewModel;
            if ( vm == null )
            {
                return;
            }
            try
            {
                var startUrl = vm.StartUrl;
                // When a redirect is required, the URL returned by GetRedirectUrl replaces
                // StartUrl.
                if ( vm.RequiresRedirect )
                {
                    startUrl = await vm.GetRedirectUrl();
                }
                // A null, empty or whitespace URL means no navigation happens.
                if ( !String.IsNullOrWhiteSpace( startUrl ) )
                {
                    if ( !String.IsNullOrEmpty( vm.ContentType ) )
                    {
                        // The fourth argument adds request headers; a ContentType of
                        // "application/json" sends "Accept: application/json".
                        fBrowser.Navigate( startUrl, null, null, "Accept: " + vm.ContentType );
                        return;
                    }
                    fBrowser.Navigate( startUrl );
                }
            }
            catch ( Exception ex )
            {
                var log = IoC.Get<ILogEx>();
                if ( log != null )
                {
                    log.Error( ex );
                }
            }
        }

        private void OnBrowserNavigate( object sender, System.Windows.Navigation.NavigatingCancelEventArgs e )
        {
            var vm = DataContext as WebViewModel;
            var navigateInBrowser = true;
            // Links with this scheme prefix are never loaded in the embedded browser and are
            // published instead.
            if ( e.Uri != null && e.Uri.AbsoluteUri.StartsWith( "vbk://" ) )
            {
                // Allow the javascript in the welcome page to trigger external links, etc.
                navigateInBrowser = false;
            }
            var landingPathUri = new Uri( new Uri( vm.StartUrl ).GetLeftPart( UriPartial.Path ) );
            var navigateUri = new Uri( e.Uri.AbsoluteUri.Replace( "/#/", "/" ) );
            // A navigation stays in the browser when the model requires a redirect, when the
            // target equals StartUrl exactly, or when the landing path is a base of the target.
            if ( e.Uri != null && !vm.RequiresRedirect && !( e.Uri.AbsoluteUri.Equals( vm.StartUrl ) ) && !landingPathUri.IsBaseOf( navigateUri ) )
            {
                // Disallow any navigation after the first landing page had finished navigating to a landing path.
                navigateInBrowser = false;
            }
            var log = IoC.Get<ILogEx>();
            if ( !navigateInBrowser )
            {
                if ( log != null )
                {
                    log.Light( "Welcome page navigate external: {0}", e.Uri.AbsoluteUri );
                }
                // Cancel navigating within the Welcome browser.
                e.Cancel = true;
                // Navigate to the site in the default web browser.
                var eventAggregator = IoC.Get<IEventAggregator>();
                if ( eventAggregator != null )
                {
                    // Subscribers to ActivateLinkEvent receive the full URI string of the
                    // cancelled navigation.
                    eventAggregator.Publish( new ActivateLinkEvent( e.Uri.ToString() ) );
                }
            }
        }

        private void OnBackToApp( object sender, RoutedEventArgs args )
        {
            // Asks the listeners of ShowWebViewEvent to show the landing address again.
            fEventAggregator.Publish( new ShowWebViewEvent( WebAddress.Landing ) );
        }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new LandingViewAutomationPeer( this );
        }

        #endregion
    }

    /// <summary>
    /// LandingViewAutomationPeer implementation.
    /// </summary>
    public class LandingViewAutomationPeer : FrameworkElementAutomationPeer
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="control">LandingView that is associated with this LandingViewAutomationPeer.</param>
        public LandingViewAutomationPeer( LandingView control )
            : base( control )
        {
        }

        /// <summary>
        /// Gets the class name for this LandingView.
        /// </summary>
        /// <returns>The string "LandingView".</returns>
        protected override string GetClassNameCore()
        {
            // Returned as the class name reported to UI Automation clients.
            return "LandingView";
        }
        
        /// <summary>
        /// Returns the ControlType.Pane enumeration value.
        /// </summary>
        /// <returns>The ControlType.Pane enumeration value.</returns>
        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            return AutomationControlType.Pane;
        }
        
        /// <summary>
        /// Together with IsControlElementCore, returning false keeps this view's own element out of
        /// both the content and control views of the UI Automation tree.
        /// </summary>
        protected override bool IsContentElementCore()
        {
            return false;
        }

        protected override bool IsControlElementCore()
        {
            return false;
        }
    }
}
