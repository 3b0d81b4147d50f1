using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Printing;
using SelviRen;
using AppError = SelviRen.LibParam.AppError;

namespace VELMEVIK
{
    /// <summary>
    /// ControlPanel_IllumiBase.xaml の相互作用ロジック
    /// </summary>
    public partial class ControlPanel_IllumiBase : UserControl
    {
        /// <summary>
        /// Set in Panel_Loaded by walking up three parent levels. Send_KeyboardCommand reads its
        /// _InitializedItem flag, so no command is sent until the enclosing ControlPanel is found
        /// and has that flag set.
        /// </summary>
        private ControlPanel controlPanel;

        public ControlPanel_IllumiBase()
        {
            InitializeComponent();
        }


        private void Panel_Initialized(object sender, EventArgs e)
        {
            // Index 0 holds the OFF text and index 1 the ON text. Init_PanelItem and
            // Switch_SelectChanged treat index 1 as true, so this order must be kept.
            string[] keylinkTags = { Properties.Resources.IllumiKeyLinkOFF, Properties.Resources.IllumiKeyLinkON };

            // Both switches share one tag array and start at index 0 (OFF) until Init_PanelItem
            // sets them from the device.
            capsKeyLinkSwitch.Init(keylinkTags, 0, CustomSwitch.DrawStyle.Toggle);
            ScrollKeyLinkSwitch.Init(keylinkTags, 0, CustomSwitch.DrawStyle.Toggle);
        }
        private void Panel_Loaded(object sender, RoutedEventArgs e)
        {
            // The casts assume this control sits in a StackPanel inside a Grid. Any other layout
            // throws InvalidCastException here, and a grandparent that is not a ControlPanel
            // leaves controlPanel null.
            controlPanel = ((Grid)((StackPanel)this.Parent).Parent).Parent as ControlPanel;

            // Attached on Loaded and detached on Unloaded, so unloading and reloading the control
            // keeps a single subscription per switch.
            capsKeyLinkSwitch.SelectChanged += new CustomSwitch.SelectChangedHandler(Switch_SelectChanged);
            ScrollKeyLinkSwitch.SelectChanged += new CustomSwitch.SelectChangedHandler(Switch_SelectChanged);

        }
        private void Panel_Unloaded(object sender, RoutedEventArgs e)
        {
            // A new delegate instance still removes the handler, because delegates compare equal
            // by target and method.
            capsKeyLinkSwitch.SelectChanged -= new CustomSwitch.SelectChangedHandler(Switch_SelectChanged);
            ScrollKeyLinkSwitch.SelectChanged -= new CustomSwitch.SelectChangedHandler(Switch_SelectChanged);

        }


        // 照光コントロールパネル項目の初期設定
        public void Init_PanelItem()
        {
            // The defaults below are shown when no KeyboardEntryR3 is present or it is not
            // enabled: brightness 0, red for both lock colors, both key links off, and power-on
            // effect tag 1.
            KeyboardEntryR3 device = AppParam.Device as KeyboardEntryR3;

            int brightness = 0;
            System.Windows.Media.Color capsKeyColor = Colors.Red;
            System.Windows.Media.Color scrollKeyColor = Colors.Red;
            bool isCapsKeyLink = false;
            bool isScrollKeyLink = false;
            int powerOnEffect = 1;


            // X1_IllumiPattern: 設定可能な動作メニュー
            MenuItem_CollaboCNT.Visibility= (device != null && device.IsEnableItem(KeyboardEntryR3.X1_IllumiPattern.Pattern101))  ? Visibility.Visible : Visibility.Collapsed;

            // One chained assignment, so all four collaboration menu items share one visibility,
            // set by whether Pattern102 is enabled on the device.
            MenuItem_CollaboGMZGHS.Visibility = 
            MenuItem_CollaboGMCCSZ.Visibility =
            MenuItem_CollaboGMZGZG.Visibility = 
            MenuItem_CollaboGMCCNU.Visibility = (device != null && device.IsEnableItem(KeyboardEntryR3.X1_IllumiPattern.Pattern102))  ? Visibility.Visible : Visibility.Collapsed;


        // 値を取得する
        if( device != null && device.IsEnable()) 
            {
            brightness = (int)device.IllumiBrightness;
            isCapsKeyLink = device.CapsLockKeyLink; 
            capsKeyColor = device.CapsLockColor;
            isScrollKeyLink = device.ScrollLockKeyLink;
            scrollKeyColor = device.ScrollLockColor;
            powerOnEffect = (int)device.IllumiPowerOnEffect;
            }

            // 値を表示する
            ledBrightnessSlider.Value = brightness;
            // The label is refreshed directly here. LedBrightnessSlider_ValueChanged sends a
            // command only when the slider differs from device.IllumiBrightness, so loading the
            // device value into the slider sends nothing.
            Update_LedBrightnessLabel();

            button_CapsLockColor.Background = new SolidColorBrush(capsKeyColor);
            button_ScrollLockColor.Background = new SolidColorBrush(scrollKeyColor);

            // true maps to index 1 (ON) and false to index 0 (OFF). The label copies the switch
            // text, just as Switch_SelectChanged does when the user toggles the switch.
            capsKeyLinkSwitch.SetSelectItem(isCapsKeyLink ? 1 : 0);
            label_capsKeyLink.Content = capsKeyLinkSwitch.GetSelectItemText();

            ScrollKeyLinkSwitch.SetSelectItem(isScrollKeyLink ? 1 : 0);
            label_scrollKeyLink.Content = ScrollKeyLinkSwitch.GetSelectItemText();


            // Index 0 is the fallback when no item's Tag matches. With powerOnEffect 1, for
            // example, the first item whose Tag is "1" is selected. A change of SelectedIndex
            // raises SelectionChanged, whose handler writes the tag back to the device.
            comboPowerOnEffect.SelectedIndex = 0;
            for (int i = 0; i < comboPowerOnEffect.Items.Count; i++)
            {
                string tag = ((ComboBoxItem)comboPowerOnEffect.Items[i]).Tag as string;
                // Items without a string Tag are skipped. A tag that is not numeric makes
                // Convert.ToInt32 throw FormatException.
                if (tag != null && System.Convert.ToInt32(tag) == powerOnEffect )
                {
                    comboPowerOnEffect.SelectedIndex = i;
                    break;
                }
            }
        }


        // LEDの輝度ラベル更新
        private void Update_LedBrightnessLabel()
        {
            // The slider value is truncated to int and matched against the four brightness enum
            // members. Any value that matches none of them leaves the label empty.
            int id = (int)ledBrightnessSlider.Value;
            ledBrightnessLabel.Content =
           (id == (int)KeyboardEntryR3.X1_IllumiBrightness.HIGH) ? Properties.Resources.IllumiBrightnessHIGH :
           (id == (int)KeyboardEntryR3.X1_IllumiBrightness.MID) ? Properties.Resources.IllumiBrightnessMID :
           (id == (int)KeyboardEntryR3.X1_IllumiBrightness.LOW) ? Properties.Resources.IllumiBrightnessLOW :
           (id == (int)KeyboardEntryR3.X1_IllumiBrightness.OFF) ? Properties.Resources.IllumiBrightnessOFF :
           "";
        }


        // キーボードにコマンド送信
        private AppError Send_KeyboardCommand()
        {
            // Stays NoError when sending is skipped, so callers cannot tell a skipped send from a
            // successful one.
            AppError err = AppError.NoError;

            KeyboardEntryR3 device = AppParam.Device as KeyboardEntryR3;
            // Commands are held back until the device is enabled and the ControlPanel's
            // _InitializedItem flag is set.
            if (device.IsEnable() && controlPanel._InitializedItem)
            {
                // All basic illumination settings go out in one command. Each handler therefore
                // updates its own device field first and then calls this method.
                err = device.Send_IllumiBasicSettings(); // 照光の基本設定を送信

                MainWindow mv = (MainWindow)Application.Current.MainWindow;
                // The main window is told settings changed after any send attempt, whatever err
                // holds.
                if (mv != null) mv.SetDeviceSettingsChanged(true);
            }
            return err;
        }

        // スライダー
        private void LedBrightnessSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            KeyboardEntryR3 device = AppParam.Device as KeyboardEntryR3;
            if (device.IsEnable())
            {
                Update_LedBrightnessLabel();

                // Only a real difference is written and sent, so setting the slider to the
                // device's own value produces no command.
                if ((int)device.IllumiBrightness != (int)ledBrightnessSlider.Value)
                {
                    // The slider spans 0 to 4 in steps of 1 and snaps to ticks. Each whole value
                    // is cast straight to X1_IllumiBrightness, so the slider range must match that
                    // enum's values.
                    device.IllumiBrightness = (KeyboardEntryR3.X1_IllumiBrightness)((int)ledBrightnessSlider.Value);
                    // The returned error is ignored here.
                    Send_KeyboardCommand();
                }
            }
        }


        // ColorPicker表示
        private AppError Call_ColorPickerDialog(ref System.Windows.Media.Color selectColor)
        {
            AppError err = AppError.NoError;

            MainWindow mv = (MainWindow)Application.Current.MainWindow;
            KeyboardEntryR3 device = (KeyboardEntryR3)AppParam.Device;
            // With no main window or a disabled device, no dialog opens, NoError is returned and
            // selectColor keeps its value. IlummiColor_Click then repaints with the unchanged
            // color and sends.
            if (mv != null && device.IsEnable())
            {
                DialogColorPicker dlg = new DialogColorPicker();
                LibUtil.DialogLocate(mv, dlg, false);

                dlg.Owner = Window.GetWindow(this);
                // The dialog opens on the current color. The ref argument is overwritten only when
                // the result is NoError.
                dlg.selectColor = selectColor;


                // The main window's mask stays on only while the modal dialog is open.
                mv.SetDialogMask(true);

                // ShowDialog returns a nullable bool. Closing without setting a result gives
                // false, which counts as CanceldByUser.
                err = ((bool)dlg.ShowDialog()) ? AppError.NoError : AppError.CanceldByUser;
                if (err == AppError.NoError)
                {
                    selectColor = dlg.selectColor;
                }

                mv.SetDialogMask(false);
            }
            return err;
        }



        // 照光の色ボタンクリック
        private void IlummiColor_Click(object sender, RoutedEventArgs e)
        {
            KeyboardEntryR3 device = AppParam.Device as KeyboardEntryR3;
          
            Button colorButton = sender as Button;

            if( device.IsEnable() )
                {
                if (sender == button_CapsLockColor) // CapsLockColor
                {
                    // The device field is passed by ref, so an accepted pick updates
                    // device.CapsLockColor in place before the button is repainted and the
                    // settings are sent.
                    if (Call_ColorPickerDialog(ref device.CapsLockColor) == AppError.NoError )
                    {
                        colorButton.Background = new SolidColorBrush(device.CapsLockColor);
                        Send_KeyboardCommand();
                    }
                }
                else if (sender == button_ScrollLockColor) // ScrollLockColor
                {
                    // Same flow as CapsLock: the picked color is written straight into
                    // device.ScrollLockColor.
                    if (Call_ColorPickerDialog(ref device.ScrollLockColor) == AppError.NoError)
                    {
                        colorButton.Background = new SolidColorBrush(device.ScrollLockColor);
                        Send_KeyboardCommand();
                    }
                }
            }
        }


        // 共通のスイッチボタンクリック
        private void Switch_SelectChanged(object sender, EventArgs e)
        {
            KeyboardEntryR3 device = AppParam.Device as KeyboardEntryR3;
            if (sender == capsKeyLinkSwitch) // CapsLockKeyLink
            {
                label_capsKeyLink.Content = capsKeyLinkSwitch.GetSelectItemText();

                // Index 1 means ON. The device field and the command change only when the new
                // value differs from the device's current value.
                bool setData = capsKeyLinkSwitch.GetSelectItem() == 1;
                if (device.CapsLockKeyLink != setData)
                {
                    device.CapsLockKeyLink = setData;
                    Send_KeyboardCommand();
                }
            }
            else if (sender == ScrollKeyLinkSwitch) // ScrollLockKeyLink
            {
                label_scrollKeyLink.Content = ScrollKeyLinkSwitch.GetSelectItemText();

                // Same rule as the CapsLock branch: index 1 means ON, and an unchanged value sends
                // nothing.
                bool setData = ScrollKeyLinkSwitch.GetSelectItem() == 1;
                if (device.ScrollLockKeyLink != setData)
                {
                    device.ScrollLockKeyLink = setData;
                    Send_KeyboardCommand();
                }
            }
        }

        // PowerOn時の動作コンボボックス選択項目の更新
        private void comboPowerOnEffect_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            KeyboardEntryR3 device = AppParam.Device as KeyboardEntryR3;
            ComboBox combo = sender as ComboBox;

            if (device.IsEnable())
            {
                // The selected item's string Tag is converted to int and cast to X1_IllumiPattern.
                // Unlike the other handlers, this one writes and sends without comparing to the
                // current value. Send_KeyboardCommand still gates the actual transmission.
                device.IllumiPowerOnEffect = (KeyboardEntryR3.X1_IllumiPattern)
                     System.Convert.ToInt32((combo.SelectedItem as ComboBoxItem).Tag as string);
                Send_KeyboardCommand();
            }
        }

    }
}
