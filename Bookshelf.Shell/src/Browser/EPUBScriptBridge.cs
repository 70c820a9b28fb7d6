using System;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Bookshelf.Base;
using Bookshelf.Core.Interfaces;
using Bookshelf.Shell.Events;
using Bookshelf.Shell.ViewModels;
using Caliburn.Micro;

namespace Bookshelf.Shell.Browser
{
    /// <summary>
    /// The bridge between the reader and one page of an EPUB book (or one frame of a fixed-layout spread). The reader
    /// asks the page's reader script (the object bookshelfReader, which the book's pages carry) to select, highlight,
    /// scroll and give text; the page calls the methods of the region "Calls from the page" for selections, clicks on
    /// highlights and links, scrolling and scores. No call goes to a page whose reader script LoadScripts has not found,
    /// or after UnloadScripts.
    /// </summary>
    [ComVisible(true)]
    public class EPUBScriptBridge
    {
        private const string cReader = "bookshelfReader";

        protected readonly IBrowser fBrowser;
        protected readonly string fFrameName;
        private readonly EPUBBrowserViewModel fViewModel;
        private readonly ILogEx fLog;
        private readonly IEventAggregator fEventAggregator;
        private bool fScriptsLoaded;
        private bool fFastHighlightMode;

        public event EventHandler HasSelectionChanged;
        public event EventHandler MakeFastHighlight;

        protected EPUBScriptBridge(IBrowser inBrowser, string inFrameName, EPUBBrowserViewModel inViewModel, ILogEx inLog, IEventAggregator inEventAggregator)
        {
            fBrowser = inBrowser;
            fFrameName = inFrameName;
            fViewModel = inViewModel;
            fLog = inLog;
            fEventAggregator = inEventAggregator;
        }

        /// <summary>The bridge for the page (empty frame name) or the named frame of the browser.</summary>
        public static EPUBScriptBridge CreateScriptBridge(IBrowser inBrowser, string inFrameName, EPUBBrowserViewModel inViewModel, ILogEx inLog, IEventAggregator inEventAggregator)
        {
            IEWebBrowser ieBrowser = inBrowser as IEWebBrowser;
            if (ieBrowser == null)
            {
                return new EPUBScriptBridge(inBrowser, inFrameName, inViewModel, inLog, inEventAggregator);
            }
            IEScriptBridge bridge = new IEScriptBridge(ieBrowser, inFrameName, inViewModel, inLog, inEventAggregator);
            ieBrowser.AddScriptBridge(inFrameName, bridge);
            return bridge;
        }

        /// <summary>The book section shown in the page.</summary>
        public WEPUBSpineItem CurrentSection { get; set; }

        #region Calls to the page

        public bool HasSelection
        {
            get { return CallForBool("hasSelection"); }
        }

        public string SelectedText
        {
            get { return CallForString("selectedText"); }
        }

        /// <summary>Finds the page's reader script, gives it the section's page breaks, then calls inOnLoaded.</summary>
        public void LoadScripts(Action inOnLoaded)
        {
            fScriptsLoaded = Ask(script => fBrowser.EvalScriptWithBoolResult(script, fFrameName), false, "typeof " + cReader + " == 'object'");
            if (!fScriptsLoaded)
            {
                fLog.Warn("No reader script in frame '{0}' of {1}", fFrameName, fBrowser.TargetUrl);
                return;
            }
            if (CurrentSection != null)
            {
                Call("setPageBreaks", fViewModel.GetPageBreaksForSection(CurrentSection));
            }
            inOnLoaded();
        }

        public void UnloadScripts()
        {
            Call("unload");
            fScriptsLoaded = false;
        }

        public void ClearSelection()
        {
            Call("clearSelection");
        }

        /// <summary>Makes a highlight of the page's selection and clears the selection; null when nothing is selected.</summary>
        public WEPUBHighlight HighlightSelection(WEPUBBookHighlights inHighlights)
        {
            string range = CallForString("selectionRange");
            if (string.IsNullOrEmpty(range) || CurrentSection == null)
            {
                return null;
            }
            WEPUBHighlight highlight = inHighlights.AddHighlight(FullCFI(range), SelectedText);
            ClearSelection();
            return highlight;
        }

        /// <summary>Draws the section's highlights and, when there are search results, marks their hits.</summary>
        public void UpdatePageHighlights(WEPUBBookHighlights inHighlights, WEPUBSearchResults inResults)
        {
            if (CurrentSection == null)
            {
                return;
            }
            if (inHighlights != null)
            {
                Call("setHighlights", inHighlights.HighlightsForSection(CurrentSection.CFI));
            }
            if (inResults != null)
            {
                Call("highlightTerms", inResults.CFIRangesOfResultsForPage(CurrentSection.CFI));
            }
        }

        /// <summary>Marks the hits of the book search on this page.</summary>
        public void HighlightTerms()
        {
            string ranges = fViewModel.TableOfContentsViewModel.GetSearchResultRangesForPage(CurrentSection);
            if (!string.IsNullOrEmpty(ranges))
            {
                Call("highlightTerms", ranges);
            }
        }

        public void ClearSearchHighlights()
        {
            Call("clearSearchHighlights");
        }

        public string GetCFIForCurrentScrollPosition()
        {
            return CallForString("cfiForScrollPosition");
        }

        public string GetCFIForPoint(int x, int y)
        {
            return CallForString("cfiForPoint", x, y);
        }

        /// <summary>The GUID of the highlight at the point, or empty.</summary>
        public string HighlightGuidForNode(int x, int y)
        {
            return CallForString("highlightAtPoint", x, y);
        }

        public bool IsPointInHighlightableSelectedText(int x, int y)
        {
            return CallForBool("isPointInSelection", x, y);
        }

        public void ScrollToCFI(string cfi)
        {
            Call("scrollToCFI", cfi);
        }

        public void SetFastHighlightMode(bool inIsActive)
        {
            fFastHighlightMode = inIsActive;
            Call("setFastHighlightMode", inIsActive);
        }

        public void EnableInsertionPoint()
        {
            Call("setInsertionPoint", true);
        }

        public void DisableInsertionPoint()
        {
            Call("setInsertionPoint", false);
        }

        public string GetSpeechText()
        {
            return CallForString("speechText");
        }

        /// <summary>
        /// What the page lays out for printing: its page labels (in the {"label":...} form setPageBreaks gives them), within
        /// the book's print limit; null when the page gives none.
        /// </summary>
        public WPrintInfo GetPrintInfo()
        {
            string info = CallForString("printInfo");
            if (string.IsNullOrEmpty(info))
            {
                return null;
            }
            var labels = Regex.Matches(info, @"""label""\s*:\s*""((?:[^""\\]|\\.)*)""").Cast<Match>().Select(m => Regex.Unescape(m.Groups[1].Value));
            return new WPrintInfo(labels, fViewModel.Book.PrintDRMLimit, HasSelection);
        }

        #endregion

        #region Calls from the page

        /// <summary>The selection changed; in fast-highlight mode a new selection becomes a highlight.</summary>
        public void SelectionChanged(bool inHasSelection)
        {
            if (HasSelectionChanged != null)
            {
                HasSelectionChanged(this, EventArgs.Empty);
            }
            if (inHasSelection && fFastHighlightMode && MakeFastHighlight != null)
            {
                MakeFastHighlight(this, EventArgs.Empty);
            }
        }

        /// <summary>The mark of a highlight was clicked: its note is shown.</summary>
        public void HighlightClicked(string inGuid)
        {
            WEPUBHighlight highlight = WEPUBHighlight.FindHighlightWithGUID(inGuid);
            if (highlight != null)
            {
                fViewModel.EditNote(highlight);
            }
        }

        /// <summary>A link was clicked: a link into the book is followed here, any other is handed to the reader.</summary>
        public void LinkClicked(string inHref)
        {
            if (WEPUBBook.IsEPUBURL(inHref))
            {
                fBrowser.Navigate(inHref);
            }
            else
            {
                fEventAggregator.Publish(new ActivateLinkEvent(inHref));
            }
        }

        /// <summary>The page was scrolled to the position inCFI (within the section).</summary>
        public void ScrollPositionChanged(string inCFI)
        {
            if (CurrentSection != null)
            {
                fViewModel.SyncTableOfContentsToCFI(FullCFI(inCFI));
            }
        }

        public void GetScores(string inJSON)
        {
            fViewModel.GetScores(inJSON, fFrameName);
        }

        public void ReportScores(string inJSON)
        {
            fViewModel.ReportScores(inJSON);
        }

        #endregion

        #region Helpers

        protected void Call(string inFunction, params object[] inArgs)
        {
            if (fScriptsLoaded)
            {
                Ask(script => { fBrowser.EvalScript(script, fFrameName); return true; }, false, Script(inFunction, inArgs));
            }
        }

        private string CallForString(string inFunction, params object[] inArgs)
        {
            return fScriptsLoaded ? Ask(script => fBrowser.EvalScriptWithStringResult(script, fFrameName) ?? string.Empty, string.Empty, Script(inFunction, inArgs)) : string.Empty;
        }

        private bool CallForBool(string inFunction, params object[] inArgs)
        {
            return fScriptsLoaded && Ask(script => fBrowser.EvalScriptWithBoolResult(script, fFrameName), false, Script(inFunction, inArgs));
        }

        private T Ask<T>(Func<string, T> inEval, T inNone, string inScript)
        {
            try
            {
                return inEval(inScript);
            }
            catch (Exception e)
            {
                fLog.Warn("Reader script {0} failed: {1}", inScript, e.Message);
                return inNone;
            }
        }

        private string FullCFI(string inCFI)
        {
            return string.IsNullOrEmpty(inCFI) ? CurrentSection.CFI : string.Format("{0}!{1}", CurrentSection.CFI, inCFI);
        }

        private static string Script(string inFunction, object[] inArgs)
        {
            var args = inArgs.Select(arg => arg == null ? "null"
                                          : arg is string ? Quote((string)arg)
                                          : arg is bool ? ((bool)arg ? "true" : "false")
                                          : Convert.ToString(arg, CultureInfo.InvariantCulture));
            return cReader + "." + inFunction + "(" + string.Join(", ", args) + ")";
        }

        private static string Quote(string inText)
        {
            return "'" + inText.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\r", "\\r").Replace("\n", "\\n") + "'";
        }

        #endregion
    }
}
