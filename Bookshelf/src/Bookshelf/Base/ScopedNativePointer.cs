/*
 * Scoped owner of a NativeResource pointer. GetRef, also reached through op_PointerDereference,
 * throws ObjectDisposedException while the field is null. Release hands the pointer out and
 * empties the scope. Reset swaps in another pointer and frees the one it replaces. The finalizer
 * and Dispose both route through ReleaseNative.
 */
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
            ReleaseNative();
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
            NativeResource* result = this.fPtr;
            if (null == result)
            {
                throw new ObjectDisposedException(string.Empty);
            }
            return result;
        }

        public unsafe NativeResource* Release()
        {
            NativeResource* result = this.fPtr;
            this.fPtr = null;
            return result;
        }

        /// <summary>
        /// Nothing happens when ptr equals the held pointer, so resetting to the same value never
        /// frees it. The field is switched first and only then is the old pointer cleaned up:
        /// Module1.jwo runs on its fPi member, then Module1.delete runs on the object itself. A
        /// null old pointer skips both calls.
        /// </summary>
        public unsafe void Reset(NativeResource* ptr)
        {
            if (ptr != this.fPtr)
            {
                NativeResource* old = this.fPtr;
                this.fPtr = ptr;
                if (null != old)
                {
                    Module1.jwo(&(old->fPi));
                    Module1.delete(old);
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
            this.ReleaseNative();
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        private unsafe NativeResource* fPtr;

    }
}
