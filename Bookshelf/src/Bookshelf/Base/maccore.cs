using System;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using boost;
using vst;

namespace Bookshelf.Base
{
    public sealed class WTextRange
    {
        private int fStart;
        private int fEnd;

        public WTextRange(int inBegin, int inEnd)
        {
            fStart = inBegin;
            fEnd = inEnd;
        }

        public WTextRange(WTextRange val)
        {
            fStart = val.fStart;
            fEnd = val.fEnd;
        }

        public WTextRange()
        {
            fStart = 0;
            fEnd = 0;
        }

        internal unsafe WTextRange(OTextRange* val)
        {
            var range = (int*)val;
            fStart = range[0];
            fEnd = range[1];
        }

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

        public int Length
        {
            get { return Math.Abs(fEnd - fStart); }
        }

        public bool IsEmpty
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return fStart == fEnd; }
        }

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

        public void Collapse()
        {
            var start = fStart;
            fEnd = start;
        }

        public void NormalizeAndCollapse()
        {
            var start = fStart;
            var end = fEnd;
            if (start > end)
            {
                fEnd = start;
                fStart = end;
            }

            var end2 = fStart;
            fEnd = end2;
        }
    }

    internal unsafe partial class SharedNativeRef : IDisposable
    {
        public SharedNativeRef(aur* ptr)
        {
            fPtr = ptr;
        }

        public static aur* op_PointerDereference(SharedNativeRef inst)
        {
            return inst.GetRef();
        }

        public static aur* op_MemberSelection(SharedNativeRef inst)
        {
            var fPtr = inst.fPtr;
            if (null == fPtr)
            {
                throw new ObjectDisposedException(String.Empty);
            }

            return fPtr;
        }

        private aur* fPtr;

        public aur* GetRef()
        {
            var fPtr = this.fPtr;
            if (null == fPtr)
            {
                throw new ObjectDisposedException(String.Empty);
            }

            return fPtr;
        }

        public aur* Release()
        {
            var fPtr = this.fPtr;
            this.fPtr = null;
            return fPtr;
        }

        public void Reset(aur* ptr)
        {
            var fPtr = this.fPtr;
            if (ptr != fPtr)
            {
                var fPtr2 = fPtr;
                this.fPtr = ptr;
                if (!(null == fPtr2))
                {
                    Module1.jwo((boost.detail.shared_count*)((byte*)fPtr2 + 4));
                    Module1.delete(fPtr2);
                }
            }
        }

        public void Reset()
        {
            Reset(null);
        }

        private void Destroy()
        {
            ReleaseUnmanagedResources();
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
            var fPtr = this.fPtr;
            if (null == fPtr)
            {
                throw new ObjectDisposedException(String.Empty);
            }

            return fPtr;
        }

        public SharedPointerData* Release()
        {
            var fPtr = this.fPtr;
            this.fPtr = null;
            return fPtr;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool HasRef()
        {
            int hasValue;
            if (null == (fPtr))
            {
                hasValue = 0;
            }
            else
            {
                hasValue = 1;
            }

            return hasValue != 0;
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
            var fPtr = inst.fPtr;
            if (null == fPtr)
            {
                throw new ObjectDisposedException(String.Empty);
            }

            return fPtr;
        }

        public void Reset(SharedPointerData* ptr)
        {
            var fPtr = this.fPtr;
            if (ptr != fPtr)
            {
                var fPtr2 = fPtr;
                this.fPtr = ptr;
                if (!(null == fPtr2))
                {
                    Module1.jwo((boost.detail.shared_count*)((byte*)fPtr2 + 4));
                    Module1.delete(fPtr2);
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
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal unsafe struct SharedPointerData
    {
        public static void CopyCount(SharedPointerData* _Get, SharedPointerData* _Right)
        {
            Module1.klc(_Get, _Right);
        }

        public static void ReleaseCount(SharedPointerData* _Right)
        {
            Module1.jwo((detail.shared_count*)((byte*)_Right + 4));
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
            var fPtr = inst.fPtr;
            if (null == fPtr)
            {
                throw new ObjectDisposedException(String.Empty);
            }

            return fPtr;
        }

        public BookItemsManager* Release()
        {
            var fPtr = this.fPtr;
            this.fPtr = null;
            return fPtr;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool HasRef()
        {
            int hasValue;
            if (null == (fPtr))
            {
                hasValue = 0;
            }
            else
            {
                hasValue = 1;
            }

            return hasValue != 0;
        }

        public void Reset(BookItemsManager* ptr)
        {
            var fPtr = this.fPtr;
            if (ptr != fPtr)
            {
                var fPtr2 = fPtr;
                this.fPtr = ptr;
                if (!(null == fPtr2))
                {
                    Module1.kln(fPtr2);
                    Module1.delete(fPtr2);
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
            var fPtr = inst.fPtr;
            if (null == fPtr)
            {
                throw new ObjectDisposedException(String.Empty);
            }

            return fPtr;
        }

        private avu* fPtr;

        private void Destroy()
        {
            ReleaseUnmanagedResources();
        }

        public avu* GetRef()
        {
            var fPtr = this.fPtr;
            if (null == fPtr)
            {
                throw new ObjectDisposedException(String.Empty);
            }

            return fPtr;
        }

        public avu* Release()
        {
            var fPtr = this.fPtr;
            this.fPtr = null;
            return fPtr;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool HasRef()
        {
            int hasValue;
            if (null == (fPtr))
            {
                hasValue = 0;
            }
            else
            {
                hasValue = 1;
            }

            return hasValue != 0;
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

        public void Reset(avu* ptr)
        {
            var fPtr = this.fPtr;
            if (ptr != fPtr)
            {
                var fPtr2 = fPtr;
                this.fPtr = ptr;
                if (!(null == fPtr2))
                {
                    Module1.jwo((boost.detail.shared_count*)((byte*)fPtr2 + 4));
                    Module1.delete(fPtr2);
                }
            }
        }

        public void Reset()
        {
            Reset(null);
        }
    }
}
