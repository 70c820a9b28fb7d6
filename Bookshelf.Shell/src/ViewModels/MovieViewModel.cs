/*
 * Caliburn screen that plays a movie or audio source taken either from a file reference or from a
 * URL. One of the two Init overloads sets the source and the window title, and Source, which the
 * view binds to, prefers a non-empty URL over the file path. A PersistState keyed "MovieWindow" is
 * created on first use and attached when the view is attached. Toolbar and caption visibility are
 * derived: ShowToolbar needs HasToolbar (a caption, or not audio-only), and ShowCaption needs
 * HasCaption, so the setters of the inputs raise notices for every property that depends on them.
 */
using System;
using Bookshelf.Core.Interfaces;
using Caliburn.Micro;

namespace Bookshelf.Shell.ViewModels {
	public class MovieViewModel : Screen {

		readonly Bookshelf.Core.Interfaces.ILogEx fLog;
		readonly Bookshelf.Core.Interfaces.IBrand fBrand;
		readonly ImageResource fImageResource;
		readonly Bookshelf.Base.WViewerPrefs fPrefs;

		/// <summary>
		/// Created lazily by the PersistState property.
		/// </summary>
		PersistState				fPersistState;

		bool						fShowToolbar;
		bool fAudioOnly;
		bool fShowCaption;
		bool fHasCaption;



		public MovieViewModel(
		Bookshelf.Core.Interfaces.ILogEx log,
		Bookshelf.Core.Interfaces.IBrand brand,
		ImageResource imageResource,
		Bookshelf.Base.WViewerPrefs prefs) {

			fLog = log;
			fBrand = brand;
			fImageResource = imageResource;
			fPrefs = prefs;

			// Stores the wish only. The getter still returns false whenever HasToolbar is false.
			ShowToolbar = true;
			HasCaption = false;
			ShowCaption = false;

			// PersistState is attached when the view is attached, not in the constructor, because
			// it needs the view instance.
			ViewAttached += OnViewAttached;
		}

		public void Init (Bookshelf.Base.WOFileRef inFileRef, string inTitle) {
			// Only the first call takes effect. The URL overload has no such guard and can be
			// called repeatedly.
			if (FileRef != null) {
				return;
			}

			// set local members

			FileRef = inFileRef;
			// For example, a null or empty title with a file "Trailer.mov" gives a window title
			// taken from FileNameNoExtension.
			DisplayName = string.IsNullOrEmpty(inTitle) ? inFileRef.FileNameNoExtension : inTitle;
		}

		public void Init (string url) {
			Url = url;
			if (url != null) {
				// For example, url "clip.mp4" gives "clip.mp4 - " followed by the brand name.
				DisplayName = url + " - " + fBrand.BrandName;
			}
			else {
				DisplayName = fBrand.BrandName;
			}
		}
		
		void OnViewAttached (object sender, ViewAttachedEventArgs e) {
			PersistState.AttachView(e.View, false);
		}
		
		public PersistState PersistState {
			get {
				// Built on first read, so both the view attachment and any other caller share a
				// single instance.
				return fPersistState ?? (fPersistState = new PersistState(fLog, fPrefs, "MovieWindow"));
			}
		}
		public Bookshelf.Base.IFigure Figure { get; private set; }

		public Bookshelf.Base.WOFileRef FileRef {
			get;
			private set;
		}

		public string Url {
			get;
			private set;
		}

		// this is what our view should bind to!
		public string Source {
			// Url wins whenever it is non-empty. Otherwise the file's full path is used, and the
			// result is an empty string when neither is set.
			get { return string.IsNullOrEmpty(Url) ? FileRef == null ? string.Empty : FileRef.FullPath : Url; }
		}

		public bool ShowToolbar { 
			get {
				// Example: AudioOnly true and HasCaption false give HasToolbar false, so this
				// returns false even though fShowToolbar is true.
				return((HasToolbar) && (fShowToolbar));
			}
			set {
				if (fShowToolbar != value) {
					fShowToolbar = value;
					NotifyOfPropertyChange(() => ShowToolbar);
				}
			}
		}
		public bool HasToolbar										{ get {return(HasCaption || !AudioOnly);}}

		public bool AudioOnly { 
			get {
				return fAudioOnly;
			}
			set {
				if (fAudioOnly != value) {
					fAudioOnly = value;
					NotifyOfPropertyChange(() => AudioOnly);
					// HasToolbar and ShowToolbar are computed from this value, so bindings to them
					// are refreshed too.
					NotifyOfPropertyChange(() => HasToolbar);
					NotifyOfPropertyChange(() => ShowToolbar);
				}
			}
		}
		public bool ShowCaption { 
			get {
				// A stored true stays hidden until HasCaption becomes true.
				if (!HasCaption) {
					return false;
				}
				return fShowCaption;
			}
			set {
				if (fShowCaption != value) {
					fShowCaption = value;
					NotifyOfPropertyChange(() => ShowCaption);
				}
			}
		}
		public bool HasCaption { 
			get {
				return fHasCaption;
			}
			set {
				if (fHasCaption != value) {
					fHasCaption = value;
					NotifyOfPropertyChange(() => HasCaption);
					// Every property computed from HasCaption is notified here, including the
					// toolbar pair and CanToggleCaption, which Caliburn uses to enable
					// ToggleCaption.
					NotifyOfPropertyChange(() => HasToolbar);
					NotifyOfPropertyChange(() => ShowToolbar);
					NotifyOfPropertyChange(() => ShowCaption);
					NotifyOfPropertyChange(() => CanToggleCaption);
				}
			}
		}



		public System.Windows.Media.ImageSource Icon {
			get {
				return fImageResource.GetIconForKind("quicktime", IconSize.Small);
			}
		}
		
		public bool CanToggleCaption {
			get { return HasCaption; }
		}
		
		public void ToggleCaption() {
			// Reads the gated getter, so with no caption it stores true, which then shows once
			// HasCaption is set.
			ShowCaption = !ShowCaption;
		}
		
		void OnBookRefReleasing(object sender, EventArgs e) {
			try {
				// A NotSupportedException from TryClose is swallowed so that releasing the book
				// does not fail.
				TryClose();
			}
			catch (NotSupportedException) {
			}
		}

		protected override void OnDeactivate (bool close) {
			base.OnDeactivate(close);
		}
	}
}
