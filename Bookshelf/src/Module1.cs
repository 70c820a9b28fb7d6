/*
 * Helpers for cleaning up, copying and marshalling raw native object layouts through pointers.
 * Many Release methods find a shared_count or weak_count four or eight bytes into an object and
 * pass it to jwo or kgb. Finalize methods view an object as a base layout at offset zero and call
 * one routine on it. Delete methods run a cleanup step, then free the storage through
 * Module1.delete only when bit 0 of flags is set. Other helpers rebuild GCHandles from native
 * memory, copy bytes and UTF-16 text, convert multibyte text with MultiByteToWideChar, and manage
 * buffer holders whose first four bytes keep an address.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

internal partial class Module1
{
	/// <summary>
	/// The shared_count begins four bytes past the start of the v layout, and only that field is
	/// handed to jwo. Most of the Release and Delete methods below use this same offset-4 pattern
	/// on other layouts.
	/// </summary>
	internal unsafe static void ReleaseSharedCountV(boost.v* instance)
	{
		jwo((boost.detail.shared_count*)((byte*)instance + 4));
	}

	/// <summary>
	/// Stores the result of jxr in the static field dau; InitDlf makes its own jxr call for dlf, so
	/// each field gets the result of a separate call.
	/// </summary>
	internal unsafe static void InitDau()
	{
		dau = jxr();
	}

	internal unsafe static void InitDlf()
	{
		dlf = jxr();
	}

	/// <summary>
	/// Unlike the two initializers above, dcj is filled from jxs, not jxr.
	/// </summary>
	internal unsafe static void InitDcj()
	{
		dcj = jxs();
	}

	internal unsafe static void ReleaseSharedCountPg(boost.pg* instance)
	{
		jwo((boost.detail.shared_count*)((byte*)instance + 4));
	}

	/// <summary>
	/// The result set is reinterpreted as a std.qe layout at the same address, so jyf works on it
	/// from offset zero.
	/// </summary>
	internal unsafe static void FinalizeWeightedResults(dorrezo.IndexSearch.WeightedResultSet* instance)
	{
		jyf((std.qe*)instance);
	}

	internal unsafe static void ReleaseSharedCountPo(boost.po* instance)
	{
		jwo((boost.detail.shared_count*)((byte*)instance + 4));
	}

	internal unsafe static void ReleaseSharedCountSo(boost.so* instance)
	{
		jwo((boost.detail.shared_count*)((byte*)instance + 4));
	}

	/// <summary>
	/// Each FinalizeRecord method casts to a base layout at offset zero and calls one routine on
	/// it; xb and xw share jzw, xc and xx share jzx, and xf and ya share jzy.
	/// </summary>
	internal unsafe static void FinalizeRecordXb(std.xb* instance)
	{
		jzw((std.ys*)instance);
	}

	internal unsafe static void FinalizeRecordXc(std.xc* instance)
	{
		jzx((std.zb*)instance);
	}

	internal unsafe static void FinalizeRecordXf(std.xf* instance)
	{
		jzy((std.zk*)instance);
	}

	internal unsafe static void FinalizeRecordXg(std.xg* instance)
	{
		jzz((std.zo*)instance);
	}

	internal unsafe static void FinalizeRecordXk(std.xk* instance)
	{
		kaa((std.aam*)instance);
	}

	/// <summary>
	/// Runs jys first, then frees the storage only when bit 0 of flags is set. With flags 1 the
	/// object is cleaned up and freed; with flags 0 it is only cleaned up and the memory stays with
	/// the caller. The pointer is returned either way. Every Delete method here keeps this order,
	/// because the cleanup step must read the object before delete releases it.
	/// </summary>
	internal unsafe static void* DeleteDashBookmark(dorrezo.DashBookmark* instance, uint flags)
	{
		jys(instance);
		if ((flags & 1) != 0)
		{
			Module1.delete(instance);
		}
		return instance;
	}

	/// <summary>
	/// Performs the same step as ReleaseToolTipInfoCount and then the optional free.
	/// </summary>
	internal unsafe static void* DeleteToolTipInfo(Bookshelf.Base.ToolTip_Info* instance, uint flags)
	{
		jwo((boost.detail.shared_count*)((byte*)instance + 4));
		if ((flags & 1) != 0)
		{
			Module1.delete(instance);
		}
		return instance;
	}

	/// <summary>
	/// Cleanup goes through jyd before the optional free.
	/// </summary>
	internal unsafe static void* DeleteBoostPh(boost.ph* instance, uint flags)
	{
		jyd(instance);
		if ((flags & 1) != 0)
		{
			Module1.delete(instance);
		}
		return instance;
	}

	/// <summary>
	/// Delegates cleanup to ReleasePiCount, so a change there affects this path as well.
	/// </summary>
	internal unsafe static void* DeleteBoostPi(boost.pi* instance, uint flags)
	{
		ReleasePiCount(instance);
		if ((flags & 1) != 0)
		{
			Module1.delete(instance);
		}
		return instance;
	}

	internal unsafe static void* DeleteBoostPk(boost.pk* instance, uint flags)
	{
		jwo((boost.detail.shared_count*)((byte*)instance + 4));
		if ((flags & 1) != 0)
		{
			Module1.delete(instance);
		}
		return instance;
	}

	/// <summary>
	/// Cleanup goes through ReleaseSharedCountPm before the optional free.
	/// </summary>
	internal unsafe static void* DeleteBoostPm(boost.pm* instance, uint flags)
	{
		ReleaseSharedCountPm(instance);
		if ((flags & 1) != 0)
		{
			Module1.delete(instance);
		}
		return instance;
	}

	/// <summary>
	/// Uses ReleasePnCount for cleanup, the same routine the standalone release of pn calls.
	/// </summary>
	internal unsafe static void* DeletePn(boost.pn* instance, uint flags)
	{
		ReleasePnCount(instance);
		if ((flags & 1) != 0)
		{
			Module1.delete(instance);
		}
		return instance;
	}

	internal unsafe static void* DeletePo(boost.po* instance, uint flags)
	{
		jwo((boost.detail.shared_count*)((byte*)instance + 4));
		if ((flags & 1) != 0)
		{
			Module1.delete(instance);
		}
		return instance;
	}

	internal unsafe static void FinalizeRecordXw(std.xw* instance)
	{
		jzw((std.ys*)instance);
	}

	internal unsafe static void FinalizeRecordXx(std.xx* instance)
	{
		jzx((std.zb*)instance);
	}

	internal unsafe static void FinalizeRecordYa(std.ya* instance)
	{
		jzy((std.zk*)instance);
	}

	internal unsafe static void ReleaseToolTipInfoCount(Bookshelf.Base.ToolTip_Info* instance)
	{
		jwo((boost.detail.shared_count*)((byte*)instance + 4));
	}

	internal unsafe static void ReleasePkCount(boost.pk* instance)
	{
		jwo((boost.detail.shared_count*)((byte*)instance + 4));
	}

	/// <summary>
	/// Clears the text through ClearUstring16, which calls kcr, before the ustring16 block itself
	/// is optionally freed.
	/// </summary>
	internal unsafe static void* DeleteUstring16(dorrezo.ustring16* instance, uint flags)
	{
		ClearUstring16(instance);
		if ((flags & 1) != 0)
		{
			Module1.delete(instance);
		}
		return instance;
	}

	/// <summary>
	/// Cleanup of the highlight goes through jyi before the optional free.
	/// </summary>
	internal unsafe static void* DeleteHighlight(dorrezo.OHighlight* instance, uint flags)
	{
		jyi(instance);
		if ((flags & 1) != 0)
		{
			Module1.delete(instance);
		}
		return instance;
	}

	/// <summary>
	/// The style run is treated as an OStyle at offset zero for cleanup; FinalizeStyleRun makes the
	/// same call without freeing.
	/// </summary>
	internal unsafe static void* DeleteStyleRun(dorrezo.OStyleRun* instance, uint flags)
	{
		jyl((dorrezo.OStyle*)instance);
		if ((flags & 1) != 0)
		{
			Module1.delete(instance);
		}
		return instance;
	}

	internal unsafe static void FinalizeStyleRun(dorrezo.OStyleRun* instance)
	{
		jyl((dorrezo.OStyle*)instance);
	}

	internal unsafe static void ReleaseAokCount(boost.aok* instance)
	{
		jwo((boost.detail.shared_count*)((byte*)instance + 4));
	}

	/// <summary>
	/// The parser is viewed as a boost.qd layout at offset zero and passed to kap.
	/// </summary>
	internal unsafe static void FinalizeEpubContentIdsParser(dorrezo.EPUBContentIDsParser* instance)
	{
		kap((boost.qd*)instance);
	}

	/// <summary>
	/// Same offset-4 count step as ReleaseDashVitalBookInfoCount, followed by the optional free.
	/// </summary>
	internal unsafe static void* DeleteDashVitalBookInfo(Bookshelf.Base.DashVitalBook_Info* instance, uint flags)
	{
		jwo((boost.detail.shared_count*)((byte*)instance + 4));
		if ((flags & 1) != 0)
		{
			Module1.delete(instance);
		}
		return instance;
	}

	internal unsafe static void ReleaseDashVitalBookInfoCount(Bookshelf.Base.DashVitalBook_Info* instance)
	{
		jwo((boost.detail.shared_count*)((byte*)instance + 4));
	}

	internal unsafe static void ReleaseAooCount(boost.aoo* instance)
	{
		jwo((boost.detail.shared_count*)((byte*)instance + 4));
	}

	/// <summary>
	/// The offset is applied twice. The aou member sits at offset 4 inside aop, and its
	/// shared_count at offset 4 inside aou, so the count passed to jwo lies at byte 8 of the aop.
	/// The aor and aot methods use the same layout.
	/// </summary>
	internal unsafe static void ReleaseAopCount(boost._bi.aop* instance)
	{
		boost._bi.aou* bound = (boost._bi.aou*)((byte*)instance + 4);
		jwo((boost.detail.shared_count*)((byte*)bound + 4));
	}

	/// <summary>
	/// aoq is viewed as aoz for kbm; FinalizeAos does the same with apa and kbn.
	/// </summary>
	internal unsafe static void FinalizeAoq(boost.aoq* instance)
	{
		kbm((boost.aoz*)instance);
	}

	internal unsafe static void ReleaseAorCount(boost._bi.aor* instance)
	{
		boost._bi.aou* bound = (boost._bi.aou*)((byte*)instance + 4);
		jwo((boost.detail.shared_count*)((byte*)bound + 4));
	}

	internal unsafe static void FinalizeAos(boost.aos* instance)
	{
		kbn((boost.apa*)instance);
	}

	internal unsafe static void ReleaseAotCount(boost._bi.aot* instance)
	{
		boost._bi.aou* bound = (boost._bi.aou*)((byte*)instance + 4);
		jwo((boost.detail.shared_count*)((byte*)bound + 4));
	}

	internal unsafe static void FinalizeSb(boost.sb* instance)
	{
		kbo((boost.ty*)instance);
	}

	internal unsafe static void ReleaseAouCount(boost._bi.aou* instance)
	{
		jwo((boost.detail.shared_count*)((byte*)instance + 4));
	}

	/// <summary>
	/// Copies the leading four-byte field by value, then assigns the embedded aou at offset 4
	/// through kbk, viewing both sides as boost.aoo. Returning target lets the result feed another
	/// assignment. CopyAssignAor and CopyAssignAot repeat these steps.
	/// </summary>
	[SpecialName]
	internal unsafe static boost._bi.aop* CopyAssignAop(boost._bi.aop* target, boost._bi.aop* source)
	{
		*(int*)target = *(int*)source;
		boost._bi.aou* bound = (boost._bi.aou*)((byte*)target + 4);
		kbk((boost.aoo*)bound, (boost.aoo*)((byte*)source + 4));
		return target;
	}

	[SpecialName]
	internal unsafe static boost._bi.aor* CopyAssignAor(boost._bi.aor* target, boost._bi.aor* source)
	{
		*(int*)target = *(int*)source;
		boost._bi.aou* bound = (boost._bi.aou*)((byte*)target + 4);
		kbk((boost.aoo*)bound, (boost.aoo*)((byte*)source + 4));
		return target;
	}

	[SpecialName]
	internal unsafe static boost._bi.aot* CopyAssignAot(boost._bi.aot* target, boost._bi.aot* source)
	{
		*(int*)target = *(int*)source;
		boost._bi.aou* bound = (boost._bi.aou*)((byte*)target + 4);
		kbk((boost.aoo*)bound, (boost.aoo*)((byte*)source + 4));
		return target;
	}

	internal unsafe static void ReleaseAovCount(boost._bi.aov* instance)
	{
		jwo((boost.detail.shared_count*)((byte*)instance + 4));
	}

	[SpecialName]
	internal unsafe static boost._bi.aou* CopyAssignAou(boost._bi.aou* target, boost._bi.aou* source)
	{
		// Here the aoo-shaped part starts at offset zero, so kbk receives the objects themselves
		// with no leading field copied first.
		kbk((boost.aoo*)target, (boost.aoo*)source);
		return target;
	}

	internal unsafe static void ReleaseAowCount(boost._bi.aow* instance)
	{
		jwo((boost.detail.shared_count*)((byte*)instance + 4));
	}

	[SpecialName]
	internal unsafe static boost._bi.aov* CopyAssignAov(boost._bi.aov* target, boost._bi.aov* source)
	{
		kbk((boost.aoo*)target, (boost.aoo*)source);
		return target;
	}

	[SpecialName]
	internal unsafe static boost._bi.aow* CopyAssignAow(boost._bi.aow* target, boost._bi.aow* source)
	{
		kbk((boost.aoo*)target, (boost.aoo*)source);
		return target;
	}

	internal unsafe static void FinalizeServiceError(dorrezo.ServiceError* instance)
	{
		// The std.w member starts four bytes in, so only that member reaches jxe, the routine
		// DeleteStdW also calls.
		jxe((std.w*)((byte*)instance + 4));
	}

	internal unsafe static Bookshelf.Base.WBookshelfServices GetBookshelfServicesFromHandle(dorrezo.aoy* holder)
	{
		// The holder's first four bytes are read as an integer and turned back into a GCHandle.
		// The cast of its Target throws InvalidCastException if the handle refers to an object of
		// another type, and gives null if the target is null.
		GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(int*)holder));
		return (Bookshelf.Base.WBookshelfServices)handle.Target;
	}

	internal unsafe static void* ServicesHandleToPointer(GCHandle handle)
	{
		// ServicesHandleToPointer and PointerToServicesHandle are inverses, so a handle turned
		// into a pointer and back gives the same GCHandle. This matches how
		// GetBookshelfServicesFromHandle rebuilds a handle from raw memory.
		return GCHandle.ToIntPtr(handle).ToPointer();
	}

	internal unsafe static GCHandle PointerToServicesHandle(void* pointer)
	{
		return GCHandle.FromIntPtr(new IntPtr(pointer));
	}

	internal unsafe static void ReleaseApeCount(boost.detail.ape* instance)
	{
		// The ape block goes straight to kcf as an sp_counted_base at offset zero, with no field
		// offset, unlike the shared_count releases.
		kcf((boost.detail.sp_counted_base*)instance);
	}

	internal unsafe static void* DeleteAoy(dorrezo.aoy* instance, uint flags)
	{
		// Cleanup goes through iiw before the optional free.
		iiw(instance);
		if ((flags & 1) != 0)
		{
			Module1.delete(instance);
		}
		return instance;
	}

	internal unsafe static void* DeleteAop(boost._bi.aop* instance, uint flags)
	{
		// Releases the shared_count at byte 8 (aou at 4, and the count at 4 within it), then frees
		// the object when bit 0 of flags is set. DeleteAor and DeleteAot are identical apart from
		// the type.
		boost._bi.aou* bound = (boost._bi.aou*)((byte*)instance + 4);
		jwo((boost.detail.shared_count*)((byte*)bound + 4));
		if ((flags & 1) != 0)
		{
			Module1.delete(instance);
		}
		return instance;
	}

	internal unsafe static void* DeleteAor(boost._bi.aor* instance, uint flags)
	{
		boost._bi.aou* bound = (boost._bi.aou*)((byte*)instance + 4);
		jwo((boost.detail.shared_count*)((byte*)bound + 4));
		if ((flags & 1) != 0)
		{
			Module1.delete(instance);
		}
		return instance;
	}

	internal unsafe static void* DeleteAot(boost._bi.aot* instance, uint flags)
	{
		boost._bi.aou* bound = (boost._bi.aou*)((byte*)instance + 4);
		jwo((boost.detail.shared_count*)((byte*)bound + 4));
		if ((flags & 1) != 0)
		{
			Module1.delete(instance);
		}
		return instance;
	}

	/// <summary>
	/// Cleanup of the message window goes through kcj before the optional free.
	/// </summary>
	internal unsafe static void* DeleteMessageWindow(dorrezo.OMessageWindow* instance, uint flags)
	{
		kcj(instance);
		if ((flags & 1) != 0)
		{
			Module1.delete(instance);
		}
		return instance;
	}

	internal unsafe static void ReleaseAqqCount(boost.aqq* instance)
	{
		jwo((boost.detail.shared_count*)((byte*)instance + 4));
	}

	/// <summary>
	/// Follows the same pattern as GetBookshelfServicesFromHandle, but casts the target to
	/// IEventObserver.
	/// </summary>
	internal unsafe static Bookshelf.Base.IEventObserver GetEventObserverFromHandle(dorrezo.aqr* holder)
	{
		GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(int*)holder));
		return (Bookshelf.Base.IEventObserver)handle.Target;
	}

	internal unsafe static void* EventObserverHandleToPointer(GCHandle handle)
	{
		return GCHandle.ToIntPtr(handle).ToPointer();
	}

	/// <summary>
	/// Inverse of EventObserverHandleToPointer: a pointer obtained there gives back the same
	/// handle.
	/// </summary>
	internal unsafe static GCHandle PointerToEventObserverHandle(void* pointer)
	{
		return GCHandle.FromIntPtr(new IntPtr(pointer));
	}

	internal unsafe static void ReleaseAqsCount(boost.detail.aqs* instance)
	{
		kcf((boost.detail.sp_counted_base*)instance);
	}

	internal unsafe static void* DeleteAqr(dorrezo.aqr* instance, uint flags)
	{
		// Cleanup goes through ijs before the optional free.
		ijs(instance);
		if ((flags & 1) != 0)
		{
			Module1.delete(instance);
		}
		return instance;
	}

	/// <summary>
	/// The native address comes from kcv and the length from kcw. Exactly that many bytes are
	/// copied from the start of source, so source must hold at least kcw(buffer) bytes or
	/// Marshal.Copy throws.
	/// </summary>
	internal unsafe static void CopyBytesToAqx(byte[] source, aqx* buffer)
	{
		IntPtr data = new IntPtr((void*)kcv(buffer));
		Marshal.Copy(source, 0, data, (int)kcw(buffer));
	}

	/// <summary>
	/// In this direction, destination must have room for kcw(buffer) bytes starting at index zero.
	/// </summary>
	internal unsafe static void CopyAqxToBytes(aqx* buffer, byte[] destination)
	{
		IntPtr data = new IntPtr((void*)kcv(buffer));
		Marshal.Copy(data, destination, 0, (int)kcw(buffer));
	}

	/// <summary>
	/// Same steps as CopyBytesToAqx, but the address comes from kcx and the length from kcy.
	/// </summary>
	internal unsafe static void CopyBytesToQp(byte[] source, dorrezo.qp* buffer)
	{
		IntPtr data = new IntPtr((void*)kcx(buffer));
		Marshal.Copy(source, 0, data, (int)kcy(buffer));
	}

	internal unsafe static void CopyQpToBytes(dorrezo.qp* buffer, byte[] destination)
	{
		IntPtr data = new IntPtr((void*)kcx(buffer));
		Marshal.Copy(data, destination, 0, (int)kcy(buffer));
	}

	internal unsafe static void ClearUstring16(dorrezo.ustring16* text)
	{
		// ustring16 is treated as a std.x at offset zero, so kcr works on the whole string;
		// DeleteUstring16 relies on this.
		kcr((std.x*)text);
	}

	internal unsafe static dorrezo.ustring16* CopyAssignUstring16(dorrezo.ustring16* target, dorrezo.ustring16* source)
	{
		// Assignment goes through kcs on the std.x views of both strings. CopyAssignSearchTerms
		// uses the same call for each of its four string fields.
		kcs((std.x*)target, (std.x*)source);
		return target;
	}

	internal unsafe static string ReadUstring16AsString(dorrezo.ustring16* text)
	{
		// kct supplies the character data and kcu the count of UTF-16 characters to read. Because
		// the length is given, the result can hold embedded zero characters and no terminator is
		// needed.
		IntPtr data = new IntPtr(kct((std.x*)text));
		string result = Marshal.PtrToStringUni(data, (int)kcu((std.x*)text));
		// A null result becomes string.Empty, so callers never get null from this method.
		if (result == null)
		{
			return string.Empty;
		}
		return result;
	}

	/// <summary>
	/// Has no body; calling it has no effect.
	/// </summary>
	internal static void NoOpInit()
	{
	}

	/// <summary>
	/// Sizing step for ConvertMultiByteToWideChar. It asks MultiByteToWideChar for the required
	/// length by passing a null output buffer and size 0, then adds one for the terminating zero.
	/// For 5 single-byte characters it returns 6; for count 0 no error is raised and it returns 1.
	/// </summary>
	internal unsafe static uint GetWideCharCountFromMultiByte(sbyte* source, uint count)
	{
		// The count is cast to int for the API call, so values above int.MaxValue are rejected
		// before the cast could make them negative.
		if (count > int.MaxValue)
		{
			throw new ArgumentOutOfRangeException("Size of string exceeds INT_MAX.");
		}
		uint length = (uint)MultiByteToWideChar(3u, 0u, source, (int)count, null, 0);
		// A result of zero with a nonzero count means the input could not be converted; an empty
		// input legitimately gives zero.
		if (length == 0 && count != 0)
		{
			throw new ArgumentException("Conversion from MultiByte to WideChar failed.  Please check the content of the string and/or locale settings.");
		}
		return length + 1;
	}

	/// <summary>
	/// destination must have room for size characters, normally the value returned by
	/// GetWideCharCountFromMultiByte.
	/// </summary>
	internal unsafe static void ConvertMultiByteToWideChar(char* destination, uint size, sbyte* source, uint count)
	{
		if (size > int.MaxValue || count > int.MaxValue)
		{
			throw new ArgumentOutOfRangeException("Size of string exceeds INT_MAX.");
		}
		uint converted = (uint)MultiByteToWideChar(3u, 0u, source, (int)count, destination, (int)size);
		// Success needs converted < size, so the terminator still fits, and either at least one
		// converted character or size 1, where the buffer only has room for the terminator. With
		// size 6 and 5 converted, the zero goes to index 5. A result of 6 leaves no room and
		// throws, as does 0 with size 6.
		if (converted < size && (converted != 0 || size == 1))
		{
			destination[converted] = '\0';
			return;
		}
		throw new ArgumentException("Conversion from MultiByte to WideChar failed.  Please check the content of the string and/or locale settings.");
	}

	/// <summary>
	/// The holder's first four bytes keep the value returned by kdd. size counts wide characters
	/// and is doubled to bytes with a shift, so size 6 requests 12 bytes. Above int.MaxValue the
	/// doubling would not fit in a uint, so uint.MaxValue is requested instead.
	/// </summary>
	internal unsafe static msclr.interop.details.ara* AllocateAraBuffer(msclr.interop.details.ara* buffer, uint size)
	{
		uint byteCount = size <= int.MaxValue ? size << 1 : uint.MaxValue;
		*(int*)buffer = kdd(byteCount);
		return buffer;
	}

	/// <summary>
	/// Passes the stored value to kam, so the holder must first have been filled by
	/// AllocateAraBuffer.
	/// </summary>
	internal unsafe static void FreeAraBuffer(msclr.interop.details.ara* buffer)
	{
		kam(*(int*)buffer);
	}

	/// <summary>
	/// Reinterprets the stored value as a char pointer; nothing is copied.
	/// </summary>
	internal unsafe static char* GetAraBuffer(msclr.interop.details.ara* buffer)
	{
		return (char*)*(int*)buffer;
	}

	/// <summary>
	/// Unlike AllocateAraBuffer, size goes to kdd unchanged, since this holder is read back as
	/// sbyte, one byte per unit.
	/// </summary>
	internal unsafe static msclr.interop.details.arb* AllocateArbBuffer(msclr.interop.details.arb* buffer, uint size)
	{
		*(int*)buffer = kdd(size);
		return buffer;
	}

	internal unsafe static void FreeArbBuffer(msclr.interop.details.arb* buffer)
	{
		kam(*(int*)buffer);
	}

	internal unsafe static sbyte* GetArbBuffer(msclr.interop.details.arb* buffer)
	{
		return (sbyte*)*(int*)buffer;
	}

	/// <summary>
	/// Gives the stored pointer to the caller and zeroes the holder, so a later FreeArbBuffer on
	/// the same holder passes zero to kam instead of the detached pointer. From then on the caller
	/// owns that memory.
	/// </summary>
	internal unsafe static sbyte* DetachArbBuffer(msclr.interop.details.arb* buffer)
	{
		int data = *(int*)buffer;
		*(int*)buffer = 0;
		return (sbyte*)data;
	}

	internal unsafe static string MarshalSbyteToString(sbyte* text)
	{
		// A null pointer gives null, not an empty string.
		if (text == null)
		{
			return null;
		}
		sbyte* end = text;
		// Counts bytes up to the first zero byte, which is itself not counted. For "abc" followed
		// by a zero, ike receives a length of 3.
		while (*end != 0)
		{
			++end;
		}
		return ike(text, (uint)(end - text));
	}

	/// <summary>
	/// SharedControlBlock keeps its shared_count four bytes in, like the other offset-4 releases.
	/// </summary>
	internal unsafe static void ReleaseArkCount(boost.SharedControlBlock* instance)
	{
		jwo((boost.detail.shared_count*)((byte*)instance + 4));
	}

	/// <summary>
	/// Like ReleaseApeCount, this passes the block itself to kcf at offset zero.
	/// </summary>
	internal unsafe static void ReleaseArlCount(boost.detail.arl* instance)
	{
		kcf((boost.detail.sp_counted_base*)instance);
	}

	internal unsafe static void* DeleteArq(boost.arq* instance, uint flags)
	{
		jwo((boost.detail.shared_count*)((byte*)instance + 4));
		if ((flags & 1) != 0)
		{
			Module1.delete(instance);
		}
		return instance;
	}

	internal unsafe static void* DeleteArr(boost.arr* instance, uint flags)
	{
		// The field at offset 4 here is a weak_count and goes to kgb rather than jwo;
		// ReleaseArrWeakCount performs the same step without freeing.
		kgb((boost.detail.weak_count*)((byte*)instance + 4));
		if ((flags & 1) != 0)
		{
			Module1.delete(instance);
		}
		return instance;
	}

	internal unsafe static void ReleaseArqCount(boost.arq* instance)
	{
		jwo((boost.detail.shared_count*)((byte*)instance + 4));
	}

	internal unsafe static void ReleaseArrWeakCount(boost.arr* instance)
	{
		kgb((boost.detail.weak_count*)((byte*)instance + 4));
	}

	internal unsafe static void ReleaseArxCount(boost.detail.arx* instance)
	{
		kcf((boost.detail.sp_counted_base*)instance);
	}

	/// <summary>
	/// asg and ash are both viewed as asj for kgg; asv and asw likewise share kgi further down.
	/// </summary>
	internal unsafe static void FinalizeAsg(std.asg* instance)
	{
		kgg((std.asj*)instance);
	}

	internal unsafe static void* DeleteHighlightToRtf(dorrezo.HighlightToRTF* instance, uint flags)
	{
		// Cleanup of the converter goes through kgj before the optional free.
		kgj(instance);
		if ((flags & 1) != 0)
		{
			Module1.delete(instance);
		}
		return instance;
	}

	internal unsafe static void FinalizeAsh(std.ash* instance)
	{
		kgg((std.asj*)instance);
	}

	internal unsafe static void ReleasePiCount(boost.pi* instance)
	{
		jwo((boost.detail.shared_count*)((byte*)instance + 4));
	}

	internal unsafe static void ReleasePnCount(boost.pn* instance)
	{
		jwo((boost.detail.shared_count*)((byte*)instance + 4));
	}

	internal unsafe static void FinalizeAst(std.ast* instance)
	{
		kgh((std.asu*)instance);
	}

	internal unsafe static void ReleaseScCount(boost.sc* instance)
	{
		jwo((boost.detail.shared_count*)((byte*)instance + 4));
	}

	internal unsafe static void FinalizeAsv(std.asv* instance)
	{
		kgi((std.asx*)instance);
	}

	internal unsafe static void FinalizeAsw(std.asw* instance)
	{
		kgi((std.asx*)instance);
	}

	internal unsafe static void ReleaseRfCount(boost.rf* instance)
	{
		jwo((boost.detail.shared_count*)((byte*)instance + 4));
	}

	internal unsafe static void FinalizeAtl(std.atl* instance)
	{
		kgt((std.atn*)instance);
	}

	internal unsafe static void* DeleteStdW(std.w* instance, uint flags)
	{
		// Calls jxe on the std.w at offset zero; FinalizeServiceError reaches the same routine
		// through a four-byte offset.
		jxe(instance);
		if ((flags & 1) != 0)
		{
			Module1.delete(instance);
		}
		return instance;
	}

	internal unsafe static void FinalizeAty(std.aty* instance)
	{
		khz((std.atz*)instance);
	}

	/// <summary>
	/// auf and aug share one routine, kim, through their auj view.
	/// </summary>
	internal unsafe static void FinalizeAuf(std.auf* instance)
	{
		kim((std.auj*)instance);
	}

	internal unsafe static void FinalizeAug(std.aug* instance)
	{
		kim((std.auj*)instance);
	}

	internal unsafe static void* DeleteAud(std.aud* instance, uint flags)
	{
		// The OFileRef member sits four bytes in and goes to khw; FinalizeAud performs the same
		// step without freeing.
		khw((OFileRef*)((byte*)instance + 4));
		if ((flags & 1) != 0)
		{
			Module1.delete(instance);
		}
		return instance;
	}

	internal unsafe static void FinalizeAud(std.aud* instance)
	{
		khw((OFileRef*)((byte*)instance + 4));
	}

	internal unsafe static void ReleaseAurCount(boost.aur* instance)
	{
		jwo((boost.detail.shared_count*)((byte*)instance + 4));
	}

	internal unsafe static void* DeleteAur(boost.aur* instance, uint flags)
	{
		jwo((boost.detail.shared_count*)((byte*)instance + 4));
		if ((flags & 1) != 0)
		{
			Module1.delete(instance);
		}
		return instance;
	}

	/// <summary>
	/// Each event-log type is cast to its EventLog layout at offset zero and finalized through kkz,
	/// so the nine log kinds here share one routine.
	/// </summary>
	internal unsafe static void FinalizeAppLaunchLog(AppLaunchEventLog* instance)
	{
		kkz((EventLog*)instance);
	}

	internal unsafe static void FinalizeAppQuitLog(AppQuitEventLog* instance)
	{
		kkz((EventLog*)instance);
	}

	internal unsafe static void FinalizeBulkHighlightDeleteLog(BulkHighlightDeleteEventLog* instance)
	{
		kkz((EventLog*)instance);
	}

	internal unsafe static void FinalizeContentOpenLog(ContentOpenEventLog* instance)
	{
		kkz((EventLog*)instance);
	}

	internal unsafe static void FinalizeContentCloseLog(ContentCloseEventLog* instance)
	{
		kkz((EventLog*)instance);
	}

	internal unsafe static void FinalizeSingleQueryLog(SingleQueryEventLog* instance)
	{
		kkz((EventLog*)instance);
	}

	internal unsafe static void FinalizeMultiQueryLog(MultiQueryEventLog* instance)
	{
		kkz((EventLog*)instance);
	}

	internal unsafe static void FinalizeContentStatsLog(ContentStatsEventLog* instance)
	{
		kkz((EventLog*)instance);
	}

	internal unsafe static void FinalizeSessionStatsLog(SessionStatsEventLog* instance)
	{
		kkz((EventLog*)instance);
	}

	internal unsafe static void ReleaseAutCount(boost.SharedPointerData* instance)
	{
		jwo((boost.detail.shared_count*)((byte*)instance + 4));
	}

	internal unsafe static void* DeleteAut(boost.SharedPointerData* instance, uint flags)
	{
		jwo((boost.detail.shared_count*)((byte*)instance + 4));
		if ((flags & 1) != 0)
		{
			Module1.delete(instance);
		}
		return instance;
	}

	/// <summary>
	/// The four std.x string fields start at byte offsets 4, 28, 52 and 76, each 24 bytes apart.
	/// They are assigned one by one through kcs, the same call CopyAssignUstring16 uses.
	/// </summary>
	internal unsafe static dorrezo.SearchTerms* CopyAssignSearchTerms(dorrezo.SearchTerms* target, dorrezo.SearchTerms* source)
	{
		kcs((std.x*)((byte*)target + 4), (std.x*)((byte*)source + 4));
		kcs((std.x*)((byte*)target + 28), (std.x*)((byte*)source + 28));
		kcs((std.x*)((byte*)target + 52), (std.x*)((byte*)source + 52));
		kcs((std.x*)((byte*)target + 76), (std.x*)((byte*)source + 76));
		return target;
	}

	internal unsafe static void ReleaseAvcCount(boost.avc* instance)
	{
		jwo((boost.detail.shared_count*)((byte*)instance + 4));
	}

	internal unsafe static void FinalizeAve(std.ave* instance)
	{
		klk((std.avh*)instance);
	}

	/// <summary>
	/// Cleanup of the manager goes through kln before the optional free.
	/// </summary>
	internal unsafe static void* DeleteBookItemsManager(BookItemsManager* instance, uint flags)
	{
		kln(instance);
		if ((flags & 1) != 0)
		{
			Module1.delete(instance);
		}
		return instance;
	}

	internal unsafe static void* DeleteAvc(boost.avc* instance, uint flags)
	{
		jwo((boost.detail.shared_count*)((byte*)instance + 4));
		if ((flags & 1) != 0)
		{
			Module1.delete(instance);
		}
		return instance;
	}

	internal unsafe static void ReleaseAwbCount(boost.awb* instance)
	{
		jwo((boost.detail.shared_count*)((byte*)instance + 4));
	}

	/// <summary>
	/// awe sits at offset 4 inside awc and its shared_count at offset 4 within awe, so the count is
	/// at byte 8. awd follows the same layout with its awf member.
	/// </summary>
	internal unsafe static void ReleaseAwcCount(boost._bi.awc* instance)
	{
		boost._bi.awe* bound = (boost._bi.awe*)((byte*)instance + 4);
		jwo((boost.detail.shared_count*)((byte*)bound + 4));
	}

	internal unsafe static void ReleaseAwdCount(boost._bi.awd* instance)
	{
		boost._bi.awf* bound = (boost._bi.awf*)((byte*)instance + 4);
		jwo((boost.detail.shared_count*)((byte*)bound + 4));
	}

	internal unsafe static void ReleaseAweCount(boost._bi.awe* instance)
	{
		jwo((boost.detail.shared_count*)((byte*)instance + 4));
	}

	internal unsafe static void ReleaseAwfCount(boost._bi.awf* instance)
	{
		jwo((boost.detail.shared_count*)((byte*)instance + 4));
	}

	/// <summary>
	/// Copies the leading four-byte field, then assigns the awf member at offset 4 through kmw,
	/// viewing both sides as boost.awb. CopyAssignAwc repeats this for its awe member.
	/// </summary>
	[SpecialName]
	internal unsafe static boost._bi.awd* CopyAssignAwd(boost._bi.awd* target, boost._bi.awd* source)
	{
		*(int*)target = *(int*)source;
		boost._bi.awf* bound = (boost._bi.awf*)((byte*)target + 4);
		kmw((boost.awb*)bound, (boost.awb*)((byte*)source + 4));
		return target;
	}

	[SpecialName]
	internal unsafe static boost._bi.awc* CopyAssignAwc(boost._bi.awc* target, boost._bi.awc* source)
	{
		*(int*)target = *(int*)source;
		boost._bi.awe* bound = (boost._bi.awe*)((byte*)target + 4);
		kmw((boost.awb*)bound, (boost.awb*)((byte*)source + 4));
		return target;
	}

	internal unsafe static void ReleaseAwgCount(boost._bi.awg* instance)
	{
		jwo((boost.detail.shared_count*)((byte*)instance + 4));
	}

	internal unsafe static void ReleaseAwhCount(boost._bi.awh* instance)
	{
		jwo((boost.detail.shared_count*)((byte*)instance + 4));
	}

	[SpecialName]
	internal unsafe static boost._bi.awf* CopyAssignAwf(boost._bi.awf* target, boost._bi.awf* source)
	{
		// Assigns the whole object through kmw at offset zero; the awe, awh, awg and awi versions
		// do the same.
		kmw((boost.awb*)target, (boost.awb*)source);
		return target;
	}

	[SpecialName]
	internal unsafe static boost._bi.awe* CopyAssignAwe(boost._bi.awe* target, boost._bi.awe* source)
	{
		kmw((boost.awb*)target, (boost.awb*)source);
		return target;
	}

	internal unsafe static void ReleaseAwiCount(boost._bi.awi* instance)
	{
		jwo((boost.detail.shared_count*)((byte*)instance + 4));
	}

	[SpecialName]
	internal unsafe static boost._bi.awh* CopyAssignAwh(boost._bi.awh* target, boost._bi.awh* source)
	{
		kmw((boost.awb*)target, (boost.awb*)source);
		return target;
	}

	[SpecialName]
	internal unsafe static boost._bi.awg* CopyAssignAwg(boost._bi.awg* target, boost._bi.awg* source)
	{
		kmw((boost.awb*)target, (boost.awb*)source);
		return target;
	}

	[SpecialName]
	internal unsafe static boost._bi.awi* CopyAssignAwi(boost._bi.awi* target, boost._bi.awi* source)
	{
		kmw((boost.awb*)target, (boost.awb*)source);
		return target;
	}

	/// <summary>
	/// Rebuilds the GCHandle from the holder's first four bytes and casts its target to
	/// WBookListManager, which throws InvalidCastException if the target has another type.
	/// </summary>
	internal unsafe static Bookshelf.Base.WBookListManager GetWBookListManagerFromHandle(dorrezo.awq* holder)
	{
		GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(int*)holder));
		return (Bookshelf.Base.WBookListManager)handle.Target;
	}

	internal unsafe static void* DeleteAvu(boost.avu* instance, uint flags)
	{
		jwo((boost.detail.shared_count*)((byte*)instance + 4));
		if ((flags & 1) != 0)
		{
			Module1.delete(instance);
		}
		return instance;
	}

	internal unsafe static void ReleaseAvuCount(boost.avu* instance)
	{
		jwo((boost.detail.shared_count*)((byte*)instance + 4));
	}

	/// <summary>
	/// Converts between handle and pointer for the book list, the same round trip as the services
	/// and observer pairs.
	/// </summary>
	internal unsafe static void* WBookListHandleToPointer(GCHandle handle)
	{
		return GCHandle.ToIntPtr(handle).ToPointer();
	}

	internal unsafe static GCHandle PointerToWBookListHandle(void* pointer)
	{
		return GCHandle.FromIntPtr(new IntPtr(pointer));
	}

	/// <summary>
	/// offset_separator is viewed as std.va at offset zero for kau.
	/// </summary>
	internal unsafe static void FinalizeOffsetSeparator(boost.offset_separator* instance)
	{
		kau((std.va*)instance);
	}

	internal unsafe static void ReleaseAzdCount(boost.detail.azd* instance)
	{
		kcf((boost.detail.sp_counted_base*)instance);
	}

	internal unsafe static void* DeleteWBookList(dorrezo.awq* instance, uint flags)
	{
		// Cleanup goes through ioq before the optional free.
		ioq(instance);
		if ((flags & 1) != 0)
		{
			Module1.delete(instance);
		}
		return instance;
	}

	internal unsafe static void* DeleteAwc(boost._bi.awc* instance, uint flags)
	{
		// Releases the shared_count at byte 8 of awc before the optional free; DeleteAwd does the
		// same through its awf member.
		boost._bi.awe* bound = (boost._bi.awe*)((byte*)instance + 4);
		jwo((boost.detail.shared_count*)((byte*)bound + 4));
		if ((flags & 1) != 0)
		{
			Module1.delete(instance);
		}
		return instance;
	}

	internal unsafe static void* DeleteAwd(boost._bi.awd* instance, uint flags)
	{
		boost._bi.awf* bound = (boost._bi.awf*)((byte*)instance + 4);
		jwo((boost.detail.shared_count*)((byte*)bound + 4));
		if ((flags & 1) != 0)
		{
			Module1.delete(instance);
		}
		return instance;
	}

	internal unsafe static void* DeleteBookPageViewRecorder(dorrezo.BookPageViewRecorder* instance, uint flags)
	{
		// Cleanup of the recorder goes through koi before the optional free.
		koi(instance);
		if ((flags & 1) != 0)
		{
			Module1.delete(instance);
		}
		return instance;
	}

	internal unsafe static void FinalizeBbc(std.bbc* instance)
	{
		kop((std.bbd*)instance);
	}

	/// <summary>
	/// bbj and bbk share koz through their bbn view, while bbc goes to kop.
	/// </summary>
	internal unsafe static void FinalizeBbj(std.bbj* instance)
	{
		koz((std.bbn*)instance);
	}

	internal unsafe static void FinalizeBbk(std.bbk* instance)
	{
		koz((std.bbn*)instance);
	}

	internal unsafe static void* DeleteBbg(std.bbg* instance, uint flags)
	{
		// The std.pv member starts at offset 4 and goes to jyb; FinalizeBbg is the same step
		// without freeing.
		jyb((std.pv*)((byte*)instance + 4));
		if ((flags & 1) != 0)
		{
			Module1.delete(instance);
		}
		return instance;
	}

	internal unsafe static void FinalizeBbg(std.bbg* instance)
	{
		jyb((std.pv*)((byte*)instance + 4));
	}

	internal unsafe static void* DeleteBby(boost.bby* instance, uint flags)
	{
		jwo((boost.detail.shared_count*)((byte*)instance + 4));
		if ((flags & 1) != 0)
		{
			Module1.delete(instance);
		}
		return instance;
	}

	internal unsafe static void ReleaseBbyCount(boost.bby* instance)
	{
		jwo((boost.detail.shared_count*)((byte*)instance + 4));
	}

	internal unsafe static void* DeleteRn(boost.rn* instance, uint flags)
	{
		// Cleanup goes through jyp before the optional free.
		jyp(instance);
		if ((flags & 1) != 0)
		{
			Module1.delete(instance);
		}
		return instance;
	}

	internal unsafe static void* DeleteBcf(boost.bcf* instance, uint flags)
	{
		jwo((boost.detail.shared_count*)((byte*)instance + 4));
		if ((flags & 1) != 0)
		{
			Module1.delete(instance);
		}
		return instance;
	}

	internal unsafe static void ReleaseBcfCount(boost.bcf* instance)
	{
		jwo((boost.detail.shared_count*)((byte*)instance + 4));
	}

	internal unsafe static void ReleaseAmsCount(boost.detail.ams* instance)
	{
		kcf((boost.detail.sp_counted_base*)instance);
	}

	internal unsafe static void* DeleteOImage(dorrezo.OImage* instance, uint flags)
	{
		// Cleanup of the image goes through kqv before the optional free.
		kqv(instance);
		if ((flags & 1) != 0)
		{
			Module1.delete(instance);
		}
		return instance;
	}

	internal unsafe static void ReleaseBcqCount(boost.bcq* instance)
	{
		jwo((boost.detail.shared_count*)((byte*)instance + 4));
	}

	internal unsafe static void ReleaseArsCount(boost.SharedHandle* instance)
	{
		jwo((boost.detail.shared_count*)((byte*)instance + 4));
	}

	internal unsafe static void ReleaseBcrCount(boost._bi.bcr* instance)
	{
		// bdh sits at offset 4 inside bcr and its count at offset 4 within bdh, so the count is at
		// byte 8 overall. bct, bcv and bcx share this layout, while bcz and bda use bdi in the
		// same position.
		boost._bi.bdh* bound = (boost._bi.bdh*)((byte*)instance + 4);
		jwo((boost.detail.shared_count*)((byte*)bound + 4));
	}

	internal unsafe static void FinalizeBcs(boost.bcs* instance)
	{
		// Each of these finalizers casts to its own boost layout at offset zero and calls a
		// separate routine: bcs to ksr, bcu to ksv, bcw to kso, bcy to ksp, vn to ksq and bdb to
		// kss.
		ksr((boost.bdu*)instance);
	}

	internal unsafe static void ReleaseBctCount(boost._bi.bct* instance)
	{
		boost._bi.bdh* bound = (boost._bi.bdh*)((byte*)instance + 4);
		jwo((boost.detail.shared_count*)((byte*)bound + 4));
	}

	internal unsafe static void FinalizeBcu(boost.bcu* instance)
	{
		ksv((boost.bdw*)instance);
	}

	internal unsafe static void ReleaseBcvCount(boost._bi.bcv* instance)
	{
		boost._bi.bdh* bound = (boost._bi.bdh*)((byte*)instance + 4);
		jwo((boost.detail.shared_count*)((byte*)bound + 4));
	}

	internal unsafe static void FinalizeBcw(boost.bcw* instance)
	{
		kso((boost.bds*)instance);
	}

	internal unsafe static void ReleaseBcxCount(boost._bi.bcx* instance)
	{
		boost._bi.bdh* bound = (boost._bi.bdh*)((byte*)instance + 4);
		jwo((boost.detail.shared_count*)((byte*)bound + 4));
	}

	internal unsafe static void FinalizeBcy(boost.bcy* instance)
	{
		ksp((boost.bdt*)instance);
	}

	internal unsafe static void ReleaseBczCount(boost._bi.bcz* instance)
	{
		boost._bi.bdi* bound = (boost._bi.bdi*)((byte*)instance + 4);
		jwo((boost.detail.shared_count*)((byte*)bound + 4));
	}

	internal unsafe static void FinalizeVn(boost.vn* instance)
	{
		ksq((boost.abl*)instance);
	}

	internal unsafe static void ReleaseBdaCount(boost._bi.bda* instance)
	{
		boost._bi.bdi* bound = (boost._bi.bdi*)((byte*)instance + 4);
		jwo((boost.detail.shared_count*)((byte*)bound + 4));
	}

	internal unsafe static void FinalizeBdb(boost.bdb* instance)
	{
		kss((boost.bdv*)instance);
	}
}
