/*
 * Holds a list of item strings, an optional image per item, a selected index and a draw style, and
 * turns them into a desired size in MeasureOverride, a picture in OnRender and a new selection on
 * a left click. Whether images is null decides the mode for all three of those methods, ahead of
 * drawStyle. The text form of Init clears images; the image form and Append_ImageSource create
 * them and leave drawStyle as it was. The selected index is never range-checked on the way in, so
 * the readers guard against an index outside the items or images.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SelviRen;

namespace VELMEVIK
{
    /// <summary>
    /// A switch of several items drawn in OnRender. Sellector shows the items side by side and a
    /// click picks the item under the pointer; Toggle shows a knob and a click moves to the next
    /// item; Eempty only draws the background. The image form of Init shows the image of the
    /// selected item and a click moves to the next item.
    /// A click raises SelectChanged; Init and SetSelectItem don't.
    /// </summary>
    public class CustomSwitch : Control
    {
        public enum DrawStyle
        {
            Sellector,
            Toggle,
            Eempty
        }

        public delegate void SelectChangedHandler(object sender, EventArgs e);
        public event SelectChangedHandler SelectChanged;

        /// <summary>
        /// Starting with an empty array lets a click before Init return early and lets OnRender
        /// loop over nothing.
        /// </summary>
        private string[] items = new string[0];
        /// <summary>
        /// Null means text drawing; any array, even all null entries, puts measure, click and
        /// render into image mode.
        /// </summary>
        private ImageSource[] images = null;
        private int selectItem = 0;
        private DrawStyle drawStyle = DrawStyle.Eempty;

        public void Init(string[] menus, int select, DrawStyle style)
        {
            this.items = menus;
            // Dropping the images lets a text Init after an image Init go back to drawing by
            // style.
            this.images = null;
            this.drawStyle = style;
            this.selectItem = select;
            // The desired size depends on style and item count, so layout has to run again.
            InvalidateMeasure();
            InvalidateVisual();
        }

        /// <summary>
        /// images are paths under Resource/ (for example "APC/click-1@2x.png"); "" means no image.
        /// </summary>
        public void Init(string[] menus, string[] images, int select)
        {
            this.items = menus;
            // The array follows the length of images, not menus; an entry given as "" stays null
            // and draws nothing.
            this.images = new ImageSource[images.Length];
            for (int i = 0; i < images.Length; i++)
            {
                if (images[i] != "")
                {
                    this.images[i] = new BitmapImage(new Uri("pack://application:,,,/OBRARIX Software;component/Resource/" + images[i], UriKind.Absolute));
                }
            }
            this.selectItem = select;
            InvalidateMeasure();
            InvalidateVisual();
        }

        /// <summary>
        /// Replaces the image of each item given; a null entry keeps that item's image.
        /// </summary>
        public void Append_ImageSource(ImageSource[] sources)
        {
            if (this.images == null)
            {
                // Creating the array here switches a text-mode switch into image mode, with one
                // empty slot per item.
                this.images = new ImageSource[this.items.Length];
            }
            // Sources past the end of the image array are ignored, as are null entries.
            for (int i = 0; i < sources.Length && i < this.images.Length; i++)
            {
                if (sources[i] != null)
                {
                    this.images[i] = sources[i];
                }
            }
            InvalidateVisual();
        }

        public int GetSelectItem()
        {
            return this.selectItem;
        }

        public string GetSelectItemText()
        {
            // An index of -1, or one left over after an Init with fewer items, gives "".
            return (0 <= this.selectItem && this.selectItem < this.items.Length) ? this.items[this.selectItem] : "";
        }

        public void SetSelectItem(int select)
        {
            this.selectItem = select;
            InvalidateVisual();
        }

        protected override Size MeasureOverride(Size constraint)
        {
            // Width and Height set by the callers win over this size.
            if (this.images != null || this.drawStyle == DrawStyle.Eempty)
            {
                return new Size(0, 0);
            }
            // Three Sellector items ask for 252 by 24, cut down to the space offered; a Toggle
            // always asks for 48 wide.
            double width = (this.drawStyle == DrawStyle.Toggle) ? 48 : 84 * this.items.Length;
            return new Size(Math.Min(width, constraint.Width), Math.Min(24, constraint.Height));
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            if (this.items.Length == 0)
            {
                return;
            }

            int select;
            if (this.images == null && this.drawStyle == DrawStyle.Sellector)
            {
                // The item is the pointer's share of the width: at X = 100 of 252 with three
                // items, 100 * 3 / 252 = 1.19 gives item 1. A click on the right edge gives 3,
                // which the clamp brings back to 2.
                select = (int)(e.GetPosition(this).X * this.items.Length / this.ActualWidth);
                select = Math.Max(0, Math.Min(select, this.items.Length - 1));
            }
            else
            {
                // Wraps round: with three items, 2 moves to 0; with one item, 0 stays 0 and
                // nothing is raised.
                select = (this.selectItem + 1) % this.items.Length;
            }

            // A click on the item already selected changes nothing and raises no event.
            if (select != this.selectItem)
            {
                this.selectItem = select;
                InvalidateVisual();
                SelectChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        protected override void OnRender(DrawingContext dc)
        {
            // The theme is read on every render, so a theme change shows at the next redraw.
            bool dark = (AppParam.AppTheme == LibParam.AppTheme.Dark);
            Brush backBrush = new SolidColorBrush(dark ? Color.FromRgb(0x2A, 0x2A, 0x2A) : Color.FromRgb(0xE0, 0xE0, 0xE0));
            Brush selectBrush = new SolidColorBrush(Color.FromRgb(0x00, 0x7F, 0xFF));
            Brush textBrush = new SolidColorBrush(dark ? Color.FromRgb(0xDA, 0xDA, 0xDA) : Color.FromRgb(0x67, 0x67, 0x67));
            Rect rc = new Rect(0, 0, this.ActualWidth, this.ActualHeight);
            // Half the height makes both ends of each rounded rectangle a full semicircle.
            double radius = rc.Height / 2;

            if (this.images != null)
            {
                // Transparent fill keeps the whole area clickable when the item has no image.
                dc.DrawRectangle(Brushes.Transparent, null, rc);
                if (0 <= this.selectItem && this.selectItem < this.images.Length && this.images[this.selectItem] != null)
                {
                    dc.DrawImage(this.images[this.selectItem], rc);
                }
                return;
            }

            dc.DrawRoundedRectangle(backBrush, null, rc, radius, radius);

            if (this.drawStyle == DrawStyle.Toggle)
            {
                // The knob position divides by the item count less one, so fewer than two items
                // draws only the track.
                if (this.items.Length < 2)
                {
                    return;
                }
                if (this.selectItem != 0)
                {
                    dc.DrawRoundedRectangle(selectBrush, null, rc, radius, radius);
                }
                // With 48 by 24 and two items, the knob centre is 12 for item 0 and 12 + 24 = 36
                // for item 1, with radius 9.
                double knobX = radius + (rc.Width - rc.Height) * this.selectItem / (this.items.Length - 1);
                dc.DrawEllipse(Brushes.White, null, new Point(knobX, radius), radius - 3, radius - 3);
            }
            else if (this.drawStyle == DrawStyle.Sellector)
            {
                // Max keeps the division away from zero when there are no items; the loop then
                // draws nothing.
                double itemWidth = rc.Width / Math.Max(1, this.items.Length);
                double pixelsPerDip = VisualTreeHelper.GetDpi(this).PixelsPerDip;
                for (int i = 0; i < this.items.Length; i++)
                {
                    Rect rcItem = new Rect(itemWidth * i, 0, itemWidth, rc.Height);
                    if (i == this.selectItem)
                    {
                        dc.DrawRoundedRectangle(selectBrush, null, rcItem, radius, radius);
                    }
                    FormattedText text = new FormattedText(this.items[i] ?? "", CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                        new Typeface("Segoe UI"), 12, (i == this.selectItem) ? Brushes.White : textBrush, pixelsPerDip);
                    // Each label is kept to one line in its own slot, trimmed with an ellipsis and
                    // centred across the slot.
                    text.MaxTextWidth = Math.Max(1, rcItem.Width);
                    text.MaxLineCount = 1;
                    text.Trimming = TextTrimming.CharacterEllipsis;
                    text.TextAlignment = TextAlignment.Center;
                    dc.DrawText(text, new Point(rcItem.Left, (rc.Height - text.Height) / 2));
                }
            }
        }
    }
}
