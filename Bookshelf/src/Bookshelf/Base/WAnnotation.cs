using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Bookshelf.Base
{
    /// <summary>Receives the changes in a book's count of highlights and notes.</summary>
    public interface IHighlightNotify
    {
        void Publish(HighlightStatsEvent e);
    }

    /// <summary>A highlight or note in a book. Copies share the highlight they were made from.</summary>
    public class WAnnotation
    {
        /// <summary>The stored highlight that an annotation and its copies stand for.</summary>
        internal sealed class Row
        {
            internal int ID;
            internal string ISBN = string.Empty;
            internal string Guid = string.Empty;
            internal string MarkerID = string.Empty;
            internal string CFI = string.Empty;
            internal int Page = -1;
            internal int ElementID;
            internal string SelectedText = string.Empty;
            internal string NoteText = string.Empty;
            internal long LastModified;
            internal string MachineName = string.Empty;
            internal Rectangle WindowRect;
            internal bool Synced;
        }

        private static IHighlightNotify fStatsNotifier;
        private readonly WMarkerDatabase fDatabase;
        private readonly Row fRow;

        internal WAnnotation(WMarkerDatabase inDatabase, Row inRow)
        {
            fDatabase = inDatabase;
            fRow = inRow;
        }

        internal unsafe WAnnotation(void* inHighlight)
            : this((WAnnotation)Module1.HeldObject(inHighlight))
        {
        }

        public WAnnotation(WAnnotation inOther)
        {
            fDatabase = inOther.fDatabase;
            fRow = inOther.fRow;
        }

        public static IHighlightNotify StatsNotifier
        {
            internal get { return fStatsNotifier; }
            set { fStatsNotifier = value; }
        }

        internal Row Data
        {
            get { return fRow; }
        }

        #region properties

        public int ID
        {
            get { return fRow.ID; }
        }

        public string ISBN
        {
            get { return fRow.ISBN; }
        }

        public string BookmarkCFI
        {
            get { return fRow.CFI; }
        }

        internal int Page
        {
            get { return fRow.Page; }
        }

        internal int ElementID
        {
            get { return fRow.ElementID; }
        }

        public string SelectedText
        {
            get { return fRow.SelectedText; }
        }

        public string NoteText
        {
            get { return fRow.NoteText; }
            set { fDatabase.ChangeHighlight(this, fRow.MarkerID, value ?? string.Empty); }
        }

        public bool HasNote
        {
            get { return fRow.NoteText.Length > 0; }
        }

        public WMarker Marker
        {
            get { return fDatabase.FindMarker(fRow.MarkerID); }
            set { fDatabase.ChangeHighlight(this, value.ID, fRow.NoteText); }
        }

        public bool MarkerValid
        {
            get { return Marker != null; }
        }

        public bool Visible
        {
            get { return MarkerValid && Marker.Visible; }
        }

        public bool IsSubscribed
        {
            get { return MarkerValid && Marker.IsSubscribed; }
        }

        public Color HighlightColor
        {
            get { return MarkerValid ? Marker.Color : Color.Empty; }
        }

        public long LastModified
        {
            get { return fRow.LastModified; }
        }

        public string MachineName
        {
            get { return fRow.MachineName; }
        }

        /// <summary>The highlighter's name, the highlighted text and the note, a line each.</summary>
        public WToolTip OToolTip
        {
            get
            {
                string label = MarkerValid ? Marker.Label : string.Empty;
                return new WToolTip(string.Join("\n", new[] { label, fRow.SelectedText, fRow.NoteText }.Where(t => t.Length > 0)));
            }
        }

        public bool HasWindowRect
        {
            get { return !fRow.WindowRect.IsEmpty; }
        }

        #endregion

        #region methods

        public Rectangle NoteWindowRect()
        {
            return fRow.WindowRect;
        }

        public void SetNoteWindowRect(Rectangle inRect)
        {
            fRow.WindowRect = inRect;
            fDatabase.Save();
        }

        public void Delete()
        {
            fDatabase.DeleteHighlight(this);
        }

        /// <summary>Whether the highlight has the words searched for: note words in its note, the others in its text or note.</summary>
        internal bool Matches(WSearchTerms inTerms)
        {
            if (inTerms == null)
            {
                return true;
            }
            Regex note = WSearchTerms.Pattern(WSearchTerms.Split(inTerms.Note));
            Regex content = WSearchTerms.Pattern(WSearchTerms.Split(inTerms.Content));
            return (note == null || note.IsMatch(fRow.NoteText)) && (content == null || content.IsMatch(fRow.SelectedText + "\n" + fRow.NoteText));
        }

        public bool Equals(WAnnotation other)
        {
            return !ReferenceEquals(null, other) && other.fRow.ID == fRow.ID && other.fRow.Guid == fRow.Guid;
        }

        internal static XElement ToXml(Row inRow)
        {
            Rectangle r = inRow.WindowRect;
            return new XElement("highlight", new XAttribute("id", inRow.ID), new XAttribute("isbn", inRow.ISBN),
                new XAttribute("guid", inRow.Guid), new XAttribute("marker", inRow.MarkerID), new XAttribute("cfi", inRow.CFI),
                new XAttribute("page", inRow.Page), new XAttribute("element", inRow.ElementID),
                new XAttribute("modified", inRow.LastModified), new XAttribute("machine", inRow.MachineName),
                new XAttribute("rect", string.Format("{0},{1},{2},{3}", r.X, r.Y, r.Width, r.Height)),
                new XAttribute("synced", inRow.Synced),
                new XElement("text", inRow.SelectedText), new XElement("note", inRow.NoteText));
        }

        internal static Row FromXml(XElement inElement)
        {
            string[] r = ((string)inElement.Attribute("rect") ?? "0,0,0,0").Split(',');
            return new Row
            {
                ID = (int?)inElement.Attribute("id") ?? 0,
                ISBN = (string)inElement.Attribute("isbn") ?? string.Empty,
                Guid = (string)inElement.Attribute("guid") ?? string.Empty,
                MarkerID = (string)inElement.Attribute("marker") ?? string.Empty,
                CFI = (string)inElement.Attribute("cfi") ?? string.Empty,
                Page = (int?)inElement.Attribute("page") ?? -1,
                ElementID = (int?)inElement.Attribute("element") ?? 0,
                LastModified = (long?)inElement.Attribute("modified") ?? 0,
                MachineName = (string)inElement.Attribute("machine") ?? string.Empty,
                WindowRect = new Rectangle(int.Parse(r[0]), int.Parse(r[1]), int.Parse(r[2]), int.Parse(r[3])),
                Synced = (bool?)inElement.Attribute("synced") ?? false,
                SelectedText = (string)inElement.Element("text") ?? string.Empty,
                NoteText = (string)inElement.Element("note") ?? string.Empty,
            };
        }

        #endregion
    }
}
