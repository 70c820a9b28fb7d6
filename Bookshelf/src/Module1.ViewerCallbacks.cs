/*
 * Bridges native viewer events to managed Bookshelf.Base.WDashViewer objects, and supplies cleanup
 * and copy routines for the native holder structs those events travel in. Each Raise method
 * rebuilds a GCHandle from a 32-bit value read through mmk, takes the viewer from the handle's
 * Target and passes the native arguments unchanged to a matching Do method; a null target makes
 * the call do nothing. Release methods hand an interior field at a fixed byte offset to jwo, kcf,
 * mtq, mtr, jxe or a similar routine. Delete methods do the same cleanup and then free the holder
 * when bit 0 of flags is set. Assign methods copy a leading 32-bit word and pass the rest to mmj
 * or mzl, so the offsets in Release, Delete and Assign must match the native layouts.
 */
using System;
using System.Runtime.InteropServices;

internal partial class Module1 {
    /// <summary>
    /// Entry point for the copy DRM state event. The MarshalAs U1 attribute gives inExceeded a
    /// one-byte native form when this method is reached through interop.
    /// </summary>
    internal static unsafe void RaiseCopyDrmStateChanged([MarshalAs(UnmanagedType.U1)] bool inExceeded, boost.coj* inRef) {
        // mmk gives the location of the stored handle value, and only 32 bits are read there, so
        // the handle must have been stored as an int-sized value. Casting a zero IntPtr to
        // GCHandle throws InvalidOperationException, so inRef must carry an allocated handle.
        GCHandle handle = (GCHandle)new IntPtr(*(int*)mmk(inRef));
        // Casting a null Target succeeds and leaves viewer null, which the check below turns into
        // a no-op. A target of any other type throws InvalidCastException here, before any event
        // is sent.
        Bookshelf.Base.WDashViewer viewer = (Bookshelf.Base.WDashViewer)handle.Target;
        if (viewer != null) {
            // The flag is forwarded exactly as received, with no conversion or state kept in this
            // class.
            viewer.DoSendCopyDRMStateChanged(inExceeded);
        }
    }

    /// <summary>
    /// Same handle lookup as RaiseCopyDrmStateChanged, but with two payloads: the UTF-16 text and
    /// the std.w value.
    /// </summary>
    internal static unsafe void RaiseCopyText(dorrezo.ustring16* inText, std.w* inRTF, boost.coj* inRef) {
        GCHandle handle = (GCHandle)new IntPtr(*(int*)mmk(inRef));
        Bookshelf.Base.WDashViewer viewer = (Bookshelf.Base.WDashViewer)handle.Target;
        if (viewer != null) {
            // Both pointers go to DoCopyText as raw native memory and nothing is copied here, so
            // they are valid only while the native caller keeps them alive.
            viewer.DoCopyText(inText, inRTF);
        }
    }

    /// <summary>
    /// Forwards a native Figure pointer, which is not checked for null here; any such check has to
    /// happen in DoCopyFigureToClipboard.
    /// </summary>
    internal static unsafe void RaiseCopyFigureToClipboard(Figure* inFig, boost.coj* inRef) {
        GCHandle handle = (GCHandle)new IntPtr(*(int*)mmk(inRef));
        Bookshelf.Base.WDashViewer viewer = (Bookshelf.Base.WDashViewer)handle.Target;
        if (viewer != null) {
            viewer.DoCopyFigureToClipboard(inFig);
        }
    }

    /// <summary>
    /// Takes the same parameter pair as RaiseCopyText but routes it to DoDragSelection, so copy and
    /// drag of a selection reach the viewer through separate methods.
    /// </summary>
    internal static unsafe void RaiseDragSelection(dorrezo.ustring16* inText, std.w* inRTF, boost.coj* inRef) {
        GCHandle handle = (GCHandle)new IntPtr(*(int*)mmk(inRef));
        Bookshelf.Base.WDashViewer viewer = (Bookshelf.Base.WDashViewer)handle.Target;
        if (viewer != null) {
            viewer.DoDragSelection(inText, inRTF);
        }
    }

    /// <summary>
    /// The only callback with three arguments: the boost.aok book pointer goes to DoDragFigure
    /// together with the figure, both passed as they are.
    /// </summary>
    internal static unsafe void RaiseDragFigure(boost.aok* book, Figure* inFig, boost.coj* inRef) {
        GCHandle handle = (GCHandle)new IntPtr(*(int*)mmk(inRef));
        Bookshelf.Base.WDashViewer viewer = (Bookshelf.Base.WDashViewer)handle.Target;
        if (viewer != null) {
            viewer.DoDragFigure(book, inFig);
        }
    }

    /// <summary>
    /// Has no payload, so inRef is used only to find the viewer that must be told its layout
    /// changed.
    /// </summary>
    internal static unsafe void RaiseViewLayoutChanged(boost.coj* inRef) {
        GCHandle handle = (GCHandle)new IntPtr(*(int*)mmk(inRef));
        Bookshelf.Base.WDashViewer viewer = (Bookshelf.Base.WDashViewer)handle.Target;
        if (viewer != null) {
            viewer.DoSendViewLayoutChanged();
        }
    }

    /// <summary>
    /// The tooltip arrives as a boost.pg pointer and is passed on without being read here.
    /// </summary>
    internal static unsafe void RaiseUpdateToolTip(boost.pg* inTooltip, boost.coj* inRef) {
        GCHandle handle = (GCHandle)new IntPtr(*(int*)mmk(inRef));
        Bookshelf.Base.WDashViewer viewer = (Bookshelf.Base.WDashViewer)handle.Target;
        if (viewer != null) {
            viewer.DoUpdateToolTip(inTooltip);
        }
    }

    /// <summary>
    /// Same single-pointer pattern as RaiseCopyFigureToClipboard, but routed to DoShowFigure.
    /// </summary>
    internal static unsafe void RaiseShowFigure(Figure* inFigure, boost.coj* inRef) {
        GCHandle handle = (GCHandle)new IntPtr(*(int*)mmk(inRef));
        Bookshelf.Base.WDashViewer viewer = (Bookshelf.Base.WDashViewer)handle.Target;
        if (viewer != null) {
            viewer.DoShowFigure(inFigure);
        }
    }

    /// <summary>
    /// The link is passed as a native XMLElement pointer. Choosing what the link points to is left
    /// entirely to DoActivateLink.
    /// </summary>
    internal static unsafe void RaiseActivateLink(XMLElement* xref, boost.coj* inRef) {
        GCHandle handle = (GCHandle)new IntPtr(*(int*)mmk(inRef));
        Bookshelf.Base.WDashViewer viewer = (Bookshelf.Base.WDashViewer)handle.Target;
        if (viewer != null) {
            viewer.DoActivateLink(xref);
        }
    }

    /// <summary>
    /// Resolves the handle and reads Target without using the result. The only observable effect is
    /// the exception from the GCHandle cast when the stored value is zero.
    /// </summary>
    internal static unsafe void ReadHandleTargetA(boost.coj* inRef) {
        GCHandle handle = (GCHandle)new IntPtr(*(int*)mmk(inRef));
        object target = handle.Target;
    }

    /// <summary>
    /// Has the same body as ReadHandleTargetA; the two differ only in name.
    /// </summary>
    internal static unsafe void ReadHandleTargetB(boost.coj* inRef) {
        GCHandle handle = (GCHandle)new IntPtr(*(int*)mmk(inRef));
        object target = handle.Target;
    }

    /// <summary>
    /// Forwards a native Highlight pointer, for example one obtained through GetHighlightFromInfo,
    /// without copying it.
    /// </summary>
    internal static unsafe void RaiseExportHighlight(dorrezo.Highlight* inHighlight, boost.coj* inRef) {
        GCHandle handle = (GCHandle)new IntPtr(*(int*)mmk(inRef));
        Bookshelf.Base.WDashViewer viewer = (Bookshelf.Base.WDashViewer)handle.Target;
        if (viewer != null) {
            viewer.DoExportHighlight(inHighlight);
        }
    }

    /// <summary>
    /// The media URL arrives as a native UTF-16 string pointer. RaiseCloseMedia, RaiseFocusMedia
    /// and RaiseMediaRect all pass it on unchanged.
    /// </summary>
    internal static unsafe void RaiseCloseMedia(dorrezo.ustring16* inURL, boost.coj* inRef) {
        GCHandle handle = (GCHandle)new IntPtr(*(int*)mmk(inRef));
        Bookshelf.Base.WDashViewer viewer = (Bookshelf.Base.WDashViewer)handle.Target;
        if (viewer != null) {
            viewer.DoCloseMedia(inURL);
        }
    }

    /// <summary>
    /// Identical in shape to RaiseCloseMedia; only the target method differs.
    /// </summary>
    internal static unsafe void RaiseFocusMedia(dorrezo.ustring16* inURL, boost.coj* inRef) {
        GCHandle handle = (GCHandle)new IntPtr(*(int*)mmk(inRef));
        Bookshelf.Base.WDashViewer viewer = (Bookshelf.Base.WDashViewer)handle.Target;
        if (viewer != null) {
            viewer.DoFocusMedia(inURL);
        }
    }

    /// <summary>
    /// Adds an ORectangle pointer to the URL. The rectangle is passed by address, so DoMediaRect
    /// reads the native caller's memory directly.
    /// </summary>
    internal static unsafe void RaiseMediaRect(dorrezo.ustring16* inURL, ORectangle* inRect, boost.coj* inRef) {
        GCHandle handle = (GCHandle)new IntPtr(*(int*)mmk(inRef));
        Bookshelf.Base.WDashViewer viewer = (Bookshelf.Base.WDashViewer)handle.Target;
        if (viewer != null) {
            viewer.DoMediaRect(inURL, inRect);
        }
    }

    /// <summary>
    /// A boost.coj keeps its shared_count 4 bytes from its start. This offset is the base for the
    /// holders below that embed a coj.
    /// </summary>
    internal static unsafe void ReleaseSharedCountDirect(boost.coj* holder) {
        jwo((boost.detail.shared_count*)((byte*)holder + 4));
    }

    /// <summary>
    /// cok starts with a 32-bit word and embeds a coj at byte 4 (as AssignCok shows), so its
    /// shared_count is at 4 + 4 = 8.
    /// </summary>
    internal static unsafe void ReleaseSharedCountFromCok(boost._bi.cok* holder) {
        jwo((boost.detail.shared_count*)((byte*)holder + 8));
    }

    internal static unsafe void ReleaseSharedCountFromCol(boost._bi.col* holder) {
        jwo((boost.detail.shared_count*)((byte*)holder + 8));
    }

    internal static unsafe void ReleaseSharedCountFromCom(boost._bi.com* holder) {
        jwo((boost.detail.shared_count*)((byte*)holder + 8));
    }

    internal static unsafe void ReleaseSharedCountFromCon(boost._bi.con* holder) {
        jwo((boost.detail.shared_count*)((byte*)holder + 8));
    }

    internal static unsafe void ReleaseSharedCountFromCoo(boost._bi.coo* holder) {
        jwo((boost.detail.shared_count*)((byte*)holder + 8));
    }

    internal static unsafe void ReleaseSharedCountFromCop(boost._bi.cop* holder) {
        jwo((boost.detail.shared_count*)((byte*)holder + 8));
    }

    internal static unsafe void ReleaseSharedCountFromCoq(boost._bi.coq* holder) {
        jwo((boost.detail.shared_count*)((byte*)holder + 8));
    }

    internal static unsafe void ReleaseSharedCountFromCor(boost._bi.cor* holder) {
        jwo((boost.detail.shared_count*)((byte*)holder + 8));
    }

    internal static unsafe void ReleaseSharedCountFromCos(boost._bi.cos* holder) {
        jwo((boost.detail.shared_count*)((byte*)holder + 8));
    }

    internal static unsafe void ReleaseSharedCountFromCot(boost._bi.cot* holder) {
        jwo((boost.detail.shared_count*)((byte*)holder + 8));
    }

    internal static unsafe void ReleaseSharedCountFromCou(boost._bi.cou* holder) {
        jwo((boost.detail.shared_count*)((byte*)holder + 8));
    }

    internal static unsafe void ReleaseSharedCountFromCov(boost._bi.cov* holder) {
        jwo((boost.detail.shared_count*)((byte*)holder + 8));
    }

    internal static unsafe void ReleaseSharedCountFromCow(boost._bi.cow* holder) {
        jwo((boost.detail.shared_count*)((byte*)holder + 8));
    }

    internal static unsafe void ReleaseSharedCountFromCox(boost._bi.cox* holder) {
        jwo((boost.detail.shared_count*)((byte*)holder + 8));
    }

    internal static unsafe void ReleaseSharedCountFromCoy(boost._bi.coy* holder) {
        jwo((boost.detail.shared_count*)((byte*)holder + 8));
    }

    /// <summary>
    /// AssignCoz treats a whole coz as a coj, so its shared_count sits at offset 4, as in
    /// ReleaseSharedCountDirect, not 8 like its neighbours.
    /// </summary>
    internal static unsafe void ReleaseSharedCountFromCoz(boost._bi.coz* holder) {
        jwo((boost.detail.shared_count*)((byte*)holder + 4));
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal static unsafe boost._bi.cok* AssignCok(boost._bi.cok* destination, boost._bi.cok* source) {
        *(int*)destination = *(int*)source;
        // After the plain 32-bit copy at byte 0, the part from byte 4 on is handed to mmj as a coj
        // pair, so coj assignment also runs for the embedded part. Returning destination lets
        // calls chain like an assignment operator.
        mmj((boost.coj*)((byte*)destination + 4), (boost.coj*)((byte*)source + 4));
        return destination;
    }

    /// <summary>
    /// cpa is assigned as a whole coj in AssignCpa, which is why its shared_count is at offset 4.
    /// </summary>
    internal static unsafe void ReleaseSharedCountFromCpa(boost._bi.cpa* holder) {
        jwo((boost.detail.shared_count*)((byte*)holder + 4));
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal static unsafe boost._bi.col* AssignCol(boost._bi.col* destination, boost._bi.col* source) {
        *(int*)destination = *(int*)source;
        // Same layout as AssignCok: a word at byte 0 and a coj at byte 4. This matches the offset
        // 8 used by ReleaseSharedCountFromCol and DeleteCol.
        mmj((boost.coj*)((byte*)destination + 4), (boost.coj*)((byte*)source + 4));
        return destination;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal static unsafe boost._bi.com* AssignCom(boost._bi.com* destination, boost._bi.com* source) {
        *(int*)destination = *(int*)source;
        mmj((boost.coj*)((byte*)destination + 4), (boost.coj*)((byte*)source + 4));
        return destination;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal static unsafe boost._bi.con* AssignCon(boost._bi.con* destination, boost._bi.con* source) {
        *(int*)destination = *(int*)source;
        mmj((boost.coj*)((byte*)destination + 4), (boost.coj*)((byte*)source + 4));
        return destination;
    }

    internal static unsafe void ReleaseSharedCountFromCpb(boost._bi.cpb* holder) {
        // cpb, like cpa, has no leading word, so offset 4 here matches AssignCpb passing the whole
        // struct to mmj.
        jwo((boost.detail.shared_count*)((byte*)holder + 4));
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal static unsafe boost._bi.coo* AssignCoo(boost._bi.coo* destination, boost._bi.coo* source) {
        *(int*)destination = *(int*)source;
        mmj((boost.coj*)((byte*)destination + 4), (boost.coj*)((byte*)source + 4));
        return destination;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal static unsafe boost._bi.cop* AssignCop(boost._bi.cop* destination, boost._bi.cop* source) {
        *(int*)destination = *(int*)source;
        mmj((boost.coj*)((byte*)destination + 4), (boost.coj*)((byte*)source + 4));
        return destination;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal static unsafe boost._bi.coq* AssignCoq(boost._bi.coq* destination, boost._bi.coq* source) {
        *(int*)destination = *(int*)source;
        mmj((boost.coj*)((byte*)destination + 4), (boost.coj*)((byte*)source + 4));
        return destination;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal static unsafe boost._bi.cor* AssignCor(boost._bi.cor* destination, boost._bi.cor* source) {
        *(int*)destination = *(int*)source;
        mmj((boost.coj*)((byte*)destination + 4), (boost.coj*)((byte*)source + 4));
        return destination;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal static unsafe boost._bi.cos* AssignCos(boost._bi.cos* destination, boost._bi.cos* source) {
        *(int*)destination = *(int*)source;
        mmj((boost.coj*)((byte*)destination + 4), (boost.coj*)((byte*)source + 4));
        return destination;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal static unsafe boost._bi.cot* AssignCot(boost._bi.cot* destination, boost._bi.cot* source) {
        *(int*)destination = *(int*)source;
        mmj((boost.coj*)((byte*)destination + 4), (boost.coj*)((byte*)source + 4));
        return destination;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal static unsafe boost._bi.cou* AssignCou(boost._bi.cou* destination, boost._bi.cou* source) {
        *(int*)destination = *(int*)source;
        mmj((boost.coj*)((byte*)destination + 4), (boost.coj*)((byte*)source + 4));
        return destination;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal static unsafe boost._bi.cov* AssignCov(boost._bi.cov* destination, boost._bi.cov* source) {
        *(int*)destination = *(int*)source;
        mmj((boost.coj*)((byte*)destination + 4), (boost.coj*)((byte*)source + 4));
        return destination;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal static unsafe boost._bi.cow* AssignCow(boost._bi.cow* destination, boost._bi.cow* source) {
        *(int*)destination = *(int*)source;
        mmj((boost.coj*)((byte*)destination + 4), (boost.coj*)((byte*)source + 4));
        return destination;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal static unsafe boost._bi.cox* AssignCox(boost._bi.cox* destination, boost._bi.cox* source) {
        *(int*)destination = *(int*)source;
        mmj((boost.coj*)((byte*)destination + 4), (boost.coj*)((byte*)source + 4));
        return destination;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal static unsafe boost._bi.coy* AssignCoy(boost._bi.coy* destination, boost._bi.coy* source) {
        *(int*)destination = *(int*)source;
        mmj((boost.coj*)((byte*)destination + 4), (boost.coj*)((byte*)source + 4));
        return destination;
    }

    internal static unsafe void ReleaseSharedCountFromCpc(boost._bi.cpc* holder) {
        jwo((boost.detail.shared_count*)((byte*)holder + 4));
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal static unsafe boost._bi.coz* AssignCoz(boost._bi.coz* destination, boost._bi.coz* source) {
        // There is no leading word to copy. The whole coz goes to mmj as a coj, so a change to
        // coz's layout must change this method and ReleaseSharedCountFromCoz together.
        mmj((boost.coj*)destination, (boost.coj*)source);
        return destination;
    }

    internal static unsafe void ReleaseSharedCountFromCpd(boost._bi.cpd* holder) {
        jwo((boost.detail.shared_count*)((byte*)holder + 4));
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal static unsafe boost._bi.cpa* AssignCpa(boost._bi.cpa* destination, boost._bi.cpa* source) {
        // cpa, cpb, cpc, cpd, cpe and cpf are all assigned through mmj from offset 0, as their
        // Release methods at offset 4 expect.
        mmj((boost.coj*)destination, (boost.coj*)source);
        return destination;
    }

    internal static unsafe void ReleaseSharedCountFromCpe(boost._bi.cpe* holder) {
        jwo((boost.detail.shared_count*)((byte*)holder + 4));
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal static unsafe boost._bi.cpb* AssignCpb(boost._bi.cpb* destination, boost._bi.cpb* source) {
        mmj((boost.coj*)destination, (boost.coj*)source);
        return destination;
    }

    internal static unsafe void ReleaseSharedCountFromCpf(boost._bi.cpf* holder) {
        jwo((boost.detail.shared_count*)((byte*)holder + 4));
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal static unsafe boost._bi.cpc* AssignCpc(boost._bi.cpc* destination, boost._bi.cpc* source) {
        mmj((boost.coj*)destination, (boost.coj*)source);
        return destination;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal static unsafe boost._bi.cpd* AssignCpd(boost._bi.cpd* destination, boost._bi.cpd* source) {
        mmj((boost.coj*)destination, (boost.coj*)source);
        return destination;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal static unsafe boost._bi.cpe* AssignCpe(boost._bi.cpe* destination, boost._bi.cpe* source) {
        mmj((boost.coj*)destination, (boost.coj*)source);
        return destination;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal static unsafe boost._bi.cpf* AssignCpf(boost._bi.cpf* destination, boost._bi.cpf* source) {
        mmj((boost.coj*)destination, (boost.coj*)source);
        return destination;
    }

    internal static unsafe void ReleaseSharedCountFromCoh(boost.coh* holder) {
        // coh also keeps its shared_count at byte 4; DeleteCoh cleans the same field before it may
        // free the holder.
        jwo((boost.detail.shared_count*)((byte*)holder + 4));
    }

    /// <summary>
    /// Unlike the Raise methods, this reads the handle value straight from the start of the cpg
    /// holder without going through mmk. It returns Target even when that is null, so callers must
    /// check the result.
    /// </summary>
    internal static unsafe Bookshelf.Base.WDashViewer GetViewerFromHandle(dorrezo.cpg* holder) {
        GCHandle handle = (GCHandle)new IntPtr(*(int*)holder);
        return (Bookshelf.Base.WDashViewer)handle.Target;
    }

    internal static unsafe void* DeleteSharedCountAlpha(boost.SharedHandle* holder, uint flags) {
        // Cleanup always runs before the free. Calling delete first would leave jwo working on
        // freed memory.
        jwo((boost.detail.shared_count*)((byte*)holder + 4));
        // Only bit 0 decides whether storage is freed: flags 1 or 3 free the holder, while flags 0
        // or 2 leave the storage with the caller after cleanup.
        if ((flags & 1u) != 0u) {
            delete(holder);
        }
        // The returned pointer equals holder whether or not it was freed. After a free it must not
        // be dereferenced.
        return holder;
    }

    internal static unsafe void* DeleteU(boost.u* holder, uint flags) {
        // The same delete pattern, but all cleanup of a boost.u is handed to mkm instead of a
        // shared_count at a fixed offset.
        mkm(holder);
        if ((flags & 1u) != 0u) {
            delete(holder);
        }
        return holder;
    }

    internal static unsafe void* DeleteCoh(boost.coh* holder, uint flags) {
        jwo((boost.detail.shared_count*)((byte*)holder + 4));
        if ((flags & 1u) != 0u) {
            delete(holder);
        }
        return holder;
    }

    internal static unsafe void* HandleToPointer(GCHandle inHandle) {
        // The pointer is the handle's own value, not the address of the target object. No handle
        // is allocated or freed here, so the caller still owns the handle and must free it.
        IntPtr pointer = (IntPtr)inHandle;
        return ((void*)pointer);
    }

    internal static unsafe GCHandle PointerToHandle(void* inPtr) {
        // Inverse of HandleToPointer. Passing a null pointer throws InvalidOperationException, as
        // in the Raise methods. Because the Raise methods read the stored value as a 32-bit int, a
        // pointer stored for them must fit in an int.
        IntPtr pointer = (IntPtr)inPtr;
        return (GCHandle)pointer;
    }

    internal static unsafe void ReleaseCountedBaseCph(boost.detail.cph* holder) {
        // The cph holder is passed to kcf as a sp_counted_base at offset 0, so the counted base
        // must be the holder's first field.
        kcf((boost.detail.sp_counted_base*)holder);
    }

    internal static unsafe void ReleaseCountedBaseCpi(boost.detail.cpi* holder) {
        kcf((boost.detail.sp_counted_base*)holder);
    }

    internal static unsafe void* DeleteSharedHdc(dorrezo.USSharedHDC* holder, uint flags) {
        // Cleanup of the shared device-context holder is handed to mkl; the free still depends
        // only on bit 0 of flags.
        mkl(holder);
        if ((flags & 1u) != 0u) {
            delete(holder);
        }
        return holder;
    }

    internal static unsafe void* DeleteViewerHandle(dorrezo.cpg* holder, uint flags) {
        // jmx cleans the cpg holder, the same struct GetViewerFromHandle reads its handle from,
        // before any free. Once it is freed, that handle location must not be read again.
        jmx(holder);
        if ((flags & 1u) != 0u) {
            delete(holder);
        }
        return holder;
    }

    internal static unsafe void* DeleteCok(boost._bi.cok* holder, uint flags) {
        // Offset 8 matches ReleaseSharedCountFromCok, so freeing a cok through this method cleans
        // the same field.
        jwo((boost.detail.shared_count*)((byte*)holder + 8));
        if ((flags & 1u) != 0u) {
            delete(holder);
        }
        return holder;
    }

    internal static unsafe void* DeleteCol(boost._bi.col* holder, uint flags) {
        // The DeleteCol through DeleteCoy methods all follow the DeleteCok pattern, each using
        // offset 8 like its matching Release method.
        jwo((boost.detail.shared_count*)((byte*)holder + 8));
        if ((flags & 1u) != 0u) {
            delete(holder);
        }
        return holder;
    }

    internal static unsafe void* DeleteCom(boost._bi.com* holder, uint flags) {
        jwo((boost.detail.shared_count*)((byte*)holder + 8));
        if ((flags & 1u) != 0u) {
            delete(holder);
        }
        return holder;
    }

    internal static unsafe void* DeleteCon(boost._bi.con* holder, uint flags) {
        jwo((boost.detail.shared_count*)((byte*)holder + 8));
        if ((flags & 1u) != 0u) {
            delete(holder);
        }
        return holder;
    }

    internal static unsafe void* DeleteCoo(boost._bi.coo* holder, uint flags) {
        jwo((boost.detail.shared_count*)((byte*)holder + 8));
        if ((flags & 1u) != 0u) {
            delete(holder);
        }
        return holder;
    }

    internal static unsafe void* DeleteCop(boost._bi.cop* holder, uint flags) {
        jwo((boost.detail.shared_count*)((byte*)holder + 8));
        if ((flags & 1u) != 0u) {
            delete(holder);
        }
        return holder;
    }

    internal static unsafe void* DeleteCoq(boost._bi.coq* holder, uint flags) {
        jwo((boost.detail.shared_count*)((byte*)holder + 8));
        if ((flags & 1u) != 0u) {
            delete(holder);
        }
        return holder;
    }

    internal static unsafe void* DeleteCor(boost._bi.cor* holder, uint flags) {
        jwo((boost.detail.shared_count*)((byte*)holder + 8));
        if ((flags & 1u) != 0u) {
            delete(holder);
        }
        return holder;
    }

    internal static unsafe void* DeleteCos(boost._bi.cos* holder, uint flags) {
        jwo((boost.detail.shared_count*)((byte*)holder + 8));
        if ((flags & 1u) != 0u) {
            delete(holder);
        }
        return holder;
    }

    internal static unsafe void* DeleteCot(boost._bi.cot* holder, uint flags) {
        jwo((boost.detail.shared_count*)((byte*)holder + 8));
        if ((flags & 1u) != 0u) {
            delete(holder);
        }
        return holder;
    }

    internal static unsafe void* DeleteCou(boost._bi.cou* holder, uint flags) {
        jwo((boost.detail.shared_count*)((byte*)holder + 8));
        if ((flags & 1u) != 0u) {
            delete(holder);
        }
        return holder;
    }

    internal static unsafe void* DeleteCov(boost._bi.cov* holder, uint flags) {
        jwo((boost.detail.shared_count*)((byte*)holder + 8));
        if ((flags & 1u) != 0u) {
            delete(holder);
        }
        return holder;
    }

    internal static unsafe void* DeleteCow(boost._bi.cow* holder, uint flags) {
        jwo((boost.detail.shared_count*)((byte*)holder + 8));
        if ((flags & 1u) != 0u) {
            delete(holder);
        }
        return holder;
    }

    internal static unsafe void* DeleteCox(boost._bi.cox* holder, uint flags) {
        jwo((boost.detail.shared_count*)((byte*)holder + 8));
        if ((flags & 1u) != 0u) {
            delete(holder);
        }
        return holder;
    }

    internal static unsafe void* DeleteCoy(boost._bi.coy* holder, uint flags) {
        jwo((boost.detail.shared_count*)((byte*)holder + 8));
        if ((flags & 1u) != 0u) {
            delete(holder);
        }
        return holder;
    }

    internal static unsafe void ReleaseSharedCountCtp(boost.ctp* holder) {
        // ctp and ctq both keep their shared_count at byte 4, the same offset as a bare coj.
        jwo((boost.detail.shared_count*)((byte*)holder + 4));
    }

    internal static unsafe void ReleaseSharedCountCtq(boost.ctq* holder) {
        jwo((boost.detail.shared_count*)((byte*)holder + 4));
    }

    internal static unsafe void ReleaseStdWy(std.wy* holder) {
        // wy is passed to mtq as a std.yi, and xt below gets the same treatment, so both are
        // handled with the yi layout from offset 0.
        mtq((std.yi*)holder);
    }

    internal static unsafe void ReleaseStdXe(std.xe* holder) {
        // xe, and xz below, are passed to mtr as std.zh, so the two std release routines are
        // shared across pairs of holder types.
        mtr((std.zh*)holder);
    }

    internal static unsafe void ReleaseStdXt(std.xt* holder) {
        mtq((std.yi*)holder);
    }

    internal static unsafe void ReleaseStdXz(std.xz* holder) {
        mtr((std.zh*)holder);
    }

    internal static unsafe void* DeleteEpubBookNavigation(dorrezo.EPUBBookNavigation* holder, uint flags) {
        // Navigation data is cleaned by muv before the optional free. The order is the same as in
        // every Delete method here.
        muv(holder);
        if ((flags & 1u) != 0u) {
            delete(holder);
        }
        return holder;
    }

    internal static unsafe void ReleaseCountedBaseCtz(boost.detail.ctz* holder) {
        // Same kcf path as ReleaseCountedBaseCph and ReleaseCountedBaseCpi, with ctz cast to
        // sp_counted_base at offset 0.
        kcf((boost.detail.sp_counted_base*)holder);
    }

    internal static unsafe void* DeleteEpubSpineNode(dorrezo.EPUBSpineNode* holder, uint flags) {
        // Spine node cleanup goes through jon, then storage is freed only when bit 0 of flags is
        // set.
        jon(holder);
        if ((flags & 1u) != 0u) {
            delete(holder);
        }
        return holder;
    }

    internal static unsafe void* DeleteEpubFixedLayoutPrintHtml(dorrezo.EPUBFixedLayoutPrintHTML* holder, uint flags) {
        // The fixed layout print holder is cleaned by joq using the same flag rule.
        joq(holder);
        if ((flags & 1u) != 0u) {
            delete(holder);
        }
        return holder;
    }

    internal static unsafe void* DeletePl(boost.pl* holder, uint flags) {
        // A boost.pl is cleaned by ldn before the optional free.
        ldn(holder);
        if ((flags & 1u) != 0u) {
            delete(holder);
        }
        return holder;
    }

    internal static unsafe dorrezo.Highlight* GetHighlightFromInfo(dorrezo.BookshelfHighlightInfo* holder) {
        // Returns an interior pointer 4 bytes into the info struct. Nothing is copied, so the
        // highlight lives only as long as the info it came from.
        return (dorrezo.Highlight*)((byte*)holder + 4);
    }

    internal static unsafe void ReleaseSharedCountPm(boost.pm* holder) {
        // pm, cur and cus each keep their shared_count at byte 4, like coj.
        jwo((boost.detail.shared_count*)((byte*)holder + 4));
    }

    internal static unsafe void ReleaseSharedCountCur(boost.cur* holder) {
        jwo((boost.detail.shared_count*)((byte*)holder + 4));
    }

    internal static unsafe void ReleaseSharedCountCus(boost.cus* holder) {
        jwo((boost.detail.shared_count*)((byte*)holder + 4));
    }

    internal static unsafe void ReleaseSharedCountFromCut(boost._bi.cut* holder) {
        // cut holds a word at byte 0 and a cur at byte 4 (see AssignCut). cur's shared_count is 4
        // bytes in, so the total offset is 8.
        jwo((boost.detail.shared_count*)((byte*)holder + 8));
    }

    internal static unsafe void ReleaseSharedCountFromCuu(boost._bi.cuu* holder) {
        jwo((boost.detail.shared_count*)((byte*)holder + 8));
    }

    internal static unsafe void ReleaseSharedCountFromCuv(boost._bi.cuv* holder) {
        jwo((boost.detail.shared_count*)((byte*)holder + 8));
    }

    internal static unsafe void ReleaseSharedCountFromCuw(boost._bi.cuw* holder) {
        jwo((boost.detail.shared_count*)((byte*)holder + 8));
    }

    internal static unsafe void ReleaseSharedCountFromCux(boost._bi.cux* holder) {
        jwo((boost.detail.shared_count*)((byte*)holder + 8));
    }

    internal static unsafe void ReleaseStdWFromCuy(boost._bi.cuy* holder) {
        // The std.w at byte 4 goes to jxe. cuz below has the same layout and release.
        jxe((std.w*)((byte*)holder + 4));
    }

    internal static unsafe void ReleaseAad(boost.ua* holder) {
        // The holder is reinterpreted as a boost.aad at offset 0, and mze does the cleanup. The
        // aae, aaf and aag variants below pair ub, uc and ud with mzg, mzh and mzi in the same
        // way.
        mze((boost.aad*)holder);
    }

    internal static unsafe void ReleaseStdWFromCuz(boost._bi.cuz* holder) {
        jxe((std.w*)((byte*)holder + 4));
    }

    internal static unsafe void ReleaseAae(boost.ub* holder) {
        mzg((boost.aae*)holder);
    }

    internal static unsafe void ReleaseSharedCountFromCva(boost._bi.cva* holder) {
        // cva and cvb use offset 8, the same as the other holders in the cut family with a word
        // plus an embedded cur or coj.
        jwo((boost.detail.shared_count*)((byte*)holder + 8));
    }

    internal static unsafe void ReleaseAaf(boost.uc* holder) {
        mzh((boost.aaf*)holder);
    }

    internal static unsafe void ReleaseSharedCountFromCvb(boost._bi.cvb* holder) {
        jwo((boost.detail.shared_count*)((byte*)holder + 8));
    }

    internal static unsafe void ReleaseAag(boost.ud* holder) {
        mzi((boost.aag*)holder);
    }

    internal static unsafe void ReleaseSharedCountCvc(boost._bi.cvc* holder) {
        // cvc keeps its shared_count at byte 4, so it has no leading word before the counted part.
        jwo((boost.detail.shared_count*)((byte*)holder + 4));
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal static unsafe boost._bi.cut* AssignCut(boost._bi.cut* destination, boost._bi.cut* source) {
        *(int*)destination = *(int*)source;
        // Copies the word at byte 0 directly, then assigns the embedded cur from byte 4 through
        // mzl rather than mmj. This keeps the layout that ReleaseSharedCountFromCut expects at
        // offset 8.
        mzl((boost.cur*)((byte*)destination + 4), (boost.cur*)((byte*)source + 4));
        return destination;
    }

    internal static unsafe void ReleaseSharedCountFromCvd(boost._bi.cvd* holder) {
        // cvd uses offset 4, like cvc, so it too has the counted part 4 bytes from its start.
        jwo((boost.detail.shared_count*)((byte*)holder + 4));
    }
}
