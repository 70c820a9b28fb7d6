using System.Collections;
using Bookshelf.Shell.ViewModels;

namespace Bookshelf.Shell.Events
{
	public class AssetItemChangedEvent
	{
		public AssetItemChangedEvent(AssetItemViewModel assetItemVM, bool isSearchSet, ArrayList filter)
		{
			AssetItemVM = assetItemVM;
			IsSearchSet = isSearchSet;
			Filter = filter;
		}

		public AssetItemViewModel AssetItemVM { get; private set; }
		public bool IsSearchSet { get; private set; }
		public ArrayList Filter { get; private set; }
	}

	public class SelectedCollectionChangedEvent
	{
		public SelectedCollectionChangedEvent(CollectionItemViewModel item)
		{
			Item = item;
		}

		public CollectionItemViewModel Item { get; private set; }
	}

	public class PickListStateEvent
	{
		public PickListStateEvent(PickListViewModel pickListViewModel, bool submitPending)
		{
			PickListViewModel = pickListViewModel;
			SubmitPending = submitPending;
		}

		public PickListViewModel PickListViewModel { get; private set; }
		public bool SubmitPending { get; private set; }
	}

	public class UpdateLicenseStatusEvent
	{
		public UpdateLicenseStatusEvent(UpdateLicenseViewModel viewModel, UpdateLicenseState state)
		{
			ViewModel = viewModel;
			State = state;
		}

		public UpdateLicenseViewModel ViewModel { get; private set; }
		public UpdateLicenseState State { get; private set; }
	}
}
