  /*
   * Represents the top node of a book's table of contents, holding the book's title, authors,
   * cover thumbnail and location. Init fills these from an IBook and a BookLocation, and only its
   * first call has any effect.
   */
  using System.Drawing;
  using System.Windows.Media;
  using Bookshelf.Base;
  using Bookshelf.Core;
  using JalreRio.Core;
  using Bookshelf.Core.Interfaces;
  
  namespace Bookshelf.Shell.ViewModels
  {
    public class TableOfContentsRootItemViewModel : TableOfContentsItemViewModel
    {
      private IBook fBook;
      private string fAuthor;
      private ImageSource fThumbnail;
      private BookLocation fLocation;

      public void Init(IBook inBook, BookLocation inLoc)
      {
        if (fBook != null) return;
        fTitle = inBook.Title;
        fAuthor = inBook.Authors;
        fBook = inBook;
        // The cover is cast to a GDI Bitmap and converted to a WPF ImageSource for binding; a
        // cover of any other Image type fails the cast.
        fThumbnail = ImageConvert.BitmapToBitmapSource( (Bitmap)inBook.CoverImage );
        fLocation = inLoc;
      }

      public ImageSource Thumbnail
      {
          get { return fThumbnail; }
      }

      public override string Title => fTitle;

      public string Author => fAuthor;

      public override BookLocation Location => fLocation;
    }
  }
