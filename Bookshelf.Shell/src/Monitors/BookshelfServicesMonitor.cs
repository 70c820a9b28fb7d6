using Bookshelf.Base;
using Bookshelf.Shell.Events;
using Caliburn.Micro;

namespace Bookshelf.Shell.Monitors
{
	/// <summary>
	/// BookshelfServicesMonitor - manages application-wide events published by the Bookshelf.Base.WBookshelfServices class.
	/// </summary>
	internal class BookshelfServicesMonitor : IMonitor
	{
		private readonly WBookshelfServices fServices;
		private readonly IEventAggregator fEventAggregator;

		/// <summary>
		/// Constructor hooks up the event handlers and provides for initialization with an instance of 
		/// WBookshelfServices and an instance of Caliburn.Micro.IEventAggregator.
		/// </summary>
		/// <param name="services">instance of WBookshelfServices for top-level application events</param>
		/// <param name="eventAggregator">EventAggregator instance for routing events to subscribing instances</param>
		public BookshelfServicesMonitor(WBookshelfServices services, IEventAggregator eventAggregator)
		{
			fServices = services;
			fEventAggregator = eventAggregator;
			fServices.OpenISBNInStore += OnOpenISBNInStore;
			fServices.OpenURL += OnOpenUrl;
		}

		public void Cleanup()
		{
			fServices.OpenISBNInStore -= OnOpenISBNInStore;
			fServices.OpenURL -= OnOpenUrl;
			// The services instance is disposed here after its handlers are detached, so it must
			// not be used after Cleanup.
			fServices.Dispose();
		}

		private void OnOpenUrl(string url)
		{
			fEventAggregator.Publish(new ActivateLinkEvent(url));
		}

		private void OnOpenISBNInStore(string isbn)
		{
			// The ISBN is appended directly to WebAddress.BuyBook with no separator or encoding.
			string storeAddress = WebAddress.BuyBook + isbn;
			fEventAggregator.Publish(new NavigateEvent(storeAddress));
		}

	}
}
