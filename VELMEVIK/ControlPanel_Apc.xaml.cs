/*
 * A WPF user control edits actuation-point (APC) settings for the keyboard held in AppParam.Device
 * as a KeyboardEntryR3. The settings include a mode or scene selector, level buttons (four fixed
 * levels, two assist levels and sixteen user levels), kill-switch and dynamic-toggle switches, and
 * a hold-swap tap-time box. Panel_Initialized builds the menus once. Panel_Loaded finds the parent
 * ControlPanel, attaches handlers and starts a polling thread, and Panel_Unloaded reverses this.
 * Init_PanelItem lays out the panel for the device's features and copies the entry's state into
 * the controls. Clicks run through Switch_SelectChanged into ApcLevel_SelectionChanged and
 * Set_ApcModeSelect, which update AppParam paint state; changed values reach the device through
 * R3_ApplyApcLevel and are flagged on MainWindow as unsaved.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media;
using System.Threading;
using System.Windows.Media.Imaging;
using SelviRen;

namespace VELMEVIK
{
    /// <summary>
    /// ControlPanel_APC.xaml の相互作用ロジック
    /// </summary>
    public partial class ControlPanel_Apc : UserControl
    {
        //ControlPanel親
        private ControlPanel controlPanel;

        /// <summary>
        /// Holds the sixteen user-level controls in order, so index i belongs to
        /// LibParam.ApcLevel.User01 plus i. ApcUserCustomEdit_Click, GetApcColor and
        /// ToolTipEventHandler all turn a level into an index by subtracting User01. The array is
        /// filled in Panel_Initialized, and the handler loops in Panel_Loaded and Panel_Unloaded
        /// depend on that having happened first.
        /// </summary>
        private readonly ApcLevelControl[] apcUserList = new ApcLevelControl[16];
        /// <summary>
        /// Keeps one tooltip text per user level, using the same index as apcUserList.
        /// Update_ApcUserCustomlControl writes the entries and ToolTipEventHandler reads them. An
        /// entry stays null until its user level has been updated at least once.
        /// </summary>
        private string[] apcLevelTooltipList = new string[16];

        //KeyPolling Thread
        private bool enablekeyPolling = false;
        /// <summary>
        /// The polling thread is created anew in each Panel_Loaded and joined in EndKeyPolling. The
        /// enablekeyPolling field above is its only stop signal: it is set true before Start and
        /// false before Join. The thread is created with the default IsBackground value of false,
        /// so it keeps running until EndKeyPolling clears the flag.
        /// </summary>
        private Thread keyPollingThread;

        #region Initialize

        public ControlPanel_Apc()
        {
            // InitializeComponent only builds the XAML tree. The switch menus, images and the
            // user-control array are filled later in Panel_Initialized.
            InitializeComponent();
        }

        /// <summary>
        /// Runs once when the control's Initialized event fires, before any device state is read.
        /// It gives every switch and level button its menu, images and icon, fills apcUserList, and
        /// lays out the default level grid. The mode menu set here is the three-item one;
        /// Init_PanelItem replaces it with a four-item scene menu on 3rd-gen devices.
        /// </summary>
        private void Panel_Initialized(object sender, EventArgs e)
        {
            // タブページの切り替え/ 初回
            {
                // Apc Select/ Apcモード選択初期化
                string[] menus = { Properties.Resources.ApcAll, Properties.Resources.ApcSeparate1, Properties.Resources.ApcSeparate2 };
                // Each selector item gets 84 pixels, so the three default items make the switch
                // 252 pixels wide. Init_PanelItem uses the same 84-per-item rule for the four-item
                // scene menu, which comes to 336.
                apcModeSwitch.Width = menus.Length * 84;
                // Selects item 0 at first. Item 0 is the collective mode in this menu and the
                // first scene in the 3rd-gen menu.
                apcModeSwitch.Init(menus, 0, CustomSwitch.DrawStyle.Sellector);

                // Kill Switch Init/ キルスイッチ
                {
                    // Each toggle has two items, off and on. Switch_SelectChanged treats any
                    // selected item other than 0 as enabled, and Update_KillSwitchItem writes 1
                    // for on and 0 for off.
                    string[] menuset = { Properties.Resources.IllumiKeyLinkOFF, Properties.Resources.IllumiKeyLinkON };
                    killModeSwitch.Init(menuset, 0, CustomSwitch.DrawStyle.Toggle);
                }

                // Dynamic Mode Init/ ダイナミックモード
                {
                    string[] menuset = { Properties.Resources.IllumiKeyLinkOFF, Properties.Resources.IllumiKeyLinkON };
                    // The dynamic toggle uses the same off/on convention. Its stored value is only
                    // read back into it when the device reports keyboardSupport_DynamicToggleMode
                    // and a separate mode is active.
                    dynamicModeSwitch.Init(menuset, 0, CustomSwitch.DrawStyle.Toggle);
                }

                // Apcモード選択一括ON/OFF初期化
                {
                    string[] menuset = { Properties.Resources.IllumiKeyLinkOFF, Properties.Resources.IllumiKeyLinkON };
                    // This switch has no branch in Switch_SelectChanged. Its position is only read
                    // in ApcLevel_SelectionChanged, where a non-zero value makes a level choice
                    // apply to every button key on 3rd-gen devices.
                    apcAllSwitch.Init(menuset, 0, CustomSwitch.DrawStyle.Toggle);
                }

                // APC設定初期化
                {
                    string[] images;

                    //
                    menus = new string[2];
                    // Each level button takes a two-entry menu with the same label in both
                    // entries. Item 0 has no image and item 1 shows the click image. Item 1 counts
                    // as selected: Get_ApcLevelControl_Select looks for GetSelectItem() == 1, and
                    // Set_ApcLevelControl_Select writes 1 to the chosen button and 0 to the rest.
                    menus[0] = Properties.Resources.ApcLevel1;
                    menus[1] = Properties.Resources.ApcLevel1;
                    images = new string[2];
                    images[0] = "";
                    images[1] = "APC/click-1@2x.png";
                    apcLevel1.button.Init(menus, images, 0);
                    // The pack URI is absolute and loads the icon from a resource compiled into
                    // the application assembly, under the Resource folder.
                    apcLevel1.MyImage = new BitmapImage(new Uri("pack://application:,,,/OBRARIX Software;component/Resource/APC/icon-apc-key-1@2x.png", UriKind.Absolute));

                    //
                    menus = new string[2];
                    menus[0] = Properties.Resources.ApcLevel2;
                    menus[1] = Properties.Resources.ApcLevel2;
                    images = new string[2];
                    images[0] = "";
                    images[1] = "APC/click-2@2x.png";
                    apcLevel2.button.Init(menus, images, 0);
                    apcLevel2.MyImage = new BitmapImage(new Uri("pack://application:,,,/OBRARIX Software;component/Resource/APC/icon-apc-key-2@2x.png", UriKind.Absolute));

                    //
                    menus = new string[2];
                    menus[0] = Properties.Resources.ApcLevel3;
                    menus[1] = Properties.Resources.ApcLevel3;
                    images = new string[2];
                    images[0] = "";
                    images[1] = "APC/click-3@2x.png";
                    apcLevel3.button.Init(menus, images, 0);
                    apcLevel3.MyImage = new BitmapImage(new Uri("pack://application:,,,/OBRARIX Software;component/Resource/APC/icon-apc-key-3@2x.png", UriKind.Absolute));

                    //
                    menus = new string[2];
                    menus[0] = Properties.Resources.ApcLevel4;
                    menus[1] = Properties.Resources.ApcLevel4;
                    images = new string[2];
                    images[0] = "";
                    images[1] = "APC/click-4@2x.png";
                    apcLevel4.button.Init(menus, images, 0);
                    apcLevel4.MyImage = new BitmapImage(new Uri("pack://application:,,,/OBRARIX Software;component/Resource/APC/icon-apc-key-4@2x.png", UriKind.Absolute));

                    //
                    menus = new string[2];
                    menus[0] = Properties.Resources.ApcMashAssist;
                    menus[1] = Properties.Resources.ApcMashAssist;
                    images = new string[2];
                    images[0] = "";
                    images[1] = "APC/click-6@2x.png";
                    // The Mash Assist and Hold Swap buttons are built like the fixed levels, but
                    // their icons depend on the app theme: the dark file under AppTheme.Dark and
                    // the light file otherwise.
                    apcLevelDynamic.button.Init(menus, images, 0);
                    string imageResource = AppParam.AppTheme == LibParam.AppTheme.Dark ? "APC/icon-apc-key-6@2x-dark.png" : "APC/icon-apc-key-6@2x-light.png";
                    apcLevelDynamic.MyImage = new BitmapImage(new Uri("pack://application:,,,/OBRARIX Software;component/Resource/" + imageResource, UriKind.Absolute));

                    //
                    menus = new string[2];
                    menus[0] = Properties.Resources.ApcHoldSwap;
                    menus[1] = Properties.Resources.ApcHoldSwap;
                    images = new string[2];
                    images[0] = "";
                    images[1] = "APC/click-7@2x.png";
                    apcLevelHoldSwap.button.Init(menus, images, 0);
                    imageResource = AppParam.AppTheme == LibParam.AppTheme.Dark ? "APC/icon-apc-key-7@2x-dark.png" : "APC/icon-apc-key-7@2x-light.png";
                    apcLevelHoldSwap.MyImage = new BitmapImage(new Uri("pack://application:,,,/OBRARIX Software;component/Resource/" + imageResource, UriKind.Absolute));

                    //
                    this.apcUserList[0] = apcLevelU01;
                    this.apcUserList[1] = apcLevelU02;
                    this.apcUserList[2] = apcLevelU03;
                    this.apcUserList[3] = apcLevelU04;
                    this.apcUserList[4] = apcLevelU05;
                    this.apcUserList[5] = apcLevelU06;
                    this.apcUserList[6] = apcLevelU07;
                    this.apcUserList[7] = apcLevelU08;
                    this.apcUserList[8] = apcLevelU09;
                    this.apcUserList[9] = apcLevelU10;
                    this.apcUserList[10] = apcLevelU11;
                    this.apcUserList[11] = apcLevelU12;
                    this.apcUserList[12] = apcLevelU13;
                    this.apcUserList[13] = apcLevelU14;
                    this.apcUserList[14] = apcLevelU15;
                    this.apcUserList[15] = apcLevelU16;
                    for (int i = 0; i < this.apcUserList.Length; i++)
                    {
                        menus = new string[2];
                        // Labels the buttons User1 to User16, for example "User1" when i is 0.
                        // Update_ApcUserCustomlControl later sets the control's own MyText
                        // separately from this button menu.
                        menus[0] = "User" + (i + 1).ToString();
                        menus[1] = "User" + (i + 1).ToString();
                        images = new string[2];
                        images[0] = "";
                        images[1] = "APC/click-user@2x.png";
                        this.apcUserList[i].button.Init(menus, images, 0);
                    }

                    //GridAPC/ 11 buttons
                    Place_EquiDistant(apcGridView, 390);

                    //表示イメージ/ Images
                    {
                        //Image_Key0
                        imageResource = AppParam.AppTheme == LibParam.AppTheme.Dark ? "APC/key-0-point-dark@2x.png" : "APC/key-0-point-light@2x.png";
                        // The key-0 picture is chosen by theme in the same way as the assist
                        // icons, using the dark or light file.
                        apcSelectImage0Nor.Source = new BitmapImage(new Uri("pack://application:,,,/OBRARIX Software;component/Resource/" + imageResource, UriKind.Absolute));
                        //Image_Key1~4
                        double opacity = (AppParam.AppTheme == LibParam.AppTheme.Dark) ? 1.0 : 1.0;
                        // The four grey level pictures get the same opacity under either theme.
                        // Set_ApcLevelControl_Select decides which of them are visible.
                        this.apcSelectImage1Gry.Opacity = opacity;
                        this.apcSelectImage2Gry.Opacity = opacity;
                        this.apcSelectImage3Gry.Opacity = opacity;
                        this.apcSelectImage4Gry.Opacity = opacity;

                        //Initialize Selected
                        Set_ApcLevelControl_Select(LibParam.ApcLevel.Clear);
                    }

                    // The tap-time box is set up with the ApcHoldSwapTapTime limit mode and starts
                    // with no text selected. Its text is filled later by Set_ApcModeSelect, once a
                    // device is known.
                    edtHoldSwapTapTime.Init(LibParam.CustomLimitEditMode.ApcHoldSwapTapTime);
                    edtHoldSwapTapTime.SelectClear();
                }
            }
        }

        /// <summary>
        /// Runs each time the control is loaded into the visual tree. It resolves controlPanel,
        /// which Switch_SelectChanged and the polling thread both read, then attaches every handler
        /// and starts the polling thread. Panel_Unloaded detaches the same handlers, so a
        /// load/unload cycle does not leave duplicate subscriptions.
        /// </summary>
        private void Panel_Loaded(object sender, RoutedEventArgs e)
        {
            // Walks three levels up the tree: this control's parent must be a StackPanel inside a
            // Grid whose parent is the ControlPanel. The two explicit casts throw if that layout
            // changes. The final "as" gives null if the top element is not a ControlPanel, and
            // controlPanel is then dereferenced later.
            this.controlPanel = ((Grid)((StackPanel)this.Parent).Parent).Parent as ControlPanel;

            // Every switch and level button shares one handler. Switch_SelectChanged tells them
            // apart by comparing the sender with each control.
            this.apcModeSwitch.SelectChanged += Switch_SelectChanged;
            this.killModeSwitch.SelectChanged += Switch_SelectChanged;
            this.dynamicModeSwitch.SelectChanged += Switch_SelectChanged;
            this.apcAllSwitch.SelectChanged += Switch_SelectChanged;
            this.apcLevel1.button.SelectChanged += Switch_SelectChanged;
            this.apcLevel2.button.SelectChanged += Switch_SelectChanged;
            this.apcLevel3.button.SelectChanged += Switch_SelectChanged;
            this.apcLevel4.button.SelectChanged += Switch_SelectChanged;
            this.apcLevelDynamic.button.SelectChanged += Switch_SelectChanged;
            this.apcLevelHoldSwap.button.SelectChanged += Switch_SelectChanged;
            // The tap-time box reports text changes and key presses through its own events.
            // HoldSwapTextChanged and HoldSwapPreviewKeyDown decide when to apply the typed value.
            this.edtHoldSwapTapTime.LimitTextChanged += HoldSwapTextChanged;
            this.edtHoldSwapTapTime.LimitTextPreviewKeyDown += HoldSwapPreviewKeyDown;
            for (int i = 0; i < this.apcUserList.Length; i++)
            {
                this.apcUserList[i].button.SelectChanged += Switch_SelectChanged;
                // Double-clicking a user level opens the same custom-value editor as the edit
                // button.
                this.apcUserList[i].button.MouseDoubleClick += Button_MouseDoubleClick;
            }

            //Key polling
            {
                // The flag must be true before Start, otherwise KeyPolling's loop would end at
                // once. The lambda only forwards to KeyPolling, which reads controlPanel, so the
                // parent lookup above has to finish first.
                enablekeyPolling = true;
                keyPollingThread = new Thread(new ThreadStart(() => KeyPolling()));   
                keyPollingThread.Start();
            }
        }

        /// <summary>
        /// Mirrors Panel_Loaded handler by handler. The EndKeyPolling call blocks the UI thread
        /// until the worker notices the cleared flag, which is at most one sleep period (10 or 100
        /// ms) plus any device read still in progress.
        /// </summary>
        private void Panel_Unloaded(object sender, RoutedEventArgs e)
        {
            this.apcModeSwitch.SelectChanged -= Switch_SelectChanged;
            this.killModeSwitch.SelectChanged -= Switch_SelectChanged;
            this.dynamicModeSwitch.SelectChanged -= Switch_SelectChanged;
            this.apcAllSwitch.SelectChanged -= Switch_SelectChanged;
            this.apcLevel1.button.SelectChanged -= Switch_SelectChanged;
            this.apcLevel2.button.SelectChanged -= Switch_SelectChanged;
            this.apcLevel3.button.SelectChanged -= Switch_SelectChanged;
            this.apcLevel4.button.SelectChanged -= Switch_SelectChanged;
            this.apcLevelDynamic.button.SelectChanged -= Switch_SelectChanged;
            this.apcLevelHoldSwap.button.SelectChanged -= Switch_SelectChanged;
            this.edtHoldSwapTapTime.LimitTextChanged -= HoldSwapTextChanged;
            this.edtHoldSwapTapTime.LimitTextPreviewKeyDown -= HoldSwapPreviewKeyDown;
            for (int i = 0; i < this.apcUserList.Length; i++)
            {
                this.apcUserList[i].button.SelectChanged -= Switch_SelectChanged;
                this.apcUserList[i].button.MouseDoubleClick -= Button_MouseDoubleClick;
            }

            //Key polling
            {
                EndKeyPolling();
            }
        }
        #endregion

        #region パネルサイズ変更

        /// <summary>
        /// Public entry point that rebuilds the panel for the current device and copies its stored
        /// state into the controls. tempEntry comes from an "as" cast and is dereferenced without a
        /// null check, so AppParam.Device must be a KeyboardEntryR3 when this runs. The first
        /// branch sizes the layout grids and mode menu according to keyboardSupport_3rdGenAPC.
        /// </summary>
        public void Init_PanelItem()
        {
            KeyboardEntryR3 tempEntry = AppParam.Device as KeyboardEntryR3;
            int modeSetCount;


            if (tempEntry.keyboardSupport_3rdGenAPC)
            {
                // dy is the width kept for the extra assist buttons: 80 for the dynamic button (X1
                // series or keyboardSupport_3rdGenAPCdynamic) plus 80 for hold-swap support, with
                // 4 added whenever either is present. With both, dy is 164 and gridY splits
                // 636/164. With neither, dy stays 0 and gridY column 0 takes the full 800.
                int dy = ((tempEntry.KeyboardSeries == KeyboardEntryR3.R3_KeyboardSeries.X1 || tempEntry.keyboardSupport_3rdGenAPCdynamic) ? 80 : 0) + (tempEntry.keyboardSupport_HoldSwap ? 80 : 0);
                dy += (dy != 0) ? 4 : 0;
                gridX.ColumnDefinitions[0].Width = new GridLength(800, GridUnitType.Pixel);
                gridX.ColumnDefinitions[1].Width = new GridLength(0, GridUnitType.Pixel);
                gridY.ColumnDefinitions[0].Width = new GridLength(800 - dy, GridUnitType.Pixel);
                gridY.ColumnDefinitions[1].Width = new GridLength(dy, GridUnitType.Pixel);
                string[] scene_apc = { Properties.Resources.ApcCustom1, Properties.Resources.ApcCustom2, Properties.Resources.ApcCustom3, Properties.Resources.ApcCustom4 };
                apcModeSwitch.Width = 84 * scene_apc.Length;
                apcModeSwitch.Init(scene_apc, 0, CustomSwitch.DrawStyle.Sellector);

                gridApcAllSwitch.Visibility = Visibility.Visible;
                gridApcImage.Visibility = Visibility.Collapsed;
            }
            else
            {
                // Layout for devices without keyboardSupport_3rdGenAPC: gridX splits 538/266 (804
                // in all), and gridY divides the 538-pixel first column into 450/88.
                gridX.ColumnDefinitions[0].Width = new GridLength(538, GridUnitType.Pixel);
                gridX.ColumnDefinitions[1].Width = new GridLength(266, GridUnitType.Pixel);
                gridY.ColumnDefinitions[0].Width = new GridLength(450, GridUnitType.Pixel);
                gridY.ColumnDefinitions[1].Width = new GridLength(88, GridUnitType.Pixel);
                // This three-item menu matches the one built in Panel_Initialized. Its item order
                // (collective, separate 1, separate 2) is the order that the modeSetCount mapping
                // below and Switch_SelectChanged both assume.
                string[] scene_apc = { Properties.Resources.ApcAll, Properties.Resources.ApcSeparate1, Properties.Resources.ApcSeparate2 };
                apcModeSwitch.Width = 84 * scene_apc.Length;
                apcModeSwitch.Init(scene_apc, 0, CustomSwitch.DrawStyle.Sellector);

                gridApcAllSwitch.Visibility = Visibility.Collapsed;
                gridApcImage.Visibility = Visibility.Visible;
            }

            //modeSetCount
            if (tempEntry.keyboardSupport_3rdGenAPC)
            {
                // Turns the stored ApcFunction into a menu position. On 3rd-gen devices Separate1
                // to Separate4 map to 0 to 3. On other devices Collective maps to 0, Separate1 to
                // 1 and Separate2 to 2. Any other value falls back to 0. Switch_SelectChanged
                // applies the reverse mapping when the user picks an item.
                if (tempEntry.ApcFunction == LibParam.FunctionItem.Separate1)
                {
                    modeSetCount = 0;
                }
                else if (tempEntry.ApcFunction == LibParam.FunctionItem.Separate2)
                {
                    modeSetCount = 1;
                }
                else if (tempEntry.ApcFunction == LibParam.FunctionItem.Separate3)
                {
                    modeSetCount = 2;
                }
                else if (tempEntry.ApcFunction == LibParam.FunctionItem.Separate4)
                {
                    modeSetCount = 3;
                }
                else
                {
                    modeSetCount = 0;
                }
            }
            else
            {
                if (tempEntry.ApcFunction == LibParam.FunctionItem.Collective)
                {
                    modeSetCount = 0;
                }
                else if (tempEntry.ApcFunction == LibParam.FunctionItem.Separate1)
                {
                    modeSetCount = 1;
                }
                else if (tempEntry.ApcFunction == LibParam.FunctionItem.Separate2)
                {
                    modeSetCount = 2;
                }
                else
                {
                    modeSetCount = 0;
                }
            }
            // Shows the stored mode on the selector after the menu has been rebuilt, because Init
            // above resets the selection to item 0.
            apcModeSwitch.SetSelectItem(modeSetCount);

            //Dynamic Tap-Swap Set
            apcLevelDynamic.Visibility = (tempEntry.KeyboardSeries == KeyboardEntryR3.R3_KeyboardSeries.X1 || tempEntry.keyboardSupport_3rdGenAPCdynamic) ? Visibility.Visible : Visibility.Collapsed;
            //Dynamic Tap-Hold Swap Set
            apcLevelHoldSwapGrid.Visibility = (tempEntry.keyboardSupport_HoldSwap) ? Visibility.Visible : Visibility.Collapsed;

            // The order matters. The level buttons must be selected before Set_ApcModeSelect runs,
            // because it reads Get_ApcLevelControl_Select to compute AppParam.PaintColor.
            Set_ApcLevelControl_Select(tempEntry.ApcLevel);
            // Passing the stored level with fromInit true skips the apply-to-all-keys step.
            // Because the stored level is written back unchanged, the cache comparison in
            // ApcLevel_SelectionChanged finds no difference, so opening the panel neither writes
            // to the device nor marks settings as changed.
            ApcLevel_SelectionChanged(tempEntry.ApcLevel, true);
            Set_ApcModeSelect(tempEntry.ApcFunction);

            // User1~16
            {
                for (int i = 0; i < this.apcUserList.Length; i++)
                {
                    // Each user control is cleared and then refilled from the entry, so a control
                    // for a level the device no longer reports does not keep old text.
                    this.apcUserList[i].Clear();
                }

                Update_ApcUserCustomlControl();
            }

            //Kill Swith Edit 
            Update_KillSwitchItem();

            //Dynamic Toggle Mode
            if (tempEntry.keyboardSupport_DynamicToggleMode)
            {
                // The toggle's position is only refreshed when the panel is visible. When the
                // device lacks the feature, the switch keeps whatever position it had.
                dynamicModePanel.Visibility = Visibility.Visible;
                Update_DynamicModeToggleSwitchItem();
            }
            else
            {
                dynamicModePanel.Visibility = Visibility.Collapsed;
            }
        }
        #endregion

        #region APC button

        /// <summary>
        /// Records that the preview dialog is opened from the APC tab, then asks the main window to
        /// show it. The explicit cast throws if the application's main window is another type; the
        /// null check only covers the case where there is no main window.
        /// </summary>
        private void PreviewOutputImage_Click(object sender, RoutedEventArgs e)
        {
            AppParam.previewMode = AppParam.PreviewMode.Apc;
            //Maindow
            MainWindow owner = (MainWindow)System.Windows.Application.Current.MainWindow;
            if (owner != null)
            {
                owner.Disp_PreviewDialog();
            }
        }
        #endregion

        #region APC user custom

        /// <summary>
        /// Refreshes one user level's colour, label and tooltip from the device entry, which stores
        /// distances in hundredths of a millimetre. For example, ActuationPoint 150 and both
        /// distances 30 give "1.5mm (-0.3mm, +0.3mm)" followed by the continuous flag. If the
        /// device supports neither branch, nothing is changed and the tooltip entry keeps its
        /// earlier value.
        /// </summary>
        private void Update_ApcUserCustomlControl(int index)
        {
            KeyboardEntryR3 entry = AppParam.Device as KeyboardEntryR3;
            if (entry != null)
            {
                // Devices without keyboardSupport_3rdGenAPC keep the "UserN" label and always get
                // the detailed tooltip.
                if (entry.keyboardSupport_ApcUserCustom && !entry.keyboardSupport_3rdGenAPC)
                {
                    KeyboardEntryR3.R3_ApcUserCustomParam param;
                    entry.R3_GetApcUserCustomSetting(index, out param);
                    this.apcUserList[index].Update_ApcCustomColor(param.ActuationPoint, false);
                    this.apcUserList[index].MyText = ("User" + ((index + 1).ToString()));
                    this.apcLevelTooltipList[index] = string.Format("{0}mm (-{1}mm, +{2}mm)\n{3} = {4}",
                        (param.ActuationPoint / 100.0).ToString("0.0"),
                        (param.DynamicModeOffDistance / 100.0).ToString("0.0"),
                        (param.DynamicModeOnDistance / 100.0).ToString("0.0"),
                        Properties.Resources.UserApTooltipContinuous, (param.DynamicModeContinuousSwitch ? "True" : "False"));
                }
                else if (entry.keyboardSupport_3rdGenAPC)
                {
                    // On 3rd-gen devices the label shows the actuation point itself, for example
                    // "1.5mm" for a value of 150. The detailed tooltip is only built when
                    // keyboardGx1Generation is GX1P or later in enum order; earlier generations
                    // reuse the label as the tooltip.
                    KeyboardEntryR3.R3_ApcUserCustomParam param;
                    entry.R3_GetApcUserCustomSetting(index, out param);
                    this.apcUserList[index].Update_ApcCustomColor(param.ActuationPoint, true);
                    this.apcUserList[index].MyText = string.Format("{0}mm", (param.ActuationPoint / 100.0).ToString("0.0"));
                    if (entry.keyboardGx1Generation >= KeyboardEntryR3.R3_KeyboardGx1Generation.GX1P)
                    {
                        this.apcLevelTooltipList[index] = string.Format("{0}mm (-{1}mm, +{2}mm)\n{3} = {4}",
                            (param.ActuationPoint / 100.0).ToString("0.0"),
                            (param.DynamicModeOffDistance / 100.0).ToString("0.0"),
                            (param.DynamicModeOnDistance / 100.0).ToString("0.0"),
                            Properties.Resources.UserApTooltipContinuous, (param.DynamicModeContinuousSwitch ? "True" : "False"));
                    }
                    else
                    {
                        this.apcLevelTooltipList[index] = this.apcUserList[index].MyText;
                    }
                }
            }
        }

        /// <summary>
        /// Refreshes all sixteen user levels in index order.
        /// </summary>
        private void Update_ApcUserCustomlControl()
        {
            for (int i = 0; i < this.apcUserList.Length; i++)
            {
                Update_ApcUserCustomlControl(i);
            }
        }
        /// <summary>
        /// Called by the editor dialog's ValueChanged event with the index of the edited level.
        /// PaintColor is recomputed first because a user level's paint colour comes from its
        /// actuation point, then the control is updated and the keyboard illumination is repainted.
        /// </summary>
        private void Apply_ApcUserCustomlControl(int index)
        {
            AppParam.PaintColor = GetApcColor(Get_ApcLevelControl_Select());
            Update_ApcUserCustomlControl(index);
            InvalidateIllumi();
        }

        /// <summary>
        /// Opens the custom-value editor for the selected user level. The index is the selected
        /// level minus User01, for example 2 for User03. Fixed, assist or cleared selections fall
        /// outside 0 to 15 and open nothing. The ValueChanged handler is attached only while
        /// ShowDialog runs; because the call is modal, it is removed as soon as the dialog closes.
        /// </summary>
        private void ApcUserCustomEdit_Click(object sender, RoutedEventArgs e)
        {
            AppParam.previewMode = AppParam.PreviewMode.Apc;
            //MainWindow取得
            MainWindow owner = (MainWindow)System.Windows.Application.Current.MainWindow;
            if (owner != null)
            {
                int index = ((int)this.Get_ApcLevelControl_Select()) - (int)LibParam.ApcLevel.User01;
                if ((0 <= index) && (index < this.apcUserList.Length))
                {
                    //ApcCustom編集ダイアログ作成
                    DialogApcUserCustomEditor dialog = new DialogApcUserCustomEditor();
                    // The dialog is positioned relative to the main window, made a child of this
                    // control's window, and given the user index through Tag before it is shown.
                    LibUtil.DialogLocate(owner, dialog, false);
                    dialog.Owner = Window.GetWindow(this);
                    dialog.Tag = index;
                    //Mask
                    owner.SetDialogMask(true);
                    //ダイアログ表示
                    dialog.ValueChanged += Apply_ApcUserCustomlControl;
                    dialog.ShowDialog();
                    dialog.ValueChanged -= Apply_ApcUserCustomlControl;
                    //Mask off
                    owner.SetDialogMask(false);
                }
            }
        }

        /// <summary>
        /// Picks the kill-switch editor by device generation. An exact GX1P match opens the second
        /// editor with Tag -1. Every other generation opens the first editor with Tag set to the
        /// scene index: Separate1 to Separate4 give 0 to 3, and any other mode gives -1. The main
        /// window is masked while the modal dialog is open.
        /// </summary>
        private void KillSwitchEdit_Click(object sender, RoutedEventArgs e)
        {
            //MainWindow取得
            MainWindow owner = (MainWindow)System.Windows.Application.Current.MainWindow;
            if (owner != null)
            {
                KeyboardEntryR3 tempEntry = AppParam.Device as KeyboardEntryR3;
                if (tempEntry != null)
                {
                    Window dialog = null;
                    if (tempEntry.keyboardGx1Generation == KeyboardEntryR3.R3_KeyboardGx1Generation.GX1P)
                    {
                        dialog = new DialogKillSwitchEdit2nd();
                        dialog.Tag = -1;
                    }
                    else
                    {
                        dialog = new DialogKillSwitchEdit();
                        dialog.Tag = (tempEntry.ApcFunction == LibParam.FunctionItem.Separate1 ? 0
                            : tempEntry.ApcFunction == LibParam.FunctionItem.Separate2 ? 1
                            : tempEntry.ApcFunction == LibParam.FunctionItem.Separate3 ? 2
                            : tempEntry.ApcFunction == LibParam.FunctionItem.Separate4 ? 3
                            : -1);
                    }
                    if ( dialog != null)
                    {
                        //ApcCustom編集ダイアログ作成
                        dialog.Owner = Window.GetWindow(this);
                        // The dialog's owner is set before it is positioned and shown modally. The
                        // mask stays on until ShowDialog returns.
                        LibUtil.DialogLocate(owner, dialog, false);
                        //Mask
                        owner.SetDialogMask(true);
                        //ダイアログ表示
                        dialog.ShowDialog();
                        //Mask off
                        owner.SetDialogMask(false);
                    }
                }
            }
        }
        #endregion

        #region ApcLevel Setting

        /// <summary>
        /// Handles every switch and level button, telling them apart by sender. Level buttons are
        /// checked first and return early. After that come the mode selector, the kill switch and
        /// the dynamic toggle. apcAllSwitch matches no branch and changes nothing here. entry is
        /// dereferenced without a null check. originalApc is captured so a mode change can be
        /// detected after the new mode is stored.
        /// </summary>
        private void Switch_SelectChanged(object sender, EventArgs e)
        {
            KeyboardEntryR3 entry = AppParam.Device as KeyboardEntryR3;
            LibParam.FunctionItem originalApc = entry.ApcFunction;

            //ApcLevel
            {
                //ApcLevel-n
                LibParam.ApcLevel selectApcLevel = (sender == this.apcLevel1.button) ? LibParam.ApcLevel.Level1
                    : (sender == this.apcLevel2.button) ? LibParam.ApcLevel.Level2
                    : (sender == this.apcLevel3.button) ? LibParam.ApcLevel.Level3
                    : (sender == this.apcLevel4.button) ? LibParam.ApcLevel.Level4
                    : (sender == this.apcLevelDynamic.button) ? LibParam.ApcLevel.MashAssist
                    : (sender == this.apcLevelHoldSwap.button) ? LibParam.ApcLevel.HoldSwap
                    : (sender == this.apcLevelU01.button) ? LibParam.ApcLevel.User01
                    : (sender == this.apcLevelU02.button) ? LibParam.ApcLevel.User02
                    : (sender == this.apcLevelU03.button) ? LibParam.ApcLevel.User03
                    : (sender == this.apcLevelU04.button) ? LibParam.ApcLevel.User04
                    : (sender == this.apcLevelU05.button) ? LibParam.ApcLevel.User05
                    : (sender == this.apcLevelU06.button) ? LibParam.ApcLevel.User06
                    : (sender == this.apcLevelU07.button) ? LibParam.ApcLevel.User07
                    : (sender == this.apcLevelU08.button) ? LibParam.ApcLevel.User08
                    : (sender == this.apcLevelU09.button) ? LibParam.ApcLevel.User09
                    : (sender == this.apcLevelU10.button) ? LibParam.ApcLevel.User10
                    : (sender == this.apcLevelU11.button) ? LibParam.ApcLevel.User11
                    : (sender == this.apcLevelU12.button) ? LibParam.ApcLevel.User12
                    : (sender == this.apcLevelU13.button) ? LibParam.ApcLevel.User13
                    : (sender == this.apcLevelU14.button) ? LibParam.ApcLevel.User14
                    : (sender == this.apcLevelU15.button) ? LibParam.ApcLevel.User15
                    : (sender == this.apcLevelU16.button) ? LibParam.ApcLevel.User16
                    : LibParam.ApcLevel.Clear;
                // Clear means the sender was not a level button. Any level button marks itself
                // selected, clears the others, and then applies the level through
                // ApcLevel_SelectionChanged.
                if (selectApcLevel != LibParam.ApcLevel.Clear)
                {
                    //ApcLevel-n選択
                    Set_ApcLevelControl_Select(selectApcLevel);
                    //ApcLevel-n反映
                    ApcLevel_SelectionChanged(selectApcLevel);
                    return;
                }
            }
            //ApcMode select
            if (sender == this.apcModeSwitch)
            {
                // On 3rd-gen devices items 0 to 3 map to Separate1 to Separate4, each followed by
                // Set_ApcModeSelect. The same item index is then passed to Send_Scene, which
                // records it in the current scene's parameters on GX1P devices.
                if (entry.keyboardSupport_3rdGenAPC)
                {
                    if (apcModeSwitch.GetSelectItem() == 0)
                    {
                        entry.ApcFunction = LibParam.FunctionItem.Separate1;
                        Set_ApcModeSelect(entry.ApcFunction);
                    }
                    else if (apcModeSwitch.GetSelectItem() == 1)
                    {
                        entry.ApcFunction = LibParam.FunctionItem.Separate2;
                        Set_ApcModeSelect(entry.ApcFunction);
                    }
                    else if (apcModeSwitch.GetSelectItem() == 2)
                    {
                        entry.ApcFunction = LibParam.FunctionItem.Separate3;
                        Set_ApcModeSelect(entry.ApcFunction);
                    }
                    else if (apcModeSwitch.GetSelectItem() == 3)
                    {
                        entry.ApcFunction = LibParam.FunctionItem.Separate4;
                        Set_ApcModeSelect(entry.ApcFunction);
                    }

                    //Send Scene        20200218
                    Send_Scene(apcModeSwitch.GetSelectItem());
                }
                else
                {
                    // On other devices item 0 is Collective, 1 is Separate1 and 2 is Separate2,
                    // matching the order set in Init_PanelItem.
                    if (apcModeSwitch.GetSelectItem() == 0)
                    {
                        //APC all
                        Set_ApcLevelControl_Select(entry.ApcLevel);     //Apply ApcLevel first
                        // Before switching to Collective, the buttons are reset to the entry's
                        // single stored level, so Set_ApcModeSelect computes PaintColor from that
                        // level rather than from a leftover per-key selection.
                        entry.ApcFunction = LibParam.FunctionItem.Collective;
                        Set_ApcModeSelect(entry.ApcFunction);
                    }
                    else if (apcModeSwitch.GetSelectItem() == 1)
                    {
                        //ApcMode-3rdGen1
                        entry.ApcFunction = LibParam.FunctionItem.Separate1;
                        Set_ApcModeSelect(entry.ApcFunction);
                    }
                    else if (apcModeSwitch.GetSelectItem() == 2)
                    {
                        //ApcMode-3rdGen2
                        entry.ApcFunction = LibParam.FunctionItem.Separate2;
                        Set_ApcModeSelect(entry.ApcFunction);
                    }
                }

                //Update firmware if apc mode changed
                if ((originalApc != entry.ApcFunction) && controlPanel._InitializedItem)
                {
                    // The device write and unsaved flag happen only when the mode really changed
                    // and the parent panel reports _InitializedItem. Re-selecting the current
                    // mode, or a programmatic change before initialization ends, writes nothing.
                    SendApcLevelCommand();
                    //Save enable
                    MainWindow owner = (MainWindow)System.Windows.Application.Current.MainWindow;
                    if (owner != null)
                    {
                        owner.SetDeviceSettingsChanged(true);
                    }
                }

                // Repaints whether or not the mode changed, because Set_ApcModeSelect may have
                // changed the crop mode, draw mode or paint colour.
                InvalidateIllumi();
                return;
            }
            //Kill Switch
            if (sender == this.killModeSwitch)
            {
                // Any item other than 0 means on.
                bool enable = (killModeSwitch.GetSelectItem() != 0);
                // Devices without keyboardSupport_KillSwitchEdit have one global kill-switch
                // setting. Editable devices keep one setting per scene, changed by reading,
                // modifying and writing back the parameter. If no separate mode is active the
                // index is -1 and nothing is written, yet the settings are still marked changed
                // below.
                if (!entry.keyboardSupport_KillSwitchEdit)
                {
                    entry.R3_SetKillSwitchSetting(enable);
                }
                else
                {
                    int apcIndex = (entry.ApcFunction == LibParam.FunctionItem.Separate1 ? 0
                        : entry.ApcFunction == LibParam.FunctionItem.Separate2 ? 1
                        : entry.ApcFunction == LibParam.FunctionItem.Separate3 ? 2
                        : entry.ApcFunction == LibParam.FunctionItem.Separate4 ? 3
                        : -1);
                    if (apcIndex != -1)
                    {
                        KeyboardEntryR3.GX1_KillSwitchParam param;
                        // Reading the whole parameter first keeps its other fields as stored; only
                        // Enabe is replaced before it is written back.
                        entry.GX1_GetKillSwitchParam(apcIndex, out param);
                        param.Enabe = enable;
                        entry.GX1_SetKillSwitchParam(apcIndex, param);
                    }
                }
                // Reading the stored value back also updates the enabled state of the edit button,
                // which follows Enabe.
                Update_KillSwitchItem();    //スイッチの見た目をdisableに更新

                {
                    //Save enable
                    MainWindow owner = (MainWindow)System.Windows.Application.Current.MainWindow;
                    if (owner != null)
                    {
                        owner.SetDeviceSettingsChanged(true);
                    }
                }
            }
            else if (sender == this.dynamicModeSwitch)
            {
                // The toggle is stored per scene, using the same Separate1 to Separate4 mapping to
                // 0 to 3. In collective mode nothing is stored, but the settings are still marked
                // changed.
                int apcIndex = (entry.ApcFunction == LibParam.FunctionItem.Separate1 ? 0
                        : entry.ApcFunction == LibParam.FunctionItem.Separate2 ? 1
                        : entry.ApcFunction == LibParam.FunctionItem.Separate3 ? 2
                        : entry.ApcFunction == LibParam.FunctionItem.Separate4 ? 3
                        : -1);
                if (apcIndex != -1)
                {
                    bool enable = (dynamicModeSwitch.GetSelectItem() != 0);
                    entry.R4_SetDymamicToggleMode(apcIndex, enable);
                }

                //Save enable
                MainWindow owner = (MainWindow)System.Windows.Application.Current.MainWindow;
                if (owner != null)
                {
                    owner.SetDeviceSettingsChanged(true);
                }
            }
        }

        /// <summary>
        /// Both arguments are null, which ApcUserCustomEdit_Click accepts because it reads neither
        /// of them.
        /// </summary>
        private void Button_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            this.ApcUserCustomEdit_Click(null, null);
        }
      
        /// <summary>
        /// Builds the paint brush used for the current level. It starts as Normal mode,
        /// transparent, index -1. Fixed levels get their button colour. Mash Assist and Hold Swap
        /// switch to Assist mode with their own colours, which ApplyKeySelect compares against
        /// later. User levels switch to Custom mode with a colour derived from the actuation point.
        /// Any other level, Clear included, gets ColorButtonClear.
        /// </summary>
        private AppParam.PaintIllumiBrush GetApcColor(LibParam.ApcLevel level)
        {
            AppParam.PaintIllumiBrush retBrush = new AppParam.PaintIllumiBrush { mode = AppParam.PaintIllumiPen.Normal, color = Colors.Transparent, index = -1 };
            switch (level)
            {
                case LibParam.ApcLevel.Level1:
                    retBrush.color = AppParam.ColorButtonApcLevel1;
                    break;
                case LibParam.ApcLevel.Level2:
                    retBrush.color = AppParam.ColorButtonApcLevel2;
                    break;
                case LibParam.ApcLevel.Level3:
                    retBrush.color = AppParam.ColorButtonApcLevel3;
                    break;
                case LibParam.ApcLevel.Level4:
                    retBrush.color = AppParam.ColorButtonApcLevel4;
                    break;
                case LibParam.ApcLevel.MashAssist:
                    retBrush.mode = AppParam.PaintIllumiPen.Assist;
                    retBrush.color = AppParam.ColorButtonApcDyncamicSet;
                    break;
                case LibParam.ApcLevel.HoldSwap:
                    retBrush.mode = AppParam.PaintIllumiPen.Assist;
                    retBrush.color = AppParam.ColorButtonApcHoldSwapSet;
                    break;
                case LibParam.ApcLevel.User01:
                case LibParam.ApcLevel.User02:
                case LibParam.ApcLevel.User03:
                case LibParam.ApcLevel.User04:
                case LibParam.ApcLevel.User05:
                case LibParam.ApcLevel.User06:
                case LibParam.ApcLevel.User07:
                case LibParam.ApcLevel.User08:
                case LibParam.ApcLevel.User09:
                case LibParam.ApcLevel.User10:
                case LibParam.ApcLevel.User11:
                case LibParam.ApcLevel.User12:
                case LibParam.ApcLevel.User13:
                case LibParam.ApcLevel.User14:
                case LibParam.ApcLevel.User15:
                case LibParam.ApcLevel.User16:
                    {
                        KeyboardEntryR3 entry = AppParam.Device as KeyboardEntryR3;
                        if (entry != null)
                        {
                            // The same User01 offset that indexes apcUserList; for example, User05
                            // gives 4.
                            int index = (int)level - (int)LibParam.ApcLevel.User01;

                            KeyboardEntryR3.R3_ApcUserCustomParam param;
                            entry.R3_GetApcUserCustomSetting(index, out param);
                            retBrush.mode = AppParam.PaintIllumiPen.Custom;
                            // The actuation point is cast to UInt16 before it is turned into a
                            // colour, and the brush keeps the user index so the painted key can be
                            // traced back to its level.
                            retBrush.color = ApcLevelControl.APCStrokeToRGB((UInt16)param.ActuationPoint);
                            retBrush.index = index;
                        }
                        else
                        {
                            // Without a KeyboardEntryR3 device, a user level paints transparent
                            // with no index.
                            retBrush.color = Colors.Transparent;
                            retBrush.index = -1;
                        }
                    }
                    break;
                default:
                    retBrush.color = AppParam.ColorButtonClear;
                    break;
            }
            return retBrush;
        }

        /// <summary>
        /// Applies a mode to the shared drawing state and the panel layout. It sets crop mode, draw
        /// mode and paint colour, enables the assist buttons only outside collective mode, loads
        /// the tap time, shows the matching set of level buttons, re-spaces them, and refreshes the
        /// kill and dynamic toggles. The selected level buttons must already be set, because
        /// PaintColor is read from them.
        /// </summary>
        private void Set_ApcModeSelect(LibParam.FunctionItem selectMenu)
        {
            if (selectMenu == LibParam.FunctionItem.Collective)
            {
                // Collective mode draws keys from the single APC level with KeyTop cropping.
                // Separate1 to Separate4 use Controller cropping with APC1 to APC4.
                AppParam.AppCropMode = LibParam.CropMode.KeyTop;
                AppParam.KeyDrawMode = LibParam.KeyDrawFrom.APC;
                AppParam.PaintColor = GetApcColor(Get_ApcLevelControl_Select());
            }
            else if (selectMenu == LibParam.FunctionItem.Separate1)
            {
                AppParam.AppCropMode = LibParam.CropMode.Controller;
                AppParam.KeyDrawMode = LibParam.KeyDrawFrom.APC1;
                AppParam.PaintColor = GetApcColor(Get_ApcLevelControl_Select());
            }
            else if (selectMenu == LibParam.FunctionItem.Separate2)
            {
                AppParam.AppCropMode = LibParam.CropMode.Controller;
                AppParam.KeyDrawMode = LibParam.KeyDrawFrom.APC2;
                AppParam.PaintColor = GetApcColor(Get_ApcLevelControl_Select());
            }
            else if (selectMenu == LibParam.FunctionItem.Separate3)
            {
                AppParam.AppCropMode = LibParam.CropMode.Controller;
                AppParam.KeyDrawMode = LibParam.KeyDrawFrom.APC3;
                AppParam.PaintColor = GetApcColor(Get_ApcLevelControl_Select());
            }
            else if (selectMenu == LibParam.FunctionItem.Separate4)
            {
                AppParam.AppCropMode = LibParam.CropMode.Controller;
                AppParam.KeyDrawMode = LibParam.KeyDrawFrom.APC4;
                AppParam.PaintColor = GetApcColor(Get_ApcLevelControl_Select());
            }

            //Dynamic apc / Dynamic, Double swap
            this.apcLevelDynamic.IsEnabled = ((selectMenu != LibParam.FunctionItem.Collective) ? true : false);
            // Outside collective mode the assist buttons are enabled at full opacity. In
            // collective mode they are disabled and drawn at 0.3 opacity.
            this.apcLevelDynamic.Opacity = ((selectMenu != LibParam.FunctionItem.Collective) ? 1.0 : 0.3);
            //Dynamic, Double swap
            this.apcLevelHoldSwapGrid.IsEnabled = ((selectMenu != LibParam.FunctionItem.Collective) ? true : false);
            this.apcLevelHoldSwapGrid.Opacity = ((selectMenu != LibParam.FunctionItem.Collective) ? 1.0 : 0.3);
            KeyboardEntryR3 tempKey = AppParam.Device as KeyboardEntryR3;
            if ((tempKey != null) && tempKey.keyboardSupport_HoldSwap)
            {
                // Unlike the other scene mappings in this file, an unmatched mode maps to 0 here,
                // so in collective mode the box shows the first scene's stored tap time.
                int apcIndex = (tempKey.ApcFunction == LibParam.FunctionItem.Separate1 ? 0
                    : tempKey.ApcFunction == LibParam.FunctionItem.Separate2 ? 1
                    : tempKey.ApcFunction == LibParam.FunctionItem.Separate3 ? 2
                    : tempKey.ApcFunction == LibParam.FunctionItem.Separate4 ? 3
                    : 0);
                if (apcIndex != -1)
                {
                    // The stored value is shown with a unit suffix, for example 300 becomes
                    // "300ms". The focus handlers add and strip the suffix around editing.
                    this.edtHoldSwapTapTime.SetText2(tempKey.HoldSwapTapTime[apcIndex].ToString() + "ms");
                    this.edtHoldSwapTapTime.SelectClear();
                }
            }


            //
            // Show APC button's value.
            // v400より3rdGenはAPCレベル1（デフォルト ）～User16（ユーザ設定）の通常キー設定
            //
            KeyboardEntryR3 keyEntry = AppParam.Device as KeyboardEntryR3;
            // 3rd-gen devices hide the four fixed levels and always show the sixteen user levels
            // and the edit button, spread over 1056 pixels. Other devices show the fixed levels
            // and show user levels only when keyboardSupport_ApcUserCustom is set and the mode is
            // not collective, using 1320 or 390 pixels.
            if ((keyEntry != null) && keyEntry.keyboardSupport_3rdGenAPC)
            {
                apcLevel1.Visibility = Visibility.Collapsed;
                apcLevel2.Visibility = Visibility.Collapsed;
                apcLevel3.Visibility = Visibility.Collapsed;
                apcLevel4.Visibility = Visibility.Collapsed;
                for (int i = 0; i < this.apcUserList.Length; i++)
                {
                    // A visibility is assigned only when it differs, so controls that are already
                    // correct are left alone.
                    if (this.apcUserList[i].Visibility != Visibility.Visible)
                    {
                        this.apcUserList[i].Visibility = Visibility.Visible;
                    }
                }
                if (this.button_ApcUserCustomEdit.Visibility != Visibility.Visible)
                {
                    this.button_ApcUserCustomEdit.Visibility = Visibility.Visible;
                }
                // Place_EquiDistant only counts visible children, so it has to run after all the
                // visibility changes above.
                Place_EquiDistant(apcGridView, 1056);
            }
            else
            {
                apcLevel1.Visibility = Visibility.Visible;
                apcLevel2.Visibility = Visibility.Visible;
                apcLevel3.Visibility = Visibility.Visible;
                apcLevel4.Visibility = Visibility.Visible;
                // Collective mode hides the user levels, because a single level applies to the
                // whole keyboard and user levels are only offered per scene.
                bool userCustomVisible = (keyEntry != null) && keyEntry.keyboardSupport_ApcUserCustom && (selectMenu != LibParam.FunctionItem.Collective);
                Visibility applyVisibility = (userCustomVisible ? Visibility.Visible : Visibility.Collapsed);
                for (int i = 0; i < this.apcUserList.Length; i++)
                {
                    if (this.apcUserList[i].Visibility != applyVisibility)
                    {
                        this.apcUserList[i].Visibility = applyVisibility;
                    }
                }
                if (this.button_ApcUserCustomEdit.Visibility != applyVisibility)
                {
                    this.button_ApcUserCustomEdit.Visibility = applyVisibility;
                }
                Place_EquiDistant(apcGridView, userCustomVisible ? 1320 : 390);
            }

            // Both toggles show per-scene values chosen by entry.ApcFunction, so they are
            // refreshed after every mode change.
            Update_KillSwitchItem();
            Update_DynamicModeToggleSwitchItem();
        }

        //
        // Kill Switch
        // 

        private void Update_KillSwitchItem()
        {
            // Chooses one of three kill-switch layouts. If the device supports user custom levels,
            // the panel shows either the global setting or the per-scene setting. X1-series
            // devices with KillSwitchEdit show the per-scene setting. Every other case, including
            // having no device, hides the panel. In per-scene layouts with no separate mode, the
            // panel is disabled, dimmed and switched off.
            KeyboardEntryR3 entry = AppParam.Device as KeyboardEntryR3;
            if (entry != null)
            {
                if (entry.keyboardSupport_ApcUserCustom)
                {
                    killModePanel.Visibility = Visibility.Visible;

                    if (!entry.keyboardSupport_KillSwitchEdit)
                    {
                        this.button_KillSwitchEdit.Visibility = Visibility.Collapsed;

                        bool enable;
                        entry.R3_GetKillSwitchSetting(out enable);
                        // The global setting has no edit button, and the switch shows on as 1 and
                        // off as 0.
                        killModeSwitch.SetSelectItem(enable ? 1 : 0);
                    }
                    else
                    {
                        this.button_KillSwitchEdit.Visibility = Visibility.Visible;

                        int apcIndex = (entry.ApcFunction == LibParam.FunctionItem.Separate1 ? 0
                            : entry.ApcFunction == LibParam.FunctionItem.Separate2 ? 1
                            : entry.ApcFunction == LibParam.FunctionItem.Separate3 ? 2
                            : entry.ApcFunction == LibParam.FunctionItem.Separate4 ? 3
                            : -1);
                        if (apcIndex == -1)
                        {
                            // Collective or an unmatched mode has no per-scene setting, so the
                            // panel is disabled, dimmed to 0.5 and shown as off.
                            this.killModePanel.IsEnabled = false;
                            killModeSwitch.Opacity = 0.5;
                            killModeSwitch.SetSelectItem(0);
                            this.button_KillSwitchEdit.IsEnabled = false;
                        }
                        else
                        {
                            KeyboardEntryR3.GX1_KillSwitchParam param;
                            entry.GX1_GetKillSwitchParam(apcIndex, out param);
                            this.killModePanel.IsEnabled = true;
                            killModeSwitch.Opacity = 1.0;
                            killModeSwitch.SetSelectItem(param.Enabe ? 1 : 0);
                            // The edit button is only enabled while the scene's kill switch is on.
                            this.button_KillSwitchEdit.IsEnabled = param.Enabe;
                        }
                    }
                }
                else if ((entry.KeyboardSeries == KeyboardEntryR3.R3_KeyboardSeries.X1) && entry.keyboardSupport_KillSwitchEdit)
                {
                    // This branch repeats the per-scene layout for X1-series devices that lack
                    // user custom levels but have KillSwitchEdit.
                    killModePanel.Visibility = Visibility.Visible;
                    this.button_KillSwitchEdit.Visibility = Visibility.Visible;

                    int apcIndex = (entry.ApcFunction == LibParam.FunctionItem.Separate1 ? 0
                        : entry.ApcFunction == LibParam.FunctionItem.Separate2 ? 1
                        : entry.ApcFunction == LibParam.FunctionItem.Separate3 ? 2
                        : entry.ApcFunction == LibParam.FunctionItem.Separate4 ? 3
                        : -1);
                    if (apcIndex == -1)
                    {
                        this.killModePanel.IsEnabled = false;
                        killModeSwitch.Opacity = 0.5;
                        killModeSwitch.SetSelectItem(0);
                        this.button_KillSwitchEdit.IsEnabled = false;
                    }
                    else
                    {
                        KeyboardEntryR3.GX1_KillSwitchParam param;
                        entry.GX1_GetKillSwitchParam(apcIndex, out param);
                        this.killModePanel.IsEnabled = true;
                        killModeSwitch.Opacity = 1.0;
                        killModeSwitch.SetSelectItem(param.Enabe ? 1 : 0);
                        this.button_KillSwitchEdit.IsEnabled = param.Enabe;
                    }
                }
                else
                {
                    killModePanel.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                killModePanel.Visibility = Visibility.Collapsed;
            }
        }

        //
        // Dynamic Mode Toggle
        // 

        private void Update_DynamicModeToggleSwitchItem()
        {
            // Copies the active scene's dynamic toggle into the switch. When the feature is
            // missing or no separate mode is active, the switch keeps its earlier position.
            KeyboardEntryR3 entry = AppParam.Device as KeyboardEntryR3;
            if ((entry != null) && entry.keyboardSupport_DynamicToggleMode)
            {
                int apcIndex = (entry.ApcFunction == LibParam.FunctionItem.Separate1 ? 0
                        : entry.ApcFunction == LibParam.FunctionItem.Separate2 ? 1
                        : entry.ApcFunction == LibParam.FunctionItem.Separate3 ? 2
                        : entry.ApcFunction == LibParam.FunctionItem.Separate4 ? 3
                        : -1);
                if (apcIndex != -1)
                {
                    Boolean enable;
                    entry.R4_GetDymamicToggleMode(apcIndex, out enable);
                    dynamicModeSwitch.SetSelectItem(enable ? 1 : 0);
                }
            }
        }

        //
        // ApcLevel
        //

        private LibParam.ApcLevel Get_ApcLevelControl_Select()
        {
            // Returns the first button whose item is 1, checking fixed levels, then assist levels,
            // then User01 to User16. Clear means none is selected. Set_ApcLevelControl_Select
            // selects at most one, and if more than one were selected, the earliest in this chain
            // would win.
            return ((apcLevel1.button.GetSelectItem() == 1) ? LibParam.ApcLevel.Level1
                : (apcLevel2.button.GetSelectItem() == 1) ? LibParam.ApcLevel.Level2
                : (apcLevel3.button.GetSelectItem() == 1) ? LibParam.ApcLevel.Level3
                : (apcLevel4.button.GetSelectItem() == 1) ? LibParam.ApcLevel.Level4
                : (apcLevelDynamic.button.GetSelectItem() == 1) ? LibParam.ApcLevel.MashAssist
                : (apcLevelHoldSwap.button.GetSelectItem() == 1) ? LibParam.ApcLevel.HoldSwap
                : (apcLevelU01.button.GetSelectItem() == 1) ? LibParam.ApcLevel.User01
                : (apcLevelU02.button.GetSelectItem() == 1) ? LibParam.ApcLevel.User02
                : (apcLevelU03.button.GetSelectItem() == 1) ? LibParam.ApcLevel.User03
                : (apcLevelU04.button.GetSelectItem() == 1) ? LibParam.ApcLevel.User04
                : (apcLevelU05.button.GetSelectItem() == 1) ? LibParam.ApcLevel.User05
                : (apcLevelU06.button.GetSelectItem() == 1) ? LibParam.ApcLevel.User06
                : (apcLevelU07.button.GetSelectItem() == 1) ? LibParam.ApcLevel.User07
                : (apcLevelU08.button.GetSelectItem() == 1) ? LibParam.ApcLevel.User08
                : (apcLevelU09.button.GetSelectItem() == 1) ? LibParam.ApcLevel.User09
                : (apcLevelU10.button.GetSelectItem() == 1) ? LibParam.ApcLevel.User10
                : (apcLevelU11.button.GetSelectItem() == 1) ? LibParam.ApcLevel.User11
                : (apcLevelU12.button.GetSelectItem() == 1) ? LibParam.ApcLevel.User12
                : (apcLevelU13.button.GetSelectItem() == 1) ? LibParam.ApcLevel.User13
                : (apcLevelU14.button.GetSelectItem() == 1) ? LibParam.ApcLevel.User14
                : (apcLevelU15.button.GetSelectItem() == 1) ? LibParam.ApcLevel.User15
                : (apcLevelU16.button.GetSelectItem() == 1) ? LibParam.ApcLevel.User16
                : LibParam.ApcLevel.Clear);
        }

        /// <summary>
        /// Selects exactly the button that matches apcLevel and deselects the rest, so Clear
        /// deselects all. It then updates the level pictures: the normal picture and coloured text
        /// are shown for a selected fixed level, and the grey picture for each unselected one. For
        /// example, Level2 shows picture 2 in normal form and 1, 3 and 4 in grey.
        /// </summary>
        private void Set_ApcLevelControl_Select(LibParam.ApcLevel apcLevel)
        {
            //
            apcLevel1.button.SetSelectItem((apcLevel == LibParam.ApcLevel.Level1) ? 1 : 0);
            apcLevel2.button.SetSelectItem((apcLevel == LibParam.ApcLevel.Level2) ? 1 : 0);
            apcLevel3.button.SetSelectItem((apcLevel == LibParam.ApcLevel.Level3) ? 1 : 0);
            apcLevel4.button.SetSelectItem((apcLevel == LibParam.ApcLevel.Level4) ? 1 : 0);
            apcLevelDynamic.button.SetSelectItem((apcLevel == LibParam.ApcLevel.MashAssist) ? 1 : 0);
            apcLevelHoldSwap.button.SetSelectItem((apcLevel == LibParam.ApcLevel.HoldSwap) ? 1 : 0);
            apcLevelU01.button.SetSelectItem((apcLevel == LibParam.ApcLevel.User01) ? 1 : 0);
            apcLevelU02.button.SetSelectItem((apcLevel == LibParam.ApcLevel.User02) ? 1 : 0);
            apcLevelU03.button.SetSelectItem((apcLevel == LibParam.ApcLevel.User03) ? 1 : 0);
            apcLevelU04.button.SetSelectItem((apcLevel == LibParam.ApcLevel.User04) ? 1 : 0);
            apcLevelU05.button.SetSelectItem((apcLevel == LibParam.ApcLevel.User05) ? 1 : 0);
            apcLevelU06.button.SetSelectItem((apcLevel == LibParam.ApcLevel.User06) ? 1 : 0);
            apcLevelU07.button.SetSelectItem((apcLevel == LibParam.ApcLevel.User07) ? 1 : 0);
            apcLevelU08.button.SetSelectItem((apcLevel == LibParam.ApcLevel.User08) ? 1 : 0);
            apcLevelU09.button.SetSelectItem((apcLevel == LibParam.ApcLevel.User09) ? 1 : 0);
            apcLevelU10.button.SetSelectItem((apcLevel == LibParam.ApcLevel.User10) ? 1 : 0);
            apcLevelU11.button.SetSelectItem((apcLevel == LibParam.ApcLevel.User11) ? 1 : 0);
            apcLevelU12.button.SetSelectItem((apcLevel == LibParam.ApcLevel.User12) ? 1 : 0);
            apcLevelU13.button.SetSelectItem((apcLevel == LibParam.ApcLevel.User13) ? 1 : 0);
            apcLevelU14.button.SetSelectItem((apcLevel == LibParam.ApcLevel.User14) ? 1 : 0);
            apcLevelU15.button.SetSelectItem((apcLevel == LibParam.ApcLevel.User15) ? 1 : 0);
            apcLevelU16.button.SetSelectItem((apcLevel == LibParam.ApcLevel.User16) ? 1 : 0);

            // Set image
            {
                this.apcSelectImage1Nor.Visibility = (apcLevel == LibParam.ApcLevel.Level1) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                this.apcSelectImage2Nor.Visibility = (apcLevel == LibParam.ApcLevel.Level2) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                this.apcSelectImage3Nor.Visibility = (apcLevel == LibParam.ApcLevel.Level3) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                this.apcSelectImage4Nor.Visibility = (apcLevel == LibParam.ApcLevel.Level4) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                //
                this.apcSelectImage1Gry.Visibility = (apcLevel != LibParam.ApcLevel.Level1) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                this.apcSelectImage2Gry.Visibility = (apcLevel != LibParam.ApcLevel.Level2) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                this.apcSelectImage3Gry.Visibility = (apcLevel != LibParam.ApcLevel.Level3) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                this.apcSelectImage4Gry.Visibility = (apcLevel != LibParam.ApcLevel.Level4) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                //
                this.apcSelectImage1Txt.Foreground = new SolidColorBrush(AppParam.ColorButtonApcLevel1);
                this.apcSelectImage2Txt.Foreground = new SolidColorBrush(AppParam.ColorButtonApcLevel2);
                this.apcSelectImage3Txt.Foreground = new SolidColorBrush(AppParam.ColorButtonApcLevel3);
                this.apcSelectImage4Txt.Foreground = new SolidColorBrush(AppParam.ColorButtonApcLevel4);
                this.apcSelectImage1Txt.Opacity = 0.75;
                this.apcSelectImage2Txt.Opacity = 0.75;
                this.apcSelectImage3Txt.Opacity = 0.75;
                this.apcSelectImage4Txt.Opacity = 0.75;
                //
                this.apcSelectImage1Txt.Visibility = (apcLevel == LibParam.ApcLevel.Level1) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                this.apcSelectImage2Txt.Visibility = (apcLevel == LibParam.ApcLevel.Level2) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                this.apcSelectImage3Txt.Visibility = (apcLevel == LibParam.ApcLevel.Level3) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                this.apcSelectImage4Txt.Visibility = (apcLevel == LibParam.ApcLevel.Level4) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Applies the selected level to the whole keyboard by marking every Button-type keytop as
        /// selected, running ApplyKeySelect, and then unselecting all keytops. The level written
        /// comes from the selected button, which ApplyKeySelect reads itself. Any key selection the
        /// user had before this call is lost.
        /// </summary>
        private void Apply_ApcLevelAllKey(LibParam.ApcLevel selectApcLevel)
        {
            // APC wo all keyに適応
            KeyboardEntryR3 tempEntry = AppParam.Device as KeyboardEntryR3;
            if (tempEntry != null)
            {
                for (int i = 0; i < tempEntry.KeytopList.Length; i++)
                {
                    if (tempEntry.KeytopList[i].Type == LibParam.KeytopEntryType.Button)
                    {
                        tempEntry.KeytopList[i].Select = true;
                    }
                }

                ApplyKeySelect(null, null);

                for (int i = 0; i < tempEntry.KeytopList.Length; i++)
                {
                    // This clears every keytop, not only the buttons marked above, so no key stays
                    // selected afterwards.
                    tempEntry.KeytopList[i].Select = false;
                }
            }
        }

        /// <summary>
        /// Applies a newly selected level. For fixed and user levels, collective mode stores the
        /// level on the entry; separate modes leave entry.ApcLevel alone and write levels per key
        /// through ApplyKeySelect. The device is written only when the stored level actually
        /// changes. Assist levels only refresh the mode and disable the edit button. Clear and any
        /// other level do nothing.
        /// </summary>
        private void ApcLevel_SelectionChanged(LibParam.ApcLevel selectApcLevel,bool fromInit = false)
        {
            KeyboardEntryR3 tempEntry = AppParam.Device as KeyboardEntryR3;
            LibParam.ApcLevel cache = tempEntry.ApcLevel;

            //set ApcLevel
            if ((selectApcLevel == LibParam.ApcLevel.Level1)
                || (selectApcLevel == LibParam.ApcLevel.Level2)
                || (selectApcLevel == LibParam.ApcLevel.Level3)
                || (selectApcLevel == LibParam.ApcLevel.Level4)
                || (selectApcLevel == LibParam.ApcLevel.User01)
                || (selectApcLevel == LibParam.ApcLevel.User02)
                || (selectApcLevel == LibParam.ApcLevel.User03)
                || (selectApcLevel == LibParam.ApcLevel.User04)
                || (selectApcLevel == LibParam.ApcLevel.User05)
                || (selectApcLevel == LibParam.ApcLevel.User06)
                || (selectApcLevel == LibParam.ApcLevel.User07)
                || (selectApcLevel == LibParam.ApcLevel.User08)
                || (selectApcLevel == LibParam.ApcLevel.User09)
                || (selectApcLevel == LibParam.ApcLevel.User10)
                || (selectApcLevel == LibParam.ApcLevel.User11)
                || (selectApcLevel == LibParam.ApcLevel.User12)
                || (selectApcLevel == LibParam.ApcLevel.User13)
                || (selectApcLevel == LibParam.ApcLevel.User14)
                || (selectApcLevel == LibParam.ApcLevel.User15)
                || (selectApcLevel == LibParam.ApcLevel.User16))
            {
                if ((tempEntry.ApcFunction == LibParam.FunctionItem.Collective) && (selectApcLevel != LibParam.ApcLevel.Clear))
                {
                    tempEntry.ApcLevel = selectApcLevel;
                }
                Set_ApcModeSelect(tempEntry.ApcFunction);
                // For example, in collective mode with Level1 stored, picking Level3 stores
                // Level3. That differs from the cached Level1, so the device is written and the
                // settings are marked unsaved. In separate modes the stored level never changes
                // here, so no write happens.
                if (cache != tempEntry.ApcLevel)
                {
                    SendApcLevelCommand();
                    //Save enable
                    MainWindow owner = (MainWindow)System.Windows.Application.Current.MainWindow;
                    if (owner != null)
                    {
                        owner.SetDeviceSettingsChanged(true);
                    }
                }

                if (tempEntry.keyboardSupport_3rdGenAPC)
                {
                    // Auto Apply
                    if ((apcAllSwitch.GetSelectItem() != 0) && (!fromInit))
                    {
                        // Runs only on 3rd-gen devices with the all-keys switch on, and never
                        // during Init_PanelItem. A single click then changes every button key in
                        // the current scene.
                        Apply_ApcLevelAllKey(selectApcLevel);
                    }
                }

                // The repaint comes after the mode refresh and any all-keys update, so it shows
                // the new paint colour and per-key levels.
                InvalidateIllumi();

                //Edit button set
                this.button_ApcUserCustomEdit.IsEnabled = (((selectApcLevel != LibParam.ApcLevel.Level1)
                    && (selectApcLevel != LibParam.ApcLevel.Level2)
                    && (selectApcLevel != LibParam.ApcLevel.Level3)
                    && (selectApcLevel != LibParam.ApcLevel.Level4))
                    ? true : false);
                return;
            }
            // Mash Assist
            else if (selectApcLevel == LibParam.ApcLevel.MashAssist)
            {
                Set_ApcModeSelect(tempEntry.ApcFunction);
                this.button_ApcUserCustomEdit.IsEnabled = false;
            }
            // Hold Swap
            else if (selectApcLevel == LibParam.ApcLevel.HoldSwap)
            {
                Set_ApcModeSelect(tempEntry.ApcFunction);
                this.button_ApcUserCustomEdit.IsEnabled = false;
            }
        }

        /// <summary>
        /// Returns Error when no R3 device is connected. Otherwise it writes the current level
        /// settings and reports NoError without checking the write.
        /// </summary>
        private LibParam.AppError SendApcLevelCommand()
        {
            LibParam.AppError result = LibParam.AppError.NoError;

            //Check TELVENIA
            if (AppParam.Device == null)
            {
                result = LibParam.AppError.Error;
                return result;
            }
            if (!(AppParam.Device is KeyboardEntryR3))
            {
                result = LibParam.AppError.Error;
                return result;
            }

            //Apply
            KeyboardEntryR3 entry = AppParam.Device as KeyboardEntryR3;
            // R3_ApplyApcLevel sends whatever the entry already holds, so callers update the
            // entry's fields before calling. No caller in this file reads the returned code.
            entry.R3_ApplyApcLevel();

            return result;
        }

        //
        // ApcLevel apply  All
        //
        public bool ApplyKeySelect(object sender, EventArgs e)
        {
            // Writes the selected level into every selected Button keytop for the current scene,
            // then sends the entry to the device if anything changed. entry is dereferenced
            // without a null check. In collective mode the scene index is -1, err becomes BadParam
            // and nothing is written. The returned value is true on every path; err only decides
            // whether the device write runs.
            bool result = true;
            LibParam.AppError err = LibParam.AppError.NoError;
            KeyboardEntryR3 entry = AppParam.Device as KeyboardEntryR3;
            bool changed = false;
            LibParam.ApcLevel apcLevel = Get_ApcLevelControl_Select();
            // The assist flags come from the paint colour rather than the buttons. When
            // GetApcColor has set PaintColor for Mash Assist, its colour equals
            // ColorButtonApcDyncamicSet, so fMahAssist is true and each selected key gets
            // MashAssist set for this scene.
            bool fMahAssist = (AppParam.PaintColor.color == AppParam.ColorButtonApcDyncamicSet ? true : false);
            bool fHoldSwap = (AppParam.PaintColor.color == AppParam.ColorButtonApcHoldSwapSet ? true : false);
            // Scene index for the per-key arrays: Separate1 to Separate4 give 0 to 3, for example
            // Separate2 gives 1.
            int apcIndex = (entry.ApcFunction == LibParam.FunctionItem.Separate1 ? 0
                : entry.ApcFunction == LibParam.FunctionItem.Separate2 ? 1
                : entry.ApcFunction == LibParam.FunctionItem.Separate3 ? 2
                : entry.ApcFunction == LibParam.FunctionItem.Separate4 ? 3
                : -1);
            if (apcIndex != -1)
            {
                for (int i = 0; i < entry.KeytopList.Length; i++)
                {
                    if ((entry.KeytopList[i].Type == LibParam.KeytopEntryType.Button) && entry.KeytopList[i].Select)
                    {
                        // Only the array that belongs to the selected level is touched. Choosing
                        // Mash Assist leaves a key's ApcLevel and HoldSwap slots as they were.
                        if (apcLevel == LibParam.ApcLevel.MashAssist)
                        {
                            if (entry.KeytopList[i].MashAssist[apcIndex] != fMahAssist)
                            {
                                entry.KeytopList[i].MashAssist[apcIndex] = fMahAssist;
                                changed = true;
                            }
                        }
                        else if (apcLevel == LibParam.ApcLevel.HoldSwap)
                        {
                            if (entry.KeytopList[i].HoldSwap[apcIndex] != fHoldSwap)
                            {
                                entry.KeytopList[i].HoldSwap[apcIndex] = fHoldSwap;
                                changed = true;
                            }
                        }
                        else
                        {
                            if (entry.KeytopList[i].ApcLevel[apcIndex] != apcLevel)
                            {
                                // changed is set only for real differences, so re-applying the
                                // same level to the same keys sends nothing and leaves the unsaved
                                // flag alone.
                                entry.KeytopList[i].ApcLevel[apcIndex] = apcLevel;
                                changed = true;
                            }
                        }
                    }
                }
            }
            else
            {
                // Collective mode has no per-key slot, so the keys are left as they are.
                err = LibParam.AppError.BadParam;
            }

            //Update firmware if parameter changed
            if (err == LibParam.AppError.NoError)
            {
                if (changed)
                {
                    SendApcLevelCommand();
                    //Save enable
                    MainWindow owner = (MainWindow)System.Windows.Application.Current.MainWindow;
                    if (owner != null)
                    {
                        owner.SetDeviceSettingsChanged(true);
                    }
                }
            }

            return result;
        }
        #endregion

        #region Input Keystroke

        //インデックス調整済みキーストローク
        private void KeyPolling()
        {
            // Runs on the worker thread, looping about every 10 ms until the flag is cleared.
            // During a firmware update it only sleeps for 100 ms. When refresh is enabled, the
            // device is idle, the APC tab is shown and a scan stroke is set, it reads that key's
            // status into the stroke view. When refresh is off, it resets the view to zero.
            while (enablekeyPolling)
            {
                //Update device view when firmware update.
                if (this.controlPanel.firmwareUpdate)
                {
                    Thread.Sleep(100);
                    continue;
                }

                if (this.controlPanel.isEnableRefresh)
                {
                    KeyboardEntryR3 entry = AppParam.Device as KeyboardEntryR3;
                    // Only scan-stroke values above zero pass. The read uses ScanStroke - 1, so a
                    // value of 1 reads key status index 0.
                    if (entry.IsEnable() && !entry.isBusy
                        && (AppParam.FunctionTabSelect == LibParam.FunctionTab.FUNCTION_APC)
                        && (AppParam.Kyboard_ScanStroke != -1) && (AppParam.Kyboard_ScanStroke > 0))
                    {
                        //接続中
                        KeyboardEntryR3.R3_KeyStatus tempKeyStatus = new KeyboardEntryR3.R3_KeyStatus();
                        if (entry.R3_ReadKeyStatus(AppParam.Kyboard_ScanStroke - 1, out tempKeyStatus) == LibParam.AppError.NoError)
                        {
                            this.apcKeystrokeView.UpdateStroke(tempKeyStatus);
                        }
                        else
                        {
                            // BeginInvoke queues the error report on the UI thread without making
                            // the worker wait. While reads keep failing, another report is queued
                            // on every pass.
                            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() => {
                                MainWindow owner = System.Windows.Application.Current.MainWindow as MainWindow;
                                if (owner != null)
                                {
                                    owner.SetConnectedDeviceError();
                                }
                            }));
                        }
                    }
                }
                else
                {
                    // With refresh disabled, the stroke view is set back to zero on every pass.
                    this.apcKeystrokeView.SetLevel(0, 0);
                }

                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Public so the parent can stop polling outside of Unloaded. It clears the flag and then
        /// blocks on Join until the loop exits. It needs Panel_Loaded to have created the thread
        /// first, because keyPollingThread is dereferenced directly.
        /// </summary>
        public void EndKeyPolling()
        {
            enablekeyPolling = false;
            this.keyPollingThread.Join();
        }
        #endregion

        #region illumi paint.
        /// <summary>
        /// Forces the keyboard illumination layer to redraw so changed paint colours and levels
        /// appear. Nothing happens when there is no main window or device view.
        /// </summary>
        private void InvalidateIllumi()
        {
            MainWindow owner = (MainWindow)System.Windows.Application.Current.MainWindow;
            if (owner != null && owner.device_view != null)
            {
                owner.device_view.keyboard_illum.InvalidateVisual();
            }
        }
        #endregion

        #region 等間隔に配置
        /// <summary>
        /// 等間隔配置
        /// </summary>
        /// <param name="grid"></param>
        /// <param name="width"></param>
        private void Place_EquiDistant(Grid grid,double width)
        {
            // Spreads the visible ContentControl children across width pixels, treating each one
            // as 82 wide. The gap is (width - count * 82) / (count - 1). For example, 11 children
            // in 1056 pixels gives 902 of content and a gap of 15.4, so the left edges fall at 0,
            // 97.4, 194.8 and so on, and the last one ends at 1056.
            int total = 0;
            double totalCrientWidth = 0.0;
            double widthAll = 82.0;
            for (int i = 0; i < grid.Children.Count; i++ )
            {
                if (grid.Children[i].Visibility == Visibility.Visible && grid.Children[i] is ContentControl)
                {
                    total++;
                    totalCrientWidth += widthAll;
                }
            }

            // With zero or one child the gap is 0. If width is smaller than the children's total
            // width, the gap becomes negative and the children overlap.
            double margin = (total <= 1) ? 0.0 : (width - totalCrientWidth)/(total-1);

            double totalMargin = 0.0;
            for (int i = 0; i < grid.Children.Count; i++)
            {
                if (grid.Children[i].Visibility == Visibility.Visible)
                {
                    ContentControl child = grid.Children[i] as ContentControl;
                    if (child != null)
                    {
                        // Only the left margin is set, so each child is offset from the grid's
                        // left edge. The offset grows by 82 plus the gap after each placed child,
                        // and hidden children take no space.
                        child.Margin = new Thickness(totalMargin, 0, 0, 0);
                        totalMargin += widthAll;
                        //次の要素へ移動
                        totalMargin += margin;
                    }
                }
            }
        }
        #endregion

        #region ToolTip

        /// <summary>
        /// Fills a key's tooltip with its user-level text. toolTip.Tag must hold the keytop index
        /// as a boxed int, because the unboxing cast throws otherwise. In a separate mode, a key
        /// whose stored level for the scene is a user level shows that level's text, and any other
        /// key gets null content. With no tooltip, no device or collective mode, the event is
        /// marked handled.
        /// </summary>
        public void ToolTipEventHandler(object sender, ToolTipEventArgs e)
        {
            bool handled = false;

            ToolTip toolTip = sender as ToolTip;
            if (toolTip != null)
            {
                KeyboardEntryR3 entry = AppParam.Device as KeyboardEntryR3;
                if (entry != null)
                {
                    int apcIndex = (entry.ApcFunction == LibParam.FunctionItem.Separate1 ? 0
                        : entry.ApcFunction == LibParam.FunctionItem.Separate2 ? 1
                        : entry.ApcFunction == LibParam.FunctionItem.Separate3 ? 2
                        : entry.ApcFunction == LibParam.FunctionItem.Separate4 ? 3
                        : -1);
                    if (apcIndex != -1)
                    {
                        int keyListIndex = (int)toolTip.Tag;
                        LibParam.ApcLevel apcLevel = entry.KeytopList[keyListIndex].ApcLevel[apcIndex];
                        if ((LibParam.ApcLevel.User01 <= apcLevel) && (apcLevel <= LibParam.ApcLevel.User16))
                        {
                            // Subtracting the enum values gives the offset, for example User04
                            // gives 3, which indexes apcLevelTooltipList.
                            toolTip.Content = this.apcLevelTooltipList[apcLevel - LibParam.ApcLevel.User01];
                        }
                        else
                        {
                            toolTip.Content = null;
                        }

                        handled = true;
                    }
                }
            }
            if (!handled)
            {
                if (e != null)
                {
                    e.Handled = true;
                }
            }
        }

        #endregion

        /// <summary>
        /// Runs when the tap-time box loses focus: it strips the unit, applies the number, then
        /// shows the result again with exactly one "ms" suffix.
        /// </summary>
        private void editHoldSwap_LostFocus(object sender, RoutedEventArgs e)
        {
            // Any "ms" is stripped before applying, so ApplyHoldSwapText reads the typed number.
            this.edtHoldSwapTapTime.SetText(this.edtHoldSwapTapTime.GetText().Replace("ms", ""));
            this.ApplyHoldSwapText();
            string tempStr = edtHoldSwapTapTime.GetText();
            // Any leftover suffix is removed before "ms" is added, so the box never shows it
            // twice; for example, an applied 600 becomes "600ms".
            edtHoldSwapTapTime.SetText2(tempStr.Replace("ms", "") + "ms");
        }

        /// <summary>
        /// Reads the tap time typed for the current scene, normalises it and writes it to the
        /// device if it changed. An empty box falls back to the stored value, and text that does
        /// not parse counts as 0. The value is then cut down to hundreds and clamped to 100 to
        /// 2500. For example, "1234" becomes 1200, "50" becomes 100 and "3000" becomes 2500.
        /// </summary>
        private void ApplyHoldSwapText()
        {
            KeyboardEntryR3 entry = AppParam.Device as KeyboardEntryR3;
            if ((entry != null) && entry.keyboardSupport_HoldSwap)
            {
                int apcIndex = (entry.ApcFunction == LibParam.FunctionItem.Separate1 ? 0
                    : entry.ApcFunction == LibParam.FunctionItem.Separate2 ? 1
                    : entry.ApcFunction == LibParam.FunctionItem.Separate3 ? 2
                    : entry.ApcFunction == LibParam.FunctionItem.Separate4 ? 3
                    : -1);
                if (apcIndex != -1)
                {
                    string strValue = this.edtHoldSwapTapTime.GetText();

                    string value = strValue.Trim();
                    if (value == "")
                    {
                        // intをロード
                        value = entry.HoldSwapTapTime[apcIndex].ToString();
                    }
                    int intValue;
                    if (!int.TryParse(value, out intValue))
                    {
                        intValue = 0;
                    }
                    // 100の位へ処理
                    intValue = (intValue / 100) * 100;
                    // min,maxチェック
                    intValue = Math.Max(100, Math.Min(intValue, 2500));
                    // 画面上の値が変化したかチェック
                    if (strValue != intValue.ToString())
                    {
                        // 値を整形して反映
                        this.edtHoldSwapTapTime.SetText(intValue.ToString());
                    }
                    // The whole text is selected after applying, so the next typed digits replace
                    // the value.
                    this.edtHoldSwapTapTime.SelectAll();
                    //Check differance
                    if (entry.HoldSwapTapTime[apcIndex] != intValue)
                    {
                        //Update
                        entry.HoldSwapTapTime[apcIndex] = intValue;

                        //Update device
                        entry.R3_ApplyApcLevel();

                        //Save enable
                        MainWindow owner = System.Windows.Application.Current.MainWindow as MainWindow;
                        if (owner != null)
                        {
                            owner.SetDeviceSettingsChanged(true);
                        }
                    }
                }
            }
        }

        //
        // ControlPanelに変更された通知をだして　D71を書き込み
        //
        private void HoldSwapTextChanged(object sender, TextChangedEventArgs e)
        {
            // Applies as soon as four characters have been typed, for example "1500". Shorter
            // entries such as "800" wait for Enter or for the box to lose focus.
            if (this.edtHoldSwapTapTime.GetText().Length >= 4)
            {
                this.ApplyHoldSwapText();
            }
        }

        //
        // ControlPanelに変更された通知をだして　D71を書き込み
        //
        private void HoldSwapPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Enter applies the current text right away, whatever its length.
            if (e.Key == Key.Return)
            {
                this.ApplyHoldSwapText();
            }
        }
        /// <summary>
        /// Removes the unit when editing starts, so the box holds only digits while the user types.
        /// </summary>
        private void editHoldSwap_GotFocus(object sender, RoutedEventArgs e)
        {
            string tempStr = edtHoldSwapTapTime.GetText();
            edtHoldSwapTapTime.SetText2(tempStr.Replace("ms", ""));
        }

        /// <summary>
        /// Public hook for selecting a scene from outside. It sets the selector and then runs the
        /// same handler as a user click, with null event args, which the selector branch does not
        /// read.
        /// </summary>
        public void Apply_Senen(int iScene) {
            this.apcModeSwitch.SetSelectItem(iScene);
            Switch_SelectChanged(this.apcModeSwitch, null);
        }

        /// <summary>
        /// Only devices whose generation is exactly GX1P are changed. It reads which scene is
        /// currently selected, loads the scene parameter table, sets that scene's SceneAPC to index
        /// and writes the table back. For example, with scene 2 active and index 1,
        /// Param[2].SceneAPC becomes 1.
        /// </summary>
        public void Send_Scene(int index) {
            KeyboardEntryR3 entry = AppParam.Device as KeyboardEntryR3;
            if (entry != null && entry.keyboardGx1Generation == KeyboardEntryR3.R3_KeyboardGx1Generation.GX1P) {
                int sceneId;
                entry.GX1_GetSceneSelect(out sceneId);

                KeyboardEntryR3.GX1_SceneParam param;
                entry.GX1_GetSceneParam(out param);
                param.Param[sceneId].SceneAPC = index;
                entry.GX1_SetSceneParam(param);
            }
        }
    }
}
