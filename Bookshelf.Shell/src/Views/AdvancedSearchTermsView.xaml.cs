/*
 * Shows the active advanced search as one line of text. It follows whichever titles view model is
 * the data context and listens for its SearchTerms changes. On each change it rebuilds the text
 * block's inlines, putting each term in bold followed by a label saying where it is searched.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Bookshelf.Base;
using Bookshelf.Shell.Properties;
using Bookshelf.Shell.ViewModels;

namespace Bookshelf.Shell.Views
{
	public partial class AdvancedSearchTermsView
	{
		#region constructor
		public AdvancedSearchTermsView()
		{
			InitializeComponent();
			DataContextChanged += OnDataContextChanged;
		}
		#endregion
		#region private methods
		void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			var viewModel = DataContext as AssetTitlesViewModel;
			if (viewModel == null)
			{
				// When the new context is not a titles view model, the old one is unsubscribed so
				// it stops driving this view.
				viewModel = e.OldValue as AssetTitlesViewModel;
				if (viewModel != null)
				{
					viewModel.PropertyChanged -= OnPropertyChanged;
				}
				return;
			}
			// Draws the current terms at once, then follows later changes.
			UpdateView();
			viewModel.PropertyChanged += OnPropertyChanged;
		}
		void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName.Equals("SearchTerms"))
			{
				UpdateView();
			}
		}
		void UpdateView()
		{
			// Clearing first means a missing view model or empty search leaves the line blank.
			fTextBlock.Inlines.Clear();
			var viewModel = DataContext as AssetTitlesViewModel;
			if (viewModel == null)
			{
				return;
			}
			var searchTerms = viewModel.SearchTerms;
			if (( searchTerms == null ) || searchTerms.IsEmpty())
			{
				return;
			}
			// putAnd lets Content follow the leading term and putAdd lets Note follow; each is
			// cleared once that term is shown, so no term appears twice.
			bool putAnd = true;
			bool putAdd = true;
			// TitleAuthor leads if set, else Content, else Note.
			if (searchTerms.TitleAuthor.Length > 0)
			{
				fTextBlock.Inlines.Add(new Bold(new Run(searchTerms.TitleAuthor)));
				fTextBlock.Inlines.Add(new Run(Properties.Resources.InTitleOrAuthor));
			}
			else if (searchTerms.Content.Length > 0)
			{
				putAnd = false;
				fTextBlock.Inlines.Add(new Bold(new Run(searchTerms.Content)));
				fTextBlock.Inlines.Add(new Run(Properties.Resources.InsideBooks));
			}
			else
			{
				putAnd = false;
				putAdd = false;
				fTextBlock.Inlines.Add(new Bold(new Run(searchTerms.Note)));
				fTextBlock.Inlines.Add(new Run(Properties.Resources.InsideNotes));
			}
			// With all three set the line reads: title term, in title or author, + content term,
			// inside books, + note term, inside notes. With only TitleAuthor and Note set, the
			// branch below adds the note and clears putAdd, so the last block skips it.
			if (putAnd && (searchTerms.Content.Length > 0))
			{
				fTextBlock.Inlines.Add(new Run(" + "));
				fTextBlock.Inlines.Add(new Bold(new Run(searchTerms.Content)));
                fTextBlock.Inlines.Add(new Run(Properties.Resources.InsideBooks));
			}
			else if (putAdd && (searchTerms.Note.Length > 0))
			{
				putAdd = false;
				fTextBlock.Inlines.Add(new Run(" + "));
				fTextBlock.Inlines.Add(new Bold(new Run(searchTerms.Note)));
				fTextBlock.Inlines.Add(new Run(Properties.Resources.InsideNotes));
			}
			if (putAdd && (searchTerms.Note.Length > 0))
			{
				fTextBlock.Inlines.Add(new Run(" + "));
				fTextBlock.Inlines.Add(new Bold(new Run(searchTerms.Note)));
				fTextBlock.Inlines.Add(new Run(Properties.Resources.InsideNotes));
			}
		}
		#endregion
		#region overrides
		/// <summary>
		/// Gives UI automation its own peer for this view.
		/// </summary>
		protected override System.Windows.Automation.Peers.AutomationPeer OnCreateAutomationPeer()
		{
			return new AdvancedSearchTermsViewAutomationPeer(this);
		}
		#endregion
	}
}
