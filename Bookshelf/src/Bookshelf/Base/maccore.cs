/*
 * Wraps native Bookshelf data for managed callers. WTextRange keeps a start and end pair that may
 * be reversed and converts to and from a native range read as two ints. The holder classes each
 * own one raw native pointer: reading it after it has been cleared throws ObjectDisposedException,
 * and replacing it hands the old object to native release calls before deleting it. WBigBrother
 * builds text messages for RecordAnalyticsEvent, and WSearchTermsWorker forwards its calls to
 * Module1 routines.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using boost;
using vst;

namespace Bookshelf.Base
{
    /// <summary>
    /// A managed text range whose Start may be greater than End; only Length, Normalize,
    /// NormalizeAndCollapse and CopyToRange account for that order.
    /// </summary>
    public sealed class WTextRange
    {
        private int fStart;
        private int fEnd;

        public WTextRange(int inBegin, int inEnd)
        {
            fStart = inBegin;
            fEnd = inEnd;
        }

        public WTextRange(WTextRange inOther)
        {
            fStart = inOther.fStart;
            fEnd = inOther.fEnd;
        }

        public WTextRange()
        {
            fStart = 0;
            fEnd = 0;
        }

        /// <summary>
        /// Reads the native range as two consecutive ints, start then end, and copies them as they
        /// are without reordering.
        /// </summary>
        internal unsafe WTextRange(OTextRange* inRange)
        {
            var range = (int*)inRange;
            fStart = range[0];
            fEnd = range[1];
        }

        /// <summary>
        /// Always writes the smaller value first without changing this object, so a range of Start
        /// 7 and End 3 is written as 3, 7 while this object still holds 7, 3.
        /// </summary>
        internal unsafe void CopyToRange(OTextRange* outRange)
        {
            var range = (int*)outRange;
            var start = fStart;
            var end = fEnd;
            if (start <= end)
            {
                range[0] = start;
                range[1] = fEnd;
            }
            else
            {
                range[0] = end;
                range[1] = fStart;
            }
        }

        public int Start
        {
            get { return fStart; }
            set { fStart = value; }
        }

        public int End
        {
            get { return fEnd; }
            set { fEnd = value; }
        }

        /// <summary>
        /// Uses the absolute difference so reversed ranges are not negative, so Start 7 and End 3
        /// gives 4, the same as Start 3 and End 7.
        /// </summary>
        public int Length
        {
            get { return Math.Abs(fEnd - fStart); }
        }

        public bool IsEmpty
        {
            // Marshals the result as a one-byte boolean for native callers.
            [return: MarshalAs(UnmanagedType.U1)]
            get { return fStart == fEnd; }
        }

        /// <summary>
        /// Swaps the ends in place when they are reversed, so Start 7 and End 3 becomes Start 3 and
        /// End 7; ordered ranges are left alone.
        /// </summary>
        public void Normalize()
        {
            var start = fStart;
            var end = fEnd;
            if (start > end)
            {
                fEnd = start;
                fStart = end;
            }
        }

        /// <summary>
        /// Keeps Start and moves End onto it, so a reversed range of Start 7 and End 3 collapses to
        /// 7, 7 rather than to its lower end.
        /// </summary>
        public void Collapse()
        {
            fEnd = fStart;
        }

        /// <summary>
        /// Orders the ends first, so Start 7 and End 3 collapses to 3, 3, where Collapse alone
        /// would give 7, 7.
        /// </summary>
        public void NormalizeAndCollapse()
        {
            var start = fStart;
            var end = fEnd;
            if (start > end)
            {
                fEnd = start;
                fStart = end;
            }

            fEnd = fStart;
        }
    }

    internal unsafe partial class SharedNativeRef : IDisposable
    {
        public SharedNativeRef(aur* ptr)
        {
            fPtr = ptr;
        }

        /// <summary>
        /// Mirrors a C++ dereference operator and shares GetRef's null check.
        /// </summary>
        public static aur* op_PointerDereference(SharedNativeRef inst)
        {
            return inst.GetRef();
        }

        /// <summary>
        /// Mirrors a C++ member-access operator and throws ObjectDisposedException when the pointer
        /// has been released or reset to null.
        /// </summary>
        public static aur* op_MemberSelection(SharedNativeRef inst)
        {
            var result = inst.fPtr;
            if (null == result)
            {
                throw new ObjectDisposedException(String.Empty);
            }

            return result;
        }

        private aur* fPtr;

        public aur* GetRef()
        {
            var result = this.fPtr;
            if (null == result)
            {
                throw new ObjectDisposedException(String.Empty);
            }

            return result;
        }

        /// <summary>
        /// Hands the pointer to the caller and clears the field, so a later Reset or Dispose will
        /// not release that object.
        /// </summary>
        public aur* Release()
        {
            var result = this.fPtr;
            this.fPtr = null;
            return result;
        }

        /// <summary>
        /// Does nothing when given the pointer already held, so it never releases the object it is
        /// about to keep. The new pointer is stored first; the old one then has the field four
        /// bytes into it passed to jwo as a boost shared_count, and is then passed to
        /// Module1.delete.
        /// </summary>
        public void Reset(aur* ptr)
        {
            var old = this.fPtr;
            if (ptr != old)
            {
                this.fPtr = ptr;
                if (!(null == old))
                {
                    Module1.jwo((boost.detail.shared_count*)((byte*)old + 4));
                    Module1.delete(old);
                }
            }
        }

        /// <summary>
        /// Clears the holder by releasing the current pointer through Reset(null).
        /// </summary>
        public void Reset()
        {
            Reset(null);
        }

        private void Destroy()
        {
            ReleaseUnmanagedResources();
        }

        /// <summary>
        /// Calls ReleaseUnmanagedResources whatever the value of disposing.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            ReleaseUnmanagedResources();
        }

        /// <summary>
        /// Suppresses finalization once resources have been released through Dispose(true).
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

    /// <summary>
    /// A static-only class that cannot be created from outside; each method formats one message and
    /// passes it to RecordAnalyticsEvent.
    /// </summary>
    public class WBigBrother
    {
        private WBigBrother() { }

        public static void ContentOpen(string inISBN)
        {
            Module1.RecordAnalyticsEvent("ContentOpen " + inISBN);
        }

        public static void ContentClose(string inISBN)
        {
            Module1.RecordAnalyticsEvent("ContentClose " + inISBN);
        }

        /// <summary>
        /// For ISBN 123 with deltas 2 and -1 the message is "ContentStats 123 notes 2 highlights
        /// -1"; negative deltas are passed through unchanged.
        /// </summary>
        public static void ContentStats(string inISBN, int inNotesDelta, int inHighlightsDelta)
        {
            Module1.RecordAnalyticsEvent(string.Format("ContentStats {0} notes {1} highlights {2}", inISBN, inNotesDelta, inHighlightsDelta));
        }

        public static void SingleQuery(string inISBN, int inHitCount)
        {
            Module1.RecordAnalyticsEvent(string.Format("SingleQuery {0} hits {1}", inISBN, inHitCount));
        }
    }

    internal unsafe partial class NativeRefHolder : IDisposable
    {
        private SharedPointerData* fPtr;

        private void Destroy()
        {
            ReleaseUnmanagedResources();
        }

        public static SharedPointerData* op_PointerDereference(NativeRefHolder inst)
        {
            return inst.GetRef();
        }

        public SharedPointerData* GetRef()
        {
            var result = this.fPtr;
            if (null == result)
            {
                throw new ObjectDisposedException(String.Empty);
            }

            return result;
        }

        /// <summary>
        /// Gives up ownership without touching the count, so the caller becomes responsible for
        /// releasing the returned pointer.
        /// </summary>
        public SharedPointerData* Release()
        {
            var result = this.fPtr;
            this.fPtr = null;
            return result;
        }

        /// <summary>
        /// Reports whether a pointer is held without throwing, unlike GetRef.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool HasRef()
        {
            return fPtr != null;
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            ReleaseUnmanagedResources();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public NativeRefHolder(SharedPointerData* ptr)
        {
            fPtr = ptr;
        }

        public NativeRefHolder()
        {
            fPtr = null;
        }

        public static SharedPointerData* op_MemberSelection(NativeRefHolder inst)
        {
            var result = inst.fPtr;
            if (null == result)
            {
                throw new ObjectDisposedException(String.Empty);
            }

            return result;
        }

        /// <summary>
        /// Follows the same order as SharedNativeRef.Reset: it ignores the same pointer, stores the
        /// new one, then passes the old object's count field at offset 4 to jwo and the object
        /// itself to Module1.delete.
        /// </summary>
        public void Reset(SharedPointerData* ptr)
        {
            var old = this.fPtr;
            if (ptr != old)
            {
                this.fPtr = ptr;
                if (!(null == old))
                {
                    Module1.jwo((boost.detail.shared_count*)((byte*)old + 4));
                    Module1.delete(old);
                }
            }
        }

        public void Reset()
        {
            Reset(null);
        }
    }

    public class WBookIndex
    {
        private WBookIndex() { }
    }
}

namespace boost
{
    /// <summary>
    /// An opaque 8-byte native object whose field four bytes in is treated as a boost shared_count,
    /// the same field the holders pass to jwo.
    /// </summary>
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal unsafe struct SharedPointerData
    {
        /// <summary>
        /// Passes both objects to klc unchanged.
        /// </summary>
        public static void CopyCount(SharedPointerData* target, SharedPointerData* source)
        {
            Module1.klc(target, source);
        }

        /// <summary>
        /// Passes only the count field at offset 4 to jwo and leaves the object's memory in place,
        /// unlike the holders' Reset.
        /// </summary>
        public static void ReleaseCount(SharedPointerData* instance)
        {
            Module1.jwo((detail.shared_count*)((byte*)instance + 4));
        }
    }
}

namespace Bookshelf.Base
{
    internal unsafe partial class BookItemsManagerHolder : IDisposable
    {
        public BookItemsManagerHolder()
        {
            fPtr = null;
        }

        private BookItemsManager* fPtr;

        private void Destroy()
        {
            ReleaseUnmanagedResources();
        }

        public static BookItemsManager* op_MemberSelection(BookItemsManagerHolder inst)
        {
            var result = inst.fPtr;
            if (null == result)
            {
                throw new ObjectDisposedException(String.Empty);
            }

            return result;
        }

        public BookItemsManager* Release()
        {
            var result = this.fPtr;
            this.fPtr = null;
            return result;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool HasRef()
        {
            return fPtr != null;
        }

        /// <summary>
        /// Unlike the shared holders, this passes the old object itself to kln rather than a count
        /// field, then passes it to Module1.delete; passing the pointer already held does nothing.
        /// </summary>
        public void Reset(BookItemsManager* ptr)
        {
            var old = this.fPtr;
            if (ptr != old)
            {
                this.fPtr = ptr;
                if (!(null == old))
                {
                    Module1.kln(old);
                    Module1.delete(old);
                }
            }
        }

        public void Reset()
        {
            Reset(null);
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            ReleaseUnmanagedResources();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

    /// <summary>
    /// Static entry points that each call one Module1 routine.
    /// </summary>
    public class WSearchTermsWorker
    {
        public static void Init()
        {
            Module1.mex();
        }

        public static void Exit()
        {
            Module1.mew();
        }

        public static void DeleteDB()
        {
            Module1.DeleteSearchTermsDatabase();
        }

        /// <summary>
        /// Passes the value returned by meu together with the asset id to mev.
        /// </summary>
        public static unsafe void HintAssetIDOpened(int inAssetID)
        {
            Module1.mev(Module1.meu(), inAssetID);
        }
    }

    internal unsafe partial class SharedNativeHolder : IDisposable
    {
        public static avu* op_PointerDereference(SharedNativeHolder inst)
        {
            return inst.GetRef();
        }

        public static avu* op_MemberSelection(SharedNativeHolder inst)
        {
            var result = inst.fPtr;
            if (null == result)
            {
                throw new ObjectDisposedException(String.Empty);
            }

            return result;
        }

        private avu* fPtr;

        private void Destroy()
        {
            ReleaseUnmanagedResources();
        }

        public avu* GetRef()
        {
            var result = this.fPtr;
            if (null == result)
            {
                throw new ObjectDisposedException(String.Empty);
            }

            return result;
        }

        public avu* Release()
        {
            var result = this.fPtr;
            this.fPtr = null;
            return result;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool HasRef()
        {
            return fPtr != null;
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            ReleaseUnmanagedResources();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public SharedNativeHolder(avu* ptr)
        {
            fPtr = ptr;
        }

        /// <summary>
        /// Ignores the pointer already held, stores the new pointer, then passes the old object's
        /// field at offset 4 to jwo and the object itself to Module1.delete.
        /// </summary>
        public void Reset(avu* ptr)
        {
            var old = this.fPtr;
            if (ptr != old)
            {
                this.fPtr = ptr;
                if (!(null == old))
                {
                    Module1.jwo((boost.detail.shared_count*)((byte*)old + 4));
                    Module1.delete(old);
                }
            }
        }

        /// <summary>
        /// Clears the holder by releasing the current pointer through Reset(null).
        /// </summary>
        public void Reset()
        {
            Reset(null);
        }
    }
}
