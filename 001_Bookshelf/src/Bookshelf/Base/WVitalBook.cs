using System.Collections.Generic;

namespace Bookshelf.Base
{
    /// <summary>A Dash (XML) book: its sections, found by element, ID or outline entry.</summary>
    public class WVitalBook
    {
        private readonly Dictionary<int, SectionInfo> fSectionsByElementID = new Dictionary<int, SectionInfo>();
        private readonly Dictionary<string, SectionInfo> fSectionsByID = new Dictionary<string, SectionInfo>();
        private readonly Dictionary<string, SectionInfo> fSectionsByOutline = new Dictionary<string, SectionInfo>();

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
