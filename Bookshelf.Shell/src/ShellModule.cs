/*
 * Registers the shell's services, monitors and commands with an Autofac container builder, each
 * through a lambda that builds the object by resolving its constructor arguments from the
 * component context. Nothing is constructed while Load runs: each lambda runs the first time its
 * service is resolved (singletons) or on every resolve (per-dependency). So the order of
 * registrations has no effect, and a later registration can satisfy an earlier one. Singletons are
 * shared, so a NetworkMonitor or LicenseService handed to many monitors is the same object in all
 * of them.
 */
using Autofac;
using Bookshelf.Base;
using Bookshelf.Core.Interfaces;
using Bookshelf.Shell.Commands;
using Bookshelf.Shell.Localization;
using Bookshelf.Shell.Monitors;
using Bookshelf.Shell.Tasks;
using Caliburn.Micro;

namespace Bookshelf.Shell
{
    /// <summary>
    /// Autofac runs Load when the module is added to a ContainerBuilder through RegisterModule,
    /// before the container is built.
    /// </summary>
    public class ShellModule : Module
    {
        /// <summary>
        /// If a lambda asks for a service that has no registration in the built container, Autofac
        /// throws when that service is resolved, not here. A dependency cycle among these lambdas
        /// also throws only at resolve time.
        /// </summary>
        protected override void Load(ContainerBuilder builder)
        {
            // Exposed only as IResources, so consumers must ask for the interface; resolving
            // ShellResources by its class name finds no registration.
            builder.Register(c => new ShellResources(c.Resolve<ILogEx>())).As<IResources>().SingleInstance();
            // CopyFileController comes from a registration further down, which works because
            // resolution is deferred until this lambda runs.
            builder.Register(c => new AssetInstallMonitor(c.Resolve<IEventAggregator>(), c.Resolve<CopyFileController>(), c.Resolve<WAssetDownload>(), c.Resolve<WAssetManager>(), c.Resolve<WViewerPrefs>())).As<AssetInstallMonitor>().SingleInstance();
            builder.Register(c => new LocalizeStringMonitor(c.Resolve<WLocalizeStringRequest>(), c.Resolve<IResources>())).As<LocalizeStringMonitor>().SingleInstance();
            builder.Register(c => new BookshelfServicesMonitor(c.Resolve<WBookshelfServices>(), c.Resolve<IEventAggregator>())).As<BookshelfServicesMonitor>().SingleInstance();
            builder.Register(c => new CopyFileController(c.Resolve<ILogEx>(), c.Resolve<IEventAggregator>())).As<CopyFileController>().SingleInstance();
            builder.Register(c => new HttpRequestMonitor(c.Resolve<WHttpRequestObserver>())).As<HttpRequestMonitor>().SingleInstance();
            builder.Register(c => new ImageResource(c.Resolve<IBrand>(), c.Resolve<IResources>())).As<ImageResource>().SingleInstance();
            builder.Register(c => new LicenseService(c.Resolve<ILogEx>(), c.Resolve<IEventAggregator>(), c.Resolve<WAssetManager>(), c.Resolve<WViewerPrefs>())).As<LicenseService>().SingleInstance();
            // InstancePerDependency builds a new MenuHelper for each resolve; one resolved inside
            // a singleton's constructor lives as long as that singleton.
            builder.Register(c => new MenuHelper(c.Resolve<IEventAggregator>(), c.Resolve<WRecentlyViewed>())).As<MenuHelper>().InstancePerDependency();
            builder.Register(c => new NetworkMonitor(c.Resolve<IEventAggregator>(), c.Resolve<IBrand>(), c.Resolve<ILogEx>())).As<NetworkMonitor>().SingleInstance();
            // Resolving MalwareMonitor first creates, or reuses, the single LicenseService and
            // NetworkMonitor, so their state is shared with every other consumer of those two.
            builder.Register(c => new MalwareMonitor(c.Resolve<IEventAggregator>(), c.Resolve<ILogEx>(), c.Resolve<WBookshelfServices>(), c.Resolve<LicenseService>(), c.Resolve<NetworkMonitor>(), c.Resolve<WAssetManager>())).As<MalwareMonitor>().SingleInstance();
            builder.Register(c => new RedeemCodeCommand(c.Resolve<IEventAggregator>(), c.Resolve<LicenseService>(), c.Resolve<NetworkMonitor>(), c.Resolve<WBookshelfServices>())).As<RedeemCodeCommand>().InstancePerDependency();
            // Depends on the ITranslationProvider registered on the next line; the concrete
            // TranslationProvider is reachable only through that interface.
            builder.Register(c => new TranslationManager(c.Resolve<ITranslationProvider>())).As<TranslationManager>().SingleInstance();
            builder.Register(c => new TranslationProvider(c.Resolve<IResources>(), c.Resolve<IBrand>(), c.Resolve<ILogEx>())).As<ITranslationProvider>().SingleInstance();
            builder.Register(c => new UpdateLicenseCommand(c.Resolve<IEventAggregator>())).As<UpdateLicenseCommand>().InstancePerDependency();
            builder.Register(c => new WebAddressBuilder(c.Resolve<WViewerPrefs>(), c.Resolve<WAssetManager>(), c.Resolve<LicenseService>(), c.Resolve<IBrand>(), c.Resolve<WBookshelfServices>())).As<WebAddressBuilder>().SingleInstance();
            // The widest constructor here: the first resolution of ViewMonitor pulls in
            // MalwareMonitor and, through it and directly, the license, network and asset
            // singletons. If any of them fails to construct, ViewMonitor fails too.
            builder.Register(c => new ViewMonitor(c.Resolve<ILogEx>(), c.Resolve<IBrand>(), c.Resolve<IEventAggregator>(), c.Resolve<IWindowManager>(), c.Resolve<ImageResource>(), c.Resolve<LicenseService>(), c.Resolve<NetworkMonitor>(), c.Resolve<WAssetDownload>(), c.Resolve<WAssetManager>(), c.Resolve<WMarkerDatabase>(), c.Resolve<WRecentlyViewed>(), c.Resolve<WViewerPrefs>(), c.Resolve<IResources>(), c.Resolve<WBookshelfServices>(), c.Resolve<MalwareMonitor>())).As<ViewMonitor>().SingleInstance();
            builder.Register(c => new PickListMonitor(c.Resolve<IEventAggregator>())).As<PickListMonitor>().SingleInstance();
            builder.Register(c => new UpdateLicenseMonitor(c.Resolve<IEventAggregator>(), c.Resolve<LicenseService>(), c.Resolve<NetworkMonitor>(), c.Resolve<WBookshelfServices>())).As<UpdateLicenseMonitor>().SingleInstance();
            builder.Register(c => new AssetVersionCheckMonitor(c.Resolve<IEventAggregator>(), c.Resolve<NetworkMonitor>(), c.Resolve<WAssetDownload>())).As<AssetVersionCheckMonitor>().SingleInstance();
            builder.Register(c => new BookshelfVersionCheckMonitor(c.Resolve<IEventAggregator>(), c.Resolve<NetworkMonitor>(), c.Resolve<WViewerPrefs>())).As<BookshelfVersionCheckMonitor>().SingleInstance();
            builder.Register(c => new PreferencesMonitor(c.Resolve<IEventAggregator>(), c.Resolve<WViewerPrefs>())).As<PreferencesMonitor>().SingleInstance();
            // A fresh LicenseCheck is built for each resolve, while the LicenseService it is given
            // stays shared.
            builder.Register(c => new LicenseCheck(c.Resolve<ILogEx>(), c.Resolve<IBrand>(), c.Resolve<LicenseService>(), c.Resolve<WViewerPrefs>(), c.Resolve<IResources>())).As<LicenseCheck>().InstancePerDependency();
            builder.Register(c => new LicenseCheckMonitor(c.Resolve<ILogEx>(), c.Resolve<IEventAggregator>(), c.Resolve<LicenseService>(), c.Resolve<WAssetManager>(), c.Resolve<WViewerPrefs>(), c.Resolve<WBookshelfServices>(), c.Resolve<NetworkMonitor>())).As<LicenseCheckMonitor>().SingleInstance();
            builder.Register(c => new NoteSharingMonitor(c.Resolve<ILogEx>(), c.Resolve<IEventAggregator>(), c.Resolve<LicenseService>(), c.Resolve<WMarkerDatabase>(), c.Resolve<WViewerPrefs>())).As<NoteSharingMonitor>().SingleInstance();
            builder.Register(c => new SessionStatsMonitor(c.Resolve<IEventAggregator>())).As<SessionStatsMonitor>().SingleInstance();
			builder.Register(c => new CommandLineArgsMonitor(c.Resolve<ILogEx>(), c.Resolve<IEventAggregator>(), c.Resolve<LicenseService>())).As<CommandLineArgsMonitor>().SingleInstance();
            builder.Register(c => new SignOutMonitor(c.Resolve<ILogEx>(), c.Resolve<IEventAggregator>(), c.Resolve<WBookshelfServices>())).As<SignOutMonitor>().SingleInstance();
            builder.Register(c => new ColorChooser()).As<ColorChooser>().SingleInstance();
            // Each consumer receives its own ColorSelectionParameters, unlike the single shared
            // ColorChooser above.
            builder.Register(c => new ColorSelectionParameters()).As<ColorSelectionParameters>().InstancePerDependency();
            builder.Register(c => new HighlighterMonitor(c.Resolve<IEventAggregator>(), c.Resolve<MarkersObserver>())).As<HighlighterMonitor>().SingleInstance();
            builder.Register(c => new ScreenReaderMonitor(c.Resolve<ILogEx>(), c.Resolve<IEventAggregator>())).As<ScreenReaderMonitor>().SingleInstance();
            builder.Register(c => new DeviceMonitor(c.Resolve<IEventAggregator>())).As<DeviceMonitor>().SingleInstance();
            builder.Register(c => new AssetDownloadMonitor(c.Resolve<IEventAggregator>(), c.Resolve<WAssetDownload>())).As<AssetDownloadMonitor>().SingleInstance();
            builder.Register(c => new AssetManagerMonitor(c.Resolve<IEventAggregator>(), c.Resolve<WAssetManager>())).As<AssetManagerMonitor>().SingleInstance();
            builder.Register(c => new SignInMonitor(c.Resolve<IEventAggregator>(), c.Resolve<WBookshelfServices>(), c.Resolve<LicenseService>())).As<SignInMonitor>().SingleInstance();
            builder.Register(c => new SSORequestMonitor(c.Resolve<IEventAggregator>(), c.Resolve<ILogEx>(), c.Resolve<SSOMessaging>(), c.Resolve<WHttpRequestManager>(), c.Resolve<WBookshelfServices>())).As<SSORequestMonitor>().SingleInstance();
            // Built with no dependencies, and like the other singletons it lives for the
            // container's lifetime.
            builder.Register(c => new MediaProxy()).As<MediaProxy>().SingleInstance();
        }
    }
}
