using System.Windows.Automation.Provider;
using Bookshelf.Base;

namespace Bookshelf.Shell.Controls {
   /// <summary>
   /// A picture book as the screen reader sees it: named by the accessible object in focus (link, graphic) or by the
   /// book's title; its text is the viewer's whole text and its selection.
   /// </summary>
   public class PDFBookViewerAutomationPeer : BookViewerAutomationPeer {
      readonly PDFBookViewer fViewer;
      readonly WPDFViewer fPDFViewer;

      public PDFBookViewerAutomationPeer( PDFBookViewer control, WPDFViewer inPDFViewer )
         : base( control ) {
         fViewer = control;
         fPDFViewer = inPDFViewer;
      }

      protected override string GetNameCore() {
         return fViewer.GetAutomationText();
      }

      protected override ITextRangeProvider GetDocumentRange() {
         return new BookViewerTextRangeProvider( this, fPDFViewer as IViewerAccessibility, fPDFViewer.AccessibilityFullRange() );
      }

      protected override ITextRangeProvider[] GetSelectionRanges() {
         return new ITextRangeProvider[] {
            new BookViewerTextRangeProvider( this, fPDFViewer as IViewerAccessibility, fPDFViewer.AccessibilityRangeForSelection() )
         };
      }
   }
}
