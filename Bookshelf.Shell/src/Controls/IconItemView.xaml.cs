/*
 * User control that shows an icon over a background brush whose colour is a lighter shade of
 * ItemColor. The static constructor registers four dependency properties. Changes to ItemColor or
 * IsSelected run callbacks that recompute the brush colour through ColorUtil.ChangeLightness,
 * using 0.8 when selected and 0.9 otherwise. Both callbacks skip the update while ItemColor equals
 * SystemColors.ControlColor, leaving the previous brush colour in place. Each instance gets its
 * own SolidColorBrush, whose Color is then changed in place rather than replaced.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using JalreRio.Core;

namespace Bookshelf.Shell.Controls
{
    /// <summary>
    /// Interaction logic for IconItemView.xaml
    /// </summary>
    public partial class IconItemView : UserControl
    {        
        private static readonly DependencyProperty IconProperty;
        private static readonly DependencyProperty BrushProperty;
        private static readonly DependencyProperty ItemColorProperty;
        private static readonly DependencyProperty IsSelectedProperty;

        static IconItemView()
        {
            IconProperty = DependencyProperty.Register(
                  "Icon",
                  typeof(ImageSource),
                  typeof(IconItemView),
                  new PropertyMetadata() );

            // Registered with no default value, so Brush is null until the instance constructor
            // assigns one.
            BrushProperty = DependencyProperty.Register(
                  "Brush",
                  typeof(SolidColorBrush),
                  typeof(IconItemView),
                  new PropertyMetadata() );

            ItemColorProperty = DependencyProperty.Register(
                  "ItemColor",
                  typeof(Color),
                  typeof(IconItemView),
                  new PropertyMetadata( OnItemColorChanged ) );

            IsSelectedProperty = DependencyProperty.Register(
                  "IsSelected",
                  typeof(bool),
                  typeof(IconItemView),
                  new PropertyMetadata( OnSelectedChanged ) );
        }
        
        public IconItemView()
        {
            InitializeComponent();
            // UpdateBrush writes to Brush.Color, so this brush must exist before any ItemColor or
            // IsSelected change. Giving each control its own brush also keeps one item's colour
            // change from affecting another.
            Brush = new SolidColorBrush();            
        }

        public ImageSource Icon
        {
            get { return (ImageSource)GetValue( IconProperty ); }
            set { SetValue( IconProperty, value ); }
        }       
        
        protected SolidColorBrush Brush
        {
            get { return (SolidColorBrush)GetValue( BrushProperty ); }
            set { SetValue( BrushProperty, value ); }
        }               

        public Color ItemColor
        {
            get { return (Color)GetValue( ItemColorProperty ); }
            set { SetValue( ItemColorProperty, value ); }
        }

        public bool IsSelected
        {
            get { return (bool)GetValue( IsSelectedProperty ); }
            set { SetValue( IsSelectedProperty, value ); }
        }
                
        private static void OnSelectedChanged( DependencyObject obj, DependencyPropertyChangedEventArgs args )
        {
            var inView = obj as IconItemView;
            // Selection changes are ignored while ItemColor is still the system control colour.
            if ( ( inView != null ) && ( inView.ItemColor != SystemColors.ControlColor ) )
            {                
                UpdateBrush( inView );
            }
        }

        private static void OnItemColorChanged( DependencyObject obj, DependencyPropertyChangedEventArgs args )
        {
            var inView = obj as IconItemView;
            if ( ( inView != null ) && ( inView.ItemColor != SystemColors.ControlColor ) )
            {                
                UpdateBrush( inView );
            }
        }

        private static void UpdateBrush( IconItemView inView )
        {
            if ( inView != null )
            {
                // A selected item uses factor 0.8 and an unselected one 0.9, and the brush is
                // recomputed from ItemColor each time, so changes do not compound.
                var lightnessPercentage = inView.IsSelected ? 0.8 : .9;                
                inView.Brush.Color = ColorUtil.ChangeLightness( inView.ItemColor, lightnessPercentage );
            }
        }
    }
}
