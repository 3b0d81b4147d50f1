using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace VELMEVIK
{
    /// <summary>
    /// Half-transparent copy of the dragged item, drawn centred on the pointer. SetPosition takes
    /// the pointer position relative to the adorned element.
    /// </summary>
    public class DragAdorner : Adorner
    {
        private readonly Brush brush;
        private readonly Size size;
        private Point position;

        public DragAdorner(UIElement adornedElement, UIElement dragElement) : base(adornedElement)
        {
            brush = new VisualBrush(dragElement) { Opacity = 0.7 };
            size = dragElement.RenderSize;
            IsHitTestVisible = false;
        }

        public void SetPosition(double x, double y)
        {
            position = new Point(x, y);
            InvalidateVisual();
        }

        protected override void OnRender(DrawingContext dc)
        {
            dc.DrawRectangle(brush, null, new Rect(position.X - size.Width / 2, position.Y - size.Height / 2, size.Width, size.Height));
        }
    }
}
