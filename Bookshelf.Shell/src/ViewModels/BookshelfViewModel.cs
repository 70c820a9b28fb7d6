/*
 * Runs the main bookshelf window. It decides which child view model is shown as ActiveViewModel,
 * keeps a fallback model in fDefaultViewModel for the welcome and register pages, and exposes the
 * store visibility and the can-toggle flags to the view. Messages about pick lists, license
 * status, redeem codes, locations and web views reassign that fallback and call SetActive.
 * SetActive swaps in the unlicensed or landing model depending on license and machine
 * registration. Child models come from IoC in the constructor. PersistState is created lazily and
 * shared with the collections, titles and details models once the view attaches.
 */
using Autofac;
using Caliburn.Micro;
using System;
using System.Collections.Generic;
using Bookshelf.Base;
using Bookshelf.Core.Interfaces;
using Bookshelf.Shell.Events;
using Bookshelf.Shell.Views;

namespace Bookshelf.Shell.ViewModels {
	public class BookshelfViewModel : Screen, IHandle<PickListStateEvent>,
	                                  IHandle<UpdateLicenseStatusEvent>, IHandle<RedeemCodeEvent>,
	                                  IHandle<SelectedCollectionChangedEvent>,
	                                  IHandle<CollectionsChangedEvent>, IHandle<LocationsChangedEvent>,
	                                  IHandle<ShowWebViewEvent> {
		//Fields
		private readonly ILogEx fLog;
		private readonly IBrand fBrand;
		private readonly IEventAggregator fEventAggregator;
		private readonly LicenseService fLicenseService;
		private readonly WAssetManager fAssetManager;
		private readonly WViewerPrefs fPrefs;
		private readonly AssetViewModel fAssetViewModel;
		private readonly LocationsViewModel fLocationsViewModel;
		private readonly RedeemCodeViewModel fRedeemCodeViewModel;
		private readonly UnlicensedViewModel fUnlicensedViewModel;
		/// <summary>
		/// Set only when a LocationsChangedEvent arrives, so it stays null until then.
		/// </summary>
		private WebViewModel fLandingViewModel;
		private WebViewModel fRegistrationViewModel;
		private readonly WBookshelfServices fServices;
		/// <summary>
		/// The model shown by SetModelForWelcome and SetModelForRegister; the event handlers
		/// reassign it, and so does SetActive when it redirects.
		/// </summary>
		private PropertyChangedBase fDefaultViewModel;
		private bool fShowStore;
		private PersistState fPersistState;
		private List<string> fRegions;


		//Constructors
		public BookshelfViewModel( ILogEx log, IBrand brand, IEventAggregator eventAggregator,
		                           LicenseService licenseService, WAssetManager assetManager, WViewerPrefs prefs,
		                           WBookshelfServices services ) {
			fLog = log;
			fBrand = brand;
			fEventAggregator = eventAggregator;
			fLicenseService = licenseService;
			fAssetManager = assetManager;
			fPrefs = prefs;
			fServices = services;
			fAssetViewModel = IoC.Get<AssetViewModel>();
			Collections = IoC.Get<CollectionsViewModel>();
			CopyContent = IoC.Get<CopyContentViewModel>();
			fLocationsViewModel = IoC.Get<LocationsViewModel>();
			fRedeemCodeViewModel = IoC.Get<RedeemCodeViewModel>();
			fUnlicensedViewModel = IoC.Get<UnlicensedViewModel>();
			fRedeemCodeViewModel.Done += OnRedeemCodeDone;
			// Recomputed only when a license update reports Finished.
			ShowStore = fLicenseService.Licensed && fAssetManager.ShowStore;
			fDefaultViewModel = fUnlicensedViewModel;
			// If the user is already licensed and registered, SetActive redirects to the landing
			// model, which is still null at this point.
			SetActive( fUnlicensedViewModel );
			// Registers this instance for every IHandle message type declared on the class.
			fEventAggregator.Subscribe( this );
			ViewAttached += OnViewAttached;
			// Relays child property changes so the bound guard CanToggleAssetTitlesView is
			// re-evaluated; the literal names must match the child property names.
			fAssetViewModel.AssetTitles.PropertyChanged += ( sender, args ) => {
				if ( args.PropertyName.Equals( "CanClearSearch" ) || args.PropertyName.Equals( "CoverViewEnabled" ) ) {
					NotifyOfPropertyChange( () => CanToggleAssetTitlesView );
				}
			};
			Collections.PropertyChanged += ( sender, args ) => {
				if ( args.PropertyName.Equals( "IsAssetCollectionSelected" ) ) {
					NotifyOfPropertyChange( () => CanToggleAssetTitlesView );
				}
			};
		}


		//Event handlers
		private void OnViewAttached( object sender, ViewAttachedEventArgs e ) {
			DisplayName = fBrand.BrandName;
			// The shared PersistState instance, named BookshelfWindow, is handed to the child
			// models so they persist through it too.
			PersistState.AttachView( e.View, true );
			Collections.PersistState = PersistState;
			fAssetViewModel.AssetTitles.PersistState = PersistState;
			fAssetViewModel.AssetDetails.PersistState = PersistState;
		}


		protected override void OnViewLoaded( object view ) {
			base.OnViewLoaded( view );
			fEventAggregator.Publish( new BookshelfInitializedEvent() );
		}


		//Properties
		public PersistState PersistState => fPersistState ?? ( fPersistState = new PersistState( fLog, fPrefs, "BookshelfWindow" ) );
		public bool CanToggleAssetDetailView => Collections.IsAssetCollectionSelected;


		public void ToggleAssetDetailView() {
			AssetDetails.IsVisible = !AssetDetails.IsVisible;
		}


		/// <summary>
		/// Search results block the toggle: while CanClearSearch is true this stays false, even
		/// with an asset collection selected and cover view enabled.
		/// </summary>
		public bool CanToggleAssetTitlesView => Collections.IsAssetCollectionSelected && AssetTitles.CoverViewEnabled && !AssetTitles.CanClearSearch;


		public void ToggleAssetTitlesView() {
			AssetTitles.IsListView = !AssetTitles.IsListView;
		}


		public bool CanUpdateLicense => fLicenseService.LicenseExists;


		public void UpdateLicense() {
			// The license update request is published wrapped in a PickListCheckEvent rather than
			// on its own.
			fEventAggregator.Publish( new PickListCheckEvent( new UpdateLicenseEvent( true ) ) );
		}


		public List<string> Regions => fRegions ?? ( fRegions = new List<string>() { "Collections", "MainList", "MainCover", "Secondary" } );
		public CollectionsViewModel Collections { get; private set; }
		public CopyContentViewModel CopyContent { get; private set; }
		public PropertyChangedBase ActiveViewModel { get; private set; }
		public AssetTitlesViewModel AssetTitles => fAssetViewModel.AssetTitles;
		public AssetDetailsViewModel AssetDetails => fAssetViewModel.AssetDetails;
		/// <summary>
		/// SetActive raises the change notification for this whenever the active model changes.
		/// </summary>
		public bool CanSearch => ActiveViewModel == fAssetViewModel;


		public bool ShowStore {
			get { return fShowStore; }
			private set {
				if ( value != fShowStore ) {
					fShowStore = value;
					NotifyOfPropertyChange( () => ShowStore );
				}
			}
		}


		public bool DebugEnabled => fPrefs.BookshelfDebug;
		public string ShowStoreMenuLabel => fBrand.ShowStoreMenuLabel;
		public string StoreButtonLabel => fBrand.StoreButtonLabel;


		public void Handle( UpdateLicenseStatusEvent message ) {
			// After an update that leaves the user unlicensed, the view falls back to the download
			// collection.
			if ( message.State == UpdateLicenseState.Updated && !fLicenseService.Licensed ) {
				Collections.SelectDownloadCollection();
			}
			if ( message.State == UpdateLicenseState.Finished ) {
				ShowStore = fLicenseService.Licensed && fAssetManager.ShowStore;
			}
			// CanUpdateLicense is refreshed for every state, not only Finished.
			NotifyOfPropertyChange( () => CanUpdateLicense );
		}


		public void Handle( PickListStateEvent message ) {
			// With a submission pending, the pick-list model becomes the fallback but is shown
			// only if it has a pick list. Otherwise the landing model becomes the fallback, and
			// assets with the download collection are shown.
			if ( message.SubmitPending ) {
				fDefaultViewModel = message.PickListViewModel;
				if ( message.PickListViewModel.HasPickList ) {
					SetActive( fDefaultViewModel );
				}
				Collections.SelectWelcomeCollection();
			} else {
				fDefaultViewModel = fLandingViewModel;
				SetActive( fAssetViewModel );
				Collections.SelectDownloadCollection();
			}
		}


		public void Handle( CollectionsChangedEvent message ) {
			Collections.Reset();
		}


		public void Handle( RedeemCodeEvent message ) {
			fDefaultViewModel = fRedeemCodeViewModel;
			SetActive( fDefaultViewModel );
			Collections.SelectWelcomeCollection();
		}


		public void Handle( LocationsChangedEvent message ) {
			// A fresh instance replaces the old one. If the old landing model is active, it stays
			// on screen until the next SetActive call.
			fLandingViewModel = new WebViewModel( WebAddress.Landing );
			fDefaultViewModel = fLandingViewModel;
		}


		public void Handle( ShowWebViewEvent message ) {
			// A request for the landing page while unlicensed or unregistered shows the unlicensed
			// model instead.
			if ( message.URL.Equals( WebAddress.Landing ) ) {
				if ( !fLicenseService.Licensed || !fLicenseService.MachineRegistered ) {
					fDefaultViewModel = fUnlicensedViewModel;
					SetActive( fDefaultViewModel );
					return;
				}
			}
			// A new WebViewModel is built on every call, so SetActive sees a different reference
			// and raises its notifications.
			SetActive( new WebViewModel( fServices, message.URL, message.RequiresRedirect, message.SupportBackButton, message.ContentType ) );
		}


		public void Handle( SelectedCollectionChangedEvent message ) {
			NotifyOfPropertyChange( () => CanToggleAssetDetailView );
		}


		private void OnRedeemCodeDone( object sender, EventArgs e ) {
			// SetActive turns this into the unlicensed model when no license is held.
			fDefaultViewModel = fLandingViewModel;
			SetActive( fDefaultViewModel );
		}


		public void SetModelForWelcome() {
			SetActive( fDefaultViewModel );
		}


		public void SetModelForAssets() {
			SetActive( fAssetViewModel );
		}


		public void SetModelForCopyContent() {
			SetActive( CopyContent );
		}


		public void SetModelForRegister() {
			SetActive( fDefaultViewModel );
		}


		public void SearchAllTitles( WSearchTerms terms ) {
			Collections.SelectAllTitlesCollection();
			fEventAggregator.Publish( new SearchBookshelfEvent( terms ) );
		}


		//Implementation
		private void SetActive( PropertyChangedBase vm ) {
			// Redirects in both directions. Asking for the unlicensed model while licensed and
			// registered shows the landing model. Asking for the landing model while unlicensed
			// shows the unlicensed one. In both cases the redirect target also becomes the
			// fallback.
			if ( vm == fUnlicensedViewModel ) {
				if ( fLicenseService.Licensed && fLicenseService.MachineRegistered ) {
					fDefaultViewModel = fLandingViewModel;
					vm = fDefaultViewModel;
				}
			} else if ( vm == fLandingViewModel ) {
				if ( !fLicenseService.Licensed ) {
					fDefaultViewModel = fUnlicensedViewModel;
					vm = fDefaultViewModel;
				}
			}
			// Notifies only when the reference actually changes.
			if ( vm != ActiveViewModel ) {
				ActiveViewModel = vm;
				NotifyOfPropertyChange( () => ActiveViewModel );
				NotifyOfPropertyChange( () => CanSearch );
			}
		}


		public void FreeResources() {
			// Detaches the Done handler added in the constructor before freeing the child models.
			fRedeemCodeViewModel.Done -= OnRedeemCodeDone;
			fAssetViewModel.FreeResources();
			CopyContent.FreeResources();
		}
	}
}
