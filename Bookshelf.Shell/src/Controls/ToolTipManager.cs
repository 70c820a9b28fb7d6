using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Bookshelf.Core.Interfaces;

namespace Bookshelf.Shell.Controls
{
	/// <summary>
	/// The tool tip a book viewer asks for (over a highlight, a link, a note): shown at the mouse while it has text,
	/// hidden when the text is empty.
	/// </summary>
	public class ToolTipManager
	{
		private readonly ILogEx fLog;
		private ToolTip fToolTip;

		public ToolTipManager(ILogEx log)
		{
			fLog = log;
		}

		public string Text
		{
			set
			{
				if (string.IsNullOrEmpty(value))
				{
					Hide();
					return;
				}
				if (fToolTip == null)
				{
					fToolTip = new ToolTip { Placement = PlacementMode.Mouse };
				}
				fLog.Verbose("ToolTipManager - show: {0}", value);
				fToolTip.Content = value;
				fToolTip.IsOpen = false;
				fToolTip.IsOpen = true;
			}
		}

		public void Hide()
		{
			if (fToolTip != null)
			{
				fToolTip.IsOpen = false;
			}
		}
	}
}
