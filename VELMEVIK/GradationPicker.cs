/*
 * Draws a horizontal colour bar for the stops, with a triangle handle under it for each stop, and
 * lets the pointer pick and drag the handles. The stops are kept in insertion order in handles,
 * and selectIndex indexes that list. Sorting by position happens only when the bar is drawn, a
 * colour is interpolated or the stops are read out, so the selection stays on the same stop while
 * it is dragged past others. SetGradient loads stops and GetGradient returns them. Adding,
 * deleting, loading and clicking another handle raise SelectChanged; dragging and recolouring only
 * redraw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace VELMEVIK
{
    /// <summary>
    /// Edits the gradation of an illumination effect: up to 10 stops (the keyboard keeps 10), each
    /// a position 0..255 along the bar and a colour. A stop is selected by clicking its handle
    /// under the bar and moved by dragging it. A change of the selected stop raises SelectChanged.
    /// </summary>
    public class GradationPicker : FrameworkElement
    {
        public const int MaxHandleCount = 10;
        /// <summary>
        /// Height in pixels of the handle row below the bar and the base width of each triangle; a
        /// press within half of it horizontally hits a handle.
        /// </summary>
        private const double HandleHeight = 12;

        private class GradientHandle
        {
            public byte Position;
            public Color Color;
        }

        public event EventHandler SelectChanged;

        private readonly List<GradientHandle> handles = new List<GradientHandle>();
        /// <summary>
        /// -1 means no stop is selected, which happens only while the list is empty.
        /// </summary>
        private int selectIndex = -1;

        public void SetGradient(int count, byte[] positions, Color[] colors)
        {
            handles.Clear();
            // count is clamped to 0..10 and further cut to the shorter array; for example a count
            // of 12 with 8 positions loads 8 stops.
            count = Math.Max(0, Math.Min(count, MaxHandleCount));
            for (int i = 0; i < count && i < positions.Length && i < colors.Length; i++)
            {
                handles.Add(new GradientHandle() { Position = positions[i], Color = colors[i] });
            }
            // The first stop given is selected, and SelectChanged is raised even when nothing was
            // loaded.
            selectIndex = (handles.Count > 0) ? 0 : -1;
            InvalidateVisual();
            SelectChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Returns the stops in order of position, in new arrays of 10.
        /// </summary>
        public void GetGradient(ref int count, ref byte[] positions, ref Color[] colors)
        {
            // Array entries past count keep their default values; only the first count are
            // meaningful.
            List<GradientHandle> sorted = handles.OrderBy(h => h.Position).ToList();
            count = sorted.Count;
            positions = new byte[MaxHandleCount];
            colors = new Color[MaxHandleCount];
            for (int i = 0; i < sorted.Count; i++)
            {
                positions[i] = sorted[i].Position;
                colors[i] = sorted[i].Color;
            }
        }

        public int GetHandleCount()
        {
            return handles.Count;
        }

        public Color GetSelectedColor()
        {
            // With no stops, Black is returned.
            return (selectIndex != -1) ? handles[selectIndex].Color : Colors.Black;
        }

        public void SetSelectedColor(Color color)
        {
            if (selectIndex != -1)
            {
                handles[selectIndex].Color = color;
                InvalidateVisual();
            }
        }

        /// <summary>
        /// Adds a stop in the middle of the widest gap, in the colour the bar has there, and
        /// selects it.
        /// </summary>
        public void Append_GradientHandle()
        {
            // At 10 stops the call does nothing and raises no event.
            if (handles.Count >= MaxHandleCount)
            {
                return;
            }
            List<int> points = handles.Select(h => (int)h.Position).OrderBy(p => p).ToList();
            int from = 0;
            int to = -1;
            // The loop runs one past the last point so the gaps from 0 to the first stop and from
            // the last stop to 255 count too; to = -1 lets the first gap win even when it is zero
            // wide. Example: stops at 0, 100 and 255 give gaps of 0, 100, 155 and 0, so the new
            // stop goes to (100 + 255) / 2 = 177. On a tie the earlier gap is kept.
            for (int i = 0; i <= points.Count; i++)
            {
                int left = (i == 0) ? 0 : points[i - 1];
                int right = (i == points.Count) ? 255 : points[i];
                if (right - left > to - from)
                {
                    from = left;
                    to = right;
                }
            }
            byte position = (byte)((from + to) / 2);
            // The colour is read before the stop is added, so it is the bar's colour at that spot;
            // with no stops the new one lands at 127 in white.
            handles.Add(new GradientHandle() { Position = position, Color = ColorAt(position) });
            selectIndex = handles.Count - 1;
            InvalidateVisual();
            SelectChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Deletes the selected stop; the last one stays.
        /// </summary>
        public void Delete_GradientHandle()
        {
            if (handles.Count <= 1 || selectIndex == -1)
            {
                return;
            }
            handles.RemoveAt(selectIndex);
            // Removing the list's last entry moves the selection to the new last entry; otherwise
            // the next stop takes the removed one's index.
            selectIndex = Math.Min(selectIndex, handles.Count - 1);
            InvalidateVisual();
            SelectChanged?.Invoke(this, EventArgs.Empty);
        }

        private Color ColorAt(int position)
        {
            List<GradientHandle> sorted = handles.OrderBy(h => h.Position).ToList();
            if (sorted.Count == 0)
            {
                return Colors.White;
            }
            // Positions before the first stop or after the last take that stop's colour.
            if (position <= sorted[0].Position)
            {
                return sorted[0].Color;
            }
            for (int i = 1; i < sorted.Count; i++)
            {
                if (position <= sorted[i].Position)
                {
                    GradientHandle a = sorted[i - 1];
                    GradientHandle b = sorted[i];
                    // Linear interpolation, truncated per channel: a red stop at 0 and a blue stop
                    // at 100 give, at 25, t = 0.25 and the colour (191, 0, 63).
                    double t = (double)(position - a.Position) / Math.Max(1, b.Position - a.Position);
                    return Color.FromRgb((byte)(a.Color.R + (b.Color.R - a.Color.R) * t),
                        (byte)(a.Color.G + (b.Color.G - a.Color.G) * t),
                        (byte)(a.Color.B + (b.Color.B - a.Color.B) * t));
                }
            }
            return sorted[sorted.Count - 1].Color;
        }

        private double HandleX(GradientHandle handle)
        {
            return ActualWidth * handle.Position / 255.0;
        }

        protected override void OnRender(DrawingContext dc)
        {
            // The bar takes the height above the handle row, never less than zero.
            Rect bar = new Rect(0, 0, ActualWidth, Math.Max(0, ActualHeight - HandleHeight));
            // Transparent fill keeps the whole area clickable.
            dc.DrawRectangle(Brushes.Transparent, null, new Rect(0, 0, ActualWidth, ActualHeight));

            Brush barBrush = new SolidColorBrush(Colors.Gray);
            if (handles.Count == 1)
            {
                barBrush = new SolidColorBrush(handles[0].Color);
            }
            else if (handles.Count > 1)
            {
                GradientStopCollection stops = new GradientStopCollection();
                foreach (GradientHandle handle in handles.OrderBy(h => h.Position))
                {
                    // Offsets are position / 255, so 0 and 255 map to the bar's two ends.
                    stops.Add(new GradientStop(handle.Color, handle.Position / 255.0));
                }
                barBrush = new LinearGradientBrush(stops, new Point(0, 0), new Point(1, 0));
            }
            dc.DrawRectangle(barBrush, new Pen(Brushes.Gray, 1), bar);

            for (int i = 0; i < handles.Count; i++)
            {
                double x = HandleX(handles[i]);
                StreamGeometry geometry = new StreamGeometry();
                using (StreamGeometryContext context = geometry.Open())
                {
                    // The triangle's tip is on the bar's bottom edge at the stop's x, its base on
                    // the control's bottom edge.
                    context.BeginFigure(new Point(x, bar.Bottom), true, true);
                    context.LineTo(new Point(x + HandleHeight / 2, ActualHeight), true, false);
                    context.LineTo(new Point(x - HandleHeight / 2, ActualHeight), true, false);
                }
                Pen pen = (i == selectIndex) ? new Pen(new SolidColorBrush(Color.FromRgb(0x00, 0x7F, 0xFF)), 2) : new Pen(Brushes.Gray, 1);
                dc.DrawGeometry(new SolidColorBrush(handles[i].Color), pen, geometry);
            }
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            double x = e.GetPosition(this).X;
            int nearest = -1;
            for (int i = 0; i < handles.Count; i++)
            {
                // Only handles within HandleHeight / 2 pixels horizontally of the press count, and
                // the closest wins; at equal distance the earlier one in the list wins. The press
                // may be anywhere vertically, on the bar too.
                if (Math.Abs(HandleX(handles[i]) - x) <= HandleHeight / 2
                    && (nearest == -1 || Math.Abs(HandleX(handles[i]) - x) < Math.Abs(HandleX(handles[nearest]) - x)))
                {
                    nearest = i;
                }
            }
            if (nearest == -1)
            {
                return;
            }
            // Capture keeps move and release events coming here even when the pointer leaves the
            // control during a drag.
            CaptureMouse();
            e.Handled = true;
            // Pressing the already selected handle starts a drag without raising SelectChanged.
            if (nearest != selectIndex)
            {
                selectIndex = nearest;
                InvalidateVisual();
                SelectChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (IsMouseCaptured && selectIndex != -1 && ActualWidth > 0)
            {
                double x = e.GetPosition(this).X;
                // x becomes 0..255 by its fraction of the width, clamped at both ends; for example
                // x = 100 on a 200 wide control gives 127.5, which Math.Round makes 128.
                handles[selectIndex].Position = (byte)Math.Round(Math.Max(0, Math.Min(x / ActualWidth, 1)) * 255);
                InvalidateVisual();
            }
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
