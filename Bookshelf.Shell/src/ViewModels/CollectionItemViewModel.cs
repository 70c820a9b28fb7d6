/*
 * Backs one node of the collections navigation tree, built from a WNavTreeItem through Init and
 * filled with child nodes from IoC in LoadChildren. Highlighter items, highlighter groups and
 * locally added categories subscribe to the event aggregator. Highlighter changes then refresh the
 * node's colour swatch, opacity and automation title. Changes to locally added collections refresh
 * Empty. Opacity drops to 0.5 for a hidden highlighter, or for a group with no visible
 * highlighter.
 */
using System.Windows;
using System.Drawing;
using Autofac;
using Bookshelf.Base;
using Bookshelf.Core;
using JalreRio.Core;
using Bookshelf.Core.Interfaces;
using Bookshelf.Shell.Events;
using System.Windows.Media.Imaging;
using Bookshelf.Shell.Properties;
using Caliburn.Micro;
using System;

namespace Bookshelf.Shell.ViewModels {
	public class CollectionItemViewModel : NavTreeItemViewModel, IHandle<HighlighterEvent>, IHandle<CollectionChangedEvent> {
		//Fields
		private readonly IEventAggregator fEventAggregator;
		private bool fIsInEditMode;
		private string fAutomationTitle;
		/// <summary>
		/// Starts fully opaque; GetOpacity lowers it to 0.5.
		/// </summary>
		private float fOpacity;


		//Constructors
		public CollectionItemViewModel( ILogEx log, ImageResource imageResource, IEventAggregator eventAggregator )
			: base( log, imageResource ) {
			fEventAggregator = eventAggregator;
			fOpacity = 1.0f;
		}


		public override void Init( WNavTreeItem item ) {
			Init( item, null );
		}


		public override void Init( WNavTreeItem item, NavTreeItemViewModel parent ) {
			base.Init( item, parent );
			fIsInEditMode = false;
			// Other node kinds never subscribe, so they receive neither highlighter nor
			// collection-change messages.
			if ( item.IsMarkerItem || item.IsMarkerGroupCategory || item.IsLocallyAddedCategory ) {
				fEventAggregator.Subscribe( this );
				Opacity = GetOpacity();
			}
			AllowDrop = Data.IsManageableCollection;
		}


		//Properties
		public bool Empty => Data.IsEmpty();


		/// <summary>
		/// Matches on the localized display title, not on any identifier.
		/// </summary>
		public bool IsWelcomeCollection => Title.Equals( Resources.Welcome );


		public bool IsLocallyAddedCollection => Data.IsLocallyAddedCategory;


		public bool IsInEditMode {
			get { return fIsInEditMode; } 
			set {
				if ( value == fIsInEditMode ) {
					return;
				}
				fIsInEditMode = value;
				NotifyOfPropertyChange( () => IsInEditMode );
			}
		}


		public override string AutomationTitle {
			get {
				// Rebuilt on every read, so it reflects the current title and marker.
				SetAutomationTitle();
				return fAutomationTitle;
			}
		}


	    public float Opacity {
		    get { return fOpacity; }
		    set {
			    if (fOpacity == value) {
				    return;
			    }
			    fOpacity = value;
			    NotifyOfPropertyChange(() => Opacity);
		    }
	    }
	    //Event handlers
		public override void LoadChildren() {
			try {
				// Children are cleared only when Data has children; otherwise any existing
				// children remain. Each child gets this node as its parent.
				if ( Data.HasChildren ) {
					Children.Clear();
					foreach ( WNavTreeItem childItem in Data.Items ) {
						CollectionItemViewModel childItemViewModel = IoC.Get<CollectionItemViewModel>();
						childItemViewModel.Init( childItem, this );
						Children.Add( childItemViewModel );
					}
				}
			} catch ( Exception e ) {
				// An exception is logged and swallowed, leaving any children added before the
				// failure in place.
				fLog.Error( e );
			}
		}


		protected override void LoadImage() {
			if ( Data.IsMarkerItem ) {
				Image = GetHighlighterImage();
			} else {
				base.LoadImage();
			}
		}


		//Implementation
		private void SetAutomationTitle() {
			if ( Data.IsMarkerItem ) {
				fAutomationTitle = Title + ", " + Resources.HighlighterLabel;
			} else {
				fAutomationTitle = Title;
			}
		}


		public void Handle( HighlighterEvent message ) {
			// Only the Changed status is acted on.
			if ( message.Status != HighlighterStatus.Changed ) {
				return;
			}
			WMarker markerFromEvent = message.Highlighter;
			if ( markerFromEvent != null ) {
				// Only the node whose marker ID matches refreshes its image, opacity and title. A
				// group node recomputes its opacity from its children for any changed highlighter.
				if ( Data.Marker != null && markerFromEvent.ID == Data.Marker.ID ) {
					Image = GetHighlighterImage();
					Opacity = GetOpacity();
					SetAutomationTitle();
					NotifyOfPropertyChange( () => AutomationTitle );
				} else if ( Data.IsMarkerGroupCategory ) {
					Opacity = GetOpacity();
				}
			}
		}


		public void Handle( CollectionChangedEvent message ) {
			if ( message.Item.IsLocallyAddedCategory && Data.IsLocallyAddedCategory ) {
				NotifyOfPropertyChange( () => Empty );
			}
		}


		/// <summary>
		/// Returns null when there is no marker or the swatch is not a Bitmap; the swatch is
		/// requested at 16 by 16.
		/// </summary>
		private BitmapSource GetHighlighterImage() {
			BitmapSource image = null;
			WMarker marker = Data.Marker;
			if ( marker != null ) {
				Bitmap bitmap = marker.GetColorBox( 16, 16, 0, 0 ) as Bitmap;
				if ( bitmap != null ) {
					image = ImageConvert.BitmapToBitmapSource( bitmap );
				}
			}
			return image;
		}


		/// <summary>
		/// For example, a group whose three highlighters are all hidden gets 0.5. A group with one
		/// visible highlighter gets 1.0, and an empty group gets 0.5.
		/// </summary>
		private float GetOpacity() {
			WMarker marker = Data.Marker;
			if ( marker != null ) {
				if ( !marker.Visible ) {
					return 0.5f;
				}
				return 1.0f;
			}
			if ( Data.IsMarkerGroupCategory ) {
				foreach ( WNavTreeItem childItem in Data.Items ) {
					if( childItem.Marker != null && childItem.Marker.Visible ) {
						return 1.0f;
					}
				}
				return 0.5f;
			}
			return 1.0f;
		}
	}
}
