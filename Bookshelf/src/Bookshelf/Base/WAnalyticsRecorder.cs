/*
 * Static analytics controls fetch the native recorder from Module1.GetAnalyticsRecorder and
 * forward each request to one native call; searches are recorded as a single formatted string.
 * SharedControlBlock mirrors an 8-byte native block whose count is reached at byte offset 4.
 * SharedPtrHolder, WeakPtrHolder and PdfViewHolder each own one native pointer. A null pointer
 * means empty, and their dereference or member-selection operators throw ObjectDisposedException
 * in that state. Release hands the pointer out and clears the field. Reset swaps in a new pointer
 * and destroys the count at offset 4 before deleting the old object.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace Bookshelf.Base
{
    public class WAnalyticsRecorder
    {
        /// <summary>
        /// Each call fetches the recorder again from Module1.GetAnalyticsRecorder rather than
        /// caching it, and the same holds for Pause, Resume and OnShutdown.
        /// </summary>
        public static unsafe void SetEnabled([MarshalAs(UnmanagedType.U1)] bool enabled)
        {
            Module1.SetAnalyticsEnabled(Module1.GetAnalyticsRecorder(), enabled);
        }
        public static unsafe void Pause()
        {
            Module1.PauseAnalytics(Module1.GetAnalyticsRecorder());
        }
        public static unsafe void Resume()
        {
            Module1.ResumeAnalytics(Module1.GetAnalyticsRecorder());
        }
        public static unsafe void OnShutdown()
        {
            Module1.ShutdownAnalytics(Module1.GetAnalyticsRecorder());
        }
        /// <summary>
        /// The event text joins "Search", the ISBN and the search text with single spaces; for
        /// example "123" and "moby dick" give "Search 123 moby dick". A null argument concatenates
        /// as empty, leaving two adjacent spaces.
        /// </summary>
        public static void RecordSearch(string inISBN, string inSearchText)
        {
            Module1.RecordAnalyticsEvent("Search " + inISBN + " " + inSearchText);
        }
    }
}

namespace boost
{
    /// <summary>
    /// Sequential layout of exactly 8 bytes, which ReleaseSharedCount depends on when it addresses
    /// the shared count at byte offset 4.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    [NativeCppClass]
    internal struct SharedControlBlock
    {
        [SpecialName]
        public static unsafe void CopyFrom(SharedControlBlock* target, SharedControlBlock* source)
        {
            Module1.CopySharedControlBlock(target, source);
        }

        [SpecialName]
        public static unsafe void ReleaseSharedCount(SharedControlBlock* block)
        {
            // The pointer is cast to bytes so that adding 4 moves four bytes rather than four
            // blocks; the result is treated as the shared count.
            Module1.DestroySharedCount((boost.detail.shared_count*)((byte*)block + 4));
        }
    }
}

namespace Bookshelf.Base
{
    internal partial class SharedPtrHolder : IDisposable
    {
        /// <summary>
        /// Owned native pointer; null means empty or released, and GetRef throws in that state.
        /// </summary>
        private unsafe boost.SharedRef* fPtr;

        private void OnFinalize()
        {
            this.OnDispose();
        }

        /// <summary>
        /// Hands the pointer to the caller and clears the field, so a later Reset on this holder
        /// will not destroy it; the caller then owns its cleanup.
        /// </summary>
        public unsafe boost.SharedRef* Release()
        {
            boost.SharedRef* result = this.fPtr;
            this.fPtr = null;
            return result;
        }

        /// <summary>
        /// Both branches call OnDispose, so finalization and explicit disposal run the same
        /// cleanup.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                this.OnDispose();
            }
            else
            {
                this.OnDispose();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        public unsafe SharedPtrHolder(boost.SharedRef* ptr)
        {
            this.fPtr = ptr;
        }

        [SpecialName]
        public static unsafe boost.SharedRef* op_PointerDereference(SharedPtrHolder inst)
        {
            return inst.GetRef();
        }

        /// <summary>
        /// Throws ObjectDisposedException with an empty message when the pointer is null, for
        /// example after Release or Reset().
        /// </summary>
        public unsafe boost.SharedRef* GetRef()
        {
            boost.SharedRef* result = this.fPtr;
            if (result == null)
            {
                throw new ObjectDisposedException(string.Empty);
            }
            return result;
        }

        /// <summary>
        /// Only a different pointer triggers work, so passing the pointer already held is a no-op
        /// and cannot free it while it is still stored. The field is updated before the old object
        /// is destroyed, so if destruction throws the holder already points at the new value.
        /// </summary>
        public unsafe void Reset(boost.SharedRef* ptr)
        {
            boost.SharedRef* old = this.fPtr;
            if (ptr != old)
            {
                this.fPtr = ptr;
                if (old != null)
                {
                    // The count at byte offset 4 is destroyed first, because delete frees the
                    // memory that holds it.
                    Module1.DestroySharedCount((boost.detail.shared_count*)((byte*)old + 4));
                    Module1.delete(old);
                }
            }
        }

        /// <summary>
        /// Empties the holder and destroys the previous object, if there was one.
        /// </summary>
        public unsafe void Reset()
        {
            this.Reset(null);
        }
    }

    internal partial class WeakPtrHolder : IDisposable
    {
        private unsafe boost.WeakRef* fPtr;

        private void OnFinalize()
        {
            OnDispose();
        }

        /// <summary>
        /// Same ownership hand-off as SharedPtrHolder.Release: the field is cleared, so Reset no
        /// longer destroys the returned pointer.
        /// </summary>
        public unsafe boost.WeakRef* Release()
        {
            boost.WeakRef* result = fPtr;
            fPtr = null;
            return result;
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                OnDispose();
            }
            else
            {
                OnDispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        public unsafe WeakPtrHolder(boost.WeakRef* ptr)
        {
            fPtr = ptr;
        }

        /// <summary>
        /// Starts empty; HasRef returns false until Reset stores a pointer.
        /// </summary>
        public unsafe WeakPtrHolder()
        {
            fPtr = null;
        }

        [SpecialName]
        public static unsafe boost.WeakRef* op_MemberSelection(WeakPtrHolder inst)
        {
            boost.WeakRef* result = inst.fPtr;
            if (result == null)
            {
                throw new ObjectDisposedException(string.Empty);
            }
            return result;
        }

        /// <summary>
        /// Unlike op_MemberSelection, returns null without throwing, so callers can test for an
        /// empty holder.
        /// </summary>
        public unsafe boost.WeakRef* Get()
        {
            return fPtr;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool HasRef()
        {
            return fPtr != null;
        }

        public unsafe void Reset(boost.WeakRef* ptr)
        {
            boost.WeakRef* old = fPtr;
            if (ptr != old)
            {
                fPtr = ptr;
                if (old != null)
                {
                    // Mirrors SharedPtrHolder.Reset, but destroys a weak count at offset 4 instead
                    // of a shared count.
                    Module1.DestroyWeakCount((boost.detail.weak_count*)((byte*)old + 4));
                    Module1.delete(old);
                }
            }
        }

        public unsafe void Reset()
        {
            Reset(null);
        }
    }

    internal partial class PdfViewHolder : IDisposable
    {
        private unsafe dorrezo.PDFView* fPtr;

        private void OnFinalize()
        {
            this.OnDispose();
        }

        public unsafe dorrezo.PDFView* Release()
        {
            dorrezo.PDFView* result = this.fPtr;
            this.fPtr = null;
            return result;
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                this.OnDispose();
            }
            else
            {
                this.OnDispose();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Starts with no view, so member selection throws until a pointer is stored.
        /// </summary>
        public unsafe PdfViewHolder()
        {
            this.fPtr = null;
        }

        [SpecialName]
        public static unsafe dorrezo.PDFView* op_MemberSelection(PdfViewHolder inst)
        {
            dorrezo.PDFView* result = inst.fPtr;
            if (result == null)
            {
                throw new ObjectDisposedException(string.Empty);
            }
            return result;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool HasRef()
        {
            return this.fPtr != null;
        }

        public unsafe void Reset()
        {
            this.Reset(null);
        }
    }
}
