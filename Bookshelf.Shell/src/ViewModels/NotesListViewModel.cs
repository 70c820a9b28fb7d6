/*
 * View models for the highlights and notes list of one book. NotesListViewModel.Init, which runs
 * only once per instance, creates a WSingleBookCollection for the ISBN, loads it, and subscribes
 * to the event aggregator and to the collection's highlight events. A new sort order, new search
 * terms, any highlight added, changed or removed, and every HighlighterEvent except Resetting
 * rebuild the whole Notes list through LoadList. LoadList filters and sorts the collection and
 * wraps each visible annotation in a NoteItemViewModel. Selection lives in each item's IsSelected,
 * and changing CurrentItem or CopyHighlightsAllowed rebuilds ContextItems, the context menu whose
 * entries call the sort, edit, copy, export, remove and highlighter commands.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using Bookshelf.Base;
using Bookshelf.Core;
using JalreRio.Core;
using Bookshelf.Core.Interfaces;
using Bookshelf.Shell.Commands;
using Bookshelf.Shell.Events;
using Bookshelf.Shell.Properties;
using Caliburn.Micro;
using IDataObject = System.Windows.IDataObject;
using MenuItem = System.Windows.Controls.MenuItem;

namespace Bookshelf.Shell.ViewModels {
	public class NoteItemViewModel : PropertyChangedBase {
		
		bool fIsSelected;
		/// <summary>
		/// Filled on the first read of OToolTip, and returned from this cache on every later read.
		/// </summary>
		WToolTip fOTooltip;
		
		public void Init (WAnnotation a, WSearchTerms terms) {
			// Only the first call takes effect, so one item never switches to a different
			// annotation.
			if (Annotation != null) {
				return;
			}
			
			// The item keeps a WAnnotation constructed from the one passed in, not the reference
			// it was given.
			Annotation = new WAnnotation(a);
			Terms = terms;
		}

		public WAnnotation Annotation { get; private set; }
		
		public WSearchTerms Terms { get; private set; }
		
		public bool IsVisible { 
			get {
				if (Annotation == null) {
					return false;
				}
				return Annotation.Visible;
			}
		}
		
		public bool IsSelected { 
			get { 
				return fIsSelected;
			}
			set {
				if (fIsSelected != value) {
					fIsSelected = value;
					NotifyOfPropertyChange(() => IsSelected);
				}
			}
		}
		
		public bool HasToolTip {
			get { return OToolTip != null;}
		}
		
		public override string ToString () {
			return base.ToString();
		}
		
		public string OToolTipText {
			get {
				// Throws when OToolTip is null, which happens before Init or when the annotation
				// has no tooltip, so bindings should be gated on HasToolTip.
				return OToolTip.GetText();
			}
		}
		
		public WToolTip OToolTip {
			get {
				if (Annotation == null) {
					return null;
				}

				if (fOTooltip == null) {
					fOTooltip = Annotation.OToolTip;
				}
				return fOTooltip;
			}
		}
	}
	
	public class NotesListViewModel : BookDataViewModel, IHandle<HighlighterEvent> {

		readonly ILogEx fLog;		
		readonly IEventAggregator				fEventAggregator;
		readonly ImageResource fImageResource;

		/// <summary>
		/// Set in Init. Its Filter, Sort and Annotations drive LoadList.
		/// </summary>
		WSingleBookCollection		fCollection;
		ObservableCollection<NoteItemViewModel> fNotes;
		/// <summary>
		/// Non-null once Init has run, and used as the guard that keeps Init from running twice.
		/// </summary>
		string						fISBN;
		NoteItemViewModel fCurrentItem;
		System.Collections.ObjectModel.ReadOnlyCollection<MenuItemViewModel> fContextItems;
		/// <summary>
		/// Defaults to true, so copy and export entries appear until a caller turns them off.
		/// </summary>
		bool									fCopyHighlightsAllowed = true;
		
		public NotesListViewModel(ILogEx log, IEventAggregator eventAggregator, ImageResource imageResource) {
			fLog = log;
			fEventAggregator = eventAggregator;
			fImageResource = imageResource;
		}

		public void Init (string isbn) {
			// A second call would otherwise subscribe the same handlers again.
			if (fISBN != null) {
				return;
			}
			
			fISBN = isbn;
			fCollection = new WSingleBookCollection(isbn);
			fNotes = new ObservableCollection<NoteItemViewModel>();
			// Set before LoadList because LoadList sorts by NotesSortOrder.
			NotesSortOrder = NotesSort.kBookSequence;
			LoadList();

			// Subscribing is what routes HighlighterEvent messages to Handle.
			fEventAggregator.Subscribe(this);

			fCollection.HighlightAdded += OnHighlightAdded;							
			fCollection.HighlightChanged += OnHighlightChanged;
			fCollection.HighlightRemoved += OnHighlightRemoved;
		}

		public override string Title { get {return Properties.Resources.HighlightsLabel;}}
		public override string ISBN { get {return fISBN;}}
		public override ImageSource Icon { 
			get {
				return fImageResource.NoteTab;
			}
		}
		
		public ObservableCollection<NoteItemViewModel> Notes {get {return fNotes;}}
		public NotesSort NotesSortOrder { get; private set; }
		
		public NoteItemViewModel CurrentItem {
			get { 
				return fCurrentItem;
			}
			set {
				if (fCurrentItem != value) {
					fCurrentItem = value;
					NotifyOfPropertyChange(() => CurrentItem);
					
					// The menu entries depend on the current item, so the menu is rebuilt on every
					// change.
					RefreshContextItems();
				}
			}
		}
		
		public ReadOnlyCollection<MenuItemViewModel> ContextItems {
			get {return fContextItems;}
			private set {
				if (fContextItems != value) {
					fContextItems = value;
					NotifyOfPropertyChange(() => ContextItems);
				}
			}
		}

		public override string Status {
			get {
				// Example: no search and 3 notes format BookNotesStatus2 with 3. A search for
				// "fox" with 1 note formats BookNotesSearchStatus1 with "fox".
				if (string.IsNullOrEmpty(SearchTerms.Content)) {
					if (Notes.Count == 1) {
						return Properties.Resources.BookNotesStatus1;
					}
					return string.Format(Properties.Resources.BookNotesStatus2, Notes.Count);
				}
				if (Notes.Count == 1) {
					return string.Format(Properties.Resources.BookNotesSearchStatus1, SearchTerms.Content);
				}
				return string.Format(Properties.Resources.BookNotesSearchStatus2, Notes.Count, SearchTerms.Content);
			}
		}

		public ReadOnlyCollection<NoteItemViewModel> SelectedItems {
			get {
				// Builds a fresh snapshot on every read, so later selection changes do not alter a
				// collection that was already returned.
				return new ReadOnlyCollection<NoteItemViewModel>(
					Notes.Where(item => item.IsSelected).ToList()
				);
			}
		}

		public bool CopyHighlightsAllowed {
			get {return fCopyHighlightsAllowed;}
			set {
				if (fCopyHighlightsAllowed != value) {
					fCopyHighlightsAllowed = value;
					NotifyOfPropertyChange(() => CopyHighlightsAllowed);
					RefreshContextItems();
				}
			}
		}

		public void SortByLastModified() {
			// Each sort method rebuilds the list with new item objects, so the current selection
			// flags are dropped.
			NotesSortOrder = NotesSort.kLastModified;
			LoadList();
		}
		
		public void SortByBookOrder() {
			NotesSortOrder = NotesSort.kBookSequence;
			LoadList();
		}
		
		public void SortByHighlighter() {

			NotesSortOrder = NotesSort.kHighlighter;
			LoadList();
		}
		
		public void SortByNote() {
			NotesSortOrder = NotesSort.kNote;
			LoadList();
		}
		
		// menu duplicates:
		
		public bool CanEditNote {
			get {
				if (CurrentItem == null) {
					return false;
				}
				// A note that already exists can always be opened. An empty note can be added only
				// when the annotation is not subscribed.
				if (CurrentItem.Annotation.NoteText.Length > 0) {
					return true;
				}
				return !CurrentItem.Annotation.IsSubscribed;
			}
		}
		
		public void EditNote() {
			if (CurrentItem != null) {
				fEventAggregator.Publish(new ShowNoteEvent(CurrentItem.Annotation));
			}
		}

		public void CopySelectedHighlights() {
			try {
				// CurrentItem only gates the action. Every selected item is copied, not just the
				// current one.
				if (CurrentItem != null) {
					using (WAnnotationToRTF atr = new WAnnotationToRTF()) {
						foreach (NoteItemViewModel item in Notes) {
							if (item.IsSelected) {
								atr.AddAnnotation (item.Annotation);
							}
						}

						// copy to clipboard and delete temp file:
						if (!atr.Empty()) {
							// Passing true keeps the data on the clipboard after the application
							// exits. Nothing is placed on the clipboard if no annotation was
							// added.
							Clipboard.SetDataObject(atr.GetDataObject(), true);
						}
					}
				}
			}
			catch (Exception ex) {
				// Failures are logged, not rethrown, so a menu click never raises an error to the
				// UI.
				fLog.Error(ex);
			}
		}

		public void ExportSelectedHighlights() {
			try {
				// Same gathering of selected items as the copy path, but the result goes to
				// ExportToFile instead of the clipboard.
				if (CurrentItem != null) {
					using (WAnnotationToRTF atr = new WAnnotationToRTF()) {
						foreach (NoteItemViewModel item in Notes) {
							if (item.IsSelected) {
								atr.AddAnnotation(item.Annotation);
							}
						}

						// dialog and save:
						if (!atr.Empty()) {
							atr.ExportToFile();
						}
					}
				}
			}
			catch (Exception ex) {
				fLog.Error(ex);
			}
		}
		
		public void RemoveSelectedHighlights() {
			if (CurrentItem != null) {
				// Set when any selected highlight carries note text, and only then does the user
				// have to confirm.
				bool hasNotes = false;
				List<NoteItemViewModel> selected = new List<NoteItemViewModel>();
				foreach (NoteItemViewModel item in Notes) {
					if (item.IsSelected) {
						selected.Add(item);
						if (item.Annotation.NoteText.Length > 0) {
							hasNotes = true;
						}
					}
				}
				if (hasNotes) {
					// The dialog is queued on the UI dispatcher, so this method returns before the
					// user answers. The selected list captured here is the one deleted later.
					System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(delegate() {
						MessageViewModel md = IoC.Get<MessageViewModel>();
						md.Description = Properties.Resources.DeleteHighlightMessage;
						md.DisplayName = Properties.Resources.DeleteHighlightTitle;
						md.Image = fImageResource.SystemIconsQuestion;
						md.ImageAltText = Properties.Resources.QuestionIcon;
						md.AcceptText = Properties.Resources.OK;
						md.CancelText = Properties.Resources.Cancel;
				
						bool? success = IoC.Get<IWindowManager>().ShowDialog(md);
						// Only an explicit true deletes. False or null (the dialog closed) leaves
						// the highlights as they are.
						if (success == true) {
							RemoveHighlights(selected);
						}
					}));
				}
				else {
					RemoveHighlights(selected);
				}
			}
		}
		
		public void RemoveHighlights (List<NoteItemViewModel> highlights) {
			foreach (NoteItemViewModel item in highlights) {
				try {
					// Each deletion is tried on its own, so one failure is logged and the loop
					// goes on with the rest.
					item.Annotation.Delete();
				}
				catch (Exception e) {
					fLog.Error("Failed to remove a highlight");
					fLog.Error(e);
				}
			}
		}

		
		#region NOTIFY_HANDLERS:
		void OnHighlightRemoved (object sender, HighlightEventArgs mea) {
			// All three collection handlers rebuild the full list instead of patching a single
			// item.
			LoadList();			
		}

		void OnHighlightChanged (object sender, HighlightEventArgs mea) {
			LoadList();
		}

		void OnHighlightAdded (object sender, HighlightEventArgs mea) {
			LoadList();			
		}

		public void Handle (HighlighterEvent e) {
			// Resetting needs no rebuild. Every other status reloads the list.
			if (e.Status == HighlighterEvent.EventStatus.Resetting) {
				// we dont need to do anything in response to this message  		
				return;
			}
			// rebuild the list views:
			LoadList();
		}

		#endregion
		
		protected override void ApplySearchTerms() {
			LoadList();
			// Status depends on both the count and the search text, so it is notified after the
			// reload.
			NotifyOfPropertyChange(() => Status);
		}
		
		void LoadList() {
			try {
				// Cleared first so that a reload never duplicates items. If an exception occurs
				// part-way, the list is left partly filled and the error is only logged.
				ClearList();

				// Filtered before sorting, and only annotations whose Visible flag is set are
				// added.
				fCollection.Filter(SearchTerms);
				fCollection.Sort(NotesSortOrder);
				
				foreach (WAnnotation anno in fCollection.Annotations) {
					if (anno.Visible) {
						NoteItemViewModel item = IoC.Get<NoteItemViewModel>();
						// Init ignores an item that already has an annotation, so the container
						// must return a new instance on each call.
						item.Init(anno, SearchTerms);
						fNotes.Add(item);
					}
				}
			}
			catch (Exception ex) {
				fLog.Error(ex);
			}
		}

		void ClearList() {
			fNotes.Clear();
		}

		public void RefreshContextItems() {
			List<MenuItemViewModel> list = new List<MenuItemViewModel>();
			
			// Without a current item, the menu is replaced by an empty list.
			if (CurrentItem != null) {
				ReadOnlyCollection<NoteItemViewModel> selected = SelectedItems;
				// Multiple means more than one item has IsSelected set, independent of
				// CurrentItem.
				bool selectionIsMultiple = selected.Count > 1;
				
				// sorting by items (always possible)
				list.Add(new MenuItemViewModel(Properties.Resources.SortNotesByMenu));
				
				List<MenuItemViewModel> sorters = new List<MenuItemViewModel>();
				MenuItemViewModel sorter = new MenuItemViewModel(
					Properties.Resources.LastModifiedMenu, 
					delegate(object param) {
						SortByLastModified();
					})
				{
					// Checks the entry that matches the current sort, so exactly one of the four
					// sort entries is checked.
					IsChecked = this.NotesSortOrder == NotesSort.kLastModified,
				};
				sorters.Add(sorter);
				
				sorter = new MenuItemViewModel(
					Properties.Resources.BookOrderMenu, 
					delegate(object param) {
						SortByBookOrder();
					})
				{
					IsChecked = this.NotesSortOrder == NotesSort.kBookSequence,
				};
				sorters.Add(sorter);

				sorter = new MenuItemViewModel(
					Properties.Resources.MarkerMenu, 
					delegate(object param) {
						SortByHighlighter();
					})
				{
					IsChecked = this.NotesSortOrder == NotesSort.kHighlighter,
				};
				sorters.Add(sorter);

				sorter = new MenuItemViewModel(
					Properties.Resources.NoteMenu, 
					delegate(object param) {
						SortByNote();
					})
				{
					IsChecked = this.NotesSortOrder == NotesSort.kNote,
				};
				sorters.Add(sorter);

				// Element 0 is always the sort header added just above, so the four sort entries
				// become its submenu.
				list[0].Items = new ReadOnlyCollection<MenuItemViewModel>(sorters);

				string title;
				// Single selection only. A note on a subscribed annotation gives ViewNote, a note
				// on any other gives EditNote, and no note gives AddNoteToHighlight.
				if (!selectionIsMultiple) {
					if (CurrentItem.Annotation.NoteText.Length > 0) {
						title = CurrentItem.Annotation.IsSubscribed ? Properties.Resources.ViewNote : Properties.Resources.EditNote;
					}
					else {
						title = Properties.Resources.AddNoteToHighlight;
					}
					list.Add(new MenuItemViewModel(title, delegate(object param) {
						EditNote();
					}));
				}

				// separator

				list.Add(new MenuItemViewModel());
				
				// copy highlights and export highlights

				if (CopyHighlightsAllowed) {
					if (!selectionIsMultiple) {
						if (CurrentItem.Annotation.NoteText.Length > 0) {
							list.Add(new MenuItemViewModel(Properties.Resources.CopyHighlightWithNote, delegate(object param) {
								CopySelectedHighlights();
							}));
						}
						else {
							list.Add(new MenuItemViewModel(Properties.Resources.CopyHighlight, delegate(object param) {
								CopySelectedHighlights();
							}));
						}
					}
					else {
						list.Add(new MenuItemViewModel(Properties.Resources.CopySelectedHighlights, delegate(object param) {
							CopySelectedHighlights();
						}));
					}
					if (!selectionIsMultiple) {
						if (CurrentItem.Annotation.NoteText.Length > 0) {
							list.Add(new MenuItemViewModel(Properties.Resources.ExportHighlightWithNote, delegate(object param) {
								ExportSelectedHighlights();
							}));
						}
						else {
							list.Add(new MenuItemViewModel(Properties.Resources.ExportThisHighlight, delegate(object param) {
								ExportSelectedHighlights();
							})); 
						}
					}
					else {
						list.Add(new MenuItemViewModel(Properties.Resources.ExportSelectedHighlights, delegate(object param) {
							ExportSelectedHighlights();
						})); 
					}

					// Separator added only when the copy and export group is shown.
					list.Add(new MenuItemViewModel());
				}

				// change to a different highlighter

				bool havePrev = false;
				// A subscribed annotation is never offered a highlighter change.
				if (!selectionIsMultiple && !CurrentItem.Annotation.IsSubscribed) {
					list.Add(new MenuItemViewModel(Properties.Resources.ChangeToHighlighter));
					List<MenuItemViewModel> mwlist = new List<MenuItemViewModel>();
					foreach (WMarker marker in WMarker.GetMarkers()) {
						// Markers that are neither normal nor shared are left out of the submenu.
						if (marker.IsNormal || marker.IsShared) {
							ChangeHighlighterCommand changeHighlighter = new ChangeHighlighterCommand(CurrentItem.Annotation, marker.ID);
							Bitmap image;
							// The last argument of GetColorBox is true only for the current item's
							// own marker.
							if (CurrentItem.Annotation.Marker.ID.Equals(marker.ID)) {
								image = marker.GetColorBox(16, 0, 0, true) as Bitmap;
							} else {
								image = marker.GetColorBox(16, 0, 0, false) as Bitmap;
							}
							ImageSource mwimage = null;
							
							if (image != null) {
								mwimage = ImageConvert.BitmapToBitmapSource(image);
							}
							mwlist.Add(new MenuItemViewModel(marker.Label, changeHighlighter, mwimage));
						}
						// Every marker returned by GetMarkers is disposed, including those left
						// out of the menu.
						marker.Dispose();
					}
					// Attaches the submenu to the ChangeToHighlighter header, which at this point
					// is the last entry in the list.
					list[list.Count - 1].Items = new ReadOnlyCollection<MenuItemViewModel>(mwlist);
					havePrev = true;
				}
				if (selectionIsMultiple) {
					// The change is offered only when none of the selected annotations is
					// subscribed.
					bool allowChange = selected.Count > 0;
					foreach (NoteItemViewModel note in selected) {
						if (note.Annotation.IsSubscribed) {
							allowChange = false;
						}
					}
					if (allowChange) {
						list.Add(new MenuItemViewModel(Properties.Resources.ChangeToHighlighter));
						List<MenuItemViewModel> mwlist = new List<MenuItemViewModel>();
						foreach (WMarker marker in WMarker.GetMarkers()) {
							if (marker.IsNormal || marker.IsShared) {
								// A single command per marker carries every selected annotation,
								// so choosing it recolours them all.
								ChangeHighlighterCommand changeHighlighter = new ChangeHighlighterCommand(marker.ID);
								foreach (NoteItemViewModel note in selected) {
									changeHighlighter.AddAnnotation(note.Annotation);
								}
								Bitmap image = marker.GetColorBox(16, 0, 0, false) as Bitmap;
								ImageSource mwimage = null;
								
								if (image != null) {
									mwimage = ImageConvert.BitmapToBitmapSource(image);
								}
								mwlist.Add(new MenuItemViewModel(marker.Label, changeHighlighter, mwimage));
							}
							marker.Dispose();
						}
						list[list.Count - 1].Items = new ReadOnlyCollection<MenuItemViewModel>(mwlist);
						havePrev = true;
					}
				}
				if (!selectionIsMultiple) {
					// The label is formatted with the current marker's label, and the command is
					// given that marker's ID.
					list.Add(new MenuItemViewModel (string.Format(Properties.Resources.HideHighlighter, CurrentItem.Annotation.Marker.Label), new HideHighlighterCommand (CurrentItem.Annotation.Marker.ID)));
					havePrev = true;
				}

				// Separator added only if at least one highlighter entry was added above.
				if (havePrev) {
					// separator
					list.Add(new MenuItemViewModel());
				}

				// remove highlights and notes.

				string removeLabel;
				// Example: with 2 selected the label is RemoveSelectedHighlights. With one
				// note-bearing highlight it is RemoveHighlightAndNote.
				if (selectionIsMultiple) {
					removeLabel = Properties.Resources.RemoveSelectedHighlights;
				} else if (CurrentItem.Annotation.NoteText.Length > 0) {
					removeLabel = Properties.Resources.RemoveHighlightAndNote;
				} else {
					removeLabel = Properties.Resources.RemoveHighlight;
				}
				list.Add(new MenuItemViewModel (removeLabel, delegate(object param) {
					RemoveSelectedHighlights();
				}));
			}
			
			// Always replaced with a new collection, so the change notice fires even when the menu
			// is empty.
			ContextItems = new ReadOnlyCollection<MenuItemViewModel>(list);
		}
	}
}
