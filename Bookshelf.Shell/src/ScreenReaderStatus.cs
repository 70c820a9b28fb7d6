using Bookshelf.Shell.Events;
using Caliburn.Micro;

namespace Bookshelf.Shell
{
	/// <summary>
	/// Whether a screen reader runs, as the ScreenReaderMonitor last answered; it is asked when first needed.
	/// </summary>
	public class ScreenReaderStatus : IHandle<ScreenReaderStatusEvent>
	{
		private static ScreenReaderStatus fInstance;

		public static ScreenReaderStatus Instance
		{
			get
			{
				if (fInstance == null)
				{
					fInstance = new ScreenReaderStatus();
					var eventAggregator = IoC.Get<IEventAggregator>();
					eventAggregator.Subscribe(fInstance);
					eventAggregator.Publish(new ScreenReaderStatusRequestEvent());
				}
				return fInstance;
			}
		}

		public bool ScreenReaderPresent { get; private set; }

		public void Handle(ScreenReaderStatusEvent message)
		{
			ScreenReaderPresent = message.IsEnabled;
		}
	}
}
