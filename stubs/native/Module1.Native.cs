// Stand-in for the native C++ engine under Module1: the functions the managed layer calls, with plain bodies.
// No native object is ever allocated here, so releases and deletes do nothing, and a function that returns
// something returns what it was given or what this stand-in holds.
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

internal partial class Module1
{
	internal static unsafe void* dau;
	internal static unsafe void* dlf;
	internal static unsafe void* dcj;

	// analytics recorder, brand and search-terms worker state
	internal static bool fAnalyticsEnabled;
	internal static bool fAnalyticsPaused;
	internal static dorrezo.BrandInfo.BrandT fBrand;
	internal static bool fSearchTermsWorkerRunning;
	internal static int fSearchTermsAssetID;
	internal static readonly List<string> fAnalyticsEvents = new List<string>();

	/// <summary>The analytics recorder's log: an event is kept while recording is enabled and not paused.</summary>
	internal static void RecordAnalyticsEvent(string inEvent)
	{
		lock (fAnalyticsEvents)
		{
			if (fAnalyticsEnabled && !fAnalyticsPaused)
			{
				fAnalyticsEvents.Add(inEvent);
			}
		}
	}

	// note-sharing conflicts: a list is a block of ints (the count, then one slot per conflict); a slot holds the
	// local and the server highlight, and the winner chosen for a slot goes to the marker database
	private static System.IntPtr fConflictBlock;
	private static readonly List<GCHandle> fConflictHandles = new List<GCHandle>();
	private static System.Action<object, object> fConflictWinner;

	internal static unsafe boost.ConflictList* HoldConflicts(IList<KeyValuePair<object, object>> inConflicts, System.Action<object, object> inSetWinner)
	{
		foreach (GCHandle handle in fConflictHandles)
		{
			handle.Free();
		}
		fConflictHandles.Clear();
		Marshal.FreeHGlobal(fConflictBlock);
		fConflictBlock = Marshal.AllocHGlobal(4 * (inConflicts.Count + 1));
		int* block = (int*)fConflictBlock;
		block[0] = inConflicts.Count;
		for (int i = 0; i < inConflicts.Count; i++)
		{
			block[i + 1] = i;
			fConflictHandles.Add(GCHandle.Alloc(inConflicts[i].Key));
			fConflictHandles.Add(GCHandle.Alloc(inConflicts[i].Value));
		}
		fConflictWinner = inSetWinner;
		return (boost.ConflictList*)block;
	}

	internal static unsafe object HeldObject(void* inHandle)
	{
		return GCHandle.FromIntPtr((System.IntPtr)inHandle).Target;
	}

	/// <summary>The search-terms worker forgets its database and the asset it had opened.</summary>
	internal static void DeleteSearchTermsDatabase()
	{
		fSearchTermsAssetID = 0;
	}

	internal static unsafe void CopySharedControlBlock(boost.SharedControlBlock* a0, boost.SharedControlBlock* a1)
	{
	}

	internal static unsafe void DestroyPh(boost.ph* a0)
	{
	}

	internal static unsafe void DestroySharedCount(boost.detail.shared_count* a0)
	{
	}

	internal static unsafe void DestroyWeakCount(boost.detail.weak_count* a0)
	{
	}

	internal static unsafe void* GetAnalyticsRecorder()
	{
		return null;
	}

	internal static unsafe void* GetPictureBook()
	{
		return null;
	}

	internal static unsafe void NativeProcessExit()
	{
	}

	internal static unsafe void NativeThreadExit()
	{
	}

	internal static unsafe void PauseAnalytics(void* a0)
	{
		fAnalyticsPaused = true;
	}

	internal static unsafe void ReleaseSharedCount(boost.detail.shared_count* a0)
	{
	}

	internal static unsafe void ResumeAnalytics(void* a0)
	{
		fAnalyticsPaused = false;
	}

	internal static unsafe void SetAnalyticsEnabled(void* a0, bool inEnabled)
	{
		fAnalyticsEnabled = inEnabled;
	}

	internal static unsafe void SetBrand(void* a0, dorrezo.BrandInfo.BrandT inBrand)
	{
		fBrand = inBrand;
	}

	internal static unsafe void ShutdownAnalytics(void* a0)
	{
		fAnalyticsEnabled = false;
		fAnalyticsPaused = false;
	}

	internal static unsafe void delete(void* a0)
	{
	}

	internal static unsafe void freeImpl(void* a0)
	{
	}

	internal static unsafe void iiw(dorrezo.aoy* a0)
	{
	}

	internal static unsafe void ijs(dorrezo.aqr* a0)
	{
	}

	internal static unsafe string ike(sbyte* inText, uint inLength)
	{
		return new string(inText, 0, (int)inLength, Encoding.Default);
	}

	internal static unsafe void ioq(dorrezo.awq* a0)
	{
	}

	internal static unsafe void jcu(dorrezo.ced* a0)
	{
	}

	internal static unsafe void jdx(Bookshelf.Base.MovieViewer_Info* a0)
	{
	}

	internal static unsafe void jfn(dorrezo.chx* a0)
	{
	}

	internal static unsafe void jgr(dorrezo.ckf* a0)
	{
	}

	internal static unsafe void jhh(dorrezo.LayoutAccessibility* a0)
	{
	}

	internal static unsafe void jhp(DictionaryManager.DictionaryInfo* a0)
	{
	}

	internal static unsafe void jir(dorrezo.cms* a0)
	{
	}

	internal static unsafe void jmx(dorrezo.cpg* a0)
	{
	}

	internal static unsafe void jon(dorrezo.EPUBSpineNode* a0)
	{
	}

	internal static unsafe void joq(dorrezo.EPUBFixedLayoutPrintHTML* a0)
	{
	}

	internal static unsafe void jwo(boost.detail.shared_count* a0)
	{
	}

	internal static unsafe void jxe(std.w* a0)
	{
	}

	internal static unsafe void* jxr()
	{
		return null;
	}

	internal static unsafe void* jxs()
	{
		return null;
	}

	internal static unsafe void jyb(std.pv* a0)
	{
	}

	internal static unsafe void jyd(boost.ph* a0)
	{
	}

	internal static unsafe void jyf(std.qe* a0)
	{
	}

	internal static unsafe void jyi(dorrezo.OHighlight* a0)
	{
	}

	internal static unsafe void jyl(dorrezo.OStyle* a0)
	{
	}

	internal static unsafe void jyp(boost.rn* a0)
	{
	}

	internal static unsafe void jys(dorrezo.DashBookmark* a0)
	{
	}

	internal static unsafe void jze(boost.pi* a0, boost.pi* a1)
	{
	}

	internal static unsafe void jzw(std.ys* a0)
	{
	}

	internal static unsafe void jzx(std.zb* a0)
	{
	}

	internal static unsafe void jzy(std.zk* a0)
	{
	}

	internal static unsafe void jzz(std.zo* a0)
	{
	}

	internal static unsafe void kaa(std.aam* a0)
	{
	}

	internal static unsafe void kam(int a0)
	{
	}

	internal static unsafe void kap(boost.qd* a0)
	{
	}

	internal static unsafe void kau(std.va* a0)
	{
	}

	internal static unsafe void kbk(boost.aoo* a0, boost.aoo* a1)
	{
	}

	internal static unsafe void kbm(boost.aoz* a0)
	{
	}

	internal static unsafe void kbn(boost.apa* a0)
	{
	}

	internal static unsafe void kbo(boost.ty* a0)
	{
	}

	internal static unsafe void kcf(boost.detail.sp_counted_base* a0)
	{
	}

	internal static unsafe void kcj(dorrezo.OMessageWindow* a0)
	{
	}

	internal static unsafe void kcr(std.x* a0)
	{
	}

	internal static unsafe void kcs(std.x* a0, std.x* a1)
	{
	}

	internal static unsafe void* kct(std.x* a0)
	{
		return a0;
	}

	internal static unsafe int kcu(std.x* a0)
	{
		return 0;
	}

	internal static unsafe void* kcv(aqx* a0)
	{
		return a0;
	}

	internal static unsafe int kcw(aqx* a0)
	{
		return 0;
	}

	internal static unsafe void* kcx(dorrezo.qp* a0)
	{
		return a0;
	}

	internal static unsafe int kcy(dorrezo.qp* a0)
	{
		return 0;
	}

	internal static unsafe int kdd(uint a0)
	{
		return 0;
	}

	internal static unsafe void kgb(boost.detail.weak_count* a0)
	{
	}

	internal static unsafe void kgg(std.asj* a0)
	{
	}

	internal static unsafe void kgh(std.asu* a0)
	{
	}

	internal static unsafe void kgi(std.asx* a0)
	{
	}

	internal static unsafe void kgj(void* a0)
	{
	}

	internal static unsafe void kgt(std.atn* a0)
	{
	}

	internal static unsafe void khw(OFileRef* a0)
	{
	}

	internal static unsafe void khz(std.atz* a0)
	{
	}

	internal static unsafe void kim(std.auj* a0)
	{
	}

	internal static unsafe void kkz(EventLog* a0)
	{
	}

	internal static unsafe void klc(boost.SharedPointerData* a0, boost.SharedPointerData* a1)
	{
	}

	internal static unsafe void klk(std.avh* a0)
	{
	}

	internal static unsafe void kln(BookItemsManager* a0)
	{
	}

	internal static unsafe void kmw(boost.awb* a0, boost.awb* a1)
	{
	}

	internal static unsafe void koi(dorrezo.BookPageViewRecorder* a0)
	{
	}

	internal static unsafe void kop(std.bbd* a0)
	{
	}

	internal static unsafe void koz(std.bbn* a0)
	{
	}

	internal static unsafe void kqv(dorrezo.OImage* a0)
	{
	}

	internal static unsafe void kso(boost.bds* a0)
	{
	}

	internal static unsafe void ksp(boost.bdt* a0)
	{
	}

	internal static unsafe void ksq(boost.abl* a0)
	{
	}

	internal static unsafe void ksr(boost.bdu* a0)
	{
	}

	internal static unsafe void kss(boost.bdv* a0)
	{
	}

	internal static unsafe void ksv(boost.bdw* a0)
	{
	}

	internal static unsafe void kun(boost.SharedHandle* a0, boost.SharedHandle* a1)
	{
	}

	internal static unsafe void ldn(boost.pl* a0)
	{
	}

	internal static unsafe int llf(boost.ConflictList* inList)
	{
		return inList == null ? 0 : *(int*)inList;
	}

	internal static unsafe void* llg(boost.ConflictList* inList, uint inIndex)
	{
		return (int*)inList + 1 + inIndex;
	}

	internal static unsafe void lmx(int inSlot, void* inWinner)
	{
		fConflictWinner(HeldObject(lmz(inSlot)), HeldObject(inWinner));
	}

	internal static unsafe void* lmy(int inSlot)
	{
		return (void*)GCHandle.ToIntPtr(fConflictHandles[2 * inSlot + 1]);
	}

	internal static unsafe void* lmz(int inSlot)
	{
		return (void*)GCHandle.ToIntPtr(fConflictHandles[2 * inSlot]);
	}

	internal static unsafe void lvy(boost.cdi* a0, boost.cdi* a1)
	{
	}

	internal static unsafe void lzq(dorrezo.OQTDataRef* a0)
	{
	}

	internal static unsafe void lzs(dorrezo.MovieLoader* a0)
	{
	}

	internal static unsafe void lzu(boost.bco* a0)
	{
	}

	internal static unsafe void lzv(boost.sc* a0, boost.sc* a1)
	{
	}

	internal static unsafe void lzw(boost.sd* a0, boost.sd* a1)
	{
	}

	internal static unsafe void mbj(boost.chn* a0, boost.chn* a1)
	{
	}

	internal static unsafe void mdm(std.pv* a0, std.pv* a1)
	{
	}

	internal static unsafe void mdo(std.pw* a0, std.pw* a1)
	{
	}

	internal static unsafe void meh(boost.cke* a0)
	{
	}

	internal static unsafe void men(boost.cjy* a0, boost.cjy* a1)
	{
	}

	internal static unsafe void* meu()
	{
		return null;
	}

	internal static unsafe void mev(void* a0, int inAssetID)
	{
		fSearchTermsAssetID = inAssetID;
	}

	internal static unsafe void mew()
	{
		fSearchTermsWorkerRunning = false;
		fSearchTermsAssetID = 0;
	}

	internal static unsafe void mex()
	{
		fSearchTermsWorkerRunning = true;
	}

	internal static unsafe void mfc(std.abx* a0)
	{
	}

	internal static unsafe void mfd(std.cli* a0)
	{
	}

	internal static unsafe void mfh(dorrezo.ViewAccess* a0)
	{
	}

	internal static unsafe void mgt(boost.cmn* a0, boost.cmn* a1)
	{
	}

	internal static unsafe dorrezo.cms* mgu(boost.cmn* a0)
	{
		return (dorrezo.cms*)a0;
	}

	internal static unsafe void mgv(boost.tc* a0)
	{
	}

	internal static unsafe void mjl(XMLVisitor* a0)
	{
	}

	internal static unsafe void mkg(dorrezo.DashMediaReader* a0)
	{
	}

	internal static unsafe void mkl(dorrezo.USSharedHDC* a0)
	{
	}

	internal static unsafe void mkm(boost.u* a0)
	{
	}

	internal static unsafe void mmj(boost.coj* a0, boost.coj* a1)
	{
	}

	internal static unsafe dorrezo.cpg* mmk(boost.coj* a0)
	{
		return (dorrezo.cpg*)a0;
	}

	internal static unsafe void mtq(std.yi* a0)
	{
	}

	internal static unsafe void mtr(std.zh* a0)
	{
	}

	internal static unsafe void muv(dorrezo.EPUBBookNavigation* a0)
	{
	}

	internal static unsafe void mze(boost.aad* a0)
	{
	}

	internal static unsafe void mzg(boost.aae* a0)
	{
	}

	internal static unsafe void mzh(boost.aaf* a0)
	{
	}

	internal static unsafe void mzi(boost.aag* a0)
	{
	}

	internal static unsafe void mzl(boost.cur* a0, boost.cur* a1)
	{
	}

	internal static unsafe uint MultiByteToWideChar(uint inCodePage, uint inFlags, sbyte* inBytes, int inByteCount, char* inChars, int inCharCount)
	{
		Encoding encoding = inCodePage == 3u ? Encoding.Default : Encoding.GetEncoding((int)inCodePage);
		int count = encoding.GetCharCount((byte*)inBytes, inByteCount);
		if (inChars == null || inCharCount == 0)
		{
			return (uint)count;
		}
		if (count > inCharCount)
		{
			return 0u;
		}
		return (uint)encoding.GetChars((byte*)inBytes, inByteCount, inChars, inCharCount);
	}
}
