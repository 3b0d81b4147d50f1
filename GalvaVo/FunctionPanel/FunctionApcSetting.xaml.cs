/*
 * Lets the user choose how APC levels are applied to the connected keyboard: one level for every
 * key (Collective) or a level per key (Separate). It then sends the result to the device. The
 * constructor loads the level and mode saved on the device and in AppParam into the radio buttons
 * and menu. After that, the menu, the radio buttons and the device view's key-selection event each
 * update the shared AppParam drawing state (crop mode, draw mode, paint color) and call
 * SendApcLevelCommand. The fields selectedMenuItem and selectApcLevel hold the current choice that
 * the handlers read.
 */
using System;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace GalvaVo.FunctionPanel
{
    /// <summary>
    /// FunctionApcSetting.xaml の相互作用ロジック
    /// </summary>
    public partial class FunctionApcSetting : UserControl
    {
        public FunctionApcSetting()
        {
            InitializeComponent();

            // The current changed flag is saved here and put back with the matching Pop at the
            // end, so the setup steps below leave the flag as they found it.
            AppParam.DeviceSettingsChangedStack.Push(AppParam.DeviceSettingsChanged);

            // Init matches no real mode, so the inequality check in SetItemSelect passes for
            // whichever mode was saved, None included, and the UI and drawing state are always
            // applied once.
            selectedMenuItem = AppParam.FunctionItem.Init;

            InitDialogItem();

            if (AppParam.Device == null || !(AppParam.Device is KeyboardEntry))
                return;

            KeyboardEntry device = (KeyboardEntry)AppParam.Device;

            // A device level of None is replaced by Middle and written back to the device object,
            // so one of the three radio buttons always ends up checked.
            device.ApcLevel = (device.ApcLevel == AppParam.ApcLevel.None) ? AppParam.ApcLevel.Middle : device.ApcLevel;

            this.selectApcLevel = device.ApcLevel;
            switch (this.selectApcLevel)
            {
                case AppParam.ApcLevel.High:
                    this.radioHigh.IsChecked = true;
                    break;
                case AppParam.ApcLevel.Middle:
                    this.radioMiddle.IsChecked = true;
                    break;
                case AppParam.ApcLevel.Low:
                    this.radioLow.IsChecked = true;
                    break;
            }
            // SetItemSelect below sets this color again for Collective and Separate, and clears it
            // to Transparent when the saved mode is None.
            AppParam.PaintColor = GetCollectiveColor(selectApcLevel);
            // Passing false restores the saved mode's label, grid and drawing state without
            // sending a level command, although SetItemSelect still stops the device effect.
            SetItemSelect(AppParam.FunctionApcSettingSelect, false);

            MainWindow mw = (MainWindow)Application.Current.MainWindow;
            //キーのビューのゲーミング設定のハイライト表示を止める
            mw.device_view.ExecluteCallClear();

            mw.SetDeviceSettingsChanged(AppParam.DeviceSettingsChangedStack.Pop());

        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if(Application.Current != null && Application.Current.MainWindow != null)
            { 
                MainWindow mw = (MainWindow)Application.Current.MainWindow;
                // The subscription lasts only while the control is loaded; Unloaded removes it so
                // that a removed panel stops reacting to key selection.
                mw.device_view.ApplyKeySelect += ApplyKeySelect;
            }
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (Application.Current != null && Application.Current.MainWindow != null)
            {
                MainWindow mw = (MainWindow)Application.Current.MainWindow;
                mw.device_view.ApplyKeySelect -= ApplyKeySelect;
            }
        }

        private void InitDialogItem()
        {
            ImageRadioButtonItem model;

            // Each radio button gets its own ImageRadioButtonItem as DataContext, holding the
            // image shown when unchecked and the image shown when checked.
            model = new ImageRadioButtonItem();
            model.imageUncheck = new BitmapImage(new Uri(Uri.EscapeUriString("../Resource/RF_RGB_ICON_APC-1 not active.png"), UriKind.Relative));
            model.imageCheckd = new BitmapImage(new Uri(Uri.EscapeUriString("../Resource/RF_RGB_ICON_APC-1.png"), UriKind.Relative));
            this.radioHigh.DataContext = model;

            model = new ImageRadioButtonItem();
            model.imageUncheck = new BitmapImage(new Uri(Uri.EscapeUriString("../Resource/RF_RGB_ICON_APC-2 not active.png"), UriKind.Relative));
            model.imageCheckd = new BitmapImage(new Uri(Uri.EscapeUriString("../Resource/RF_RGB_ICON_APC-2.png"), UriKind.Relative));
            this.radioMiddle.DataContext = model;

            model = new ImageRadioButtonItem();
            model.imageUncheck = new BitmapImage(new Uri(Uri.EscapeUriString("../Resource/RF_RGB_ICON_APC-3 not active.png"), UriKind.Relative));
            model.imageCheckd = new BitmapImage(new Uri(Uri.EscapeUriString("../Resource/RF_RGB_ICON_APC-3.png"), UriKind.Relative));
            this.radioLow.DataContext = model;
        }


        AppParam.FunctionItem selectedMenuItem = AppParam.FunctionItem.Init;
        AppParam.ApcLevel selectApcLevel = AppParam.ApcLevel.None;
        /// <summary>
        /// Matches the clicked item's header text against the localized Separate and Collective
        /// resource strings; any other header gives None, which MenuItem_Click ignores.
        /// </summary>
        private AppParam.FunctionItem GetMenuItemID(object sender)
        {
            AppParam.FunctionItem ret = AppParam.FunctionItem.None;

            string strItemHead = ((MenuItem)sender).Header.ToString();

            if(strItemHead.Equals(Properties.Resources.Separate))
            {
                ret = AppParam.FunctionItem.Separate;
            }
            else if (strItemHead.Equals(Properties.Resources.Collective))
            {
                ret = AppParam.FunctionItem.Collective;
            }
            else 
            {
                ret = AppParam.FunctionItem.None;
            }

            return ret;
        }

        /// <summary>
        /// The mode is applied only when it differs from the current one, so choosing the same mode
        /// again does nothing and sends nothing. Writing AppParam.FunctionApcSettingSelect is what
        /// lets the next constructed panel restore this mode.
        /// </summary>
        private void SetItemSelect(AppParam.FunctionItem selectMenu, bool fCommand)
        {
            if (AppParam.Device == null || !(AppParam.Device is KeyboardEntry))
                return;

            KeyboardEntry device = (KeyboardEntry)AppParam.Device;
            if (selectedMenuItem != selectMenu)
            {
                selectedMenuItem = selectMenu;
                AppParam.FunctionApcSettingSelect = selectMenu;

                // None, or any value other than the two modes, gives an empty label and an empty
                // menu selection.
                string select_str = (selectMenu == AppParam.FunctionItem.None) ? "" :
                                    (selectMenu == AppParam.FunctionItem.Separate) ? Properties.Resources.Separate :
                                    (selectMenu == AppParam.FunctionItem.Collective) ? Properties.Resources.Collective : "";
                this.labelFunctionSelect.Content = select_str;
                AppUtil.SelectMenuItem(this.functonMenu, select_str);

                // The level radio buttons are hidden only while no mode is chosen.
                GridLevelSelect.Visibility = (selectMenu == AppParam.FunctionItem.None) ? Visibility.Collapsed : Visibility.Visible;

                if (selectMenu == AppParam.FunctionItem.Collective)
                {
                    AppParam.AppCropMode = AppParam.CropMode.None;
                    AppParam.KeyDrawMode = AppParam.KeyDrawFrom.ApcLevelCollective;
                    AppParam.PaintColor = GetCollectiveColor(selectApcLevel);
                }
                else if (selectMenu == AppParam.FunctionItem.Separate)
                {
                    // Separate is the only branch that turns cropping on (AreaButton), paired with
                    // the per-key draw mode.
                    AppParam.AppCropMode = AppParam.CropMode.AreaButton;
                    AppParam.KeyDrawMode = AppParam.KeyDrawFrom.ApcLevelSeparate;
                    AppParam.PaintColor = GetCollectiveColor(selectApcLevel);
                }
                else
                {
                    AppParam.AppCropMode = AppParam.CropMode.None;
                    AppParam.KeyDrawMode = AppParam.KeyDrawFrom.None;
                    AppParam.PaintColor = Colors.Transparent;
                }
                MainWindow mw = (MainWindow)Application.Current.MainWindow;
                // Forces the keyboard illumination view to redraw with the new draw mode and
                // color.
                mw.device_view.keyboard_illum.InvalidateVisual();

                // If stopping the effect fails, a device error is shown and no level command is
                // sent. If it succeeds, a command goes out only for a real mode and only when the
                // call came from a user action (fCommand true).
                AppParam.AppError err = device.StopEffect();
                if (err == AppParam.AppError.NoError)
                {
                    if (selectMenu != AppParam.FunctionItem.None)
                    {
                        if (fCommand)
                        {
                            this.SendApcLevelCommand();
                            mw.SetDeviceSettingsChanged(true);
                        }
                    }
                }
                else
                {
                    mw.SetConnectedDeviceError();
                }
            }
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            AppParam.FunctionItem selectMenu = GetMenuItemID(sender);
            if (selectMenu != AppParam.FunctionItem.None)
            {
                SetItemSelect(selectMenu, true);
            }
        }

        /// <summary>
        /// A sender that is none of the three buttons leaves the level at None, which paints
        /// ColorButtonClear.
        /// </summary>
        private void radio_Checked(object sender, RoutedEventArgs e)
        {
            AppParam.ApcLevel apc_level = AppParam.ApcLevel.None;
            if(sender == this.radioHigh)
            {
                apc_level = AppParam.ApcLevel.High;
            }
            else if (sender == this.radioLow)
            {
                apc_level = AppParam.ApcLevel.Low;
            }
            else if (sender == this.radioMiddle)
            {
                apc_level = AppParam.ApcLevel.Middle;
            }
            selectApcLevel = apc_level;

            AppParam.PaintColor = GetCollectiveColor(apc_level);
            MainWindow mw = (MainWindow)Application.Current.MainWindow;
            mw.device_view.keyboard_illum.InvalidateVisual();

            // Only Collective sends at once. In Separate the new level waits in selectApcLevel
            // until keys are picked and ApplyKeySelect writes it to them.
            if (selectedMenuItem == AppParam.FunctionItem.Collective)
            {
                this.SendApcLevelCommand();

            }

        }

        /// <summary>
        /// Maps a level to its paint color; None and any undefined value fall to ColorButtonClear.
        /// </summary>
        private Color GetCollectiveColor(AppParam.ApcLevel level)
        {
            Color c = Colors.Transparent;

            switch (level)
            {
                case AppParam.ApcLevel.High:
                    c = AppParam.ColorButtonApcHigh;
                    break;
                case AppParam.ApcLevel.Middle:
                    c = AppParam.ColorButtonApcMiddle;
                    break;
                case AppParam.ApcLevel.Low:
                    c = AppParam.ColorButtonApcLow;
                    break;
                case AppParam.ApcLevel.None:
                default:
                    c = AppParam.ColorButtonClear;
                    break;
            }

            return c;
        }

        /// <summary>
        /// In Separate, copies the chosen level onto every selected Button keytop and sends only
        /// when at least one was found. In Collective, any key selection re-sends the all-key
        /// level. With no mode chosen nothing happens.
        /// </summary>
        private void ApplyKeySelect(object sender, EventArgs e)
        {
            if (AppParam.Device == null || !(AppParam.Device is KeyboardEntry))
                return;

            KeyboardEntry device = (KeyboardEntry)AppParam.Device;

            bool update = false;

            if (selectedMenuItem == AppParam.FunctionItem.Separate)
            {
                // With no level chosen, selected keys are left unchanged.
                if(selectApcLevel != AppParam.ApcLevel.None)
                {
                    for (int i = 0; i < device.KeytopList.Length; i++)
                    {
                        if (device.KeytopList[i].Type == AppParam.KeytopEntryType.Button)
                        {
                            if (device.KeytopList[i].Select)
                            {
                                device.KeytopList[i].ApcLevel = selectApcLevel;
                                update = true;
                            }
                        }
                    }
                    if(update)
                    {
                        this.SendApcLevelCommand();
                        MainWindow mw = (MainWindow)Application.Current.MainWindow;
                        mw.SetDeviceSettingsChanged(true);
                    }
                }
            }
            else if (selectedMenuItem == AppParam.FunctionItem.Collective)
            {
                this.SendApcLevelCommand();
                MainWindow mw = (MainWindow)Application.Current.MainWindow;
                mw.SetDeviceSettingsChanged(true);
            }

        }

        /// <summary>
        /// Sends the level state for the current mode; for Init or None nothing is sent.
        /// </summary>
        private void SendApcLevelCommand()
        {
            AppParam.AppError err = AppParam.AppError.NoError;

            MainWindow mw = (MainWindow)Application.Current.MainWindow;
            if (AppParam.Device == null || !(AppParam.Device is KeyboardEntry))
                return;

            KeyboardEntry device = (KeyboardEntry)AppParam.Device;
            if (selectedMenuItem == AppParam.FunctionItem.Collective)
            {
                // On success the device object records both mode and level. On failure it keeps
                // its previous values and a device error is shown.
                err = device.CMD_SetOnPos_AllKey(selectApcLevel);
                if (err == AppParam.AppError.NoError)
                {
                    device.ApcFunction = selectedMenuItem;
                    device.ApcLevel = selectApcLevel;
                    mw.SetDeviceSettingsChanged(true);
                }
                else
                {
                    mw.SetConnectedDeviceError();
                }
            }
            else if (selectedMenuItem == AppParam.FunctionItem.Separate)
            {
                // Builds a 128-entry table indexed by key code, defaulting to High for codes not
                // used by any Button keytop. For example, a Button keytop with Code 5 and level
                // Low sets levels[5] to Low while the others stay High. Each Button keytop's Code
                // must lie between 0 and 127, or the indexing throws.
                AppParam.ApcLevel[] levels = AppUtil.Alloc<AppParam.ApcLevel>(128, AppParam.ApcLevel.High);

                for (int i = 0; i < device.KeytopList.Length; i++)
                {
                    if (device.KeytopList[i].Type == AppParam.KeytopEntryType.Button)
                    {
                        levels[device.KeytopList[i].Code] = device.KeytopList[i].ApcLevel;
                    }
                }

                err = device.CMD_SetOnPos_Indi(levels, true);
                if (err == AppParam.AppError.NoError)
                {
                    // Only the mode is stored here; the per-key levels already live on the
                    // keytops.
                    device.ApcFunction = selectedMenuItem;
                }
                else
                {
                    mw.SetConnectedDeviceError();
                }

            }
        }
    }
}
