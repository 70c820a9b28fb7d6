/*
 * Wraps a LicenseUpdate pointer for managed callers, with a null field meaning the handle is empty
 * or released. op_MemberSelection throws ObjectDisposedException on a null field instead of
 * returning it. The finalizer path and Dispose both call nxd.
 */
namespace Bookshelf.Base
{
    using System;
    using System.Runtime.ExceptionServices;
    using System.Runtime.InteropServices;
    using dorrezo;
    partial class LicenseUpdateHandle : IDisposable
    {
        private unsafe void FinalizeTarget()
        {
            this.nxd();
        }

        public unsafe LicenseUpdateHandle()
        {
            this.fPtr = null;
        }

        public static unsafe LicenseUpdate* op_MemberSelection(LicenseUpdateHandle inst)
        {
            LicenseUpdate* fPtr = inst.fPtr;
            if (null == fPtr)
            {
                throw new ObjectDisposedException(string.Empty);
            }
            return fPtr;
        }

        /// <summary>
        /// The field is cleared before the old value is returned, so later op_MemberSelection calls
        /// on this handle throw.
        /// </summary>
        public unsafe LicenseUpdate* Release()
        {
            LicenseUpdate* fPtr = this.fPtr;
            this.fPtr = null;
            return fPtr;
        }

        public unsafe void Reset()
        {
            this.Reset(null);
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            this.nxd();
        }

        /// <summary>
        /// SuppressFinalize stops the finalizer path from calling nxd a second time after an
        /// explicit Dispose.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        private unsafe LicenseUpdate* fPtr;

    }
}
