// Stand-in for Awesomium 1.7 (Awesomium.Core): the members this product calls.
using System;

namespace Awesomium.Core
{
    public enum LogLevel
    {
        None,
        Verbose
    }

    public enum Error
    {
        None,
        BadParameters,
        ObjectGone,
        IPCError,
        TimedOut,
        WebViewGone,
        Generic
    }

    /// <summary>Intercepts the web core's requests; assigned to <see cref="WebCore.ResourceInterceptor"/>.</summary>
    public interface IResourceInterceptor
    {
        /// <summary>Asked for each resource a view loads; a null answer lets the request go on.</summary>
        ResourceResponse OnRequest(ResourceRequest request);

        /// <summary>Asked before a view navigates; true stops the navigation.</summary>
        bool OnFilterNavigation(NavigationRequest request);
    }

    public class ResourceRequest
    {
        public ResourceRequest(Uri url)
        {
            Url = url;
        }

        public Uri Url { get; private set; }
        public bool IsCanceled { get; private set; }

        public void Cancel()
        {
            IsCanceled = true;
        }
    }

    public class NavigationRequest
    {
        public NavigationRequest(Uri url)
        {
            Url = url;
        }

        public Uri Url { get; private set; }
    }

    /// <summary>The answer of an interceptor to a request: the resource's bytes and media type.</summary>
    public class ResourceResponse
    {
        public ResourceResponse(byte[] buffer, string mediaType)
        {
            Buffer = buffer;
            MediaType = mediaType;
        }

        public byte[] Buffer { get; private set; }
        public string MediaType { get; private set; }
    }

    public class WebConfig
    {
        public LogLevel LogLevel { get; set; }
        public string UserAgent { get; set; }
        public string RemoteDebuggingHost { get; set; }
        public int RemoteDebuggingPort { get; set; }
        public string LogPath { get; set; }
    }

    /// <summary>The web core shared by all web controls: started once, shut down at exit.</summary>
    public static class WebCore
    {
        public static bool IsRunning { get; private set; }

        public static IResourceInterceptor ResourceInterceptor { get; set; }

        public static void Initialize(WebConfig config, bool start)
        {
            IsRunning = start;
        }

        public static void Shutdown()
        {
            IsRunning = false;
        }
    }

    /// <summary>A script value. There is no script engine behind this stand-in, so every value is undefined.</summary>
    public struct JSValue
    {
        public static readonly JSValue Undefined = new JSValue();

        public bool IsUndefined { get { return true; } }
        public bool IsNull { get { return false; } }
        public bool IsBoolean { get { return false; } }
        public bool IsString { get { return false; } }
        public bool IsInteger { get { return false; } }
        public bool IsDouble { get { return false; } }
        public bool IsNumber { get { return false; } }
        public bool IsObject { get { return false; } }
        public bool IsArray { get { return false; } }

        public static explicit operator bool(JSValue value)
        {
            throw new InvalidCastException("The value is undefined.");
        }

        public static explicit operator string(JSValue value)
        {
            throw new InvalidCastException("The value is undefined.");
        }

        public static explicit operator JSObject(JSValue value)
        {
            throw new InvalidCastException("The value is undefined.");
        }
    }

    public class JSObject
    {
    }

    public struct AweRect
    {
        public AweRect(int x, int y, int width, int height)
            : this()
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public int X { get; private set; }
        public int Y { get; private set; }
        public int Width { get; private set; }
        public int Height { get; private set; }
    }

    public class PrintConfig
    {
        /// <summary>Letter paper at 72 dots per inch.</summary>
        public static PrintConfig Default
        {
            get { return new PrintConfig { Dpi = 72, PageSize = new AweRect(0, 0, 612, 792) }; }
        }

        public int Dpi { get; set; }
        public AweRect PageSize { get; set; }
        public bool PrintSelectionOnly { get; set; }
        public bool SplitPagesIntoMultipleFiles { get; set; }
    }

    public class FrameEventArgs : EventArgs
    {
        public FrameEventArgs(bool isMainFrame)
        {
            IsMainFrame = isMainFrame;
        }

        public bool IsMainFrame { get; private set; }
    }

    public class LoadingFrameEventArgs : FrameEventArgs
    {
        public LoadingFrameEventArgs(bool isMainFrame)
            : base(isMainFrame)
        {
        }
    }

    public class UrlEventArgs : EventArgs
    {
    }

    public class WebContextMenuInfo
    {
        public WebContextMenuInfo(int mouseX, int mouseY)
        {
            MouseX = mouseX;
            MouseY = mouseY;
        }

        public int MouseX { get; private set; }
        public int MouseY { get; private set; }
    }

    public class ContextMenuEventArgs : EventArgs
    {
        public ContextMenuEventArgs(WebContextMenuInfo info)
        {
            Info = info;
        }

        public WebContextMenuInfo Info { get; private set; }
        public bool Handled { get; set; }
    }

    public class ShowCreatedWebViewEventArgs : EventArgs
    {
        public ShowCreatedWebViewEventArgs(Uri targetUrl)
        {
            TargetURL = targetUrl;
        }

        public Uri TargetURL { get; private set; }
        public bool Cancel { get; set; }
    }

    public class PrintOperationEventArgs : EventArgs
    {
    }

    public class PrintCompleteEventArgs : EventArgs
    {
        public PrintCompleteEventArgs(string[] files)
        {
            Files = files;
        }

        public string[] Files { get; private set; }
    }
}
