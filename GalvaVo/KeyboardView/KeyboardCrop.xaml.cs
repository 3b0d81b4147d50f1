/*
 * Tracks a drag rectangle over the keyboard picture and draws one outline around the keys it
 * touches. The host first sets the selectable area with SetKeyboardRect and checks a press point
 * with IsEnableCropStart. It then calls SetCrop with a start point on the press, and with only an
 * end point while dragging. SetCrop clamps both corners into the area, sets the Select flag of
 * each eligible key on the keyboard entry in AppParam.Device, and reports whether any flag
 * flipped. OnRender reads those flags and merges selected key frames into one outline, joining
 * runs of selected keys that share a Group into a single rectangle.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Diagnostics;

namespace GalvaVo.KeyboardView
{
    /// <summary>
    /// KeyboardCrop.xaml の相互作用ロジック
    /// </summary>
    public class KeyboardCrop : Control
    {
        /// <summary>
        /// Start corner kept between calls, so drag updates that pass a null start reuse the point
        /// given on the press.
        /// </summary>
        private Point cropStart = new Point();

        /// <summary>
        /// Points the default style key at this type so the control uses the style defined for it
        /// in the theme resources.
        /// </summary>
        static KeyboardCrop()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(KeyboardCrop), new FrameworkPropertyMetadata(typeof(KeyboardCrop)));
        }

        /// <summary>
        /// キーを選択する領域
        /// </summary>
        private Rect keyboardRect = Rect.Empty;

        /// <summary>
        /// 選択している領域
        /// </summary>
        private Rect cropRect = Rect.Empty;


        /// <summary>
        /// キーボード内の領域を指定
        /// </summary>
        /// <param name="rect"></param>
        public void SetKeyboardRect(Rect rect)
        {
            // Until this is called the area is empty, and SetCrop then leaves cropRect as it was.
            keyboardRect = rect;
        }

        /// <summary>
        /// 開始位置がキーを選択できる場所か判定
        /// </summary>
        /// <param name="po">チェックポイント</param>
        /// <returns>選択可能なら真</returns>
        public bool IsEnableCropStart(Point po)
        {
            bool isEnable = false;

            // With crop mode None no point is accepted, so a press never begins a selection.
            if (AppParam.AppCropMode != AppParam.CropMode.None)
            {
                isEnable = keyboardRect.Contains(po);
            }

            return isEnable;
        }


        /// <summary>
        /// 矩形枠領域を指定
        /// </summary>
        /// <param name="CropSt">選択開始位置（キータッチで有効）</param>
        /// <param name="CropEnd">選択終了位置</param>
        /// <returns>選択されたキーに変化が有った場合に真を返す</returns>
        public bool SetCrop(Point? CropSt,  Point CropEnd)
        {
            // With no area set, cropRect keeps its previous value (empty after ResetCrop), and the
            // key pass below works on that.
            if (!keyboardRect.IsEmpty)
            {
                double l = keyboardRect.X;
                double t = keyboardRect.Y;
                double r = keyboardRect.Right;
                double b = keyboardRect.Bottom;

                if (CropSt.HasValue)
                {
                    cropStart = (Point)CropSt;
                }
                double stX = cropStart.X;
                double stY = cropStart.Y;
                double enX = CropEnd.X;
                double enY = CropEnd.Y;

                // Clamps each coordinate into the area; e.g. with the view's area from x 2 to 998,
                // a drag to x 1100 becomes 998 and one to x -10 becomes 2.
                stX = stX < l ? l : stX > r ? r : stX;
                stY = stY < t ? t : stY > b ? b : stY;
                enX = enX < l ? l : enX > r ? r : enX;
                enY = enY < t ? t : enY > b ? b : enY;

                Point sP = new Point(stX, stY);
                Point eP = new Point(enX, enY);
                // The two-point Rect constructor orders the corners, so dragging up or left still
                // gives a positive width and height.
                cropRect = new Rect(sP, eP);
            }

            bool hasChange = false;

            // Without a keyboard device the method reports no change, even though cropRect was
            // updated above.
            if (AppParam.Device == null || AppParam.Device is KeyboardEntry == false)
            {
                return false;
            }
            KeyboardEntry KbEnt = (KeyboardEntry)AppParam.Device;

            if (!cropRect.IsEmpty)
            {
                for (int i = 0; i < KbEnt.KeytopList.Length; i++)
                {
                    // Area mode considers every key, while AreaButton and PushButton consider only
                    // Button keys; the other keys keep their Select flag as it is.
                    if (AppParam.AppCropMode == AppParam.CropMode.Area ||
                        (AppParam.AppCropMode == AppParam.CropMode.AreaButton && KbEnt.KeytopList[i].Type == AppParam.KeytopEntryType.Button) ||
                        (AppParam.AppCropMode == AppParam.CropMode.PushButton && KbEnt.KeytopList[i].Type == AppParam.KeytopEntryType.Button) )
                    {
                        bool select = false;

                        // A key may consist of several rectangles, and touching any one of them
                        // selects the whole key.
                        for (int iFrm = 0; iFrm < KbEnt.KeytopList[i].Keytop.Count(); iFrm++)
                        {
                            if (cropRect.IntersectsWith(KbEnt.KeytopList[i].Keytop[iFrm]))
                            {
                                select = true;
                                break;
                            }
                        }
                        // Only flags that actually flip count as a change, so a drag that stays
                        // over the same set of keys returns false and skips the redraw.
                        if (KbEnt.KeytopList[i].Select != select)
                        {
                            KbEnt.KeytopList[i].Select = select;

                            hasChange = true;
                        }
                    }
                }
            }

            if (hasChange)
            {
                this.InvalidateVisual();
            }

            return hasChange;
        }

        /// <summary>
        /// クロップ位置をリセット
        /// </summary>
        public void ResetCrop()
        {
            // Clearing the rectangle stops OnRender from drawing an outline, but the keys' Select
            // flags stay set until ResetKeySelect.
            cropRect = Rect.Empty;
            this.InvalidateVisual();
        }

        /// <summary>
        /// キー選択表示をリセット
        /// </summary>
        public void ResetKeySelect()
        {
            if (AppParam.Device == null || AppParam.Device is KeyboardEntry == false)
            {
                return;
            }
            KeyboardEntry KbEnt = (KeyboardEntry)AppParam.Device;

            if (KbEnt != null)
            {
                for (int i = 0; i < KbEnt.KeytopList.Length; i++)
                {
                    KbEnt.KeytopList[i].Select = false;
                }
            }
        }

        /// <summary>
        /// 連結図形を作る 
        /// </summary>
        /// <param name="geometry1">連結する図形へ追加する図形</param>
        /// <param name="frameRect">連結する図形へ追加する矩形枠</param>
        /// <returns></returns>
        private Geometry AddCombinedGeometry(ref Geometry geometry1, Rect frameRect)
        {
            // Moves the frame up half a unit and widens it by 1 on each side, growing it
            // vertically by 1 for frames taller than 16 and by 0.5 otherwise. For example, a 40x20
            // frame at (10,10) becomes 42x22 at (9,8.5). The caller stores the returned union;
            // geometry1 itself is not reassigned.
            frameRect.Offset(0, -0.5);
            frameRect.Inflate(1, frameRect.Height > 16 ? 1 : 0.5);
            RectangleGeometry geometry2 = new RectangleGeometry(frameRect, 2.5, 2.5);
            return new CombinedGeometry(GeometryCombineMode.Union, geometry1, geometry2);
        }

        /// <summary>
        /// OnRenderをオーバーライド
        /// </summary>
        /// <param name="dc"></param>
        protected override void OnRender(DrawingContext dc)
        {
            // Nothing is drawn when the device is not a keyboard, when crop mode is None, or while
            // no crop rectangle exists.
            if (AppParam.Device == null || AppParam.Device is KeyboardEntry == false)
            {
                return;
            }
            KeyboardEntry KbEnt = (KeyboardEntry)AppParam.Device;

            if (AppParam.AppCropMode != AppParam.CropMode.None)
            {
                if (!cropRect.IsEmpty)
                {
                    Geometry geometry = Geometry.Empty;
                    // Walks the keys in list order; a selected key starts a run that extends over
                    // the following keys that are also selected and share its Group.
                    for (int i = 0; i < KbEnt.KeytopList.Length; i++)
                    {
                        if (KbEnt.KeytopList[i].Select)
                        {
                            int gp = KbEnt.KeytopList[i].Group;
                            int gs = i;
                            int ge = i;

                            for (int j = i; j < KbEnt.KeytopList.Length; j++)
                            {
                                if (KbEnt.KeytopList[j].Group != gp || KbEnt.KeytopList[j].Select == false)
                                {
                                    break;
                                }
                                ge = j;
                            }

                            // A lone key gets one outline piece for each of its frame rectangles.
                            if (gs == ge)
                            {
                                for (int iFrm = 0; iFrm < KbEnt.KeytopList[i].Frame.Count(); iFrm++)
                                {
                                    geometry = AddCombinedGeometry(ref geometry, KbEnt.KeytopList[i].Frame[iFrm]);
                                }
                            }
                            else
                            {
                                for (int j = gs; j <= ge; j++)
                                {
                                    Debug.Assert(KbEnt.KeytopList[i].Frame.Count() == 1);
                                }
                                // The merged rectangle keeps the first frame's top and height and
                                // spans to the last frame's right edge. For example, a first frame
                                // with left 100 and a last frame with right 220 give width 120.
                                Debug.Assert(KbEnt.KeytopList[gs].Frame[0].Top == KbEnt.KeytopList[ge].Frame[0].Top);
                                Debug.Assert(KbEnt.KeytopList[gs].Frame[0].Height == KbEnt.KeytopList[ge].Frame[0].Height);
                                Rect rect = new Rect();
                                rect = KbEnt.KeytopList[gs].Frame[0];
                                rect.Width = KbEnt.KeytopList[ge].Frame[0].Right - KbEnt.KeytopList[gs].Frame[0].Left;
                                geometry = AddCombinedGeometry(ref geometry, rect);

                                // Jumping to the run's end keeps its keys from being outlined
                                // again one by one; the loop increment then moves past the run.
                                i = ge;
                            }
                        }
                    }
                    SolidColorBrush brush = new SolidColorBrush(KbEnt.CropFrameColor);
                    Pen pen = new Pen(brush, KbEnt.CropFrameWidth);
                    // Draws only the stroke, with no fill, using the device's frame color and
                    // width.
                    dc.DrawGeometry(null, pen, geometry);
                }
            }
        }
    }
}
