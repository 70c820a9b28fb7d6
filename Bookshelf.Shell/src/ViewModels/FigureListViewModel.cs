/*
 * Drives the figures tab for an EPUB book. Init creates a WEPUBFigureManager, subscribes to its
 * update event and loads the list. LoadList releases every existing item's figure and applies a
 * filter taken from the search terms. It then adds one item per index from 1 to FigureCount. Scope
 * changes, new search terms and manager updates all reload the list, and selecting an item
 * rebuilds the context menu. FreeResources releases the items, unsubscribes and disposes the
 * manager.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Bookshelf.Base;
using Bookshelf.Core.Interfaces;
using Bookshelf.Shell.Commands;
using Bookshelf.Shell.Events;
using Bookshelf.Shell.Properties;
using Caliburn.Micro;

namespace Bookshelf.Shell.ViewModels
{
	public class FigureListViewModel : BookDataViewModel
	{
		private readonly ILogEx fLog;
		private readonly IEventAggregator fEventAggregator;
		private readonly ImageResource fImageResource;
		private IFigureManager fMgr;
		private string fISBN;
		private ReadOnlyCollection<OptionViewModel<int>> fScopeList;
		private OptionViewModel<int> fCurrentScope;
		private FigureItemViewModel fCurrentItem;
		private ReadOnlyCollection<MenuItemViewModel> fContextItems;

		public FigureListViewModel(ILogEx log, IEventAggregator eventAggregator, ImageResource imageResource)
		{
			fLog = log;
			fEventAggregator = eventAggregator;
			fImageResource = imageResource;
			Figures = new ObservableCollection<FigureItemViewModel>();
			// Empty until Init, so ISBN is never null.
			fISBN = string.Empty;
		}

		/// <summary>
		/// Until this runs, HasFigures is false, the list is empty and ScopeList stays null;
		/// LoadScopeList returns early without a manager and is retried on the next read.
		/// </summary>
		public void Init(WEPUBBook inBook)
		{
			fISBN = inBook.ISBN;
			fMgr = new WEPUBFigureManager(inBook);
			fMgr.FigureListUpdated += OnListUpdated;
			LoadList();
		}

		public override string Title
		{
			get
			{
				return Resources.Figures;
			}
		}

		public override string ISBN
		{
			get
			{
				return fISBN;
			}
		}

		public override ImageSource Icon
		{
			get
			{
				return fImageResource.FigureTab;
			}
		}

		public bool HasFigures
		{
			get
			{
				return fMgr != null && fMgr.HasFigures;
			}
		}

		public ReadOnlyCollection<OptionViewModel<int>> ScopeList
		{
			get
			{
				if(fScopeList == null)
				{
					LoadScopeList();
				}
				return fScopeList;
			}
		}

		public OptionViewModel<int> CurrentScope
		{
			get
			{
				return fCurrentScope;
			}

			set
			{
				if(value == null || fCurrentScope == value)
				{
					return;
				}
				fCurrentScope = value;
				NotifyOfPropertyChange(() => CurrentScope);
				NotifyOfPropertyChange(() => CurrentScopeName);

				// Without a manager, the scope is only stored and shown; it is not applied.
				if(fMgr != null)
				{
					fMgr.ScopeID = fCurrentScope.GetValue();
					LoadList();
				}
			}
		}

		public string CurrentScopeName
		{
			get
			{
				if(fCurrentScope == null)
				{
					return string.Empty;
				}
				return fCurrentScope.DisplayName;
			}
		}

		public ObservableCollection<FigureItemViewModel> Figures { get; private set; }

		public FigureItemViewModel CurrentItem
		{
			get
			{
				return fCurrentItem;
			}

			set
			{
				if(fCurrentItem == value)
				{
					return;
				}
				fCurrentItem = value;
				NotifyOfPropertyChange(() => CurrentItem);
				RefreshContextItems();
			}
		}

		public ReadOnlyCollection<MenuItemViewModel> ContextItems
		{
			get
			{
				return fContextItems;
			}
			private set
			{
				if(fContextItems == value)
				{
					return;
				}
				fContextItems = value;
				NotifyOfPropertyChange(() => ContextItems);
			}
		}

		/// <summary>
		/// Picks one of four texts by search state and count. Example: 3 figures found for "cell"
		/// gives BookFigureSearchStatus2 formatted with 3 and "cell".
		/// </summary>
		public override string Status
		{
			get
			{
				if(string.IsNullOrEmpty(SearchTerms.Content))
				{
					if(Figures.Count == 1)
					{
						return Resources.BookFigureStatus1;
					}
					return string.Format(Resources.BookFigureStatus2, Figures.Count);
				}
				else
				{
					if(Figures.Count == 1)
					{
						return string.Format(Resources.BookFigureSearchStatus1, SearchTerms.Content);
					}
					return string.Format(Resources.BookFigureSearchStatus2, Figures.Count, SearchTerms.Content);
				}
			}
		}

		public void ShowFigure()
		{
			// Reading CurrentItem.Figure here recreates the item's figure if it was released.
			if(CurrentItem == null || fMgr == null || !CurrentItem.Figure.HasFullImage())
			{
				return;
			}

			try
			{
				// The event receives a separate figure made by the manager, not the item's cached
				// one.
				var figure = fMgr.MakeFigure((uint)CurrentItem.ItemIndex);
				fEventAggregator.Publish(new ShowFigureEvent(fMgr.Book, figure));
			}
			catch (Exception e)
			{
				fLog.Error(e);
			}
		}

		private void CopyFigure()
		{
			if(CurrentItem == null || fMgr == null || !CurrentItem.Figure.HasFullImage())
			{
				return;
			}

			try
			{
				var fig = fMgr.MakeFigure((uint)CurrentItem.ItemIndex);
				// Passing true keeps the image on the clipboard after the application exits; the
				// figure is disposed straight after.
				System.Windows.Clipboard.SetDataObject(fig.FullImage, true);
				fig.Dispose();
			}
			catch (Exception e)
			{
				fLog.Error(e);
			}
		}

		protected override void ApplySearchTerms()
		{
			LoadList();
			NotifyOfPropertyChange(() => Status);
		}

		private void OnListUpdated(Object sender, EventArgs args)
		{
			LoadList();
		}

		private void LoadList()
		{
			ClearList();
			if(fMgr != null && fMgr.HasFigures)
			{
				// Smart terms win over Content. The empty string is passed only when neither has
				// text.
				if(SearchTerms.Smart.Length > 0)
				{
					fMgr.Filter(SearchTerms.Smart);
				}
				else if(SearchTerms.Content.Length > 0)
				{
					fMgr.Filter(SearchTerms.Content);
				}
				else
				{
					fMgr.Filter(string.Empty);
				}
				// Indexes are 1-based and include FigureCount; for example, FigureCount 3 gives
				// items 1, 2 and 3.
				for (var i = 1; i <= fMgr.FigureCount; ++i)
				{
					Figures.Add(new FigureItemViewModel(fMgr, i, SearchTerms));
				}
			}
			NotifyOfPropertyChange(() => Status);
		}

		private void ClearList()
		{
			// Each item's figure is disposed before the collection drops its reference to the
			// item.
			foreach(var figureItem in Figures)
			{
				figureItem.ReleaseFigure();
			}
			Figures.Clear();
		}

		private void LoadScopeList()
		{
			if(fMgr == null)
			{
				return;
			}
			var scope = fMgr.GetScope();
			// Each scope key becomes an option whose display text is scope[key]. The first option
			// is assigned to the field directly, which skips the setter's reload and
			// notifications.
			var options = scope.Keys.Select(key => new OptionViewModel<int>(scope[key], key)).ToList();
			fScopeList = new ReadOnlyCollection<OptionViewModel<int>>(options);
			if (fScopeList.Count > 0)
			{
				fCurrentScope = fScopeList[0];
			}
		}

		/// <summary>
		/// Builds the menu in order: one ShowElementCommand entry per outline key, then a separator
		/// only if there were any, then either the table commands or, for an image with a full
		/// version, the figure commands.
		/// </summary>
		private void RefreshContextItems()
		{
			var commands = new List<MenuItemViewModel>();
			if(CurrentItem != null && fMgr != null)
			{
				var outline = fMgr.GetOutline((uint)CurrentItem.ItemIndex);
				commands.AddRange(outline.Keys.Select(key => new MenuItemViewModel(outline[key], new ShowElementCommand(fEventAggregator, fMgr.Book.URL, key))));
				if (commands.Count > 0)
				{
					commands.Add(new MenuItemViewModel());
				}
				if (fMgr.IsTable((uint) CurrentItem.ItemIndex))
				{
					commands.Add(new MenuItemViewModel(Resources.ShowTableInNewWindow, (param) => ShowFigure()));
					commands.Add(new MenuItemViewModel(Resources.CopyTable, (param) => CopyFigure()));
				}
				else if (CurrentItem.Figure.HasFullImage())
				{
					commands.Add(new MenuItemViewModel(Resources.ShowFigure, (param) => ShowFigure()));
					commands.Add(new MenuItemViewModel(Resources.CopyFigure, (param) => CopyFigure()));
				}
			}
			// A new collection is assigned on every call, so ContextItems raises a change
			// notification on each selection change.
			ContextItems = new ReadOnlyCollection<MenuItemViewModel>(commands);
		}

		public override void FreeResources()
		{
			ClearList();
			if(fMgr != null)
			{
				// The handler is removed before Dispose, and the field is cleared afterwards so
				// later calls see no manager.
				fMgr.FigureListUpdated -= OnListUpdated;
				fMgr.Dispose();
				fMgr = null;
			}
		}
	}
}
