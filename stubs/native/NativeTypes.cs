// Stand-in for the native C++ engine's types (boost, std, dorrezo, vst, ...) that the managed layer only points at.
// No native object is ever allocated here: each type is an empty declaration, except the members the code reads.
using System.Runtime.CompilerServices;

internal struct AppLaunchEventLog { }
internal struct AppQuitEventLog { }
internal struct BookItemsManager { }
internal struct BulkHighlightDeleteEventLog { }
internal struct ColorVisitor { }
internal struct ContentCloseEventLog { }
internal struct ContentOpenEventLog { }
internal struct ContentStatsEventLog { }
internal struct EventLog { }
internal struct Figure { }
internal struct MultiQueryEventLog { }
internal struct OFileRef { }
internal struct ORectangle { }
internal struct SessionStatsEventLog { }
internal struct SingleQueryEventLog { }
internal struct XMLElement { }
internal struct XMLVisitor { }
internal struct aqx { }
internal struct DictionaryManager
{
	internal struct DictionaryInfo { }
}
internal struct LormeFen
{
	internal struct SearchResults { }
}
namespace Bookshelf.Base
{
	internal struct DashVitalBook_Info { }
	internal struct MovieViewer_Info { }
	internal struct ToolTip_Info { }
}

namespace boost
{
	public struct ConflictList { }
	internal struct NativeResource
	{
		public detail.shared_count fPi;
	}
	internal struct SharedRef { }
	internal struct WeakRef { }
	internal struct aad { }
	internal struct aae { }
	internal struct aaf { }
	internal struct aag { }
	internal struct abl { }
	internal struct aok { }
	internal struct aoo { }
	internal struct aoq { }
	internal struct aos { }
	internal struct aoz { }
	internal struct apa { }
	internal struct aqq { }
	internal struct arq { }
	internal struct arr { }
	internal struct aur { }
	internal struct avc { }
	internal struct avu { }
	internal struct awb { }
	internal struct bby { }
	internal struct bcf { }
	internal struct bco { }
	internal struct bcq { }
	internal struct bcs { }
	internal struct bcu { }
	internal struct bcw { }
	internal struct bcy { }
	internal struct bdb { }
	internal struct bds { }
	internal struct bdt { }
	internal struct bdu { }
	internal struct bdv { }
	internal struct bdw { }
	internal struct cdi { }
	internal struct ceb { }
	internal struct cgz { }
	internal struct cha { }
	internal struct chj { }
	internal struct chn { }
	internal struct cjy { }
	internal struct cka { }
	internal struct cke { }
	internal struct cmn { }
	internal struct coh { }
	internal struct coj { }
	internal struct ctp { }
	internal struct ctq { }
	internal struct cur { }
	internal struct cus { }
	internal struct offset_separator { }
	internal struct pg { }
	internal struct ph { }
	internal struct pi { }
	internal struct pk { }
	internal struct pl { }
	internal struct pm { }
	internal struct pn { }
	internal struct po { }
	internal struct qd { }
	internal struct qh { }
	internal struct rf { }
	internal struct rn { }
	internal struct rq { }
	internal struct sb { }
	internal struct sc { }
	internal struct sd { }
	internal struct so { }
	internal struct tc { }
	internal struct ty { }
	internal struct u { }
	internal struct ua { }
	internal struct ub { }
	internal struct uc { }
	internal struct ud { }
	internal struct v { }
	internal struct vn { }
}

namespace boost._bi
{
	internal struct aop { }
	internal struct aor { }
	internal struct aot { }
	internal struct aou { }
	internal struct aov { }
	internal struct aow { }
	internal struct awc { }
	internal struct awd { }
	internal struct awe { }
	internal struct awf { }
	internal struct awg { }
	internal struct awh { }
	internal struct awi { }
	internal struct bcr { }
	internal struct bct { }
	internal struct bcv { }
	internal struct bcx { }
	internal struct bcz { }
	internal struct bda { }
	internal struct bdh { }
	internal struct bdi { }
	internal struct cdj { }
	internal struct cdk { }
	internal struct cdl { }
	internal struct cdm { }
	internal struct cdn { }
	internal struct cdo { }
	internal struct cdp { }
	internal struct cdq { }
	internal struct cdr { }
	internal struct cds { }
	internal struct cdt { }
	internal struct cdu { }
	internal struct cdv { }
	internal struct cdw { }
	internal struct cdx { }
	internal struct cdy { }
	internal struct cdz { }
	internal struct cea { }
	internal struct cho { }
	internal struct chp { }
	internal struct chq { }
	internal struct chr { }
	internal struct chs { }
	internal struct cht { }
	internal struct chu { }
	internal struct cjz { }
	internal struct ckb { }
	internal struct ckc { }
	internal struct ckd { }
	internal struct cmo { }
	internal struct cmp { }
	internal struct cmq { }
	internal struct cmr { }
	internal struct cok { }
	internal struct col { }
	internal struct com { }
	internal struct con { }
	internal struct coo { }
	internal struct cop { }
	internal struct coq { }
	internal struct cor { }
	internal struct cos { }
	internal struct cot { }
	internal struct cou { }
	internal struct cov { }
	internal struct cow { }
	internal struct cox { }
	internal struct coy { }
	internal struct coz { }
	internal struct cpa { }
	internal struct cpb { }
	internal struct cpc { }
	internal struct cpd { }
	internal struct cpe { }
	internal struct cpf { }
	internal struct cut { }
	internal struct cuu { }
	internal struct cuv { }
	internal struct cuw { }
	internal struct cux { }
	internal struct cuy { }
	internal struct cuz { }
	internal struct cva { }
	internal struct cvb { }
	internal struct cvc { }
	internal struct cvd { }
}

namespace boost.detail
{
	internal struct ams { }
	internal struct ape { }
	internal struct aqs { }
	internal struct arl { }
	internal struct arx { }
	internal struct azd { }
	internal struct ceh { }
	internal struct chc { }
	internal struct chd { }
	internal struct che { }
	internal struct cig { }
	internal struct cih { }
	internal struct ckh { }
	internal struct cls { }
	internal struct clt { }
	internal struct cmh { }
	internal struct cmt { }
	internal struct cph { }
	internal struct cpi { }
	internal struct ctz { }
	internal struct shared_count { }
	internal struct sp_counted_base { }
	internal struct weak_count { }
}

namespace dorrezo
{
	internal struct BookPageViewRecorder { }
	internal struct BookshelfHighlightInfo { }
	internal struct DashBookmark { }
	internal struct DashMediaReader { }
	internal struct EPUBBookNavigation { }
	internal struct EPUBContentIDsParser { }
	internal struct EPUBFixedLayoutPrintHTML { }
	internal struct EPUBSpineNode { }
	internal struct Highlight { }
	internal struct HighlightToRTF { }
	internal struct LayoutAccessibility { }
	internal struct LicenseUpdate { }
	internal struct MovieLoader { }
	internal struct OHighlight { }
	internal struct OImage { }
	internal struct OMessageWindow { }
	internal struct OQTDataRef { }
	internal struct OStyle { }
	internal struct OStyleRun { }
	internal struct PDFView { }
	internal struct SearchTerms { }
	internal struct ServiceError { }
	internal struct USSharedHDC { }
	internal struct VBKLinkConstructor { }
	internal struct VSTILink { }
	internal struct ViewAccess { }
	internal struct aoy { }
	internal struct aqr { }
	internal struct awq { }
	internal struct ced { }
	internal struct chx { }
	internal struct ckf { }
	internal struct cms { }
	internal struct cpg { }
	internal struct qp { }
	internal struct ustring16 { }
	internal struct BrandInfo
	{
		internal enum BrandT
		{
			vsBrand,
			elsBrand
		}
	}
	internal struct IndexSearch
	{
		internal struct WeightedResultSet { }
	}
	internal struct VBKPictureBook
	{
		internal struct SearchResults { }
	}
}

namespace msclr.interop.details
{
	internal struct ara { }
	internal struct arb { }
}

namespace std
{
	internal struct aam { }
	internal struct abx { }
	internal struct asg { }
	internal struct ash { }
	internal struct asj { }
	internal struct ast { }
	internal struct asu { }
	internal struct asv { }
	internal struct asw { }
	internal struct asx { }
	internal struct atl { }
	internal struct atn { }
	internal struct aty { }
	internal struct atz { }
	internal struct aud { }
	internal struct auf { }
	internal struct aug { }
	internal struct auj { }
	internal struct ave { }
	internal struct avh { }
	internal struct bbc { }
	internal struct bbd { }
	internal struct bbg { }
	internal struct bbj { }
	internal struct bbk { }
	internal struct bbn { }
	internal struct clc { }
	internal struct cld { }
	internal struct cli { }
	internal struct clp { }
	internal struct pv { }
	internal struct pw { }
	internal struct qe { }
	internal struct va { }
	internal struct w { }
	internal struct wy { }
	internal struct x { }
	internal struct xb { }
	internal struct xc { }
	internal struct xe { }
	internal struct xf { }
	internal struct xg { }
	internal struct xk { }
	internal struct xm { }
	internal struct xt { }
	internal struct xw { }
	internal struct xx { }
	internal struct xz { }
	internal struct ya { }
	internal struct yd { }
	internal struct yi { }
	internal struct ys { }
	internal struct zb { }
	internal struct zh { }
	internal struct zk { }
	internal struct zo { }
}

namespace vst
{
	internal struct OTextRange { }
	internal struct DashView { }
	internal struct HighlightToRTF { }
}

