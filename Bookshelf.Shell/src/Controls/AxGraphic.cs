using System;
using Caliburn.Micro;
using Bookshelf.Base;
using Bookshelf.Core.Interfaces;
using Bookshelf.Shell.Events;

namespace Bookshelf.Shell.Controls
{
	/// <summary>
	/// A graphic accessible object: read out by its alternative text; invoking it follows the link it carries, if any.
	/// </summary>
	public class AxGraphic : AxObject
	{
		// fields
		readonly string fURL;
		readonly IEventAggregator fEventAggregator;

		public AxGraphic(PDFBookViewer inViewer, WPDFAxObject inGraphicObject, IEventAggregator inEventAggregator, ILogEx inLog)
			: base(inViewer, inGraphicObject, inLog)
		{
			fURL = inGraphicObject.URL;
			fEventAggregator = inEventAggregator;
			AutomationText = "Graphic: " + inGraphicObject.Text;
		}

		public override void Invoke()
		{
			if (!String.IsNullOrEmpty(fURL))
			{
				fEventAggregator.Publish(new ActivateLinkEvent(fURL));
			}
		}
	}
}
