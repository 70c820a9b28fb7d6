using System;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Input;
using System.Windows.Media;

namespace Bookshelf.Shell.Controls
{
    /// <summary>
    /// A row of Maximum stars of which the first Rating are filled. Clicking a star sets the rating to it; clicking the
    /// last filled star again clears it. Left and Right change the rating by one.
    /// </summary>
    public class VisualRating : FrameworkElement
    {
        private const double cStarSize = 16;

        public static readonly DependencyProperty RatingProperty =
            DependencyProperty.Register("Rating", typeof(int), typeof(VisualRating),
                                        new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault |
                                                                         FrameworkPropertyMetadataOptions.AffectsRender,
                                                                      null, (d, v) => ((VisualRating)d).Limit((int)v)));

        public static readonly DependencyProperty MaximumProperty =
            DependencyProperty.Register("Maximum", typeof(int), typeof(VisualRating),
                                        new FrameworkPropertyMetadata(5, FrameworkPropertyMetadataOptions.AffectsMeasure));

        public VisualRating()
        {
            Focusable = true;
        }

        public int Rating
        {
            get { return (int)GetValue(RatingProperty); }
            set { SetValue(RatingProperty, value); }
        }

        public int Maximum
        {
            get { return (int)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new VisualRatingAutomationPeer(this);
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            return new Size(Maximum * cStarSize, cStarSize);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            drawingContext.DrawRectangle(Brushes.Transparent, null, new Rect(RenderSize));
            Pen outline = new Pen(SystemColors.ControlDarkBrush, 1);
            for (int i = 0; i < Maximum; i++)
            {
                drawingContext.DrawGeometry(i < Rating ? Brushes.Gold : null, outline, Star(i * cStarSize));
            }
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            Focus();
            int star = (int)(e.GetPosition(this).X / cStarSize) + 1;
            Rating = star == Rating ? 0 : star;
            e.Handled = true;
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Key == Key.Left || e.Key == Key.Right)
            {
                Rating += e.Key == Key.Right ? 1 : -1;
                e.Handled = true;
            }
        }

        private object Limit(int inRating)
        {
            return Math.Max(0, Math.Min(inRating, Maximum));
        }

        private static Geometry Star(double inLeft)
        {
            PathFigure figure = new PathFigure { IsClosed = true, IsFilled = true };
            for (int i = 0; i < 10; i++)
            {
                double radius = i % 2 == 0 ? cStarSize / 2 - 1 : cStarSize / 5;
                double angle = Math.PI * i / 5 - Math.PI / 2;
                Point point = new Point(inLeft + cStarSize / 2 + radius * Math.Cos(angle), cStarSize / 2 + radius * Math.Sin(angle));
                if (i == 0)
                {
                    figure.StartPoint = point;
                }
                else
                {
                    figure.Segments.Add(new LineSegment(point, true));
                }
            }
            return new PathGeometry(new[] { figure });
        }
    }
}
