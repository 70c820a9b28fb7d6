using System;
using System.Runtime.InteropServices;
using Bookshelf.Core.Interfaces;
using Bookshelf.Shell.ViewModels;
using Caliburn.Micro;

namespace Bookshelf.Shell.Browser
{
    /// <summary>
    /// A mouse event of the page: the page's button number (1 left, 2 right, 4 middle) and position. A listener that
    /// takes the event sets Handled; the page then drops its own handling of it.
    /// </summary>
    public class ScriptMouseEventArgs : EventArgs
    {
        public ScriptMouseEventArgs(int inButton, int inX, int inY)
        {
            Button = inButton;
            X = inX;
            Y = inY;
        }

        public int Button { get; private set; }
        public int X { get; private set; }
        public int Y { get; private set; }
        public bool Handled { get; set; }
    }

    /// <summary>
    /// The script bridge of a page shown by Internet Explorer. The page reaches it through the browser's script helper
    /// (window.external.GetBridge(frame name)) and reports, besides the calls of every bridge, its mouse events (for
    /// panning), context-menu requests, the start of a selection and the mouse leaving it.
    /// </summary>
    [ComVisible(true)]
    public class IEScriptBridge : EPUBScriptBridge
    {
        private readonly IEWebBrowser fIEBrowser;

        public event EventHandler<ScriptMouseEventArgs> MouseDown;
        public event EventHandler<ScriptMouseEventArgs> MouseMove;
        public event EventHandler<ScriptMouseEventArgs> MouseUp;

        public IEScriptBridge(IEWebBrowser inBrowser, string inFrameName, EPUBBrowserViewModel inViewModel, ILogEx inLog, IEventAggregator inEventAggregator)
            : base(inBrowser, inFrameName, inViewModel, inLog, inEventAggregator)
        {
            fIEBrowser = inBrowser;
        }

        /// <summary>Shows the cursor given as a CSS cursor value over the page.</summary>
        public void SetCursor(string inCssCursor)
        {
            Call("setCursor", inCssCursor);
        }

        #region Calls from the page

        public bool NotifyMouseDown(int inButton, int inX, int inY)
        {
            return Raise(MouseDown, inButton, inX, inY);
        }

        public bool NotifyMouseMove(int inButton, int inX, int inY)
        {
            return Raise(MouseMove, inButton, inX, inY);
        }

        public bool NotifyMouseUp(int inButton, int inX, int inY)
        {
            return Raise(MouseUp, inButton, inX, inY);
        }

        public void NotifyMouseLeave()
        {
            fIEBrowser.OnMouseLeave(this, EventArgs.Empty);
        }

        /// <summary>The page asks for the reader's context menu at the point; true when the reader showed it.</summary>
        public bool ShowContextMenu(int inX, int inY)
        {
            ContextMenuEventArgs args = new ContextMenuEventArgs(inX, inY);
            fIEBrowser.ShowDocumentContextMenu(this, args);
            return args.Handled;
        }

        /// <summary>The page asks whether the user may start selecting text (not while panning).</summary>
        public bool SelectionStart()
        {
            return fIEBrowser.OnSelectionStart();
        }

        #endregion

        private bool Raise(EventHandler<ScriptMouseEventArgs> inEvent, int inButton, int inX, int inY)
        {
            ScriptMouseEventArgs args = new ScriptMouseEventArgs(inButton, inX, inY);
            if (inEvent != null)
            {
                inEvent(this, args);
            }
            return args.Handled;
        }
    }
}
