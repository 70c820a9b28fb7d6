namespace Bookshelf.Base
{
    using System;
    using System.IO;
    using System.IO.Compression;
    using System.Xml;

    /// <summary>
    /// What the file of a library asset tells about itself: a .vbk is an EPUB container (META-INF/container.xml
    /// naming the package document); a fixed-layout package is a picture book.
    /// </summary>
    public class WVBKFileInfo
    {
        #region private variables

        private readonly string fPath;
        private bool fRead;
        private bool fCorrupted;
        private XmlDocument fPackage;
        private XmlNamespaceManager fNames;

        #endregion

        public WVBKFileInfo(string inURL)
        {
            fPath = WAssetManager.Shared.GetVBKPath(inURL);
        }

        internal WVBKFileInfo(string inPath, bool inIsPath)
        {
            fPath = inPath;
        }

        public bool BookIsMissing()
        {
            return string.IsNullOrEmpty(fPath) || !File.Exists(fPath);
        }

        public bool BookIsCorrupted()
        {
            Read();
            return fCorrupted;
        }

        public bool IsEPUBBook()
        {
            return Package != null && !IsFixedLayout;
        }

        public bool IsPictureBook()
        {
            return Package != null && IsFixedLayout;
        }

        /// <summary>A readable .vbk without a package document holds resources, not a book.</summary>
        internal bool IsResourceContainer
        {
            get { Read(); return !BookIsMissing() && !fCorrupted && fPackage == null; }
        }

        public string Format
        {
            get { return Package == null ? string.Empty : IsFixedLayout ? "Picture book" : "EPUB"; }
        }

        /// <summary>The EPUB version of the package document.</summary>
        public string BookVersion
        {
            get { return Package == null ? string.Empty : Package.DocumentElement.GetAttribute("version"); }
        }

        /// <summary>When the book was built: its last-modified metadata, else the file's time (UTC, ISO 8601).</summary>
        public string BuiltDate
        {
            get
            {
                string modified = Meta("dcterms:modified");
                if (modified.Length > 0 || BookIsMissing())
                {
                    return modified;
                }
                return File.GetLastWriteTimeUtc(fPath).ToString("yyyy-MM-ddTHH:mm:ssZ");
            }
        }

        public string Variant
        {
            get { return Meta("variant"); }
        }

        public WEPUBBook CreateEPUBBook()
        {
            CheckReadable();
            return Open(() => WEPUBBook.GetBook(new WOFileRef(fPath)));
        }

        public WVBKPictureBook CreateVBKPictureBook()
        {
            CheckReadable();
            return Open(() => new WVBKPictureBook(fPath));
        }

        /// <summary>The text of the book: an EPUB's, a picture book's pages; null when the file cannot be read as a book.</summary>
        internal WEPUBBook ReadContent()
        {
            try
            {
                return IsPictureBook() ? CreateVBKPictureBook().Pages : IsEPUBBook() ? CreateEPUBBook() : null;
            }
            catch (Exception ex) when (ex is BookCorruptedException || ex is BookVersionException || ex is IOException)
            {
                return null;
            }
        }

        /// <summary>The ISBN a library URL ("/ISBN.vbk") or a vbk:ISBN link names.</summary>
        internal static string ISBNForURL(string inURL)
        {
            string isbn = new WVSTILink(inURL).ISBN;
            return isbn.Length > 0 ? isbn : Path.GetFileNameWithoutExtension(inURL);
        }

        /// <summary>A missing file, a broken container or a package of an EPUB version after 3 cannot be opened.</summary>
        private void CheckReadable()
        {
            if (BookIsMissing())
            {
                throw new FileNotFoundException(fPath);
            }
            if (BookIsCorrupted())
            {
                throw new BookCorruptedException(Path.GetFileName(fPath));
            }
            Version version;
            if (Version.TryParse(BookVersion, out version) && version.Major > 3)
            {
                throw new BookVersionException(BookVersion);
            }
        }

        private T Open<T>(Func<T> inOpen)
        {
            try
            {
                return inOpen();
            }
            catch (Exception ex) when (ex is InvalidDataException || ex is XmlException || ex is VersOne.Epub.EpubReaderException)
            {
                throw new BookCorruptedException(ex.Message);
            }
        }

        internal string Title
        {
            get { return Element("dc:title"); }
        }

        internal string Creator
        {
            get { return Element("dc:creator"); }
        }

        internal string PublicationDate
        {
            get { return Element("dc:date"); }
        }

        #region package document

        private XmlDocument Package
        {
            get { Read(); return fPackage; }
        }

        private bool IsFixedLayout
        {
            get { return Meta("rendition:layout") == "pre-paginated"; }
        }

        private string Element(string inName)
        {
            XmlNode node = Package == null ? null : Package.SelectSingleNode("//opf:metadata/" + inName, fNames);
            return node == null ? string.Empty : node.InnerText.Trim();
        }

        private string Meta(string inProperty)
        {
            if (Package == null)
            {
                return string.Empty;
            }
            var meta = (XmlElement)Package.SelectSingleNode(string.Format("//opf:meta[@property='{0}' or @name='{0}']", inProperty), fNames);
            return meta == null ? string.Empty : (meta.HasAttribute("content") ? meta.GetAttribute("content") : meta.InnerText).Trim();
        }

        private void Read()
        {
            if (fRead || BookIsMissing())
            {
                return;
            }
            fRead = true;

            try
            {
                using (var zip = new ZipArchive(File.OpenRead(fPath), ZipArchiveMode.Read))
                {
                    ZipArchiveEntry container = zip.GetEntry("META-INF/container.xml");
                    if (container == null)
                    {
                        return;
                    }

                    XmlDocument doc = Load(container);
                    var names = new XmlNamespaceManager(doc.NameTable);
                    names.AddNamespace("c", "urn:oasis:names:tc:opendocument:xmlns:container");
                    var rootfile = (XmlElement)doc.SelectSingleNode("//c:rootfile", names);
                    ZipArchiveEntry package = rootfile == null ? null : zip.GetEntry(rootfile.GetAttribute("full-path"));
                    if (package == null)
                    {
                        fCorrupted = true;
                        return;
                    }

                    fPackage = Load(package);
                    fNames = new XmlNamespaceManager(fPackage.NameTable);
                    fNames.AddNamespace("opf", "http://www.idpf.org/2007/opf");
                    fNames.AddNamespace("dc", "http://purl.org/dc/elements/1.1/");
                }
            }
            catch (Exception ex) when (ex is InvalidDataException || ex is XmlException || ex is IOException)
            {
                fPackage = null;
                fCorrupted = true;
            }
        }

        private static XmlDocument Load(ZipArchiveEntry inEntry)
        {
            var doc = new XmlDocument { XmlResolver = null };
            using (Stream stream = inEntry.Open())
            {
                doc.Load(stream);
            }
            return doc;
        }

        #endregion
    }
}
