/*
 * Code-behind for the print range chooser. When a PrintChooserViewModel arrives as DataContext, it
 * measures the printed page in printer pixels and hands that rect to the view model's chooser. It
 * then sets the chooser's default range and hooks validation for the from and to page boxes. On
 * scroll, it marks each preview page visible or not by whether the page overlaps the scroll
 * viewer's viewport.
 */
using System.Windows;
using System.Windows.Controls;

using Bookshelf.Base;
using Bookshelf.Shell.Forms;
using Bookshelf.Shell.ViewModels;
using JalreRio.Controls;

namespace Bookshelf.Shell.Views
{
	/// <summary>
	/// PrintChooserView.xaml.cs -- implementation of PrintChooserView and supporting member classes.
	/// </summary>
	public partial class PrintChooserView
	{
		public PrintChooserView()
		{
			InitializeComponent();

			this.DataContextChanged += OnDataContextChanged;
		}

		#region UI Event Handlers

		private void OnContinueClick(object sender, RoutedEventArgs e)
		{
			((PrintChooserViewModel)this.DataContext).Continue();
		}

		private void OnScrollChanged(object sender, ScrollChangedEventArgs args)
		{
			// Determine which pages are visible
			var hostRect = new Rect(fPageScrollViewer.RenderSize);
			// For each item, the container is found, then the named PreviewPageView inside its
			// template. The page's bounds are mapped into scroll viewer coordinates and tested for
			// overlap, and Rect.Intersect gives Rect.Empty when the two do not meet.
			foreach (PreviewPageViewModel itemVM in fItemsControl.Items)
			{
				var presenter = (ContentPresenter)fItemsControl.ItemContainerGenerator.ContainerFromItem(itemVM);
				var ppv = (PreviewPageView)presenter.ContentTemplate.FindName("PreviewPageView", presenter);

				Rect ppvRect = ppv.TransformToAncestor(fPageScrollViewer).TransformBounds(new Rect(ppv.RenderSize));
				ppv.IsVisible = Rect.Intersect(hostRect, ppvRect) != Rect.Empty;
			}
		}

		private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			var vm = e.NewValue as PrintChooserViewModel;
			if (vm == null)
				return;

			SetupPageRect(vm.Chooser);
			vm.Chooser.SetDefaultRange();

			fToPageUD.TextValidation += OnToPageTextValidation;
			fFromPageUD.TextValidation += OnFromPageTextValidation;
		}

		private void OnToPageTextValidation(object sender, TextValidationEventArgs e)
		{
			var vm = this.DataContext as PrintChooserViewModel;
			// The view model's result becomes HasError as is, so a true return marks the entered
			// page as invalid; without a view model the flag is left unchanged.
			if (vm != null)
				e.HasError = vm.ValidateToPage(e.Value);
		}

		private void OnFromPageTextValidation(object sender, TextValidationEventArgs e)
		{
			var vm = this.DataContext as PrintChooserViewModel;
			if (vm != null)
				e.HasError = vm.ValidateFromPage(e.Value);
		}
		
		#endregion

		#region Helpers

		/// <summary>
		/// Set up print page rect for computing what ranges of pages to display
		/// </summary>
		private static void SetupPageRect(WPrintRangeChooser prc)
		{
			// First, some calculations while the PageSettings are in pages, not inches:
			var printerSettings = PrintManager.PrintDoc.PrinterSettings;
			var pageSettings = PrintManager.PageSetupDlg.PageSettings;
			using (var print = printerSettings.CreateMeasurementGraphics(pageSettings))
			{
				// Margins and Bounds are in hundredths of an inch, so dividing the printer's DPI
				// by 100 gives pixels per unit; at 600 DPI the ratio is 6, and a one-inch margin
				// of 100 becomes 600.
				const int xdpi = 100, ydpi = 100;
				double xratio = (double)print.DpiX / xdpi;
				double yratio = (double)print.DpiY / ydpi;

				var margins = pageSettings.Margins;
				int margLeft = (int)System.Math.Round(margins.Left * xratio);
				int margTop = (int)System.Math.Round(margins.Top * yratio);
				int margRight = (int)System.Math.Round(margins.Right * xratio);
				int margBottom = (int)System.Math.Round(margins.Bottom * yratio);

				// also then scale height, width:
				int width = (int)System.Math.Round(pageSettings.Bounds.Width * xratio);
				int height = (int)System.Math.Round(pageSettings.Bounds.Height * yratio);

				// now, try to set the page rect:
				prc.SetPageRect(width, height, margLeft, margTop, margRight, margBottom);	}
		}

		#endregion
	}
}
