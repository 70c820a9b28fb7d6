using System;
using System.Runtime.InteropServices;

namespace Bookshelf.Shell.Browser
{
    /// <summary>
    /// The Internet Explorer interfaces the IE browser reaches through the hosted document: the service that hands out
    /// the web browser object, and the web browser's print, copy, zoom and stop commands (called through IDispatch).
    /// </summary>
    public static class IEInterop
    {
        /// <summary>SID_SWebBrowserApp: the service id under which the document's host hands out its web browser.</summary>
        public static readonly Guid IID_WebBrowserApp = new Guid("0002DF05-0000-0000-C000-000000000046");
    }

    [ComImport, Guid("EAB22AC1-30C1-11CF-A7EB-0000C05BAE0B"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IWebBrowser
    {
    }

    [ComImport, Guid("D30C1661-CDAF-11D0-8A3E-00C04FC9E26E"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IWebBrowser2
    {
        [DispId(106)]
        void Stop();

        [DispId(502)]
        void ExecWB(OLECMDID cmdID, OLECMDEXECOPT cmdexecopt, [In, Optional] ref object pvaIn, [In, Out, Optional] ref object pvaOut);
    }

    public enum OLECMDID
    {
        OLECMDID_PRINT = 6,
        OLECMDID_COPY = 12,
        OLECMDID_OPTICAL_ZOOM = 63
    }

    /// <summary>The COM service provider of the hosted document (not System.IServiceProvider).</summary>
    [ComImport, Guid("6D5140C1-7436-11CE-8034-00AA006009FA"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IServiceProvider
    {
        [return: MarshalAs(UnmanagedType.IUnknown)]
        object QueryService(ref Guid guidService, ref Guid riid);
    }
}
