/*
 * An adorner that draws an insertion marker over an element. It is sized once from the adorned
 * element's render size. OnRender draws a horizontal line along the top edge with a small triangle
 * at each end, using Stroke for the outline and Fill for the inside, and draws nothing when Stroke
 * is null.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace Melravik.Controls
{
    internal class InsertAdorner : Adorner
    {
        static InsertAdorner()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(InsertAdorner),
                new FrameworkPropertyMetadata(typeof(InsertAdorner)));
        }

        /// <summary>
        /// The size is read only here, so later resizing of the adorned element does not change
        /// Width or Height.
        /// </summary>
        internal InsertAdorner(UIElement adornedElement) : base(adornedElement)
        {
            Width = adornedElement.RenderSize.Width;
            Height = adornedElement.RenderSize.Height;
        }

        public static readonly DependencyProperty StrokeProperty =
            DependencyProperty.Register("Stroke", typeof(Pen), typeof(InsertAdorner), new PropertyMetadata(null));

        public Pen Stroke {
            get { return (Pen)GetValue(StrokeProperty); }
            set { SetValue(StrokeProperty, value); }
        }

        public static readonly DependencyProperty FillProperty =
            DependencyProperty.Register("Fill", typeof(Brush), typeof(InsertAdorner), new PropertyMetadata(null));

        public Brush Fill {
            get { return (Brush)GetValue(FillProperty); }
            set { SetValue(FillProperty, value); }
        }

        /// <summary>
        /// For Width 100, the figure traces a triangle with points (3,0), (0,-3) and (0,3) pointing
        /// inward. It then runs along y=0 to (97,0), traces a mirrored triangle with points (97,0),
        /// (100,-3) and (100,3), and closes back along the line. The triangles reach 3 units above
        /// the element's top edge. A null Fill draws only the outline.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            var stroke = Stroke;
            if (stroke != null)
            {
                double w = Width;
                var figure = new PathFigure(new Point(3, 0), new PathSegment[]{
                    new LineSegment(new Point(0,-3), true),
                    new LineSegment(new Point(0,3), true),
                    new LineSegment(new Point(3,0), true),
                    new LineSegment(new Point(w - 3, 0), true),
                    new LineSegment(new Point(w,-3), true),
                    new LineSegment(new Point(w, 3), true),
                    new LineSegment(new Point(w - 3, 0), true)
                }, true);
                var arrow = new PathGeometry(new PathFigure[] { figure });
                var pathDrawing = new GeometryDrawing(Fill, stroke, arrow);
                drawingContext.DrawDrawing(pathDrawing);
            }
            base.OnRender(drawingContext);
        }
    }
}
