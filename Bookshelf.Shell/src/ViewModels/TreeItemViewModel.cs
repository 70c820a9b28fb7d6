/*
 * Base node for a tree whose children load lazily. A node holds the shared Placeholder as its only
 * child to mean its children aren't loaded yet, and expanding it calls LoadChildren, which
 * subclasses override to replace it. Expanding or selecting a node also expands each of its
 * ancestors through fParent, which subclasses set by calling Init.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Media;
using Caliburn.Micro;

namespace Bookshelf.Shell.ViewModels
{
    public class TreeItemViewModel : DragDropViewModel
    {
        public event EventHandler<EventArgs> IsExpandedChanged;
        /// <summary>
        /// A single instance shared by all trees; reference identity, not content, marks a node as
        /// unloaded.
        /// </summary>
        protected static readonly TreeItemViewModel Placeholder = new TreeItemViewModel();
        protected TreeItemViewModel fParent;
        bool fIsExpanded;
        bool fIsSelected;
        protected string fTitle;
        ImageSource fImage;

        protected TreeItemViewModel()
        {
            Children = new ObservableCollection<TreeItemViewModel>();
        }

        protected void Init(TreeItemViewModel parent)
        {
            fParent = parent;
        }

        public ObservableCollection<TreeItemViewModel> Children { get; private set; }

        public Boolean HasChildren
        {
            get { return (Children != null && Children.Count > 0); }
        }

        public Boolean HasPlaceholder
        {
            get { return Children.Count == 1 && ReferenceEquals(Children[0], Placeholder); }
        }

        /// <summary>
        /// Setting true first expands the ancestors, recursively, and loads placeholder children
        /// even when the node is already expanded. Notifications and the event are raised only on a
        /// real change of state.
        /// </summary>
        public Boolean IsExpanded
        {
            get { return fIsExpanded; }
            set
            {
                if (value && fParent != null)
                {
                    fParent.IsExpanded = true;
                }

                if (value && HasPlaceholder)
                {
                    LoadChildren();
                }

                if (value == fIsExpanded)
                {
                    return;
                }
                // Records whether collapsing hid the selection: it is true only when going from
                // expanded to collapsed with a selected descendant, and any expand resets it to
                // false.
                CollapedOnSelection = false;
                if (fIsExpanded)
                {
                    CollapedOnSelection = IsDecendentSelected();
                }
                fIsExpanded = value;
                NotifyOfPropertyChange(() => IsExpanded);
                NotifyIsExpandedChanged(this, EventArgs.Empty);

            }
        }

        public Boolean CollapedOnSelection { get; set; }

        public virtual bool IsSeparator
        {
            get { return false; }
        }

        public virtual string AutomationTitle
        {
            get { return Title; }
        }

        public bool IsSelected
        {
            get { return fIsSelected; }
            set
            {
                if (value == fIsSelected) return;

                // Selecting a node under a collapsed parent expands that parent, which in turn
                // expands its own ancestors.
                if (value && fParent != null && !fParent.IsExpanded)
                {
                    fParent.IsExpanded = true;
                }
                fIsSelected = value;
                NotifyOfPropertyChange(() => IsSelected);
            }
        }

        public virtual string Title
        {
            get { return fTitle ?? String.Empty; }
            set
            {
                // Null, empty and unchanged titles are ignored, so a title, once set, can't be
                // cleared; the getter returns an empty string until then.
                if (String.IsNullOrEmpty(value) || value.Equals(fTitle))
                {
                    return;
                }
                fTitle = value;
                NotifyOfPropertyChange(() => Title);
            }
        }

        public ImageSource Image
        {
            get { return fImage; }
            protected set
            {
                if (ReferenceEquals(fImage, value)) return;
                fImage = value;
                NotifyOfPropertyChange(() => Image);
            }
        }

        public virtual void LoadChildren()
        {
        }

        /// <summary>
        /// Depth-first search that stops at the first selected descendant; the node itself is not
        /// checked.
        /// </summary>
        public Boolean IsDecendentSelected()
        {
            var retVal = false;
            if (HasChildren)
            {
                foreach (var child in Children)
                {
                    if (child.IsSelected)
                    {
                        retVal = true;
                    }
                    else if (child.HasChildren)
                    {
                        retVal = child.IsDecendentSelected();
                    }
                    if (retVal)
                    {
                        break;
                    }
                }
            }
            return retVal;
        }

        protected void NotifyIsExpandedChanged(object sender, EventArgs e)
        {
            if (IsExpandedChanged != null)
            {
                // Forwards the given sender but always passes EventArgs.Empty, so e is not passed
                // on.
                IsExpandedChanged(sender, EventArgs.Empty);
            }
        }
    }
}
