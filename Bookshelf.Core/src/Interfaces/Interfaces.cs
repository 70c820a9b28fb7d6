/*
 * Declares the contracts the core library programs against: read-only book metadata, a brand
 * profile of labels, links and image file names, a culture-aware resource lookup, and a leveled
 * logger built on Caliburn.Micro's ILog. Only signatures are given here, so all behavior belongs
 * to the implementing types. LogLevel sets the order of logging detail that ILogEx.Level uses.
 */
using System.Drawing;
using System.Globalization;
using System.IO;
using Caliburn.Micro;

namespace Bookshelf.Core.Interfaces
{
    #region IBook...

    /// <summary>
    /// Read-only book metadata; the three Is...Book flags are separate properties, so nothing in
    /// this contract keeps more than one from being true at once.
    /// </summary>
    public interface IBook
    {
        string Title { get; }
        string Authors { get; }
        string URL { get; }
        string ISBN { get; }
        Image CoverImage { get; }
        bool IsDashBook { get; }
        bool IsPictureBook { get; }
        bool IsEpubBook { get; }
        bool HasPageNumbers { get; }
    }

    #region IBrand...

    public interface IBrand
    {
        string AppIdentifier { get; }
        string ProductName { get; }
        string BrandName { get; }
        string BrandHeader { get; }
        string SupportUrl { get; }
        string HelpUrl { get; }
        string CrashUrl { get; }
        string Trademarks { get; }
        string SyncNotesLabel { get; }
        string SignInLabel { get; }
        string ShowStoreMenuLabel { get; }
        string StoreButtonLabel { get; }
        string NoBookLicenseStoreButtonLabel { get; }
        string HockeyAppId { get; }

        /// <summary>
        /// The brand checks are methods rather than properties; each returns a bool for one named
        /// brand.
        /// </summary>
        bool IsJalreRioBrand();
        bool IsBridenexBrand();

        // image files
        string StoreIcon16 { get; }
        /// <summary>
        /// Like StoreIcon16 above, these image members return file names as strings, not loaded
        /// images, unlike IBook.CoverImage.
        /// </summary>
        string AppIcon { get; }
        string AppIcon16 { get; }
        string AppIcon48 { get; }
        string AboutImage { get; }
        string General32 { get; }
        string Colors32 { get; }
        string References32 { get; }
        string BrowserView32 { get; }
        string ReadingView32 { get; }
        string ColumnView32 { get; }
        string ContinuousView32 { get; }
        string BrowserViewMenu32 { get; }
        string ReadingViewMenu32 { get; }
        string ColumnViewMenu32 { get; }
        string ContinuousViewMenu32 { get; }
        string ShowNav32 { get; }
        string HideNav32 { get; }
        string Back32 { get; }
        string Forward32 { get; }
        string RelatedItems32 { get; }
        string MakeHighlight32 { get; }
        string MakeNote32 { get; }
        string Bookshelf32 { get; }
        string BookHome32 { get; }
        string Hand32 { get; }
        string ToggleCaption32 { get; }
        string ZoomActual32 { get; }
        string ZoomToFit32 { get; }
        string ZoomOut32 { get; }
        string ZoomIn32 { get; }
        string FontSizeLarger32 { get; }
        string FontSizeSmaller32 { get; }

        string BrowserViewMenu16 { get; }
        string ReadingViewMenu16 { get; }
        string ColumnViewMenu16 { get; }
        string ContinuousViewMenu16 { get; }
        string ShowNav16 { get; }
        string HideNav16 { get; }
        string Back16 { get; }
        string Forward16 { get; }
        string Next16 { get; }
        string Prev16 { get; }
        string RelatedItems16 { get; }
        string MakeHighlight16 { get; }
        string MakeNote16 { get; }
        string Bookshelf16 { get; }
        string FontSizeLarger16 { get; }
        string FontSizeSmaller16 { get; }
        string References16 { get; }
        string BookHome16 { get; }
        string Print16 { get; }
        string Hand16 { get; }
        string ZoomOut16 { get; }
        string ZoomIn16 { get; }
        string ZoomToFit16 { get; }
        string ZoomActual16 { get; }
        string ToggleCaption16 { get; }
    }

    #endregion IBrand

    public interface IResources
    {
        /// <summary>
        /// No other member takes a culture argument, so the culture set here is state that the
        /// later lookups on the same instance share.
        /// </summary>
        void SetCulture(CultureInfo ci);
        string GetString(string name);
        /// <summary>
        /// The caller passes a fallback string along with the code, so each call site supplies its
        /// own default text.
        /// </summary>
        string GetServiceError(string code, string fallback);
        byte[] GetImageData(string name);
        Stream GetResourceStream(string name);
    }

    /// <summary>
    /// Adds a settable Level and format-with-arguments methods, one for each LogLevel above Off and
    /// Warning, plus Any.
    /// </summary>
    public interface ILogEx : ILog
    {
        LogLevel Level { get; set; }
        void Any(string format, params object[] args);
        void Error(string format, params object[] args);
        void Light(string format, params object[] args);
        void General(string format, params object[] args);
        void Verbose(string format, params object[] args);
    }

    public enum LogLevel
    {
        /// <summary>
        /// Off is fixed at 0 and the rest count up by one, so Error is 1 and Verbose is 5; a test
        /// such as level &gt;= General holds for General and Verbose only.
        /// </summary>
        Off = 0, Error, Warning, Light, General, Verbose
    }

    #endregion IBook...

}
