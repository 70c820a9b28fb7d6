/*
 * Dialog model shown before a highlighter is removed. It warns how many highlights the marker
 * holds and offers the other normal or shared highlighters as targets. The constructor builds the
 * warning label and the target list, then waits for ViewAttached to attach window-state
 * persistence and set the title. TransferHighlights moves the highlights and closes; Accept closes
 * without moving anything.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using Bookshelf.Base;
using Bookshelf.Core.Interfaces;

using Caliburn.Micro;

namespace Bookshelf.Shell.ViewModels
{
    /// <summary>
    /// Manages data for the RemoveHighlighterDialog.
    /// </summary>
    public class RemoveHighlighterViewModel : Screen
    {
        private readonly ILogEx             fLog;
        private readonly WViewerPrefs       fPrefs;
        private readonly WMarker            fMarker;
        private          PersistState       fPersistState;
        private          HighlighterViewModel fHighlightChoice;

        /// <summary>
        /// RemoveHighlighterViewModel constructor.
        /// </summary>
        /// <param name="log">A reference to the global logger.</param>
        /// <param name="prefs">A reference to the shelf user preferences object.</param>
        /// <param name="marker">The highlighter state to be removed.</param>
        public RemoveHighlighterViewModel(ILogEx log, WViewerPrefs prefs, WMarker marker)
        {
            fLog    = log;
            fPrefs  = prefs;
            fMarker = marker;

            // Labels longer than 20 characters are cut to their first 18 and shown with the first
            // format. A 25-character label shows 18 characters; a 20-character label is shown
            // whole with the second format.
            if (marker.Label.Length > 20)
            {
                Label = string.Format(Properties.Resources.RemoveHighlighterWarningLabel1, marker.HighlightCount, marker.Label.Substring(0, 18));
            }
            else
            {
                Label = string.Format(Properties.Resources.RemoveHighlighterWarningLabel2, marker.HighlightCount, marker.Label);
            }

            // The marker being removed is excluded from the target list by its ID.
            LoadHighlighterList(marker.ID);
            ViewAttached += OnViewAttached;
        }

        private void OnViewAttached(object sender, ViewAttachedEventArgs e)
        {
            // The first access creates the PersistState under the key "RemoveHighlighterDialog",
            // which ties the stored window state to this dialog.
            PersistState.AttachView(e.View, false);
            DisplayName =  Properties.Resources.RemoveHighlighterWarningTitle;
        }

        #region Properties

        /// <summary>
        /// Accessor to manage storing/restoring UI window state between sessions.
        /// </summary>
        public PersistState PersistState
        {
            get
            {
                return fPersistState ?? (fPersistState = new PersistState(fLog, fPrefs, "RemoveHighlighterDialog"));
            }
        }

        public string Label { get; set; }
        public ReadOnlyCollection<HighlighterViewModel> Highlighters { get; set; }

        public HighlighterViewModel HighlighterChoice
        {
            get { return fHighlightChoice; }
            set{
                // Null is ignored, so a binding cannot clear an existing choice.
                // HighlighterChoiceText is notified as well because it derives from the choice.
                if (value != null && value != fHighlightChoice)
                {
                    fHighlightChoice = value;
                    NotifyOfPropertyChange(() => HighlighterChoice);
                    NotifyOfPropertyChange(() => HighlighterChoiceText);
                }
            }
        }

        public string HighlighterChoiceText
        {
            get
            {
                if (fHighlightChoice != null)
                {
                    return fHighlightChoice.Label;
                }
                return string.Empty;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Close the dialog without completing the migration.
        /// </summary>
        public void Accept()
        {
            try
            {
                // Closes with a true result but migrates nothing; a NotSupportedException from
                // TryClose is caught and ignored.
                TryClose(true);
            }
            catch (NotSupportedException nse)
            {
            }
        }

        /// <summary>
        /// Migrate highlights for <see cref="fMarker"/> to the highlighter chosen by the user.
        /// </summary>
        public void TransferHighlights()
        {
            // With no choice, which happens when no other highlighter qualified, the highlights go
            // to WMarker.ActiveMarker. That marker is disposed right after the migration; a chosen
            // highlighter stays owned by its view model.
            if (HighlighterChoice != null)
            {
                fMarker.MigrateHighlights(HighlighterChoice.Highlighter);
            }
            else
            {
                var active = WMarker.ActiveMarker;
                fMarker.MigrateHighlights(active);
                active.Dispose();
            }

            try
            {
                TryClose(true);
            }
            catch (NotSupportedException nse)
            {
            }
        }

        /// <summary>
        /// Markers that qualify are wrapped in view models; every other marker, including the
        /// excluded one, is disposed at once. The first entry is preselected. With an empty list,
        /// the null assignment is ignored, so the choice stays null.
        /// </summary>
        private void LoadHighlighterList(string excludeId)
        {
            var tmp = new List<HighlighterViewModel>();

            foreach (WMarker wMarker in WMarker.GetMarkers())
            {
                if (wMarker.IsNormal || wMarker.IsShared)
                {
                    if (!excludeId.Equals(wMarker.ID))
                    {
                        tmp.Add(new HighlighterViewModel(wMarker));
                        continue;
                    }
                }
                wMarker.Dispose();
            }

            Highlighters = new ReadOnlyCollection<HighlighterViewModel>(tmp);
            HighlighterChoice = tmp.Count > 0 ? tmp[0] : null;
        }

        #endregion
    }
}
