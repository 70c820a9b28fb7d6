/*
 * Runs the preferences dialog as a Caliburn.Micro screen that lists preference pages and tracks
 * which one is shown. The page list is built the first time Categories is read, from the container
 * in a fixed order, and each page loads its values then. Save closes the window, then asks every
 * page to save and writes the preferences. Window state is kept through a PersistState stored
 * under its own key and attached when the view is attached.
 */
using System;
using System.Collections.Generic;
using Bookshelf.Base;
using Bookshelf.Core.Interfaces;
using Caliburn.Micro;

namespace Bookshelf.Shell.ViewModels
{
    public class PreferencesViewModel : Screen
    {
        private readonly ILogEx fLog;
        private readonly WViewerPrefs fPrefs;
        private List<PreferencePageViewModel> fCategories;
        private int fPageIndex;

        /// <summary>
        /// Created on the first read of PersistState.
        /// </summary>
        private PersistState fPersistState;

        public PreferencesViewModel(ILogEx log, WViewerPrefs prefs)
        {
            fLog = log;
            fPrefs = prefs;
            this.fPageIndex = 0;

            this.ViewAttached += this.OnViewAttached;
        }

        /// <summary>
        /// Attaches the persisted state to the new view and sets the title from resources.
        /// </summary>
        void OnViewAttached(object sender, ViewAttachedEventArgs e)
        {
            this.PersistState.AttachView(e.View, false);
            this.DisplayName = Properties.Resources.Preferences;
        }

        public PersistState PersistState
        {
            get { return fPersistState ?? (fPersistState = new PersistState(fLog, fPrefs, "PreferencesDialog")); }
        }

        /// <summary>
        /// The first read creates all six pages and calls Load on each. Later reads return the same
        /// list, so pages load once per dialog instance.
        /// </summary>
        public List<PreferencePageViewModel> Categories
        {
            get
            {
            if (fCategories != null) return fCategories;

            fCategories = new List<PreferencePageViewModel>
                                  {
                                      IoC.Get<GeneralPreferencesViewModel>(),
                                      IoC.Get<ColorPreferencesViewModel>(),
                                      IoC.Get<CollectionPreferencesViewModel>(),
                                      IoC.Get<ReferencePreferencesViewModel>(),
                                      IoC.Get<FriendsPreferencesViewModel>(),
                                      IoC.Get<LanguagePreferencesViewModel>()
                                  };

            foreach(PreferencePageViewModel vm in fCategories)
            {
                vm.Load();
            }
            return fCategories;
            }
        }

        /// <summary>
        /// Null until Categories has been read once, since only that getter fills the list.
        /// </summary>
        public PreferencePageViewModel CurrentPage
        {
            get
            {
                return (fCategories != null) ? fCategories[fPageIndex] : null;
            }
        }

        public int PageIndex
        {
            get { return fPageIndex; }
            // Also raises CurrentPage, which is derived from the index.
            set
            {
                if (value != fPageIndex)
                {
                    fPageIndex = value;
                    NotifyOfPropertyChange(() => PageIndex);
                    NotifyOfPropertyChange(() => CurrentPage);
                }
            }
        }

        /// <summary>
        /// Closing is attempted first, and a NotSupportedException from TryClose is ignored so
        /// saving still goes ahead. Each page then saves its fields, and the preferences are
        /// written after every page.
        /// </summary>
        public void Save()
        {
            // We'll close the prefs window first, to make sure the save/apply happens while
            // we're watching.
            try
            {
                TryClose();
            }
            catch(NotSupportedException) { }

            // Give the VMs a chance to pick stuff off of themselves before saving
            foreach (PreferencePageViewModel vm in fCategories)
            {
                vm.Save();
                fPrefs.Save();
            }
        }

        public void SetToFriendsPage()
        {
            // Index 4 is FriendsPreferencesViewModel in the order Categories builds its list.
            this.PageIndex = 4; // 4 = friends prefs category
        }
    }
}
