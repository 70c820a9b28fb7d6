using Bookshelf.Core.Interfaces;
using Bookshelf.Shell.Events;
using Caliburn.Micro;

namespace Bookshelf.Shell.Monitors
{
	/// <summary>
	/// SessionStatsMonitor - sums the notes and highlights made in this session (NotesStatsEvent from the books) and
	///  logs the totals when the program shuts down.
	/// </summary>
	public class SessionStatsMonitor : IMonitor, IHandle<NotesStatsEvent>, IHandle<ShutdownEvent>
	{
		private readonly IEventAggregator fEventAggregator;
		private int fNotes;
		private int fHighlights;

		public SessionStatsMonitor(IEventAggregator eventAggregator)
		{
			fEventAggregator = eventAggregator;
			fEventAggregator.Subscribe(this);
		}

		public void Handle(NotesStatsEvent message)
		{
			fNotes += message.NoteDelta;
			fHighlights += message.HighlightDelta;
		}

		public void Handle(ShutdownEvent message)
		{
			IoC.Get<ILogEx>().Light("Session: {0} notes, {1} highlights", fNotes, fHighlights);
		}

		#region IMonitor interface

		public void Cleanup()
		{
			fEventAggregator.Unsubscribe(this);
		}
		#endregion
	}
}
