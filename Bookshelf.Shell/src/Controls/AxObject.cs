using System;
using System.Text;
using System.Windows;
using Caliburn.Micro;
using Bookshelf.Base;
using Bookshelf.Core.Interfaces;
using Bookshelf.Shell.Events;

namespace Bookshelf.Shell.Controls
{
	/// <summary>
	/// Base class for accessible object type things, like links.
	/// Note this is not that complex but can be expanded, e.g. for graphics.
	/// </summary>
	public class AxObject
	{
		// fields
		protected readonly PDFBookViewer fViewer;
		protected readonly ILogEx fLog;

		// properties
		public AxObjType Type { get; protected set; }
		public string AutomationText { get; protected set; }
		public Rect BoundsRect { get; protected set; }

		/// <summary>
		/// constructor
		/// </summary>
		/// <param name="inViewer">the viewer on which the accessible object resides</param>
		/// <param name="inAxObject">the (mgd) Wpdf version of that objects</param>
		/// <param name="inLog">logging device</param>
		public AxObject(PDFBookViewer inViewer, WPDFAxObject inAxObject, ILogEx inLog)
		{
			fViewer = inViewer;
			fLog = inLog;

			// read once here; later changes to the Wpdf object are not reflected
			Type = inAxObject.Type;
			BoundsRect = inAxObject.GetBoundsRect();
		}

		/// <summary>
		/// invoke this accessible object
		/// </summary>
		public virtual void Invoke()
		{
		}
	}

	/// <summary>
	/// A link accessible object
	/// </summary>
	public class AxLink : AxObject
	{
		// fields
		readonly string fURL;
		readonly BookLocation fLocation;
		readonly IEventAggregator fEventAggregator;

		/// <summary>
		/// constructor
		/// </summary>
		/// <param name="inViewer">the viewer whose page this link resides on</param>
		/// <param name="inLinkObject">the (mgd) Wpdf version of the link object</param>
		/// <param name="inEventAggregator">EventAggregator for link goto if a URL</param>
		/// <param name="inLog">logging device</param>
		public AxLink(PDFBookViewer inViewer, WPDFAxObject inLinkObject, IEventAggregator inEventAggregator, ILogEx inLog)
			: base(inViewer, inLinkObject, inLog)
		{
			fURL = inLinkObject.URL;
			fLocation = inLinkObject.Location;
			fEventAggregator = inEventAggregator;

			// must run after fURL and fLocation are assigned, since InitText reads both fields
			InitText(inViewer.Book, inLinkObject);
		}

		/// <summary>
		/// initialise text
		/// </summary>
		/// <param name="inBook">current book</param>
		/// <param name="inLinkObject">the WPDFAxObject</param>
		private void InitText(IBook inBook, WPDFAxObject inLinkObject)
		{
			StringBuilder textBuilder = new StringBuilder();
			textBuilder.Append("Link: ");
			if (!String.IsNullOrEmpty(inLinkObject.Text))
			{
				textBuilder.Append(inLinkObject.Text);
			}

			// page info is only added when there is no URL, a location is set and the book is a
			// picture book
			if (!String.IsNullOrEmpty(fURL))
			{
				textBuilder.Append(" URL: " + fURL);
			}
			else if ((fLocation != BookLocation.NoLocation) && inBook.IsPictureBook)
			{
				WVBKPictureBook pictureBook = inBook as WVBKPictureBook;
				string pageLabel = String.Empty;
				if (pictureBook != null)
				{
					pageLabel = pictureBook.GetPageLabel(fLocation.PDFLocation);             
				}
				// falls back to the raw PDF page number when the cast fails or the label is empty
				if (!string.IsNullOrEmpty(pageLabel))
				{
					textBuilder.Append(" Page: " + pageLabel);
				}
				else
				{
					textBuilder.Append(" Page: " + fLocation.PDFLocation.Page);
				}
			}

			// e.g. text "Help" and URL "u" give "Link: Help URL: u"; with no text it is still
			// "Link: " plus any suffix
			AutomationText = textBuilder.ToString();
		}

		/// <summary>
		/// make the link actually happen
		/// </summary>
		public override void Invoke()
		{
			// a URL takes precedence over a location, matching InitText; with neither set Invoke
			// does nothing
			if (!String.IsNullOrEmpty(fURL))
			{
				fEventAggregator.Publish(new ActivateLinkEvent(fURL));
			}
			else if (fLocation != BookLocation.NoLocation)
			{
				fViewer.GoToBookLocation(fLocation);
			}
		}
	}
}
