using System;
using System.Windows;
using System.Windows.Media;
using SelviRen;

namespace VELMEVIK
{
    /// <summary>
    /// Battery icon filled by the remaining charge (0..100). Update_BattryRemain reads the keyboard
    /// and is called from worker threads, so the redraw is posted to the Dispatcher.
    /// </summary>
    public class BatteryInfo : FrameworkElement
    {
        /// <summary>
        /// -1 while no value has been read.
        /// </summary>
        private volatile int lastValue = -1;

        public void Update_BattryRemain()
        {
            int value = -1;
            KeyboardEntryR3 device = AppParam.Device as KeyboardEntryR3;
            if (device != null)
            {
                byte remain;
                if (device.R3_GetBatteryRemain(out remain, true) == LibParam.AppError.NoError)
                {
                    value = remain;
                }
            }
            lastValue = value;
            Dispatcher.BeginInvoke(new Action(() => InvalidateVisual()));
        }

        public int Get_LastValue()
        {
            return lastValue;
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            return new Size(Math.Min(36, availableSize.Width), Math.Min(16, availableSize.Height));
        }

        protected override void OnRender(DrawingContext dc)
        {
            bool dark = (AppParam.AppTheme == LibParam.AppTheme.Dark);
            Brush brush = new SolidColorBrush(dark ? Color.FromRgb(0xDA, 0xDA, 0xDA) : Color.FromRgb(0x67, 0x67, 0x67));
            double tip = 3;
            Rect body = new Rect(0.5, 0.5, Math.Max(0, ActualWidth - tip - 1), Math.Max(0, ActualHeight - 1));
            dc.DrawRoundedRectangle(null, new Pen(brush, 1), body, 2, 2);
            dc.DrawRectangle(brush, null, new Rect(body.Right, body.Top + body.Height / 4, tip, body.Height / 2));
            int value = lastValue;
            if (value > 0)
            {
                Rect fill = new Rect(body.Left + 2, body.Top + 2, Math.Max(0, body.Width - 4) * Math.Min(value, 100) / 100, Math.Max(0, body.Height - 4));
                dc.DrawRectangle(brush, null, fill);
            }
        }
    }
}
