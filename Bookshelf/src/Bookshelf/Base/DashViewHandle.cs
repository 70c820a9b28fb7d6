/*
 * Wraps one native DashView pointer that starts null and is handed out through the
 * member-selection operator, which throws ObjectDisposedException while no pointer is held.
 * Release detaches the pointer without freeing it. Dispose runs ReleaseNative and then suppresses
 * finalization.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using vst;

namespace Bookshelf.Base
{
    internal partial class DashViewHandle : IDisposable
    {
        private unsafe DashView* fPtr;

        public unsafe DashViewHandle()
        {
            fPtr = null;
        }

        [SpecialName]
        public unsafe static DashView* op_MemberSelection(DashViewHandle inst)
        {
            DashView* result = inst.fPtr;
            if (0 == (long)result)
            {
                throw new ObjectDisposedException(string.Empty);
            }
            return result;
        }

        public unsafe DashView* Release()
        {
            DashView* result = fPtr;
            // After clearing, HasRef returns false and member selection throws, so the caller now
            // owns the returned pointer.
            fPtr = null;
            return result;
        }

        public unsafe bool HasRef()
        {
            return 0 != (long)fPtr;
        }

        public unsafe void Reset()
        {
            Reset(null);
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
    }
}
