/*
 * Shows a read-only list of activity entries in a window. When the view attaches, the window's
 * saved state is hooked to it, the title is set, the list is filled from the shared activity list,
 * and that list is then watched for changes. Each change rebuilds the whole list, and closing the
 * screen stops the watching.
 */
using System;
using Caliburn.Micro;
using Bookshelf.Base;
using Bookshelf.Core.Interfaces;
using System.Windows;
using System.Collections.ObjectModel;

namespace Bookshelf.Shell.ViewModels {
    public class ActivityListViewModel : Screen
    {
        readonly ILogEx fLog;
        readonly WViewerPrefs fPrefs;
        readonly WActivityList fActivityList;
        ObservableCollection<ActivityItemViewModel> fItems = null;
        PersistState fPersistState = null;
        
        public ActivityListViewModel(ILogEx log, WViewerPrefs prefs, WActivityList activityList)
        {
            fLog = log;
            fPrefs = prefs;
            fActivityList = activityList;

            // Setup waits until a view exists, because AttachView is handed that view.
            this.ViewAttached += OnViewAttached;
        }

        void OnViewAttached(object sender, ViewAttachedEventArgs e)
        {
            PersistState.AttachView(e.View, true);
            DisplayName = Bookshelf.Shell.Properties.Resources.ActivityTitle;
            LoadList();
            fActivityList.ActivityListChanged += OnActivityListChanged;
        }

        protected override void OnDeactivate(bool close)
        {
            base.OnDeactivate(close);
            if (close)
            {
                // Unsubscribing only on a real close, not on plain deactivation, keeps the list
                // updating while the screen is merely hidden.
                fActivityList.ActivityListChanged -= OnActivityListChanged;
            }
        }

        public PersistState PersistState
        {
            get
            {
                // Created lazily on first access, under the fixed key the window state is stored
                // with.
                if (fPersistState == null)
                    fPersistState = new PersistState(fLog, fPrefs, "BookshelfActivityWindow");
                return fPersistState;
            }
        }

        public ObservableCollection<ActivityItemViewModel> Items
        {
            get
            {
                if(fItems == null)
                    fItems = new ObservableCollection<ActivityItemViewModel>();
                return fItems;
            }
        }

        void OnActivityListChanged(object sender, EventArgs e)
        {
            LoadList();
        }

        void LoadList()
        {
            // Clears and refills rather than merging, so removed source entries disappear and row
            // order follows the source list.
            Items.Clear();
            foreach (WActivityInfo info in fActivityList.ActivityInfoList)
            {
                ActivityItemViewModel item = new ActivityItemViewModel()
                {
                    Timestamp = info.Timestamp,
                    Description = info.Desc
                };
                // An empty message leaves the status as is; otherwise it is appended, e.g. status
                // "Done" with message "3 files" shows "Done - 3 files".
                if (info.Message.Equals(string.Empty))
                {
                    item.Status = info.Status;
                }
                else
                {
                    item.Status = info.Status + " - " + info.Message;
                }
                Items.Add(item);
            }
        }
    }
}
