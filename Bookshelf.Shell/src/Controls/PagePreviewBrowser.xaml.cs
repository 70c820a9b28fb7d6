using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using Bookshelf.Shell.Browser;

namespace Bookshelf.Shell.Controls
{
	public partial class PagePreviewBrowser : System.Windows.Controls.UserControl
	{
		private IBrowser fBrowser = null;
		private int fCurrentIndex = 0;
		private List<string> fPageURL = new List<string>();

		// ***********************************************************************************
		// Constructor 

		public PagePreviewBrowser()
		{
			InitializeComponent();
		}

		// ***********************************************************************************
		// Public Methods

		public void ClearURLList()
		{
			// Note that this will clear both the browser and the
			// URL list and set it to a blank page

			fPageURL.Clear();
			fCurrentIndex = 0;
			Browser.Navigate("about:blank");
		}

		public void AddPageURL(string inURL)
		{
			fPageURL.Add(inURL);

			// Quick hack to display the first page as well

			if (Browser.Source == null || Browser.Source.ToString() == "about:blank")
			{
				Browser.Navigate(inURL);
			}

			UpdatePageNum();
		}

		public int CurrentPage
		{
			get { return fCurrentIndex + 1; }
			set
			{
				fCurrentIndex = Math.Min(Math.Max(value - 1, 0), MaxPage - 1);
				string url = fPageURL[fCurrentIndex];
				Browser.Navigate(url);
			}
		}

		public int MaxPage
		{
			get { return fPageURL.Count; }
		}

		// ***********************************************************************************
		// Browsing functions

		private bool CanNextPage()
		{
			return (CurrentPage < MaxPage);
		}

		private void CanNextSection(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = CanNextPage();
		}

		private bool CanPreviousPage()
		{
			return (this.CurrentPage > 1);
		}

		private void CanPreviousSection(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = CanPreviousPage();
		}

		private void NextSectionExecute(object sender, ExecutedRoutedEventArgs e)
		{
			if (CanNextPage())
			{
				CurrentPage++;

				// Set browser page directly so we don't have to rebuild the URL

				string url = fPageURL[CurrentPage - 1];
				Browser.Navigate(url);

				// Update the page number

				UpdatePageNum();
				e.Handled = true;
			}
		}

		private void PreviousSectionExecute(object sender, ExecutedRoutedEventArgs e)
		{
			if (CanPreviousPage())
			{
				CurrentPage--;

				// Set browser page directly so we don't have to rebuild the URL

				string url = fPageURL[CurrentPage - 1];
				Browser.Navigate(url);

				// Update the page number

				UpdatePageNum();
				e.Handled = true;
			}
		}

		// ***********************************************************************************
		// Properties

		public IBrowser Browser
		{
			get { return fBrowser; }
			set
			{
				fBrowser = value;
				Grid.SetRow(value.ControlElement, 0);
				fLayoutGrid.Children.Add(value.ControlElement);
			}
		}

		public void UpdatePageNum()
		{
			fPageNum.Text = string.Format("Page {0} of {1}", this.CurrentPage, this.MaxPage);
		}
	}
}
