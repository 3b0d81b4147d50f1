/*
 * Draws the overlays of a keyboard view: key labels, actuation-point (APC) colours and markers, or
 * a usage heat map, using the keyboard entry held in AppParam.Device. OnRender does nothing unless
 * that device is a KeyboardEntryR3 and is enabled. It first writes each button's keymap label,
 * then lets the main window's device view try its own crop drawing. Only when that returns false
 * does it draw either the APC layer or the heat map, chosen by AppParam.FunctionTabSelect. The
 * helper methods turn key rectangles into shapes (CreateEnterKeyGeometry, CenterRect), place text
 * (DrawKeytopText, DrawKeytopIndexText) and map counts to colours (to_argb).
 */
namespace VELMEVIK
{
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    public class KeyboardIllumination : Control
    {
        /// <summary>
        /// Bit flags that DrawKeytopText tests with &amp;, combined by callers with |: horizontal
        /// alignment in the low bits, vertical placement in the next group, weight in the high
        /// bits. Normal is zero, so OR-ing it in changes nothing and plain text comes out SemiBold.
        /// Top is never tested; text falls to top placement whenever neither VCenter nor Bottom is
        /// set.
        /// </summary>
        public enum DTFormat
        {
            Left = 0x00000001,
            Center = 0x00000002,
            Right = 0x00000004,
            Top = 0x00000010,
            VCenter = 0x00000020,
            Bottom = 0x00000040,
            Normal = 0x00000000,
            Light = 0x00001000,
            Bold = 0x00002000
        }

        /// <summary>
        /// Overriding the default style key makes WPF look up a style keyed by this type rather
        /// than inheriting Control's style.
        /// </summary>
        static KeyboardIllumination()
        {

            DefaultStyleKeyProperty.OverrideMetadata(typeof(KeyboardIllumination), new FrameworkPropertyMetadata(typeof(KeyboardIllumination)));
        }

        /// <summary>
        /// Maps value within [minimum, maximum] onto a blue-green-red scale at alpha 127. ratio
        /// runs from 0 to 2: below 1 blue fades into green, above 1 green fades into red, and g
        /// takes whatever b and r leave so the three sum to about 255. Example: minimum 10, maximum
        /// 30, value 15 gives ratio 0.5, b = 127, r = 0, g = 128; value 20 gives pure green; value
        /// 30 gives pure red.
        /// </summary>
        Color to_argb(double minimum, double maximum, double value)
        {

            double ratio = 2 * (value - minimum) / (maximum - minimum);
            byte b = (byte)Math.Max(0, 255 * (1 - ratio));
            byte r = (byte)Math.Max(0, 255 * (ratio - 1));
            byte g = (byte)(255 - b - r);
            return Color.FromArgb(127, r, g, b);
        }

        /// <summary>
        /// Builds the outline of a two-rectangle key, such as an L-shaped Enter key, from
        /// enterKeyRects[0] (upper part) and enterKeyRects[1] (lower part). It fills the inner
        /// corner and then rounds it concavely.
        /// </summary>
        public void CreateEnterKeyGeometry(out Geometry clipGeometry, Rect[] enterKeyRects, int radius)
        {

            // calc geometry
            Rect rc1 = enterKeyRects[0];
            // Rect is a struct, so rc1 and rc2 are copies and the caller's array is not changed.
            clipGeometry = new RectangleGeometry(rc1, radius, radius);

            Rect rc2 = enterKeyRects[1];
            // The height must be computed before Y is moved. rc2.Bottom is read while Y is still
            // the original value, so the stretched rect keeps its bottom and reaches up to rc1's
            // top. Setting Y first would shift Bottom too.
            rc2.Height = rc2.Bottom - rc1.Top;
            rc2.Y = rc1.Y;
            Geometry rgn = new RectangleGeometry(rc2, radius, radius);
            clipGeometry = new CombinedGeometry(GeometryCombineMode.Union, clipGeometry, rgn);

            // A 2*radius square, not rounded, centred where rc1's bottom edge meets rc2's left
            // edge. It squares off the two rounded corners that would otherwise leave a notch
            // there. With radius 4 it is 8 by 8.
            Rect rc3 = new Rect(rc2.X - radius, rc1.Bottom - radius, radius * 2, radius * 2);
            rgn = new RectangleGeometry(rc3);
            clipGeometry = new CombinedGeometry(GeometryCombineMode.Union, clipGeometry, rgn);

            // A 2*radius square with corner radius equal to radius is a circle centred radius
            // below and radius left of that corner. Excluding it cuts a concave fillet out of the
            // lower-left quarter of rc3.
            Rect rc4 = new Rect(rc3.X - radius, rc1.Bottom, radius * 2, radius * 2);
            rgn = new RectangleGeometry(rc4, radius, radius);
            clipGeometry = new CombinedGeometry(GeometryCombineMode.Exclude, clipGeometry, rgn);
        }

        /// <summary>
        /// The text box starts 4 right and 2 down from the keytop's top-left corner and stretches
        /// to the frame's right and bottom edges. Wrapping and clipping are limited to that box.
        /// Weight: Light wins over Bold, and neither gives SemiBold. Alignment: Center wins, then
        /// Left, then Right, defaulting to Left.
        /// </summary>
        void DrawKeytopText(DrawingContext dc, string text, Rect rcFrame, Rect rcKeyttop, double size, Color color, DTFormat format)
        {
            Rect rcBounds;
            // The 30 passed here is replaced by SetFontSize(size) below. The brush is likewise
            // replaced by SetForegroundBrush.
            System.Windows.Media.FormattedText formattedText = new FormattedText(text, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface("SegoeUI"), 30, System.Windows.Media.Brushes.Black);
            rcBounds = rcKeyttop;
            rcBounds.Offset(4, 2);
            rcBounds.Width = rcFrame.Right - rcBounds.Left;
            rcBounds.Height = rcFrame.Bottom - rcBounds.Top;
            formattedText.MaxTextWidth = rcBounds.Width;
            formattedText.MaxTextHeight = rcBounds.Height;
            formattedText.SetForegroundBrush(new SolidColorBrush(color));
            formattedText.SetFontStyle(FontStyles.Normal);
            formattedText.SetFontSize(size);
            formattedText.SetFontWeight((format & DTFormat.Light) != 0 ? FontWeights.Normal : ((format & DTFormat.Bold) != 0 ? FontWeights.Bold : FontWeights.SemiBold));
            formattedText.SetFontFamily("SegoeUI");
            formattedText.TextAlignment = (format & DTFormat.Center) != 0 ? TextAlignment.Center : ((format & DTFormat.Left) != 0 ? TextAlignment.Left : ((format & DTFormat.Right) != 0 ? TextAlignment.Right : TextAlignment.Left));

            // Vertical placement priority is VCenter, then Bottom, then top.
            if ((format & DTFormat.VCenter) != 0)
            {
                // VCenter restarts from the keytop with no 2-pixel drop and centres on the
                // keytop's own height. formattedText.Height is measured with the MaxTextWidth set
                // above. Example: keytop Top 100, Height 40, text height 14 gives Y = 100 + 20 - 7
                // = 113.
                rcBounds = rcKeyttop;
                rcBounds.Offset(4, 0);
                rcBounds.Width -= 4;
                rcBounds.Y = rcBounds.Top + (rcBounds.Height / 2) - (formattedText.Height / 2);
                rcBounds.Width = rcFrame.Right - rcBounds.Left;
                rcBounds.Height = rcFrame.Bottom - rcBounds.Top;
                dc.DrawText(formattedText, new Point(rcBounds.Left, rcBounds.Top));
            }
            else if ((format & DTFormat.Bottom) != 0)
            {
                // Aligns the last line of text with rcBounds.Bottom, which equals rcFrame.Bottom.
                dc.DrawText(formattedText, new Point(rcBounds.Left, rcBounds.Bottom - formattedText.Height));
            }
            else
            {
                dc.DrawText(formattedText, new Point(rcBounds.Left, rcBounds.Top));
            }
        }

        // rectのレンジを width, height で中央に収める
        void CenterRect(ref Rect rc, int width, int height)
        {
            // width and height are ints, so width / 2 truncates while rc.Width / 2 does not.
            // Example: X 100, Width 50, width 34 gives X = 100 + 25 - 17 = 108.
            rc.X = rc.X + rc.Width / 2 - width / 2;
            rc.Width = width;
            rc.Y = rc.Y + rc.Height / 2 - height / 2;
            rc.Height = height;
        }

        /// <summary>
        /// Draws a small number, such as a user preset index, in the bottom-right of a 34 by 32 box
        /// centred on the key. With no keytop rects or more than two, the box is centred on
        /// Frame[0].
        /// </summary>
        public void DrawKeytopIndexText(DrawingContext dc, SelviRen.KeytopEntry keytop, System.Windows.Media.Color color,string text)
        {
            var rc = keytop.Frame[0];
            if (keytop.Keytop.Length == 1)
            {
                rc = keytop.Keytop[0];
            }
            else if (keytop.Keytop.Length == 2)
            {
                rc = keytop.Keytop[1];
                rc.Y = keytop.Keytop[0].Top;
                rc.Height = keytop.Keytop[1].Bottom - rc.Top;
            }
            CenterRect(ref rc, 34, 32);

            // The same rect is passed as frame and keytop, so the text box is the centred box
            // shifted 4 right and 2 down, with no extra room.
            DrawKeytopText(dc, text, rc, rc, 11, color, DTFormat.Right | DTFormat.Bottom);
        }

        /// <summary>
        /// Key labels are drawn before the crop check, so they appear even when the device view
        /// takes over the rest of the drawing.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            var rf = AppParam.Device as SelviRen.KeyboardEntryR3;
            if (rf == null || !rf.IsEnable())
            {
                return;
            }

            uint heatMap;
            uint maximumHeatMap = 0;
            uint minimumHeatMap = 0xffffffff;
            // One colour per user-custom preset, indexed 0..15 to match User01..16.
            var argb = new Color[16];

            for (int i = 0; i < 16; ++i)
            {
                SelviRen.KeyboardEntryR3.R3_ApcUserCustomParam custom;
                rf.R3_GetApcUserCustomSetting(i, out custom);
                argb[i] = ApcLevelControl.APCStrokeToRGB((ushort)custom.ActuationPoint);
            }

            Color keytopTextColor;

            // Picks the label colour from the keytop colour and, for Black keytops, the keyboard
            // series and X1 generation. Any keytop colour not listed gets RGB 20, 20, 20.
            if (rf.keyboardKeytopColor == SelviRen.KeyboardEntryR3.ColorsRF.Black)
            {
                if (rf.KeyboardSeries == SelviRen.KeyboardEntryR3.R3_KeyboardSeries.X1)
                {
                    if (rf.keyboardGx1Generation == SelviRen.KeyboardEntryR3.R3_KeyboardGx1Generation.GX1)
                    {
                        keytopTextColor = System.Windows.Media.Color.FromRgb(0xDF, 0xDF, 0xDF); //DF
                    }
                    else
                    {
                        keytopTextColor = System.Windows.Media.Color.FromRgb(0x89, 0x89, 0x89); //89
                    }
                }
                else if (rf.KeyboardSeries == SelviRen.KeyboardEntryR3.R3_KeyboardSeries.R3)
                {
                    keytopTextColor = System.Windows.Media.Color.FromRgb(158, 158, 158);
                }
                else if (rf.KeyboardSeries == SelviRen.KeyboardEntryR3.R3_KeyboardSeries.R3S || rf.KeyboardSeries == SelviRen.KeyboardEntryR3.R3_KeyboardSeries.R4)
                {
                    keytopTextColor = System.Windows.Media.Color.FromRgb(0, 0, 0);
                }
                else
                {
                    keytopTextColor = System.Windows.Media.Color.FromRgb(125, 125, 125);
                }
            }
            else if (rf.keyboardKeytopColor == SelviRen.KeyboardEntryR3.ColorsRF.White)
            {
                if (rf.KeyboardSeries == SelviRen.KeyboardEntryR3.R3_KeyboardSeries.R3S || rf.KeyboardSeries == SelviRen.KeyboardEntryR3.R3_KeyboardSeries.R4)
                {
                    keytopTextColor = System.Windows.Media.Color.FromRgb(0, 0, 0);
                }
                else
                {
                    keytopTextColor = System.Windows.Media.Color.FromRgb(60, 60, 60);
                }
            }
            else if (rf.keyboardKeytopColor == SelviRen.KeyboardEntryR3.ColorsRF.Ivory)
            {
                keytopTextColor = System.Windows.Media.Color.FromRgb(0, 0, 0);
            }
            else if (rf.keyboardKeytopColor == SelviRen.KeyboardEntryR3.ColorsRF.BlueGray)
            {
                keytopTextColor = System.Windows.Media.Color.FromRgb(144, 144, 171);
            }
            else if (rf.keyboardKeytopColor == SelviRen.KeyboardEntryR3.ColorsRF.Brown ||
                     rf.keyboardKeytopColor == SelviRen.KeyboardEntryR3.ColorsRF.CollaboCU)
            {
                keytopTextColor = System.Windows.Media.Color.FromRgb(0, 0, 0);
            }
            else if (rf.keyboardKeytopColor == SelviRen.KeyboardEntryR3.ColorsRF.CollaboCSB)
            {
                keytopTextColor = System.Windows.Media.Color.FromRgb(20, 20, 20);
            }
            else if (rf.keyboardKeytopColor == SelviRen.KeyboardEntryR3.ColorsRF.CollaboCM)
            {
                keytopTextColor = System.Windows.Media.Color.FromRgb(255, 255, 255);
            }
            else if (rf.keyboardKeytopColor == SelviRen.KeyboardEntryR3.ColorsRF.CollaboCNT)
            {
                keytopTextColor = System.Windows.Media.Color.FromRgb(20, 20, 20);
            }
            else if (rf.keyboardKeytopColor == SelviRen.KeyboardEntryR3.ColorsRF.CollaboCLD)
            {
                keytopTextColor = System.Windows.Media.Color.FromRgb(255, 255, 255);
            }
            else
            {
                keytopTextColor = System.Windows.Media.Color.FromRgb(20, 20, 20);

            }

            for (int i = 0; i < rf.KeytopList.Count(); ++i)
            {
                // Labels are drawn only for buttons, only while status is enabled, and not in
                // Image keymap mode.
                if (rf.KeytopList[i].Type == SelviRen.LibParam.KeytopEntryType.Button && rf.isStatusEnable && AppParam.keymapDispMode != AppParam.KeymapMode.Image)
                {
                    int key;

                    // Surface A reads the A-surface tables.
                    if (AppParam.keymapDispSurface == AppParam.KeymapSurface.A_Surface)
                    {
                        // The getters are passed Code minus one. The Normal table is read first.
                        // Only when it returns something other than 4096 and the Function side is
                        // shown is the value replaced by the Function table entry.
                        rf.R3_GetKeyCode(SelviRen.KeyboardEntryR3.R3_KeymapSide.A_Normal, rf.KeytopList[i].Code - 1, out key);
                        if (key != 4096 && AppParam.keymapDispSide == AppParam.KeymapSide.Function)
                        {
                            rf.R3_GetKeyCode(SelviRen.KeyboardEntryR3.R3_KeymapSide.A_Function, rf.KeytopList[i].Code - 1, out key);
                        }
                    }
                    else if (AppParam.keymapDispSurface == AppParam.KeymapSurface.B_Surface)
                    {
                        rf.R3_GetKeyCode(SelviRen.KeyboardEntryR3.R3_KeymapSide.B_Normal, rf.KeytopList[i].Code - 1, out key);
                        if (key != 4096 && AppParam.keymapDispSide == AppParam.KeymapSide.Function)
                        {
                            rf.R3_GetKeyCode(SelviRen.KeyboardEntryR3.R3_KeymapSide.B_Function, rf.KeytopList[i].Code - 1, out key);
                        }
                    }
                    else if (AppParam.keymapDispSurface == AppParam.KeymapSurface.C_Surface)
                    {
                        rf.R3_GetKeyCode(SelviRen.KeyboardEntryR3.R3_KeymapSide.C_Normal, rf.KeytopList[i].Code - 1, out key);
                        if (key != 4096 && AppParam.keymapDispSide == AppParam.KeymapSide.Function)
                        {
                            rf.R3_GetKeyCode(SelviRen.KeyboardEntryR3.R3_KeymapSide.C_Function, rf.KeytopList[i].Code - 1, out key);
                        }
                    }
                    else if (AppParam.keymapDispSurface == AppParam.KeymapSurface.D_Surface)
                    {
                        rf.R3_GetKeyCode(SelviRen.KeyboardEntryR3.R3_KeymapSide.D_Normal, rf.KeytopList[i].Code - 1, out key);
                        if (key != 4096 && AppParam.keymapDispSide == AppParam.KeymapSide.Function)
                        {
                            rf.R3_GetKeyCode(SelviRen.KeyboardEntryR3.R3_KeymapSide.D_Function, rf.KeytopList[i].Code - 1, out key);
                        }
                    }
                    else
                    {
                        // An unrecognised surface leaves key at 0, which the check below treats as
                        // nothing to draw.
                        key = 0;
                    }

                    if (key != 0)
                    {
                        string text = KeyMap.usage2text((ushort)key);
                        bool drawTop = KeyMap.isDrawTop((ushort)key);

                        // Labels use size 10 and left alignment. KeyMap.isDrawTop decides between
                        // top placement and vertical centring.
                        DrawKeytopText(dc, text, rf.KeytopList[i].Frame[0], rf.KeytopList[i].Keytop[0], 10, keytopTextColor, DTFormat.Left | (drawTop ? DTFormat.Top : DTFormat.VCenter) | DTFormat.Normal);
                    }
                }
            }

            var mw = (MainWindow)Application.Current.MainWindow;
            // Only when there is no main window, or its device view's ApplyCropDraw returns false,
            // does this method draw the APC or heat-map layer.
            if (mw == null || !mw.device_view.ApplyCropDraw(this, dc))
            {
                // Apc
                if (AppParam.FunctionTabSelect == SelviRen.LibParam.FunctionTab.FUNCTION_APC)
                {
                    // Get Keymap combo select readOnlyIndex
                    int curKeyIndex = (AppParam.KeyDrawMode == SelviRen.LibParam.KeyDrawFrom.APC1) ? 0 :
                                      (AppParam.KeyDrawMode == SelviRen.LibParam.KeyDrawFrom.APC2) ? 1 :
                                      (AppParam.KeyDrawMode == SelviRen.LibParam.KeyDrawFrom.APC3) ? 2 :
                                      (AppParam.KeyDrawMode == SelviRen.LibParam.KeyDrawFrom.APC4) ? 3 : -1;

                    Brush mashAssistBrush = new SolidColorBrush(AppParam.ColorButtonApcDyncamic);
                    Brush holdSwapBrush = new SolidColorBrush(AppParam.ColorButtonApcHoldSwap);

                    for (int i = 0; i < rf.KeytopList.Count(); ++i)
                    {
                        if (rf.KeytopList[i].Type == SelviRen.LibParam.KeytopEntryType.Button)
                        {
                            Color color;
                            bool pen = false;
                            // Each button's fill colour is chosen from its APC level at alpha 127,
                            // so the key image shows through. None and unknown levels get
                            // ColorButtonClear, which later skips the fill entirely.
                            SelviRen.LibParam.ApcLevel apc = (curKeyIndex == -1) ? rf.ApcLevel : rf.KeytopList[i].ApcLevel[curKeyIndex];

                            switch (apc)
                            {
                                case SelviRen.LibParam.ApcLevel.Level1:
                                    color = AppParam.ColorButtonApcLevel1;
                                    color.A = 127;
                                    break;

                                case SelviRen.LibParam.ApcLevel.Level2:
                                    color = AppParam.ColorButtonApcLevel2;
                                    color.A = 127;
                                    break;

                                case SelviRen.LibParam.ApcLevel.Level3:
                                    color = AppParam.ColorButtonApcLevel3;
                                    color.A = 127;
                                    break;

                                case SelviRen.LibParam.ApcLevel.Level4:
                                    color = AppParam.ColorButtonApcLevel4;
                                    color.A = 127;
                                    break;

                                case SelviRen.LibParam.ApcLevel.User01: //10:
                                case SelviRen.LibParam.ApcLevel.User02: //11:
                                case SelviRen.LibParam.ApcLevel.User03: //12:
                                case SelviRen.LibParam.ApcLevel.User04: //13:
                                case SelviRen.LibParam.ApcLevel.User05: //14:
                                case SelviRen.LibParam.ApcLevel.User06: //15:
                                case SelviRen.LibParam.ApcLevel.User07: //16:
                                case SelviRen.LibParam.ApcLevel.User08: //17:
                                case SelviRen.LibParam.ApcLevel.User09: //18:
                                case SelviRen.LibParam.ApcLevel.User10: //19:
                                case SelviRen.LibParam.ApcLevel.User11: //20:
                                case SelviRen.LibParam.ApcLevel.User12: //21:
                                case SelviRen.LibParam.ApcLevel.User13: //22:
                                case SelviRen.LibParam.ApcLevel.User14: //23:
                                case SelviRen.LibParam.ApcLevel.User15: //24:
                                case SelviRen.LibParam.ApcLevel.User16: //25:
                                    {
                                        // User presets set pen, which later adds the outline,
                                        // gradient and index number.
                                        pen = true;
                                        color = argb[apc - SelviRen.LibParam.ApcLevel.User01];
                                        color.A = 127;
                                    }
                                    break;

                                case SelviRen.LibParam.ApcLevel.None:
                                default:
                                    color = AppParam.ColorButtonClear;
                                    break;
                            }

                            // select item
                            if (rf.KeytopList[i].Select && AppParam.PaintColor.color != AppParam.ColorButtonApcDyncamicSet && AppParam.PaintColor.color != AppParam.ColorButtonApcDyncamicClear && AppParam.PaintColor.color != AppParam.ColorButtonApcHoldSwapSet && AppParam.PaintColor.color != AppParam.ColorButtonApcHoldSwapClear)
                            {
                                pen = AppParam.PaintColor.mode == AppParam.PaintIllumiPen.Custom;
                                color = AppParam.PaintColor.color;
                                color.A = 127;
                            }

                            if (color != AppParam.ColorButtonClear)
                            {

                                Brush brush = new SolidColorBrush(color);
                                Pen dPen = null;
                                if (pen)
                                {
                                    // Only on keyboards that support user custom APC without
                                    // 3rd-generation APC: a 1-pixel outline in the same colour,
                                    // and a gradient from black to the colour. The gradient's end
                                    // x is 24 divided by the keytop width, so it spans about 24
                                    // pixels of the key's relative box. It is rotated 45 degrees
                                    // about the keytop's top-left.
                                    if (rf.keyboardSupport_ApcUserCustom && !rf.keyboardSupport_3rdGenAPC)
                                    {
                                        dPen = new Pen(new SolidColorBrush(color), 1);

                                        brush = new LinearGradientBrush
                                        {
                                            StartPoint = new Point(0, 0),
                                            EndPoint = new Point(24d / rf.KeytopList[i].Keytop[0].Width, 0),
                                            GradientStops = {
                                 new GradientStop(Colors.Black, 0.1),
                                 new GradientStop(color, 0.6)},
                                            Transform = new RotateTransform(45, rf.KeytopList[i].Keytop[0].Left, rf.KeytopList[i].Keytop[0].Top)

                                        };
                                    }

                                    // A selected key uses the paint index if one is set (not -1).
                                    // Otherwise it uses the key's own preset offset from User01.
                                    // The label is index + 1, so offset 0 shows "1".
                                    int index = rf.KeytopList[i].Select && AppParam.PaintColor.index != -1 ?
                                                AppParam.PaintColor.index : apc - SelviRen.LibParam.ApcLevel.User01;

                                    if (index != -1)
                                    {
                                        string text = string.Format("{0}", index + 1);
                                        // White digits on Black, Gray and BlueGray keytops; black
                                        // digits on all others.
                                        Color c = rf.keyboardKeytopColor == SelviRen.KeyboardEntryR3.ColorsRF.Black ||
                                                  rf.keyboardKeytopColor == SelviRen.KeyboardEntryR3.ColorsRF.Gray ||
                                                  rf.keyboardKeytopColor == SelviRen.KeyboardEntryR3.ColorsRF.BlueGray ?
                                                  Colors.White : Colors.Black;
                                        // The number is drawn before the fill, so the
                                        // half-transparent fill lies over it.
                                        DrawKeytopIndexText(dc, rf.KeytopList[i], c, text);
                                    }
                                }

                                // Keys with one keytop rect get a rounded rectangle. Keys with two
                                // get the Enter-key shape. Any other count gets no fill.
                                if (rf.KeytopList[i].Keytop.Length == 1)
                                {
                                    Rect rc = rf.KeytopList[i].Keytop[0];

                                    dc.DrawRoundedRectangle(brush, dPen, rc, 4, 4);

                                }
                                else if (rf.KeytopList[i].Keytop.Length == 2)
                                {
                                    Geometry clipGeometry;
                                    CreateEnterKeyGeometry(out clipGeometry, rf.KeytopList[i].Keytop, 4);
                                    dc.DrawGeometry(brush, dPen, clipGeometry);
                                }
                            }
                            // While a marker tool is active, a selected key previews the result.
                            // Set draws the marker. Clear draws nothing, hiding any stored marker
                            // on that key.
                            if (rf.KeytopList[i].Select &&
                                (AppParam.PaintColor.color == AppParam.ColorButtonApcDyncamicSet ||
                                 AppParam.PaintColor.color == AppParam.ColorButtonApcDyncamicClear))
                            {
                                if (AppParam.PaintColor.color == AppParam.ColorButtonApcDyncamicSet)
                                {
                                    // A radius-4 dot centred 6 pixels in from the keytop's
                                    // top-right corner.
                                    Point pt = new Point(rf.KeytopList[i].Keytop[0].Right - 6, rf.KeytopList[i].Keytop[0].Top + 6);
                                    dc.DrawEllipse(mashAssistBrush, null, pt, 4, 4);
                                }
                            }
                            else if (rf.KeytopList[i].Select &&
                                     (AppParam.PaintColor.color == AppParam.ColorButtonApcHoldSwapSet ||
                                      AppParam.PaintColor.color == AppParam.ColorButtonApcHoldSwapClear))
                            {
                                if (AppParam.PaintColor.color == AppParam.ColorButtonApcHoldSwapSet)
                                {
                                    // The hold-swap preview star is drawn bold; the stored-state
                                    // star below is not.
                                    Point pt = new Point(rf.KeytopList[i].Keytop[0].Right - 10, rf.KeytopList[i].Keytop[0].Top + 0);
                                    var formattedText = new FormattedText("★", System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface("SegoeUI"), 12, holdSwapBrush);
                                    formattedText.SetFontWeight(FontWeights.Bold);
                                    dc.DrawText(formattedText, pt);
                                }
                            }
                            else if (!rf.KeytopList[i].Select || color.R != 0 || color.G != 0 || color.B != 0)
                            {
                                if (curKeyIndex != -1 && rf.KeytopList[i].MashAssist[curKeyIndex])
                                {
                                    Point pt = new Point(rf.KeytopList[i].Keytop[0].Right - 6, rf.KeytopList[i].Keytop[0].Top + 6);
                                    dc.DrawEllipse(mashAssistBrush, null, pt, 4, 4);
                                }
                                else if (curKeyIndex != -1 && rf.KeytopList[i].HoldSwap[curKeyIndex])
                                {
                                    Point pt = new Point(rf.KeytopList[i].Keytop[0].Right - 10, rf.KeytopList[i].Keytop[0].Top + 0);
                                    var formattedText = new FormattedText("★", System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface("SegoeUI"), 12, holdSwapBrush);
                                    dc.DrawText(formattedText, pt);
                                }
                            }

                            // MAX Key for scan stroke
                            if (rf.KeytopList[i].Code == AppParam.Kyboard_ScanStroke)
                            {
                                Pen pen2 = new Pen(new SolidColorBrush(System.Windows.Media.Color.FromArgb(224, 64, 128, 255)), 3);

                                if (rf.KeytopList[i].Keytop.Length == 1)
                                {
                                    Rect rc = rf.KeytopList[i].Frame[0];
                                    dc.DrawRoundedRectangle(null, pen2, rc, 3, 3);
                                }
                                else if (rf.KeytopList[i].Keytop.Length == 2)
                                {
                                    System.Windows.Media.Geometry clipGeometry;
                                    CreateEnterKeyGeometry(out clipGeometry, rf.KeytopList[i].Frame, 3);
                                    dc.DrawGeometry(null, pen2, clipGeometry);
                                }
                            }
                        }
                    }
                    // Returning here keeps the heat map from being drawn over the APC layer.
                    return;
                }

                // HeatMap
                if (AppParam.FunctionTabSelect == SelviRen.LibParam.FunctionTab.FUNCTION_RGB)
                {
                    // First pass: the largest count over all buttons, and the smallest nonzero
                    // count. Code minus one is clamped at 0. Zero counts are left out of the
                    // minimum so unused keys do not pull the scale down.
                    for (int i = 0; i < rf.KeytopList.Count(); ++i)
                    {
                        if (rf.KeytopList[i].Type == SelviRen.LibParam.KeytopEntryType.Button)
                        {
                            rf.R3_GetKeyHeatMap(Math.Max(rf.KeytopList[i].Code - 1, 0), out heatMap);
                            maximumHeatMap = Math.Max(maximumHeatMap, heatMap);
                            if (heatMap != 0)
                            {
                                minimumHeatMap = Math.Min(minimumHeatMap, heatMap);
                            }
                        }
                    }
                    // When every count is 0 nothing is drawn. Otherwise at least one nonzero count
                    // has lowered minimumHeatMap from its 0xffffffff start.
                    if (maximumHeatMap > 0)
                    {
                        for (int i = 0; i < rf.KeytopList.Count(); ++i)
                        {
                            if (rf.KeytopList[i].Type == SelviRen.LibParam.KeytopEntryType.Button)
                            {
                                rf.R3_GetKeyHeatMap(Math.Max(rf.KeytopList[i].Code - 1, 0), out heatMap);
                                if (heatMap > 0)
                                {
                                    Rect keyRange = rf.KeytopList[i].Frame[0];

                                    // Multi-part keys are merged into one bounding rect, so the
                                    // circle sits at the centre of the whole key.
                                    for (int j = 1; j < rf.KeytopList[i].Frame.Length; j++)
                                    {
                                        keyRange.Union(rf.KeytopList[i].Frame[j]);
                                    }

                                    // Colour runs from blue at the smallest nonzero count to red
                                    // at the largest. Example: minimum 5, maximum 25, count 15
                                    // gives ratio 1, pure green.
                                    Brush drawingBrush = new SolidColorBrush(to_argb(minimumHeatMap, maximumHeatMap, heatMap));

                                    // A fixed radius-27 circle, whatever the key's size.
                                    dc.DrawEllipse(drawingBrush, null, new Point(keyRange.Left + (keyRange.Width / 2), keyRange.Y + (keyRange.Height / 2)), 27, 27);
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
