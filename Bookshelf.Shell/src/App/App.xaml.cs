using System;
using System.Windows;
using System.Windows.Threading;
using Bookshelf.Core.Interfaces;
using Bookshelf.Shell.Monitors;
using Caliburn.Micro;

namespace Bookshelf.Shell.App
{
	/// <summary>
	/// The program: starts through AppBootstrapper, ends when its last window closes (book windows may outlive the
	/// bookshelf) or when the user refuses the EULA or the terms of use. An error nobody caught is told to the user
	/// through CrashReportMonitor, which keeps it for the next start.
	/// </summary>
	public partial class App : Application
	{
		private readonly AppBootstrapper fBootstrapper = new AppBootstrapper();
		private Exception fReported;

		protected override void OnStartup(StartupEventArgs e)
		{
			DispatcherUnhandledException += OnDispatcherUnhandledException;
			AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
			base.OnStartup(e);

			// the start's dialogs must not end the program when they close
			ShutdownMode = ShutdownMode.OnExplicitShutdown;
			if (!fBootstrapper.Start())
			{
				Shutdown();
				return;
			}
			ShutdownMode = ShutdownMode.OnLastWindowClose;
		}

		protected override void OnExit(ExitEventArgs e)
		{
			fBootstrapper.Exit();
			base.OnExit(e);
		}

		private void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
		{
			e.Handled = !Report(e.Exception);
		}

		private void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			Report(e.ExceptionObject as Exception);
		}

		/// <summary>Tells the user of a fatal error (once); false when CrashReportMonitor finds it harmless.</summary>
		private bool Report(Exception exception)
		{
			if (exception == null || exception == fReported)
			{
				return true;
			}
			string message;
			string title;
			try
			{
				message = IoC.Get<CrashReportMonitor>().HandleError(exception);
				title = IoC.Get<IBrand>().BrandName;
			}
			catch (Exception)
			{
				// the error came before the services were up
				message = exception.ToString();
				title = string.Empty;
			}
			if (string.IsNullOrEmpty(message))
			{
				return false;
			}
			fReported = exception;
			MessageBox.Show(message, title, MessageBoxButton.OK, MessageBoxImage.Error);
			return true;
		}
	}
}
