/*
 * Renders a drawing callback offscreen with a WPF effect, either a drop shadow or a Gaussian blur,
 * and paints the resulting bitmap into a DrawingContext. Both methods size a private ShadowElement
 * and arrange it at the origin so it has layout bounds without joining a visual tree. They then
 * rasterise it at 96 DPI with RenderTargetBitmap, whose Render calls OnRender and so the callback,
 * and draw the bitmap.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;

namespace VELMEVIK
{
    public static class DrawingContextExtension
    {
        public static void RenderShadow(this DrawingContext dc, double width, double height, Rect targetRect, double shdowRadius, Action<DrawingContext> action)
        {
            var rect = new Rect(0, 0, width, height);
            var element = new ShadowElement(action) { Width = width, Height = height, Effect = new DropShadowEffect() { BlurRadius = shdowRadius, Direction = 330, ShadowDepth = 2, Color = Colors.Black, Opacity = 0.6 } };
            element.Arrange(rect);
            // The bitmap grows by twice the radius in each dimension so the shadow has room. For
            // example, width 100, height 40 and radius 10 give 120×60, drawn at targetRect's
            // top-left at that size; targetRect's own size is ignored.
            RenderTargetBitmap bmp = new RenderTargetBitmap((int)(width + shdowRadius * 2), (int)(height + shdowRadius * 2), 96, 96, PixelFormats.Default);
            bmp.Render(element);
            dc.DrawImage(bmp, new Rect(targetRect.Left, targetRect.Top, width + shdowRadius * 2, height + shdowRadius * 2));
        }

        /// <summary>
        /// Draws action into a width×height offscreen element with a Gaussian blur of the given
        /// radius, rasterises it, and paints the bitmap into targetRect.
        /// </summary>
        public static void RenderBlurred(this DrawingContext dc, double width, double height, Rect targetRect, double blurRadius, Action<DrawingContext> action)
        {
            var rect = new Rect(0, 0, width, height);
            var element = new ShadowElement(action) { Width = width, Height = height, Effect = new BlurEffect() { Radius = blurRadius, KernelType = KernelType.Gaussian } };
            element.Arrange(rect);
            // The bitmap is the element size rounded up, for example 100.2 to 101. It is then
            // stretched to targetRect.
            RenderTargetBitmap bmp = new RenderTargetBitmap((int)Math.Ceiling(width), (int)Math.Ceiling(height), 96, 96, PixelFormats.Default);
            bmp.Render(element);
            dc.DrawImage(bmp, targetRect);
        }

        private class ShadowElement : FrameworkElement
        {
            private readonly Action<DrawingContext> action;

            public ShadowElement(Action<DrawingContext> action)
            {
                this.action = action;
            }

            protected override void OnRender(DrawingContext drawingContext)
            {
                base.OnRender(drawingContext);
                action(drawingContext);
            }
        }
    }
}
