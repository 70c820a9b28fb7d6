using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;

namespace Bookshelf.Base
{
    /// <summary>
    /// The defined terms of a book: the dt/dd pairs of its glossaries (epub:type="glossary"). A book that has terms
    /// becomes one of the reference works words can be looked up in.
    /// </summary>
    public class WTermsManager
    {
        private static readonly List<WReferenceInfo> fDictionaries = new List<WReferenceInfo>();
        private readonly WEPUBBook fBook;
        private readonly List<Term> fTerms = new List<Term>();
        private List<Term> fShown;

        private class Term
        {
            public int ID;
            public string Text;
            public string Definition;
            public string CFI;
        }

        public WTermsManager(WEPUBBook inBook)
        {
            fBook = inBook;
            foreach (WEPUBSpineItem section in inBook.Spine)
            {
                XmlDocument doc = WEPUBSpineItem.Load(section.Html);
                if (doc == null)
                {
                    continue;
                }
                foreach (XmlElement dt in doc.SelectNodes("//*[contains(@*[local-name()='type'],'glossary')]//*[local-name()='dt']"))
                {
                    XmlNode dd = dt.SelectSingleNode("following-sibling::*[local-name()='dd'][1]");
                    fTerms.Add(new Term
                    {
                        ID = fTerms.Count,
                        Text = dt.InnerText.Trim(),
                        Definition = dd != null ? Regex.Replace(dd.InnerText, @"\s+", " ").Trim() : string.Empty,
                        CFI = section.CFIForID(dt.GetAttribute("id"))
                    });
                }
            }
            fShown = fTerms;
            lock (fDictionaries)
            {
                if (fTerms.Count > 0 && !fDictionaries.Any(d => d.URI == inBook.URL))
                {
                    fDictionaries.Add(new WReferenceInfo(inBook.Title, "dictionary", inBook.URL));
                }
            }
        }

        /// <summary>The reference works known so far: the opened books that have glossaries.</summary>
        public static List<WReferenceInfo> GetDefinedDictionaries()
        {
            lock (fDictionaries)
            {
                return new List<WReferenceInfo>(fDictionaries);
            }
        }

        public int TermsCount
        {
            get { return fShown.Count; }
        }

        /// <summary>Shows the terms whose word or definition has the words searched for (all when empty).</summary>
        public void SearchTermsAndDefinitions(string inText)
        {
            Regex pattern = WSearchTerms.Pattern(WSearchTerms.Split(inText));
            fShown = pattern == null ? fTerms : fTerms.Where(t => pattern.IsMatch(t.Text) || pattern.IsMatch(t.Definition)).ToList();
        }

        public string GetTextDescription(uint inIndex)
        {
            Term term = fShown[(int)inIndex];
            return term.Definition.Length > 0 ? term.Text + " \u2014 " + term.Definition : term.Text;
        }

        public int GetTermID(uint inIndex)
        {
            return fShown[(int)inIndex].ID;
        }

        /// <summary>Where the term with an ID (GetTermID) is defined: the place an EPUB's element ID leads to.</summary>
        internal string CFIForTermID(int inID)
        {
            Term term = fTerms.FirstOrDefault(t => t.ID == inID);
            return term != null ? term.CFI : string.Empty;
        }

        public string GetBookURL(uint inIndex)
        {
            return (string)new WVBKLinkConstructor(fBook.URL).CreateCFILink(fShown[(int)inIndex].CFI);
        }

        /// <summary>Where the term occurs in the book.</summary>
        public WSearchResults GetSearchResults(uint inIndex)
        {
            return new WSearchResults(new WEPUBSearchResults(fBook, "\"" + fShown[(int)inIndex].Text + "\""));
        }
    }
}
