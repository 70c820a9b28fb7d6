/*
 * Code-behind for the color preferences panel. Nine button handlers each forward to the matching
 * Change...Color method on the ColorPreferencesViewModel in DataContext, covering page text and
 * background, link text, and the backgrounds and borders of figures, block quotes and feature
 * boxes. It also supplies an automation peer that presents the panel as a Pane outside the control
 * and content views.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Automation.Peers;
using Bookshelf.Shell.ViewModels;

namespace Bookshelf.Shell.Views
{
    public partial class ColorPreferencesView : UserControl
    {
        public ColorPreferencesView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Each handler casts DataContext without a check, so a ColorPreferencesViewModel must be
        /// set before any button is clicked. How the color is then changed is up to the view model.
        /// </summary>
        private void OnChangePageTextColor(object sender, RoutedEventArgs e)
        {
            ((ColorPreferencesViewModel)DataContext).ChangePageTextColor();
        }

        private void OnChangePageBackgroundColor(object sender, RoutedEventArgs e)
        {
            ((ColorPreferencesViewModel)DataContext).ChangePageBackgroundColor();
        }

        private void OnChangeLinkTextColor(object sender, RoutedEventArgs e)
        {
            ((ColorPreferencesViewModel)DataContext).ChangeLinkTextColor();
        }

        private void OnChangeFigureBackgroundColor(object sender, RoutedEventArgs e)
        {
            ((ColorPreferencesViewModel)DataContext).ChangeFigureBackgroundColor();
        }

        private void OnChangeFigureBorderColor(object sender, RoutedEventArgs e)
        {
            ((ColorPreferencesViewModel)DataContext).ChangeFigureBorderColor();
        }

        private void OnChangeBlockQuoteBackgroundColor(object sender, RoutedEventArgs e)
        {
            ((ColorPreferencesViewModel)DataContext).ChangeBlockQuoteBackgroundColor();
        }

        private void OnChangeBlockQuoteBorderColor(object sender, RoutedEventArgs e)
        {
            ((ColorPreferencesViewModel)DataContext).ChangeBlockQuoteBorderColor();
        }

        private void OnChangeFeatureBoxBackgroundColor(object sender, RoutedEventArgs e)
        {
            ((ColorPreferencesViewModel)DataContext).ChangeFeatureBoxBackgroundColor();
        }

        private void OnChangeFeatureBoxBorderColor(object sender, RoutedEventArgs e)
        {
            ((ColorPreferencesViewModel)DataContext).ChangeFeatureBoxBorderColor();
        }

        /// <summary>
        /// WPF calls this override to get the element's peer, which fixes the class name and
        /// control type that automation clients see.
        /// </summary>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new ColorPreferencesViewAutomationPeer(this);
        }
    }

    public class ColorPreferencesViewAutomationPeer : FrameworkElementAutomationPeer
    {
        public ColorPreferencesViewAutomationPeer(ColorPreferencesView control) : base(control) { }

        protected override string GetClassNameCore() { return "ColorPreferencesView"; }
        protected override AutomationControlType GetAutomationControlTypeCore() { return AutomationControlType.Pane; }
        /// <summary>
        /// Returning false from both checks leaves the panel out of the control and content views,
        /// while its children can still appear in them.
        /// </summary>
        protected override bool IsContentElementCore() { return false; }
        protected override bool IsControlElementCore() { return false; }
    }
}
