/*
 * Shows and edits a mouse's LED colour, brightness and indicator and logo switches, and keeps the
 * controls in step with the device. Each edit handler sends the full LED state through
 * CMD_SetLedSetting. It updates the MouseEntry model only when the command succeeds and otherwise
 * reports a device error. UpdateLedSettings reads the whole settings record back from the device,
 * copies it into the shared MouseEntry, and then refreshes the colour buttons, slider and check
 * boxes from that model. While the control is loaded, a one-second DispatcherTimer repeats that
 * read so changes made on the device itself show up in the panel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace GalvaVo.FunctionPanel
{
    /// <summary>
    /// Interaction logic for FunctionMLedSetting.xaml
    /// </summary>
    public partial class FunctionMLedSetting : UserControl
    {
        /// <summary>
        /// Static, so the last colour index written by UpdateLedColorSetting is shared by every
        /// instance of this panel and survives unloading. It stays -1 until the first successful
        /// read.
        /// </summary>
        static private int ColorSelect = -1;

        /// <summary>
        /// Colour buttons in LedColor order. A button's index in this list is cast straight to
        /// AppParam.LedColor, so the order must match that enum. The list stays null unless the
        /// device is a MouseEntry, which each handler checks before using it.
        /// </summary>
        private List<NKButton> ColorButtonList = null;
        /// <summary>
        /// isPolling records whether the timer is running, so StartPolling and EndPolling act once
        /// per Loaded and Unloaded pair. The lock guards the flag and the timer swap together.
        /// </summary>
        private object isPollingLock = new object();
        private bool isPolling = false;
        private long lastPollingTime = 0;
        /// <summary>
        /// The instance created here is never started; StartPolling replaces it with a fresh timer.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer mPollingTimer = new System.Windows.Threading.DispatcherTimer();

        /// <summary>
        /// Builds the layout, then does a first read from the device. The DeviceSettingsChanged
        /// flag is pushed before the read and restored from the stack afterwards, so loading the
        /// current device state into the controls leaves the unsaved-changes flag as it was. During
        /// construction IsLoaded is false, so control changes made by the read send no commands.
        /// </summary>
        public FunctionMLedSetting()
        {
            InitializeComponent();

            AppParam.DeviceSettingsChangedStack.Push(AppParam.DeviceSettingsChanged);
            InitDialogItem();
            var mainWindow = (MainWindow)Application.Current.MainWindow;
            mainWindow.device_view.ExecluteCallClear();

            UpdateLedSettings();

            mainWindow.SetDeviceSettingsChanged(AppParam.DeviceSettingsChangedStack.Pop());
        }

        /// <summary>
        /// Polling runs only while the control is in the visual tree. Unloaded stops it, and a
        /// later Loaded starts a fresh timer.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            StartPolling();
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            EndPolling();
        }

        /// <summary>
        /// For a mouse, places the indicator and logo groups at the margin and alignment of the
        /// device's ButtonList entries named "Indicator" and "Logo", then shows both groups. It
        /// also limits the brightness slider to whole steps and fills ColorButtonList. Other
        /// devices leave the layout as it is and the list null.
        /// </summary>
        private void InitDialogItem()
        {
            // Position for mouse
            if (AppParam.Device is MouseEntry)
            {
                var entryDevice = (MouseEntry)AppParam.Device;

                for (int i = 0; i < entryDevice.ButtonList.Length; ++i)
                {
                    if (entryDevice.ButtonList[i].Name == "Indicator")
                    {
                        this.grid_led_indicator.Margin = entryDevice.ButtonList[i].Margin;
                        this.label_led_indicator.HorizontalContentAlignment = entryDevice.ButtonList[i].Align;
                    }
                    else if (entryDevice.ButtonList[i].Name == "Logo")
                    {
                        this.grid_led_logo.Margin = entryDevice.ButtonList[i].Margin;
                        this.label_led_logo.HorizontalContentAlignment = entryDevice.ButtonList[i].Align;
                    }
                }

                this.grid_led_indicator.Visibility = System.Windows.Visibility.Visible;
                this.grid_led_logo.Visibility = System.Windows.Visibility.Visible;

                // Three snap positions, 0, 1 and 2. The slider position maps to luminance in
                // reverse; see slider_ValueChanged and UpdateLedLuminanceSetting.
                this.sliderBrightness.Minimum = 0;
                this.sliderBrightness.Maximum = 2;
                this.sliderBrightness.IsSnapToTickEnabled = true;
                this.sliderBrightness.TickFrequency = 1.0;

                // 変更ボタンリストの初期化

                // Edition for mouse
                ColorButtonList = new List<NKButton> { this.buttonDefaultColor00, this.buttonDefaultColor01, this.buttonDefaultColor02, this.buttonDefaultColor03, this.buttonDefaultColor04, 
                                                       this.buttonDefaultColor05, this.buttonDefaultColor06, this.buttonDefaultColor07 };
            }
        }

        private void StartPolling()
        {
            // The check before the lock makes a repeated Loaded event a no-op while the timer is
            // already running.
            if (!this.isPolling)
            {
                lock (this.isPollingLock)
                {
                    this.isPolling = true;
                    this.lastPollingTime = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;

                    // A new timer is made on each start. The Tick handler added here belongs only
                    // to this instance, so a stopped earlier timer never fires it.
                    this.mPollingTimer = new System.Windows.Threading.DispatcherTimer();
                    this.mPollingTimer.Interval = TimeSpan.FromMilliseconds(1000);
                    this.mPollingTimer.Tick += new EventHandler(this.PollingTimerFunction);
                    this.mPollingTimer.Start();
                }
            }
        }

        /// <summary>
        /// Stops the current timer. The next StartPolling builds a new one rather than restarting
        /// this one.
        /// </summary>
        private void EndPolling()
        {
            if (this.isPolling)
            {
                lock (this.isPollingLock)
                {
                    this.isPolling = false;
                    this.mPollingTimer.Stop();
                }
            }
        }

        /// <summary>
        /// Each tick first checks that the settings can be read and only then calls
        /// UpdateLedSettings, which reads them again and applies them. A failed read leaves the
        /// controls unchanged and reports nothing.
        /// </summary>
        private void PollingTimerFunction(object sender, EventArgs e)
        {
            if (AppParam.Device is MouseEntry)
            {
                var device = (MouseEntry)AppParam.Device;
                ObrarixMouse.RmSettings deviceSettings = new ObrarixMouse.RmSettings();
                if (device.CMD_GetMouseSettings(out deviceSettings, device.IsSupportedCustomKeySetting) == AppParam.AppError.NoError)
                {
                    UpdateLedSettings();
                }
            }
        }

        // Update mleds image
        private void changeMLedBodyImage()
        {
            // Passes the model's colour and both switch bytes to the main window so its LED tab
            // picture matches. It reads the model, not the device, so it must run after the model
            // is updated.
            if (AppParam.Device is MouseEntry)
            {
                var entryDevice = (MouseEntry)AppParam.Device;
                var mainWindow = (MainWindow)Application.Current.MainWindow;
                mainWindow.SetMLedTabBodyImage(entryDevice.Color, (AppParam.Indicator)entryDevice.IndicatorEnable, (AppParam.Logo)entryDevice.LogoEnable);
            }
        }

        /// <summary>
        /// Maps the clicked button to a colour by its position in ColorButtonList; for example,
        /// buttonDefaultColor03 at index 3 gives (LedColor)3. A sender not in the list falls back
        /// to White. Clicking the colour already set returns without a device command. Otherwise
        /// the new colour is sent with the unchanged luminance and switches, and the panel is
        /// re-read from the device whether or not the command succeeded.
        /// </summary>
        private void buttonColor_Click(object sender, RoutedEventArgs e)
        {
            // Edition for mouse
            if (AppParam.Device is MouseEntry)
            {
                var device = (MouseEntry)AppParam.Device;
                NKButton currentButton = sender as NKButton;
                if (currentButton == null)
                {
                    return;
                }

                AppParam.AppError errCode = AppParam.AppError.NoError;

                if (!this.IsLoaded)
                {
                    return;
                }

                // Set select color.
                AppParam.LedColor color = AppParam.LedColor.White;
                for (int i = 0; i < ColorButtonList.Count; ++i)
                {
                    if (currentButton == ColorButtonList[i])
                    {
                        color = (AppParam.LedColor)i;
                        break;
                    }
                }

                if (color != device.Color)
                {
                    // Set select color.
                    errCode = device.CMD_SetLedSetting((int)color, (int)device.Luminance, device.IndicatorEnable, device.LogoEnable);
                }
                else
                {
                    return;
                }
                var mainWindow = (MainWindow)Application.Current.MainWindow;

                // The model's colour changes only after the device accepts it. On failure the
                // model keeps the last colour read from the device.
                if (errCode == AppParam.AppError.NoError)
                {
                    device.Color = color;
                    mainWindow.SetDeviceSettingsChanged(true);
                }
                else
                {
                    mainWindow.SetConnectedDeviceError();
                }

                UpdateLedSettings();
            }
        }

        /// <summary>
        /// Snaps the slider to a whole multiple of SmallChange above Minimum, turns that step into
        /// a luminance, and sends it only when it differs from the model. For example, with Minimum
        /// 0 and SmallChange 1, a value of 1.4 rounds to step 1. If the sender is not
        /// sliderBrightness, the luminance stays Level1.
        /// </summary>
        private void slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (AppParam.Device is MouseEntry)
            {
                var device = (MouseEntry)AppParam.Device;

                if (!this.IsLoaded)
                {
                    return;
                }

                Slider currentSlider = sender as Slider;
                AppParam.AppError errCode = AppParam.AppError.NoError;

                AppParam.eLuminance luminance = AppParam.eLuminance.Level1;
                // stepping
                double stepValue = Math.Round((currentSlider.Value - currentSlider.Minimum) / currentSlider.SmallChange) * currentSlider.SmallChange;
                if ((currentSlider.Value - currentSlider.Minimum) * currentSlider.SmallChange != stepValue)
                {
                    currentSlider.Value = stepValue;
                }

                // Luminance setting is reversal of the slider.
                if (currentSlider == this.sliderBrightness)
                {
                    // Slider and luminance run in opposite directions: luminance equals the number
                    // of eLuminance names minus the step minus 1. With three names, step 0 gives
                    // level index 2 and step 2 gives index 0. The name count must fit the slider's
                    // range for the cast to stay within the enum.
                    int luminanceMax = Enum.GetNames(typeof(AppParam.eLuminance)).Length;
                    luminance = (AppParam.eLuminance)(luminanceMax - stepValue - 1);
                }

                // An unchanged luminance returns without sending. This stops the ValueChanged
                // raised when UpdateLedSettings moves the slider from writing the same value back
                // to the device.
                if (luminance != device.Luminance)
                {
                    // Set Luminance.
                    errCode = device.CMD_SetLedSetting((int)device.Color, (int)luminance, device.IndicatorEnable, device.LogoEnable);
                }
                else
                {
                    return;
                }
                var mainWindow = (MainWindow)Application.Current.MainWindow;

                if (errCode == AppParam.AppError.NoError)
                {
                    device.Luminance = luminance;
                    mainWindow.SetDeviceSettingsChanged(true);
                }
                else
                {
                    mainWindow.SetConnectedDeviceError();
                }

                UpdateLedSettings();
            }
        }

        /// <summary>
        /// Rebuilds the indicator and logo bytes from the model, replacing only the one that
        /// belongs to the sender, and sends them with the current colour and luminance. Unlike the
        /// colour and brightness handlers, it sends even when nothing changed and does not re-read
        /// the device afterwards. On success it only updates the model and the body image.
        /// </summary>
        private void checkLedSetting_Checked(object sender, RoutedEventArgs e)
        {
            if (AppParam.Device is MouseEntry)
            {
                var device = (MouseEntry)AppParam.Device;

                if (!this.IsLoaded)
                {
                    return;
                }

                if (!(sender is NKCheckBox))
                {
                    return;
                }

                NKCheckBox checkBox = sender as NKCheckBox;
                byte indicatorEnable = device.IndicatorEnable;
                byte logoEnable = device.LogoEnable;

                // The bytes are inverted: a checked box is sent as 0 and an unchecked one as 1.
                // This matches the update methods, which check the box when the byte is 0. A null
                // IsChecked counts as unchecked and sends 1.
                if (checkBox == this.checkIndicatorEnable) { indicatorEnable = checkBox.IsChecked == true ? (byte)0 : (byte)1; }
                else if (checkBox == this.checkLogoEnable) { logoEnable = checkBox.IsChecked == true ? (byte)0 : (byte)1; }

                AppParam.AppError errCode = AppParam.AppError.NoError;

                errCode = device.CMD_SetLedSetting((int)device.Color, (int)device.Luminance, indicatorEnable, logoEnable);
                var mainWindow = (MainWindow)Application.Current.MainWindow;
                if (errCode == AppParam.AppError.NoError)
                {
                    device.IndicatorEnable = indicatorEnable;
                    device.LogoEnable = logoEnable;
                    changeMLedBodyImage();
                    mainWindow.SetDeviceSettingsChanged(true);
                }
                else
                {
                    mainWindow.SetConnectedDeviceError();
                }
            }
        }

        private void UpdateLedIndicatorSetting(byte indicatorSetting, byte color)
        {
            // Only byte 0 checks the box; any other value, not just 1, leaves it unchecked.
            checkIndicatorEnable.IsChecked = (indicatorSetting == 0);
        }

        private void UpdateLedLogoSetting(byte logoSetting, byte color)
        {
            checkLogoEnable.IsChecked = (logoSetting == 0);
        }

        /// <summary>
        /// Marks the button at index ledColor by setting IsDefault on it and clearing it on the
        /// rest. A byte is never negative, so only the upper bound can reject a value.
        /// </summary>
        private void UpdateLedColorSetting(byte ledColor)
        {
            if (ledColor < 0 || ledColor > ColorButtonList.Count)
            {
                return;
            }

            ColorSelect = ledColor;
            for (int i = 0; i < ColorButtonList.Count; ++i)
            {
                // IsDefault is written only where it differs, so buttons that are already right
                // get no property change.
                bool value = i == ledColor;
                if (ColorButtonList[i].IsDefault != value)
                {
                    ColorButtonList[i].IsDefault = value;
                }
            }
        }

        /// <summary>
        /// Ignores a luminance outside the slider's range; otherwise it sets the reversed position.
        /// For example, with three eLuminance names, luminance 0 puts the slider at 2. The
        /// ValueChanged this raises converts 2 back to luminance 0, which the model already holds,
        /// so nothing is sent.
        /// </summary>
        private void UpdateLedLuminanceSetting(byte ledLuminance)
        {
            if (this.sliderBrightness.Maximum < ledLuminance)
            {
                return;
            }
            if (this.sliderBrightness.Minimum > ledLuminance)
            {
                return;
            }
            int luminanceMax = Enum.GetNames(typeof(AppParam.eLuminance)).Length;
            this.sliderBrightness.Value = luminanceMax - ledLuminance - 1;
        }

        /// <summary>
        /// Reads the device's full settings record and, on success, copies all of it into the
        /// shared MouseEntry, not just the LED fields. That covers six button assignments, the LED
        /// state, four DPI slots and the selected slot, lift-off distance, the report descriptor
        /// and the custom keys. The LED controls and body image are then refreshed from the model.
        /// A failed read changes nothing and reports no error here.
        /// </summary>
        private void UpdateLedSettings()
        {
            if (AppParam.Device is MouseEntry)
            {
                var device = (MouseEntry)AppParam.Device;
                ObrarixMouse.RmSettings deviceSettings = new ObrarixMouse.RmSettings();
                // Get device settings.
                if (device.CMD_GetMouseSettings(out deviceSettings, device.IsSupportedCustomKeySetting) == AppParam.AppError.NoError)
                {
                    // Key Assignment.
                    device.ButtonSettingList[0] = deviceSettings.Button1Setting;
                    device.ButtonSettingList[1] = deviceSettings.Button2Setting;
                    device.ButtonSettingList[2] = deviceSettings.Button3Setting;
                    device.ButtonSettingList[3] = deviceSettings.Button4Setting;
                    device.ButtonSettingList[4] = deviceSettings.Button5Setting;
                    device.ButtonSettingList[5] = deviceSettings.Button6Setting;
                    // LED Setting.
                    device.Color = (AppParam.LedColor)deviceSettings.LedColor;
                    device.Luminance = (AppParam.eLuminance)deviceSettings.LedLuminance;
                    device.IndicatorEnable = deviceSettings.LedIndiIndicator;
                    device.LogoEnable = deviceSettings.LedLogo;
                    // DPI Setting.
                    device.dpiSettingEnable[0] = deviceSettings.IsSetting1Enabled;
                    device.dpiSettingValue[0] = deviceSettings.DpiSetting1;
                    device.dpiSettingEnable[1] = deviceSettings.IsSetting2Enabled;
                    device.dpiSettingValue[1] = deviceSettings.DpiSetting2;
                    device.dpiSettingEnable[2] = deviceSettings.IsSetting3Enabled;
                    device.dpiSettingValue[2] = deviceSettings.DpiSetting3;
                    device.dpiSettingEnable[3] = deviceSettings.IsSetting4Enabled;
                    device.dpiSettingValue[3] = deviceSettings.DpiSetting4;
                    device.DpiSelected = (AppParam.DpiSettingNo)deviceSettings.SelectedSetting;
                    // Lift-off Distance.
                    device.LiftOffDistance = (AppParam.LoD)deviceSettings.LiftOffDistance;
                    // Report Discriptor.
                    device.ReportDiscriptor = (AppParam.ReportDiscriptor)deviceSettings.ReportDiscriptor;
                    // CustomKey
                    device.CustomKeyList[0].Code = AppParam.ButtonNo.Button3;
                    // Custom keys exist only for buttons 3 to 6, and slots 0 to 3 are fixed to
                    // those buttons in that order.
                    device.CustomKeyList[0].Modifier = deviceSettings.Button3CustomKeyModifier;
                    device.CustomKeyList[0].KeyCode = deviceSettings.Button3CustomKeyCode;
                    device.CustomKeyList[1].Code = AppParam.ButtonNo.Button4;
                    device.CustomKeyList[1].Modifier = deviceSettings.Button4CustomKeyModifier;
                    device.CustomKeyList[1].KeyCode = deviceSettings.Button4CustomKeyCode;
                    device.CustomKeyList[2].Code = AppParam.ButtonNo.Button5;
                    device.CustomKeyList[2].Modifier = deviceSettings.Button5CustomKeyModifier;
                    device.CustomKeyList[2].KeyCode = deviceSettings.Button5CustomKeyCode;
                    device.CustomKeyList[3].Code = AppParam.ButtonNo.Button6;
                    device.CustomKeyList[3].Modifier = deviceSettings.Button6CustomKeyModifier;
                    device.CustomKeyList[3].KeyCode = deviceSettings.Button6CustomKeyCode;
                    // Update control.
                    UpdateLedIndicatorSetting(device.IndicatorEnable, (byte)device.Color);
                    UpdateLedLogoSetting(device.LogoEnable, (byte)device.Color);
                    UpdateLedColorSetting((byte)device.Color);
                    UpdateLedLuminanceSetting((byte)device.Luminance);

                    changeMLedBodyImage();
                }
            }
        }
    }
}
