using System;
using System.Runtime.InteropServices;

namespace Bookshelf.Base
{
    /// <summary>
    /// One request of Internet Explorer for an epub:// URL (an asynchronous pluggable protocol of urlmon): Start asks
    /// WEPUBHttpAPP for the document and reports it to the sink at once; Read hands out its bytes.
    /// </summary>
    [ComVisible(true)]
    public class WEPUBProtocol : IInternetProtocol
    {
        private const int S_OK = 0;
        private const int S_FALSE = 1;
        private const int E_NOTIMPL = unchecked((int)0x80004001);
        private const int INET_E_RESOURCE_NOT_FOUND = unchecked((int)0x800C0005);
        private const uint BINDSTATUS_VERIFIEDMIMETYPEAVAILABLE = 40;
        private const uint BSCF_FIRSTDATANOTIFICATION = 0x1;
        private const uint BSCF_LASTDATANOTIFICATION = 0x4;
        private const uint BSCF_DATAFULLYAVAILABLE = 0x8;

        private byte[] fData;
        private int fPosition;

        #region IInternetProtocol

        public int Start(string szUrl, IInternetProtocolSink pOIProtSink, IntPtr pOIBindInfo, uint grfPI, IntPtr dwReserved)
        {
            string mediaType;
            fData = WEPUBHttpAPP.GetDocument(szUrl, out mediaType);
            if (fData == null)
            {
                return INET_E_RESOURCE_NOT_FOUND;
            }
            pOIProtSink.ReportProgress(BINDSTATUS_VERIFIEDMIMETYPEAVAILABLE, mediaType);
            pOIProtSink.ReportData(BSCF_FIRSTDATANOTIFICATION | BSCF_LASTDATANOTIFICATION | BSCF_DATAFULLYAVAILABLE, (uint)fData.Length, (uint)fData.Length);
            pOIProtSink.ReportResult(S_OK, 0, null);
            return S_OK;
        }

        public int Continue(IntPtr pProtocolData)
        {
            return S_OK;
        }

        public int Abort(int hrReason, uint dwOptions)
        {
            return S_OK;
        }

        public int Terminate(uint dwOptions)
        {
            fData = null;
            return S_OK;
        }

        public int Suspend()
        {
            return E_NOTIMPL;
        }

        public int Resume()
        {
            return E_NOTIMPL;
        }

        public int Read(IntPtr pv, uint cb, out uint pcbRead)
        {
            int count = fData != null ? Math.Min((int)cb, fData.Length - fPosition) : 0;
            if (count > 0)
            {
                Marshal.Copy(fData, fPosition, pv, count);
                fPosition += count;
            }
            pcbRead = (uint)count;
            return fData != null && fPosition < fData.Length ? S_OK : S_FALSE;
        }

        public int Seek(long dlibMove, uint dwOrigin, out ulong plibNewPosition)
        {
            plibNewPosition = 0;
            return E_NOTIMPL;
        }

        public int LockRequest(uint dwOptions)
        {
            return S_OK;
        }

        public int UnlockRequest()
        {
            return S_OK;
        }

        #endregion

        /// <summary>The class factory registered with the session for a protocol: a new WEPUBProtocol per request.</summary>
        [ComVisible(true)]
        public class Factory : IClassFactory
        {
            private static readonly Guid kClassID = new Guid("3A9E4C5B-7D1F-4B2A-9C6E-5F8D0B1A2E47");

            public void Register(string inProtocol)
            {
                IInternetSession session;
                Guid classID = kClassID;
                if (CoInternetGetSession(0, out session, 0) == S_OK)
                {
                    session.RegisterNameSpace(this, ref classID, inProtocol, 0, null, 0);
                }
            }

            public void Unregister(string inProtocol)
            {
                IInternetSession session;
                if (CoInternetGetSession(0, out session, 0) == S_OK)
                {
                    session.UnregisterNameSpace(this, inProtocol);
                }
            }

            public int CreateInstance(IntPtr pUnkOuter, ref Guid riid, out IntPtr ppvObject)
            {
                IntPtr unknown = Marshal.GetIUnknownForObject(new WEPUBProtocol());
                int result = Marshal.QueryInterface(unknown, ref riid, out ppvObject);
                Marshal.Release(unknown);
                return result;
            }

            public int LockServer(bool fLock)
            {
                return S_OK;
            }
        }

        [DllImport("urlmon.dll")]
        private static extern int CoInternetGetSession(uint dwSessionMode, out IInternetSession ppIInternetSession, uint dwReserved);
    }

    #region urlmon interfaces

    [ComImport, Guid("00000001-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IClassFactory
    {
        [PreserveSig]
        int CreateInstance(IntPtr pUnkOuter, ref Guid riid, out IntPtr ppvObject);

        [PreserveSig]
        int LockServer(bool fLock);
    }

    [ComImport, Guid("79EAC9E7-BAF9-11CE-8C82-00AA004BA90B"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IInternetSession
    {
        [PreserveSig]
        int RegisterNameSpace(IClassFactory pCF, ref Guid rclsid, [MarshalAs(UnmanagedType.LPWStr)] string pwzProtocol,
            uint cPatterns, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr)] string[] ppwzPatterns, uint dwReserved);

        [PreserveSig]
        int UnregisterNameSpace(IClassFactory pCF, [MarshalAs(UnmanagedType.LPWStr)] string pszProtocol);
    }

    [ComImport, Guid("79EAC9E5-BAF9-11CE-8C82-00AA004BA90B"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IInternetProtocolSink
    {
        void Switch(IntPtr pProtocolData);

        void ReportProgress(uint ulStatusCode, [MarshalAs(UnmanagedType.LPWStr)] string szStatusText);

        void ReportData(uint grfBSCF, uint ulProgress, uint ulProgressMax);

        void ReportResult(int hrResult, uint dwError, [MarshalAs(UnmanagedType.LPWStr)] string szResult);
    }

    /// <summary>IInternetProtocol with the methods of IInternetProtocolRoot first, in their order.</summary>
    [ComImport, Guid("79EAC9E4-BAF9-11CE-8C82-00AA004BA90B"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IInternetProtocol
    {
        [PreserveSig]
        int Start([MarshalAs(UnmanagedType.LPWStr)] string szUrl, IInternetProtocolSink pOIProtSink, IntPtr pOIBindInfo, uint grfPI, IntPtr dwReserved);

        [PreserveSig]
        int Continue(IntPtr pProtocolData);

        [PreserveSig]
        int Abort(int hrReason, uint dwOptions);

        [PreserveSig]
        int Terminate(uint dwOptions);

        [PreserveSig]
        int Suspend();

        [PreserveSig]
        int Resume();

        [PreserveSig]
        int Read(IntPtr pv, uint cb, out uint pcbRead);

        [PreserveSig]
        int Seek(long dlibMove, uint dwOrigin, out ulong plibNewPosition);

        [PreserveSig]
        int LockRequest(uint dwOptions);

        [PreserveSig]
        int UnlockRequest();
    }

    #endregion
}
