using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Bookshelf.Core.Interfaces;
using Bookshelf.Shell.Events;
using Caliburn.Micro;

namespace Bookshelf.Shell.Monitors
{
	/// <summary>
	/// CommandLineArgsMonitor - opens what the program is started with, and what a second start hands on (ProcessArgs):
	///  vbk: and web links become ActivateLinkEvent, files OpenLocalFileEvent. The program's own start arguments wait
	///  until the bookshelf is up (BookshelfInitializedEvent). Book links meet the licence check where books open.
	/// </summary>
	public class CommandLineArgsMonitor : IMonitor, IHandle<BookshelfInitializedEvent>
	{
		private readonly ILogEx fLog;
		private readonly IEventAggregator fEventAggregator;
		private List<string> fStartArgs;

		public CommandLineArgsMonitor(ILogEx log, IEventAggregator eventAggregator, LicenseService licenseService)
		{
			fLog = log;
			fEventAggregator = eventAggregator;
			fStartArgs = Environment.GetCommandLineArgs().Skip(1).ToList();
			fEventAggregator.Subscribe(this);
		}

		public void Handle(BookshelfInitializedEvent message)
		{
			List<string> args = fStartArgs;
			fStartArgs = null;
			if (args != null)
			{
				ProcessArgs(args);
			}
		}

		public void ProcessArgs(IEnumerable<string> args)
		{
			foreach (string arg in args.Where(a => !string.IsNullOrWhiteSpace(a)).Select(a => a.Trim().Trim('"')))
			{
				if (IsLink(arg))
				{
					fLog.Light("Command line link: {0}", arg);
					fEventAggregator.Publish(new ActivateLinkEvent(arg));
				}
				else if (File.Exists(arg))
				{
					fLog.Light("Command line file: {0}", arg);
					fEventAggregator.Publish(new OpenLocalFileEvent(Path.GetFullPath(arg)));
				}
				else
				{
					fLog.Warn("Command line argument ignored: {0}", arg);
				}
			}
		}

		private static bool IsLink(string arg)
		{
			return arg.StartsWith("vbk:", StringComparison.OrdinalIgnoreCase)
				|| arg.StartsWith("http://", StringComparison.OrdinalIgnoreCase)
				|| arg.StartsWith("https://", StringComparison.OrdinalIgnoreCase);
		}

		#region IMonitor interface

		public void Cleanup()
		{
			fEventAggregator.Unsubscribe(this);
		}
		#endregion
	}
}
