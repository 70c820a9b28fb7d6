using System;
using System.Runtime.InteropServices;
using Bookshelf.Core.Interfaces;
using Bookshelf.Shell.Events;
using Caliburn.Micro;

namespace Bookshelf.Shell.Monitors
{
	/// <summary>
	/// ScreenReaderMonitor - answers ScreenReaderStatusRequestEvent with ScreenReaderStatusEvent: whether Windows reports
	///  a screen reader running (SPI_GETSCREENREADER).
	/// </summary>
	public class ScreenReaderMonitor : IMonitor, IHandle<ScreenReaderStatusRequestEvent>
	{
		private const uint SPI_GETSCREENREADER = 0x0046;

		private readonly ILogEx fLog;
		private readonly IEventAggregator fEventAggregator;

		[DllImport("user32.dll", SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		private static extern bool SystemParametersInfo(uint uiAction, uint uiParam, ref bool pvParam, uint fWinIni);

		public ScreenReaderMonitor(ILogEx log, IEventAggregator eventAggregator)
		{
			fLog = log;
			fEventAggregator = eventAggregator;
			fEventAggregator.Subscribe(this);
		}

		public void Handle(ScreenReaderStatusRequestEvent message)
		{
			fEventAggregator.Publish(new ScreenReaderStatusEvent(IsScreenReaderRunning()));
		}

		private bool IsScreenReaderRunning()
		{
			bool running = false;
			try
			{
				if (!SystemParametersInfo(SPI_GETSCREENREADER, 0, ref running, 0))
				{
					fLog.Warn("SPI_GETSCREENREADER failed: {0}", Marshal.GetLastWin32Error());
					return false;
				}
			}
			catch (Exception e)
			{
				fLog.Error(e);
				return false;
			}
			return running;
		}

		#region IMonitor interface

		public void Cleanup()
		{
			fEventAggregator.Unsubscribe(this);
		}
		#endregion
	}
}
