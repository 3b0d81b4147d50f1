/*
 * Paints the glow of every key of the current keyboard device and runs three timer-driven lighting
 * animations that write per-key colors into the shared keytop list. OnRender picks a base color
 * for each key from AppParam.KeyDrawMode and lets the active animation or the current selection
 * override it. It then draws a radial gradient clipped to the key's shape or its LED frame.
 * ApplyRainbow, ApplyShootinStar and ApplyRandom receive the milliseconds elapsed since the
 * previous tick; each advances the public shiftCount, stores colors in KeytopList[i].Color and
 * requests a redraw. All three share shiftCount, which the hosting view sets to 0 when starting
 * one.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace GalvaVo.KeyboardView
{
    /// <summary>
    /// KeyboardIllumination.xaml の相互作用ロジック
    /// </summary>
    public class KeyboardIllumination : Control
    {
        /// <summary>
        /// アルゴリズムで使用するタイマーオフセット
        /// </summary>
        public double shiftCount = 0.0;

        /// <summary>
        /// Tables are null until first use. rainbowTable holds R,G,B triples per image column,
        /// sstarTable holds one tone per column, and randomTable holds the remaining fade value per
        /// key index.
        /// </summary>
        private byte[] rainbowTable = null;
        private byte[] sstarTable = null;
        private double[] randomTable = null;
        private Random randomer = new Random();
        /// <summary>
        /// Point on the shiftCount scale at which ApplyRandom next tries to light a key; it
        /// advances by 100 per attempt.
        /// </summary>
        private double randomNext = 0.0;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public KeyboardIllumination()
        {
        }


        static KeyboardIllumination()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(KeyboardIllumination), new FrameworkPropertyMetadata(typeof(KeyboardIllumination)));
        }


        /// <summary>
        /// OnRenderをオーバーライド
        /// </summary>
        /// <param name="dc"></param>
        protected override void OnRender(DrawingContext dc)
        {
            if (AppParam.Device == null || AppParam.Device is KeyboardEntry == false)
            {
                return;
            }
            KeyboardEntry KbEnt = (KeyboardEntry)AppParam.Device;

            if (KbEnt == null || KbEnt.KeytopList == null)
            {
                return;
            }

            for (int i = 0; i < KbEnt.KeytopList.Length; i++)
            {
                // Each key starts as the clear color; the switch replaces it, and mode None leaves
                // it clear.
                Color color = AppParam.ColorButtonClear;

                switch (AppParam.KeyDrawMode)
                {
                    // Separate APC mode maps the Low, Middle and High levels to their own colors
                    // and clears keys that are not buttons.
                    case AppParam.KeyDrawFrom.ApcLevelSeparate:
                        color =
                            KbEnt.KeytopList[i].ApcLevel == AppParam.ApcLevel.Low ? AppParam.ColorButtonApcLow :
                                KbEnt.KeytopList[i].ApcLevel == AppParam.ApcLevel.Middle ? AppParam.ColorButtonApcMiddle :
                                    KbEnt.KeytopList[i].ApcLevel == AppParam.ApcLevel.High ? AppParam.ColorButtonApcHigh :
                                        AppParam.ColorButtonClear;
                        color = KbEnt.KeytopList[i].Type == AppParam.KeytopEntryType.Button ?
                                    color : AppParam.ColorButtonClear;
                        break;
                    case AppParam.KeyDrawFrom.ApcLevelCollective:
                        color = AppParam.PaintColor;
                        color = KbEnt.KeytopList[i].Type == AppParam.KeytopEntryType.Button ?
                                    color : AppParam.ColorButtonClear;
                        break;
                    // The user settings read one of the key's three stored user colors by index.
                    case AppParam.KeyDrawFrom.UserSetting1:
                        color = KbEnt.KeytopList[i].UserColor[0];
                        break;
                    case AppParam.KeyDrawFrom.UserSetting2:
                        color = KbEnt.KeytopList[i].UserColor[1];
                        break;
                    case AppParam.KeyDrawFrom.UserSetting3:
                        color = KbEnt.KeytopList[i].UserColor[2];
                        break;
                    // In key-lock mode a selected button shows the opposite of its stored lock
                    // state, previewing a toggle; keys that are not buttons stay clear.
                    case AppParam.KeyDrawFrom.KeyLock:
                        if (KbEnt.KeytopList[i].Type == AppParam.KeytopEntryType.Button)
                        {
                            AppParam.KeytopLock l = KbEnt.KeytopList[i].Lock;
                            if (KbEnt.KeytopList[i].Select)
                            {// 非該当キートップが上書きした場合の表示対応
                                l = l == AppParam.KeytopLock.Lock ? AppParam.KeytopLock.None : AppParam.KeytopLock.Lock;
                            }
                            color = l == AppParam.KeytopLock.Lock ? AppParam.ColorButtonKeyLock : AppParam.ColorButtonClear;
                        }
                        break;
                    // Parallel mode shows the per-key Color, which the animation methods also
                    // write.
                    case AppParam.KeyDrawFrom.ParallelSpecify:
                        color = KbEnt.KeytopList[i].Color;
                        break;
                    case AppParam.KeyDrawFrom.SingleSpecify:
                        color = AppParam.PaintColor;
                        break;
                    case AppParam.KeyDrawFrom.None:
                        break;
                }

                // In key-push animation an unpressed key turns transparent and is skipped by the
                // drawing step below.
                if (AppParam.AppKeyAnimation == AppParam.KeyAnimation.KeyPsuh)
                {
                    if (KbEnt.KeytopList[i].Press == false)
                    {
                        color = Colors.Transparent;
                    }
                }
                else if (AppParam.AppKeyAnimation == AppParam.KeyAnimation.RainbowWave ||
                            AppParam.AppKeyAnimation == AppParam.KeyAnimation.ShootingStar ||
                                AppParam.AppKeyAnimation == AppParam.KeyAnimation.Random)
                {
                    // During the three timer animations only buttons keep a color.
                    color = KbEnt.KeytopList[i].Type == AppParam.KeytopEntryType.Button ?
                                color : AppParam.ColorButtonClear;
                }
                else
                {
                    // With no animation running, a selected key previews the paint color, except
                    // in key-lock mode, which is handled above.
                    if (AppParam.KeyDrawMode != AppParam.KeyDrawFrom.KeyLock) // キーロックは常に点灯
                    {
                        if (KbEnt.KeytopList[i].Select)
                        {
                            color = AppParam.PaintColor;
                        }
                    }
                }

                // Fully transparent colors draw nothing, so uncolored keys create no geometry or
                // clip.
                if (color.A != 0)
                {
                    // 常外光源が見えるためKey1のみ開始角度が違う
                    if (KbEnt.KeytopList[i].Type == AppParam.KeytopEntryType.LedIndicator)
                    {
                        RadialGradientBrush brush = new RadialGradientBrush();
                        // The LED gradient is solid up to half the radius and then fades to
                        // default_alpha_b at the edge. During the shooting star, the alpha set by
                        // ApplyShootinStar replaces the top alpha.
                        color.A = AppParam.AppKeyAnimation == AppParam.KeyAnimation.ShootingStar ? KbEnt.KeytopList[i].Color.A : KeyboardView.default_alpha_t;
                        brush.GradientStops.Add(new GradientStop(color, 0.5));
                        color.A = KeyboardView.default_alpha_b;
                        brush.GradientStops.Add(new GradientStop(color, 1.0));

                        Rect rect = KbEnt.KeytopList[i].LedFrame;

                        // アンチエイリアス枠外を表示しないようにクリッピング
                        rect.Inflate(2, 2); rect.Offset(0, -1);
                        // The clip is taken before the enlargement below, so the larger ellipse is
                        // cut to the LED frame grown by 2 and moved up by 1.
                        Geometry clip = new RectangleGeometry(rect);
                        dc.PushClip(clip);
                        // 常外光源が見えるためKey1のみ開始角度が違う
                        if (rect.Height > 20)
                        {
                            // Frames taller than 20 grow by 5 per side, then by an eighth of the
                            // new height, then move up by an eighth. For example, height 24
                            // becomes 34, then 42.5, and moves up about 5.3.
                            rect.Inflate(5, 5);
                            rect.Inflate(rect.Height / 8, rect.Height / 8);
                            rect.Offset(0, -rect.Height / 8);
                        }
                        dc.DrawEllipse(brush, null,
                            new Point(rect.X + rect.Width / 2.0, rect.Y + rect.Height / 2.0),
                            rect.Width / 2.0, rect.Height / 2.0);
                        // Pop removes the clip pushed above; every PushClip here needs its
                        // matching Pop or later keys would be clipped too.
                        dc.Pop();
                    }
                    else
                    {
                        // 常外光源が見えるためキー外周より若干はみ出して表示
                        RadialGradientBrush brush = new RadialGradientBrush();
                        // Ordinary keys fade from the center outward; during shooting star and
                        // random the top alpha comes from the key's Color, which those animations
                        // drive.
                        color.A = AppParam.AppKeyAnimation == AppParam.KeyAnimation.ShootingStar ||
                                    AppParam.AppKeyAnimation == AppParam.KeyAnimation.Random ? KbEnt.KeytopList[i].Color.A : KeyboardView.default_alpha_t;
                        brush.GradientStops.Add(new GradientStop(color, 0.0));
                        color.A = KeyboardView.default_alpha_b;
                        brush.GradientStops.Add(new GradientStop(color, 1.0));
                        // 子Keyでキー1つ分の図形を作る
                        Geometry geometry = new RectangleGeometry(KbEnt.KeytopList[i].Keytop[0]);
                        for (int j = 1; j < KbEnt.KeytopList[i].Keytop.Count(); j++)
                        {
                            Geometry geometry2 = new RectangleGeometry(KbEnt.KeytopList[i].Keytop[j]);
                            geometry = new CombinedGeometry(GeometryCombineMode.Union, geometry, geometry2);
                        }

                        // Bounding rectangle of all parts of the key, used as the area of the glow
                        // that the clip then trims.
                        Rect rect = AppUtil.UnionRect(ref KbEnt.KeytopList[i].Keytop);

                        // アンチエイリアス枠外を表示しないようにクリッピング
                        dc.PushClip(geometry);

                        // キー外周
                        // 常外光源が見えるためKey1のみ開始角度が違う
                        if (rect.Height > 20)
                        {
                            // Same enlargement as for LED frames, so tall keys show the light
                            // spilling past the edge before the clip trims it.
                            rect.Inflate(5, 5);
                            rect.Inflate(rect.Height / 8, rect.Height / 8);
                            rect.Offset(0, -rect.Height / 8);
                        }
                        dc.DrawRoundedRectangle(brush, null, rect, 2, 2);

                        dc.Pop();
                    }
                }
            }
        }


        /// <summary>
        /// レインボーウェーブアニメーション
        /// </summary>
        /// <param name="toNext"></param>
        public void ApplyRainbow(double toNext)
        {
            if (AppParam.Device == null || AppParam.Device is KeyboardEntry == false)
            {
                return;
            }
            KeyboardEntry KbEnt = (KeyboardEntry)AppParam.Device;

            // The table is built once from the first pixel row of the embedded image, three bytes
            // per column.
            if (rainbowTable == null)
            {
                var asm = Assembly.GetExecutingAssembly();
                using (Stream stream = asm.GetManifestResourceStream("GalvaVo.Resource.MyRainbow.png"))
                using (StreamReader sr = new StreamReader(stream))
                {
                    if (sr != null)
                    {
                        var srcBmp = new System.Drawing.Bitmap(sr.BaseStream);

                        rainbowTable = new byte[srcBmp.Width * 3];
                        for (int i = 0; i < srcBmp.Width; i++)
                        {
                            System.Drawing.Color rainbow = srcBmp.GetPixel(i, 0);

                            rainbowTable[i * 3 + 0] = rainbow.R;
                            rainbowTable[i * 3 + 1] = rainbow.G;
                            rainbowTable[i * 3 + 2] = rainbow.B;
                        }
                    }
                }
            }

            if (rainbowTable != null)
            {
                // count is the number of table columns. shiftCount moves back by toNext divided by
                // the integer quotient loopSpeed / count, then wraps once into 0..count-1. For
                // example, count 300, loopSpeed 3000 and toNext 30 move it 3 columns.
                int loopSpeed = KbEnt.LedRainbowLoopTiming;
                int count = rainbowTable.Count() / 3;

                shiftCount -= (toNext / (loopSpeed / count));
                shiftCount = shiftCount < 0 ? shiftCount + count : shiftCount > (count - 1) ? shiftCount - count : shiftCount;

                for (int i = 0; i < KbEnt.KeytopList.Length; i++)
                {
                    Point cp = AppUtil.CenterRect(AppUtil.UnionRect(ref KbEnt.KeytopList[i].Keytop));
                    // Maps the key's center X across KeytopFrame to a column from 0 to count-1;
                    // e.g. with count 300 a key centered in the frame gets column 149.
                    int wp = (int)((cp.X - KbEnt.KeytopFrame.X) * (count - 1) / KbEnt.KeytopFrame.Width);
                    System.Diagnostics.Debug.Assert(((0 <= wp) && (wp < count)));

                    // Both terms are below count, so one subtraction brings the sum back into
                    // range. The clamp that follows still guards builds where Debug.Assert is not
                    // evaluated.
                    wp = wp + (int)shiftCount;
                    wp = wp >= count ? wp - count : wp;

                    System.Diagnostics.Debug.Assert(((0 <= wp) && (wp < count)));

                    wp = Math.Max(0, Math.Min(wp, count - 1));

                    wp = wp * 3;
                    // Multiplying by 3 turns the column into the offset of its R byte, followed by
                    // G and B.
                    KbEnt.KeytopList[i].Color = Color.FromRgb(rainbowTable[wp + 0], rainbowTable[wp + 1], rainbowTable[wp + 2]);
                }

                InvalidateVisual();
            }
        }


        /// <summary>
        /// シューティングスターアニメーション
        /// </summary>
        /// <param name="toNext"></param>
        public void ApplyShootinStar(double toNext, int interval)
        {
            if (AppParam.Device == null || AppParam.Device is KeyboardEntry == false)
            {
                return;
            }
            KeyboardEntry KbEnt = (KeyboardEntry)AppParam.Device;

            if (sstarTable == null)
            {
                var asm = Assembly.GetExecutingAssembly();
                using (Stream stream = asm.GetManifestResourceStream("GalvaVo.Resource.MyShootingStar.png"))
                using (StreamReader sr = new StreamReader(stream))
                {
                    if (sr != null)
                    {
                        var srcBmp = new System.Drawing.Bitmap(sr.BaseStream);

                        // Keeps one tone per column, taken from the red channel of the image's
                        // first row.
                        sstarTable = new byte[srcBmp.Width];
                        for (int i = 0; i < srcBmp.Width; i++)
                        {
                            System.Drawing.Color sstar = srcBmp.GetPixel(i, 0);
                            sstarTable[i] = sstar.R;
                        }
                    }
                }
            }

            if (sstarTable != null)
            {
                int stepSpeed = KbEnt.LedShootingStarLoopTiming; // ループ1周分(ms)
                int count = sstarTable.Count();
                double sampWidth = (double)count * 3.0; // ループ1周の画像幅

                // With interval 2 and a 1000 ms loop time, one cycle lasts 3000 ms, and shiftCount
                // wraps modulo that.
                int lupTime = (interval + 1) * stepSpeed; // スリープ含むループ1周分(ms)
                shiftCount = (shiftCount + toNext) % lupTime;

                // The shift is scaled by shiftCount / stepSpeed, so the star crosses all three
                // widths in one loop time. The interval loops after it only add a dark pause.
                double shiftPx = (sampWidth - 1) * shiftCount / stepSpeed;

                for (int i = 0; i < KbEnt.KeytopList.Length; i++)
                {
                    Point cp = AppUtil.CenterRect(AppUtil.UnionRect(ref KbEnt.KeytopList[i].Keytop));
                    // Key position in table columns, computed as in the rainbow but kept
                    // fractional.
                    double wp = (cp.X - KbEnt.KeytopFrame.X) * (count - 1) / KbEnt.KeytopFrame.Width;

                    // A key at column p reads the table only while shiftPx lies between p +
                    // 2*count and p + 3*count. So the first two thirds of a sweep are dark, keys
                    // further right light later, and positions outside the table give tone 0.
                    wp = wp + sampWidth - shiftPx;
                    byte tone = 0 <= wp && wp < count ? sstarTable[(int)wp] : (byte)0;
                    // Tone 0 clears the key so OnRender skips it. Otherwise the tone becomes the
                    // alpha over black, and OnRender uses only that alpha on top of the draw-mode
                    // color.
                    if (tone == 0)
                    {
                        KbEnt.KeytopList[i].Color = Colors.Transparent;
                    }
                    else
                    {
                        if (KbEnt.KeytopList[i].Code == 0x3D) // Printスクリーンが流れて観賞用途で汚くなるため内部でトーンを制限する
                        {
                            KbEnt.KeytopList[i].Color = Color.FromArgb((byte)(tone / 2), 0x00, 0x00, 0x00);
                        }
                        else
                        {
                            KbEnt.KeytopList[i].Color = Color.FromArgb(tone, 0x00, 0x00, 0x00);
                        }
                    }
                }

                InvalidateVisual();
            }
        }


        /// <summary>
        /// ランダムアニメーション(実装が適当)
        /// </summary>
        /// <param name="toNext"></param>
        public void ApplyRandom(double toNext)
        {
            if (AppParam.Device == null || AppParam.Device is KeyboardEntry == false)
            {
                return;
            }
            KeyboardEntry KbEnt = (KeyboardEntry)AppParam.Device;

            // The fade table (128 entries) and randomNext are recreated whenever shiftCount is 0,
            // which is how a fresh start from the view resets them.
            if (randomTable == null || shiftCount == 0.0)
            {
                randomTable = new double[128];
                randomNext = 0.0;
            }

            // At most one key is tried per call, each time shiftCount passes the next mark. A
            // picked key that is not a button, or is still fading, is skipped, but the mark still
            // advances.
            if (shiftCount >= randomNext)
            {
                int randomKey = randomer.Next(0, KbEnt.KeytopList.Count());
                
                if (KbEnt.KeytopList[randomKey].Type == AppParam.KeytopEntryType.Button)
                {
                    if (randomTable[randomKey] == 0)
                    {
                        Color ke = Colors.Red;
                        // Chooses a case from elapsed time split into blocks of 11000 on the
                        // shiftCount scale, modulo 7; a value with no case keeps the initial red.
                        switch ((int)((shiftCount / 11000.0) % 7.0))
                        {
                            case 0:
                                ke = Colors.Red;
                                break;
                            case 1:
                                ke = Colors.Lime;
                                break;
                            case 2:
                                ke = Colors.Yellow;
                                break;
                            case 3:
                                ke = Colors.Blue;
                                break;
                            case 4:
                                ke = Colors.Magenta;
                                break;
                            case 6:
                                ke = Colors.Cyan;
                                break;
                            case 7:
                                ke = Colors.White;
                                break;
                        }

                        KbEnt.KeytopList[randomKey].Color = ke;
                        // The fade starts at three times the top alpha and drops by toNext/3 per
                        // call. With the default 144, the value 432 stays at full alpha until 864
                        // ms and reaches 0 at 1296 ms.
                        randomTable[randomKey] = KeyboardView.default_alpha_t * 3;
                    }
                }

                randomNext += 100.0;
            }

            shiftCount += toNext;

            if (randomTable != null)
            {
                for (int i = 0; i < KbEnt.KeytopList.Count(); i++)
                {
                    if (randomTable[i] > 0)
                    {
                        randomTable[i] -= (toNext / 3.0);
                        if (randomTable[i] < 0.0) randomTable[i] = 0.0;

                        if (randomTable[i] > 0.0)
                        {
                            int ra = randomTable[i] > KeyboardView.default_alpha_t ? KeyboardView.default_alpha_t : (int)randomTable[i]; 
                            // Only the alpha changes here, so the color chosen when the key was
                            // lit stays.
                            KbEnt.KeytopList[i].Color.A = (byte)ra;
                        }
                        else
                        {
                            // When the value reaches zero the key is cleared to transparent black,
                            // so OnRender skips it.
                            KbEnt.KeytopList[i].Color = Color.FromArgb(0, 0, 0, 0);
                        }
                    }
                }

                InvalidateVisual();
            }
        }
    }
}
