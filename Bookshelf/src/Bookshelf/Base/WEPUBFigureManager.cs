using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Bookshelf.Core.Interfaces;

namespace Bookshelf.Base
{
    /// <summary>
    /// The figures (pictures and tables) of an EPUB. Scope 0 is the whole book, scope N its Nth document; the list
    /// is numbered from 1 and can be filtered by words of the titles and captions.
    /// </summary>
    public class WEPUBFigureManager : IFigureManager
    {
        private WEPUBBook fBook;
        private int fScopeID;
        private string fFilter = string.Empty;
        private List<KeyValuePair<WEPUBSpineItem, WEPUBSpineItem.Figure>> fShown;

        public event EventHandler FigureListUpdated;

        public WEPUBFigureManager(WEPUBBook inBook)
        {
            fBook = inBook;
            Update();
        }

        public IBook Book
        {
            get { return fBook; }
        }

        public bool HasFigures
        {
            get { return fBook != null && fBook.Spine.Any(s => s.Figures.Count > 0); }
        }

        public int FigureCount
        {
            get { return fShown.Count; }
        }

        public int ScopeID
        {
            set
            {
                fScopeID = value;
                Update();
            }
        }

        public void Filter(string inText)
        {
            fFilter = inText ?? string.Empty;
            Update();
        }

        private void Update()
        {
            Regex pattern = WSearchTerms.Pattern(WSearchTerms.Split(fFilter));
            fShown = fBook == null ? new List<KeyValuePair<WEPUBSpineItem, WEPUBSpineItem.Figure>>() : fBook.Spine
                .Where(s => fScopeID == 0 || s.Index == fScopeID - 1)
                .SelectMany(s => s.Figures.Select(f => new KeyValuePair<WEPUBSpineItem, WEPUBSpineItem.Figure>(s, f)))
                .Where(f => pattern == null || pattern.IsMatch(f.Value.Title + " " + f.Value.Caption)).ToList();
        }

        /// <summary>The whole book, then each document that has figures.</summary>
        public Dictionary<int, string> GetScope()
        {
            Dictionary<int, string> scope = new Dictionary<int, string> { { 0, fBook.Title } };
            foreach (WEPUBSpineItem section in fBook.Spine.Where(s => s.Figures.Count > 0))
            {
                scope[section.Index + 1] = section.Description;
            }
            return scope;
        }

        /// <summary>The document a figure is in, by its index in the reading order.</summary>
        public Dictionary<int, string> GetOutline(uint inIndex)
        {
            KeyValuePair<WEPUBSpineItem, WEPUBSpineItem.Figure> figure = Get(inIndex);
            return new Dictionary<int, string> { { figure.Key.Index, figure.Key.Description } };
        }

        public bool IsTable(uint inIndex)
        {
            return Get(inIndex).Value.IsTable;
        }

        public IFigure MakeFigure(uint inIndex)
        {
            KeyValuePair<WEPUBSpineItem, WEPUBSpineItem.Figure> figure = Get(inIndex);
            return new WEPUBFigure(fBook, figure.Key, figure.Value);
        }

        private KeyValuePair<WEPUBSpineItem, WEPUBSpineItem.Figure> Get(uint inIndex)
        {
            if (inIndex < 1 || inIndex > fShown.Count)
            {
                throw new ArgumentOutOfRangeException("inIndex");
            }
            return fShown[(int)inIndex - 1];
        }

        public void Dispose()
        {
            fBook = null;
            fShown.Clear();
        }

        /// <summary>One figure of an EPUB; its image is read from the container when asked for.</summary>
        private class WEPUBFigure : IFigure
        {
            private const int kThumbnailSize = 64;
            private readonly WEPUBBook fBook;
            private readonly WEPUBSpineItem.Figure fFigure;
            private byte[] fImageBytes;
            private Image fFullImage;

            public WEPUBFigure(WEPUBBook inBook, WEPUBSpineItem inSection, WEPUBSpineItem.Figure inFigure)
            {
                fBook = inBook;
                fFigure = inFigure;
                fImageBytes = inBook.ImageBytes(inSection, inFigure.Source);
            }

            public string Title { get { return fFigure.Title; } }
            public string Caption { get { return fFigure.Caption; } }
            public string CaptionHTML { get { return fFigure.CaptionHTML; } }
            public string AccessibilityText { get { return fFigure.Title; } }
            public string URL { get { return (string)new WVBKLinkConstructor(fBook.URL).CreateCFILink(fFigure.CFI); } }
            public BookLocation Location { get { return BookLocation.FromCFI(fFigure.CFI, null); } }
            public bool HasCaption() { return fFigure.Caption.Length > 0; }
            public bool HasCaptionHTML() { return fFigure.CaptionHTML.Length > 0; }
            public bool HasFullImage() { return fImageBytes != null; }

            public Image FullImage
            {
                get
                {
                    if (fFullImage == null && fImageBytes != null)
                    {
                        fFullImage = new Bitmap(new MemoryStream(fImageBytes));
                    }
                    return fFullImage;
                }
            }

            public Bitmap Thumbnail
            {
                get
                {
                    Image full = FullImage;
                    if (full == null)
                    {
                        return null;
                    }
                    double scale = Math.Min(1.0, (double)kThumbnailSize / Math.Max(full.Width, full.Height));
                    return new Bitmap(full, Math.Max(1, (int)(full.Width * scale)), Math.Max(1, (int)(full.Height * scale)));
                }
            }

            public void Dispose()
            {
                if (fFullImage != null)
                {
                    fFullImage.Dispose();
                    fFullImage = null;
                }
                fImageBytes = null;
            }
        }
    }
}
