using System;
using System.Collections.Generic;
using System.Drawing;

namespace Bookshelf.Base
{
    /// <summary>An entry of a viewer's context menu: a label and its action, a separator, or a submenu.</summary>
    public class WMenuItem
    {
        private readonly string fLabel;
        private readonly Action fAction;
        private readonly bool fIsChecked;
        private readonly List<WMenuItem> fChildren = new List<WMenuItem>();

        internal WMenuItem(string inLabel, Action inAction, bool inIsChecked = false)
        {
            fLabel = inLabel;
            fAction = inAction;
            fIsChecked = inIsChecked;
        }

        public string Label
        {
            get { return fLabel; }
        }

        public bool IsSeparator
        {
            get { return fLabel == null; }
        }

        public bool IsChecked
        {
            get { return fIsChecked; }
        }

        public Bitmap Icon
        {
            get { return null; }
        }

        public List<WMenuItem> Children
        {
            get { return fChildren; }
        }

        public void Execute()
        {
            if (fAction != null)
            {
                fAction();
            }
        }
    }
}
