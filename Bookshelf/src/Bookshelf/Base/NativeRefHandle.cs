/*
 * Owns a native boost.rf pointer given at construction. GetRef and the dereference operator return
 * it, or throw ObjectDisposedException when it is null. Reset installs a new pointer and, if the
 * old one differs and is non-null, calls ReleaseRfCount and then delete on the old one. Release
 * hands the pointer out and clears the field without freeing it.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using vst;

namespace Bookshelf.Base
{
    internal partial class NativeRefHandle : IDisposable
    {
        private unsafe boost.rf* fPtr;

        public unsafe boost.rf* Release()
        {
            boost.rf* result = fPtr;
            fPtr = null;
            return result;
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose(bool disposing)
        {
            ReleaseNative();
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        public unsafe NativeRefHandle(boost.rf* ptr)
        {
            fPtr = ptr;
        }

        [SpecialName]
        public unsafe static boost.rf* op_PointerDereference(NativeRefHandle inst)
        {
            return inst.GetRef();
        }

        public unsafe boost.rf* GetRef()
        {
            boost.rf* result = fPtr;
            if (0 == (long)result)
            {
                throw new ObjectDisposedException(string.Empty);
            }
            return result;
        }

        public unsafe void Reset(boost.rf* ptr)
        {
            boost.rf* old = fPtr;
            // Resetting to the pointer already held is a no-op; without this check the object the
            // handle still points at would be freed.
            if (ptr != old)
            {
                fPtr = ptr;
                if (0L != (long)old)
                {
                    Module1.ReleaseRfCount(old);
                    Module1.delete(old);
                }
            }
        }

        public unsafe void Reset()
        {
            Reset(null);
        }
    }
}
