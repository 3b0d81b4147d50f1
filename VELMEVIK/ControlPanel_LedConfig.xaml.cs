/*
 * Keeps a seven-button LED colour picker and a brightness slider in step with the keyboard's
 * indicator LED. Init_PanelItem reads the LED state from the device and turns it into a slider
 * step and a selected button. It then calls LedColor_Click with a null sender, and the slider
 * handler does the same. LedColor_Click turns the selection and slider step into a colour and a
 * percent, and sets the label. It writes to the keyboard only once the parent ControlPanel reports
 * _InitializedItem and the values differ from what the device reports. The selected colour is
 * recorded by which button has IsTabStop set.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SelviRen;

namespace VELMEVIK
{
    /// <summary>
    /// ControlPanel_LedConfig.xaml の相互作用ロジック
    /// </summary>
    public partial class ControlPanel_LedConfig : UserControl
    {
        /// <summary>
        /// Parent panel found in Panel_Loaded. Its _InitializedItem flag decides whether
        /// LedColor_Click writes to the keyboard, so it must be set before any enabled click or
        /// slider change reaches that check.
        /// </summary>
        private ControlPanel controlPanel;

        /// <summary>
        /// Colour buttons in index order, matching the cases in LedColor_Click. The list starts
        /// empty, so the index helpers loop over nothing until Panel_Initialized fills it.
        /// </summary>
        private Button[] ledButtonList = new Button[0];

        public ControlPanel_LedConfig()
        {
            // コントロールの初期化
            InitializeComponent();
        }

        private void Panel_Initialized(object sender, EventArgs e)
        {
            // 明るさ
            SetLedColorIndex(0);
            // Starts the slider at its top step; Init_PanelItem later resets both Maximum and
            // Value from the device.
            this.ledBrightnessSlider.Value = this.ledBrightnessSlider.Maximum;
            // This order fixes the colour index: ledColor1 is index 0 (red) and ledColor7 is index
            // 6 (white).
            this.ledButtonList = new Button[] {
                this.ledColor1, this.ledColor2, this.ledColor3, this.ledColor4,
                this.ledColor5, this.ledColor6, this.ledColor7
            };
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
            // The LED state is read back from the keyboard only when it is wired or R4;
            // otherwise red at 100 is shown.
            KeyboardEntryR3 keyboard = AppParam.Device as KeyboardEntryR3;

            // LED
            Color color = Colors.Red;
            // Used when the LED is not read back, giving the top slider step in either branch
            // below.
            int luminance = 100;
            if (keyboard.keyboardConnectType == KeyboardEntryR3.R3_KeyboardConnectType.Wired ||
                keyboard.KeyboardSeries == KeyboardEntryR3.R3_KeyboardSeries.R4)
            {
                keyboard.R3_GetIndicatorLed(out color, out luminance);
            }
            // R4 has no colour choice, so the colour row is hidden and only brightness is
            // shown.
            this.gridLedSettingsColor.Visibility = (keyboard.KeyboardSeries != KeyboardEntryR3.R3_KeyboardSeries.R4) ? Visibility.Visible : Visibility.Collapsed;
            if (keyboard.KeyboardSeries == KeyboardEntryR3.R3_KeyboardSeries.R4)
            {
                ledBrightnessSlider.Maximum = 2;
                // Maps luminance onto three steps for R4: 0 gives 0, 1..50 gives 1, and
                // anything above 50 gives 2 (for example, 100 gives 2).
                ledBrightnessSlider.Value = (luminance == 0) ? 0 : (luminance <= 50) ? 1 : 2;
            }
            else
            {
                ledBrightnessSlider.Maximum = 3;
                // Four steps for other series: 0 gives 0, 1..25 gives 1, 26..50 gives 2, above 50
                // gives 3. For example, 40 gives step 2.
                ledBrightnessSlider.Value = (luminance == 0) ? 0 : (luminance <= 25) ? 1 : (luminance <= 50) ? 2 : 3;
            }
            // Black leaves the current button selection as it is. Otherwise the top bit of each
            // channel (value 128 or more) sets one mask bit: red 4, green 2, blue 1. The switch
            // turns that mask into the button whose colour in LedColor_Click has the same channels
            // on. For example, (200, 0, 255) gives mask 5 and index 3, magenta. A non-black colour
            // with every channel below 128 gives mask 0 and falls to index 0, red.
            if (color != Colors.Black)
            {
                // 黒以外
                int index = ((((color.R & 0x80) != 0) ? (1 << 2) : 0) |
                             (((color.G & 0x80) != 0) ? (1 << 1) : 0) |
                             (((color.B & 0x80) != 0) ? (1 << 0) : 0)) switch
                {
                    ((1 << 2) | (1 << 1) | (1 << 0)) => 6,
                    ((1 << 2) | (1 << 1)) => 5,
                    ((1 << 2) | (1 << 0)) => 3,
                    (1 << 2) => 0,
                    ((1 << 1) | (1 << 0)) => 4,
                    (1 << 1) => 2,
                    (1 << 0) => 1,
                    _ => 0
                };
                SetLedColorIndex(index);
            }
            // A null sender keeps the selection and just recomputes colour, percent and label from
            // the controls.
            this.LedColor_Click(null, null);
        }

        /// <summary>
        /// Returns the index of the first button with IsTabStop set. If none is set, it selects
        /// button 0 and returns 0, so callers get an index the colour switch knows.
        /// </summary>
        private int GetLedColorIndex()
        {
            int group = -1;
            for (int c = 0; c < ledButtonList.Length; c++)
            {
                if (ledButtonList[c].IsTabStop)
                {
                    group = c;
                    break;
                }
            }
            if (group == -1)
            {
                // 未指定
                SetLedColorIndex(0);
                group = 0;
            }
            return group;
        }

        /// <summary>
        /// IsTabStop doubles as the selection marker: only the button at select gets true. A select
        /// outside the list clears every button, and GetLedColorIndex then falls back to 0.
        /// </summary>
        private void SetLedColorIndex(int select)
        {
            for (int c = 0; c < ledButtonList.Length; c++)
            {
                ledButtonList[c].IsTabStop = (c == select);
            }
        }

        /// <summary>
        /// Shared by the colour buttons and by callers passing a null sender. Nothing happens when
        /// the keyboard reports that it is not enabled.
        /// </summary>
        private void LedColor_Click(object sender, RoutedEventArgs e)
        {
            KeyboardEntryR3 keyboard = (AppParam.Device as KeyboardEntryR3);

            Color color = Color.FromRgb(0, 0, 0);
            if (keyboard.IsEnable())
            {
                // LED
                if (sender != null)
                {
                    // クリックされた
                    for (int i = 0; i < ledButtonList.Length; i++)
                    {
                        if (ledButtonList[i] == sender)
                        {
                            SetLedColorIndex(i);
                            break;
                        }
                    }
                }

                // Index 0..6 picks red, blue, green, magenta, cyan, yellow or white, each channel
                // fully on or off.
                int colorIndex = GetLedColorIndex();
                switch (colorIndex)
                {
                    case 0:
                        color = Color.FromRgb(255, 0, 0);
                        break;

                    case 1:
                        color = Color.FromRgb(0, 0, 255);
                        break;

                    case 2:
                        color = Color.FromRgb(0, 255, 0);
                        break;

                    case 3:
                        color = Color.FromRgb(255, 0, 255);
                        break;

                    case 4:
                        color = Color.FromRgb(0, 255, 255);
                        break;

                    case 5:
                        color = Color.FromRgb(255, 255, 0);
                        break;

                    case 6:
                        color = Color.FromRgb(255, 255, 255);
                        break;
                }

                // The slider position becomes a percent. For R4, 0/1/2 map to 0/50/100.
                // Otherwise 0/1/2/3 map to 0/25/50/75. The label is chosen from that percent.
                int brightPercent = (int)this.ledBrightnessSlider.Value;
                // Example: on other series, slider step 2 becomes 50 and shows LedMid. On R4, step
                // 1 also becomes 50 but shows LedLow.
                if (keyboard.KeyboardSeries == KeyboardEntryR3.R3_KeyboardSeries.R4)
                {
                    // R4
                    brightPercent = brightPercent switch
                    {
                        1 => 50,
                        0 => 0,
                        _ => 100,
                    };
                    this.ledPercent.Content = brightPercent switch
                    {
                        50 => VELMEVIK.Properties.Resources.LedLow,
                        0 => VELMEVIK.Properties.Resources.LedOff,
                        _ => VELMEVIK.Properties.Resources.LedHigh,
                    };
                }
                else
                {
                    // TYPE系など
                    brightPercent = brightPercent switch
                    {
                        2 => 50,
                        1 => 25,
                        0 => 0,
                        _ => 75,
                    };
                    this.ledPercent.Content = brightPercent switch
                    {
                        50 => VELMEVIK.Properties.Resources.LedMid,
                        25 => VELMEVIK.Properties.Resources.LedLow,
                        0 => VELMEVIK.Properties.Resources.LedOff,
                        _ => VELMEVIK.Properties.Resources.LedHigh,
                    };
                }

                ledBrightnessSlider.Value = ledBrightnessSlider.Value;

                // Until the parent panel has finished initializing, changes only update the label
                // and the drawing, and nothing is sent to the keyboard.
                if (controlPanel._InitializedItem)
                {
                    Color color2 = default(Color);
                    int luminance = 0;
                    // The device state is read first, so a write happens only when the colour or
                    // the percent differs from it. If the read fails, nothing is written.
                    if (keyboard.R3_GetIndicatorLed(out color2, out luminance) == LibParam.AppError.NoError)
                    {
                        if (color != color2 || brightPercent != luminance)
                        {
                            // When the colour row is hidden (R4), transparent black is sent
                            // as the colour.
                            color = (gridLedSettingsColor.Visibility == Visibility.Visible) ? color : Color.FromArgb(0, 0, 0, 0);
                            keyboard.R3_SetIndicatorLed(color, brightPercent);

                            // After a write, the main window is told that device settings changed.
                            MainWindow mainWindow = System.Windows.Application.Current.MainWindow as MainWindow;
                            if (mainWindow != null)
                            {
                                mainWindow.SetDeviceSettingsChanged(true);
                            }
                        }
                    }
                }

                // キーボード図の再描画
                this.InvalidateIllumi();
            }
        }

        /// <summary>
        /// Slider moves go through LedColor_Click with a null sender, so brightness and the current
        /// colour are written together.
        /// </summary>
        private void LedBrightnessSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            KeyboardEntryR3 keyboard = (AppParam.Device as KeyboardEntryR3);
            if (keyboard.IsEnable())
            {
                LedColor_Click(null, null);

                // キーボード図の再描画
                this.InvalidateIllumi();
            }
        }

        /// <summary>
        /// Asks the main window's keyboard illumination view to redraw. It does nothing when there
        /// is no MainWindow or no device view.
        /// </summary>
        private void InvalidateIllumi()
        {
            // キーボード図の再描画
            MainWindow mainWindow = System.Windows.Application.Current.MainWindow as MainWindow;
            if (mainWindow != null &&
                mainWindow.device_view != null)
            {
                mainWindow.device_view.keyboard_illum.InvalidateVisual();
            }
        }
    }
}
