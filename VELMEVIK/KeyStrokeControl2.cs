using System;
using System.Windows;
using System.Windows.Media;
using SelviRen;

namespace VELMEVIK
{
    /// <summary>
    /// Meter of how far the scanned key is pressed. The key polling thread calls UpdateStroke and
    /// SetLevel, so the redraw is posted to the Dispatcher (without waiting, since the UI thread
    /// joins that thread).
    /// </summary>
    public class KeyStrokeControl2 : FrameworkElement
    {
        private volatile int level = 0;
        private volatile int maximum = 0;

        /// <summary>
        /// Shows level out of maximum; a maximum of 0 shows an empty meter.
        /// </summary>
        public void SetLevel(int level, int maximum)
        {
            if (this.level == level && this.maximum == maximum)
            {
                return;
            }
            this.level = level;
            this.maximum = maximum;
            Dispatcher.BeginInvoke(new Action(() => InvalidateVisual()));
        }

        /// <summary>
        /// The raw reading between the key's Minimum and Maximum is the stroke.
        /// </summary>
        public void UpdateStroke(KeyboardEntryR3.R3_KeyStatus keyStatus)
        {
            SetLevel(keyStatus.RawData - keyStatus.Minimum, keyStatus.Maximum - keyStatus.Minimum);
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            return new Size(0, Math.Min(12, availableSize.Height));
        }

        protected override void OnRender(DrawingContext dc)
        {
            bool dark = (AppParam.AppTheme == LibParam.AppTheme.Dark);
            Rect rc = new Rect(0, 0, ActualWidth, ActualHeight);
            dc.DrawRectangle(new SolidColorBrush(dark ? Color.FromRgb(0x2A, 0x2A, 0x2A) : Color.FromRgb(0xE0, 0xE0, 0xE0)), null, rc);
            int max = maximum;
            if (max > 0)
            {
                double ratio = Math.Max(0, Math.Min((double)level / max, 1));
                dc.DrawRectangle(new SolidColorBrush(Color.FromRgb(0x00, 0x7F, 0xFF)), null, new Rect(0, 0, rc.Width * ratio, rc.Height));
            }
        }
    }
}
