/*
 * Backs a crash report dialog in which the user can type a message, send the report or open the
 * support view. SendReport records the choice in PostReport and then tries to close the screen, so
 * the choice stays readable after the dialog ends. HasCrashes asks the current crash-reporting
 * client whether stored crashes exist. AppVersion gives a version label for display.
 */
using Bookshelf.Core.Interfaces;
using Bookshelf.Shell.Events;
using Caliburn.Micro;
using HockeyApp;
using HockeyApp.Internal;
using System;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Input;
using JalreRio.Core;

namespace Bookshelf.Shell.ViewModels
{
	#region CrashReportViewModel

	public class CrashReportViewModel : Screen
	{
		#region Members
		private readonly ILogEx fLog;
		private readonly IEventAggregator fEventAggregator;

		private string fUserMessage;

		private JalreRio.Core.RelayCommand fContactSupportCommand;
		#endregion

		#region Construction
		public CrashReportViewModel(ILogEx log, IEventAggregator eventAggregator)
		{
			fLog = log;
			fEventAggregator = eventAggregator;

			PostReport = false;
			ViewAttached += OnViewAttached;
		}
		//------------------------------------------------------
		private void OnViewAttached(object sender, ViewAttachedEventArgs e)
		{
			// The title is taken from a localized resource once a view is attached.
			DisplayName = Properties.Resources.CrashReportTitle;
		}

		#endregion

		#region Properties
		public string UserMessage
		{
			get
			{
				// The getter returns trimmed text. The setter ignores null or empty input, so once
				// set the message is never cleared through it, and it compares the untrimmed text.
				if (!string.IsNullOrEmpty(fUserMessage))
					return fUserMessage.Trim();
				return string.Empty;
			}
			set
			{
				if (!string.IsNullOrEmpty(value) && !value.Equals(fUserMessage))
				{
					fUserMessage = value;
					NotifyOfPropertyChange(() => UserMessage);
				}
			}
		}
		//----------------------------------
		public static string AppVersion
		{
			get
			{
				string appBuild = string.Empty;
				try
				{
					appBuild = Assembly.GetExecutingAssembly().GetName().Version.Build.ToString();
				}
				catch (Exception e)
				{
					ILogEx log = IoC.Get<ILogEx>();
					log.Error(e);
				}
				// Combines a fixed version text with the executing assembly's build number. If
				// reading the build fails, the error is logged and the parentheses are left empty.
				return string.Format("{0} ({1})", "7.6.5", appBuild);
			}
		}
		//----------------------------------
		public async Task<bool> HasCrashes()
		{
			// Returns false when the current client does not implement the internal interface that
			// can check for crashes.
			if (HockeyApp.HockeyClient.Current is IHockeyClientInternal hockeyClient)
				return await hockeyClient.AnyCrashesAvailableAsync();
			else
				return false;
		}

		public bool PostReport { get; private set; }
		//----------------------------------
		public void SendReport()
		{
			PostReport = true;
			try
			{
				// Passes true as the dialog result. A NotSupportedException is swallowed, and
				// PostReport stays true even if the screen does not close.
				TryClose(true);
			}
			catch (NotSupportedException)
			{
			}
		}
		//----------------------------------
		public ICommand ContactSupportCommand
		{
			// Created on first access and reused after that.
			get { return fContactSupportCommand ?? (fContactSupportCommand = new RelayCommand(param => ContactSupport())); }
		}
		//----------------------------------
		public void ContactSupport()
		{
			fEventAggregator.Publish(new ShowViewEvent(ViewKind.Support));
		}
		#endregion
	}
	#endregion
}
