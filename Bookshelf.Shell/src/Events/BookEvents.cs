using Bookshelf.Base;
using Bookshelf.Core.Interfaces;

namespace Bookshelf.Shell.Events
{
	public class ShowViewEvent
	{
		public ShowViewEvent(ViewKind viewKind) : this(viewKind, string.Empty, null)
		{
		}

		public ShowViewEvent(ViewKind viewKind, string url) : this(viewKind, url, null)
		{
		}

		public ShowViewEvent(ViewKind viewKind, string url, WSearchTerms terms)
		{
			ViewKind = viewKind;
			Url = url;
			Terms = terms;
		}

		public ViewKind ViewKind { get; private set; }
		public string Url { get; private set; }
		public WSearchTerms Terms { get; private set; }
	}

	public class ActivateLinkEvent
	{
		public ActivateLinkEvent(string href) : this(href, null)
		{
		}

		public ActivateLinkEvent(string href, WSearchTerms terms)
		{
			Link = new WVSTILink(href);
			SearchTerms = terms;
		}

		public WVSTILink Link { get; private set; }
		public WSearchTerms SearchTerms { get; private set; }
	}

	public class ActivateAnnotationEvent
	{
		public ActivateAnnotationEvent(WAnnotation annotation, WSearchTerms terms)
		{
			Annotation = annotation;
			Terms = terms;
		}

		public WAnnotation Annotation { get; private set; }
		public WSearchTerms Terms { get; private set; }
	}

	public class ActivateElementEvent
	{
		public ActivateElementEvent(string assetUrl, int elementId) : this(assetUrl, elementId, null)
		{
		}

		public ActivateElementEvent(string assetUrl, int elementId, WSearchTerms terms)
		{
			AssetUrl = assetUrl;
			ElementId = elementId;
			CFI = string.Empty;
			SearchTerms = terms;
		}

		public ActivateElementEvent(string assetUrl, string cfi) : this(assetUrl, cfi, null)
		{
		}

		public ActivateElementEvent(string assetUrl, string cfi, WSearchTerms terms)
		{
			AssetUrl = assetUrl;
			ElementId = -1;
			CFI = cfi;
			SearchTerms = terms;
		}

		public string AssetUrl { get; private set; }
		public int ElementId { get; private set; }
		public string CFI { get; private set; }
		public WSearchTerms SearchTerms { get; private set; }
	}

	public class ActivatePointerEvent
	{
		public ActivatePointerEvent(string assetUrl, string pointerId, WSearchTerms terms)
		{
			AssetUrl = assetUrl;
			PointerId = pointerId;
			SearchTerms = terms;
		}

		public string AssetUrl { get; private set; }
		public string PointerId { get; private set; }
		public WSearchTerms SearchTerms { get; private set; }
	}

	public class BookNavigateEvent
	{
		public BookNavigateEvent(WVSTILink link, WSearchTerms terms)
		{
			Link = link;
			Terms = terms;
		}

		public WVSTILink Link { get; private set; }
		public WSearchTerms Terms { get; private set; }
	}

	public class SearchBookshelfEvent
	{
		public SearchBookshelfEvent(WSearchTerms terms)
		{
			Terms = terms;
		}

		public WSearchTerms Terms { get; private set; }
	}

	public class ShowFigureEvent
	{
		public ShowFigureEvent(IBook book, IFigure figure)
		{
			Book = book;
			Figure = figure;
		}

		public IBook Book { get; private set; }
		public IFigure Figure { get; private set; }
	}

	public class HighlighterEvent
	{
		/// <summary>The states of a highlighter change, as NotesListViewModel names them.</summary>
		public static class EventStatus
		{
			public const HighlighterStatus Resetting = HighlighterStatus.Resetting;
		}

		public HighlighterEvent(HighlighterStatus status, WMarker highlighter, string id)
		{
			Status = status;
			Highlighter = highlighter;
			Id = id;
		}

		public HighlighterStatus Status { get; private set; }
		public WMarker Highlighter { get; private set; }
		public string Id { get; private set; }
	}

	public class CollectionChangedEvent
	{
		public CollectionChangedEvent(WNavTreeItem item)
		{
			Item = item;
		}

		public WNavTreeItem Item { get; private set; }
	}

	public class RequestSSOEvent
	{
		public RequestSSOEvent(SSOMessage message)
		{
			Message = message;
		}

		public SSOMessage Message { get; private set; }
	}

	public class SearchBookEventArgs : System.EventArgs
	{
		public SearchBookEventArgs(string url, WSearchTerms terms)
		{
			Url = url;
			Terms = terms;
		}

		public string Url { get; private set; }
		public WSearchTerms Terms { get; private set; }
	}
}
