/*
 * Pushes the reader's color scheme into the static WColor settings when the monitor is built, and
 * again whenever Windows reports a change in the color preference category. InitColors uses system
 * colors when high contrast is on and the saved viewer preferences otherwise. It first refreshes
 * the system highlight colors and the inverted-mode flag.
 */
using System.Windows;
using System.Windows.Media;
using Bookshelf.Base;
using Microsoft.Win32;
using JalreRio.Core;

namespace Bookshelf.Shell.Monitors
{
	/// <summary>
	/// This class monitors the SystemEvents class to change colors when the user
	/// sets or unsets high contrast via the settings.  This class handles normal,
	/// inverted, and high contrast mode.
	/// </summary>
#pragma warning disable 612,618
	internal class ColorMonitor : IMonitor
#pragma warning restore 612,618
	{
		private readonly WViewerPrefs fPrefs;

		public ColorMonitor(WViewerPrefs prefs)
		{
			fPrefs = prefs;
			InitColors();
			// SystemEvents is static, so the handler stays attached until Cleanup runs; the colors
			// have already been applied once before subscribing.
			SystemEvents.UserPreferenceChanged += OnUserPreferenceChanged;
		}

		public void Cleanup()
		{
			SystemEvents.UserPreferenceChanged -= OnUserPreferenceChanged;
		}

		private void OnUserPreferenceChanged(object sender, UserPreferenceChangedEventArgs e)
		{
			// Other preference categories, such as desktop or keyboard changes, are ignored.
			if (e.Category == UserPreferenceCategory.Color)
			{
				InitColors();
			}
		}

		private void InitColors()
		{
			WColor.SetUpSystemHighlightColors();

			var windowColor = SystemColors.WindowColor;
			// Inverted mode follows the IsDarker test on the system window color with the 0.3
			// argument, and it is set whichever branch below runs.
			WColor.SetInvertedColorMode(windowColor.IsDarker(0.3));

			// HighContrast overrides inverted color mode - they are different views
			if (SystemParameters.HighContrast)
			{
				WColor.SetBookTextColor(SystemColors.WindowTextColor);
				WColor.SetBookBackColor(windowColor);

				// Link text keeps the user's preference even in high contrast. Figures take the
				// window color, and blocks and boxes take the control color, for both fill and
				// border, so their borders match their fill.
				WColor.SetLinkTextColor(fPrefs.LinkTextColor);

				WColor.SetFigureBackColor(windowColor);
				WColor.SetFigureBorderColor(windowColor);

				var controlColor = SystemColors.ControlColor;

				WColor.SetBlockBackColor(controlColor);
				WColor.SetBlockBorderColor(controlColor);
				WColor.SetBoxBackColor(controlColor);
				WColor.SetBoxBorderColor(controlColor);
			}
			else
			{
				WColor.SetBookTextColor(fPrefs.BookTextColor);
				WColor.SetBookBackColor(fPrefs.BookBackgroundColor);

				WColor.SetLinkTextColor(fPrefs.LinkTextColor);

				WColor.SetFigureBackColor(fPrefs.FigureBackColor);
				WColor.SetFigureBorderColor(fPrefs.FigureBorderColor);
				WColor.SetBlockBackColor(fPrefs.BlockBackColor);
				WColor.SetBlockBorderColor(fPrefs.BlockBorderColor);
				WColor.SetBoxBackColor(fPrefs.BoxBackColor);
				WColor.SetBoxBorderColor(fPrefs.BoxBorderColor);
			}
		}
	}
}
