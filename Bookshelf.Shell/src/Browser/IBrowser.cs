using System;
using System.Windows;

namespace Bookshelf.Shell.Browser
{
    /// <summary>
    /// A web browser that shows a book's pages (IEWebBrowser or AweWebBrowser): navigation, zoom, panning, printing and
    /// scripts run in the page or in one of its frames (named by inFrameXPath; empty for the page itself).
    /// </summary>
    public interface IBrowser : IDisposable
    {
        event EventHandler<PageRequestEventArgs> PageRequest;
        event EventHandler<EventArgs> PageLoading;
        event EventHandler<EventArgs> PageReady;
        event EventHandler<ContextMenuEventArgs> ContextMenu;
        event EventHandler<EventArgs> PrintRequest;
        event EventHandler<KeyboardHookEventArgs> AcceleratorRequest;
        event EventHandler<EventArgs> ZoomChanged;
        event EventHandler<SizeChangedEventArgs> SizeChanged;

        FrameworkElement ControlElement { get; }
        bool IsAwesomium { get; }
        bool PanMode { get; set; }
        int Zoom { get; set; }
        bool CanZoomIn { get; }
        bool CanZoomOut { get; }
        bool CanGoBack { get; }
        bool CanGoForward { get; }
        string DocumentTitle { get; }
        string TargetUrl { get; }
        Uri Source { get; }

        void ZoomIn();
        void ZoomOut();
        void GoBack();
        void GoForward();
        void Navigate(string source);
        void Refresh();
        void Stop();
        void Focus();
        void Copy();
        void Print();

        void EvalScript(string script);
        void EvalScript(string script, string inFrameXPath);
        bool EvalScriptWithBoolResult(string script, string inFrameXPath);
        string EvalScriptWithStringResult(string script);
        string EvalScriptWithStringResult(string script, string inFrameXPath);
    }
}
