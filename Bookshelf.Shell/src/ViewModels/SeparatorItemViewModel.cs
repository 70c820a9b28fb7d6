using Bookshelf.Core.Interfaces;

using Res = Bookshelf.Shell.Properties.Resources;

namespace Bookshelf.Shell.ViewModels
{
    /// <summary>
    /// The view model for a table of contents separator.
    /// </summary>
    public class SeparatorItemViewModel : NavTreeItemViewModel
    {
        /// <summary>
        /// The title for the item.
        /// </summary>
        public override string Title
        {
            get
            {
                return Res.Separator;
            }
            set
            {
                    base.Title = value;
            }
        }

        /// <summary>
        /// Indicates whether the item is a separator.
        /// </summary>
        public override bool IsSeparator
        {
            get { return true; }
        }

        /// <summary>
        /// SeparatorItemViewModel constructor.
        /// </summary>
        /// <param name="log">A reference to the global logger.</param>
        /// <param name="imageResource">A reference to the global image resources object.</param>
        public SeparatorItemViewModel(ILogEx log, ImageResource imageResource) : base(log, imageResource)
        {
        }
    }
}
