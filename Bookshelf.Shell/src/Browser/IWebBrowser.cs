/*
 * Declares COM interop types for driving a browser object through IDispatch. IWebBrowserApp
 * extends IWebBrowser with navigation, window geometry, status and property-bag members, each
 * bound to a fixed dispatch ID. Every member is marked InternalCall and has no body, so the
 * runtime forwards each call to the COM object behind the interface. OLECMDEXECOPT and OLECMD
 * supply command option values and a command record. The SHDocVw types let managed code subscribe
 * to NewWindow2 through a connection-point sink.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
namespace Bookshelf.Shell.Browser 
{
	/// <summary>
	/// ComImport with the Guid binds this to an existing COM interface rather than defining a new
	/// one; DefaultMember("Name") matches the DispId 0 property near the end, which COM treats as
	/// the default member.
	/// </summary>
	[ComImport, Guid("0002DF05-0000-0000-C000-000000000046"), DefaultMember("Name"), SuppressUnmanagedCodeSecurity, TypeLibType((short)4176)]
	public interface IWebBrowserApp : IWebBrowser
	{
		[DispId(100), MethodImpl(MethodImplOptions.InternalCall)]
		void GoBack();

		[DispId(101), MethodImpl(MethodImplOptions.InternalCall)]
		void GoForward();

		[DispId(102), MethodImpl(MethodImplOptions.InternalCall)]
		void GoHome();

		[DispId(103), MethodImpl(MethodImplOptions.InternalCall)]
		void GoSearch();

		/// <summary>
		/// URL crosses as a BSTR and each optional argument as a VARIANT passed by reference;
		/// callers that support COM optional arguments may leave the Optional ones out, and a
		/// missing value is sent in their place.
		/// </summary>
		[DispId(104), MethodImpl(MethodImplOptions.InternalCall)]
		void Navigate(
			[In, MarshalAs(UnmanagedType.BStr)] string URL,
			[In, Optional, MarshalAs(UnmanagedType.Struct)] ref object Flags,
			[In, Optional, MarshalAs(UnmanagedType.Struct)] ref object TargetFrameName,
			[In, Optional, MarshalAs(UnmanagedType.Struct)] ref object PostData,
			[In, Optional, MarshalAs(UnmanagedType.Struct)] ref object Headers);

		[DispId(-550), MethodImpl(MethodImplOptions.InternalCall)]
		void Refresh();

		[DispId(105), MethodImpl(MethodImplOptions.InternalCall)]
		void Refresh2([In, Optional, MarshalAs(UnmanagedType.Struct)] ref object Level);

		[DispId(106), MethodImpl(MethodImplOptions.InternalCall)]
		void Stop();

		[DispId(200)]
		object Application { [DispId(200), MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.IDispatch)] get; }

		[DispId(201)]
		object Parent { [DispId(201), MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.IDispatch)] get; }

		[DispId(202)]
		object Container { [DispId(202), MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.IDispatch)] get; }

		[DispId(203)]
		object Document { [DispId(203), MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.IDispatch)] get; }

		[DispId(204)]
		bool TopLevelContainer { [DispId(204), MethodImpl(MethodImplOptions.InternalCall)] get; }

		[DispId(205)]
		string Type { [DispId(205), MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.BStr)] get; }

		/// <summary>
		/// Getter and setter share one DispId; COM tells them apart by whether the call is a
		/// property-get or a property-put.
		/// </summary>
		[DispId(206)]
		int Left { [DispId(206), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(206), MethodImpl(MethodImplOptions.InternalCall)][param: In] set; }

		[DispId(207)]
		int Top { [DispId(207), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(207), MethodImpl(MethodImplOptions.InternalCall)][param: In] set; }

		[DispId(208)]
		int Width { [DispId(208), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(208), MethodImpl(MethodImplOptions.InternalCall)][param: In] set; }

		[DispId(209)]
		int Height { [DispId(209), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(209), MethodImpl(MethodImplOptions.InternalCall)][param: In] set; }

		[DispId(210)]
		string LocationName { [DispId(210), MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.BStr)] get; }

		[DispId(211)]
		string LocationURL { [DispId(211), MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.BStr)] get; }

		[DispId(212)]
		bool Busy { [DispId(212), MethodImpl(MethodImplOptions.InternalCall)] get; }

		[DispId(300), MethodImpl(MethodImplOptions.InternalCall)]
		void Quit();

		/// <summary>
		/// Both values are in/out by reference, so the caller's variables are overwritten with the
		/// values the COM object returns.
		/// </summary>
		[DispId(301), MethodImpl(MethodImplOptions.InternalCall)]
		void ClientToWindow([In, Out] ref int pcx, [In, Out] ref int pcy);

		/// <summary>
		/// PutProperty and GetProperty store and read a VARIANT under a BSTR name; GetProperty's
		/// VARIANT result comes back as an object.
		/// </summary>
		[DispId(302), MethodImpl(MethodImplOptions.InternalCall)]
		void PutProperty([In, MarshalAs(UnmanagedType.BStr)] string Property, [In, MarshalAs(UnmanagedType.Struct)] object vtValue);

		[DispId(303), MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.Struct)]
		object GetProperty([In, MarshalAs(UnmanagedType.BStr)] string Property);

		[DispId(0)]
		string Name { [DispId(0), MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.BStr)] get; }

		[DispId(-515)]
		int HWND { [DispId(-515), MethodImpl(MethodImplOptions.InternalCall)] get; }

		[DispId(400)]
		string FullName { [DispId(400), MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.BStr)] get; }

		[DispId(401)]
		string Path { [DispId(401), MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.BStr)] get; }

		[DispId(402)]
		bool Visible { [DispId(402), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(402), MethodImpl(MethodImplOptions.InternalCall)][param: In] set; }

		[DispId(403)]
		bool StatusBar { [DispId(403), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(403), MethodImpl(MethodImplOptions.InternalCall)][param: In] set; }

		[DispId(404)]
		string StatusText { [DispId(404), MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.BStr)] get; [DispId(404), MethodImpl(MethodImplOptions.InternalCall)][param: In, MarshalAs(UnmanagedType.BStr)] set; }

		[DispId(405)]
		int ToolBar { [DispId(405), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(405), MethodImpl(MethodImplOptions.InternalCall)][param: In] set; }

		[DispId(406)]
		bool MenuBar { [DispId(406), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(406), MethodImpl(MethodImplOptions.InternalCall)][param: In] set; }

		[DispId(407)]
		bool FullScreen { [DispId(407), MethodImpl(MethodImplOptions.InternalCall)] get; [DispId(407), MethodImpl(MethodImplOptions.InternalCall)][param: In] set; }
	}

    /// <summary>
    /// Members take implicit values 0 through 3 in declaration order; these numbers cross the COM
    /// boundary, so the order must stay as is.
    /// </summary>
    public enum OLECMDEXECOPT
    {
        OLECMDEXECOPT_DODEFAULT,
        OLECMDEXECOPT_PROMPTUSER,
        OLECMDEXECOPT_DONTPROMPTUSER,
        OLECMDEXECOPT_SHOWHELP
    };

    /// <summary>
    /// Two uint fields in the default sequential layout; CLSCompliant(false) is needed because uint
    /// is not a CLS type.
    /// </summary>
    [CLSCompliant(false)]
    public struct OLECMD
    {
        public uint cmdID;
        public uint cmdf;
    }

}

namespace SHDocVw {
	/// <summary>
	/// ComEventInterface names DWebBrowserEvents2 as the source interface, so adding a NewWindow2
	/// handler makes the runtime hook a sink to the COM object; TypeIdentifier marks this as an
	/// embeddable, type-equivalent interop type.
	/// </summary>
	[ComImport, Guid("34A715A0-6587-11D0-924A-0020AFC7AC4D"), ComEventInterface(typeof(DWebBrowserEvents2), typeof(DWebBrowserEvents2)), TypeIdentifier("EAB22AC0-30C1-11CF-A7EB-0000C05BAE0B", "SHDocVw.DWebBrowserEvents2_Event")]
	public interface DWebBrowserEvents2_Event
	{
		event DWebBrowserEvents2_NewWindow2EventHandler NewWindow2;
	}

	/// <summary>
	/// Dispatch-only interface sharing the event interface's Guid, so incoming events arrive by
	/// DispId.
	/// </summary>
	[ComImport, InterfaceType(ComInterfaceType.InterfaceIsIDispatch), Guid("34A715A0-6587-11D0-924A-0020AFC7AC4D"), TypeIdentifier]
	public interface DWebBrowserEvents2 
	{
        /// <summary>
        /// PreserveSig stops HRESULT-to-exception translation; both arguments are by reference, so
        /// whatever the handler writes to ppDisp and Cancel is returned to the event source.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall | MethodImplOptions.PreserveSig), DispId(0xfb)]
        void NewWindow2([In, Out, MarshalAs(UnmanagedType.IDispatch)] ref object ppDisp, [In, Out] ref bool Cancel);
    }
}
