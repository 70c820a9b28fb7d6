using System.Collections.Generic;
using System.Drawing;
using Bookshelf.Core.Interfaces;

namespace Bookshelf.Base
{
    /// <summary>
    /// A Dash (XML) book: its sections, found by element, ID or outline entry. Read from a .vbk container, each
    /// document is a section and each element with an id is numbered in book order.
    /// </summary>
    public class WVitalBook : IBook
    {
        private readonly WEPUBBook fContent;
        private readonly Dictionary<int, SectionInfo> fSectionsByElementID = new Dictionary<int, SectionInfo>();
        private readonly Dictionary<string, SectionInfo> fSectionsByID = new Dictionary<string, SectionInfo>();
        private readonly Dictionary<string, SectionInfo> fSectionsByOutline = new Dictionary<string, SectionInfo>();

        internal WVitalBook(string inPath)
        {
            fContent = new WEPUBBook(inPath);
            int elementID = 0;
            foreach (WEPUBSpineItem section in fContent.Spine)
            {
                foreach (string id in section.IDs)
                {
                    SectionInfo info = new SectionInfo(section.Index, ++elementID, SectionInfo.SILocationType.ElementID);
                    fSectionsByElementID.Add(elementID, info);
                    if (!fSectionsByID.ContainsKey(id))
                    {
                        fSectionsByID.Add(id, info);
                    }
                }
            }
            AddOutline(fContent.TOCRoot.Children);
        }

        private void AddOutline(List<WEPUBTOCNode> inNodes)
        {
            foreach (WEPUBTOCNode node in inNodes)
            {
                string documentCFI;
                WEPUBSpineItem section = fContent.SpineItemForCFI(node.CFI, out documentCFI);
                if (section != null && !fSectionsByOutline.ContainsKey(node.Title))
                {
                    System.Text.RegularExpressions.Match id = System.Text.RegularExpressions.Regex.Match(documentCFI, @"\[([^\]]*)\]$");
                    SectionInfo info;
                    fSectionsByOutline.Add(node.Title, id.Success && fSectionsByID.TryGetValue(id.Groups[1].Value, out info)
                        ? info : new SectionInfo(section.Index, -1, SectionInfo.SILocationType.None));
                }
                AddOutline(node.Children);
            }
        }

        #region IBook

        public string Title { get { return fContent.Title; } }
        public string Authors { get { return fContent.Authors; } }
        public string URL { get { return fContent.URL; } }
        public string ISBN { get { return fContent.ISBN; } }
        public Image CoverImage { get { return fContent.CoverImage; } }
        public bool IsDashBook { get { return true; } }
        public bool IsPictureBook { get { return false; } }
        public bool IsEpubBook { get { return false; } }
        public bool HasPageNumbers { get { return fContent.HasPageNumbers; } }

        #endregion

        public SectionInfo GetSectionForElementID(int inElementID)
        {
            return Find(fSectionsByElementID, inElementID);
        }

        public SectionInfo GetSectionForID(string inID)
        {
            return Find(fSectionsByID, inID ?? string.Empty);
        }

        public SectionInfo GetSectionForOutline(string inOutline)
        {
            return Find(fSectionsByOutline, inOutline ?? string.Empty);
        }

        private static SectionInfo Find<TKey>(Dictionary<TKey, SectionInfo> inSections, TKey inKey)
        {
            SectionInfo section;
            return inSections.TryGetValue(inKey, out section) ? section : new SectionInfo();
        }
    }
}
