using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using Bookshelf.Base;
using Bookshelf.Core.Interfaces;
using Bookshelf.Shell.Events;
using Bookshelf.Shell.Properties;
using Caliburn.Micro;

namespace Bookshelf.Shell.ViewModels
{
	/// <summary>
	/// The bookshelf's collections pane: Welcome, All Titles, the sources shown (downloads, locally added titles, drives,
	/// highlighters) and the reader's own collections. The selected collection is announced
	/// (SelectedCollectionChangedEvent); titles dropped or pasted onto Locally Added or a collection of the reader join it
	/// and a title or collection removed leaves it (CollectionChangedEvent); the collections file keeps them.
	/// </summary>
	public class CollectionsViewModel : PropertyChangedBase, IHandle<CollectionChangedEvent>,
		IHandle<CollectionVisibilityChangedEvent>, IHandle<LibraryFolderEvent>, IHandle<HighlighterEvent>
	{
		#region Fields

		private readonly ILogEx fLog;
		private readonly IEventAggregator fEventAggregator;
		private readonly WViewerPrefs fPrefs;
		private ReadOnlyCollection<CollectionItemViewModel> fSelectedItems;
		private ReadOnlyCollection<MenuItemViewModel> fContextItems;
		private PersistState fPersistState;

		#endregion

		#region Constructors

		public CollectionsViewModel(ILogEx log, IEventAggregator eventAggregator, WViewerPrefs prefs)
		{
			fLog = log;
			fEventAggregator = eventAggregator;
			fPrefs = prefs;
			Items = new ObservableCollection<CollectionItemViewModel>();
			fSelectedItems = new ReadOnlyCollection<CollectionItemViewModel>(new List<CollectionItemViewModel>());
			fEventAggregator.Subscribe(this);
			Reset();
		}

		#endregion

		#region Properties

		public ObservableCollection<CollectionItemViewModel> Items { get; private set; }

		public ReadOnlyCollection<CollectionItemViewModel> SelectedItems
		{
			get { return fSelectedItems; }
		}

		public ReadOnlyCollection<MenuItemViewModel> ContextItems
		{
			get { return fContextItems; }
			private set
			{
				fContextItems = value;
				NotifyOfPropertyChange(() => ContextItems);
			}
		}

		public bool IsAssetCollectionSelected
		{
			get { return Selected != null && !Selected.IsWelcomeCollection; }
		}

		/// <summary>The reader's collections and own highlighters take a new name.</summary>
		public bool CanRenameCollection
		{
			get { return Selected != null && (Selected.Data.IsBookshelfCollection || IsOwnHighlighter(Selected)); }
		}

		public PersistState PersistState
		{
			get { return fPersistState; }
			set
			{
				if (fPersistState == null && value != null)
				{
					fPersistState = value;
					fPersistState.LoadStateEvent += OnLoadState;
					fPersistState.SaveStateEvent += OnSaveState;
				}
			}
		}

		private CollectionItemViewModel Selected
		{
			get { return fSelectedItems.FirstOrDefault(); }
		}

		#endregion

		#region Selection

		public void OnSelectedChanged(CollectionItemViewModel item)
		{
			if (item == null || ReferenceEquals(item, Selected))
			{
				return;
			}
			if (Selected != null)
			{
				Selected.IsSelected = false;
			}
			fSelectedItems = new ReadOnlyCollection<CollectionItemViewModel>(new List<CollectionItemViewModel> { item });
			item.IsSelected = true;
			NotifyOfPropertyChange(() => SelectedItems);
			NotifyOfPropertyChange(() => IsAssetCollectionSelected);
			NotifyOfPropertyChange(() => CanRenameCollection);
			fEventAggregator.Publish(new SelectedCollectionChangedEvent(item));
		}

		public void SelectWelcomeCollection()
		{
			Select(item => item.IsWelcomeCollection);
		}

		public void SelectAllTitlesCollection()
		{
			Select(item => item.Data.IsAllTitlesCategory);
		}

		public void SelectDownloadCollection()
		{
			Select(item => item.Data.IsDownloadsCategory);
		}

		public void SelectLocallyAddedCollection()
		{
			Select(item => item.IsLocallyAddedCollection);
		}

		private bool Select(Func<CollectionItemViewModel, bool> which)
		{
			CollectionItemViewModel item = Items.FirstOrDefault(which);
			OnSelectedChanged(item);
			return item != null;
		}

		/// <summary>Builds the collections anew (after sign-in, a source shown or hidden, a drive or highlighter come or gone), keeping the selection by its title.</summary>
		public void Reset()
		{
			string selected = Selected != null ? Selected.Title : string.Empty;
			Items.Clear();
			foreach (WNavTreeItem data in WCollectionsDatabase.GetCollections().Items)
			{
				var item = IoC.Get<CollectionItemViewModel>();
				item.Init(data);
				item.PropertyChanged += OnItemPropertyChanged;
				Items.Add(item);
			}
			fSelectedItems = new ReadOnlyCollection<CollectionItemViewModel>(new List<CollectionItemViewModel>());
			if (!Select(item => item.Title == selected))
			{
				SelectWelcomeCollection();
			}
		}

		#endregion

		#region Editing

		public void RenameCollection()
		{
			if (CanRenameCollection)
			{
				Selected.IsInEditMode = true;
			}
		}

		/// <summary>
		/// Removes the selected title from its collection, or the selected collection of the reader, once the reader agrees;
		/// an own highlighter once the reader has said in its dialog what becomes of its highlights.
		/// </summary>
		public void RemoveCollection()
		{
			CollectionItemViewModel item = Selected;
			if (item != null && IsOwnHighlighter(item))
			{
				if (IoC.Get<IWindowManager>().ShowDialog(new RemoveHighlighterViewModel(fLog, fPrefs, item.Data.Marker)) == true)
				{
					item.Data.Marker.Remove();
				}
				return;
			}
			var parent = item != null ? item.Parent as CollectionItemViewModel : null;
			bool inCollection = parent != null && parent.Data.IsManageableCollection;
			if (!(inCollection || (item != null && item.Data.IsBookshelfCollection)) || !ConfirmRemove())
			{
				return;
			}
			if (inCollection)
			{
				parent.Data.RemoveItem(item.Data);
				parent.Children.Clear();
				parent.LoadChildren();
				OnSelectedChanged(parent);
				fEventAggregator.Publish(new CollectionChangedEvent(parent.Data));
			}
			else
			{
				WCollectionsDatabase.RemoveCollection(item.Data);
				Reset();
			}
		}

		private static bool IsOwnHighlighter(CollectionItemViewModel item)
		{
			return item.Data.IsMarkerItem && item.Data.Marker != null && item.Data.Marker.IsMine;
		}

		public void AddFromClipboard()
		{
			CollectionItemViewModel target = Selected != null && Selected.Data.IsManageableCollection ? Selected : Items.FirstOrDefault(i => i.IsLocallyAddedCollection);
			if (target == null)
			{
				return;
			}
			if (Clipboard.ContainsData("UniformResourceLocator"))
			{
				UrlDrop(Clipboard.GetDataObject(), target);
			}
			else if (Clipboard.ContainsFileDropList())
			{
				FileDrop(Clipboard.GetFileDropList().Cast<string>().ToArray(), target);
			}
		}

		public void UrlDrop(IDataObject data, CollectionItemViewModel item)
		{
			object url = data.GetData("UniformResourceLocator");
			var stream = url as MemoryStream;
			if (stream != null)
			{
				url = Encoding.Default.GetString(stream.ToArray()).TrimEnd('\0');
			}
			Add(item, new[] { url as string });
		}

		public void FileDrop(string[] files, CollectionItemViewModel item)
		{
			Add(item, files);
		}

		public void AddFileToGroup(CollectionItemViewModel group, string path)
		{
			Add(group, new[] { path });
		}

		private void Add(CollectionItemViewModel group, IEnumerable<string> urls)
		{
			if (group == null || !group.Data.IsManageableCollection)
			{
				return;
			}
			bool added = false;
			foreach (string url in urls.Where(u => !string.IsNullOrWhiteSpace(u)))
			{
				added |= group.Data.AddItem(url.Trim());
			}
			if (added)
			{
				fLog.Verbose("CollectionsViewModel - titles added to {0}", group.Title);
				group.Children.Clear();
				group.LoadChildren();
				fEventAggregator.Publish(new CollectionChangedEvent(group.Data));
			}
		}

		private bool ConfirmRemove()
		{
			if (!fPrefs.GetBooleanValue("WarnOnDeleteItem", true))
			{
				return true;
			}
			var message = IoC.Get<MessageViewModel>();
			message.DisplayName = Resources.DeleteItemTitle;
			message.Description = Resources.DeleteItemLine1;
			message.CancelText = Resources.Cancel;
			message.AcceptText = Resources.Delete;
			message.CheckboxText = Resources.DoNotAsk;
			if (IoC.Get<IWindowManager>().ShowDialog(message) != true)
			{
				return false;
			}
			if (message.CheckboxValue == true)
			{
				fPrefs.SetValue("WarnOnDeleteItem", false);
			}
			return true;
		}

		public void RefreshContextItems(CollectionItemViewModel item)
		{
			OnSelectedChanged(item);
			var items = new List<MenuItemViewModel>();
			if (CanRenameCollection)
			{
				items.Add(new MenuItemViewModel(Resources.RenameCollection, new JalreRio.Core.RelayCommand(param => RenameCollection())));
			}
			var parent = item.Parent as CollectionItemViewModel;
			if (item.Data.IsBookshelfCollection || IsOwnHighlighter(item) || (parent != null && parent.Data.IsManageableCollection))
			{
				items.Add(new MenuItemViewModel(Resources.Delete, new JalreRio.Core.RelayCommand(param => RemoveCollection())));
			}
			ContextItems = new ReadOnlyCollection<MenuItemViewModel>(items);
		}

		#endregion

		#region Event handlers

		private void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			var item = (CollectionItemViewModel)sender;
			if (e.PropertyName == "Title" && item.Data.IsBookshelfCollection)
			{
				WCollectionsDatabase.SaveCollections();
			}
		}

		private void OnLoadState(object sender, EventArgs e)
		{
			string title = fPersistState.GetStringValue("SelectedCollection", string.Empty);
			CollectionItemViewModel before = Selected;
			if (title.Length > 0)
			{
				Select(item => item.Title == title);
			}
			// the bookshelf's view hears the selection from its load on: the one made before it (Welcome at the start) is told again
			if (Selected != null && ReferenceEquals(Selected, before))
			{
				fEventAggregator.Publish(new SelectedCollectionChangedEvent(Selected));
			}
		}

		private void OnSaveState(object sender, EventArgs e)
		{
			fPersistState.SetValue("SelectedCollection", Selected != null ? Selected.Title : string.Empty);
			fPersistState.LoadStateEvent -= OnLoadState;
			fPersistState.SaveStateEvent -= OnSaveState;
			fPersistState = null;
		}

		public void Handle(CollectionChangedEvent message)
		{
			if (message.Item.IsManageableCollection)
			{
				WCollectionsDatabase.SaveCollections();
			}
		}

		public void Handle(CollectionVisibilityChangedEvent message)
		{
			Reset();
		}

		public void Handle(LibraryFolderEvent message)
		{
			Reset();
		}

		public void Handle(HighlighterEvent message)
		{
			if (message.Status == HighlighterStatus.Added || message.Status == HighlighterStatus.Removed)
			{
				Reset();
			}
		}

		#endregion
	}
}
