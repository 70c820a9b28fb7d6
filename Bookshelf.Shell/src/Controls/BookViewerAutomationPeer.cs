/*
 * Exposes a book viewer control to UI Automation as a Document element that offers the Text
 * pattern. WPF queries reach it through the Core overrides and GetPattern, and raw provider calls
 * through GetPatternProvider and GetPropertyValue; both paths return this peer for the Text
 * pattern. Range queries delegate to protected virtual hooks that return null here, so subclasses
 * supply real ranges by overriding them.
 */
using Bookshelf.Core.Interfaces;
using Caliburn.Micro;
using System;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;

namespace Bookshelf.Shell.Controls {
   public class BookViewerAutomationPeer : FrameworkElementAutomationPeer, ITextProvider, IRawElementProviderSimple {
      ILogEx fLog;

      public BookViewerAutomationPeer( VBKViewerBase control )
         : base( control ) {
         // The logger comes from Caliburn.Micro's IoC container at construction, so the container
         // must be set up before any peer is created.
         fLog = IoC.Get<ILogEx>();
      }

      protected override string GetClassNameCore() {
         // A BookScroller owner reports the class name "BookScroller"; any other owner gets an
         // empty string.
         var bs = Owner as BookScroller;
         if (bs == null ) {
            return string.Empty;
         }
         return "BookScroller";
      }

      protected override string GetNameCore() {
         // Any owner that is not a VBKViewerBase gets an empty name.
         var b = Owner as VBKViewerBase;
         if (b == null ) {
            return string.Empty;
         }
         return b.AutomationText;
      }

      protected override AutomationControlType GetAutomationControlTypeCore() {
         return AutomationControlType.Document;
      }

      protected override bool IsContentElementCore() {
         return true;
      }

      protected override bool IsControlElementCore() {
         return true;
      }

      public override object GetPattern( PatternInterface patternInterface ) {
         // Only the Text pattern is served by this peer; other patterns fall back to the base
         // class.
         if ( patternInterface == PatternInterface.Text ) {
            return this;
         }
         return base.GetPattern( patternInterface );
      }

      public ITextRangeProvider DocumentRange {
         get { return GetDocumentRange(); }
      }

      public ITextRangeProvider[] GetSelection() {
         return GetSelectionRanges();
      }

      public ITextRangeProvider[] GetVisibleRanges() {
         return GetVisible();
      }

      public ITextRangeProvider RangeFromChild( IRawElementProviderSimple childElement ) {
         return null;
      }

      public ITextRangeProvider RangeFromPoint( Point screenLocation ) {
         return null;
      }

      public System.Windows.Automation.SupportedTextSelection SupportedTextSelection {
         get { return System.Windows.Automation.SupportedTextSelection.Single; }
      }

      protected virtual ITextRangeProvider GetDocumentRange() {
         return null;
      }

      protected virtual ITextRangeProvider[] GetSelectionRanges() {
         return null;
      }

      protected virtual ITextRangeProvider[] GetVisible() {
         return null;
      }

      public object GetPatternProvider( int patternId ) {
         if ( patternId == System.Windows.Automation.TextPatternIdentifiers.Pattern.Id ) {
            return this;
         }
         return null;
      }

      public object GetPropertyValue( int propertyId ) {
         // Unlike GetNameCore, this path ignores the owner and returns a fixed control type and
         // name.
         if ( propertyId == System.Windows.Automation.AutomationElementIdentifiers.ControlTypeProperty.Id ) {
            return System.Windows.Automation.ControlType.Document.Id;
         }
         if ( propertyId == System.Windows.Automation.AutomationElementIdentifiers.NameProperty.Id ) {
            return "Book Viewer Control";
         }
         return null;
      }

      public IRawElementProviderSimple HostRawElementProvider {
         get { return null; }
      }

      public ProviderOptions ProviderOptions {
         get { return ProviderOptions.ServerSideProvider; }
      }

      /// <summary>
      /// There is no viewer here, so callers get null unless a subclass overrides this.
      /// </summary>
      public virtual VBKViewerBase GetViewer() {
         return null;
      }

      protected void Log( string msg ) {
         // The "== Acc ==" prefix marks accessibility messages in the log.
         fLog.Light( $"== Acc == {msg}" );
      }
   }
}
