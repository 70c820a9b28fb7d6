using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Bookshelf.Base
{
    /// <summary>
    /// What the reader searches for. The smart text is what was typed: "title:" / "author:" and "note:" words go to
    /// their fields, the rest is searched in the books' content.
    /// </summary>
    public class WSearchTerms
    {
        private string fSmart = string.Empty;
        private string fContent = string.Empty;
        private string fNote = string.Empty;
        private string fTitleAuthor = string.Empty;

        public WSearchTerms()
        {
        }

        public WSearchTerms(WSearchTerms inOther)
        {
            if (inOther != null)
            {
                fSmart = inOther.fSmart;
                fContent = inOther.fContent;
                fNote = inOther.fNote;
                fTitleAuthor = inOther.fTitleAuthor;
            }
        }

        /// <summary>Terms from a text (a selection): its first words, at most the given count.</summary>
        public static WSearchTerms TermsFromString(string inText, int inMaxWords)
        {
            string[] words = Regex.Split((inText ?? string.Empty).Trim(), @"\s+").Where(w => w.Length > 0).Take(inMaxWords).ToArray();
            return new WSearchTerms { Smart = string.Join(" ", words) };
        }

        public string Smart
        {
            get { return fSmart; }
            set
            {
                fSmart = value ?? string.Empty;
                List<string> content = new List<string>();
                List<string> note = new List<string>();
                List<string> titleAuthor = new List<string>();
                foreach (Match match in Regex.Matches(fSmart, @"(?:(\w+):)?(""[^""]*""|\S+)"))
                {
                    string name = match.Groups[1].Value.ToLowerInvariant();
                    (name == "note" ? note : name == "title" || name == "author" ? titleAuthor : content).Add(match.Groups[2].Value);
                }
                fContent = string.Join(" ", content);
                fNote = string.Join(" ", note);
                fTitleAuthor = string.Join(" ", titleAuthor);
            }
        }

        public string Content
        {
            get { return fContent; }
            set { fContent = value ?? string.Empty; }
        }

        public string Note
        {
            get { return fNote; }
            set { fNote = value ?? string.Empty; }
        }

        public string TitleAuthor
        {
            get { return fTitleAuthor; }
            set { fTitleAuthor = value ?? string.Empty; }
        }

        /// <summary>Every word or quoted phrase of the terms, to be highlighted where it shows.</summary>
        public List<string> TermsList
        {
            get { return Split(fContent + " " + fNote + " " + fTitleAuthor); }
        }

        public bool IsEmpty()
        {
            return string.IsNullOrWhiteSpace(fSmart) && string.IsNullOrWhiteSpace(fContent) &&
                string.IsNullOrWhiteSpace(fNote) && string.IsNullOrWhiteSpace(fTitleAuthor);
        }

        public bool IsSmart()
        {
            return !string.IsNullOrWhiteSpace(fSmart);
        }

        /// <summary>The words and quoted phrases of a search text.</summary>
        internal static List<string> Split(string inText)
        {
            return Regex.Matches(inText ?? string.Empty, @"""([^""]+)""|(\S+)").Cast<Match>()
                .Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value)
                .Where(t => t.Length > 0).Distinct().ToList();
        }

        /// <summary>A pattern that finds any of the terms, whole words, ignoring case.</summary>
        internal static Regex Pattern(IEnumerable<string> inTerms)
        {
            string alternatives = string.Join("|", inTerms.Select(t => @"\b" + Regex.Escape(t).Replace(@"\ ", @"\s+") + @"\b"));
            return alternatives.Length > 0 ? new Regex(alternatives, RegexOptions.IgnoreCase) : null;
        }
    }
}
