using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace JalreRio.Core
{
    public static class WPFUtils
    {
        /// <summary>The element itself or its nearest ancestor of type T (through the visual tree, or the logical
        /// tree for content elements such as a Run); null when there is none.</summary>
        public static T FindAncestor<T>(DependencyObject current) where T : DependencyObject
        {
            while (current != null)
            {
                T found = current as T;
                if (found != null)
                {
                    return found;
                }
                current = current is Visual || current is Visual3D
                    ? VisualTreeHelper.GetParent(current)
                    : LogicalTreeHelper.GetParent(current);
            }
            return null;
        }
    }
}
