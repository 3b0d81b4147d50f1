/*
 * Hosts the keyboard settings panels: it decides which panels are shown for the connected keyboard
 * and where each function tab scrolls to, and it polls the device on a timer. On load it hooks the
 * device view's key-select and key-draw events and routes them, along with tooltips, to the child
 * panel for the selected function tab; unload unhooks them and stops the timer. On each tick it
 * reads heat map and battery data on worker threads, but only when the device is enabled, the
 * panels are initialized and no firmware update is running. It then hands the results back to the
 * panels on the UI dispatcher. Two static timestamps throttle those reads.
 */
using Microsoft.VisualBasic;
using SelviRen;
using System;
using System.Threading.Tasks;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace VELMEVIK
{
    /// <summary>
    /// ControlPanel.xaml の相互作用ロジック
    /// </summary>
    public partial class ControlPanel : UserControl
    {
        //-------------------------------------------------------------------
        // 定数
        private const string InvalidSlotName = "       ---";

        //-------------------------------------------------------------------
        // メンバ
        public bool _InitializedItem = false;
        /// <summary>
        /// Created in each Loaded and stopped in Unloaded, because a running DispatcherTimer keeps
        /// this control from being released.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer devQueryTimer;
        /// <summary>
        /// While true, MyTimerMethod returns at once, so no new device reads start. Set through
        /// Set_SkipSubThreadTask, which also waits for the device to go idle.
        /// </summary>
        public bool firmwareUpdate = false;
        public bool isEnableRefresh = false;

        /// <summary>
        /// Tick counts in milliseconds of the last heat map and battery reads. They are static, so
        /// every instance shares them. MyTimerMethod compares them with the refresh rates, and
        /// Set_SkipSubThreadTask and Set_lastUpdate_KeyCount move them.
        /// </summary>
        private static UInt64 _lastUpdate_KeyCount = 0;
        private static UInt64 _lastUpdate_Battery = 0;


        //-------------------------------------------------------------------
        // コンストラクタ
        public ControlPanel()
        {
            InitializeComponent();
            // スキャン時のマーク色
            AppParam.PaintColor.color = Colors.DodgerBlue;
        }

        //-------------------------------------------------------------------
        // イベントハンドラ

        // 編集対象の決定
        private void ControlPanel_Loaded(object sender, RoutedEventArgs e)
        {


            MainWindow window = (MainWindow)Application.Current.MainWindow;
            if (window != null)
            {


                // Added on every Loaded and removed in Unloaded. The two must stay paired, or a
                // handler runs once for each extra subscription.
                window.device_view.ApplyKeySelect += ApplyKeySelect;
                window.device_view.ApplyKeyDraw += ApplyKeyDraw;

            }

            // クエリタイマー設定
            devQueryTimer = new System.Windows.Threading.DispatcherTimer();
            // The 300 ms tick only checks conditions; how often the device is actually read is set
            // by AppParam.KeyboardRefreshRate and AppParam.BatteryInfoRefreshRate.
            devQueryTimer.Interval = new TimeSpan(0, 0, 0, 0, 300);
            devQueryTimer.Tick += new EventHandler(MyTimerMethod);
            devQueryTimer.Start();

        }

        // 編集対象の解放
        private void ControlPanel_Unloaded(object sender, RoutedEventArgs e)
        {

            MainWindow window = Application.Current.MainWindow as MainWindow;
            if (window != null)
            {
                window.device_view.ApplyKeySelect -= ApplyKeySelect;
                window.device_view.ApplyKeyDraw -= ApplyKeyDraw;
            }

            // クエリタイマー停止
            // タイマー走らせておくと解放しきらないので忘れないように！
            devQueryTimer.Stop();
        }

        //-------------------------------------------------------------------
        // メソッド

        // 初期化
        public void InitControlPanel()
        {
            // Kept false while the child panels initialize, so timer ticks skip their updates
            // until every panel is ready.
            _InitializedItem = false;


            grid_device_info.Init_PanelItem();
            grid_heatmapping.Init_PanelItem();
            grid_battery_info.Init_PanelItem();
            grid_led_config.Init_PanelItem();
            grid_wireless.Init_PanelItem();
            grid_apc.Init_PanelItem();
            grid_keymap.Init_PanelItem();
            grid_illumination_base.Init_PanelItem();
            grid_illumination_light.Init_PanelItem();
            InvalidateIllumi();


            _InitializedItem = true;
        }

        // 終了前処理
        public void Prepare_ExitControlPanel()
        {
            // Stops the APC panel's key polling before exit; the other panels need no step here.
            grid_apc.EndKeyPolling();
        }

        // 表示パネルの制御
        public void DecideControlPanel(out int[] PanelsPos, out LibParam.FunctionTab[] FunctionTabs)
        {
            // キーボード
            KeyboardEntryR3.R3_KeyboardConnectType connect_type = 0;
            KeyboardEntryR3.R3_KeyboardSeries keyboard_series = 0;


            bool support_LedCcustom = false;

            KeyboardEntryR3 keyboard = AppParam.Device as KeyboardEntryR3;
            // When the keyboard is not enabled, the three locals keep their defaults (zero values
            // and false), and those defaults then decide the visibility below.
            if (keyboard.IsEnable())
            {
                connect_type = keyboard.keyboardConnectType;
                keyboard_series = keyboard.KeyboardSeries;
                support_LedCcustom = keyboard.keyboardSupport_LedCcustom;
            }

            // 表示切り替え
            grid_led_config.Visibility = (support_LedCcustom && (keyboard_series != KeyboardEntryR3.R3_KeyboardSeries.X1)) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            // Battery and wireless panels appear only for Hybrid connections; the scroll steps
            // below depend on whether they are shown.
            grid_battery_info.Visibility = (connect_type == KeyboardEntryR3.R3_KeyboardConnectType.Hybrid) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            grid_wireless.Visibility = (connect_type == KeyboardEntryR3.R3_KeyboardConnectType.Hybrid) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;

            grid_illumination_base.Visibility = (keyboard_series == KeyboardEntryR3.R3_KeyboardSeries.X1) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            grid_illumination_light.Visibility = (keyboard_series == KeyboardEntryR3.R3_KeyboardSeries.X1) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;


            // PanelsPos holds each tab's scroll position in steps of 383 (a narrow panel and its
            // gap), counted over the shown children of the StackPanel in XAML order: device info,
            // heat map, battery, LED, wireless, APC (three steps), key map (three), illumination
            // base, illumination light. Each entry lines up with the FunctionTabs entry at the
            // same index.
            if (keyboard.KeyboardSeries == KeyboardEntryR3.R3_KeyboardSeries.X1)
            {
                // フィジー
                FunctionTabs = new LibParam.FunctionTab[4];
                // For a wired X1, the LED, battery and wireless panels are collapsed, so the steps
                // run: device info 0, heat map 1, APC 2 to 4, key map 5 to 7, illumination base 8.
                // That gives positions 0, 2, 5 and 8.
                FunctionTabs[0] = LibParam.FunctionTab.FUNCTION_RGB;
                FunctionTabs[1] = LibParam.FunctionTab.FUNCTION_APC;
                FunctionTabs[2] = LibParam.FunctionTab.FUNCTION_KEYMAP;
                FunctionTabs[3] = LibParam.FunctionTab.FUNCTION_ILLUMINATION;

                // 割り当て
                PanelsPos = new int[4];
                PanelsPos[0] = 0;
                PanelsPos[1] = 2;
                PanelsPos[2] = 5;
                PanelsPos[3] = 8;
            }
            else if (KeyboardEnumurator.isBleConnect(keyboard.hidPath))
            {
                // Bluetooth
                FunctionTabs = new LibParam.FunctionTab[3];
                // The X1 case has already returned, so here the LED panel is shown exactly when
                // support_LedCcustom is true. The positions are 0, 2 and 5 without it, or 0, 3 and
                // 6 with it, the same as the wired layout.
                FunctionTabs[0] = LibParam.FunctionTab.FUNCTION_RGB;
                FunctionTabs[1] = LibParam.FunctionTab.FUNCTION_APC;
                FunctionTabs[2] = LibParam.FunctionTab.FUNCTION_KEYMAP;

                // 割り当て
                // ※Bluetoothでは非対応のコンポーネントの表示抑止の為
                //   無効化したコンポーネントを枠に詰めて表示する
                PanelsPos = new int[3];
                PanelsPos[0] = 0;
                PanelsPos[1] = support_LedCcustom ? 3 : 2;
                PanelsPos[2] = support_LedCcustom ? 6 : 5;
            }
            else if (connect_type == KeyboardEntryR3.R3_KeyboardConnectType.Hybrid)
            {
                // Wireless
                FunctionTabs = new LibParam.FunctionTab[4];
                // Two tabs map to RGB here. With the LED panel hidden, the steps are device info
                // 0, heat map 1, battery 2, wireless 3, APC 4 and key map 7. With it shown, LED
                // takes step 3 and everything from it moves one on: positions 0, 2, 5, 8.
                FunctionTabs[0] = LibParam.FunctionTab.FUNCTION_RGB;
                FunctionTabs[1] = LibParam.FunctionTab.FUNCTION_RGB;
                FunctionTabs[2] = LibParam.FunctionTab.FUNCTION_APC;
                FunctionTabs[3] = LibParam.FunctionTab.FUNCTION_KEYMAP;

                // 割り当て
                int skip = grid_led_config.Visibility == System.Windows.Visibility.Visible ? 1 : 0;
                PanelsPos = new int[4];
                PanelsPos[0] = 0;
                PanelsPos[1] = 1 + skip;
                PanelsPos[2] = 4 + skip;
                PanelsPos[3] = 7 + skip;
            }
            else
            {
                // 有線(初期値)
                FunctionTabs = new LibParam.FunctionTab[3];
                // Battery and wireless are collapsed, so APC follows heat map directly. Without
                // LED the positions are 0, 2, 5; with LED shown at step 2 they are 0, 3, 6.
                FunctionTabs[0] = LibParam.FunctionTab.FUNCTION_RGB;
                FunctionTabs[1] = LibParam.FunctionTab.FUNCTION_APC;
                FunctionTabs[2] = LibParam.FunctionTab.FUNCTION_KEYMAP;

                // BatteryInfo が非表示
                int skip = grid_led_config.Visibility == System.Windows.Visibility.Visible ? 1 : 0;
                PanelsPos = new int[3];
                PanelsPos[0] = 0;
                PanelsPos[1] = 2 + skip;
                PanelsPos[2] = 5 + skip;

            }
        }

        private Boolean ApplyKeyDraw(object sender, EventArgs e, System.Windows.Media.DrawingContext dc)
        {
            bool handled = false;

            // Only the illumination tab draws over keys; for any other tab this returns false and
            // leaves drawing to the device view.
            switch (AppParam.FunctionTabSelect)
            {
                case LibParam.FunctionTab.FUNCTION_ILLUMINATION:
                    handled = grid_illumination_light.ApplyKeyDraw(sender, e, dc);
                    break;
            }

            return handled;
        }

        private Boolean ApplyKeySelect(object sender, EventArgs e)
        {
            bool handled = false;

            switch (AppParam.FunctionTabSelect)
            {
                // Reports handled for the APC and illumination tabs whatever the child panel does;
                // every other tab returns false.
                case LibParam.FunctionTab.FUNCTION_APC:
                    grid_apc.ApplyKeySelect(sender, e);
                    handled = true;
                    break;
                case LibParam.FunctionTab.FUNCTION_ILLUMINATION:
                    grid_illumination_light.ApplyKeySelect(sender, e);
                    handled = true;
                    break;
            }

            return handled;
        }

        public void ToolTipEventHandler(object sender, ToolTipEventArgs e)
        {
            // ツールチップ開く度に前回表示を消去する
            ToolTip toolTip = sender as ToolTip;
            if (toolTip != null)
            {
                // The content is cleared before the child panel fills it, so a tab that sets
                // nothing shows no stale text from the last key.
                toolTip.Content = null;
            }

            switch (AppParam.FunctionTabSelect)
            {
                case LibParam.FunctionTab.FUNCTION_KEYMAP:
                    grid_keymap.ToolTipEventHandler(sender, e);
                    break;

                case LibParam.FunctionTab.FUNCTION_ILLUMINATION:
                    grid_illumination_light.ToolTipEventHandler(sender, e);
                    break;

                case LibParam.FunctionTab.FUNCTION_APC:
                    grid_apc.ToolTipEventHandler(sender, e);
                    break;
                default:
                    // Marking ToolTipOpening as handled cancels the tooltip, so tabs without
                    // tooltip support show nothing.
                    if (e != null)
                    {
                        e.Handled = true;
                    }
                    break;
            }
        }

        // タイマーメソッド
        private void MyTimerMethod(object sender, EventArgs e)
        {
            // 定期更新しないとき
            KeyboardEntryR3 keyboard = AppParam.Device as KeyboardEntryR3;
            // Ticks are skipped until a device is enabled, InitControlPanel has finished and no
            // firmware update is active.
            if (!keyboard.IsEnable() || !_InitializedItem ||
                firmwareUpdate)
            {
                return;
            }
            MainWindow mainWindow = (MainWindow)Application.Current.MainWindow;
            if (mainWindow == null)
            {
                return;
            }

            // キーカウント更新判定
            isEnableRefresh = (AppParam.KeyboardRefreshTiming == LibParam.KeyRefreshTimig.OtherWindow) ||
                               (mainWindow.IsActive && mainWindow.WindowState != WindowState.Minimized);

            if (isEnableRefresh == false)
            {
                return;
            }

            if (AppParam.FunctionTabSelect == LibParam.FunctionTab.FUNCTION_RGB)
            {
                // キー押下回数更新
                UInt64 now = (UInt64)Environment.TickCount;
                // The read fires once the interval has passed. For example, with the last read at
                // 10000 and a rate of 1000, it fires on the first tick after 11000. The stamp is
                // set before the task starts, so ticks that land while a read is pending do not
                // start another.
                if (now > (UInt64)((Int64)_lastUpdate_KeyCount + AppParam.KeyboardRefreshRate))
                {
                    _lastUpdate_KeyCount = now;

                    Task.Run(() =>
                    {
                        // If the device is busy the read is skipped, but the stamp already moved,
                        // so the next attempt waits a full interval.
                        if (keyboard.isBusy == false)
                        {
                            LibParam.AppError err = keyboard.R3_UpdateHeatmap();
                            // Restamped after the read finishes, so the next interval counts from
                            // the end of a slow read rather than its start.
                            _lastUpdate_KeyCount = (UInt64)Environment.TickCount;

                            // Panel updates must run on the UI thread. A failed read reports a
                            // device error instead of refreshing the heat map, wireless slots and
                            // illumination.
                            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                if (err == LibParam.AppError.NoError)
                                {
                                    InvalidateIllumi();
                                    grid_heatmapping.Update_KeyCount();
                                    grid_wireless.Update_PairingSlotInfo();
                                }
                                else
                                {
                                    mainWindow.SetConnectedDeviceError();
                                }

                            }));
                        }
                    });
                }
            }

            // バッテリー残量更新
            if (keyboard.keyboardConnectType == KeyboardEntryR3.R3_KeyboardConnectType.Hybrid)
            {
                // Battery data is read only for Hybrid connections, on its own interval. Unlike
                // the heat map, the read does not check isBusy first, and the battery panel is
                // redrawn on the UI thread afterwards.
                UInt64 now = (UInt64)Environment.TickCount;
                if (now > (UInt64)((Int64)_lastUpdate_Battery + AppParam.BatteryInfoRefreshRate))
                {
                    _lastUpdate_Battery = now;
                    Task.Run(() =>
                    {
                        grid_battery_info.Update_BatteryInfo();
                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            grid_battery_info.InvalidateBatteryInfo();
                        }));
                    });
                }
            }
        }

        /// <summary>
        /// Turns timer-driven device reads off or on, and in both cases delays the next reads to
        /// about 500 ms from now.
        /// </summary>
        public void Set_SkipSubThreadTask(bool updateMode)
        {
            if (this.firmwareUpdate != updateMode)
            {
                this.firmwareUpdate = updateMode;
                // Entering update mode blocks the caller in 10 ms steps until the device reports
                // it is not busy, so no worker read overlaps the update.
                if (firmwareUpdate == true)
                {
                    // サブスレッド動作抑止設定
                    while (AppParam.Device.isBusy)
                    {
                        Thread.Sleep(10);
                    }
                }
            }

            // 更新完了チェック抑止
            _lastUpdate_KeyCount = (UInt64)(Environment.TickCount - AppParam.KeyboardRefreshRate + 500);
            _lastUpdate_Battery = (UInt64)(Environment.TickCount - AppParam.BatteryInfoRefreshRate + 500);


        }

        /// <summary>
        /// Lets callers reset the heat map throttle directly. The field is static, so this affects
        /// every instance.
        /// </summary>
        public void Set_lastUpdate_KeyCount(UInt64 value)
        {
            _lastUpdate_KeyCount = value;
        }

        /// <summary>
        /// Forces the device view's illumination layer to redraw. It does nothing if the main
        /// window or its device view is not available.
        /// </summary>
        public void InvalidateIllumi()
        {
            MainWindow window = (MainWindow)Application.Current.MainWindow;
            if (window != null && window.device_view != null)
            {
                window.device_view.keyboard_illum.InvalidateVisual();
            }
        }

    }
}
