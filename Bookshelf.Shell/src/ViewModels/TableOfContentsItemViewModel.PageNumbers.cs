/*
 * Adds page-number display to table-of-contents nodes. ShowPage can be switched only on nodes
 * whose Page is non-empty, and each change is pushed down to loaded children. The base Page is
 * empty, so a node shows pages only when a subclass overrides Page. SetOutline recurses through
 * loaded children in the same way.
 */
using System.Linq.Expressions;
using Bookshelf.Base;
using Bookshelf.Core.Interfaces;
using JalreRio.Core;

namespace Bookshelf.Shell.ViewModels
{
    public abstract partial class TableOfContentsItemViewModel : TreeItemViewModel
    {
        private bool fShowPage;

        public virtual string Page { get { return string.Empty; } }
        public bool HasPage { get { return !string.IsNullOrEmpty(Page); } }

        public bool ShowPage
        {
            get { return fShowPage && HasPage; }
            set
            {
                if (fShowPage != value && HasPage)
                {
                    fShowPage = value;
                    NotifyOfPropertyChange(()=>ShowPage);
                    // While the placeholder stands in for unloaded children there are no items to
                    // update. A child without a page ignores the value, so propagation stops at
                    // that child and its descendants.
                    if (!HasPlaceholder)
                    {
                        foreach (TableOfContentsItemViewModel item in Children)
                        {
                            item.ShowPage = fShowPage;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The base version only walks loaded children and does no work of its own.
        /// </summary>
        public virtual void SetOutline()
        {
            if (!HasPlaceholder)
            {
                foreach (TableOfContentsItemViewModel item in Children)
                {
                    item.SetOutline();   
                }
            }
        }
    }
}
