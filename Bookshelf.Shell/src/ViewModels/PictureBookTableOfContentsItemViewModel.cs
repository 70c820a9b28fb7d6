/*
 * Wraps one node of a picture book's outline as a tree item for the table of contents. Init binds
 * the node once and picks an icon from the node's role. If the node has children, Init adds a
 * placeholder child so the tree can show an expander. LoadChildren later swaps the placeholder for
 * real items, built the same way through the IoC container. Each child forwards its expansion
 * changes to this item's handler, and section children open as soon as they are loaded.
 */
using System;
using System.Diagnostics;
using Bookshelf.Base;
using Bookshelf.Core;
using Bookshelf.Core.Interfaces;
using Caliburn.Micro;

namespace Bookshelf.Shell.ViewModels
{
    public class PictureBookTableOfContentsItemViewModel : TableOfContentsItemViewModel
    {
        protected readonly ILogEx fLog;
        protected readonly ImageResource fImageResource;
        /// <summary>
        /// Outline node shown by this item; it is null until Init and is never replaced afterwards,
        /// which is what makes Init run only once.
        /// </summary>
        protected WPDFOutlineNode fNode;

        public PictureBookTableOfContentsItemViewModel(ILogEx log, ImageResource imageResource)
        {
            Debug.Assert(log != null);
            Debug.Assert(imageResource != null);

            fLog = log;
            fImageResource = imageResource;
        }

        public void Init(WPDFOutlineNode node)
        {
            this.Init(node, null);
        }

        /// <summary>
        /// A second call returns without effect, so the parent, drag flag and node set by the first
        /// call stay. The parent goes to the base Init before the node is stored and its data
        /// loaded.
        /// </summary>
        public void Init(WPDFOutlineNode node, TreeItemViewModel parent)
        {
            if (fNode != null)
            {
                return;
            }

            base.Init(parent);

            AllowDrag = true;
            fNode = node;
            this.LoadData();

            // Adds the shared placeholder instead of building children now, so nested outline
            // levels are only built when LoadChildren runs.
            if (node.HasChildren()) this.Children.Add(TreeItemViewModel.Placeholder);
        }

        public override BookLocation Location
        {
            // Before Init there is no node, so the getter falls back to NoLocation.
            get { return (fNode != null) ? fNode.GetLocation() : BookLocation.NoLocation; }
        }

        public override string Page
        {
            get { return (fNode != null) ? fNode.GetPageLabel() : base.Page; }
        }

        public WPDFOutlineNode Data
        {
            get { return fNode; }
        }

        /// <summary>
        /// Rebuilds the child list from the node. Clear drops the placeholder, then each child node
        /// gets a fresh item from the container that copies this item's ShowPage setting and
        /// forwards IsExpandedChanged here. Any exception is logged and swallowed, which can leave
        /// the list partly filled.
        /// </summary>
        public override void LoadChildren()
        {
            try
            {
                if (fNode.HasChildren())
                {
                    this.Children.Clear();
                    foreach (WPDFOutlineNode node in fNode.Children)
                    {
                        var content = IoC.Get<PictureBookTableOfContentsItemViewModel>();
                        content.Init(node, this);
                        content.ShowPage = ShowPage;
                        content.IsExpandedChanged += this.NotifyIsExpandedChanged;
                        this.Children.Add(content);

                        // Sections that have children are opened as soon as they are added, so
                        // their contents show without a click.
                        if (content.HasChildren && node.GetRoleType() == WPDFOutlineRole.WPDFOutlineRoleSection)
                        {
                            content.IsExpanded = true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                fLog.Error(e);
            }
        }

        /// <summary>
        /// Takes the title from the outline text and maps the role to an icon: both chapter roles
        /// get the open book, sections the folder, pages the page icon, and any other role the link
        /// icon.
        /// </summary>
        private void LoadData()
        {
            Title = fNode.GetOutlineText();

            switch (fNode.GetRoleType())
            {
                case WPDFOutlineRole.WPDFOutlineRoleChapter:
                case WPDFOutlineRole.WPDFOutlineRoleChapterNonLinear:
                    this.Image = fImageResource.GetImage(NavTreeIcon.OpenBook, IconSize.Small);
                    break;

                case WPDFOutlineRole.WPDFOutlineRoleSection:
                    this.Image = fImageResource.GetImage(NavTreeIcon.Folder, IconSize.Small); //"Folder"
                    break;

                case WPDFOutlineRole.WPDFOutlineRolePage:
                    this.Image = fImageResource.GetImage(NavTreeIcon.Page, IconSize.Small); //"Page"
                    break;

                default:
                    this.Image = fImageResource.GetImage(NavTreeIcon.Link, IconSize.Small); //"Link"
                    break;
            }
        }
    }
}
