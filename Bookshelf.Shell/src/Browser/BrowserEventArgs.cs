using System;
using System.Windows.Input;
using Bookshelf.Core.Interfaces;

namespace Bookshelf.Shell.Browser
{
	/// <summary>A page the browser is about to load; a listener may cancel it or name the book it belongs to.</summary>
	public class PageRequestEventArgs : EventArgs
	{
		public PageRequestEventArgs(string url)
		{
			Uri = new Uri(url, UriKind.RelativeOrAbsolute);
		}

		public Uri Uri { get; private set; }
		public bool IsNavigation { get; set; }
		public bool Cancel { get; set; }
		public IBook Book { get; set; }
	}

	/// <summary>A key pressed while a browser has the focus; Handled stops its default action.</summary>
	public class KeyboardHookEventArgs : EventArgs
	{
		public KeyboardHookEventArgs(Key key)
		{
			Key = key;
		}

		public Key Key { get; private set; }
		public bool Handled { get; set; }
	}

	/// <summary>The page asks for its context menu at X, Y (page coordinates).</summary>
	public class ContextMenuEventArgs : EventArgs
	{
		public ContextMenuEventArgs(int x, int y)
		{
			X = x;
			Y = y;
		}

		public int X { get; private set; }
		public int Y { get; private set; }
		public bool Handled { get; set; }
	}

	/// <summary>A page or resource the browser is about to load; a listener may cancel it or name its book.</summary>
	public class PageRequestEvent
	{
		public PageRequestEvent(string url)
		{
			URL = url;
		}

		public string URL { get; private set; }
		public bool IsNavigation { get; set; }
		public bool Cancel { get; set; }
		public IBook Book { get; set; }
	}
}
