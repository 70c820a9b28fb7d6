using System;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Navigation;
using Bookshelf.Shell.Events;
using Bookshelf.Shell.ViewModels;
using Caliburn.Micro;

namespace Bookshelf.Shell.Views
{
    public partial class CopyContentView : UserControl
    {
        public CopyContentView()
        {
            InitializeComponent();

            // Listen for changes of the data context so we can do our fancy stuff with it and still not disturb the MVVM thing
            DataContextChanged += OnDataContextChanged;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Get data context
            var dataContext = DataContext as CopyContentViewModel;
            if (dataContext == null)
            {
                return;
            }

            // If we have a custom text file, we want to navigate to that
            if (dataContext.CustomTextFile.Equals(string.Empty))
            {
                // No custom file - just use default
                fBrowser.NavigateToString(dataContext.DefaultHtml);
            }
            else
            {
                // Custom text file - navigate to that
                fBrowser.Navigate(new Uri(dataContext.CustomTextFile));
            }
        }

        private void OnBrowserNavigate(object sender, NavigatingCancelEventArgs e)
        {
            // Get data context
            var dataContext = DataContext as CopyContentViewModel;
            if (dataContext == null)
            {
                // Prevent navigation
                e.Cancel = true;
                return;
            }

            // If this is not our custom text file - we want to hand it to the eventaggregator for furthe rprocesssing
            // It could be either one of the bookswith commands (like home:blah ) or link://url or http://url 
            bool allowNavigation = false;

            // If URI is null - that's ok
            if (e.Uri == null)
            {
                allowNavigation = true;
            }

            // if this is a file - that's ok
            else if (e.Uri.AbsoluteUri.Equals(dataContext.CustomTextFile))
            {
                allowNavigation = true;
            }

            // if this is about:blank, that's ok - we can't modify the content anyway
            else if (e.Uri.AbsoluteUri.Equals("about:blank"))
            {
                allowNavigation = true;
            }

            // If we refuse this navigation - we want to take care ourselves
            if (!allowNavigation)
            {
                // Prevent navigation
                e.Cancel = true;

                // Publish event
                IEventAggregator eventAggregator = IoC.Get<IEventAggregator>();
                                if (eventAggregator != null)
                {
                    eventAggregator.Publish(new ActivateLinkEvent(e.Uri.ToString()));
                }
            }
        }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new CopyContentViewAutomationPeer(this);
        }
    }

    public class CopyContentViewAutomationPeer : FrameworkElementAutomationPeer
    {
        public CopyContentViewAutomationPeer(CopyContentView control)
            : base(control)
        {
        }

        protected override string GetClassNameCore()
        {
            return "CopyContentView";
        }

        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            return AutomationControlType.Pane;
        }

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
