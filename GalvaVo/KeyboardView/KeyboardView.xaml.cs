/*
 * Hosts the selection overlay keyboard_crop and the glow layer keyboard_illum, turning mouse input
 * into key selections and timer ticks into animation frames. A left press inside the selectable
 * area captures the mouse and starts a crop, and moves in the area modes extend it. Release raises
 * ApplyKeySelect so a subscriber can apply the selected keys, then clears the selection; right
 * click, Escape and lost capture cancel instead. The ExecluteCall methods start the
 * DispatcherTimer for one animation with shiftCount reset, or stop it and clear every key. Each
 * tick passes the milliseconds since the previous tick to the matching animation method.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace GalvaVo.KeyboardView
{
    /// <summary>
    /// KeyboardView.xaml の相互作用ロジック
    /// </summary>
    public partial class KeyboardView : UserControl
    {
        /// <summary>
        /// APCレベルから通常透過度の算出式 1-APClow/APChigh=透過度
        /// </summary>
        public static byte default_alpha_t = 144;

        /// <summary>
        /// 発光外周の透過度
        /// </summary>
        public static byte default_alpha_b = 0x00;

        /// <summary>
        /// アニメーション表示の制御タイマー
        /// </summary>
        System.Windows.Threading.DispatcherTimer mTimer = new System.Windows.Threading.DispatcherTimer();
        /// <summary>
        /// Time of the previous tick in milliseconds (DateTime ticks divided by 10000), used to
        /// compute the elapsed time passed to the animations.
        /// </summary>
        long lastDrawTime = 0;

        /// <summary>
        /// Number of extra dark loop periods between shooting-star sweeps, set by
        /// ExecluteCallShootinStar and passed on every tick.
        /// </summary>
        int intervalSpeed = 0;


        /// <summary>
        /// コンストラクタ
        /// </summary>
        public KeyboardView()
        {
            InitializeComponent();

            // Selectable area in this control's coordinates; presses outside it never start a
            // selection.
            Rect keyboardRect = new Rect(2, 165, 996, 330);
            keyboard_crop.SetKeyboardRect(keyboardRect);
            // Clears leftover Select flags and the crop rectangle so the first render shows no
            // selection.
            keyboard_crop.ResetKeySelect();
            keyboard_crop.ResetCrop();

            InitThreadTimer();
        }


        /// <summary>
        /// キー選択が施された時のイベントデレゲート
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public delegate void ApplyKeySelectHandler(object sender, EventArgs e);
        public event ApplyKeySelectHandler ApplyKeySelect;


        /// <summary>
        /// キー選択開始のマウスイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A selection starts only inside the area, with a crop mode set, and when the paint
            // color is not transparent.
            if (keyboard_crop.IsEnableCropStart(e.GetPosition(this)))
            {
                if (AppParam.PaintColor != Colors.Transparent)
                {
                    this.CaptureMouse();
                    keyboard_crop.ResetKeySelect();

                    Point cropStart = e.GetPosition(this);
                    // Start and end are the same point, giving a zero-size rectangle that still
                    // intersects the key under the press. In PushButton mode, where moves are
                    // ignored, this alone selects the key.
                    keyboard_crop.SetCrop(cropStart, cropStart);
                    keyboard_crop.InvalidateVisual();
                    keyboard_illum.InvalidateVisual();
                }
            }
        }


        /// <summary>
        /// キー選択終了のマウスイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (this.IsMouseCaptured)
            {
                // The subscriber is raised while capture and the keys' Select flags are still in
                // place; the resets below clear them afterward.
                ApplySetting();
                ReleaseMouseCapture();

                keyboard_crop.ResetCrop();
                keyboard_crop.ResetKeySelect();
                keyboard_crop.InvalidateVisual();
                keyboard_illum.InvalidateVisual();
            }
        }


        /// <summary>
        /// マウス移動の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_MouseMove(object sender, MouseEventArgs e)
        {
            if (this.IsMouseCaptured)
            {
                // PushButton mode ignores moves, so its selection stays the key under the press.
                if (AppParam.AppCropMode == AppParam.CropMode.Area || AppParam.AppCropMode == AppParam.CropMode.AreaButton) // 矩形選択モード
                {
                    Point cropEnd = e.GetPosition(this);
                    bool change = keyboard_crop.SetCrop(null, cropEnd);
                    if (change)
                    {
                        // SetCrop already redraws the overlay on a change; the glow layer is
                        // redrawn here so selected keys preview the paint color.
                        keyboard_illum.InvalidateVisual();
                    }
                }
            }
        }


        /// <summary>
        /// 右クリック(選択の取り消し)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Right click during a drag cancels without raising ApplyKeySelect.
            if (IsMouseCaptured)
            {
                ReleaseMouseCapture();

                keyboard_crop.ResetCrop();
                keyboard_crop.ResetKeySelect();
                keyboard_crop.InvalidateVisual();
                keyboard_illum.InvalidateVisual();
            }
        }


        /// <summary>
        /// マウスキャプチャが外れた処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_LostMouseCapture(object sender, MouseEventArgs e)
        {
            keyboard_crop.ResetCrop();
            keyboard_crop.ResetKeySelect();
            keyboard_crop.InvalidateVisual();
            keyboard_illum.InvalidateVisual();
        }
        private void ApplySetting()
        {
            if (ApplyKeySelect != null)
            {
                ApplyKeySelect(this, EventArgs.Empty);
            }
        }

        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
	        {
		        case Key.Escape:
                    if (IsMouseCaptured)
                    {
                        ReleaseMouseCapture();
                        keyboard_crop.ResetCrop();
                        keyboard_crop.InvalidateVisual();
                        keyboard_illum.InvalidateVisual();
                    }
                    break;
	        }
        }

        /// <summary>
        /// アニメーション制御用タイマーの初期化
        /// </summary>
        public void InitThreadTimer()
        {
            // The tick handler is attached once here; the 20 ms interval is replaced by 30 ms when
            // an animation starts.
            mTimer.Interval = TimeSpan.FromMilliseconds(20);
            mTimer.Tick += new EventHandler(TickTimer);
        }



        /// <summary>
        /// タイマーで呼ばれアニメーションを調整
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TickTimer(object sender, EventArgs e)
        {
            // DateTime ticks are 100 ns, so dividing by 10000 gives milliseconds; the first tick
            // measures from the lastDrawTime set at start.
            long nowTime = DateTime.Now.Ticks / 10000;
            long toNext = nowTime - lastDrawTime;

            switch (AppParam.AppKeyAnimation)
            {
                case AppParam.KeyAnimation.RainbowWave:
                    keyboard_illum.ApplyRainbow(toNext);
                    break;
                case AppParam.KeyAnimation.ShootingStar:
                    keyboard_illum.ApplyShootinStar(toNext, intervalSpeed);
                    break;
                case AppParam.KeyAnimation.Random:
                    keyboard_illum.ApplyRandom(toNext);
                    break;
            }

            // Reads the clock again after the animation has run, so time spent inside it is not
            // counted in the next toNext.
            lastDrawTime = DateTime.Now.Ticks / 10000;
        }


        /// <summary>
        /// ボタンの配色をクリアする
        /// </summary>
        private void ApplyClear()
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
                    KbEnt.KeytopList[i].Color = Colors.Transparent;
                    KbEnt.KeytopList[i].Select = false;
                    KbEnt.KeytopList[i].Press  = false;
                }
            }
            keyboard_illum.InvalidateVisual();
        }


        /// <summary>
        /// アニメーション停止
        /// </summary>
        /// <remarks>
        /// 用途は再生状態だったモードを解除するとき
        /// </remarks>
        public void ExecluteCallClear()
        {
            // Setting the mode to None turns off the animation branches in the glow rendering
            // before the keys are cleared.
            AppParam.AppKeyAnimation = AppParam.KeyAnimation.None;
            mTimer.Stop();
            // Resets every key's color, selection and press state, then redraws the glow layer.
            ApplyClear();
        }


        /// <summary>
        /// キーボード全体のレインボーウェーブアニメーション
        /// </summary>
        public void ExecluteCallRainbow()
        {
            // A call while the timer is already running changes nothing here.
            if (!mTimer.IsEnabled)
            {
                lastDrawTime = DateTime.Now.Ticks / 10000;
                keyboard_illum.shiftCount = mTimer.IsEnabled ? keyboard_illum.shiftCount : 0; // モード最中である場合は途中から開始
                // A zero-time pass paints the first frame right away instead of waiting for the
                // first tick.
                keyboard_illum.ApplyRainbow(0.0);
                mTimer.Interval = TimeSpan.FromMilliseconds(30);
                mTimer.Start();
            }
        }


        /// <summary>
        /// キーボード全体のシューティングスターアニメーション
        /// </summary>
        public void ExecluteCallShootinStar(AppParam.LedInterval interval)
        {
            // intervalSpeed updates even while the timer runs, so the next tick uses the new
            // pause. For example, an enum value of 7 gives 2 dark loop periods after each sweep.
            intervalSpeed = 9 - (int)interval; // ComboBoxの値を変換

            if (!mTimer.IsEnabled)
            {
                lastDrawTime = DateTime.Now.Ticks / 10000;
                keyboard_illum.shiftCount = 0;
                keyboard_illum.ApplyShootinStar(0.0, intervalSpeed);
                mTimer.Interval = TimeSpan.FromMilliseconds(30);
                mTimer.Start();
            }
        }


        /// <summary>
        /// キーボード全体のランダムアニメーション
        /// </summary>
        public void ExecluteCallRandom()
        {
            if (!mTimer.IsEnabled)
            {
                lastDrawTime = DateTime.Now.Ticks / 10000;
                keyboard_illum.shiftCount = mTimer.IsEnabled ? keyboard_illum.shiftCount : 0; // モード最中である場合は途中から開始
                // Called with shiftCount 0, so the fade table is recreated before the first tick.
                keyboard_illum.ApplyRandom(0.0);
                mTimer.Interval = TimeSpan.FromMilliseconds(30);
                mTimer.Start();
            }
        }
    }
}
