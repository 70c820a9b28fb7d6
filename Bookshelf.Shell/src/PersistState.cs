using System;
using System.ComponentModel;
using System.Windows;
using Bookshelf.Base;
using Bookshelf.Core.Interfaces;

namespace Bookshelf.Shell
{
	/// <summary>
	/// The remembered state of one window or view, kept in the preferences under "&lt;key&gt;.&lt;name&gt;". An attached
	/// view's window gets its place (and, when asked, its size) back when it is loaded, then LoadStateEvent lets its
	/// owners restore their own values; when the window closes SaveStateEvent lets them store theirs and the window's
	/// placement is kept.
	/// </summary>
	public class PersistState
	{
		private readonly ILogEx fLog;
		private readonly WViewerPrefs fPrefs;
		private readonly string fKey;
		private bool fRestoreSize;
		private Window fWindow;

		public event EventHandler LoadStateEvent;
		public event EventHandler SaveStateEvent;

		public PersistState(ILogEx log, WViewerPrefs prefs, string key)
		{
			fLog = log;
			fPrefs = prefs;
			fKey = key;
		}

		public void AttachView(object view, bool restoreSize = true)
		{
			var element = view as FrameworkElement;
			if (element == null)
			{
				return;
			}
			fRestoreSize = restoreSize;
			if (element.IsLoaded)
			{
				OnViewLoaded(element, null);
			}
			else
			{
				element.Loaded += OnViewLoaded;
			}
		}

		#region values

		public string GetStringValue(string name, string defaultValue)
		{
			return fPrefs.GetStringValue(Name(name), defaultValue);
		}

		public int GetIntValue(string name, int defaultValue)
		{
			return fPrefs.GetIntValue(Name(name), defaultValue);
		}

		public bool GetBooleanValue(string name, bool defaultValue)
		{
			return fPrefs.GetBooleanValue(Name(name), defaultValue);
		}

		public void SetValue(string name, string value)
		{
			fPrefs.SetValue(Name(name), value);
		}

		public void SetValue(string name, int value)
		{
			fPrefs.SetValue(Name(name), value);
		}

		public void SetValue(string name, bool value)
		{
			fPrefs.SetValue(Name(name), value);
		}

		private string Name(string name)
		{
			return fKey + "." + name;
		}

		#endregion

		#region window

		private void OnViewLoaded(object sender, RoutedEventArgs e)
		{
			var element = (FrameworkElement)sender;
			element.Loaded -= OnViewLoaded;
			Window window = element as Window ?? Window.GetWindow(element);
			if (window != null && window != fWindow)
			{
				fWindow = window;
				RestorePlacement(window);
				window.Closing += OnWindowClosing;
			}
			if (LoadStateEvent != null)
			{
				LoadStateEvent(this, EventArgs.Empty);
			}
		}

		private void OnWindowClosing(object sender, CancelEventArgs e)
		{
			var window = (Window)sender;
			window.Closing -= OnWindowClosing;
			if (SaveStateEvent != null)
			{
				SaveStateEvent(this, EventArgs.Empty);
			}
			Rect bounds = window.WindowState == WindowState.Normal ? new Rect(window.Left, window.Top, window.ActualWidth, window.ActualHeight) : window.RestoreBounds;
			SetValue("Left", (int)bounds.Left);
			SetValue("Top", (int)bounds.Top);
			SetValue("Width", (int)bounds.Width);
			SetValue("Height", (int)bounds.Height);
			SetValue("Maximized", window.WindowState == WindowState.Maximized);
		}

		private void RestorePlacement(Window window)
		{
			if (!fPrefs.ValueExists(Name("Left")))
			{
				return;
			}
			try
			{
				var bounds = new Rect(GetIntValue("Left", 0), GetIntValue("Top", 0), GetIntValue("Width", (int)window.ActualWidth), GetIntValue("Height", (int)window.ActualHeight));
				var screen = new Rect(SystemParameters.VirtualScreenLeft, SystemParameters.VirtualScreenTop, SystemParameters.VirtualScreenWidth, SystemParameters.VirtualScreenHeight);
				if (!screen.IntersectsWith(bounds))
				{
					return;
				}
				window.WindowStartupLocation = WindowStartupLocation.Manual;
				window.Left = bounds.Left;
				window.Top = bounds.Top;
				if (fRestoreSize && window.ResizeMode != ResizeMode.NoResize && bounds.Width > 0 && bounds.Height > 0)
				{
					window.SizeToContent = SizeToContent.Manual;
					window.Width = bounds.Width;
					window.Height = bounds.Height;
					if (GetBooleanValue("Maximized", false))
					{
						window.WindowState = WindowState.Maximized;
					}
				}
			}
			catch (Exception ex)
			{
				fLog.Error(ex);
			}
		}

		#endregion
	}
}
