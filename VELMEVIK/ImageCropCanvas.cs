/*
 * Shows a movable, resizable crop frame over an image and keeps that frame in image pixels.
 * LoadImage reads the file, stores it and sets the frame to the largest centred rectangle of the
 * aspect. The mouse handlers turn pointer positions into image pixels by the separate x and y
 * scales, then rebuild imageCrop from a move or a corner drag. GetCrop32 rounds and clamps the
 * frame into whole pixels for the caller, and rendering darkens everything outside the frame and
 * marks its corners.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SelviRen;

namespace VELMEVIK
{
    /// <summary>
    /// Crop frame over an image stretched to the control's size (ImageCanvas draws the image
    /// below). imageCrop is in image pixels. Dragging inside the frame moves it, dragging a corner
    /// resizes it; with a non-zero aspect the frame keeps aspectX:aspectY.
    /// </summary>
    public class ImageCropCanvas : FrameworkElement
    {
        private const double CornerSize = 8;

        public BitmapImage image;
        public string imagePath = "";
        public Rect imageCrop;
        public double aspectX = 0;
        public double aspectY = 0;

        /// <summary>
        /// True for a move drag, false for a corner resize; each press that starts a drag sets it.
        /// </summary>
        private bool dragMove = false;
        private Point dragFrom;
        /// <summary>
        /// dragFrom and dragCrop hold the press point and the frame at the start of a move, both in
        /// image pixels; anchor holds the fixed opposite corner during a resize.
        /// </summary>
        private Rect dragCrop;
        private Point anchor;

        public void SetAspect(double x, double y)
        {
            aspectX = x;
            aspectY = y;
        }

        public LibParam.AppError LoadImage(string path)
        {
            BitmapImage bitmap = new BitmapImage();
            try
            {
                bitmap.BeginInit();
                // Read at once, so the file isn't kept open.
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                bitmap.UriSource = new Uri(path, UriKind.Absolute);
                bitmap.EndInit();
            }
            catch (Exception)
            {
                // On failure the earlier image, path and frame stay as they were.
                return LibParam.AppError.LoadImageError;
            }
            image = bitmap;
            imagePath = path;
            // The largest frame of the aspect, centred.
            double width = image.PixelWidth;
            double height = image.PixelHeight;
            if (aspectX != 0 && aspectY != 0)
            {
                // Example: a 1920 × 1080 image with aspect 1:1 gives 1920 > 1080, so the width
                // becomes 1080 and the frame starts at x = 420, y = 0.
                if (width * aspectY > height * aspectX)
                {
                    width = height * aspectX / aspectY;
                }
                else
                {
                    height = width * aspectY / aspectX;
                }
            }
            imageCrop = new Rect((image.PixelWidth - width) / 2, (image.PixelHeight - height) / 2, width, height);
            InvalidateVisual();
            return LibParam.AppError.NoError;
        }

        public Int32Rect GetCrop32()
        {
            // Needs a loaded image. Each edge is rounded and clamped so the rect lies inside the
            // image and is at least 1 pixel wide and high; for example X 419.6 and width 1080.4
            // become 420 and 1080, and a width passing the right edge is cut to PixelWidth − x.
            int x = Math.Max(0, Math.Min((int)Math.Round(imageCrop.X), image.PixelWidth - 1));
            int y = Math.Max(0, Math.Min((int)Math.Round(imageCrop.Y), image.PixelHeight - 1));
            int width = Math.Max(1, Math.Min((int)Math.Round(imageCrop.Width), image.PixelWidth - x));
            int height = Math.Max(1, Math.Min((int)Math.Round(imageCrop.Height), image.PixelHeight - y));
            return new Int32Rect(x, y, width, height);
        }

        private double ScaleX()
        {
            // The image is stretched to the control, so the x and y scales can differ.
            return ActualWidth / image.PixelWidth;
        }

        private double ScaleY()
        {
            return ActualHeight / image.PixelHeight;
        }

        private Rect CropOnScreen()
        {
            return new Rect(imageCrop.X * ScaleX(), imageCrop.Y * ScaleY(), imageCrop.Width * ScaleX(), imageCrop.Height * ScaleY());
        }

        protected override void OnRender(DrawingContext dc)
        {
            Rect all = new Rect(0, 0, ActualWidth, ActualHeight);
            // Transparent fill keeps the whole area clickable.
            dc.DrawRectangle(Brushes.Transparent, null, all);
            if (image == null)
            {
                return;
            }

            Rect crop = CropOnScreen();
            // The area outside the frame is covered in half-transparent black.
            Geometry outside = new CombinedGeometry(GeometryCombineMode.Exclude, new RectangleGeometry(all), new RectangleGeometry(crop));
            dc.DrawGeometry(new SolidColorBrush(Color.FromArgb(128, 0, 0, 0)), null, outside);
            dc.DrawRectangle(null, new Pen(Brushes.White, 1), crop);
            foreach (Point corner in new Point[] { crop.TopLeft, crop.TopRight, crop.BottomLeft, crop.BottomRight })
            {
                dc.DrawRectangle(Brushes.White, null, new Rect(corner.X - CornerSize / 2, corner.Y - CornerSize / 2, CornerSize, CornerSize));
            }
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            if (image == null)
            {
                return;
            }
            Point p = e.GetPosition(this);
            Rect crop = CropOnScreen();
            Point[] corners = { crop.TopLeft, crop.TopRight, crop.BottomLeft, crop.BottomRight };
            Point[] opposite = { crop.BottomRight, crop.BottomLeft, crop.TopRight, crop.TopLeft };
            int corner = -1;
            for (int i = 0; i < corners.Length; i++)
            {
                // A corner is hit within CornerSize in both directions, twice the drawn square's
                // half-width; corners are tested before the interior, so a press near a corner
                // inside the frame resizes. When corners overlap, the first in the order top-left,
                // top-right, bottom-left, bottom-right wins.
                if (Math.Abs(p.X - corners[i].X) <= CornerSize && Math.Abs(p.Y - corners[i].Y) <= CornerSize)
                {
                    corner = i;
                    break;
                }
            }
            if (corner != -1)
            {
                dragMove = false;
                // The opposite corner, turned back into image pixels, stays fixed while the
                // pointer moves.
                anchor = new Point(opposite[corner].X / ScaleX(), opposite[corner].Y / ScaleY());
            }
            else if (crop.Contains(p))
            {
                dragMove = true;
                dragFrom = new Point(p.X / ScaleX(), p.Y / ScaleY());
                dragCrop = imageCrop;
            }
            else
            {
                // A press outside the frame and its corners starts no drag and leaves the event
                // unhandled.
                return;
            }
            CaptureMouse();
            e.Handled = true;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (!IsMouseCaptured || image == null)
            {
                return;
            }
            Point p = e.GetPosition(this);
            // The pointer is turned into image pixels and clamped to the image, so neither branch
            // sees a position outside it.
            p = new Point(Math.Max(0, Math.Min(p.X / ScaleX(), image.PixelWidth)), Math.Max(0, Math.Min(p.Y / ScaleY(), image.PixelHeight)));
            if (dragMove)
            {
                // The offset since the press is added to the frame as it was at the press, then
                // clamped so the whole frame stays inside the image with its size unchanged.
                double x = Math.Max(0, Math.Min(dragCrop.X + p.X - dragFrom.X, image.PixelWidth - dragCrop.Width));
                double y = Math.Max(0, Math.Min(dragCrop.Y + p.Y - dragFrom.Y, image.PixelHeight - dragCrop.Height));
                imageCrop = new Rect(x, y, dragCrop.Width, dragCrop.Height);
            }
            else
            {
                // The frame spans from the anchor to the pointer on whichever side the pointer is,
                // so dragging past the anchor flips it; maxWidth and maxHeight are the room on
                // that side, and each size is at least 1 pixel.
                double maxWidth = (p.X < anchor.X) ? anchor.X : image.PixelWidth - anchor.X;
                double maxHeight = (p.Y < anchor.Y) ? anchor.Y : image.PixelHeight - anchor.Y;
                double width = Math.Min(Math.Max(1, Math.Abs(p.X - anchor.X)), maxWidth);
                double height = Math.Min(Math.Max(1, Math.Abs(p.Y - anchor.Y)), maxHeight);
                if (aspectX != 0 && aspectY != 0)
                {
                    // The width leads; the height follows the aspect within the image.
                    height = width * aspectY / aspectX;
                    // Example: a 400 × 300 image, anchor (100, 100), aspect 16:9 and pointer at
                    // (400, 150) give width 300 and height 168.75, within the 200 of room; a
                    // taller result would be cut to the room and the width recomputed.
                    if (height > maxHeight)
                    {
                        height = maxHeight;
                        width = height * aspectX / aspectY;
                    }
                }
                // Left or top is set back from the anchor by the size when the pointer is left of
                // or above it.
                imageCrop = new Rect((p.X < anchor.X) ? anchor.X - width : anchor.X, (p.Y < anchor.Y) ? anchor.Y - height : anchor.Y, width, height);
            }
            InvalidateVisual();
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (IsMouseCaptured)
            {
                ReleaseMouseCapture();
            }
        }
    }
}
