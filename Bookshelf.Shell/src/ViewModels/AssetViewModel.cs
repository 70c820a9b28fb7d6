/*
 * Coordinates a titles list and a details pane for assets. The two child view models are resolved
 * from the IoC container, and the instance subscribes to the event aggregator. Selecting an item,
 * directly or through an AssetItemChangedEvent, pushes it together with the current search and
 * filter state into the details pane. A ReleaseBookEvent for the selected asset clears both panes.
 */
namespace Bookshelf.Shell.ViewModels {
    using Bookshelf.Shell.Events;
    using Caliburn.Micro;

    public class AssetViewModel
        : PropertyChangedBase, IHandle<AssetItemChangedEvent>, IHandle, IHandle<ReleaseBookEvent> {

        private readonly IEventAggregator fEventAggregator;

        private readonly AssetDetailsViewModel fAssetDetailsViewModel;
        private readonly AssetTitlesViewModel fAssetTitlesViewModel;

        public AssetViewModel(IEventAggregator inEventAggregator) {
            // Both children come from the container rather than the constructor, so their lifetime
            // follows the container registration.
            fAssetDetailsViewModel = IoC.Get<AssetDetailsViewModel>();
            fAssetTitlesViewModel = IoC.Get<AssetTitlesViewModel>();

            fEventAggregator = inEventAggregator;
            // Subscribing registers this instance as a receiver of the two event types it
            // implements Handle for.
            fEventAggregator.Subscribe(this);
        }

        public AssetTitlesViewModel AssetTitles {
            get { return fAssetTitlesViewModel; }
        }

        public AssetDetailsViewModel AssetDetails {
            get { return fAssetDetailsViewModel; }
        }

        public void SetCurrentAsset(AssetItemViewModel ivm) {
            AssetTitles.CurrentItem = ivm;
            // The titles view is updated first, so the details pane receives its search and filter
            // state alongside the new item.
            AssetDetails.SetCurrentAsset(ivm, AssetTitles.SearchIsSet, AssetTitles.Filter);
        }

        public void FreeResources() {
            fAssetTitlesViewModel.FreeResources();
        }

        #region Implementation of IHandle<AssetItemChangedEvent>

        public void Handle(AssetItemChangedEvent evt) {
            AssetDetails.SetCurrentAsset(evt.AssetItemVM, evt.IsSearchSet, evt.Filter);
        }

        #endregion

        #region IHandle<ReleaseBookEvent> Members

        public void Handle(ReleaseBookEvent message) {
            // BaseURL equality with the released URL decides the match; a release for any other
            // asset leaves the selection untouched.
            if(AssetTitles.CurrentItem != null && AssetTitles.CurrentItem.Data.BaseURL.Equals(message.AssetUrl)) {
                AssetTitles.CurrentItem = null;
                AssetDetails.SetCurrentAsset(null, false, null);
            }
        }

        #endregion
    }
}
