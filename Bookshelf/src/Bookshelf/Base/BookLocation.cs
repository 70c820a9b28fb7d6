/*
 * Describes a position in a book as a CFI pair, a PDF location or a section, or as one of several
 * shared relative markers such as next page or no location. Static From* factories turn bookmarks,
 * annotations, links, page labels and identifiers into locations, choosing a source by the kind of
 * book passed in. Comparison operators order locations by section first, then PDF location, then
 * sync-adjusted CFI. Equality and hashing are built on the sync-adjusted CFI rather than the raw
 * CFI.
 */
namespace Bookshelf.Base 
{
  using Bookshelf.Core.Interfaces;
  using System;
  using System.Windows;

  public class BookLocation
  {
    private string fCFI;
    private string fSyncAdjustedCFI;
    private WPDFLocation fPDFLocation;
    private SectionInfo fSectionInfo;
    private BookLocFlag fBookLocFlag;
    private bool fIsRelative;

    /// <summary>
    /// Tells the shared relative markers apart; absolute locations keep NoFlag, the default for
    /// both absolute constructors.
    /// </summary>
    private enum BookLocFlag
    {
      NoFlag = 0,
      NoLocation = 1,
      NextSection = 2,
      PreviousSection = 3,
      NextPage = 4,
      PreviousPage = 5,
      NextChapter = 6,
      PreviousChapter = 7,
    }

    /// <summary>
    /// Builds an absolute location with no CFI, PDF location or section, which the factories then
    /// fill in one field at a time.
    /// </summary>
    private BookLocation()
    {
      fCFI = string.Empty;
      fSyncAdjustedCFI = string.Empty;
      fPDFLocation = null;
      fSectionInfo = null;
      this.Flag = BookLocFlag.NoFlag;
      this.IsRelative = false;

      CFI = string.Empty;
      SyncAdjustedCFI = string.Empty;
      Section = null;
      PDFLocation = null;
    }

    /// <summary>
    /// Leaves Flag at NoFlag and IsRelative false, so the result counts as an absolute location.
    /// </summary>
    public BookLocation(string inCFI, string inSyncAdjustedCFI, int SectionID, int ElementID, WPDFLocation inLocation)
    {
      fCFI = inCFI;
      fSyncAdjustedCFI = inSyncAdjustedCFI;
      fSectionInfo = new SectionInfo(SectionID, ElementID, SectionInfo.SILocationType.ElementID);
      fPDFLocation = inLocation;
    }

    /// <summary>
    /// Used only for the static markers, so every marker, NoLocation included, reports IsRelative
    /// as true.
    /// </summary>
    private BookLocation(BookLocFlag inFlag)
    {
      fCFI = string.Empty;
      fSyncAdjustedCFI = string.Empty;
      fPDFLocation = null;
      fSectionInfo = null;
      this.IsRelative = true;
      this.Flag = inFlag;
    }

    #region properties

    public string CFI
    {
      get { return fCFI; }
      private set { fCFI = value; }
    }

    public string SyncAdjustedCFI
    {
      get { return fSyncAdjustedCFI; }
      private set { fSyncAdjustedCFI = value; }
    }

    public WPDFLocation PDFLocation
    {
      get { return fPDFLocation; }
      private set { fPDFLocation = value; }
    }

    public SectionInfo Section
    {
      get { return fSectionInfo;}
      private set { fSectionInfo = value; }
    }

    public bool IsRelative
    {
      get { return fIsRelative; }
      private set { fIsRelative = value; }
    }

    private BookLocFlag Flag
    {
      get { return fBookLocFlag; }
      set { fBookLocFlag = value; }
    }

    #region Singletons

    /// <summary>
    /// The factories read this instance's empty CFI and null section as their fallback values.
    /// </summary>
    private static BookLocation fNoLocation = new BookLocation(BookLocFlag.NoLocation);
    public static BookLocation NoLocation
    {
      get { return fNoLocation; }
    }

    private static BookLocation fNextSection = new BookLocation(BookLocFlag.NextSection);
    public static BookLocation NextSection
    {
      get { return fNextSection;}
    }

    private static BookLocation fPreviousSection = new BookLocation(BookLocFlag.PreviousSection);
    public static BookLocation PreviousSection
    {
      get { return fPreviousSection; }
    }

    private static BookLocation fNextPage = new BookLocation(BookLocFlag.NextPage);
    public static BookLocation NextPage
    {
      get { return fNextPage; }
    }

    private static BookLocation fPreviousPage = new BookLocation(BookLocFlag.PreviousPage);
    public static BookLocation PreviousPage
    {
      get { return fPreviousPage; }
    }

    private static BookLocation fNextChapter = new BookLocation(BookLocFlag.NextChapter);
    public static BookLocation NextChapter
    {
      get { return fNextChapter; }
    }

    private static BookLocation fPreviousChapter = new BookLocation(BookLocFlag.PreviousChapter);
    public static BookLocation PreviousChapter
    {
      get { return fPreviousChapter; }
    }
    #endregion

    #endregion

    #region Methods

    public static BookLocation FromDashBookmark(IBook inBook, WDashBookmark inBM)
    {
      // Unlike FromLink, a missing bookmark yields null rather than NoLocation.
      if (inBM == null) return null;
      var _loc = new BookLocation();
      var _vb = inBook as WVitalBook;

      if (_vb != null)
      {
        // A positive item element ID is preferred; otherwise the bookmark's section element is
        // used.
        _loc.fSectionInfo = inBM.ItemElementID > 0 ? _vb.GetSectionForElementID(inBM.ItemElementID) :
          _vb.GetSectionForElementID(inBM.SectionElementID);
      }
      else
      {
        // For books other than WVitalBook every field stays empty, so IsValid returns false for
        // the result.
        _loc.fSectionInfo = null;
      }

      return _loc;
    }

    public static BookLocation FromBookmark(IBook inBook, WUserBookmark inBM)
    {
      if (inBM == null) return null;
      // Sources are tried in a fixed order: dash bookmark, then PDF location, then the EPUB CFI.
      if (inBM.DashBookmark != null) return FromDashBookmark(inBook, inBM.DashBookmark);
      if (inBM.PDFLocation != null) return FromPDFLocation(inBM.PDFLocation);
      return FromCFI(inBM.EpubCFI, string.Empty);
    }

    public static BookLocation FromAnnotation(IBook inBook, WAnnotation inAnnotation)
    {
      if (inAnnotation == null) return null;
      if (inAnnotation.ElementID > 0) return FromElementID(inBook, inAnnotation.ElementID);
      // Page 0 counts as a real page here, while ElementID must be above 0 to be used.
      if (inAnnotation.Page >= 0) return FromPDFLocation(new WPDFLocation(inAnnotation.Page));
      return FromCFI(inAnnotation.BookmarkCFI, string.Empty);
    }

    public static BookLocation FromSectionInfo(SectionInfo inSectionInfo)
    {
      var _loc = new BookLocation();
      _loc.fSectionInfo = inSectionInfo;
      return _loc;
    }

    public static BookLocation FromID(IBook inBook, string id)
    {
      SectionInfo _si;
      var _vb = inBook as WVitalBook;
      if (_vb != null)
      {
        _si = _vb.GetSectionForID(id);
      }
      else
      {
        _si = fNoLocation.fSectionInfo;
      }

      var _retVal = new BookLocation();
      _retVal.fSectionInfo = _si;
      return _retVal;
    }

    public static BookLocation FromElementID(IBook inBook, int inElementID)
    {
      var _epub = inBook as WEPUBBook;
      // EPUB books resolve the element ID to a CFI by way of WTermsManager instead of a section
      // lookup.
      if (_epub != null) return FromCFI(new WTermsManager(_epub).CFIForTermID(inElementID), null);
      var _vb = inBook as WVitalBook;
      var _retVal = new BookLocation();
      _retVal.fSectionInfo = _vb != null ? _vb.GetSectionForElementID(inElementID) : fNoLocation.fSectionInfo;
      return _retVal;
    }

    public static BookLocation FromOutline(IBook inBook, string inOutline)
    {
      SectionInfo _si;
      var _vb = inBook as WVitalBook;

      if (_vb != null)
      {
        _si = _vb.GetSectionForOutline(inOutline);
      }
      else
      {
        _si = fNoLocation.fSectionInfo;
      }

      var _retVal = new BookLocation();
      _retVal.fSectionInfo = _si;
      return _retVal;
    }

    public static BookLocation FromCFI(string inCFI, string inAdjustedCFI)
    {
      var _retVal = new BookLocation();
      // Null or empty input falls back to NoLocation's CFI, which its constructor leaves empty.
      _retVal.fCFI = string.IsNullOrEmpty(inCFI) ? fNoLocation.fCFI : inCFI;
      // When no adjusted CFI is given it copies the CFI, so FromCFI("x", null) gives
      // SyncAdjustedCFI "x", the value that comparisons and equality use.
      _retVal.fSyncAdjustedCFI = string.IsNullOrEmpty(inAdjustedCFI) ? _retVal.fCFI : inAdjustedCFI;
      return _retVal;
    }

    public static BookLocation FromPDFLocation(WPDFLocation inLocation)
    {
      var _retVal = new BookLocation();
      _retVal.fPDFLocation = inLocation;
      return _retVal;
    }

    public static BookLocation FromLink(IBook inBook, WVSTILink inLink)
    {
      // A null link gives the shared NoLocation marker, not null.
      if (inLink == null) return NoLocation;
      if (inLink.Annotation != null) return FromAnnotation(inBook, inLink.Annotation);
      if (!string.IsNullOrEmpty(inLink.CFI)) return FromCFI(inLink.CFI, null);
      if (!string.IsNullOrEmpty(inLink.Page)) return FromPage(inBook, inLink.Page);
      if (inLink.PageID >= 0) return FromPDFLocation(new WPDFLocation(inLink.PageID));

      // For EPUB books this branch always returns, so element ID, ID and outline are checked only
      // for other book types.
      var _epub = inBook as WEPUBBook;
      if (_epub != null)
      {
        var _cfi = _epub.CFIForLink(inLink);
        return string.IsNullOrEmpty(_cfi) ? NoLocation : FromCFI(_cfi, null);
      }

      if (inLink.ElementID != -1) return FromElementID(inBook, inLink.ElementID);
      if (!string.IsNullOrEmpty(inLink.ID)) return FromID(inBook, inLink.ID);
      if (!string.IsNullOrEmpty(inLink.Outline)) return FromOutline(inBook, inLink.Outline);
      return NoLocation;
    }

    public static BookLocation FromPage(IBook inBook, string inPage)
    {
      var _pb = inBook as WVBKPictureBook;
      if (_pb != null)
      {
        // A negative index means the label was not found, which yields NoLocation.
        var _index = _pb.PageIndexForLabel(inPage);
        return _index >= 0 ? FromPDFLocation(new WPDFLocation(_index)) : NoLocation;
      }

      var _epub = inBook as WEPUBBook;
      // Books that are neither picture books nor EPUB get an empty CFI and so always yield
      // NoLocation.
      var _cfi = _epub != null ? _epub.CFIForPageLabel(inPage) : string.Empty;
      return string.IsNullOrEmpty(_cfi) ? NoLocation : FromCFI(_cfi, null);
    }

    public static bool operator ==(BookLocation left, BookLocation right)
    {
      // Reference equality comes first, so two nulls or the same shared marker compare equal
      // without calling Equals.
      if (Object.ReferenceEquals(left, right)) return true;
      if (Object.ReferenceEquals(null, left) || Object.ReferenceEquals(null, right)) return false;
      return left.Equals(right);
    }

    public static bool operator !=(BookLocation left, BookLocation right)
    {
      return !(left == right);
    }

    /// <summary>
    /// Both operands must be non-null, since their fields are read directly.
    /// </summary>
    public static bool operator <(BookLocation left, BookLocation right)
    {
      bool _isLessThan;
      // When section and PDF location both match, the order falls to the sync-adjusted CFI, and
      // the raw CFI is never consulted.
      if (Object.Equals(left.fSectionInfo, right.fSectionInfo) &&
        Object.Equals(left.fPDFLocation, right.fPDFLocation))
      {
        _isLessThan = WCFIUtilities.CompareCFIStrings(left.fSyncAdjustedCFI, right.fSyncAdjustedCFI) < 0;
      }
      else if (Object.Equals(left.fSectionInfo, right.fSectionInfo))
      {
        // Sections match but PDF locations differ, so the WPDFLocation operator decides.
        _isLessThan = left.fPDFLocation < right.fPDFLocation;
      }
      else
      {
        _isLessThan = left.fSectionInfo < right.fSectionInfo;
      }
      return _isLessThan;
    }

    public static bool operator >(BookLocation left, BookLocation right)
    {
      if (Object.Equals(left.fSectionInfo, right.fSectionInfo) &&
        Object.Equals(left.fPDFLocation, right.fPDFLocation))
      {
        return WCFIUtilities.CompareCFIStrings(left.fSyncAdjustedCFI, right.fSyncAdjustedCFI) > 0;
      }
      if (Object.Equals(left.fSectionInfo, right.fSectionInfo))
      {
        return left.fPDFLocation > right.fPDFLocation;
      }
      // Mirrors operator < step for step, with the opposite comparison in each branch.
      return left.fSectionInfo > right.fSectionInfo;
    }

    /// <summary>
    /// Uses == first so that equal locations, and two null references, return true without reaching
    /// the &lt; operator.
    /// </summary>
    public static bool operator <=(BookLocation left, BookLocation right)
      { return left == right || left < right; }

    public static bool operator >=(BookLocation left, BookLocation right)
      { return left == right || left > right; }

    public bool IsValid()
    {
      // A location is invalid if it is the NoLocation marker, or if it is absolute with no CFI, no
      // sync-adjusted CFI, no PDF location and no section carrying a section ID; relative markers
      // such as NextPage pass. For example, FromCFI(null, null) is invalid.
      return !(this.IsRelative == false &&
        string.IsNullOrEmpty(fCFI) &&
        string.IsNullOrEmpty(fSyncAdjustedCFI) &&
        Object.ReferenceEquals(fPDFLocation, null) &&
        (Object.ReferenceEquals(fSectionInfo, null) || fSectionInfo.HasSectionID == false)) &&
        fBookLocFlag != BookLocFlag.NoLocation;
    }
    #endregion

    #region Equality

    /// <summary>
    /// The argument must be non-null; operator == checks for null before it gets here. The raw CFI
    /// is left out, so two locations that differ only in CFI compare equal.
    /// </summary>
    public virtual bool Equals(BookLocation other)
    {
      return this.fSectionInfo == other.fSectionInfo &&
        this.fPDFLocation == other.fPDFLocation &&
        Object.Equals(other.fSyncAdjustedCFI, this.fSyncAdjustedCFI) &&
        this.fBookLocFlag == other.fBookLocFlag;
    }

    public override bool Equals(object obj)
    {
      if (Object.ReferenceEquals(null, obj))
      {
        return false;
      }
      // Needs the exact runtime type, so an instance of a derived type never equals a
      // BookLocation.
      if (obj.GetType() != typeof(BookLocation))
      {
        return false;
      }
      return this.Equals((BookLocation)obj);
    }

    public override int GetHashCode()
    {
      // Hashes only the sync-adjusted CFI, a field that Equals also compares, so equal locations
      // always share a hash; a null CFI hashes to 397.
      return (fSyncAdjustedCFI != null ? fSyncAdjustedCFI.GetHashCode() : 0) ^ 397;
    }

    #endregion
  }
}
