using System.IO;
using System.Windows.Interop;
using System.Windows.Media;
using Autofac;
using Autofac.Features.ResolveAnything;
using Bookshelf.Base;
using Bookshelf.Core.Interfaces;
using Bookshelf.Shell.Monitors;
using Caliburn.Micro;

namespace Bookshelf.Shell.App
{
	/// <summary>
	/// Builds the container of the program's services, points IoC and ImageLocator at it, tells the engine its brand,
	/// and hands the start and the exit to Shell.
	/// </summary>
	public class AppBootstrapper
	{
		private IContainer fContainer;
		private Shell fShell;

		/// <summary>The program's services: those ShellModule expects, the engine's objects, ShellModule, the view models.</summary>
		public static void Register(ContainerBuilder builder)
		{
			#region Services the shell expects from outside ShellModule
			builder.Register(c => new LogEx(Path.Combine(WOFileRef.UserDataFolder, "Bookshelf.log"), c.Resolve<WViewerPrefs>().Logging ? LogLevel.Verbose : LogLevel.Light)).As<ILogEx>().SingleInstance();
			builder.Register(c => new JalreRioBrand()).As<IBrand>().SingleInstance();
			builder.Register(c => new EventAggregator()).As<IEventAggregator>().SingleInstance();
			builder.Register(c => new WindowManager()).As<IWindowManager>().SingleInstance();
			#endregion

			#region Bookshelf.Base engine objects
			// the engine's own objects use the preferences and the library made last: these two are made first
			builder.Register(c => new WViewerPrefs()).As<WViewerPrefs>().SingleInstance();
			builder.Register(c => { c.Resolve<WViewerPrefs>(); return new WAssetManager(); }).As<WAssetManager>().SingleInstance();
			builder.Register(c => { c.Resolve<WAssetManager>(); return new WAssetDownload(); }).As<WAssetDownload>().SingleInstance();
			builder.Register(c => { c.Resolve<WViewerPrefs>(); return new WBookshelfServices(); }).As<WBookshelfServices>().SingleInstance();
			builder.Register(c => { c.Resolve<WViewerPrefs>(); return new WMarkerDatabase(); }).As<WMarkerDatabase>().SingleInstance();
			builder.Register(c => { c.Resolve<WAssetManager>(); return new WRecentlyViewed(); }).As<WRecentlyViewed>().SingleInstance();
			builder.Register(c => { c.Resolve<WViewerPrefs>(); return new WRecentSearches(); }).As<WRecentSearches>().SingleInstance();
			builder.Register(c => new WHttpRequestObserver()).As<WHttpRequestObserver>().SingleInstance();
			builder.Register(c => new WHttpRequestManager()).As<WHttpRequestManager>().SingleInstance();
			builder.Register(c => new WLocalizeStringRequest()).As<WLocalizeStringRequest>().SingleInstance();
			builder.Register(c => new WActivityList()).As<WActivityList>().SingleInstance();
			builder.Register(c => new MarkersObserver()).As<MarkersObserver>().SingleInstance();
			builder.Register(c => new SSOMessaging(c.Resolve<WBookshelfServices>())).As<SSOMessaging>().SingleInstance();
			#endregion

			builder.RegisterModule<ShellModule>();
			builder.Register(c => new CrashReportMonitor(c.Resolve<ILogEx>(), c.Resolve<IBrand>(), c.Resolve<IEventAggregator>(), c.Resolve<WViewerPrefs>())).As<CrashReportMonitor>().SingleInstance();
			builder.Register(c => new ColorMonitor(c.Resolve<WViewerPrefs>())).As<ColorMonitor>().SingleInstance();
			builder.Register(c => new AssetPathMonitor(c.Resolve<WAssetManager>())).As<AssetPathMonitor>().SingleInstance();
			builder.Register(c => new Shell(c.Resolve<ILogEx>(), c.Resolve<IEventAggregator>(), c.Resolve<IWindowManager>(), c.Resolve<WViewerPrefs>())).As<Shell>().SingleInstance();

			// a new view model for each IoC.Get, made when asked for; their delegate factories (EPUBPrintChooserViewModel.Factory, ...) come with them
			builder.RegisterSource(new AnyConcreteTypeNotAlreadyRegisteredSource(t => t.Namespace == "Bookshelf.Shell.ViewModels" && t.Name.EndsWith("ViewModel")));
		}

		/// <summary>Builds the container and starts the program; false when the user did not accept the EULA or the terms of use.</summary>
		public bool Start()
		{
			var builder = new ContainerBuilder();
			Register(builder);
			fContainer = builder.Build();
			if (fContainer.Resolve<WViewerPrefs>().SoftwareRendering)
			{
				RenderOptions.ProcessRenderMode = RenderMode.SoftwareOnly;
			}
			IoC.GetInstance = (service, key) => fContainer.Resolve(service);
			ImageLocator.GetImageResource = t => IoC.Get<ImageResource>();
			Controls.ViewHost.AddViewRules();
			Execute.InitializeWithDispatcher();
			WOFileRef.SetAsJalreRioBrand();

			fShell = fContainer.Resolve<Shell>();
			return fShell.Start();
		}

		public void Exit()
		{
			if (fShell != null)
			{
				fShell.Exit();
			}
			if (fContainer != null)
			{
				fContainer.Dispose();
			}
		}
	}
}
