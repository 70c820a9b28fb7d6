/*
 * Chooses a DataTemplate for each item. For an AssetDetailItemViewModel, it asks the item's
 * Manager for the BookItemType at the item's index. Highlight, Figure, Level and Term map to the
 * four settable template properties. Any other item, or any other item type, gets null, as does a
 * mapped type whose template property was never set.
 */
using System.Windows;
using System.Windows.Controls;
using Bookshelf.Base;
using Bookshelf.Shell.ViewModels;

namespace Bookshelf.Shell.Controls
{
    public class InsideBookItemsSelector : DataTemplateSelector
    {
        public DataTemplate HighlightItemTemplate { get; set; }
        public DataTemplate FigureItemTemplate { get; set; }
        public DataTemplate LevelItemTemplate { get; set; }
        public DataTemplate TermItemTemplate { get; set; }

        public override DataTemplate SelectTemplate( object item, DependencyObject container )
        {
            var retVal = default( DataTemplate );
            if ( item is AssetDetailItemViewModel )
            {
                var assetDetailItem = item as AssetDetailItemViewModel;
                // The index is cast to uint for GetItemType; the lookup happens on every call,
                // with no caching.
                switch ( assetDetailItem.Manager.GetItemType( (uint)assetDetailItem.ItemIndex ) )
                {
                    case BookItemType.Highlight:
                        retVal = HighlightItemTemplate;
                        break;
                    case BookItemType.Figure:
                        retVal = FigureItemTemplate;
                        break;
                    case BookItemType.Level:
                        retVal = LevelItemTemplate;
                        break;
                    case BookItemType.Term:
                        retVal = TermItemTemplate;
                        break;
                    default:
                        // Nothing needed, retVal already assigned default value.
                        break;
                }
            }

            return retVal;
        }
    }
}
