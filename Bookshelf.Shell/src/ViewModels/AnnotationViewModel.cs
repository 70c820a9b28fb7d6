/*
 * Backs a notes window for one annotation. Init stores the annotation once and subscribes to
 * highlighter and highlight events. From then on, those events either refresh the tinted color or
 * close the window when its marker or highlight goes away. Before Init runs, and after the
 * annotation is dropped, every handler does nothing and the properties return fallback values.
 * Note edits are trimmed and written straight into the stored annotation.
 */
using System;
using JalreRio.Core;
using Bookshelf.Base;
using Bookshelf.Core.Interfaces;
using System.Windows.Media;
using Caliburn.Micro;
using Bookshelf.Shell.Events;

namespace Bookshelf.Shell.ViewModels {
    public class AnnotationViewModel : Screen, IHandle<HighlighterEvent>, IHandle<HighlightEvent>
    {
        readonly IEventAggregator fEventAggregator = null;
        /// <summary>
        /// ID of the marker the annotation is using, kept so a later Removed event can be matched
        /// against it.
        /// </summary>
        string fMarkerId;

        public AnnotationViewModel(IEventAggregator eventAggregator)
        {
            fEventAggregator = eventAggregator;
        }

        public void Init(WAnnotation a)
        {
            // Later calls are ignored, so the first annotation passed in stays for the life of the
            // screen.
            if (Annotation != null)
                return;
            Annotation = new WAnnotation(a);
            fMarkerId = Annotation.Marker.ID;
            DisplayName = Bookshelf.Shell.Properties.Resources.Notes;
            // Subscribing after Annotation and fMarkerId are set means that any handler passing
            // the null check finds both ready.
            fEventAggregator.Subscribe(this);
        }

        public void Handle(HighlighterEvent e)
        {
            if (Annotation == null)
                return;
            switch (e.Status)
            {
                case HighlighterStatus.Removed:
                    NotifyOfPropertyChange(() => HighlightColor);
                    // Closes when the removed marker is the one in use or the annotation no longer
                    // has a valid marker. Clearing Annotation first turns later events into
                    // no-ops. Otherwise a different marker went away, and the stored ID is reread
                    // from the annotation.
                    if (fMarkerId.Equals(e.Id) || !Annotation.MarkerValid)
                    {
                        Annotation = null;
                        SafeTryClose();
                    }
                    else
                    {
                        fMarkerId = Annotation.Marker.ID;
                    }
                    break;
                case HighlighterStatus.Changed:
                    NotifyOfPropertyChange(() => HighlightColor);
                    break;
            }
        }

        public void Handle(HighlightEvent e)
        {
            if (Annotation == null)
                return;
            switch (e.Status)
            {
                case HighlightStatus.Removed:
                    // Only removal of this very annotation closes the window; removal of other
                    // highlights is ignored.
                    if (Annotation.ID.Equals(e.Id))
                    {
                        SafeTryClose();
                    }
                    break;
                case HighlightStatus.Changed:
                    NotifyOfPropertyChange(() => HighlightColor);
                    break;
            }
        }

        public string NoteText
        {
            get
            {
                if (Annotation != null)
                    return Annotation.NoteText;
                return string.Empty;
            }
            set
            {
                // A null value or a missing annotation is ignored. Otherwise the trimmed text is
                // written only when it differs, e.g. "  hi " over a stored "hi" writes nothing.
                if (value == null || Annotation == null)
                    return;
                string s = value.Trim();
                if (!s.Equals(Annotation.NoteText))
                {
                    Annotation.NoteText = s;
                }
            }
        }

        public bool IsOwner
        {
            get
            {
                // With no annotation, both IsOwner and IsSubscribed are true; otherwise they are
                // opposites.
                return Annotation == null || !Annotation.IsSubscribed;
            }
        }

        public bool IsSubscribed
        {
            get
            {
                return Annotation == null || Annotation.IsSubscribed;
            }
        }

        public Color HighlightColor
        {
            get
            {
                if (Annotation == null)
                    return Colors.White;
                // Builds an opaque color from the annotation's R, G and B parts, each cast to a
                // byte, and passes it to ChangeLightness with 0.9; without an annotation the color
                // is white.
                return ColorUtil.ChangeLightness(Color.FromArgb(255,
                    (Byte)Annotation.HighlightColor.R,
                    (Byte)Annotation.HighlightColor.G,
                    (Byte)Annotation.HighlightColor.B),
                0.9);
            }
        }

        public WAnnotation Annotation
        {
            get;
            private set;
        }

        public void Cancel()
        {
            SafeTryClose();
        }

        /// <summary>
        /// A NotSupportedException from TryClose is swallowed, leaving the window open instead of
        /// failing the caller.
        /// </summary>
        void SafeTryClose()
        {
            try
            {
                TryClose();
            }
            catch (NotSupportedException)
            {
            }
        }
    }
}
