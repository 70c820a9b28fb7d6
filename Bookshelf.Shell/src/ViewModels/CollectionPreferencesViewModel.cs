using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;

using Caliburn.Micro;

using Bookshelf.Base;
using Bookshelf.Shell.Events;

using Res = Bookshelf.Shell.Properties.Resources;

namespace Bookshelf.Shell.ViewModels
{
    public class CollectionPreferencesViewModel : PreferencePageViewModel
    {
        #region Fields

        private readonly ImageResource fImageResource;
        private readonly IEventAggregator fEventAggregator;

        ReadOnlyCollection<OptionViewModel<string>> fCollections;
        ReadOnlyCollection<OptionViewModel<int>> fDownloadHistoryOptions;
        OptionViewModel<int> fDownloadHistoryChoice;
        ReadOnlyCollection<OptionViewModel<int>> fRecentlyViewedOptions;
        OptionViewModel<int> fRecentlyViewedChoice;

        #endregion

        #region Constructors

        public CollectionPreferencesViewModel(WViewerPrefs prefs, ImageResource imageResource, IEventAggregator eventAggregator) : base(prefs)
        {
            fImageResource = imageResource;
            fEventAggregator = eventAggregator;

            Image = fImageResource.Bookshelf32;
            Label = Res.Collections;
        }

        #endregion

        #region Properties

        public ReadOnlyCollection<OptionViewModel<string>> Collections
        {
            get
            {
                if (fCollections == null)
                {
                    CreateCollectionItems();
                }
                return fCollections;
            }
        }

        public OptionViewModel<int> DownloadHistoryChoice
        {
            get
            {
                return fDownloadHistoryChoice;
            }
            set
            {
                if (value != null && value != fDownloadHistoryChoice)
                {
                    fDownloadHistoryChoice = value;
                    NotifyOfPropertyChange(() => DownloadHistoryChoice);
                    NotifyOfPropertyChange(() => DownloadHistoryText);
                }
            }
        }

        public string DownloadHistoryText
        {
            get
            {
                if (fDownloadHistoryChoice == null)
                {
                    return string.Empty;
                }
                return fDownloadHistoryChoice.DisplayName;
            }
        }

        public ReadOnlyCollection<OptionViewModel<int>> DownloadHistoryOptions
        {
            get
            {
                if (fDownloadHistoryOptions == null)
                {
                    CreateDownloadHistoryItems();
                }
                return fDownloadHistoryOptions;
            }
        }

        public OptionViewModel<int> RecentlyViewedChoice
        {
            get
            {
                return fRecentlyViewedChoice;
            }
            set
            {
                if (value != null && value != fRecentlyViewedChoice)
                {
                    fRecentlyViewedChoice = value;
                    NotifyOfPropertyChange(() => RecentlyViewedChoice);
                    NotifyOfPropertyChange(() => RecentlyViewedText);
                }
            }
        }

        public string RecentlyViewedText
        {
            get
            {
                if (fRecentlyViewedChoice == null)
                {
                    return string.Empty;
                }
                return fRecentlyViewedChoice.DisplayName;
            }
        }

        public ReadOnlyCollection<OptionViewModel<int>> RecentlyViewedOptions
        {
            get
            {
                if (fRecentlyViewedOptions == null)
                {
                    CreateRecentlyViewedItems();
                }
                return fRecentlyViewedOptions;
            }
        }

        #endregion

        #region Private methods

        void CreateCollectionItems()
        {
            var items = WNavTreeItem.HidableSourceItems().Items
                .Cast<WNavTreeItem>().Where(child => !child.IsSeparator)
                .Select(child => new OptionViewModel<string>(child.Title, fImageResource.GetImage(child.IconType, IconSize.Small), "collection_visibility." + child.Title)).ToList();

            fCollections = new ReadOnlyCollection<OptionViewModel<string>>(items);
        }

        void CreateDownloadHistoryItems()
        {
            var items = new List<OptionViewModel<int>>()
            {
                new OptionViewModel<int>(Res.OneDay, 1),
                new OptionViewModel<int>(Res.OneWeek, 7),
                new OptionViewModel<int>(Res.TwoWeeks, 14),
                new OptionViewModel<int>(Res.OneMonth, 30),
            };

            fDownloadHistoryOptions = new ReadOnlyCollection<OptionViewModel<int>>(items);
        }

        void CreateRecentlyViewedItems()
        {
            var items = new List<OptionViewModel<int>>()
            {
                 new OptionViewModel<int>(Res.Items5, 5),
                 new OptionViewModel<int>(Res.Items10, 10),
                 new OptionViewModel<int>(Res.Items15, 15),
                 new OptionViewModel<int>(Res.Items25, 25),
                 new OptionViewModel<int>(Res.Items50, 50),
                 new OptionViewModel<int>(Res.Items100, 100),
            };

            fRecentlyViewedOptions = new ReadOnlyCollection<OptionViewModel<int>>(items);
        }

        #endregion

        #region Overrides

        public override void Load()
        {
            base.Load();

            foreach (var item in Collections)
            {
                item.IsSelected = fPrefs.GetIntValue(item.GetValue(), 1) == 1;
            }

            int days = fPrefs.DownloadHistoryMaxDays;
            foreach (var item in DownloadHistoryOptions)
            {
                if (item.GetValue() == days)
                {
                    DownloadHistoryChoice = item;
                }
            }

           int recently = fPrefs.MaxRecentlyViewed ;
            foreach (var item in RecentlyViewedOptions)
            {
                if (item.GetValue() == recently)
                {
                    RecentlyViewedChoice = item;
                }
            }
        }

        public override void Save()
        {
            base.Save();

            bool collectionsVisibilityChanged = false;
            foreach (var item in Collections)
            {
                if (item.IsSelected)
                {
                    collectionsVisibilityChanged |= SetCollectionsPref(item.GetValue(), 1);
                }
                else
                {
                    collectionsVisibilityChanged |= SetCollectionsPref(item.GetValue(), 0);
                }
            }

            if (collectionsVisibilityChanged)
            {
                fEventAggregator.Publish(new CollectionVisibilityChangedEvent());
            }

            fPrefs.DownloadHistoryMaxDays = DownloadHistoryChoice.GetValue();
           fPrefs.MaxRecentlyViewed = RecentlyViewedChoice.GetValue();
        }

        bool SetCollectionsPref(string key, int val)
        {
            bool changed = false;

            if (fPrefs.GetIntValue(key, 1) != val)
            {
                fPrefs.SetValue(key, val);
                changed = true;
            }

            return changed;
        }

        #endregion
    }
}
