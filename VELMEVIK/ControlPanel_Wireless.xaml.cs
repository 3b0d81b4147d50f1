/*
 * Shows and edits a wireless keyboard's four paired host slots, its eco mode and its proximity
 * sensor level. Init_PanelItem relabels the eco-mode choices for the keyboard series and refreshes
 * the slots through Update_PairingSlotInfo. It then loads eco mode and sensor level from the
 * device into the combo box and the slider. Setting those controls raises their change handlers,
 * which update dependent controls but send to the keyboard and mark settings changed only once the
 * parent ControlPanel reports _InitializedItem. Renaming a slot goes through a text dialog in the
 * main window, writes the new name to the device and then re-reads the slot list.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SelviRen;

namespace VELMEVIK
{
    /// <summary>
    /// ControlPanel_Wireless.xaml の相互作用ロジック
    /// </summary>
    public partial class ControlPanel_Wireless : UserControl
    {
        /// <summary>
        /// Shown in place of the name for an unpaired slot; the leading spaces are part of the
        /// text. A slot showing it has its button disabled, so it never gets a tooltip.
        /// </summary>
        private const string InvalidSlotName = "       ---";
        /// <summary>
        /// Found in Panel_Loaded by walking up StackPanel, Grid and ControlPanel. Its
        /// _InitializedItem flag gates every write to the keyboard in this panel.
        /// </summary>
        private ControlPanel controlPanel;

        public ControlPanel_Wireless()
        {
            // コントロールの初期化
            InitializeComponent();
        }

        private void Panel_Initialized(object sender, EventArgs e)
        {
            // ペアリング情報
            this.wifiSlot1.Text = "";
            this.wifiSlot2.Text = "";
            this.wifiSlot3.Text = "";
            this.wifiSlot4.Text = "";
            this.wifiSlot1.ToolTip = null;
            this.wifiSlot2.ToolTip = null;
            this.wifiSlot3.ToolTip = null;
            this.wifiSlot4.ToolTip = null;

            // Check marks are drawn white on the dark theme and near-black (20, 20, 20) otherwise.
            Color color = (AppParam.AppTheme == LibParam.AppTheme.Dark) ? Colors.White : Color.FromArgb(255, 20, 20, 20);
            this.wifiSlot1Check.Stroke = new SolidColorBrush(color);
            this.wifiSlot2Check.Stroke = new SolidColorBrush(color);
            this.wifiSlot3Check.Stroke = new SolidColorBrush(color);
            this.wifiSlot4Check.Stroke = new SolidColorBrush(color);
            // Every check mark starts hidden; Update_PairingSlotInfo shows at most the one for the
            // last connected slot.
            this.wifiSlot1Check.Visibility = Visibility.Collapsed;
            this.wifiSlot2Check.Visibility = Visibility.Collapsed;
            this.wifiSlot3Check.Visibility = Visibility.Collapsed;
            this.wifiSlot4Check.Visibility = Visibility.Collapsed;
        }

        private void Panel_Loaded(object sender, RoutedEventArgs e)
        {
            // 初期化
            this.controlPanel = ((Grid)((StackPanel)this.Parent).Parent).Parent as ControlPanel;
        }

        private void Panel_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        public void Init_PanelItem()
        {
            KeyboardEntryR3.R3_EcoMode ecomode = default(KeyboardEntryR3.R3_EcoMode);

            KeyboardEntryR3 keyboard = AppParam.Device as KeyboardEntryR3;
            // C1 and R4 use their own eco-mode labels for the first three items; the
            // last two items are left as they are.
            bool is_Lic3 = (keyboard.KeyboardSeries == KeyboardEntryR3.R3_KeyboardSeries.C1);
            bool is_Lic4 = (keyboard.KeyboardSeries == KeyboardEntryR3.R3_KeyboardSeries.R4);

            // エコモード
            var items = this.ecoModeComboBox.Items;
            // Only the first three items are relabelled, so the combo box needs at least three
            // ComboBoxItem entries. R4 labels win over C1 labels, and the default labels are used
            // for all other series.
            if (items != null)
            {
                (items[0] as ComboBoxItem).Content = is_Lic4 ?
                    VELMEVIK.Properties.Resources.EcomodeLv1_R4 : is_Lic3 ?
                    VELMEVIK.Properties.Resources.EcomodeLv1_C1 : VELMEVIK.Properties.Resources.EcomodeLv1;
                (items[1] as ComboBoxItem).Content = is_Lic4 ?
                    VELMEVIK.Properties.Resources.EcomodeLv2_R4 : is_Lic3 ?
                    VELMEVIK.Properties.Resources.EcomodeLv2_C1 : VELMEVIK.Properties.Resources.EcomodeLv2;
                (items[2] as ComboBoxItem).Content = is_Lic4 ?
                    VELMEVIK.Properties.Resources.EcomodeLv3_R4 : is_Lic3 ?
                    VELMEVIK.Properties.Resources.EcomodeLv3_C1 : VELMEVIK.Properties.Resources.EcomodeLv3;
            }

            // ペアリング情報
            this.Update_PairingSlotInfo();

            // エコモード情報
            keyboard.R3_GetEcoMode(out ecomode);
            // The combo index follows the order Lvel1, Lvel2, Lvel3, Lvel4 (custom), Disable. Any unknown mode
            // shows as Lvel1. This must stay the inverse of the mapping in the selection handler.
            this.ecoModeComboBox.SelectedIndex = ecomode switch
            {
                KeyboardEntryR3.R3_EcoMode.Disable => 4,
                KeyboardEntryR3.R3_EcoMode.Lvel4 => 3,
                KeyboardEntryR3.R3_EcoMode.Lvel3 => 2,
                KeyboardEntryR3.R3_EcoMode.Lvel2 => 1,
                KeyboardEntryR3.R3_EcoMode.Lvel1 => 0,
                _ => 0,
            };
            // The custom settings button is usable only at Lvel4, the same rule the selection
            // handler applies.
            this.ecoModeCustomButton.IsEnabled = (ecomode == KeyboardEntryR3.R3_EcoMode.Lvel4);

            // 近接設定
            if (keyboard.keyboardSupport_ProximitySensor)
            {
                this.gridProximitySensor.Visibility = Visibility.Visible;
                // Reads the device's sensor level straight into the slider. Assigning it raises
                // Slider_ValueChanged, which sends the value only if the parent panel is already
                // initialized.
                keyboard.R4_GetProximitySensorSettings(out int value);
                this.proximitySensorSlider.Value = value;
            }
            else
            {
                this.gridProximitySensor.Visibility = Visibility.Collapsed;
                // Without the sensor, the row is hidden and the slider is parked at 0, which reads
                // as Off.
                this.proximitySensorSlider.Value = 0;
            }

            // 表示更新
            Update_DispItem();
        }

        /// <summary>
        /// Turns the selected index into an eco mode, sends it to the keyboard when allowed, and
        /// then enables the custom button only for Lvel4.
        /// </summary>
        private void EcoModeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            KeyboardEntryR3 keyboard = (AppParam.Device as KeyboardEntryR3);

            // エコモード
            int index = this.ecoModeComboBox.SelectedIndex;

            // A selection of -1 or any index outside 0..4 is treated as Lvel1.
            KeyboardEntryR3.R3_EcoMode ecomode = index switch
            {
                4 => KeyboardEntryR3.R3_EcoMode.Disable,
                3 => KeyboardEntryR3.R3_EcoMode.Lvel4,
                2 => KeyboardEntryR3.R3_EcoMode.Lvel3,
                1 => KeyboardEntryR3.R3_EcoMode.Lvel2,
                0 => KeyboardEntryR3.R3_EcoMode.Lvel1,
                _ => KeyboardEntryR3.R3_EcoMode.Lvel1,
            };

            // While the flag is false, a selection change only updates the custom button and is
            // not sent to the keyboard.
            if (controlPanel._InitializedItem)
            {
                keyboard.R3_SetEcoMode(ecomode);

                MainWindow mainWindow = System.Windows.Application.Current.MainWindow as MainWindow;
                if (mainWindow != null)
                {
                    mainWindow.SetDeviceSettingsChanged(true);
                }
            }

            // The null check covers selection changes raised before the button field is assigned.
            if (ecoModeCustomButton != null)
            {
                ecoModeCustomButton.IsEnabled = (ecomode == KeyboardEntryR3.R3_EcoMode.Lvel4);
            }
        }

        /// <summary>
        /// Opens the eco-mode custom dialog modally, placed against the main window. The mask is
        /// turned on before ShowDialog and off after it returns, so the mask stays up for as long
        /// as the dialog is open.
        /// </summary>
        private void EcoModeCustomButton_Click(object sender, RoutedEventArgs e)
        {
            MainWindow mainWindow = System.Windows.Application.Current.MainWindow as MainWindow;

            DialogEcoModeCustom dlg = new DialogEcoModeCustom();
            LibUtil.DialogLocate(mainWindow, dlg, false);
            dlg.Owner = mainWindow;
            mainWindow.SetDialogMask(true);
            dlg.ShowDialog();
            mainWindow.SetDialogMask(false);
        }

        /// <summary>
        /// Reads pairing state only for a Hybrid connection. For other connection types the names
        /// stay empty and last_slot stays -1, which hides every check mark and leaves the button
        /// enabled states untouched.
        /// </summary>
        public void Update_PairingSlotInfo()
        {
            KeyboardEntryR3 keyboard = AppParam.Device as KeyboardEntryR3;

            // 情報取得
            int last_slot = -1;
            string slotName1 = "";
            string slotName2 = "";
            string slotName3 = "";
            string slotName4 = "";
            if (keyboard.keyboardConnectType == KeyboardEntryR3.R3_KeyboardConnectType.Hybrid)
            {
                // pairingList holds one byte per slot, with index 0 for slot 1. Zero means
                // unpaired and gives the placeholder name and a disabled button. Example: {1, 0,
                // 1, 0} with last slot 2 shows names for slots 1 and 3, placeholders for slots 2
                // and 4, and a check on slot 3.
                keyboard.R3_GetSlotPairingStatus(out byte[] pairingList);
                keyboard.R3_GetSlotLastConnected(out last_slot);
                keyboard.R3_GetInfo(KeyboardEntryR3.R3_FirmwareInfo.Slot1, out slotName1, false);
                keyboard.R3_GetInfo(KeyboardEntryR3.R3_FirmwareInfo.Slot2, out slotName2, false);
                keyboard.R3_GetInfo(KeyboardEntryR3.R3_FirmwareInfo.Slot3, out slotName3, false);
                keyboard.R3_GetInfo(KeyboardEntryR3.R3_FirmwareInfo.Slot4, out slotName4, false);
                slotName1 = (pairingList[0] == 0) ? InvalidSlotName : slotName1;
                slotName2 = (pairingList[1] == 0) ? InvalidSlotName : slotName2;
                slotName3 = (pairingList[2] == 0) ? InvalidSlotName : slotName3;
                slotName4 = (pairingList[3] == 0) ? InvalidSlotName : slotName4;
                this.wifiSlot1Button.IsEnabled = (pairingList[0] != 0);
                this.wifiSlot2Button.IsEnabled = (pairingList[1] != 0);
                this.wifiSlot3Button.IsEnabled = (pairingList[2] != 0);
                this.wifiSlot4Button.IsEnabled = (pairingList[3] != 0);
            }

            // チェックマーク
            this.wifiSlot1Check.Visibility = (last_slot == 0) ? Visibility.Visible : Visibility.Collapsed;
            this.wifiSlot2Check.Visibility = (last_slot == 1) ? Visibility.Visible : Visibility.Collapsed;
            this.wifiSlot3Check.Visibility = (last_slot == 2) ? Visibility.Visible : Visibility.Collapsed;
            this.wifiSlot4Check.Visibility = (last_slot == 3) ? Visibility.Visible : Visibility.Collapsed;

            // 描画
            if (this.wifiSlot1.Text != slotName1)
            {
                this.wifiSlot1.Text = slotName1;
                this.wifiSlot1.ToolTip = (slotName1 != "" && this.wifiSlot1Button.IsEnabled) ? slotName1 : null;
            }
            if (this.wifiSlot2.Text != slotName2)
            {
                this.wifiSlot2.Text = slotName2;
                this.wifiSlot2.ToolTip = (slotName2 != "" && this.wifiSlot2Button.IsEnabled) ? slotName2 : null;
            }
            if (this.wifiSlot3.Text != slotName3)
            {
                this.wifiSlot3.Text = slotName3;
                this.wifiSlot3.ToolTip = (slotName3 != "" && this.wifiSlot3Button.IsEnabled) ? slotName3 : null;
            }
            if (this.wifiSlot4.Text != slotName4)
            {
                this.wifiSlot4.Text = slotName4;
                this.wifiSlot4.ToolTip = (slotName4 != "" && this.wifiSlot4Button.IsEnabled) ? slotName4 : null;
            }
        }

        /// <summary>
        /// The sender identifies the slot, and that slot's current device name becomes the dialog's
        /// starting text.
        /// </summary>
        private void Edit_ButtonClick(object sender, RoutedEventArgs e)
        {
            KeyboardEntryR3 keyboard = AppParam.Device as KeyboardEntryR3;
            MainWindow mainWindow = System.Windows.Application.Current.MainWindow as MainWindow;
            LibParam.CustomLimitEditMode mode = LibParam.CustomLimitEditMode.WirelessDeviceName;

            string title = "";
            string deviceName = "";
            if (sender == wifiSlot1Button)
            {
                title = VELMEVIK.Properties.Resources.WirelessPanelRenameDevice;
                keyboard.R3_GetInfo(KeyboardEntryR3.R3_FirmwareInfo.Slot1, out deviceName, false);
            }
            else
            if (sender == wifiSlot2Button)
            {
                title = VELMEVIK.Properties.Resources.WirelessPanelRenameDevice;
                keyboard.R3_GetInfo(KeyboardEntryR3.R3_FirmwareInfo.Slot2, out deviceName, false);
            }
            else
            if (sender == wifiSlot3Button)
            {
                title = VELMEVIK.Properties.Resources.WirelessPanelRenameDevice;
                keyboard.R3_GetInfo(KeyboardEntryR3.R3_FirmwareInfo.Slot3, out deviceName, false);
            }
            else
            if (sender == wifiSlot4Button)
            {
                title = VELMEVIK.Properties.Resources.WirelessPanelRenameDevice;
                keyboard.R3_GetInfo(KeyboardEntryR3.R3_FirmwareInfo.Slot4, out deviceName, false);
            }

            if (mainWindow != null)
            {
                // The device is written only when the dialog returns NoError. deviceName holds
                // the edited text on return.
                LibParam.AppError appError = mainWindow.ExecDialogEditText(title, mode, ref deviceName);
                // After a successful edit, the slot's text and tooltip update at once. The name is
                // written to the matching firmware slot, and Update_PairingSlotInfo then re-reads
                // every slot from the device.
                if (appError == LibParam.AppError.NoError)
                {
                    if (sender == wifiSlot1Button)
                    {
                        this.wifiSlot1.Text = deviceName;
                        this.wifiSlot1.ToolTip = (deviceName != "") ? deviceName : null;
                        appError = keyboard.R3_SetInfo(KeyboardEntryR3.R3_FirmwareInfo.Slot1, deviceName);
                        Update_PairingSlotInfo();
                    }
                    else
                    if (sender == wifiSlot2Button)
                    {
                        this.wifiSlot2.Text = deviceName;
                        this.wifiSlot2.ToolTip = (deviceName != "") ? deviceName : null;
                        appError = keyboard.R3_SetInfo(KeyboardEntryR3.R3_FirmwareInfo.Slot2, deviceName);
                        Update_PairingSlotInfo();
                    }
                    else
                    if (sender == wifiSlot3Button)
                    {
                        this.wifiSlot3.Text = deviceName;
                        this.wifiSlot3.ToolTip = (deviceName != "") ? deviceName : null;
                        appError = keyboard.R3_SetInfo(KeyboardEntryR3.R3_FirmwareInfo.Slot3, deviceName);
                        Update_PairingSlotInfo();
                    }
                    else
                    if (sender == wifiSlot4Button)
                    {
                        this.wifiSlot4.Text = deviceName;
                        this.wifiSlot4.ToolTip = (deviceName != "") ? deviceName : null;
                        appError = keyboard.R3_SetInfo(KeyboardEntryR3.R3_FirmwareInfo.Slot4, deviceName);
                        Update_PairingSlotInfo();
                    }

                    // appError now holds the result of the name write. Success marks settings
                    // changed and sends user info through App; failure reports a connected-device
                    // error to the main window.
                    if (appError == LibParam.AppError.NoError)
                    {
                        mainWindow.SetDeviceSettingsChanged(true);
                        (Application.Current as App).Send_UserInfo();
                    }
                    else
                    {
                        mainWindow.SetConnectedDeviceError();
                    }
                }
            }
        }

        /// <summary>
        /// Slider steps 0, 1 and 2 show Off, Low and High; any other value shows Off.
        /// </summary>
        private void Update_DispItem()
        {
            int value = (int)proximitySensorSlider.Value;
            proximitySensorPercent.Content = value switch
            {
                2 => VELMEVIK.Properties.Resources.LedHigh,
                1 => VELMEVIK.Properties.Resources.LedLow,
                _ => VELMEVIK.Properties.Resources.LedOff
            };
        }

        /// <summary>
        /// Acts only when the keyboard is enabled and has the sensor. The label is updated first,
        /// and the value is sent only after the parent panel is initialized.
        /// </summary>
        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            KeyboardEntryR3 keyboard = (AppParam.Device as KeyboardEntryR3);
            if (keyboard.IsEnable() &&
                keyboard.keyboardSupport_ProximitySensor)
            {
                // 表示更新
                Update_DispItem();

                // 設定送信
                if (controlPanel._InitializedItem)
                {
                    // The slider value is truncated to an int step before it is sent.
                    keyboard.R4_SetProximitySensorSettings((int)proximitySensorSlider.Value);

                    MainWindow mainWindow = System.Windows.Application.Current.MainWindow as MainWindow;
                    if (mainWindow != null)
                    {
                        mainWindow.SetDeviceSettingsChanged(true);
                    }
                }
            }
        }
    }
}
