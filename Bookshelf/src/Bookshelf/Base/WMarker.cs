using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml.Linq;

namespace Bookshelf.Base
{
    /// <summary>A highlighter: the user's own (plain or shared) or a guest one subscribed to from another reader.</summary>
    public class WMarker : IDisposable
    {
        private readonly WMarkerDatabase fDatabase;
        private readonly string fGuid;
        private string fLabel;
        private int fColor;
        private string fOwner;
        private bool fVisible = true;
        private bool fShared;
        private bool fFriendsOnly;
        private int fRating;

        internal WMarker(WMarkerDatabase inDatabase, string inGuid, string inLabel, Color inColor, string inOwner)
        {
            fDatabase = inDatabase;
            fGuid = inGuid;
            fLabel = inLabel;
            fColor = inColor.ToArgb();
            fOwner = inOwner ?? string.Empty;
        }

        #region static

        public static WMarker ActiveMarker
        {
            get { return WMarkerDatabase.Current.ActiveMarker; }
        }

        public static IEnumerable<WMarker> GetMarkers()
        {
            return WMarkerDatabase.Current.Markers;
        }

        /// <summary>The user's own highlighters, then the guest ones, each group a category of highlighter items.</summary>
        public static WNavTreeItem GetGroupedMarkers()
        {
            WNavTreeItem root = new WNavTreeItem(WNavTreeItem.ItemKind.Category, string.Empty, string.Empty, NavTreeIcon.Folder);
            foreach (bool mine in new[] { true, false })
            {
                WNavTreeItem group = new WNavTreeItem(WNavTreeItem.ItemKind.MarkerGroupCategory,
                    mine ? "My Highlighters" : "Guest Highlighters", string.Empty, NavTreeIcon.Folder);
                foreach (WMarker marker in GetMarkers())
                {
                    if (marker.IsMine == mine)
                    {
                        group.Items.Add(new WNavTreeItem(WNavTreeItem.ItemKind.MarkerItem, marker.Label, string.Empty, NavTreeIcon.Unspecified) { Marker = marker });
                    }
                }
                if (group.HasChildren)
                {
                    root.Items.Add(group);
                }
            }
            return root;
        }

        public static WMarker GetMarkerForGuid(string inGuid)
        {
            WMarkerDatabase db = WMarkerDatabase.Current;
            return db.FindMarker(inGuid) ?? new WMarker(db, string.Empty, string.Empty, Color.Empty, null);
        }

        #endregion

        #region properties

        public string ID
        {
            get { return fGuid; }
        }

        public string Guid
        {
            get { return fGuid; }
        }

        public string Label
        {
            get { return fLabel; }
            set
            {
                fLabel = value ?? string.Empty;
                fDatabase.MarkerChanged(this);
            }
        }

        internal Color Color
        {
            get { return Color.FromArgb(fColor); }
        }

        public WColor HighlightColor
        {
            get { return new WColor(Color.R, Color.G, Color.B); }
        }

        public bool Active
        {
            get { return fDatabase.ActiveMarker == this; }
        }

        public bool Visible
        {
            get { return fVisible; }
            set
            {
                fVisible = value;
                fDatabase.MarkerChanged(this);
            }
        }

        public bool IsMine
        {
            get { return fOwner.Length == 0; }
        }

        public bool IsShared
        {
            get { return IsMine && fShared; }
        }

        public bool IsNormal
        {
            get { return IsMine && !fShared; }
        }

        public bool IsSubscribed
        {
            get { return !IsMine; }
        }

        public bool FriendsOnly
        {
            get { return fFriendsOnly; }
            set
            {
                fFriendsOnly = value;
                fDatabase.MarkerChanged(this);
            }
        }

        public string Owner
        {
            get { return fOwner; }
        }

        public int Rating
        {
            get { return fRating; }
            set
            {
                fRating = Math.Max(0, Math.Min(5, value));
                fDatabase.MarkerChanged(this);
            }
        }

        public int HighlightCount
        {
            get { return fDatabase.CountHighlights(this); }
        }

        #endregion

        #region methods

        public void MakeActive()
        {
            fDatabase.SetActiveMarker(this);
        }

        public void MigrateHighlights(WMarker inTarget)
        {
            fDatabase.MoveHighlights(this, inTarget);
        }

        public void Share()
        {
            fShared = true;
            fDatabase.MarkerChanged(this);
        }

        public void Unshare()
        {
            fShared = false;
            fDatabase.MarkerChanged(this);
        }

        public void Unsubscribe()
        {
            fDatabase.RemoveMarker(this);
        }

        /// <summary>Removes an own highlighter with the highlights it still has (those the reader keeps are moved first).</summary>
        public void Remove()
        {
            fDatabase.RemoveMarker(this);
        }

        public Bitmap GetColorBox(int inWidth, int inHeight, int inBorder)
        {
            return GetColorBox(inWidth, inHeight, inBorder, 0);
        }

        public Bitmap GetColorBox(int inWidth, int inHeight, int inBorder, bool inSelected)
        {
            return GetColorBox(inWidth, inHeight, inSelected ? Math.Max(inBorder, 1) : inBorder, 0);
        }

        /// <summary>A swatch of the colour (square when no height is given), framed in a darker shade, inside a clear margin.</summary>
        public Bitmap GetColorBox(int inWidth, int inHeight, int inBorder, int inMargin)
        {
            int height = inHeight > 0 ? inHeight : inWidth;
            Bitmap box = new Bitmap(inWidth, height);
            Color color = Color;
            using (Graphics g = Graphics.FromImage(box))
            using (SolidBrush frame = new SolidBrush(Color.FromArgb(color.R / 2, color.G / 2, color.B / 2)))
            using (SolidBrush fill = new SolidBrush(color))
            {
                Rectangle rect = new Rectangle(inMargin, inMargin, inWidth - 2 * inMargin, height - 2 * inMargin);
                g.FillRectangle(frame, rect);
                rect.Inflate(-inBorder, -inBorder);
                g.FillRectangle(fill, rect);
            }
            return box;
        }

        /// <summary>Nothing native to release: the marker lives in its database.</summary>
        public void Dispose()
        {
        }

        internal XElement ToXml()
        {
            return new XElement("marker", new XAttribute("guid", fGuid), new XAttribute("label", fLabel),
                new XAttribute("color", fColor), new XAttribute("owner", fOwner), new XAttribute("visible", fVisible),
                new XAttribute("shared", fShared), new XAttribute("friendsOnly", fFriendsOnly),
                new XAttribute("rating", fRating));
        }

        internal static WMarker FromXml(WMarkerDatabase inDatabase, XElement inElement)
        {
            WMarker marker = new WMarker(inDatabase, (string)inElement.Attribute("guid"), (string)inElement.Attribute("label"),
                Color.FromArgb((int)inElement.Attribute("color")), (string)inElement.Attribute("owner"));
            marker.fVisible = (bool?)inElement.Attribute("visible") ?? true;
            marker.fShared = (bool?)inElement.Attribute("shared") ?? false;
            marker.fFriendsOnly = (bool?)inElement.Attribute("friendsOnly") ?? false;
            marker.fRating = (int?)inElement.Attribute("rating") ?? 0;
            return marker;
        }

        #endregion
    }
}
