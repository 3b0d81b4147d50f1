/*
 * Drives a keyboard LED settings panel: a menu picks a lighting function, radio buttons pick one
 * of three user color sets or a direct color, and color buttons, a palette image, RGB text boxes
 * and sliders supply the chosen color, brightness and interval. Choices are written into shared
 * AppParam state and into the connected KeyboardEntry. SendLedModeChange turns the current
 * function into the matching device command and flags the main window as changed or in error.
 * SetItemSelect is the hub for switching functions: it updates the visible controls, sets the
 * keyboard view's crop, draw and animation modes, stops the running effect and then sends the new
 * mode. Most device-touching methods return early unless AppParam.Device is a KeyboardEntry.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Media.Effects;

namespace GalvaVo.FunctionPanel
{
	/// <summary>
	/// FunctionLedSetting.xaml の相互作用ロジック
	/// </summary>
    public partial class FunctionLedSetting : UserControl
    {
        #region 変数定義
        /// <summary>
        /// Function shown by this panel; SetItemSelect and SendLedModeChange compare against it,
        /// and it starts as Init so the first SetItemSelect call always sees a change.
        /// </summary>
        AppParam.FunctionItem selectedMenuItem;
        /// <summary>
        /// Standard color buttons, in the same index order as AppParam.StanderdColor so that index
        /// i of one matches index i of the other.
        /// </summary>
        List<Button> StanderdButtonList;
        /// <summary>
        /// Custom color buttons in the same index order as AppParam.CustomColor; the register
        /// button steps through these indices.
        /// </summary>
        List<Button> CustomButtonList;
        /// <summary>
        /// Static, so the selected custom slot is shared by every instance of this panel; -1 means
        /// no slot is selected, which disables registering.
        /// </summary>
        static int CustomColorSelect = -1;
        /// <summary>
        /// Static path that seeds the image file dialog; it starts as the desktop folder with a
        /// trailing backslash and is replaced by each picked file, so later dialogs reopen there.
        /// </summary>
        static string ImagePath = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory) + @"\";
        #endregion

        #region 初期化/解放
        /// <summary>
        /// Builds the panel from the saved AppParam state, then loads brightness and interval from
        /// the keyboard when one is connected.
        /// </summary>
        public FunctionLedSetting()
        {
            // Named controls exist only after this call, so it must come before InitDialogItem and
            // the button lists.
            InitializeComponent();

            // Saves the current "settings changed" flag, because the setup below sends commands
            // that set it; the Pop further down hands the saved value back to the main window.
            AppParam.DeviceSettingsChangedStack.Push(AppParam.DeviceSettingsChanged);

            // Builds the button lists before the loops below index into them.
            InitDialogItem();

            // Init differs from every stored menu value, so SetItemSelect does not skip the stored
            // selection as unchanged.
            selectedMenuItem = AppParam.FunctionItem.Init;
            SetItemSelect(AppParam.FunctionLedSettingSelect);

            // Runs after SetItemSelect so that, for key-lighting and ShootingStar modes, the
            // restored color is sent with the mode already set.
            SelectColor(AppParam.SelectColor);
            // Paints each standard button from the color table; this leans on the count checks in
            // InitDialogItem.
            for (int iCounter = 0; iCounter < AppParam.StanderdColor.Count(); iCounter++)
            {
                StanderdButtonList[iCounter].Background = new SolidColorBrush(AppParam.StanderdColor[iCounter]);
            }
            // Paints the custom buttons from the saved custom colors.
            for (int iCounter = 0; iCounter < AppParam.CustomColor.Count(); iCounter++)
            {
                CustomButtonList[iCounter].Background = new SolidColorBrush(AppParam.CustomColor[iCounter]);
            }
            // Restores the selected custom slot; with -1 the register button stays disabled and
            // SelectRegistCustomColor returns without marking any button.
            CustomColorSelect = AppParam.CustomColorSelect;
            buttonRegistCustomColor.IsEnabled = (CustomColorSelect != -1);
            SelectRegistCustomColor(CustomColorSelect);
            // Draws the palette image once now, because the slider's change event is only hooked
            // in UserControl_Loaded.
            ColorPaletteSliderChanged(this, EventArgs.Empty);

            // Without a KeyboardEntry the sliders keep their XAML defaults.
            if (AppParam.Device == null) return;
            if (!(AppParam.Device is KeyboardEntry)) return;
            // Brightness is stored inverted on the slider: with Maximum 2, a device value of 0
            // shows as 2 and 2 shows as 0; slider_ValueChanged applies the same 2 - value mapping
            // back, so this load sends nothing new.
            var hDevice = (KeyboardEntry)AppParam.Device;

            //LEDの明るさ設定
            sliderBrightness.Value = 2 - (int)hDevice.LedBrightness;
            //ShootingStarのインターバル
            sliderInterval.Value = (int)hDevice.LedShootingStarInterval;

            //読込で変更した設定項目
            ((MainWindow)(Application.Current.MainWindow)).SetDeviceSettingsChanged(AppParam.DeviceSettingsChangedStack.Pop());
        }

        /// <summary>
        /// 画面Load
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Either can be null during shutdown; casting a null MainWindow would fail below.
            if (Application.Current == null) return;
            if (Application.Current.MainWindow == null) return;
            // The hard cast assumes the application's main window is a MainWindow.
            var hWindow = (MainWindow)(Application.Current.MainWindow);

            //Viewからのイベント処理の設定
            hWindow.device_view.ApplyKeySelect += ApplyKeySelect;   //キー選択によるLed設定
            // Each subscription here has a matching removal in UserControl_Unloaded, so reloading
            // the control does not stack duplicate handlers.
            colorPaletteSlider.ColorPaletteSliderChanged += ColorPaletteSliderChanged;
        }
        
        /// <summary>
        /// 画面離脱
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Same guards as in UserControl_Loaded, so the removals only run when the window is
            // still there.
            if (Application.Current == null) return;
            if (Application.Current.MainWindow == null) return;
            var hWindow = (MainWindow)(Application.Current.MainWindow);

            //Viewからのイベント処理の解除
            hWindow.device_view.ApplyKeySelect -= ApplyKeySelect;   //キー選択によるLed設定
            // Stops palette slider changes from reaching this panel once it has left the tree.
            colorPaletteSlider.ColorPaletteSliderChanged -= ColorPaletteSliderChanged;
        }
        #endregion

        /// <summary>
        /// ダイアログ項目初期化
        /// </summary>
        private void InitDialogItem()
        {
            // Each selection radio button binds to a pair of images, one for the unchecked state
            // and one for the checked state; the paths are escaped because the file names contain
            // spaces.
            var item = new ImageRadioButtonItem();
            item.imageUncheck = new BitmapImage(new Uri(Uri.EscapeUriString("../Resource/RF_RGB_ICON_個別設定　0　非選択.png"), UriKind.Relative));
            item.imageCheckd = new BitmapImage(new Uri(Uri.EscapeUriString("../Resource/RF_RGB_ICON_個別設定　0.png"), UriKind.Relative));
            radioDirectSelect.DataContext = item;

            // Same pattern for the first user color set.
            item = new ImageRadioButtonItem();
            item.imageUncheck = new BitmapImage(new Uri(Uri.EscapeUriString("../Resource/RF_RGB_ICON_個別設定　1　非選択.png"), UriKind.Relative));
            item.imageCheckd = new BitmapImage(new Uri(Uri.EscapeUriString("../Resource/RF_RGB_ICON_個別設定　1.png"), UriKind.Relative));
            radioUserSelect1.DataContext = item;

            // Same pattern for the second user color set.
            item = new ImageRadioButtonItem();
            item.imageUncheck = new BitmapImage(new Uri(Uri.EscapeUriString("../Resource/RF_RGB_ICON_個別設定　2　非選択.png"), UriKind.Relative));
            item.imageCheckd = new BitmapImage(new Uri(Uri.EscapeUriString("../Resource/RF_RGB_ICON_個別設定　2.png"), UriKind.Relative));
            radioUserSelect2.DataContext = item;

            // Same pattern for the third user color set.
            item = new ImageRadioButtonItem();
            item.imageUncheck = new BitmapImage(new Uri(Uri.EscapeUriString("../Resource/RF_RGB_ICON_個別設定　3　非選択.png"), UriKind.Relative));
            item.imageCheckd = new BitmapImage(new Uri(Uri.EscapeUriString("../Resource/RF_RGB_ICON_個別設定　3.png"), UriKind.Relative));
            radioUserSelect3.DataContext = item;

            // Order matters: list position is the index into AppParam.StanderdColor.
            StanderdButtonList = new List<Button>(){
                buttonDefaultColor00,  buttonDefaultColor01,  buttonDefaultColor02,  buttonDefaultColor03,  buttonDefaultColor04,
                buttonDefaultColor05,  buttonDefaultColor06,  buttonDefaultColor07,  buttonDefaultColor08,  buttonDefaultColor09
            };
            // Twenty custom buttons; buttonRegistCustomColor_Click relies on the count being even
            // to split them into two halves.
            CustomButtonList = new List<Button>(){
                buttonCustomColor00,  buttonCustomColor01,  buttonCustomColor02,  buttonCustomColor03,  buttonCustomColor04,
                buttonCustomColor05,  buttonCustomColor06,  buttonCustomColor07,  buttonCustomColor08,  buttonCustomColor09,
                buttonCustomColor10,  buttonCustomColor11,  buttonCustomColor12,  buttonCustomColor13,  buttonCustomColor14,
                buttonCustomColor15,  buttonCustomColor16,  buttonCustomColor17,  buttonCustomColor18,  buttonCustomColor19
            };

            // Debug-only checks that each button list matches its color table in length.
            Debug.Assert(StanderdButtonList.Count() == AppParam.StanderdColor.Count());
            Debug.Assert(CustomButtonList.Count() == AppParam.CustomColor.Count());
            // The inverted brightness mapping (2 - value) only covers the device range when the
            // slider tops out at 2.
            Debug.Assert(sliderBrightness.Maximum == 2);
        }

        /// <summary>
        /// LED機能選択
        /// </summary>
        private void SetItemSelect(AppParam.FunctionItem selectMenu)
        {
            // Without a connected keyboard nothing is changed, not even the label or menu.
            if (AppParam.Device == null) return;
            if (!(AppParam.Device is KeyboardEntry)) return;
            var hDevice = (KeyboardEntry)AppParam.Device;

            // Reselecting the current function does nothing, so no stop or resend happens.
            if (selectedMenuItem != selectMenu)
            {
                selectedMenuItem = selectMenu;
                // Persists the choice so the next panel instance restores it in its constructor.
                AppParam.FunctionLedSettingSelect = selectMenu;

                // Maps the function to its localized menu text; GetMenuItemID does the reverse
                // lookup, so both switches must name the same functions.
                String sMenu;
                switch (selectMenu)
                {
                    case AppParam.FunctionItem.UserSetting: sMenu = GalvaVo.Properties.Resources.UserSetting; break;
                    case AppParam.FunctionItem.RainbowWave: sMenu = GalvaVo.Properties.Resources.RainbowWave; break;
                    case AppParam.FunctionItem.PressedKeyLighting: sMenu = GalvaVo.Properties.Resources.PressedKeyLighting; break;
                    case AppParam.FunctionItem.PressedKeyLightingWithBL: sMenu = GalvaVo.Properties.Resources.PressedKeyLightingWithBL; break;
                    case AppParam.FunctionItem.ShootingStar: sMenu = GalvaVo.Properties.Resources.ShootingStar; break;
                    case AppParam.FunctionItem.DemoMode: sMenu = GalvaVo.Properties.Resources.DemoMode; break;
                    case AppParam.FunctionItem.RamdomLighting: sMenu = GalvaVo.Properties.Resources.RandomLighting; break;
                    case AppParam.FunctionItem.EffectX0x67: sMenu = GalvaVo.Properties.Resources.EffectColorBar; break;
                    case AppParam.FunctionItem.StopEffect: sMenu = GalvaVo.Properties.Resources.StopEffect; break;
                    // Unlisted values such as None and Init get an empty label and match no menu
                    // item.
                    default: sMenu = ""; break;
                }
                labelFunctionSelect.Content = sMenu;
                // Checks the menu entry whose header equals the localized text.
                AppUtil.SelectMenuItem(functonMenu, sMenu);

                // Functions without a LedSelect entry keep whatever radio button was last checked.
                if (hDevice.LedSelect.ContainsKey(selectMenu))
                {
                    // Checking a radio button raises its Checked event, so radioLedSelect_Checked
                    // can run from here as well.
                    LedSelectRadioButton(hDevice.LedSelect[selectMenu]);
                }

                // Runs after the radio update so the color area reflects the new selection mode.
                CheckDisplayColorPanel();

                // Brightness applies to every function except None; the interval slider only to
                // ShootingStar.
                gridBrightness.Visibility = (selectMenu != AppParam.FunctionItem.None) ? Visibility.Visible : Visibility.Collapsed;
                gridInterval.Visibility = (selectMenu == AppParam.FunctionItem.ShootingStar) ? Visibility.Visible : Visibility.Collapsed;

                //各LED設定時の対応キー選択ラジオボタン表示
                if (selectMenu == AppParam.FunctionItem.UserSetting
                    || selectMenu == AppParam.FunctionItem.PressedKeyLighting || selectMenu == AppParam.FunctionItem.PressedKeyLightingWithBL
                    || selectMenu == AppParam.FunctionItem.ShootingStar)
                {
                    // The user-set radios show for UserSetting and the three effects that can take
                    // a color.
                    gridUserSelect.Visibility = Visibility.Visible;
                    if (selectMenu == AppParam.FunctionItem.PressedKeyLighting || selectMenu == AppParam.FunctionItem.PressedKeyLightingWithBL
                        || selectMenu == AppParam.FunctionItem.ShootingStar)
                    {
                        // Direct color is offered only for the effects, not for UserSetting, which
                        // always paints with user sets.
                        radioDirectSelect.Visibility = Visibility.Visible;
                    }
                    else radioDirectSelect.Visibility = Visibility.Collapsed;
                }
                else gridUserSelect.Visibility = Visibility.Collapsed;

                // Loading an image into key colors only makes sense for per-key user colors.
                buttonApplyImage.Visibility = selectMenu == AppParam.FunctionItem.UserSetting ? Visibility.Visible : Visibility.Collapsed;

                //キーボードView設定変更
                var parentView = (MainWindow)(Application.Current.MainWindow);
                // Clears any preview running on the keyboard view before the new mode is set up.
                parentView.device_view.ExecluteCallClear();
                if (selectMenu == AppParam.FunctionItem.UserSetting)
                {
                    // UserSetting allows area selection on the view and draws keys from the chosen
                    // user set or direct color.
                    AppParam.AppCropMode = AppParam.CropMode.Area;
                    SetLedSelectDrawMode(selectMenu);
                    AppParam.AppKeyAnimation = AppParam.KeyAnimation.None;
                }
                else if (selectMenu == AppParam.FunctionItem.PressedKeyLighting || selectMenu == AppParam.FunctionItem.PressedKeyLightingWithBL)
                {
                    // Key-press modes draw per LedSelect and animate key presses, with no area
                    // selection.
                    AppParam.AppCropMode = AppParam.CropMode.None;
                    SetLedSelectDrawMode(selectMenu);
                    AppParam.AppKeyAnimation = AppParam.KeyAnimation.KeyPsuh;
                }
                else if (selectMenu == AppParam.FunctionItem.RainbowWave)
                {
                    // Rainbow wave draws with ParallelSpecify and starts the view's rainbow
                    // preview.
                    AppParam.AppCropMode = AppParam.CropMode.None;
                    AppParam.KeyDrawMode = AppParam.KeyDrawFrom.ParallelSpecify;
                    AppParam.AppKeyAnimation = AppParam.KeyAnimation.RainbowWave;
                    parentView.device_view.ExecluteCallRainbow();
                }
                else if (selectMenu == AppParam.FunctionItem.ShootingStar)
                {
                    // Shooting star draws per LedSelect and starts the view preview at the
                    // device's stored interval.
                    AppParam.AppCropMode = AppParam.CropMode.None;
                    SetLedSelectDrawMode(selectMenu);
                    AppParam.AppKeyAnimation = AppParam.KeyAnimation.ShootingStar;
                    parentView.device_view.ExecluteCallShootinStar(hDevice.LedShootingStarInterval);
                }
                else
                {
                    // Any other function (demo, random, color bar, stop, None) shows no drawing or
                    // animation on the view.
                    AppParam.AppCropMode = AppParam.CropMode.None;
                    AppParam.KeyDrawMode = AppParam.KeyDrawFrom.None;
                    AppParam.AppKeyAnimation = AppParam.KeyAnimation.None;
                }

                //アニメーションOFF
                var retError = hDevice.StopEffect();
                // The previous effect is stopped first; the new mode is only sent if that stop
                // succeeded, otherwise the window is told the device has an error.
                if (retError == AppParam.AppError.NoError)
                {
                    //Ledモードを送信
                    SendLedModeChange();
                }
                else
                {
                    // SendLedModeChange is skipped on this path, so LedFunction keeps its old
                    // value.
                    parentView.SetConnectedDeviceError();
                }
            }
        }

        /// <summary>
        /// メニュー項目取得
        /// </summary>
        private AppParam.FunctionItem GetMenuItemID(Object sender)
        {
            // This starting value is always overwritten by one of the branches below.
            AppParam.FunctionItem item = AppParam.FunctionItem.StopEffect;

            // Matches the clicked menu header text against the localized strings, so any header
            // text not listed here yields None.
            String title = ((MenuItem)sender).Header.ToString();
            if (title.Equals(GalvaVo.Properties.Resources.UserSetting))
            {
                item = AppParam.FunctionItem.UserSetting;
            }
            else if (title.Equals(GalvaVo.Properties.Resources.RainbowWave))
            {
                item = AppParam.FunctionItem.RainbowWave;
            }
            else if (title.Equals(GalvaVo.Properties.Resources.PressedKeyLighting))
            {
                item = AppParam.FunctionItem.PressedKeyLighting;
            }
            else if (title.Equals(GalvaVo.Properties.Resources.PressedKeyLightingWithBL))
            {
                item = AppParam.FunctionItem.PressedKeyLightingWithBL;
            }
            else if (title.Equals(GalvaVo.Properties.Resources.ShootingStar))
            {
                item = AppParam.FunctionItem.ShootingStar;
            }
            else if (title.Equals(GalvaVo.Properties.Resources.DemoMode))
            {
                item = AppParam.FunctionItem.DemoMode;
            }
            else if (title.Equals(GalvaVo.Properties.Resources.RandomLighting))
            {
                item = AppParam.FunctionItem.RamdomLighting;
            }
            else if (title.Equals(GalvaVo.Properties.Resources.EffectColorBar))
            {
                item = AppParam.FunctionItem.EffectX0x67;
            }
            else if (title.Equals(GalvaVo.Properties.Resources.StopEffect))
            {
                item = AppParam.FunctionItem.StopEffect;
            }
            else item = AppParam.FunctionItem.None;
            
            // None tells MenuItem_Click to ignore the click.
            return item;
        }

        /// <summary>
        /// メニュータップ
        /// </summary>
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Headers not found in GetMenuItemID give None and the click is ignored.
            AppParam.FunctionItem item = GetMenuItemID(sender);
            if (item != AppParam.FunctionItem.None)
            {
                SetItemSelect(item);
            }
        }

        /// <summary>
        /// カラー表示
        /// </summary>
        private void DispColorValue(Color color)
        {
            // Shows each channel as a 0 to 255 decimal number in its text box.
            textboxRgbR.Text = color.R.ToString();
            textboxRgbG.Text = color.G.ToString();
            textboxRgbB.Text = color.B.ToString();
        }

        /// <summary>
        /// カラー選択
        /// </summary>
        private void SelectColor(Color color)
        {
            // The preview button and the text boxes show the color as chosen, including pure
            // black.
            buttonSelectColor.Background = new SolidColorBrush(color);
            DispColorValue(color);
            // Pure black is turned into fully transparent black for painting; for example, RGB
            // 0,0,0 becomes ARGB 0,0,0,0 in AppParam.PaintColor, while other colors keep full
            // alpha.
            if (color.R == 0 && color.G == 0 && color.B == 0)
            {
                color = Color.FromArgb(0x00, 0x00, 0x00, 0x00);
            }
            // PaintColor is what ApplyKeySelect writes into selected keys.
            AppParam.PaintColor = color;

            // Only the effects that carry a color resend the mode on each color change;
            // UserSetting colors go out through ApplyKeySelect instead.
            if (selectedMenuItem == AppParam.FunctionItem.PressedKeyLighting
                || selectedMenuItem == AppParam.FunctionItem.PressedKeyLightingWithBL
                || selectedMenuItem == AppParam.FunctionItem.ShootingStar)
            {
                SendLedModeChange();
            
                var parentView = (MainWindow)(Application.Current.MainWindow);
                // Repaints the keyboard illumination so the preview matches the new color.
                parentView.device_view.keyboard_illum.InvalidateVisual();
            }
        }

        /// <summary>
        /// 反映色ボタン選択
        /// </summary>
        private void buttonColor_Click(object sender, RoutedEventArgs e)
        {
            // AppParam.SelectColor is set before SelectColor because SendLedModeChange reads it
            // for the effect color.
            AppParam.SelectColor = ((SolidColorBrush)((Button)sender).Background).Color;
            SelectColor(((SolidColorBrush)((Button)sender).Background).Color);
        }

        /// <summary>
        /// カスタムカラー登録
        /// </summary>
        private void RegistCustomColor(int index, Color color)
        {
            // -1 is the "nothing selected" value and is skipped before the range check.
            if (index == -1) return;
            // Any other index outside the button list is also ignored, so a bad slot never writes
            // to the color table.
            if ((index < 0) || (CustomButtonList.Count <= index)) return;

            // Updates both the button and AppParam.CustomColor so they stay in step.
            CustomButtonList[index].Background = new SolidColorBrush(color);
            AppParam.CustomColor[index] = color;
        }

        /// <summary>
        /// カスタムカラー選択
        /// </summary>
        private void SelectRegistCustomColor(int index)
        {
            // Same guards as RegistCustomColor: -1 and out-of-range indices change nothing.
            if (index == -1) return;
            if ((index < 0) || (CustomButtonList.Count <= index)) return;

            // Keeps the persisted selection and the static copy equal.
            AppParam.CustomColorSelect = index;
            CustomColorSelect = index;
            // Exactly one custom button ends up marked as IsDefault, the selected one; others are
            // cleared, and unchanged buttons are left alone.
            for(int c = 0; c < AppParam.CustomColor.Count(); c++)
            {
                var hasSel = (c == index);
                if (CustomButtonList[c].IsDefault != hasSel)
                {
                    CustomButtonList[c].IsDefault = hasSel;
                }
            }
        }

        /// <summary>
        /// カスタムカラー選択ボタン選択
        /// </summary>
        private void buttonCustomColor_Click(object sender, RoutedEventArgs e)
        {
            // The handler can be shared by any button; non-buttons and buttons not in the custom
            // list are ignored.
            var btn = sender as Button;
            if (btn == null) return;

            var index = CustomButtonList.IndexOf(btn);
            if (index == -1) return;

            // Set first so that SendLedModeChange, reached through SelectColor, sends this color.
            AppParam.SelectColor = ((SolidColorBrush)btn.Background).Color;
            SelectColor(((SolidColorBrush)btn.Background).Color);
            // Once a slot is chosen, the current color may be saved into it.
            buttonRegistCustomColor.IsEnabled = true;
            // Marks the clicked slot so the register button writes there.
            SelectRegistCustomColor(index);
        }

        /// <summary>
        /// カスタムカラー選択反映
        /// </summary>
        private void buttonRegistCustomColor_Click(object sender, RoutedEventArgs e)
        {
            // The register button is only enabled after a slot is chosen; the return guards
            // release builds as well.
            Debug.Assert(CustomColorSelect != -1);
            if (CustomColorSelect == -1) return;

            // Saves the current color into the selected slot, then moves the selection on.
            RegistCustomColor(CustomColorSelect, AppParam.SelectColor);
            // Moves through the slots by alternating halves: with 20 buttons the half is 10, so 0
            // goes to 10, 10 to 1, 1 to 11, up to 9 to 19 and 19 back to 0, reaching every slot
            // once per cycle.
            var index = 0;
            // The stepping formula needs an even count to pair each slot with one in the other
            // half.
            Debug.Assert(CustomButtonList.Count % 2 == 0);
            // First half: jump to the slot at the same position in the second half, for example 3
            // becomes 13.
            if (CustomColorSelect < CustomButtonList.Count / 2)
            {
                index = CustomColorSelect + (CustomButtonList.Count / 2);
            }
            else
            {
                // Second half: the last slot wraps to 0, others go to the next slot of the first
                // half, for example 13 becomes 13 - 9 = 4.
                index = (CustomColorSelect >= (CustomButtonList.Count - 1)) ? 0 : CustomColorSelect - ((CustomButtonList.Count / 2) - 1);
            }

            Debug.Assert(0 <= index && index < CustomButtonList.Count);
            // Clamps to a valid index in release builds, where the assert above is not checked.
            index = Math.Max(0, Math.Min(CustomButtonList.Count - 1, index));
            SelectRegistCustomColor(index);
        }

        /// <summary>
        /// 色選択カラーパレットマウスLeftButtonDown
        /// </summary>
        private void imageColorPicker_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Only an Image can be sampled; other senders are ignored.
            var hSender = sender as Image;
            if (hSender == null) return;

            // Capturing the mouse lets MouseMove keep picking colors while the button is held,
            // even outside the image.
            if (!hSender.IsMouseCaptured)
            {
                hSender.Focus();
                hSender.CaptureMouse();

                var point = e.GetPosition(hSender);
                // The palette control converts the click position, scaled by the image's rendered
                // size, into a color.
                var color = colorPaletteSlider.GetColorPickerColor((int)point.X, (int)point.Y, (int)hSender.ActualWidth, (int)hSender.ActualHeight);

                AppParam.SelectColor = color;
                SelectColor(color);
            }
        }

        /// <summary>
        /// 色選択カラーパレットマウスMove
        /// </summary>
        private void imageColorPicker_MouseMove(object sender, MouseEventArgs e)
        {
            // The bounds use Width and Height, while the sampling call below uses ActualWidth and
            // ActualHeight.
            var rect = new Rect(0, 0, ((Image)sender).Width, ((Image)sender).Height);
            var point = e.GetPosition((Image)sender);
            // While dragging, the point is clamped into the image, for example X -5 becomes 0 and
            // X equal to Width becomes Width - 1, so leaving the image keeps picking edge colors.
            if (((Image)sender).IsMouseCaptured)
            {
                point.X = (point.X < rect.Left) ? rect.Left : (point.X >= rect.Right) ? rect.Right - 1 : point.X;
                point.Y = (point.Y < rect.Top) ? rect.Top : (point.Y >= rect.Bottom) ? rect.Bottom - 1 : point.Y;
            }
            // Without capture no color is picked, so plain hovering changes nothing.
            if (rect.Contains(point) == true)
            {
                if (((Image)sender).IsMouseCaptured)
                {
                    var color = colorPaletteSlider.GetColorPickerColor((int)point.X, (int)point.Y, (int)((Image)sender).ActualWidth, (int)((Image)sender).ActualHeight);
                
                    // The text boxes update while the drag continues; SelectColor also refreshes
                    // them.
                    DispColorValue(color);

                    // Set before SelectColor so any effect resend uses the dragged color.
                    AppParam.SelectColor = color;
                    SelectColor(color);
                }
            }
        }

        /// <summary>
        /// 色選択カラーパレットマウスLeftButtonUp
        /// </summary>
        private void imageColorPicker_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Ends the drag started in MouseLeftButtonDown.
            if (((Image)sender).IsMouseCaptured)
            {
                ((Image)sender).ReleaseMouseCapture();

                // Rewrites the text boxes from the preview button, the color the drag last
                // applied.
                DispColorValue(((SolidColorBrush)buttonSelectColor.Background).Color);
            }
        }

        /// <summary>
        /// 色選択カラーパレットLostMouseCapture
        /// </summary>
        private void imageColorPicker_LostMouseCapture(object sender, MouseEventArgs e)
        {
            // Only acts while the image still reports capture, releasing it and rewriting the text
            // boxes from the preview button's color.
            if (((Image)sender).IsMouseCaptured)
            {
                ((Image)sender).ReleaseMouseCapture();

                // Same text-box refresh as on button up.
                DispColorValue(((SolidColorBrush)buttonSelectColor.Background).Color);
            }
        }

        /// <summary>
        /// 色相Slider ValudChanged
        /// </summary>
        private void ColorPaletteSliderChanged(object sender, EventArgs e)
        {
            // Rebuilds the palette image from the slider's current state; also called once from
            // the constructor.
            imageColorPalette.Source = colorPaletteSlider.GetImage();
        }

        /// <summary>
        /// Slider値変更
        /// </summary>
        private void slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Slider changes are not applied without a connected keyboard.
            if (AppParam.Device == null) return;
            if (!(AppParam.Device is KeyboardEntry)) return;
            var hDevice = (KeyboardEntry)AppParam.Device;

            // One handler serves both the brightness and the interval sliders.
            var slider = sender as Slider;
            if (slider == null) return;

            //スライダー初期化時の処理変更
            double newValue = Math.Round((slider.Value - slider.Minimum) / slider.SmallChange) * slider.SmallChange;
            // Snaps the offset from Minimum to a multiple of SmallChange; with Minimum 0 and
            // SmallChange 1, a value of 1.4 becomes 1, and setting Value raises this handler again
            // with the snapped value.
            if ((slider.Value - slider.Minimum) * slider.SmallChange != newValue)
            {
                slider.Value = newValue;

            }

            //LED明るさ設定
            if (slider == sliderBrightness)
            {
                // Brightness is not sent while no function is selected.
                if (selectedMenuItem != AppParam.FunctionItem.None)
                {
                    // Inverts the slider back to the device scale: slider 2 gives brightness 0 and
                    // slider 0 gives 2.
                    var ledBrightness = (AppParam.LedBrightness)(2 - (int)(slider.Value));
                    // Only a real change reaches the device, so the constructor's load of the same
                    // value sends nothing.
                    if (hDevice.LedBrightness != ledBrightness)
                    {
                        //明るさ設定
                        hDevice.LedBrightness = ledBrightness;
                        // Sends the new brightness and marks the settings as changed in the main
                        // window.
                        hDevice.CMD_SetBright((int)hDevice.LedBrightness);
                        ((MainWindow)(Application.Current.MainWindow)).SetDeviceSettingsChanged(true);
                    }
                }
            }

            //ShootingStar カラー移動時間 / 速度
            if (slider == sliderInterval)
            {
                //ShootingStar選択中であれば
                if (selectedMenuItem == AppParam.FunctionItem.ShootingStar)
                {
                    // The slider value is used directly as the LedInterval value, with no
                    // inversion.
                    var ledInterval = (AppParam.LedInterval)(int)slider.Value;
                    // Sends only on a real change and only while ShootingStar is the active
                    // function.
                    if (hDevice.LedShootingStarInterval != ledInterval)
                    {
                        //カラー隙間時間/速度
                        hDevice.LedShootingStarInterval = ledInterval;
                        // SendLedModeChange reads the interval from sliderInterval, so the new
                        // value goes out with it.
                        SendLedModeChange();

                        //ワイプ開始
                        var parentView = (MainWindow)(Application.Current.MainWindow);
                        // Restarts the view preview at the new interval so it matches the device.
                        parentView.device_view.ExecluteCallShootinStar(hDevice.LedShootingStarInterval);
                        parentView.SetDeviceSettingsChanged(true);
                    }
                }
            }
        }

        /// <summary>キー選択によるLed設定</summary>
        private void ApplyKeySelect(object sender, EventArgs e)
        {
            // Applies the paint color to every key selected on the view, but only for UserSetting
            // with a user set chosen.
            bool hasChanged = false;
            // Raised by the keyboard view after a key selection; ignored without a keyboard.
            if (AppParam.Device == null) return;
            if (!(AppParam.Device is KeyboardEntry)) return;
            var hDevice = (KeyboardEntry)AppParam.Device;

            //Led表示 ユーザー定義の場合
            if (selectedMenuItem == AppParam.FunctionItem.UserSetting)
            {
                // Maps the chosen user set to its slot in each key's UserColor: set 1 is 0, set 2
                // is 1, set 3 is 2; any other choice gives -1 and skips the update.
                var index = -1;
                switch (hDevice.LedSelect[selectedMenuItem])
                {
                    case AppParam.ColorSelect.UserSetting1: index = 0; break;
                    case AppParam.ColorSelect.UserSetting2: index = 1; break;
                    case AppParam.ColorSelect.UserSetting3: index = 2; break;
                    default: index = -1; break;
                }
                if (index != -1)
                {
                    //mViewにも反映
                    for (int loop = 0; loop < hDevice.KeytopList.Count(); loop++)
                    {
                        // Only keys the view marks as selected take the paint color; a transparent
                        // black paint is stored as such.
                        if (hDevice.KeytopList[loop].Select == true)
                        {
                            hDevice.KeytopList[loop].UserColor[index] = AppParam.PaintColor;
                            hasChanged = true;
                        }
                    }
                    //変更があればデバイスへ送信
                    if (hasChanged)
                    {
                        // Sends once after the loop rather than per key, and only when at least
                        // one key was selected.
                        SendLedModeChange();
                    }
                }
            }
        }

        /// <summary>
        /// LED"User"設定
        /// </summary>
        private AppParam.AppError SendUserColorCmd(AppParam.ColorSelect select)
        {
            // Returns BadDevice without a keyboard; a choice that is not a user set sends nothing
            // and returns NoError.
            AppParam.AppError retError = AppParam.AppError.NoError;
            if (AppParam.Device == null)
            {
                retError = AppParam.AppError.BadDevice;
                return retError;
            }
            if (!(AppParam.Device is KeyboardEntry))
            {
                retError = AppParam.AppError.BadDevice;
                return retError;
            }
            var hDevice = (KeyboardEntry)AppParam.Device;

            //ユーザー1,2,3選択ラジオの状態に合わせて送信値決定
            var index = -1;
            // Same user-set-to-slot mapping as in ApplyKeySelect.
            switch (select)
            {
                case AppParam.ColorSelect.UserSetting1: index = 0; break;
                case AppParam.ColorSelect.UserSetting2: index = 1; break;
                case AppParam.ColorSelect.UserSetting3: index = 2; break;
                default: index = -1; break;
            }
            // Unlisted codes stay transparent black in the buffers sent below.
            if (index != -1)
            {
                //送信する色を生成
                var keyColor = AppUtil.Alloc<Color>(128, Color.FromArgb(0x00, 0x00, 0x00, 0x00));
                var indicatorColor = AppUtil.Alloc<Color>(4, Color.FromArgb(0x00, 0x00, 0x00, 0x00));
                // Each keytop's Code is its index into the buffer of its type, so buttons and
                // indicators each fill their own array.
                for (int loop = 0; loop < hDevice.KeytopList.Count(); loop++)
                {
                    if (hDevice.KeytopList[loop].Type == AppParam.KeytopEntryType.Button)
                    {
                        // A Code outside 0 to 127 would fall outside this buffer.
                        keyColor[hDevice.KeytopList[loop].Code] = hDevice.KeytopList[loop].UserColor[index];
                    }
                    else if (hDevice.KeytopList[loop].Type == AppParam.KeytopEntryType.LedIndicator)
                    {
                        // Indicator codes index the 4-entry buffer.
                        indicatorColor[hDevice.KeytopList[loop].Code] = hDevice.KeytopList[loop].UserColor[index];
                    }
                }
                //デバイスへ送信
                //Keyboard
                retError = hDevice.CMD_SetUserLedSetting(index, keyColor, true);
                // The indicator colors are only sent when the key colors went through; the first
                // error is returned.
                if (retError == AppParam.AppError.NoError)
                {
                    //Indicator
                    retError = hDevice.CMD_SetIndicatorLed(index, indicatorColor, true);
                }
            }
            // NoError here can mean either both sends succeeded or nothing was sent.
            return retError;
        }

        /// <summary>
        /// 個別ユーザー設定選択更新
        /// </summary>
        private void LedSelectRadioButton(AppParam.ColorSelect select)
        {
            // Checks the matching radio button; values with no button leave the current check as
            // it is.
            switch (select)
            {
                case AppParam.ColorSelect.UserSetting1: radioUserSelect1.IsChecked = true; break;
                case AppParam.ColorSelect.UserSetting2: radioUserSelect2.IsChecked = true; break;
                case AppParam.ColorSelect.UserSetting3: radioUserSelect3.IsChecked = true; break;
                case AppParam.ColorSelect.DirectSelect: radioDirectSelect.IsChecked = true; break;
            }
            // Redraws the keyboard view for the new selection.
            var parentView = (MainWindow)(Application.Current.MainWindow);
            parentView.device_view.keyboard_illum.InvalidateVisual();
        }

        /// <summary>
        /// LedSelectによる描画方法設定
        /// </summary>
        private void SetLedSelectDrawMode(AppParam.FunctionItem selectMenu)
        {
            // Leaves KeyDrawMode unchanged without a keyboard or when the function has no
            // LedSelect entry.
            if (AppParam.Device == null) return;
            if (!(AppParam.Device is KeyboardEntry)) return;
            var hDevice = (KeyboardEntry)AppParam.Device;

            // Maps the selection to how the view draws keys: a user set draws that set's colors,
            // direct select draws one specified color.
            if (hDevice.LedSelect.ContainsKey(selectMenu))
            {
                switch (hDevice.LedSelect[selectMenu])
                {
                    case AppParam.ColorSelect.UserSetting1: AppParam.KeyDrawMode = AppParam.KeyDrawFrom.UserSetting1; break;
                    case AppParam.ColorSelect.UserSetting2: AppParam.KeyDrawMode = AppParam.KeyDrawFrom.UserSetting2; break;
                    case AppParam.ColorSelect.UserSetting3: AppParam.KeyDrawMode = AppParam.KeyDrawFrom.UserSetting3; break;
                    case AppParam.ColorSelect.DirectSelect: AppParam.KeyDrawMode = AppParam.KeyDrawFrom.SingleSpecify; break;
                    // Any other selection turns key drawing off.
                    default: AppParam.KeyDrawMode = AppParam.KeyDrawFrom.None; break;
                }
            }
        }

        /// <summary>
        /// ラジオ選択変更
        /// </summary>
        private void radioLedSelect_Checked(object sender, RoutedEventArgs e)
        {
            // Also runs when LedSelectRadioButton checks a button from code.
            if (AppParam.Device == null) return;
            if (!(AppParam.Device is KeyboardEntry)) return;
            var hDevice = (KeyboardEntry)AppParam.Device;

            // Finds which radio was checked; an unknown sender gives None.
            AppParam.ColorSelect ret = AppParam.ColorSelect.None;
            if (sender == radioUserSelect1)
            {
                ret = AppParam.ColorSelect.UserSetting1;
            }
            else if (sender == radioUserSelect2)
            {
                ret = AppParam.ColorSelect.UserSetting2;
            }
            else if (sender == radioUserSelect3)
            {
                ret = AppParam.ColorSelect.UserSetting3;
            }
            else if (sender == radioDirectSelect)
            {
                ret = AppParam.ColorSelect.DirectSelect;
            }
            else ret = AppParam.ColorSelect.None;

            // Functions without a LedSelect entry take no radio choice, and the color panel is
            // left as it is.
            if (hDevice.LedSelect.ContainsKey(selectedMenuItem))
            {
                //選択値変更時の反映
                if (ret != AppParam.ColorSelect.None)
                {
                    // Stores the choice on the device entry, then updates the view mode and sends
                    // the mode so the keyboard uses the new set.
                    hDevice.LedSelect[selectedMenuItem] = ret;
                    SetLedSelectDrawMode(selectedMenuItem);
                    SendLedModeChange();

                    var parentView = (MainWindow)(Application.Current.MainWindow);
                    parentView.device_view.keyboard_illum.InvalidateVisual();
                }
                // Runs even when the sender was unknown, so the color area still follows the
                // stored selection.
                CheckDisplayColorPanel();
            }
        }

        /// <summary>
        /// 共通色選択領域表示を変更
        /// </summary>
        private void CheckDisplayColorPanel()
        {
            // Defaults to hidden; the early returns below leave the grid untouched.
            var eVisibility = Visibility.Collapsed;

            // Needs the keyboard to read LedSelect.
            if (AppParam.Device == null) return;
            if (!(AppParam.Device is KeyboardEntry)) return;
            var hDevice = (KeyboardEntry)AppParam.Device;

            // The shared color area is needed when a color is chosen by hand.
            switch (selectedMenuItem)
            {
                // UserSetting always shows the color area.
                case AppParam.FunctionItem.UserSetting:
                    // UserSetting paints keys with PaintColor, so the color picker is needed.
                    eVisibility = Visibility.Visible;
                    // Leaves the switch with the area visible.
                    break;
                // The three color-taking effects show the area only when set to direct color.
                case AppParam.FunctionItem.PressedKeyLighting:
                // Same rule as PressedKeyLighting.
                case AppParam.FunctionItem.PressedKeyLightingWithBL:
                // Same rule as PressedKeyLighting.
                case AppParam.FunctionItem.ShootingStar:
                    // These effects keep a LedSelect entry, which is indexed here without a check.
                    eVisibility = (hDevice.LedSelect[selectedMenuItem] == AppParam.ColorSelect.DirectSelect) ? Visibility.Visible : Visibility.Collapsed;
                    // Leaves the switch with the result of the test.
                    break;
                // Other functions have no user-chosen color.
                default:
                    // Hidden for every other function.
                    eVisibility = Visibility.Collapsed;
                    // Leaves the switch with the area hidden.
                    break;
            }

            // Only writes Visibility when it really changes.
            if (gridColorSelect.Visibility != eVisibility)
            {
                // Applies the new visibility.
                gridColorSelect.Visibility = eVisibility;
            }
        }

        /// <summary>
        /// Leaving any RGB box applies all three boxes as one color without moving focus.
        /// </summary>
        private void textboxRgb_LostFocus(object sender, RoutedEventArgs e)
        {
            // Null means no focus move after applying.
            RegularRGB(null);
        }

        /// <summary>
        /// 標準化
        /// </summary>
        private void RegularRGB(TextBox NextTextBox)
        {
            // Reads all three boxes; text that does not parse as an int becomes 0.
            int iR;
            if (!(int.TryParse(textboxRgbR.Text, out iR)))
            {
                iR = 0;
            }
            int iG;
            if (!(int.TryParse(textboxRgbG.Text, out iG)))
            {
                iG = 0;
            }
            int iB;
            if (!(int.TryParse(textboxRgbB.Text, out iB)))
            {
                iB = 0;
            }
            // Clamps each channel to 0 to 255, for example 300 becomes 255 and -4 becomes 0, so
            // the byte casts below cannot wrap.
            iR = iR < 0 ? 0 : 255 < iR ? 255 : iR;
            iG = iG < 0 ? 0 : 255 < iG ? 255 : iG;
            iB = iB < 0 ? 0 : 255 < iB ? 255 : iB;

            // Stored first because SelectColor may send it to the device.
            AppParam.SelectColor = Color.FromRgb((byte)iR, (byte)iG, (byte)iB);
            // SelectColor rewrites the boxes with the clamped values.
            SelectColor(AppParam.SelectColor);

            // Moves focus to the next box and selects its text so typing replaces it.
            if (NextTextBox != null)
            {
                NextTextBox.Focus();
                NextTextBox.Select(0, NextTextBox.Text.Length);
            }
        }

        /// <summary>
        /// Tab and Return in the RGB boxes apply the typed color; other keys pass through.
        /// </summary>
        private void textboxRgbR_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Only Tab and Return are handled.
            switch (e.Key)
            {
                // Tab cycles R to G to B and back to R; with either Shift key held it cycles the
                // other way.
                case Key.Tab:
                    {
                        // Stays null when the sender is none of the three boxes.
                        TextBox textBox = null;
                        // From R, Shift+Tab wraps to B and Tab moves to G.
                        if (sender == textboxRgbR)
                        {
                            // Either Shift key counts as held.
                            if ((Keyboard.GetKeyStates(Key.LeftShift) & KeyStates.Down) == KeyStates.Down ||
                                (Keyboard.GetKeyStates(Key.RightShift) & KeyStates.Down) == KeyStates.Down)
                            {
                                // Shift+Tab from R wraps round to B.
                                textBox = textboxRgbB;
                            }
                            else
                            {
                                // Plain Tab from R moves to G.
                                textBox = textboxRgbG;
                            }
                        }
                        else if (sender == textboxRgbG)
                        {
                            // From G, Shift+Tab moves to R and Tab moves to B.
                            if ((Keyboard.GetKeyStates(Key.LeftShift) & KeyStates.Down) == KeyStates.Down ||
                                (Keyboard.GetKeyStates(Key.RightShift) & KeyStates.Down) == KeyStates.Down)
                            {
                                // Shift+Tab from G moves to R.
                                textBox = textboxRgbR;
                            }
                            else
                            {
                                // Plain Tab from G moves to B.
                                textBox = textboxRgbB;
                            }
                            // Marks the key handled so the default Tab focus move does not follow.
                            e.Handled = true;
                        }
                        else if (sender == textboxRgbB)
                        {
                            // From B, Shift+Tab moves to G and Tab wraps to R.
                            if ((Keyboard.GetKeyStates(Key.LeftShift) & KeyStates.Down) == KeyStates.Down ||
                                (Keyboard.GetKeyStates(Key.RightShift) & KeyStates.Down) == KeyStates.Down)
                            {
                                // Shift+Tab from B moves to G.
                                textBox = textboxRgbG;
                            }
                            else
                            {
                                // Plain Tab from B wraps round to R.
                                textBox = textboxRgbR;
                            }
                            // Marks the key handled so the default Tab focus move does not follow.
                            e.Handled = true;
                        }

                        // Applies the color and moves focus only when a target box was found.
                        if (textBox != null)
                        {
                            // Applies the three boxes and moves focus to the target.
                            RegularRGB(textBox);
                            // Stops the default Tab focus move.
                            e.Handled = true;
                        }

                        // Leaves the Tab case.
                        break;
                    }

                // Return applies the color and keeps focus in the same box, selecting its text.
                case Key.Return:
                    {
                        // Only the three RGB boxes react to Return.
                        var nextTextBox = sender as TextBox;
                        // Any other sender is left alone.
                        if (nextTextBox != null && ((nextTextBox == textboxRgbR) || (nextTextBox == textboxRgbG) || (nextTextBox == textboxRgbB)))
                        {
                            // Passing the sender as the next box keeps focus there and selects its
                            // text.
                            RegularRGB(nextTextBox);
                            // Marks Return as handled.
                            e.Handled = true;
                        }
                        // Leaves the Return case.
                        break;
                    }
            }
        }

        /// <summary>
        /// Blocks typed text when the box text with it appended would not parse as an unsigned
        /// integer, so signs, letters and spaces are refused, for example "12" plus "a"; large
        /// numbers pass and are clamped later in RegularRGB.
        /// </summary>
        private void textboxRgb_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Non-text-box senders are not filtered.
            var hTextbox = sender as TextBox;
            if (hTextbox != null)
            {
                // The new text is appended to the end of the current text.
                String sText = hTextbox.Text + e.Text;

                // Only whether the parse succeeds is used.
                uint result;
                // Any text that would not parse as an unsigned integer makes this false.
                bool ret = uint.TryParse(sText, out result);
                // Handled true discards the input.
                e.Handled = !ret;
            }
        }

        /// <summary>
        /// 各LED設定時の設定情報送信
        /// </summary>
        private void SendLedModeChange()
        {
            // Called after any change that the keyboard must see; it does nothing without a
            // keyboard.
            if (AppParam.Device == null) return;
            if (!(AppParam.Device is KeyboardEntry)) return;
            // The connected device as a keyboard entry.
            var hDevice = (KeyboardEntry)AppParam.Device;

            // Functions with no command here, such as None or Init, keep NoError and send nothing.
            var retError = AppParam.AppError.NoError;
            // UserSetting sends the full per-key color tables of the chosen user set.
            if (selectedMenuItem == AppParam.FunctionItem.UserSetting)
            {
                // The LedSelect value for UserSetting chooses which set is sent.
                retError = SendUserColorCmd(hDevice.LedSelect[selectedMenuItem]);
            }
            else if (selectedMenuItem == AppParam.FunctionItem.RainbowWave)
            {
                // Rainbow wave needs no color or selection.
                retError = hDevice.CMD_EffectRainbowWave();
            }
            else if (selectedMenuItem == AppParam.FunctionItem.PressedKeyLighting)
            {
                // Key-press effects send the LedSelect choice and the current selected color.
                retError = hDevice.CMD_EffectKeyDown(hDevice.LedSelect[selectedMenuItem], AppParam.SelectColor);
            }
            else if (selectedMenuItem == AppParam.FunctionItem.PressedKeyLightingWithBL)
            {
                // Same inputs as PressedKeyLighting, sent with a different command.
                retError = hDevice.CMD_EffectKeyDownWhite(hDevice.LedSelect[selectedMenuItem], AppParam.SelectColor);
            }
            else if (selectedMenuItem == AppParam.FunctionItem.ShootingStar)
            {
                // Shooting star also sends the interval read from the slider at this moment.
                retError = hDevice.CMD_EffectShootingStar(hDevice.LedSelect[selectedMenuItem], (AppParam.LedInterval)(int)sliderInterval.Value, AppParam.SelectColor);
            }
            else if (selectedMenuItem == AppParam.FunctionItem.DemoMode)
            {
                // Demo mode has no parameters.
                retError = hDevice.CMD_EffectDemoMode();
            }
            else if (selectedMenuItem == AppParam.FunctionItem.RamdomLighting)
            {
                // Random lighting has no parameters.
                retError = hDevice.CMD_EffectRandomMode();
            }
            else if (selectedMenuItem == AppParam.FunctionItem.EffectX0x67)
            {
                // The color bar effect has no parameters.
                retError = hDevice.CMD_EffectColorBar();
            }
            else if (selectedMenuItem == AppParam.FunctionItem.StopEffect)
            {
                // Stop turns the LEDs off through its own command.
                retError = hDevice.CMD_StopLedLight();
            }

            // Reports the result to the main window.
            var parentView = (MainWindow)(Application.Current.MainWindow);
            // Success marks unsaved changes unless no function is selected; any error is shown as
            // a device error.
            if (retError == AppParam.AppError.NoError)
            {
                // None sends nothing and so is not marked as changed.
                if (selectedMenuItem != AppParam.FunctionItem.None)
                {
                    // Marks the settings as changed in the main window.
                    parentView.SetDeviceSettingsChanged(true);
                }
            }
            else
            {
                // Shows the device error in the main window.
                parentView.SetConnectedDeviceError();
            }

            // Runs whatever the result, so the device entry records the function and color even
            // when sending failed.
            hDevice.LedFunction = selectedMenuItem;
            // Only functions that keep a color entry record the selected color.
            if (hDevice.LedColor.ContainsKey(selectedMenuItem))
            {
                // Stores the selected color for this function.
                hDevice.LedColor[selectedMenuItem] = AppParam.SelectColor;
            }
        }

        /// <summary>
        /// 画像反映
        /// </summary>
        private void buttonApplyImage_Click(object sender, RoutedEventArgs e)
        {
            // Maps an image file onto the current user set by sampling one color per key.
            if (AppParam.Device == null) return;
            if (!(AppParam.Device is KeyboardEntry)) return;
            var hDevice = (KeyboardEntry)AppParam.Device;

            // The dialog opens in the folder of the last picked image with that file name filled
            // in.
            OpenFileDialog dlg = new OpenFileDialog();
            // Common raster formats only.
            dlg.Filter = "Image|*.BMP;*.GIF;*.JPG;*.JPEG;*.PNG;*.TIF;*.TIFF";
            // Starts in the folder of the stored image path.
            dlg.InitialDirectory = AppUtil.PathAddBackslash(AppUtil.GetDirectoryName(FunctionLedSetting.ImagePath));
            // Prefills the last picked file name.
            dlg.FileName = System.IO.Path.GetFileName(FunctionLedSetting.ImagePath);
            // Cancel skips everything.
            if (dlg.ShowDialog().Value)
            {
                // Remembered even if loading fails below.
                FunctionLedSetting.ImagePath = dlg.FileName;
                // Exceptions derived from SystemException, such as file or format errors, are
                // swallowed, leaving key colors as they were.
                try
                {
                    // Only images that load as a Bitmap are processed; otherwise nothing happens.
                    using (var image = System.Drawing.Image.FromFile(dlg.FileName))
                    using (var bitmap = image as System.Drawing.Bitmap)
                    //ViewのSizeに画像サイズをリサイズ
                    using (var resize = new System.Drawing.Bitmap(
                        (int)hDevice.KeytopFrame.Width, (int)hDevice.KeytopFrame.Height))
                    using (var extract = new System.Drawing.Bitmap(3, 3))
                    if (bitmap != null)
                    {
                        // Scales the whole image into a bitmap the size of the key area, so key
                        // frames can be read in its pixel space.
                        var g1 = System.Drawing.Graphics.FromImage(resize);
                        // Bilinear scaling blends neighboring pixels while resizing.
                        g1.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.Bilinear;
                        // The target covers the whole key-area bitmap.
                        var destinationRectangle = new System.Drawing.Rectangle(0, 0,
                            (int)hDevice.KeytopFrame.Width, (int)hDevice.KeytopFrame.Height);
                        // The source starts as the whole image.
                        var sourceRectangle = new System.Drawing.Rectangle(0, 0, bitmap.Width, bitmap.Height);
                        // For images at least 2 pixels wide or high, the source rectangle is one
                        // pixel narrower or shorter, leaving out the last column or row.
                        if (2 <= sourceRectangle.Width)
                        {
                            // One column is left out of the source.
                            sourceRectangle.Width--;
                        }
                        // Same rule for height.
                        if (2 <= sourceRectangle.Height)
                        {
                            // One row is left out of the source.
                            sourceRectangle.Height--;
                        }
                        // Smoothing is turned off before the scaled draw.
                        g1.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;
                        // Draws the image scaled into the key-area bitmap.
                        g1.DrawImage(bitmap, destinationRectangle, sourceRectangle, System.Drawing.GraphicsUnit.Pixel);

                        //選択されたLed設定タイプを決める
                        var index = -1;
                        // This indexer needs a LedSelect entry for the current function.
                        switch (hDevice.LedSelect[selectedMenuItem])
                        {
                            // User set 1 fills slot 0.
                            case AppParam.ColorSelect.UserSetting1: index = 0; break;
                            // User set 2 fills slot 1.
                            case AppParam.ColorSelect.UserSetting2: index = 1; break;
                            // User set 3 fills slot 2.
                            case AppParam.ColorSelect.UserSetting3: index = 2; break;
                            // Other choices give -1.
                            default: index = -1; break;
                        }

                        //キーTop個別処理
                        var g2 = System.Drawing.Graphics.FromImage(extract);
                        // The next line overwrites this setting.
                        g2.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.Bilinear;
                        // High-quality bilinear is the mode used for the shrink.
                        g2.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBilinear;
                        // Despite its name this is the destination: the whole 3 by 3 bitmap.
                        var srcECRect = new System.Drawing.Rectangle(0, 0, 3, 3);
                        // Replaced for each key by that key's source area.
                        var dstECRect = new System.Drawing.Rectangle(0, 0, 1, 1);
                        // Each keytop gets one sampled color.
                        for (int loop = 0; loop < hDevice.KeytopList.Count(); loop++)
                        {
                            // Frame[0] is in view coordinates; subtracting the key-area origin
                            // puts it in the resized bitmap's pixels, for example a key at X 120
                            // with the area at X 20 samples from X 100.
                            Rect srcRect = hDevice.KeytopList[loop].Frame[0];
                            // Moves the frame by minus the key-area origin.
                            srcRect.Offset(-hDevice.KeytopFrame.X, -hDevice.KeytopFrame.Y);
                            // The key's area in the resized bitmap, truncated to whole pixels.
                            dstECRect = new System.Drawing.Rectangle((int)srcRect.X, (int)srcRect.Y, (int)srcRect.Width, (int)srcRect.Height);
                            // The DrawImage overload takes the destination before the source, so
                            // the key's area is shrunk into the 3 by 3 bitmap.
                            g2.DrawImage(resize, srcECRect, dstECRect, System.Drawing.GraphicsUnit.Pixel);

                            // The center pixel (1, 1) of the shrunk area stands for the key.
                            System.Drawing.Color color = extract.GetPixel(1, 1);
                            // Alpha is dropped so the stored color is fully opaque.
                            hDevice.KeytopList[loop].UserColor[index] = Color.FromRgb((byte)color.R, (byte)color.G, (byte)color.B);

                            //View用
                            var border = new System.Drawing.Pen(color, 4);
                            // Insets the outline by 4 pixels on every side.
                            dstECRect.Inflate(-4, -4);
                            // Draws the outline onto the resized bitmap.
                            g1.DrawRectangle(border, dstECRect);
                            // The pen is disposed per key because it is created per key.
                            border.Dispose();
                        }
                        // Both Graphics objects are released before the sends below.
                        g2.Dispose();
                        // Releases the Graphics drawing into the resized bitmap.
                        g1.Dispose();

                        //送信 & Viewへの反映
                        SendLedModeChange();
                        // The main window holds the keyboard view.
                        var parentView = (MainWindow)(Application.Current.MainWindow);
                        // Redraws the keyboard view with the new key colors.
                        parentView.device_view.keyboard_illum.InvalidateVisual();
                    }
                }
                catch (SystemException) { }
            }
        }
    }
}
