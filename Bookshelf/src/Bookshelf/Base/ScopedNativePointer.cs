namespace Bookshelf.Base
{
    using boost;
    using System;
    using System.Runtime.ExceptionServices;
    using System.Runtime.InteropServices;
    partial class ScopedNativePointer : IDisposable
    {
        private unsafe void FinalizeTarget()
        {
            nww();
        }

        public unsafe ScopedNativePointer()
        {
            this.fPtr = null;
        }

        public static unsafe NativeResource* op_PointerDereference(ScopedNativePointer inst)
        {
            return inst.GetRef();
        }

        public unsafe NativeResource* GetRef()
        {
            NativeResource* fPtr = this.fPtr;
            if (null == fPtr)
            {
                throw new ObjectDisposedException(string.Empty);
            }
            return fPtr;
        }

        public unsafe NativeResource* Release()
        {
            NativeResource* fPtr = this.fPtr;
            this.fPtr = null;
            return fPtr;
        }

        public unsafe void Reset(NativeResource* ptr)
        {
            if (ptr != this.fPtr)
            {
                NativeResource* fPtr = this.fPtr;
                this.fPtr = ptr;
                if (null != fPtr)
                {
                    Module1.jwo(&(fPtr->fPi));
                    Module1.delete(fPtr);
                }
            }
        }

        public unsafe void Reset()
        {
            this.Reset(null);
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            this.nww();
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        private unsafe NativeResource* fPtr;

    }
}
