/*
 * Shows and edits the sensor settings of a connected MouseEntry device. These are four DPI
 * presets, a lift-off distance choice and a read-only polling rate label. Each preset has an
 * enable checkbox, a slider, a text box, down/up buttons and a select radio button. User edits
 * reach the device through SendDpiSettingCommand or CMD_SetSensorLodSetting, and each is followed
 * by UpdateSensorSettings, which reads the full settings back, caches them on the MouseEntry and
 * repaints the controls. While the control is loaded, a one-second DispatcherTimer also reads the
 * device and refreshes the selected preset and the polling rate. The eventFlag field stops
 * handlers from acting on control changes made by the code itself, and IsLoaded checks stop the
 * initial fill in the constructor from sending commands.
 */
namespace GalvaVo.FunctionPanel
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>
    /// FunctionMSensorSetting.xaml の相互作用ロジック
    /// </summary>
    public partial class FunctionMSensorSetting : UserControl
    {
        /// <summary>
        /// The six lists built in InitDialogItem are index-aligned: position i holds the controls
        /// of preset i+1. SensorDPI and the down/up click handlers use that shared index to find
        /// the slider that belongs to a text box or button.
        /// </summary>
        private List<NKRadioButton> DpiRadioList = null;

        private List<NKSlider> DpiSliderList = null;

        private List<NKCheckBox> DpiCheckList = null;

        private List<NKTextBox> DpiTextList = null;

        private List<NKButton> DpiDownBtnList = null;

        private List<NKButton> DpiUpBtnList = null;
        private List<string> DpiTextOld;

        /// <summary>
        /// Re-entrancy guard shared by the timer tick and the checkbox, radio, slider and drag
        /// handlers; each returns at once while it is set. UpdateSensorSettings and
        /// UpdateDpiSelected change IsChecked and Value on controls whose own handlers send device
        /// commands. Those calls run with this flag set, so the changes they make are ignored
        /// rather than sent back to the device.
        /// </summary>
        private bool eventFlag = false;

        /// <summary>
        /// Keeps UpdateSensorSettings from starting a second read while one is already in progress.
        /// </summary>
        private bool updateFlg = false;

        private object isPollingLock = new object();

        /// <summary>
        /// True between StartPolling and EndPolling; it stops a repeated Loaded event from creating
        /// a second running timer.
        /// </summary>
        private bool isPolling = false;

        private long lastPollingTime = 0;

        /// <summary>
        /// StartPolling replaces this with a new instance on every call, so EndPolling stops
        /// whichever timer was created last.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer mPollingTimer = new System.Windows.Threading.DispatcherTimer();

        /// <summary>
        /// <see cref="FunctionMSensorSetting"/>クラスのインスタンスを初期化します。
        /// </summary>
        public FunctionMSensorSetting()
        {
            this.InitializeComponent();

            // 動作設定に付随する変更以外は設定変更通知
            AppParam.DeviceSettingsChangedStack.Push(AppParam.DeviceSettingsChanged);

            // Must run after InitializeComponent, since it uses the named controls and builds the
            // index lists that UpdateDpiSelected and the text and button handlers rely on.
            this.InitDialogItem();

            //ローカル変数のインスタンスを生成
            MainWindow appMainWindow = (MainWindow)Application.Current.MainWindow;

            appMainWindow.device_view.ExecluteCallClear();

            // Fills all controls from the device. IsLoaded is still false here, so the Checked and
            // ValueChanged events raised by the fill return before sending anything.
            this.UpdateSensorSettings();

            // Re-applies, through SetDeviceSettingsChanged, the AppParam.DeviceSettingsChanged
            // value pushed before the initial read.
            appMainWindow.SetDeviceSettingsChanged(AppParam.DeviceSettingsChangedStack.Pop());
        }

        /// <summary>
        /// UserControl Loaded
        /// </summary>
        /// <param name="sender"> This <see cref="object"/> captures the sender. </param>
        /// <param name="e"> This <see cref="RoutedEventArgs"/> captures the routed event emitted from a UIElement. </param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (Application.Current != null && Application.Current.MainWindow != null)
            {
                MainWindow appMainWindow = (MainWindow)App.Current.MainWindow;
            }

            // Polling runs only while the control is loaded; the matching EndPolling call is in
            // UserControl_Unloaded.
            this.StartPolling();
        }

        /// <summary>
        /// UserControl後の後始末
        /// </summary>
        /// <param name="sender"> This <see cref="object"/> captures the sender. </param>
        /// <param name="e"> This <see cref="RoutedEventArgs"/> captures the routed event emitted from a UIElement. </param>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (Application.Current != null && Application.Current.MainWindow != null)
            {
                MainWindow appMainWindow = (MainWindow)Application.Current.MainWindow;
            }

            // Stops the one-second timer so that no further device reads run after the panel is
            // unloaded.
            this.EndPolling();
        }

        /// <summary>
        /// 各ボタンの設定初期化
        /// </summary>
        private void InitDialogItem()
        {
            // Each image radio or check control gets an item holding its unchecked and checked
            // bitmaps as its DataContext. The four preset radio buttons share one item, while each
            // preset checkbox gets its own item with a different checked image.
            ImageRadioButtonItem itemRdoLodH = new ImageRadioButtonItem();
            itemRdoLodH.imageUncheck = new System.Windows.Media.Imaging.BitmapImage(new System.Uri(Uri.EscapeUriString("../Resource/RF_MOUSE_LOD_HIGH not active.png"), System.UriKind.Relative));
            itemRdoLodH.imageCheckd = new System.Windows.Media.Imaging.BitmapImage(new System.Uri(Uri.EscapeUriString("../Resource/RF_MOUSE_LOD_HIGH active.png"), System.UriKind.Relative));
            this.lodHigh.DataContext = itemRdoLodH;

            ImageRadioButtonItem itemRdoLodL = new ImageRadioButtonItem();
            itemRdoLodL.imageUncheck = new System.Windows.Media.Imaging.BitmapImage(new System.Uri(Uri.EscapeUriString("../Resource/RF_MOUSE_LOD_LOW not active.png"), System.UriKind.Relative));
            itemRdoLodL.imageCheckd = new System.Windows.Media.Imaging.BitmapImage(new System.Uri(Uri.EscapeUriString("../Resource/RF_MOUSE_LOD_LOW active.png"), System.UriKind.Relative));
            this.lodLow.DataContext = itemRdoLodL;

            ImageRadioButtonItem itemRdoDpiSetting = new ImageRadioButtonItem();
            itemRdoDpiSetting.imageUncheck = new System.Windows.Media.Imaging.BitmapImage(new System.Uri(Uri.EscapeUriString("../Resource/RF_MOUSE_DPI_OFF.png"), System.UriKind.Relative));
            itemRdoDpiSetting.imageCheckd = new System.Windows.Media.Imaging.BitmapImage(new System.Uri(Uri.EscapeUriString("../Resource/RF_MOUSE_DPI_ON.png"), System.UriKind.Relative));
            this.radioDpiSetting1.DataContext = itemRdoDpiSetting;
            this.radioDpiSetting2.DataContext = itemRdoDpiSetting;
            this.radioDpiSetting3.DataContext = itemRdoDpiSetting;
            this.radioDpiSetting4.DataContext = itemRdoDpiSetting;

            #region JP-Resource-DPI-off
            ImageCheckButtonItem itemBtnDpiSetting1 = new ImageCheckButtonItem();
            itemBtnDpiSetting1.imageUncheck = new System.Windows.Media.Imaging.BitmapImage(new System.Uri(Uri.EscapeUriString("../Resource/RF_MOUSE_DPI-off.png"), System.UriKind.Relative));
            itemBtnDpiSetting1.imageCheckd = new System.Windows.Media.Imaging.BitmapImage(new System.Uri(Uri.EscapeUriString("../Resource/RF_MOUSE_DPI-blue.png"), System.UriKind.Relative));
            this.checkSetting1.DataContext = itemBtnDpiSetting1;
            #endregion

            #region JP-Resource-DPI-off
            ImageCheckButtonItem itemBtnDpiSetting2 = new ImageCheckButtonItem();
            itemBtnDpiSetting2.imageUncheck = new System.Windows.Media.Imaging.BitmapImage(new System.Uri(Uri.EscapeUriString("../Resource/RF_MOUSE_DPI-off.png"), System.UriKind.Relative));
            itemBtnDpiSetting2.imageCheckd = new System.Windows.Media.Imaging.BitmapImage(new System.Uri(Uri.EscapeUriString("../Resource/RF_MOUSE_DPI-green.png"), System.UriKind.Relative));
            this.checkSetting2.DataContext = itemBtnDpiSetting2;
            #endregion

            #region JP-Resource-DPI-off
            ImageCheckButtonItem itemBtnDpiSetting3 = new ImageCheckButtonItem();
            itemBtnDpiSetting3.imageUncheck = new System.Windows.Media.Imaging.BitmapImage(new System.Uri(Uri.EscapeUriString("../Resource/RF_MOUSE_DPI-off.png"), System.UriKind.Relative));
            itemBtnDpiSetting3.imageCheckd = new System.Windows.Media.Imaging.BitmapImage(new System.Uri(Uri.EscapeUriString("../Resource/RF_MOUSE_DPI-purple.png"), System.UriKind.Relative));
            this.checkSetting3.DataContext = itemBtnDpiSetting3;
            #endregion

            #region JP-Resource-DPI-off
            ImageCheckButtonItem itemBtnDpiSetting4 = new ImageCheckButtonItem();
            itemBtnDpiSetting4.imageUncheck = new System.Windows.Media.Imaging.BitmapImage(new System.Uri(Uri.EscapeUriString("../Resource/RF_MOUSE_DPI-off.png"), System.UriKind.Relative));
            itemBtnDpiSetting4.imageCheckd = new System.Windows.Media.Imaging.BitmapImage(new System.Uri(Uri.EscapeUriString("../Resource/RF_MOUSE_DPI-yellow.png"), System.UriKind.Relative));
            this.checkSetting4.DataContext = itemBtnDpiSetting4;
            #endregion

            // The culture name "en" gives the four preset checkboxes size 11; every other culture
            // name gives 16.
            if (Properties.Resources.CultureName == "en")
            {
                this.checkSetting1.FontSize = 11;
                this.checkSetting2.FontSize = 11;
                this.checkSetting3.FontSize = 11;
                this.checkSetting4.FontSize = 11;
            }
            else
            {
                this.checkSetting1.FontSize = 16;
                this.checkSetting2.FontSize = 16;
                this.checkSetting3.FontSize = 16;
                this.checkSetting4.FontSize = 16;
            }

            // Each slider holds a zero-based index from 0 to 119 in whole steps, and its text box
            // shows that index plus one, so slider 0 reads 1 and slider 119 reads 120. Drag
            // completion reaches Slider_DragCompleted through the thumbDragCompleted delegate
            // rather than a XAML event.
            this.sliderDpi1.Minimum = 0;
            this.sliderDpi1.Maximum = 119;
            this.sliderDpi1.IsSnapToTickEnabled = true;
            this.sliderDpi1.TickFrequency = 1;
            this.sliderDpi1.thumbDragCompleted = this.Slider_DragCompleted;

            this.sliderDpi2.Minimum = 0;
            this.sliderDpi2.Maximum = 119;
            this.sliderDpi2.IsSnapToTickEnabled = true;
            this.sliderDpi2.TickFrequency = 1;
            this.sliderDpi2.thumbDragCompleted = this.Slider_DragCompleted;

            this.sliderDpi3.Minimum = 0;
            this.sliderDpi3.Maximum = 119;
            this.sliderDpi3.IsSnapToTickEnabled = true;
            this.sliderDpi3.TickFrequency = 1;
            this.sliderDpi3.thumbDragCompleted = this.Slider_DragCompleted;

            this.sliderDpi4.Minimum = 0;
            this.sliderDpi4.Maximum = 119;
            this.sliderDpi4.IsSnapToTickEnabled = true;
            this.sliderDpi4.TickFrequency = 1;
            this.sliderDpi4.thumbDragCompleted = this.Slider_DragCompleted;

            this.DpiRadioList = new List<NKRadioButton>
            {
                this.radioDpiSetting1,
                this.radioDpiSetting2,
                this.radioDpiSetting3,
                this.radioDpiSetting4,
            };

            this.DpiSliderList = new List<NKSlider>
            {
                this.sliderDpi1,
                this.sliderDpi2,
                this.sliderDpi3,
                this.sliderDpi4,
            };

            this.DpiCheckList = new List<NKCheckBox>
            {
                this.checkSetting1,
                this.checkSetting2,
                this.checkSetting3,
                this.checkSetting4,
            };

            this.DpiTextList = new List<NKTextBox>
            {
                this.dpiSettingText1,
                this.dpiSettingText2,
                this.dpiSettingText3,
                this.dpiSettingText4,
            };

            this.DpiDownBtnList = new List<NKButton>
            {
                this.btnDownDpi1,
                this.btnDownDpi2,
                this.btnDownDpi3,
                this.btnDownDpi4,
            };

            this.DpiUpBtnList = new List<NKButton>
            {
                this.btnUpDpi1,
                this.btnUpDpi2,
                this.btnUpDpi3,
                this.btnUpDpi4,
            };

            this.DpiTextOld = new List<string>
            {
                "",
                "",
                "",
                "",
            };

            // Without a MouseEntry device, the lists are still built but the DPI switch grid keeps
            // its XAML margin.
            if (AppParam.Device == null || !(AppParam.Device is MouseEntry))
            {
                return;
            }

            MouseEntry m = (MouseEntry)AppParam.Device;

            // Copies the margin of the button entry named DpiSwitch onto grid_dpi_switch. If
            // several entries have that name the last one wins, and if none does the margin is
            // left as it is.
            for (int i = 0; i < m.ButtonList.Length; i++)
            {
                if (m.ButtonList[i].Name == "DpiSwitch")
                {
                    this.grid_dpi_switch.Margin = m.ButtonList[i].Margin;
                }
            }
        }

        /// <summary>
        /// リフトオフディスタンスに応じて本体画像を変更
        /// </summary>
        private void changeMSensorBodyImage()
        {
            // Passes the cached lift-off distance to the main window, so it gives the device's
            // value only after UpdateSensorSettings has stored it.
            if (AppParam.Device == null || !(AppParam.Device is MouseEntry))
            {
                return;
            }

            MouseEntry MY = (MouseEntry)AppParam.Device;
            MainWindow appMainWindow = (MainWindow)App.Current.MainWindow;
            appMainWindow.SetMSensorTabBodyImage(MY.LiftOffDistance);
        }

        private void StartPolling()
        {
            if (isPolling == false)
            {
                lock (isPollingLock)
                {
                    isPolling = true;
                    lastPollingTime = System.DateTime.Now.Ticks / 10000;

                    // A fresh DispatcherTimer is created on each start. The timer stopped by an
                    // earlier Loaded/Unloaded cycle is therefore never restarted with a second
                    // Tick handler attached.
                    this.mPollingTimer = new System.Windows.Threading.DispatcherTimer();
                    // A DispatcherTimer ticks on the thread that owns the dispatcher, so
                    // PollingTimerFunction can touch controls directly. A change made on the
                    // device shows up after at most about one interval.
                    this.mPollingTimer.Interval = System.TimeSpan.FromMilliseconds(1000);
                    this.mPollingTimer.Tick += new System.EventHandler(this.PollingTimerFunction);
                    this.mPollingTimer.Start();
                }
            }
        }

        private void EndPolling()
        {
            if (isPolling == true)
            {
                lock (isPollingLock)
                {
                    isPolling = false;
                    this.mPollingTimer.Stop();
                }
            }
        }

        private void PollingTimerFunction(object sender, System.EventArgs e)
        {
            if (AppParam.Device == null || !(AppParam.Device is MouseEntry))
            {
                return;
            }

            MouseEntry m = (MouseEntry)AppParam.Device;

            // Skips the tick while a user action is sending commands, so a read does not
            // interleave with a write. Setting the flag here also makes radio_Checked ignore the
            // IsChecked changes that UpdateDpiSelected makes during the tick.
            if (this.eventFlag == true)
            {
                return;
            }
            eventFlag = true;

            // Get
            ObrarixMouse.RmSettings deviceSettings;
            if (m.CMD_GetMouseSettings(out deviceSettings, m.IsSupportedCustomKeySetting) == AppParam.AppError.NoError)
            {
                // Each tick refreshes only the selected preset and the polling rate label; the
                // MouseEntry cache is not written here. Preset values, switches and lift-off
                // distance are refreshed only by UpdateSensorSettings.
                UpdateDpiSelected((int)deviceSettings.SelectedSetting);
                UpdatePollingRate(deviceSettings.ReportDiscriptor);
            }

            eventFlag = false;
        }

        private void checkSettings_Checked(object sender, RoutedEventArgs e)
        {
            // Events raised while the constructor fills the controls arrive before loading and are
            // ignored here.
            if (this.IsLoaded == false)
            {
                return;
            }

            if (!(sender is NKCheckBox))
            {
                return;
            }

            if (AppParam.Device == null || !(AppParam.Device is MouseEntry))
            {
                return;
            }

            MouseEntry m = (MouseEntry)AppParam.Device;

            NKCheckBox selectedCheckBox = sender as NKCheckBox;
            if (selectedCheckBox == null)
            {
                return;
            }
            if (this.eventFlag == true)
            {
                return;
            }
            eventFlag = true;
            byte dpiSettingEnable = 0x00;
            AppParam.AppError errDev = AppParam.AppError.NoError;
            // Each branch hands the checkbox itself to SendDpiSettingCommand, which matches it to
            // its preset and sends the new switch state together with that preset's current slider
            // value.
            if (selectedCheckBox == this.checkSetting1)
            {
                dpiSettingEnable = (this.checkSetting1.IsChecked == true) ? (byte)0x00 : (byte)0x01;
                this.SendDpiSettingCommand(sender);
            }
            else if (selectedCheckBox == this.checkSetting2)
            {
                dpiSettingEnable = (this.checkSetting2.IsChecked == true) ? (byte)0x00 : (byte)0x01;
                this.SendDpiSettingCommand(sender);
            }
            else if (selectedCheckBox == this.checkSetting3)
            {
                dpiSettingEnable = (this.checkSetting3.IsChecked == true) ? (byte)0x00 : (byte)0x01;
                this.SendDpiSettingCommand(sender);
            }
            else if (selectedCheckBox == this.checkSetting4)
            {
                dpiSettingEnable = (this.checkSetting4.IsChecked == true) ? (byte)0x00 : (byte)0x01;
                this.SendDpiSettingCommand(sender);
            }

            // The read-back repaints every preset, so a preset just switched off has its slider,
            // text box, buttons and radio disabled according to what the device now reports.
            this.UpdateSensorSettings();
            eventFlag = false;
        }


        private void radio_Checked(object sender, RoutedEventArgs e)
        {
            if (AppParam.Device == null || !(AppParam.Device is MouseEntry))
            {
                return;
            }

            MouseEntry m = (MouseEntry)AppParam.Device;

            if (this.IsLoaded == false)
            {
                return;
            }

            if (this.eventFlag == true)
            {
                return;
            }
            eventFlag = true;

            AppParam.LoD LodOfset = 0x0;
            AppParam.AppError errDev = AppParam.AppError.NoError;

            // Lift-off radios: lodHigh maps to LoD_3mm and lodLow to LoD_2mm. The cache and the
            // changed flag are updated only when the device accepts the command; otherwise the
            // main window is told of the device error.
            if (sender == this.lodHigh || sender == this.lodLow)
            {
                if (sender == lodHigh)
                {
                    LodOfset = AppParam.LoD.LoD_3mm;
                }
                else if (sender == lodLow)
                {
                    LodOfset = AppParam.LoD.LoD_2mm;
                }

                errDev = m.CMD_SetSensorLodSetting((int)LodOfset);
                MainWindow appMainWindow = (MainWindow)Application.Current.MainWindow;
                if (errDev == AppParam.AppError.NoError)
                {
                    m.LiftOffDistance = LodOfset;
                    appMainWindow.SetDeviceSettingsChanged(true);
                }
                else
                {
                    appMainWindow.SetConnectedDeviceError();
                }
            }
            else if (sender == this.radioDpiSetting1 || sender == this.radioDpiSetting2 || sender == this.radioDpiSetting3 || sender == this.radioDpiSetting4)
            {
                this.SendDpiSettingCommand(sender);
            }

            // The re-read ends in changeMSensorBodyImage, so a new lift-off distance also updates
            // the body image.
            this.UpdateSensorSettings();
            eventFlag = false;
        }

        private void SendDpiSettingCommand(object sender)
        {
            // Picks the preset by matching the sender against that preset's slider, checkbox or
            // radio button; a sender that matches none sends nothing. The enabled byte is the
            // inverse of the checkbox: checked gives 0x00 and unchecked gives 0x01.
            // UpdateSensorSettings reads it back with the same convention by testing
            // dpiSettingEnable == 0.
            if (this.IsLoaded == false)
            {
                return;
            }

            if (AppParam.Device == null || !(AppParam.Device is MouseEntry))
            {
                return;
            }

            MouseEntry m = (MouseEntry)AppParam.Device;

            AppParam.AppError errDevice = AppParam.AppError.NoError;
            MainWindow appMainWindow = (MainWindow)Application.Current.MainWindow;
            byte enabled = 0x00;
            byte value = 0x00;
            AppParam.DpiSettingNo DpiSetting = AppParam.DpiSettingNo.Setting1;
            // Saved before any command, so that switching off a preset that was not selected can
            // re-select the preset that was active.
            AppParam.DpiSettingNo prevSelected = m.DpiSelected;

            if (sender == sliderDpi1 || sender == checkSetting1 || sender == radioDpiSetting1)
            {
                DpiSetting = AppParam.DpiSettingNo.Setting1;
                enabled = (byte)((this.checkSetting1.IsChecked == true) ? 0x00 : 0x01);
                // The slider only holds whole values from 0 to 119, which fit the byte unchanged.
                value = (byte)this.sliderDpi1.Value;
                // The command is skipped when this preset's value, its switch and the selected
                // preset all already match the cached device state. Any other change sends all
                // three at once, which also makes this preset the selected one, except that
                // turning off a switch selects the previous preset again afterwards.
                if (!(
                    (m.dpiSettingValue[0] == value &&
                    m.dpiSettingEnable[0] == enabled) &&
                    m.DpiSelected == DpiSetting))
                {
                    errDevice = m.CMD_SetSensorDpiSetting((int)DpiSetting, (int)enabled, (int)value);
                    if (errDevice == AppParam.AppError.NoError)
                    {
                        m.dpiSettingEnable[0] = enabled;
                        m.dpiSettingValue[0] = value;
                        m.DpiSelected = DpiSetting;
                        // Written only after the device accepts the command, and one-based; for
                        // example, slider value 49 shows 50.
                        this.dpiSettingText1.Text = (this.sliderDpi1.Value + 1).ToString();
                        appMainWindow.SetDeviceSettingsChanged(true);
                    }
                    else
                    {
                        appMainWindow.SetConnectedDeviceError();
                    }
                }
            }
            else if (sender == sliderDpi2 || sender == checkSetting2 || sender == radioDpiSetting2)
            {
                DpiSetting = AppParam.DpiSettingNo.Setting2;
                enabled = (byte)((this.checkSetting2.IsChecked == true) ? 0x00 : 0x01);
                value = (byte)this.sliderDpi2.Value;
                if (!(
                    (m.dpiSettingValue[1] == value &&
                    m.dpiSettingEnable[1] == enabled) &&
                    m.DpiSelected == DpiSetting))
                {
                    // DpiSetting:Dpi2 / Enabled / Value
                    errDevice = m.CMD_SetSensorDpiSetting((int)DpiSetting, (int)enabled, (int)value);
                    if (errDevice == AppParam.AppError.NoError)
                    {
                        m.dpiSettingEnable[1] = enabled;
                        m.dpiSettingValue[1] = value;
                        m.DpiSelected = DpiSetting;
                        this.dpiSettingText2.Text = (this.sliderDpi2.Value + 1).ToString();
                        appMainWindow.SetDeviceSettingsChanged(true);
                    }
                    else
                    {
                        appMainWindow.SetConnectedDeviceError();
                    }
                }
            }
            else if (sender == sliderDpi3 || sender == checkSetting3 || sender == radioDpiSetting3)
            {
                DpiSetting = AppParam.DpiSettingNo.Setting3;
                enabled = (byte)((this.checkSetting3.IsChecked == true) ? 0x00 : 0x01);
                value = (byte)this.sliderDpi3.Value;
                if (!(
                    (m.dpiSettingValue[2] == value &&
                    m.dpiSettingEnable[2] == enabled) &&
                    m.DpiSelected == DpiSetting))
                {
                    errDevice = m.CMD_SetSensorDpiSetting((int)DpiSetting, (int)enabled, (int)value);
                    if (errDevice == AppParam.AppError.NoError)
                    {
                        m.dpiSettingEnable[2] = enabled;
                        m.dpiSettingValue[2] = value;
                        m.DpiSelected = DpiSetting;
                        this.dpiSettingText3.Text = (this.sliderDpi3.Value + 1).ToString();
                        appMainWindow.SetDeviceSettingsChanged(true);
                    }
                    else
                    {
                        appMainWindow.SetConnectedDeviceError();
                    }
                }
            }
            else if (sender == sliderDpi4 || sender == checkSetting4 || sender == radioDpiSetting4)
            {
                DpiSetting = AppParam.DpiSettingNo.Setting4;
                enabled = (byte)((this.checkSetting4.IsChecked == true) ? 0x00 : 0x01);
                value = (byte)this.sliderDpi4.Value;
                if (!(
                    (m.dpiSettingValue[3] == value &&
                    m.dpiSettingEnable[3] == enabled) &&
                    m.DpiSelected == DpiSetting))
                {
                    errDevice = m.CMD_SetSensorDpiSetting((int)DpiSetting, (int)enabled, (int)value);
                    if (errDevice == AppParam.AppError.NoError)
                    {
                        m.dpiSettingEnable[3] = enabled;
                        m.dpiSettingValue[3] = value;
                        m.DpiSelected = DpiSetting;
                        this.dpiSettingText4.Text = (this.sliderDpi4.Value + 1).ToString();
                        appMainWindow.SetDeviceSettingsChanged(true);
                    }
                    else
                    {
                        appMainWindow.SetConnectedDeviceError();
                    }
                }
            }

            // Example: preset 1 is selected and the user unchecks preset 3. The branch above sends
            // Setting3 with enabled 0x01, and the cache now names Setting3 as selected. This block
            // then resends Setting1 with its cached switch and value, and on success stores
            // Setting1 as selected again. Checking a box gives enabled 0x00 and keeps the new
            // preset selected. If the first command failed, DpiSelected still equals prevSelected
            // and this block is skipped.
            if ((sender == checkSetting1 || sender == checkSetting2 || sender == checkSetting3 || sender == checkSetting4) &&
                enabled == 0x01 && m.DpiSelected != prevSelected)
            {
                int prevIdx = (int)prevSelected;
                errDevice = m.CMD_SetSensorDpiSetting((int)prevSelected, (int)m.dpiSettingEnable[prevIdx], (int)m.dpiSettingValue[prevIdx]);
                if (errDevice == AppParam.AppError.NoError)
                {
                    m.DpiSelected = prevSelected;
                }
                else
                {
                    appMainWindow.SetConnectedDeviceError();
                }
            }
        }

        private void UpdateDpiSelected(int inSelected)
        {
            // Clears every preset radio and enables every checkbox, then checks the selected
            // preset's radio and disables its checkbox. The active preset therefore cannot be
            // switched off from this panel. inSelected is zero-based, and a value outside 0 to 3
            // throws from the List indexer after the reset.
            for (int i = 0; i < this.DpiCheckList.Count; i++)
            {
                this.DpiRadioList[i].IsChecked = false;
                this.DpiCheckList[i].IsEnabled = true;
            }

            this.DpiRadioList[inSelected].IsChecked = true;
            this.DpiCheckList[inSelected].IsEnabled = false;
        }

        private void UpdateDpiSetting(NKCheckBox chkEnabled, NKTextBox dpiText, NKSlider dpiSlider, NKButton dpiDownBtn, NKButton dpiUpBtn, NKRadioButton dpiRadio, bool inEnabled, double dpiValue)
        {
            // Leaves the controls untouched when a required control is null or the value is
            // outside the slider range 0 to 119; for example, a device value of 120 is not shown
            // at all.
            if (chkEnabled == null ||
                dpiText == null ||
                dpiSlider == null ||
                dpiValue < 0 ||
                dpiValue > 119)
            {
                return;
            }

            // inEnabled is true when the device byte is 0. The slider, text box, buttons and radio
            // follow the checkbox, so a switched-off preset can be neither edited nor selected.
            chkEnabled.IsChecked = inEnabled;
            dpiText.Text = ((int)dpiValue + 1).ToString();
            dpiSlider.Value = dpiValue;
            dpiSlider.IsEnabled = (bool)chkEnabled.IsChecked;
            dpiText.IsEnabled = (bool)chkEnabled.IsChecked;
            dpiDownBtn.IsEnabled = (bool)chkEnabled.IsChecked;
            dpiUpBtn.IsEnabled = (bool)chkEnabled.IsChecked;
            dpiRadio.IsEnabled = (bool)chkEnabled.IsChecked;
        }

        private void UpdateLoDSetting(int lod)
        {
            // A value that matches neither distance leaves both radios unchecked.
            this.lodLow.IsChecked = lod == (int)AppParam.LoD.LoD_2mm;
            this.lodHigh.IsChecked = lod == (int)AppParam.LoD.LoD_3mm;
        }

        private void UpdatePollingRate(int pollingRate)
        {
            // Maps the report rate enum to its label text; any other value leaves the previous
            // text in place.
            if (pollingRate == (int)AppParam.ReportDiscriptor.Report1000Hz)
            {
                this.ReportDiscriptorVal.Content = "1000";
            }
            else if (pollingRate == (int)AppParam.ReportDiscriptor.Report500Hz)
            {
                this.ReportDiscriptorVal.Content = "500";
            }
            else if (pollingRate == (int)AppParam.ReportDiscriptor.Report125Hz)
            {
                this.ReportDiscriptorVal.Content = "125";
            }
        }

        private void UpdateSensorSettings()
        {
            if (AppParam.Device == null || !(AppParam.Device is MouseEntry))
            {
                return;
            }

            MouseEntry m = (MouseEntry)AppParam.Device;

            // A read already in progress makes this call return without touching the cache or the
            // controls.
            if (this.updateFlg == true)
            {
                return;
            }
            updateFlg = true;

            // Get
            ObrarixMouse.RmSettings deviceSettings;
            // When the read fails, the cache and the controls keep their previous values.
            if (m.CMD_GetMouseSettings(out deviceSettings, m.IsSupportedCustomKeySetting) == AppParam.AppError.NoError)
            {
                // Besides the sensor values, the read refreshes the cached button, LED and
                // custom-key settings, so the whole cache on AppParam.Device matches this read.
                m.ButtonSettingList[0] = deviceSettings.Button1Setting;
                m.ButtonSettingList[1] = deviceSettings.Button2Setting;
                m.ButtonSettingList[2] = deviceSettings.Button3Setting;
                m.ButtonSettingList[3] = deviceSettings.Button4Setting;
                m.ButtonSettingList[4] = deviceSettings.Button5Setting;
                m.ButtonSettingList[5] = deviceSettings.Button6Setting;

                m.Color = (AppParam.LedColor)deviceSettings.LedColor;
                m.Luminance = (AppParam.eLuminance)deviceSettings.LedLuminance;
                m.IndicatorEnable = deviceSettings.LedIndiIndicator;
                m.LogoEnable = deviceSettings.LedLogo;

                m.dpiSettingEnable[0] = deviceSettings.IsSetting1Enabled;
                m.dpiSettingValue[0] = deviceSettings.DpiSetting1;
                m.dpiSettingEnable[1] = deviceSettings.IsSetting2Enabled;
                m.dpiSettingValue[1] = deviceSettings.DpiSetting2;
                m.dpiSettingEnable[2] = deviceSettings.IsSetting3Enabled;
                m.dpiSettingValue[2] = deviceSettings.DpiSetting3;
                m.dpiSettingEnable[3] = deviceSettings.IsSetting4Enabled;
                m.dpiSettingValue[3] = deviceSettings.DpiSetting4;
                m.DpiSelected = (AppParam.DpiSettingNo)deviceSettings.SelectedSetting;
                m.LiftOffDistance = (AppParam.LoD)deviceSettings.LiftOffDistance;
                m.ReportDiscriptor = (AppParam.ReportDiscriptor)deviceSettings.ReportDiscriptor;
                // Custom key slots 0 to 3 are tied to buttons 3 to 6, in that order.
                m.CustomKeyList[0].Code = AppParam.ButtonNo.Button3;
                m.CustomKeyList[0].Modifier = deviceSettings.Button3CustomKeyModifier;
                m.CustomKeyList[0].KeyCode = deviceSettings.Button3CustomKeyCode;
                m.CustomKeyList[1].Code = AppParam.ButtonNo.Button4;
                m.CustomKeyList[1].Modifier = deviceSettings.Button4CustomKeyModifier;
                m.CustomKeyList[1].KeyCode = deviceSettings.Button4CustomKeyCode;
                m.CustomKeyList[2].Code = AppParam.ButtonNo.Button5;
                m.CustomKeyList[2].Modifier = deviceSettings.Button5CustomKeyModifier;
                m.CustomKeyList[2].KeyCode = deviceSettings.Button5CustomKeyCode;
                m.CustomKeyList[3].Code = AppParam.ButtonNo.Button6;
                m.CustomKeyList[3].Modifier = deviceSettings.Button6CustomKeyModifier;
                m.CustomKeyList[3].KeyCode = deviceSettings.Button6CustomKeyCode;
                // The controls are repainted only after the cache is filled. The selected radio is
                // set first, and the per-preset updates then enable or disable each radio from its
                // switch.
                UpdateDpiSelected((int)m.DpiSelected);
                UpdateDpiSetting(checkSetting1, dpiSettingText1, sliderDpi1, btnDownDpi1, btnUpDpi1, radioDpiSetting1, m.dpiSettingEnable[0] == 0, m.dpiSettingValue[0]);
                UpdateDpiSetting(checkSetting2, dpiSettingText2, sliderDpi2, btnDownDpi2, btnUpDpi2, radioDpiSetting2, m.dpiSettingEnable[1] == 0, m.dpiSettingValue[1]);
                UpdateDpiSetting(checkSetting3, dpiSettingText3, sliderDpi3, btnDownDpi3, btnUpDpi3, radioDpiSetting3, m.dpiSettingEnable[2] == 0, m.dpiSettingValue[2]);
                UpdateDpiSetting(checkSetting4, dpiSettingText4, sliderDpi4, btnDownDpi4, btnUpDpi4, radioDpiSetting4, m.dpiSettingEnable[3] == 0, m.dpiSettingValue[3]);
                UpdateLoDSetting((int)m.LiftOffDistance);
                UpdatePollingRate((int)m.ReportDiscriptor);
                this.changeMSensorBodyImage();
            }

            updateFlg = false;
        }

        private void Slider_DragCompleted(NKSlider sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            // Sends the value at the point where the thumb was released, once per drag, because
            // sliderDpi_ValueChanged does not send while the slider is dragging. The read-back
            // then repaints all presets.
            if (this.eventFlag == true)
            {
                return;
            }
            eventFlag = true;
            this.SendDpiSettingCommand(sender);

            this.UpdateSensorSettings();
            eventFlag = false;
        }

        private void sliderDpi_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (this.IsLoaded == false)
            {
                return;
            }

            if (!(sender is NKSlider))
            {
                return;
            }

            NKSlider slider = (NKSlider)sender;

            // While another handler or the timer holds the flag, the change comes from a repaint
            // and is ignored, so no command is sent.
            if (this.eventFlag == true)
            {
                return;
            }
            eventFlag = true;

            // The text follows the slider on every change, dragging included; for example, a drag
            // passing 99 shows 100.
            if (slider == sliderDpi1)
            {
                dpiSettingText1.Text = (slider.Value + 1).ToString();
            }
            else if(slider == sliderDpi2)
            {
                dpiSettingText2.Text = (slider.Value + 1).ToString();
            }
            else if (slider == sliderDpi3)
            {
                dpiSettingText3.Text = (slider.Value + 1).ToString();
            }
            else if (slider == sliderDpi4)
            {
                dpiSettingText4.Text = (slider.Value + 1).ToString();
            }

            // Changes made while the slider is not dragging, such as those from the down/up
            // buttons or SensorDPI, are sent at once; drag changes wait for Slider_DragCompleted.
            if (slider.isDragging == false)
            {
                this.SendDpiSettingCommand(sender);
                this.UpdateSensorSettings();
            }
            eventFlag = false;
        }

        private bool CehckDpiText(NKTextBox text)
        {
            // Returns true only for whole numbers from 1 to 120, the one-based range the text
            // boxes show; for example, 0, 121 and 12a all give false.
            int tempInt = 0;

            if (!int.TryParse(text.Text, out tempInt))
            {
                return false;
            }

            if (tempInt < 1 || tempInt > 120)
            {
                return false;
            }

            return true;
        }

        private void dpiSettingText_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            switch (e.Key)
            {
                // Tab moves through the four text boxes in a ring, 1 to 2 to 3 to 4 and back to 1,
                // and Shift+Tab runs the other way. SensorDPI applies the value of the box being
                // left before focus moves.
                case System.Windows.Input.Key.Tab:
                    NKTextBox atb = null;

                    if (sender == this.dpiSettingText1)
                    {
                        if ((Keyboard.GetKeyStates(Key.LeftShift) & KeyStates.Down) == KeyStates.Down ||
                            (Keyboard.GetKeyStates(Key.RightShift) & KeyStates.Down) == KeyStates.Down)
                        {
                            atb = this.dpiSettingText4;
                        }
                        else
                        {
                            atb = this.dpiSettingText2;
                        }
                        e.Handled = true;
                    }
                    else if (sender == this.dpiSettingText2)
                    {
                        if ((Keyboard.GetKeyStates(Key.LeftShift) & KeyStates.Down) == KeyStates.Down ||
                            (Keyboard.GetKeyStates(Key.RightShift) & KeyStates.Down) == KeyStates.Down)
                        {
                            atb = this.dpiSettingText1;
                        }
                        else
                        {
                            atb = this.dpiSettingText3;
                        }

                        e.Handled = true;
                    }
                    else if (sender == this.dpiSettingText3)
                    {

                        if ((Keyboard.GetKeyStates(Key.LeftShift) & KeyStates.Down) == KeyStates.Down ||
                            (Keyboard.GetKeyStates(Key.RightShift) & KeyStates.Down) == KeyStates.Down)
                        {
                            atb = this.dpiSettingText2;
                        }
                        else
                        {
                            atb = this.dpiSettingText4;
                        }
                        e.Handled = true;
                    }
                    else if (sender == this.dpiSettingText4)
                    {
                        if ((Keyboard.GetKeyStates(Key.LeftShift) & KeyStates.Down) == KeyStates.Down ||
                            (Keyboard.GetKeyStates(Key.RightShift) & KeyStates.Down) == KeyStates.Down)
                        {
                            atb = this.dpiSettingText3;
                        }
                        else
                        {
                            atb = this.dpiSettingText1;
                        }
                        e.Handled = true;
                    }

                    // Marking the key handled stops the default Tab navigation, so focus goes only
                    // to the box chosen above.
                    if (atb != null)
                    {
                        this.SensorDPI((NKTextBox)sender, atb);
                        e.Handled = true;
                    }
                    break;

                // Enter applies the typed value and passes the same box as the target, which keeps
                // focus there with its text selected.
                case System.Windows.Input.Key.Return:
                    NKTextBox tb = sender as NKTextBox;
                    if (tb != null)
                    {
                        if (tb == this.dpiSettingText1 ||
                            tb == this.dpiSettingText2 ||
                            tb == this.dpiSettingText3 ||
                            tb == this.dpiSettingText4
                            )
                        {
                            this.SensorDPI(tb, tb);
                            e.Handled = true;
                        }
                    }
                    break;
            }
        }

        private void dpiSettingText_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            TextBox text = sender as TextBox;

            if (text != null)
            {
                // The new input is appended to the current text and accepted only if the result
                // parses as an unsigned integer, so letters, signs and decimal points are refused.
                // For example, 12 plus a is rejected and 12 plus 3 is allowed. The range is not
                // checked here; SensorDPI clamps it later.
                string limitSpec = text.Text + e.Text;
                uint result;

                bool result2 = uint.TryParse(limitSpec, out result);
                e.Handled = !result2;
            }
        }

        private void dpiSettingText_LostFocus(object sender, RoutedEventArgs e)
        {
            // Leaving a box applies its value without moving focus anywhere else.
            if (sender is NKTextBox)
            {
                this.SensorDPI(sender as NKTextBox, null);
            }
        }

        /// <summary>
        /// Set Dpi setting
        /// </summary>
        /// <param name="curTextBox">目的のテキスト</param>
        /// <param name="atTextBox">一つ先のテキスト</param>
        private void SensorDPI(NKTextBox curTextBox, NKTextBox atTextBox)
        {
            // Finds the slider at the same index as the text box; a box that is not in DpiTextList
            // is ignored.
            int curDpi = 1;
            NKSlider curSlider = null;
            for (int i = 0; i < this.DpiTextList.Count; i++)
            {
                if (this.DpiTextList[i] == curTextBox)
                {
                    curSlider = this.DpiSliderList[i];
                    break;
                }
            }
            if (curSlider == null)
            {
                return;
            }

            // Text that does not parse becomes 1, and the value is then clamped to 1 to 120 and
            // written back. For example, abc gives 1, 0 gives 1 and 150 gives 120.
            if (!int.TryParse(curTextBox.Text, out curDpi))
            {
                curDpi = 1;
            }

            curDpi = curDpi < 1 ? 1 : curDpi > 120 ? 120 : curDpi;
            curTextBox.Text = curDpi.ToString();
            // Setting the slider to the zero-based value (120 becomes 119) raises
            // sliderDpi_ValueChanged, which sends the preset to the device. If the value is
            // unchanged, the slider raises no event and nothing is sent.
            curSlider.Value = curDpi - 1;

            if (atTextBox != null)
            {
                // Focus moves to the target box with all its text selected, so typing there
                // replaces the old value.
                atTextBox.Focus();
                atTextBox.Select(0, atTextBox.Text.Length);
            }
        }

        private void btnDpiDown_Click(object sender, RoutedEventArgs e)
        {
            // The clicked button's index in DpiDownBtnList picks the slider. Lowering its Value by
            // one fires sliderDpi_ValueChanged, which sends the new value. At slider 0 the result
            // is coerced back to the slider's Minimum, so the preset stays at 1.
            int atIdx = -1;

            //ボタンから対応したスライダーを探す
            for (int i = 0; i < this.DpiDownBtnList.Count; i++)
            {
                if (this.DpiDownBtnList[i] == sender)
                {
                    atIdx = i;
                    break;
                }
            }

            //スライダーの値を変更
            DpiSliderList[atIdx].Value--;
        }

        private void btnDpiUp_Click(object sender, RoutedEventArgs e)
        {
            // Uses the same lookup in DpiUpBtnList. Raising the value past 119 is coerced to the
            // slider's Maximum, so the text stays at 120.
            int atIdx = -1;

            //ボタンから対応したスライダーを探す
            for (int i = 0; i < this.DpiUpBtnList.Count; i++)
            {
                if (this.DpiUpBtnList[i] == sender)
                {
                    atIdx = i;
                    break;
                }
            }
            //スライダーの値を変更
            DpiSliderList[atIdx].Value++;
        }
    }
}
