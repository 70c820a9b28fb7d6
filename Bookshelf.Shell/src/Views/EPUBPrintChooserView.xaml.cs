/*
 * Code-behind for a window that waits for an EPUBPrintChooserViewModel to arrive as its data
 * context. It then builds a browser engine for that model's browser view model, shows the model's
 * preview control, resets the page range and hooks up validation for the from-page and to-page
 * inputs. The log, event aggregator and WViewerPrefs instances are resolved from the
 * Caliburn.Micro IoC container in the constructor, so the container must be set up before the
 * window is created. The two validation handlers copy the results of ValidateFromPage and
 * ValidateToPage straight into each input's error flag.
 */
using System.Windows;
using System.Windows.Controls;
using Bookshelf.Base;
using Bookshelf.Core.Interfaces;
using Bookshelf.Shell.Browser;
using Bookshelf.Shell.ViewModels;
using Caliburn.Micro;
using JalreRio.Controls;


namespace Bookshelf.Shell.Views
{
    /// <summary>
    /// Interaction logic for EPUBPrintChooserView.xaml
    /// </summary>
    public partial class EPUBPrintChooserView : Window
    {
        private readonly ILogEx fLog;
        private readonly IEventAggregator fEventAggregator;
        private readonly WViewerPrefs fPrefs;

        public EPUBPrintChooserView()
        {
            InitializeComponent();
            fLog = IoC.Get<ILogEx>();
            fEventAggregator = IoC.Get<IEventAggregator>();
            fPrefs = IoC.Get<WViewerPrefs>();
            // The model is not known during construction, so all browser and range setup is done
            // when the data context changes.
            DataContextChanged += OnDataContextChanged;
        }

        // Set the browsers according to what the user has picked
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e) 
        {
            var model = e.NewValue as EPUBPrintChooserViewModel;
            // A cleared data context or one of another type leaves the window untouched.
            if (model == null)
            {
                return;
            }

            // First make the browsers
            EPUBPrintBrowserViewModel bModel = model.BrowserViewModel;
            // The IEWebBrowser.IsSelectedBrowser flag picks the engine: a WPF WebBrowser wrapped
            // in IEWebBrowser, or an Awesomium WebControl wrapped in AweWebBrowser, which also
            // takes the event aggregator and prefs. In each branch the preview border's child is
            // set only after Browser has been assigned.
            if (IEWebBrowser.IsSelectedBrowser)
            {
                WebBrowser iewb = new WebBrowser();
                bModel.Browser = new IEWebBrowser(iewb, fLog, null);

                // Display the preview control as our child
                fPreviewBorder.Child = bModel.PreviewControl;
            }
            else
            {
                Awesomium.Windows.Controls.WebControl aweb = new Awesomium.Windows.Controls.WebControl();
                bModel.Browser = new AweWebBrowser(aweb, fLog, fEventAggregator, fPrefs, null);

                // Display the preview control as our child
                fPreviewBorder.Child = bModel.PreviewControl;
            }

            // List the default
            bModel.Chooser.SetDefaultRange();

            // Set up the range Chooser
            fToPageUD.TextValidation += OnToPageTextValidation;
            fFromPageUD.TextValidation += OnFromPageTextValidation;
        }

        /// <summary>
        /// Assumes the data context is an EPUBPrintChooserViewModel; the direct cast throws for any
        /// other type.
        /// </summary>
        private void OnContinueClick(object sender, RoutedEventArgs e)
        {
            ((EPUBPrintChooserViewModel)DataContext).Continue();
        }

        private void OnToPageTextValidation(object sender, TextValidationEventArgs e)
        {
            EPUBPrintChooserViewModel model = this.DataContext as EPUBPrintChooserViewModel;
            if (model != null)
            {
                // When the data context is not the expected model, HasError keeps whatever value
                // the event args already had.
                e.HasError = model.BrowserViewModel.ValidateToPage(e.Value);
            }
        }

        private void OnFromPageTextValidation(object sender, TextValidationEventArgs e)
        {
            EPUBPrintChooserViewModel model = this.DataContext as EPUBPrintChooserViewModel;
            if (model != null)
            {
                e.HasError = model.BrowserViewModel.ValidateFromPage(e.Value);
            }
        }
    }
}
