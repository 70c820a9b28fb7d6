/*
 * Links native objects and managed viewer classes through raw pointer arithmetic at fixed byte
 * offsets. One group of methods copies or assigns holder structs: it copies the first four bytes
 * as an int and hands the field at offset 4 to lvy, jze, mbj, men or mgt, or hands the whole
 * object to one of those helpers. A second group tears objects down. Release methods pass the
 * shared_count at offset 4 to jwo, pass the object cast to sp_counted_base to kcf, or pass the
 * object cast to pi to ReleasePiCount. Delete methods run a teardown call and free the memory when
 * bit 0 of flags is set. A third group reads a GCHandle from the first four bytes of a native
 * holder, resolves it to a WPDFView, WQuickLookup, WAutocompleteJob, WTextToSpeech or WDashViewer,
 * and forwards native notifications to that object.
 */
using System;
using System.Runtime.InteropServices;

internal partial class Module1
{
    /// <summary>
    /// Copies the leading 4-byte int as it is, then passes the cds that sits 4 bytes into each
    /// object to lvy. Returns target so calls can be chained. With target at 0x1000 and source at
    /// 0x2000, lvy receives 0x1004 and 0x2004.
    /// </summary>
    internal static unsafe boost._bi.cdk* AssignCdkHandle(boost._bi.cdk* target, boost._bi.cdk* source)
    {
        *(int*)target = *(int*)source;
        // The offset is computed in bytes, which is why the pointer is cast to byte* before adding
        // 4. Adding 4 to a cds* would step four whole cds values instead of four bytes.
        boost._bi.cds* bound = (boost._bi.cds*)((byte*)target + 4);
        lvy((boost.cdi*)bound, (boost.cdi*)((byte*)source + 4));
        return target;
    }

    /// <summary>
    /// Passes the shared_count 4 bytes into the cdt to jwo and leaves the leading four bytes alone.
    /// DeleteCdlHolder and DeleteCdpHolder reach the same field at byte 8 of their own objects,
    /// because their cdt starts at offset 4.
    /// </summary>
    internal static unsafe void ReleaseCdtCount(boost._bi.cdt* holder)
    {
        jwo((boost.detail.shared_count*)((byte*)holder + 4));
    }

    /// <summary>
    /// Same shape as AssignCdkHandle, but the field at offset 4 is a cdt. CopyAssignCdt hands a cdt
    /// to lvy in the same way, with no prefix to copy.
    /// </summary>
    internal static unsafe boost._bi.cdl* AssignCdlHandle(boost._bi.cdl* target, boost._bi.cdl* source)
    {
        *(int*)target = *(int*)source;
        boost._bi.cdt* bound = (boost._bi.cdt*)((byte*)target + 4);
        lvy((boost.cdi*)bound, (boost.cdi*)((byte*)source + 4));
        return target;
    }

    /// <summary>
    /// Same steps as AssignCdkHandle: the int prefix is copied, then the cds at offset 4 goes to
    /// lvy.
    /// </summary>
    internal static unsafe boost._bi.cdm* AssignCdmHandle(boost._bi.cdm* target, boost._bi.cdm* source)
    {
        *(int*)target = *(int*)source;
        boost._bi.cds* bound = (boost._bi.cds*)((byte*)target + 4);
        lvy((boost.cdi*)bound, (boost.cdi*)((byte*)source + 4));
        return target;
    }

    /// <summary>
    /// Unlike the shared_count releases, this one applies no offset. The whole cdu is cast to pi
    /// and passed to ReleasePiCount. DeleteCdnHolder takes the same path for the cdu it holds at
    /// offset 4.
    /// </summary>
    internal static unsafe void ReleaseCduWeak(boost._bi.cdu* holder)
    {
        ReleasePiCount((boost.pi*)holder);
    }

    /// <summary>
    /// Copies the int prefix, then assigns the cdu at offset 4 through jze instead of lvy. This
    /// matches CopyAssignCduWeak, so the cdu types are always assigned by jze and released by
    /// ReleasePiCount.
    /// </summary>
    internal static unsafe boost._bi.cdn* AssignCdnHandle(boost._bi.cdn* target, boost._bi.cdn* source)
    {
        *(int*)target = *(int*)source;
        boost._bi.cdu* bound = (boost._bi.cdu*)((byte*)target + 4);
        jze((boost.pi*)bound, (boost.pi*)((byte*)source + 4));
        return target;
    }

    /// <summary>
    /// Same prefix copy and lvy call on a cds at offset 4 as AssignCdkHandle.
    /// </summary>
    internal static unsafe boost._bi.cdo* AssignCdoHandle(boost._bi.cdo* target, boost._bi.cdo* source)
    {
        *(int*)target = *(int*)source;
        boost._bi.cds* bound = (boost._bi.cds*)((byte*)target + 4);
        lvy((boost.cdi*)bound, (boost.cdi*)((byte*)source + 4));
        return target;
    }

    /// <summary>
    /// Same pattern as AssignCdlHandle, with a cdt at offset 4.
    /// </summary>
    internal static unsafe boost._bi.cdp* AssignCdpHandle(boost._bi.cdp* target, boost._bi.cdp* source)
    {
        *(int*)target = *(int*)source;
        boost._bi.cdt* bound = (boost._bi.cdt*)((byte*)target + 4);
        lvy((boost.cdi*)bound, (boost.cdi*)((byte*)source + 4));
        return target;
    }

    /// <summary>
    /// Same pattern as AssignCdkHandle, with a cds at offset 4.
    /// </summary>
    internal static unsafe boost._bi.cdq* AssignCdqHandle(boost._bi.cdq* target, boost._bi.cdq* source)
    {
        *(int*)target = *(int*)source;
        boost._bi.cds* bound = (boost._bi.cds*)((byte*)target + 4);
        lvy((boost.cdi*)bound, (boost.cdi*)((byte*)source + 4));
        return target;
    }

    /// <summary>
    /// Releases the shared_count at byte offset 4 of the cdv through jwo.
    /// </summary>
    internal static unsafe void ReleaseCdvCount(boost._bi.cdv* holder)
    {
        jwo((boost.detail.shared_count*)((byte*)holder + 4));
    }

    /// <summary>
    /// Has no int prefix: the whole cdr is cast to cdi and given to lvy together with its source.
    /// DeleteCdjHolder releases the count that sits at offset 4 of a cdr like this one.
    /// </summary>
    internal static unsafe boost._bi.cdr* CopyAssignCdr(boost._bi.cdr* target, boost._bi.cdr* source)
    {
        lvy((boost.cdi*)target, (boost.cdi*)source);
        return target;
    }

    internal static unsafe void ReleaseCdwCount(boost._bi.cdw* holder)
    {
        jwo((boost.detail.shared_count*)((byte*)holder + 4));
    }

    /// <summary>
    /// AssignCdkHandle, AssignCdmHandle, AssignCdoHandle and AssignCdqHandle make this same lvy
    /// call on their embedded cds.
    /// </summary>
    internal static unsafe boost._bi.cds* CopyAssignCds(boost._bi.cds* target, boost._bi.cds* source)
    {
        lvy((boost.cdi*)target, (boost.cdi*)source);
        return target;
    }

    internal static unsafe void ReleaseCdxCount(boost._bi.cdx* holder)
    {
        jwo((boost.detail.shared_count*)((byte*)holder + 4));
    }

    internal static unsafe boost._bi.cdt* CopyAssignCdt(boost._bi.cdt* target, boost._bi.cdt* source)
    {
        lvy((boost.cdi*)target, (boost.cdi*)source);
        return target;
    }

    /// <summary>
    /// Passes the whole cdy, cast to pi, to ReleasePiCount, in the same way as ReleaseCduWeak.
    /// </summary>
    internal static unsafe void ReleaseCdyWeak(boost._bi.cdy* holder)
    {
        ReleasePiCount((boost.pi*)holder);
    }

    /// <summary>
    /// Uses jze on the whole object. The Weak-suffixed types here are assigned with jze and
    /// released with ReleasePiCount rather than with lvy and jwo.
    /// </summary>
    internal static unsafe boost._bi.cdu* CopyAssignCduWeak(boost._bi.cdu* target, boost._bi.cdu* source)
    {
        jze((boost.pi*)target, (boost.pi*)source);
        return target;
    }

    internal static unsafe void ReleaseCdzCount(boost._bi.cdz* holder)
    {
        jwo((boost.detail.shared_count*)((byte*)holder + 4));
    }

    /// <summary>
    /// Assigns the whole cdv through lvy, in the same way as CopyAssignCdr.
    /// </summary>
    internal static unsafe boost._bi.cdv* CopyAssignCdv(boost._bi.cdv* target, boost._bi.cdv* source)
    {
        lvy((boost.cdi*)target, (boost.cdi*)source);
        return target;
    }

    internal static unsafe boost._bi.cdw* CopyAssignCdw(boost._bi.cdw* target, boost._bi.cdw* source)
    {
        lvy((boost.cdi*)target, (boost.cdi*)source);
        return target;
    }

    internal static unsafe boost._bi.cdx* CopyAssignCdx(boost._bi.cdx* target, boost._bi.cdx* source)
    {
        lvy((boost.cdi*)target, (boost.cdi*)source);
        return target;
    }

    /// <summary>
    /// Passes the whole cea, cast to pi, to ReleasePiCount.
    /// </summary>
    internal static unsafe void ReleaseCeaWeak(boost._bi.cea* holder)
    {
        ReleasePiCount((boost.pi*)holder);
    }

    /// <summary>
    /// Assigns the whole cdy through jze, pairing with ReleaseCdyWeak.
    /// </summary>
    internal static unsafe boost._bi.cdy* CopyAssignCdyWeak(boost._bi.cdy* target, boost._bi.cdy* source)
    {
        jze((boost.pi*)target, (boost.pi*)source);
        return target;
    }

    internal static unsafe boost._bi.cdz* CopyAssignCdz(boost._bi.cdz* target, boost._bi.cdz* source)
    {
        lvy((boost.cdi*)target, (boost.cdi*)source);
        return target;
    }

    /// <summary>
    /// Assigns the whole cea through jze, pairing with ReleaseCeaWeak.
    /// </summary>
    internal static unsafe boost._bi.cea* CopyAssignCeaWeak(boost._bi.cea* target, boost._bi.cea* source)
    {
        jze((boost.pi*)target, (boost.pi*)source);
        return target;
    }

    /// <summary>
    /// Releases the shared_count at byte offset 4 of the ceb through jwo.
    /// </summary>
    internal static unsafe void ReleaseCebCount(boost.ceb* holder)
    {
        jwo((boost.detail.shared_count*)((byte*)holder + 4));
    }

    /// <summary>
    /// Reads the first four bytes of the holder as an int and converts that value to a GCHandle. A
    /// zero there makes the conversion throw InvalidOperationException. A Target that is not a
    /// WPDFView makes the cast throw InvalidCastException. A null Target comes back as null.
    /// </summary>
    internal static unsafe Bookshelf.Base.WPDFView GetPdfViewTarget(dorrezo.ced* holder)
    {
        GCHandle handle = (GCHandle)new IntPtr(*(int*)holder);
        return (Bookshelf.Base.WPDFView)handle.Target;
    }

    /// <summary>
    /// Returns the handle's own value, not the address of the managed object. The object can
    /// therefore move during garbage collection and the pointer still resolves, as long as the
    /// handle has not been freed. VoidPointerToHandle turns it back into the same handle.
    /// </summary>
    internal static unsafe void* HandleToVoidPointer(GCHandle inHandle)
    {
        IntPtr pointer = (IntPtr)inHandle;
        return pointer.ToPointer();
    }

    /// <summary>
    /// Reverses HandleToVoidPointer. inPtr must be a value produced from a handle that has not been
    /// freed. A null pointer makes the conversion throw InvalidOperationException.
    /// </summary>
    internal static unsafe GCHandle VoidPointerToHandle(void* inPtr)
    {
        IntPtr pointer = new IntPtr(inPtr);
        return (GCHandle)pointer;
    }

    /// <summary>
    /// Casts the ceh to sp_counted_base and passes it to kcf; the same pattern is used by every
    /// Release method whose name ends in Base.
    /// </summary>
    internal static unsafe void ReleaseCehBase(boost.detail.ceh* counted)
    {
        kcf((boost.detail.sp_counted_base*)counted);
    }

    /// <summary>
    /// jcu runs first, while the object is still allocated, and bit 0 of flags then decides whether
    /// delete frees it. With flags 0 the memory stays with the caller; with 1 or 3 it is freed. The
    /// same pointer is returned either way, so it must not be dereferenced after a free.
    /// </summary>
    internal static unsafe void* DeletePdfView(dorrezo.ced* view, uint flags)
    {
        jcu(view);
        if ((flags & 1u) != 0u)
        {
            delete(view);
        }
        return view;
    }

    /// <summary>
    /// Releases a shared_count nested two levels deep: the cdr at holder+4, then its count at a
    /// further +4. That is byte 8 of the holder, so a holder at 0x2000 releases the count at
    /// 0x2008. Freeing follows the same bit-0 rule as DeletePdfView.
    /// </summary>
    internal static unsafe void* DeleteCdjHolder(boost._bi.cdj* holder, uint flags)
    {
        boost._bi.cdr* bound = (boost._bi.cdr*)((byte*)holder + 4);
        jwo((boost.detail.shared_count*)((byte*)bound + 4));
        if ((flags & 1u) != 0u)
        {
            delete(holder);
        }
        return holder;
    }

    /// <summary>
    /// Same two-level offset as DeleteCdjHolder, this time through the cds at offset 4.
    /// </summary>
    internal static unsafe void* DeleteCdkHolder(boost._bi.cdk* holder, uint flags)
    {
        boost._bi.cds* bound = (boost._bi.cds*)((byte*)holder + 4);
        jwo((boost.detail.shared_count*)((byte*)bound + 4));
        if ((flags & 1u) != 0u)
        {
            delete(holder);
        }
        return holder;
    }

    /// <summary>
    /// The cdt at offset 4 has its count at offset 4 again, so jwo gets byte 8 of the holder.
    /// </summary>
    internal static unsafe void* DeleteCdlHolder(boost._bi.cdl* holder, uint flags)
    {
        boost._bi.cdt* bound = (boost._bi.cdt*)((byte*)holder + 4);
        jwo((boost.detail.shared_count*)((byte*)bound + 4));
        if ((flags & 1u) != 0u)
        {
            delete(holder);
        }
        return holder;
    }

    internal static unsafe void* DeleteCdmHolder(boost._bi.cdm* holder, uint flags)
    {
        boost._bi.cds* bound = (boost._bi.cds*)((byte*)holder + 4);
        jwo((boost.detail.shared_count*)((byte*)bound + 4));
        if ((flags & 1u) != 0u)
        {
            delete(holder);
        }
        return holder;
    }

    /// <summary>
    /// The field at offset 4 is a cdu here, so it goes to ReleasePiCount instead of jwo, mirroring
    /// ReleaseCduWeak.
    /// </summary>
    internal static unsafe void* DeleteCdnHolder(boost._bi.cdn* holder, uint flags)
    {
        boost._bi.cdu* bound = (boost._bi.cdu*)((byte*)holder + 4);
        ReleasePiCount((boost.pi*)bound);
        if ((flags & 1u) != 0u)
        {
            delete(holder);
        }
        return holder;
    }

    internal static unsafe void* DeleteCdoHolder(boost._bi.cdo* holder, uint flags)
    {
        boost._bi.cds* bound = (boost._bi.cds*)((byte*)holder + 4);
        jwo((boost.detail.shared_count*)((byte*)bound + 4));
        if ((flags & 1u) != 0u)
        {
            delete(holder);
        }
        return holder;
    }

    /// <summary>
    /// Same byte-8 release through the cdt at offset 4 as DeleteCdlHolder.
    /// </summary>
    internal static unsafe void* DeleteCdpHolder(boost._bi.cdp* holder, uint flags)
    {
        boost._bi.cdt* bound = (boost._bi.cdt*)((byte*)holder + 4);
        jwo((boost.detail.shared_count*)((byte*)bound + 4));
        if ((flags & 1u) != 0u)
        {
            delete(holder);
        }
        return holder;
    }

    internal static unsafe void* DeleteCdqHolder(boost._bi.cdq* holder, uint flags)
    {
        boost._bi.cds* bound = (boost._bi.cds*)((byte*)holder + 4);
        jwo((boost.detail.shared_count*)((byte*)bound + 4));
        if ((flags & 1u) != 0u)
        {
            delete(holder);
        }
        return holder;
    }

    /// <summary>
    /// Releases the shared_count at byte offset 4 of the cgz through jwo.
    /// </summary>
    internal static unsafe void ReleaseCgzCount(boost.cgz* holder)
    {
        jwo((boost.detail.shared_count*)((byte*)holder + 4));
    }

    internal static unsafe void ReleaseChaCount(boost.cha* holder)
    {
        jwo((boost.detail.shared_count*)((byte*)holder + 4));
    }

    /// <summary>
    /// Assigns in two parts. The object is treated as an sc at offset 0, assigned by lzv, and an sd
    /// at offset 8, assigned by lzw. The order is target then source in both calls.
    /// </summary>
    internal static unsafe dorrezo.MovieLoader* CopyAssignMovieLoader(dorrezo.MovieLoader* target, dorrezo.MovieLoader* source)
    {
        lzv((boost.sc*)target, (boost.sc*)source);
        lzw((boost.sd*)((byte*)target + 8), (boost.sd*)((byte*)source + 8));
        return target;
    }

    /// <summary>
    /// Tears down through lzs, then frees only when bit 0 of flags is set.
    /// </summary>
    internal static unsafe void* DeleteMovieLoader(dorrezo.MovieLoader* loader, uint flags)
    {
        lzs(loader);
        if ((flags & 1u) != 0u)
        {
            delete(loader);
        }
        return loader;
    }

    /// <summary>
    /// Tears down through jdx, with the same bit-0 rule for freeing.
    /// </summary>
    internal static unsafe void* DeleteMovieViewerInfo(Bookshelf.Base.MovieViewer_Info* info, uint flags)
    {
        jdx(info);
        if ((flags & 1u) != 0u)
        {
            delete(info);
        }
        return info;
    }

    /// <summary>
    /// Casts to sp_counted_base for kcf, as ReleaseCehBase does.
    /// </summary>
    internal static unsafe void ReleaseChcBase(boost.detail.chc* counted)
    {
        kcf((boost.detail.sp_counted_base*)counted);
    }

    internal static unsafe void ReleaseChdBase(boost.detail.chd* counted)
    {
        kcf((boost.detail.sp_counted_base*)counted);
    }

    internal static unsafe void ReleaseCheBase(boost.detail.che* counted)
    {
        kcf((boost.detail.sp_counted_base*)counted);
    }

    /// <summary>
    /// Tears down through lzq, then frees only when bit 0 of flags is set.
    /// </summary>
    internal static unsafe void* DeleteOQTDataRef(dorrezo.OQTDataRef* dataRef, uint flags)
    {
        lzq(dataRef);
        if ((flags & 1u) != 0u)
        {
            delete(dataRef);
        }
        return dataRef;
    }

    internal static unsafe void ReleaseChnCount(boost.chn* holder)
    {
        jwo((boost.detail.shared_count*)((byte*)holder + 4));
    }

    /// <summary>
    /// Reaches byte 8 of the cho: the chq at offset 4, then that chq's own count at offset 4.
    /// DeleteChoHolder releases this same field.
    /// </summary>
    internal static unsafe void ReleaseChoCount(boost._bi.cho* holder)
    {
        boost._bi.chq* bound = (boost._bi.chq*)((byte*)holder + 4);
        jwo((boost.detail.shared_count*)((byte*)bound + 4));
    }

    /// <summary>
    /// Same two-level offset as ReleaseChoCount, through the chr at offset 4.
    /// </summary>
    internal static unsafe void ReleaseChpCount(boost._bi.chp* holder)
    {
        boost._bi.chr* bound = (boost._bi.chr*)((byte*)holder + 4);
        jwo((boost.detail.shared_count*)((byte*)bound + 4));
    }

    internal static unsafe void ReleaseChqCount(boost._bi.chq* holder)
    {
        jwo((boost.detail.shared_count*)((byte*)holder + 4));
    }

    /// <summary>
    /// Copies the int prefix, then assigns the chq at offset 4 with mbj, treating it as a chn.
    /// CopyAssignChq makes the same mbj call on a whole chq.
    /// </summary>
    internal static unsafe boost._bi.cho* AssignChoHandle(boost._bi.cho* target, boost._bi.cho* source)
    {
        *(int*)target = *(int*)source;
        boost._bi.chq* bound = (boost._bi.chq*)((byte*)target + 4);
        mbj((boost.chn*)bound, (boost.chn*)((byte*)source + 4));
        return target;
    }

    internal static unsafe void ReleaseChrCount(boost._bi.chr* holder)
    {
        jwo((boost.detail.shared_count*)((byte*)holder + 4));
    }

    /// <summary>
    /// Same pattern as AssignChoHandle, with a chr at offset 4.
    /// </summary>
    internal static unsafe boost._bi.chp* AssignChpHandle(boost._bi.chp* target, boost._bi.chp* source)
    {
        *(int*)target = *(int*)source;
        boost._bi.chr* bound = (boost._bi.chr*)((byte*)target + 4);
        mbj((boost.chn*)bound, (boost.chn*)((byte*)source + 4));
        return target;
    }

    internal static unsafe void ReleaseChsCount(boost._bi.chs* holder)
    {
        jwo((boost.detail.shared_count*)((byte*)holder + 4));
    }

    /// <summary>
    /// Hands the whole object to mbj, cast to chn. The chq through chu types all share this path.
    /// </summary>
    internal static unsafe boost._bi.chq* CopyAssignChq(boost._bi.chq* target, boost._bi.chq* source)
    {
        mbj((boost.chn*)target, (boost.chn*)source);
        return target;
    }

    internal static unsafe void ReleaseChtCount(boost._bi.cht* holder)
    {
        jwo((boost.detail.shared_count*)((byte*)holder + 4));
    }

    internal static unsafe boost._bi.chr* CopyAssignChr(boost._bi.chr* target, boost._bi.chr* source)
    {
        mbj((boost.chn*)target, (boost.chn*)source);
        return target;
    }

    internal static unsafe void ReleaseChuCount(boost._bi.chu* holder)
    {
        jwo((boost.detail.shared_count*)((byte*)holder + 4));
    }

    internal static unsafe boost._bi.chs* CopyAssignChs(boost._bi.chs* target, boost._bi.chs* source)
    {
        mbj((boost.chn*)target, (boost.chn*)source);
        return target;
    }

    internal static unsafe boost._bi.cht* CopyAssignCht(boost._bi.cht* target, boost._bi.cht* source)
    {
        mbj((boost.chn*)target, (boost.chn*)source);
        return target;
    }

    internal static unsafe boost._bi.chu* CopyAssignChu(boost._bi.chu* target, boost._bi.chu* source)
    {
        mbj((boost.chn*)target, (boost.chn*)source);
        return target;
    }

    internal static unsafe void ReleaseChjCount(boost.chj* holder)
    {
        jwo((boost.detail.shared_count*)((byte*)holder + 4));
    }

    /// <summary>
    /// Same handle lookup as GetPdfViewTarget, resolved to a WQuickLookup. The same exceptions
    /// apply for a zero value or a Target of the wrong type.
    /// </summary>
    internal static unsafe Bookshelf.Base.WQuickLookup GetQuickLookupTarget(dorrezo.chx* holder)
    {
        GCHandle handle = (GCHandle)new IntPtr(*(int*)holder);
        return (Bookshelf.Base.WQuickLookup)handle.Target;
    }

    /// <summary>
    /// The shared_count sits directly at offset 4 here, with no nested field. It is released, and
    /// the holder is freed on bit 0.
    /// </summary>
    internal static unsafe void* DeleteChjHolder(boost.chj* holder, uint flags)
    {
        jwo((boost.detail.shared_count*)((byte*)holder + 4));
        if ((flags & 1u) != 0u)
        {
            delete(holder);
        }
        return holder;
    }

    /// <summary>
    /// Identical to HandleToVoidPointer, and round-trips with VoidPointerToHandleQuick.
    /// </summary>
    internal static unsafe void* HandleToVoidPointerQuick(GCHandle inHandle)
    {
        IntPtr pointer = (IntPtr)inHandle;
        return pointer.ToPointer();
    }

    /// <summary>
    /// Identical to VoidPointerToHandle, with the same precondition on inPtr.
    /// </summary>
    internal static unsafe GCHandle VoidPointerToHandleQuick(void* inPtr)
    {
        IntPtr pointer = new IntPtr(inPtr);
        return (GCHandle)pointer;
    }

    internal static unsafe void ReleaseCihBase(boost.detail.cih* counted)
    {
        kcf((boost.detail.sp_counted_base*)counted);
    }

    /// <summary>
    /// Tears down through jfn, then frees on bit 0.
    /// </summary>
    internal static unsafe void* DeleteQuickLookup(dorrezo.chx* lookup, uint flags)
    {
        jfn(lookup);
        if ((flags & 1u) != 0u)
        {
            delete(lookup);
        }
        return lookup;
    }

    /// <summary>
    /// Releases byte 8 of the holder, through the chq at offset 4, matching ReleaseChoCount.
    /// </summary>
    internal static unsafe void* DeleteChoHolder(boost._bi.cho* holder, uint flags)
    {
        boost._bi.chq* bound = (boost._bi.chq*)((byte*)holder + 4);
        jwo((boost.detail.shared_count*)((byte*)bound + 4));
        if ((flags & 1u) != 0u)
        {
            delete(holder);
        }
        return holder;
    }

    internal static unsafe void* DeleteChpHolder(boost._bi.chp* holder, uint flags)
    {
        boost._bi.chr* bound = (boost._bi.chr*)((byte*)holder + 4);
        jwo((boost.detail.shared_count*)((byte*)bound + 4));
        if ((flags & 1u) != 0u)
        {
            delete(holder);
        }
        return holder;
    }

    /// <summary>
    /// Assigns field by field at fixed offsets. A pv at offset 0 goes through mdm, a pw at offset 8
    /// goes through mdo, and the single byte at offset 16 is copied directly.
    /// </summary>
    internal static unsafe LormeFen.SearchResults* CopyAssignSearchResults(LormeFen.SearchResults* target, LormeFen.SearchResults* source)
    {
        mdm((std.pv*)target, (std.pv*)source);
        mdo((std.pw*)((byte*)target + 8), (std.pw*)((byte*)source + 8));
        *((byte*)target + 16) = *((byte*)source + 16);
        return target;
    }

    internal static unsafe void ReleaseCjyCount(boost.cjy* holder)
    {
        jwo((boost.detail.shared_count*)((byte*)holder + 4));
    }

    /// <summary>
    /// Releases byte 8 of the cjz: the ckb at offset 4, then its count at offset 4.
    /// </summary>
    internal static unsafe void ReleaseCjzCount(boost._bi.cjz* holder)
    {
        boost._bi.ckb* bound = (boost._bi.ckb*)((byte*)holder + 4);
        jwo((boost.detail.shared_count*)((byte*)bound + 4));
    }

    /// <summary>
    /// Passes the cka to meh, cast as a cke.
    /// </summary>
    internal static unsafe void DisposeCkaViewer(boost.cka* viewer)
    {
        meh((boost.cke*)viewer);
    }

    internal static unsafe void ReleaseCkbCount(boost._bi.ckb* holder)
    {
        jwo((boost.detail.shared_count*)((byte*)holder + 4));
    }

    /// <summary>
    /// Copies the int prefix, then assigns the ckb at offset 4 through men, treated as a cjy.
    /// CopyAssignCkb makes the same call on a whole ckb.
    /// </summary>
    internal static unsafe boost._bi.cjz* AssignCjzHandle(boost._bi.cjz* target, boost._bi.cjz* source)
    {
        *(int*)target = *(int*)source;
        boost._bi.ckb* bound = (boost._bi.ckb*)((byte*)target + 4);
        men((boost.cjy*)bound, (boost.cjy*)((byte*)source + 4));
        return target;
    }

    internal static unsafe void ReleaseCkcCount(boost._bi.ckc* holder)
    {
        jwo((boost.detail.shared_count*)((byte*)holder + 4));
    }

    /// <summary>
    /// Whole-object men call, shared by ckb, ckc and ckd.
    /// </summary>
    internal static unsafe boost._bi.ckb* CopyAssignCkb(boost._bi.ckb* target, boost._bi.ckb* source)
    {
        men((boost.cjy*)target, (boost.cjy*)source);
        return target;
    }

    internal static unsafe void ReleaseCkdCount(boost._bi.ckd* holder)
    {
        jwo((boost.detail.shared_count*)((byte*)holder + 4));
    }

    internal static unsafe boost._bi.ckc* CopyAssignCkc(boost._bi.ckc* target, boost._bi.ckc* source)
    {
        men((boost.cjy*)target, (boost.cjy*)source);
        return target;
    }

    internal static unsafe boost._bi.ckd* CopyAssignCkd(boost._bi.ckd* target, boost._bi.ckd* source)
    {
        men((boost.cjy*)target, (boost.cjy*)source);
        return target;
    }

    /// <summary>
    /// Same handle lookup as GetPdfViewTarget, resolved to a WAutocompleteJob.
    /// </summary>
    internal static unsafe Bookshelf.Base.WAutocompleteJob GetAutocompleteJobTarget(dorrezo.ckf* holder)
    {
        GCHandle handle = (GCHandle)new IntPtr(*(int*)holder);
        return (Bookshelf.Base.WAutocompleteJob)handle.Target;
    }

    /// <summary>
    /// Same as HandleToVoidPointer; pairs with VoidPointerToHandleAutocomplete.
    /// </summary>
    internal static unsafe void* HandleToVoidPointerAutocomplete(GCHandle inHandle)
    {
        IntPtr pointer = (IntPtr)inHandle;
        return pointer.ToPointer();
    }

    internal static unsafe GCHandle VoidPointerToHandleAutocomplete(void* inPtr)
    {
        IntPtr pointer = new IntPtr(inPtr);
        return (GCHandle)pointer;
    }

    internal static unsafe void ReleaseCkhBase(boost.detail.ckh* counted)
    {
        kcf((boost.detail.sp_counted_base*)counted);
    }

    /// <summary>
    /// Tears down through jgr, then frees on bit 0.
    /// </summary>
    internal static unsafe void* DeleteAutocompleteJob(dorrezo.ckf* job, uint flags)
    {
        jgr(job);
        if ((flags & 1u) != 0u)
        {
            delete(job);
        }
        return job;
    }

    /// <summary>
    /// Releases byte 8 of the holder through the ckb at offset 4, the same field that
    /// ReleaseCjzCount reaches.
    /// </summary>
    internal static unsafe void* DeleteCjzHolder(boost._bi.cjz* holder, uint flags)
    {
        boost._bi.ckb* bound = (boost._bi.ckb*)((byte*)holder + 4);
        jwo((boost.detail.shared_count*)((byte*)bound + 4));
        if ((flags & 1u) != 0u)
        {
            delete(holder);
        }
        return holder;
    }

    internal static unsafe void ReleaseRqCount(boost.rq* holder)
    {
        jwo((boost.detail.shared_count*)((byte*)holder + 4));
    }

    /// <summary>
    /// xm and yd both go to mfc as abx, while clc and cld both go to mfd as cli. None of these four
    /// methods frees memory.
    /// </summary>
    internal static unsafe void DisposeXmBase(std.xm* container)
    {
        mfc((std.abx*)container);
    }

    internal static unsafe void DisposeClcBase(std.clc* container)
    {
        mfd((std.cli*)container);
    }

    internal static unsafe void DisposeYdBase(std.yd* container)
    {
        mfc((std.abx*)container);
    }

    internal static unsafe void DisposeCldBase(std.cld* container)
    {
        mfd((std.cli*)container);
    }

    internal static unsafe void ReleaseClsBase(boost.detail.cls* counted)
    {
        kcf((boost.detail.sp_counted_base*)counted);
    }

    internal static unsafe void ReleaseCltBase(boost.detail.clt* counted)
    {
        kcf((boost.detail.sp_counted_base*)counted);
    }

    /// <summary>
    /// Tears down through jhh, then frees on bit 0.
    /// </summary>
    internal static unsafe void* DeleteLayoutAccessibility(dorrezo.LayoutAccessibility* accessibility, uint flags)
    {
        jhh(accessibility);
        if ((flags & 1u) != 0u)
        {
            delete(accessibility);
        }
        return accessibility;
    }

    /// <summary>
    /// Tears down through mfh, then frees on bit 0.
    /// </summary>
    internal static unsafe void* DeleteViewAccess(dorrezo.ViewAccess* access, uint flags)
    {
        mfh(access);
        if ((flags & 1u) != 0u)
        {
            delete(access);
        }
        return access;
    }

    /// <summary>
    /// Uses the same lzu call as DisposeClpHolder; the only difference is the optional free on bit
    /// 0.
    /// </summary>
    internal static unsafe void* DeleteClpHolder(std.clp* holder, uint flags)
    {
        lzu((boost.bco*)holder);
        if ((flags & 1u) != 0u)
        {
            delete(holder);
        }
        return holder;
    }

    internal static unsafe void DisposeClpHolder(std.clp* holder)
    {
        lzu((boost.bco*)holder);
    }

    internal static unsafe void ReleaseCigBase(boost.detail.cig* counted)
    {
        kcf((boost.detail.sp_counted_base*)counted);
    }

    internal static unsafe void ReleaseCmhBase(boost.detail.cmh* counted)
    {
        kcf((boost.detail.sp_counted_base*)counted);
    }

    /// <summary>
    /// Tears down through jhp, then frees on bit 0.
    /// </summary>
    internal static unsafe void* DeleteDictionaryInfo(DictionaryManager.DictionaryInfo* info, uint flags)
    {
        jhp(info);
        if ((flags & 1u) != 0u)
        {
            delete(info);
        }
        return info;
    }

    /// <summary>
    /// mgu maps the shared reference to its cms holder. The holder's first four bytes carry the
    /// GCHandle, the same layout GetTextToSpeechTarget reads. When Target is null the cast keeps it
    /// null and DoIsSpeakingChanged is skipped instead of throwing.
    /// </summary>
    internal static unsafe void NotifySpeakingChanged(boost.cmn* inRef)
    {
        dorrezo.cms* holder = mgu(inRef);
        GCHandle handle = (GCHandle)new IntPtr(*(int*)holder);
        Bookshelf.Base.WTextToSpeech speech = (Bookshelf.Base.WTextToSpeech)handle.Target;
        if (speech != null)
        {
            speech.DoIsSpeakingChanged();
        }
    }

    internal static unsafe void ReleaseCmnCount(boost.cmn* holder)
    {
        jwo((boost.detail.shared_count*)((byte*)holder + 4));
    }

    /// <summary>
    /// Releases byte 8 of the cmo, through the cmp at offset 4.
    /// </summary>
    internal static unsafe void ReleaseCmoCount(boost._bi.cmo* holder)
    {
        boost._bi.cmp* bound = (boost._bi.cmp*)((byte*)holder + 4);
        jwo((boost.detail.shared_count*)((byte*)bound + 4));
    }

    /// <summary>
    /// Passes the qh to mgv, cast as a tc; nothing is freed here.
    /// </summary>
    internal static unsafe void DisposeQhHolder(boost.qh* holder)
    {
        mgv((boost.tc*)holder);
    }

    internal static unsafe void ReleaseCmpCount(boost._bi.cmp* holder)
    {
        jwo((boost.detail.shared_count*)((byte*)holder + 4));
    }

    /// <summary>
    /// Copies the int prefix, then assigns the cmp at offset 4 through mgt, treated as a cmn.
    /// </summary>
    internal static unsafe boost._bi.cmo* AssignCmoHandle(boost._bi.cmo* target, boost._bi.cmo* source)
    {
        *(int*)target = *(int*)source;
        boost._bi.cmp* bound = (boost._bi.cmp*)((byte*)target + 4);
        mgt((boost.cmn*)bound, (boost.cmn*)((byte*)source + 4));
        return target;
    }

    internal static unsafe void ReleaseCmqCount(boost._bi.cmq* holder)
    {
        jwo((boost.detail.shared_count*)((byte*)holder + 4));
    }

    /// <summary>
    /// Whole-object mgt call, shared by cmp, cmq and cmr.
    /// </summary>
    internal static unsafe boost._bi.cmp* CopyAssignCmp(boost._bi.cmp* target, boost._bi.cmp* source)
    {
        mgt((boost.cmn*)target, (boost.cmn*)source);
        return target;
    }

    internal static unsafe void ReleaseCmrCount(boost._bi.cmr* holder)
    {
        jwo((boost.detail.shared_count*)((byte*)holder + 4));
    }

    internal static unsafe boost._bi.cmq* CopyAssignCmq(boost._bi.cmq* target, boost._bi.cmq* source)
    {
        mgt((boost.cmn*)target, (boost.cmn*)source);
        return target;
    }

    internal static unsafe boost._bi.cmr* CopyAssignCmr(boost._bi.cmr* target, boost._bi.cmr* source)
    {
        mgt((boost.cmn*)target, (boost.cmn*)source);
        return target;
    }

    /// <summary>
    /// Same handle lookup as GetPdfViewTarget, resolved to a WTextToSpeech. NotifySpeakingChanged
    /// repeats this lookup inline after mgu.
    /// </summary>
    internal static unsafe Bookshelf.Base.WTextToSpeech GetTextToSpeechTarget(dorrezo.cms* holder)
    {
        GCHandle handle = (GCHandle)new IntPtr(*(int*)holder);
        return (Bookshelf.Base.WTextToSpeech)handle.Target;
    }

    /// <summary>
    /// Same as HandleToVoidPointer; pairs with VoidPointerToHandleSpeech.
    /// </summary>
    internal static unsafe void* HandleToVoidPointerSpeech(GCHandle inHandle)
    {
        IntPtr pointer = (IntPtr)inHandle;
        return pointer.ToPointer();
    }

    internal static unsafe GCHandle VoidPointerToHandleSpeech(void* inPtr)
    {
        IntPtr pointer = new IntPtr(inPtr);
        return (GCHandle)pointer;
    }

    internal static unsafe void ReleaseCmtBase(boost.detail.cmt* counted)
    {
        kcf((boost.detail.sp_counted_base*)counted);
    }

    /// <summary>
    /// Tears down through jir, then frees on bit 0.
    /// </summary>
    internal static unsafe void* DeleteTextToSpeech(dorrezo.cms* speech, uint flags)
    {
        jir(speech);
        if ((flags & 1u) != 0u)
        {
            delete(speech);
        }
        return speech;
    }

    /// <summary>
    /// Releases byte 8 of the holder through the cmp at offset 4, matching ReleaseCmoCount.
    /// </summary>
    internal static unsafe void* DeleteCmoHolder(boost._bi.cmo* holder, uint flags)
    {
        boost._bi.cmp* bound = (boost._bi.cmp*)((byte*)holder + 4);
        jwo((boost.detail.shared_count*)((byte*)bound + 4));
        if ((flags & 1u) != 0u)
        {
            delete(holder);
        }
        return holder;
    }

    /// <summary>
    /// Tears down through jxe, with the object cast to w, then frees on bit 0.
    /// </summary>
    internal static unsafe void* DeleteVBKLinkConstructor(dorrezo.VBKLinkConstructor* constructor, uint flags)
    {
        jxe((std.w*)constructor);
        if ((flags & 1u) != 0u)
        {
            delete(constructor);
        }
        return constructor;
    }

    /// <summary>
    /// Passes the visitor to mjl in its XMLVisitor form; no memory is freed.
    /// </summary>
    internal static unsafe void DisposeColorVisitor(ColorVisitor* visitor)
    {
        mjl((XMLVisitor*)visitor);
    }

    /// <summary>
    /// Tears down through mkg, then frees on bit 0.
    /// </summary>
    internal static unsafe void* DeleteDashMediaReader(dorrezo.DashMediaReader* reader, uint flags)
    {
        mkg(reader);
        if ((flags & 1u) != 0u)
        {
            delete(reader);
        }
        return reader;
    }

    /// <summary>
    /// mmk maps the shared reference to the cpg holder whose first four bytes hold the WDashViewer
    /// handle; every notifier below uses this lookup. This method builds a new ScrollInfo by
    /// reading each value from the viewer at the moment of the call, then hands it to
    /// DoScrollInfoChanged.
    /// </summary>
    internal static unsafe void NotifyScrollInfoChanged(boost.coj* inRef)
    {
        dorrezo.cpg* holder = mmk(inRef);
        GCHandle handle = (GCHandle)new IntPtr(*(int*)holder);
        Bookshelf.Base.WDashViewer viewer = (Bookshelf.Base.WDashViewer)handle.Target;
        if (viewer != null)
        {
            Bookshelf.Base.ScrollInfo info = new Bookshelf.Base.ScrollInfo();
            // Offsets and extents pass through an explicit int cast. If a getter returns a
            // fractional value, this truncates it toward zero, so 12.7 is stored as 12.
            info.VerticalOffset = (int)viewer.GetVScrollPos();
            info.HorizontalOffset = (int)viewer.GetHScrollPos();
            info.ExtentHeight = (int)viewer.GetTotalHeight();
            info.ExtentWidth = (int)viewer.GetTotalWidth();
            info.ViewportHeight = (int)viewer.GetViewerHeight();
            info.ViewportWidth = (int)viewer.GetViewerWidth();
            // The visibility and enabled flags, and LineSize, are assigned without any conversion.
            info.VerticalScrollVisible = viewer.IsVScrollVisible();
            info.VerticalScrollEnabled = viewer.IsVScrollEnabled();
            info.HorizontalScrollVisible = viewer.IsHScrollVisible();
            info.HorizontalScrollEnabled = viewer.IsHScrollEnabled();
            info.LineSize = viewer.LineScrollIncrement();
            viewer.DoScrollInfoChanged(info);
        }
    }

    /// <summary>
    /// Only signals the change: unlike NotifyScrollInfoChanged, it passes no ScrollInfo to the
    /// viewer.
    /// </summary>
    internal static unsafe void NotifyScrollPosChanged(boost.coj* inRef)
    {
        dorrezo.cpg* holder = mmk(inRef);
        GCHandle handle = (GCHandle)new IntPtr(*(int*)holder);
        Bookshelf.Base.WDashViewer viewer = (Bookshelf.Base.WDashViewer)handle.Target;
        if (viewer != null)
        {
            viewer.DoScrollPosChanged();
        }
    }

    /// <summary>
    /// The viewer receives the native bookmark pointer as it is, not a copy.
    /// </summary>
    internal static unsafe void NotifyLocationChanged(dorrezo.DashBookmark* inBM, boost.coj* inRef)
    {
        dorrezo.cpg* holder = mmk(inRef);
        GCHandle handle = (GCHandle)new IntPtr(*(int*)holder);
        Bookshelf.Base.WDashViewer viewer = (Bookshelf.Base.WDashViewer)handle.Target;
        if (viewer != null)
        {
            viewer.DoLocationChanged(inBM);
        }
    }

    /// <summary>
    /// The dirty rectangle is passed on as the raw pointer received from the native caller.
    /// </summary>
    internal static unsafe void NotifyRedraw(ORectangle* inDirtyRect, boost.coj* inRef)
    {
        dorrezo.cpg* holder = mmk(inRef);
        GCHandle handle = (GCHandle)new IntPtr(*(int*)holder);
        Bookshelf.Base.WDashViewer viewer = (Bookshelf.Base.WDashViewer)handle.Target;
        if (viewer != null)
        {
            viewer.DoRedraw(inDirtyRect);
        }
    }

    /// <summary>
    /// Performs the same handle lookup as the notifiers around it, but calls no viewer method.
    /// </summary>
    internal static unsafe void TouchDashViewerHandle(boost.coj* inRef)
    {
        dorrezo.cpg* holder = mmk(inRef);
        GCHandle handle = (GCHandle)new IntPtr(*(int*)holder);
        object viewer = handle.Target;
    }

    /// <summary>
    /// Forwards the selection change to the viewer, and skips the call when Target is null.
    /// </summary>
    internal static unsafe void NotifySelectionChanged(boost.coj* inRef)
    {
        dorrezo.cpg* holder = mmk(inRef);
        GCHandle handle = (GCHandle)new IntPtr(*(int*)holder);
        Bookshelf.Base.WDashViewer viewer = (Bookshelf.Base.WDashViewer)handle.Target;
        if (viewer != null)
        {
            viewer.DoSelectionChanged();
        }
    }

    /// <summary>
    /// Forwards the native highlight pointer to DoEditNote, and skips the call when Target is null.
    /// </summary>
    internal static unsafe void NotifyEditNote(dorrezo.Highlight* inHighlight, boost.coj* inRef)
    {
        dorrezo.cpg* holder = mmk(inRef);
        GCHandle handle = (GCHandle)new IntPtr(*(int*)holder);
        Bookshelf.Base.WDashViewer viewer = (Bookshelf.Base.WDashViewer)handle.Target;
        if (viewer != null)
        {
            viewer.DoEditNote(inHighlight);
        }
    }
}
