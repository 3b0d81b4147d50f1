/*
 * Builds the mouse button-assignment panel from the connected MouseEntry. It lays out one menu per
 * physical button, fills tables that map menu header text to one-byte function ids and menu item
 * names to button numbers, and removes the 0x0B and 0x2C entries of buttons 3 to 6 when the device
 * lacks custom-key support. A menu click climbs from the clicked item to its button, turns the
 * header text back into an id and sends it to the device; the 0x2C id first opens the custom-key
 * dialog. After each successful write, UpdateButtonMenus re-reads the whole device state and
 * redraws headers, tooltips and font sizes. InitDialogItem must run before UpdateButtonMenus and
 * the click handlers, because they read the tables it builds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace GalvaVo.FunctionPanel
{
    /// <summary>
    /// FunctionMButtonSetting.xaml の相互作用ロジック
    /// </summary>
    public partial class FunctionMButtonSetting : UserControl
    {
        /// <summary>
        /// Maps each localized function label to its one-byte function id. GetMenuItemID reads it
        /// from text to id and UpdateButtonMenus from id to text, so each label and each id should
        /// appear once. Stays null when no MouseEntry is present.
        /// </summary>
        private Dictionary<String, byte> ButtonSettingList = null;

        /* ボタン番号取得リスト */
        private Dictionary<String, AppParam.ButtonNo> ButtonNoList = null;

        /* カスタムキーを含むボタン面、ボタン単体のメニューアイテム */
        List<MenuItem> CustomButtonMenuItemList = null;

        /* ボタン単体のメニュー */
        List<Menu> CustomButtonMenuList = null;

        /* ボタン面、ボタン単体コンボの更新制御フラグ */
        Boolean updateFlg = false;

        /// <summary>
        /// The caller's DeviceSettingsChanged value is pushed before initialization and restored
        /// after UpdateButtonMenus, so building the panel does not leave that state altered.
        /// InitDialogItem runs first because UpdateButtonMenus reads the tables and menu lists it
        /// creates.
        /// </summary>
        public FunctionMButtonSetting()
        {
            InitializeComponent();

            /* 初期化メソッド内で使用する、デバイスの変更通知制御に使用 */
            AppParam.DeviceSettingsChangedStack.Push(AppParam.DeviceSettingsChanged);
            InitDialogItem();

            // The cast assumes the application's main window is a MainWindow. It is used here to
            // clear the device view and to restore the settings-changed state.
            MainWindow Window = (MainWindow)(Application.Current.MainWindow);

            // デバイスの描画エリアのDictionaryをクリア。
            Window.device_view.ExecluteCallClear();

            /* 初期化後コンボ更新メソッドを呼出し、現在のデバイス設定状態をＧＵＩ上に反映する */
            UpdateButtonMenus();

            /* 呼出し元のデバイスの変更通知設定状態を設定 */
            Window.SetDeviceSettingsChanged(AppParam.DeviceSettingsChangedStack.Pop());

        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        //---------------------------------------------

        private void InitDialogItem()
        {
            // Without a MouseEntry the tables below stay null; UpdateButtonMenus and SetItemSelect
            // make the same check and return early.
            if (AppParam.Device == null) return;
            if (!(AppParam.Device is MouseEntry)) return;

            MouseEntry mouse = (MouseEntry)AppParam.Device;

            //
            // ボタンの配置
            //
            for (int i = 0; i < mouse.ButtonList.Count(); i++)
            {
                // Each device button entry places its menu grid and sets its label alignment by
                // name. Entries named other than Button1 to Button6 are ignored, and buttons with
                // no entry keep their XAML layout.
                if (mouse.ButtonList[i].Name == "Button1")
                {
                    grid_functionMenu_button1.Margin = mouse.ButtonList[i].Margin;
                    menulabel_button1.HorizontalContentAlignment = mouse.ButtonList[i].Align;
                }
                else if (mouse.ButtonList[i].Name == "Button2")
                {
                    grid_functionMenu_button2.Margin = mouse.ButtonList[i].Margin;
                    menulabel_button2.HorizontalContentAlignment = mouse.ButtonList[i].Align;
                }
                else if (mouse.ButtonList[i].Name == "Button3")
                {
                    grid_functionMenu_button3.Margin = mouse.ButtonList[i].Margin;
                    menulabel_button3.HorizontalContentAlignment = mouse.ButtonList[i].Align;
                }
                else if (mouse.ButtonList[i].Name == "Button4")
                {
                    grid_functionMenu_button4.Margin = mouse.ButtonList[i].Margin;
                    menulabel_button4.HorizontalContentAlignment = mouse.ButtonList[i].Align;
                }
                else if (mouse.ButtonList[i].Name == "Button5")
                {
                    grid_functionMenu_button5.Margin = mouse.ButtonList[i].Margin;
                    menulabel_button5.HorizontalContentAlignment = mouse.ButtonList[i].Align;
                }
                else if (mouse.ButtonList[i].Name == "Button6")
                {
                    grid_functionMenu_button6.Margin = mouse.ButtonList[i].Margin;
                    menulabel_button6.HorizontalContentAlignment = mouse.ButtonList[i].Align;
                }
            }

            //
            // ボタンのMCode設定
            //
            this.ButtonSettingList = new Dictionary<string, byte>();

            // Keys are the localized texts shown as menu headers, so a header must equal one of
            // these strings exactly for GetMenuItemID to find its id. Add throws if two resources
            // hold the same text.
            ButtonSettingList.Add(GalvaVo.Properties.Resources.MCode0x01, 0x01);
            ButtonSettingList.Add(GalvaVo.Properties.Resources.MCode0x02, 0x02);
            ButtonSettingList.Add(GalvaVo.Properties.Resources.MCode0x03, 0x03);
            ButtonSettingList.Add(GalvaVo.Properties.Resources.MCode0x04, 0x04);
            ButtonSettingList.Add(GalvaVo.Properties.Resources.MCode0x05, 0x05);
            ButtonSettingList.Add(GalvaVo.Properties.Resources.MCode0x06, 0x06);
            ButtonSettingList.Add(GalvaVo.Properties.Resources.MCode0x07, 0x07);
            ButtonSettingList.Add(GalvaVo.Properties.Resources.MCode0x08, 0x08);
            ButtonSettingList.Add(GalvaVo.Properties.Resources.MCode0x09, 0x09);
            ButtonSettingList.Add(GalvaVo.Properties.Resources.MCode0x0A, 0x0A);
            ButtonSettingList.Add(GalvaVo.Properties.Resources.MCode0x0B, 0x0B);

            ButtonSettingList.Add(GalvaVo.Properties.Resources.MCode0x11, 0x11);
            ButtonSettingList.Add(GalvaVo.Properties.Resources.MCode0x12, 0x12);
            ButtonSettingList.Add(GalvaVo.Properties.Resources.MCode0x13, 0x13);
            ButtonSettingList.Add(GalvaVo.Properties.Resources.MCode0x14, 0x14);
            ButtonSettingList.Add(GalvaVo.Properties.Resources.MCode0x15, 0x15);
            ButtonSettingList.Add(GalvaVo.Properties.Resources.MCode0x16, 0x16);
            ButtonSettingList.Add(GalvaVo.Properties.Resources.MCode0x17, 0x17);

            ButtonSettingList.Add(GalvaVo.Properties.Resources.MCode0x21, 0x21);
            ButtonSettingList.Add(GalvaVo.Properties.Resources.MCode0x22, 0x22);
            ButtonSettingList.Add(GalvaVo.Properties.Resources.MCode0x23, 0x23);
            ButtonSettingList.Add(GalvaVo.Properties.Resources.MCode0x24, 0x24);
            ButtonSettingList.Add(GalvaVo.Properties.Resources.MCode0x25, 0x25);
            ButtonSettingList.Add(GalvaVo.Properties.Resources.MCode0x26, 0x26);
            ButtonSettingList.Add(GalvaVo.Properties.Resources.MCode0x27, 0x27);
            ButtonSettingList.Add(GalvaVo.Properties.Resources.MCode0x28, 0x28);
            ButtonSettingList.Add(GalvaVo.Properties.Resources.MCode0x29, 0x29);
            ButtonSettingList.Add(GalvaVo.Properties.Resources.MCode0x2A, 0x2A);
            ButtonSettingList.Add(GalvaVo.Properties.Resources.MCode0x2B, 0x2B);
            ButtonSettingList.Add(GalvaVo.Properties.Resources.MCode0x2C, 0x2C);

            ButtonSettingList.Add(GalvaVo.Properties.Resources.MCode0x31, 0x31);
            ButtonSettingList.Add(GalvaVo.Properties.Resources.MCode0x32, 0x32);
            ButtonSettingList.Add(GalvaVo.Properties.Resources.MCode0x33, 0x33);
            ButtonSettingList.Add(GalvaVo.Properties.Resources.MCode0x34, 0x34);
            ButtonSettingList.Add(GalvaVo.Properties.Resources.MCode0x35, 0x35);
            ButtonSettingList.Add(GalvaVo.Properties.Resources.MCode0x36, 0x36);
            ButtonSettingList.Add(GalvaVo.Properties.Resources.MCode0x37, 0x37);
            ButtonSettingList.Add(GalvaVo.Properties.Resources.MCode0x38, 0x38);

            // Only the displayed labels for ids 0x39 to 0x3B depend on the keyboard layout; the
            // ids themselves stay the same for JIS and US.
            if (AppUtil.IsJisKeyboardLayout())
            {
                ButtonSettingList.Add(GalvaVo.Properties.Resources.MCode0x39_JIS, 0x39);
                ButtonSettingList.Add(GalvaVo.Properties.Resources.MCode0x3A_JIS, 0x3A);
                ButtonSettingList.Add(GalvaVo.Properties.Resources.MCode0x3B_JIS, 0x3B);
            }
            else
            {
                ButtonSettingList.Add(GalvaVo.Properties.Resources.MCode0x39_US, 0x39);
                ButtonSettingList.Add(GalvaVo.Properties.Resources.MCode0x3A_US, 0x3A);
                ButtonSettingList.Add(GalvaVo.Properties.Resources.MCode0x3B_US, 0x3B);
            }

            
            // Keyed by x:Name rather than header text. The function-face item and the
            // single-button item for the same button both map to one ButtonNo, which
            // GetMenuButtonNo finds by walking up from a clicked item.
            ButtonNoList = new Dictionary<string, AppParam.ButtonNo>();
            // ボタン面
            ButtonNoList.Add(functonMenuItem_button1.Name, AppParam.ButtonNo.Button1);
            ButtonNoList.Add(functonMenuItem_button2.Name, AppParam.ButtonNo.Button2);
            ButtonNoList.Add(functonMenuItem_button3.Name, AppParam.ButtonNo.Button3);
            ButtonNoList.Add(functonMenuItem_button4.Name, AppParam.ButtonNo.Button4);
            ButtonNoList.Add(functonMenuItem_button5.Name, AppParam.ButtonNo.Button5);
            ButtonNoList.Add(functonMenuItem_button6.Name, AppParam.ButtonNo.Button6);
            // ボタン単体
            ButtonNoList.Add(menuItem_button1.Name, AppParam.ButtonNo.Button1);
            ButtonNoList.Add(menuItem_button2.Name, AppParam.ButtonNo.Button2);
            ButtonNoList.Add(menuItem_button3.Name, AppParam.ButtonNo.Button3);
            ButtonNoList.Add(menuItem_button4.Name, AppParam.ButtonNo.Button4);
            ButtonNoList.Add(menuItem_button5.Name, AppParam.ButtonNo.Button5);
            ButtonNoList.Add(menuItem_button6.Name, AppParam.ButtonNo.Button6);

            /* カスタムキーを含む、ボタン面、ボタン単体のメニューアイテム */
            this.CustomButtonMenuItemList = new List<MenuItem>();
            // Indexes 0 to 3 of this list and of CustomButtonMenuList correspond to Button3 to
            // Button6 and to mouse.CustomKeyList entries 0 to 3. UpdateButtonMenus relies on this
            // when it indexes all three with the same i.
            CustomButtonMenuItemList.Add(menuItem_button3);
            CustomButtonMenuItemList.Add(menuItem_button4);
            CustomButtonMenuItemList.Add(menuItem_button5);
            CustomButtonMenuItemList.Add(menuItem_button6);
            /* カスタムキーの各ボタンに対する関係: ボタン単体のメニュー */
            this.CustomButtonMenuList = new List<Menu>();
            CustomButtonMenuList.Add(functonMenu_button3);
            CustomButtonMenuList.Add(functonMenu_button4);
            CustomButtonMenuList.Add(functonMenu_button5);
            CustomButtonMenuList.Add(functonMenu_button6);

            /*  カスタムキーのメニュー初期化処理呼出し  */
            InitCustomKeyItemOnMenu();

        }

        /// <summary>
        /// カスタムキーのメニュー初期化処理
        /// </summary>
        private Boolean InitCustomKeyItemOnMenu()
        {
            /*  削除対象のカスタムメニューリスト    */
            List<MenuItem> CustomMenuItemList = new List<MenuItem>() {
                functonMenuItem_button3_MCode0x0B, functonMenuItem_button4_MCode0x0B, functonMenuItem_button5_MCode0x0B, functonMenuItem_button6_MCode0x0B,
                functonMenuItem_button3_MCode0x2C, functonMenuItem_button4_MCode0x2C, functonMenuItem_button5_MCode0x2C, functonMenuItem_button6_MCode0x2C,
                menuItem_button3_MCode0x0B, menuItem_button4_MCode0x0B, menuItem_button5_MCode0x0B, menuItem_button6_MCode0x0B,
                menuItem_button3_MCode0x2C, menuItem_button4_MCode0x2C, menuItem_button5_MCode0x2C, menuItem_button6_MCode0x2C,
            };

            /*  デバイスが有効であるかチェック */
            if (AppParam.Device == null
            || !(AppParam.Device is MouseEntry))
            {
                // Returns false without removing anything when there is no MouseEntry.
                return false;
            }

            MouseEntry mouse = (MouseEntry)AppParam.Device;

            /*  現在制御中のデバイスが対話型カスタムキー設定を対応しているかチェック */
            Boolean isSupportCustomKeySetting = mouse.IsSupportedCustomKeySetting;

            // On devices without interactive custom-key support, the 0x0B and 0x2C items are
            // detached from both the function-face and single-button menus of buttons 3 to 6, so
            // those ids cannot be chosen there.
            if (!isSupportCustomKeySetting)
            {
                /*  カスタムメニュー項目の削除処理 */
                foreach (MenuItem customMenuItem in CustomMenuItemList)
                {
                    // Each listed item's Parent is cast to MenuItem, so these items must be nested
                    // inside a MenuItem in the XAML.
                    MenuItem parentMenuItem = (MenuItem)customMenuItem.Parent;
                    if (parentMenuItem.Items.Contains(customMenuItem))
                    {
                        parentMenuItem.Items.Remove(customMenuItem);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Turns the clicked item's header text into a function id and reports whether one was
        /// found. itemId stays 0 and the result is false for an unknown header or when there is no
        /// MouseEntry.
        /// </summary>
        private Boolean GetMenuItemID(object sender, out byte itemId)
        {
            Boolean retFlg = false;

            itemId = 0;

            if (AppParam.Device == null
            || !(AppParam.Device is MouseEntry))
            {
                return retFlg;
            }

            MouseEntry mouse = (MouseEntry)AppParam.Device;

            //
            // メニューアイテムのタグとIDと対応させる
            //
            string str = ((MenuItem)sender).Header.ToString();

            // The two switch headers bypass ButtonSettingList. Their id comes from the check state
            // of menuItem_button1_sub: 0x00 when checked and 0x01 otherwise. UpdateButtonMenus
            // sets that state from whether Button1's stored setting is 0x02.
            if (str.Equals(GalvaVo.Properties.Resources.SwichToButton1) || str.Equals(GalvaVo.Properties.Resources.SwichToButton2))
            {
                if (menuItem_button1_sub.IsChecked)
                {
                    // ID 0x00
                    itemId = 0x00;
                    retFlg = true;
                }
                else
                {
                    // ID 0x01
                    itemId = 0x01;
                    retFlg = true;
                }
            }
            else
            {
                // A linear reverse lookup of the header text. With unique labels at most one entry
                // matches, and break stops at it.
                foreach (KeyValuePair<String, Byte> buttonSetting in this.ButtonSettingList)
                {
                    if (str.Equals(buttonSetting.Key))
                    {
                        itemId = buttonSetting.Value;
                        retFlg = true;
                        break;
                    }
                }
            }
            return retFlg;
        }

        //
        // ボタン割り当て設定
        //
        private void CustomKeyCodeListToCustomKeySetting(List<Key> inCustomKeyList, out Byte outKeyModifier, out Byte outKeyCode)
        {
            // Each modifier key's value is added into outKeyModifier, which
            // CustomKeySettingToCustomKeyCodeList later reads back as bit flags. A non-modifier
            // key sets outKeyCode, and a later nonzero code replaces an earlier one, so only one
            // ordinary key survives. Example: modifier keys M1 and M2 followed by ordinary keys K1
            // and K2 with nonzero codes yield M1's value plus M2's value and K2's code.
            outKeyModifier = 0x00;
            outKeyCode = 0x00;

            foreach (Key key in inCustomKeyList)
            {
                if (AppParam.ModifierDict.ContainsKey(key))
                {
                    outKeyModifier += (byte)AppParam.ModifierDict[key];
                }
                else
                {
                    Byte keyCode = 0;

                    if (AppUtil.IsJisKeyboardLayout())
                    {
                        // The Dictionary indexer throws KeyNotFoundException for a key missing
                        // from the active layout's table. The list must therefore contain only
                        // keys from ModifierDict or from that table.
                        keyCode = (byte)AppParam.KeyCodeDict[key];
                    }
                    else
                    {
                        keyCode = (byte)AppParam.KeyCodeUsDict[key];
                    }

                    if (keyCode > 0)
                    {
                        outKeyCode = keyCode;
                    }
                }
            }
        }

        private void CustomKeySettingToCustomKeyCodeList(Byte inKeyModifier, Byte inKeyCode, out List<Key> outCustomKeyList)
        {
            // Modifier keys come first, in ModifierDict's enumeration order, for every entry whose
            // bits overlap inKeyModifier. At most one ordinary key follows: the first entry of the
            // layout's table whose code equals inKeyCode. A key code of 0 adds no ordinary key, so
            // modifier 0 with code 0 gives an empty list.
            outCustomKeyList = new List<Key>();

            foreach (KeyValuePair<Key, AppParam.CustomKeyModifier> modifier in AppParam.ModifierDict)
            {
                if ((inKeyModifier & (byte)modifier.Value) > 0)
                {
                    outCustomKeyList.Add(modifier.Key);
                }
            }

            Dictionary<Key, AppParam.CustomKeyCode> CustomKeyCodeDict;
            // The layout test must match the one used when encoding, or a code could decode to a
            // different key.
            if (AppUtil.IsJisKeyboardLayout())
            {
                CustomKeyCodeDict = AppParam.KeyCodeDict;
            }
            else
            {
                CustomKeyCodeDict = AppParam.KeyCodeUsDict;
            }
            foreach (KeyValuePair<Key, AppParam.CustomKeyCode> keyCode in CustomKeyCodeDict)
            {
                if (inKeyCode > 0 && inKeyCode == (byte)keyCode.Value)
                {
                    outCustomKeyList.Add(keyCode.Key);
                    break;
                }
            }
        }


        /// <summary>
        /// Writes one button assignment to the device and, on success, refreshes the menus and
        /// marks the settings as changed; a device error reports the device as disconnected.
        /// Nothing is written or refreshed when the id already matches the stored setting or when
        /// the custom-key dialog is cancelled.
        /// </summary>
        private void SetItemSelect(AppParam.ButtonNo buttonNo, byte id, Boolean fCommand)
        {
            if (AppParam.Device == null
            || !(AppParam.Device is MouseEntry))
            {
                return;
            }

            MouseEntry mouse = (MouseEntry)AppParam.Device;

            MainWindow Window = (MainWindow)(Application.Current.MainWindow);
            AppParam.AppError err = AppParam.AppError.NoError;

            if ((buttonNo == AppParam.ButtonNo.Button1)
            || (buttonNo == AppParam.ButtonNo.Button2))
            {
                // Buttons 1 and 2 share one setting, sent through CMD_SetBtn12Setting with the
                // 0x00 or 0x01 id that GetMenuItemID chose.
                err = mouse.CMD_SetBtn12Setting(id);
            }
            else
            {
                // Map button no to index to customKeyList
                int listIndex = ((int)buttonNo) - 2;
                // Map button no to index to buttonSetting
                int iSetting = (int)buttonNo;

                /*  カスタムキー設定の場合 */
                if (id == 0x2C)
                {
                    // listIndex is buttonNo minus 2, so Button3 reads CustomKeyList[0]. This
                    // matches UpdateButtonMenus, which stores Button3's custom key at index 0 and
                    // reads Button3's setting from ButtonSettingList[i + 2] with i = 0.
                    UserMProfileFile.CustomKeyEntry curCustomKey = mouse.CustomKeyList[listIndex];

                    // The dialog opens preloaded with the button's current keys, decoded from the
                    // stored modifier and key code, and is owned by this control's window.
                    DialogCustomKeySetting dlg = new DialogCustomKeySetting();
                    dlg.Owner = System.Windows.Window.GetWindow(this);

                    List<Key> InCustomKeyCodeList;
                    CustomKeySettingToCustomKeyCodeList(curCustomKey.Modifier, curCustomKey.KeyCode, out InCustomKeyCodeList);

                    dlg.CustomKeyCodeList = InCustomKeyCodeList;

                    AppUtil.DialogLocate(Window, dlg);

                    // The main window is masked only while the modal dialog is open, because
                    // ShowDialog blocks until the dialog closes.
                    Window.SetDialogMask(true);
                    Boolean dlg_ret = (Boolean)dlg.ShowDialog();
                    Window.SetDialogMask(false);

                    if (dlg_ret == true)
                    {
                        Byte customKeyModifier = 0;
                        Byte customKeyCode = 0;

                        List<Key> newCustomKeyCodeList = dlg.CustomKeyCodeList;
                        // Runs only after OK: the edited key list is encoded back into one
                        // modifier byte and one key code before being sent.
                        CustomKeyCodeListToCustomKeySetting(newCustomKeyCodeList, out customKeyModifier, out customKeyCode);

                        err = mouse.CMD_SetCustomKeysSetting((int)buttonNo, customKeyModifier, customKeyCode);
                        if (err == AppParam.AppError.NoError)
                        {
                            // すでにキー割り当てが有効になっていないと失敗するのでその対策

                            if (!(mouse.ButtonSettingList[iSetting] == id))
                            {
                                // The function id is written after the key data. It is skipped
                                // when the button already holds 0x2C, so editing the keys of a
                                // button already set to custom key sends only the key data.
                                err = mouse.CMD_SetBtnFuncSetting((int)buttonNo, id);
                            }
                        }
                        else
                        {
                            // A failed key write returns here, so neither the menu refresh nor
                            // SetConnectedDeviceError below runs.
                            return;
                        }
                    }
                    else
                    {
                        return;
                    }
                }
                else
                {
                    // Comparing with the cached setting avoids a device write when the chosen
                    // function is already assigned. UpdateButtonMenus fills that cache from the
                    // device.
                    if (!(mouse.ButtonSettingList[iSetting] == id))
                    {
                        err = mouse.CMD_SetBtnFuncSetting((int)buttonNo, id);
                    }
                    else
                    {
                        return;
                    }
                }

            }

            // Instead of patching the menus locally, a successful write triggers a refresh that
            // re-reads every setting from the device.
            if (err == AppParam.AppError.NoError)
            {
                UpdateButtonMenus();
                Window.SetDeviceSettingsChanged(true);
            }
            else
            {
                // デバイスアクセスに失敗した場合、デバイス未接続とみなす。
                Window.SetConnectedDeviceError();
            }
        }

        /// <summary>
        /// Resolves a clicked item to its button by name, climbing through parent MenuItems until
        /// it finds a name listed in ButtonNoList. It returns None when the chain reaches a parent
        /// that is not a MenuItem. A leaf item with no listed name therefore takes the button of
        /// its nearest listed ancestor.
        /// </summary>
        private AppParam.ButtonNo GetMenuButtonNo(MenuItem item)
        {
            AppParam.ButtonNo retButtonNo = AppParam.ButtonNo.None;

            Boolean getButtonNo = false;
            foreach (KeyValuePair<String, AppParam.ButtonNo> buttonNo in ButtonNoList)
            {
                if (buttonNo.Key == item.Name)
                {
                    retButtonNo = buttonNo.Value;
                    getButtonNo = true;
                    break;
                }
            }
            if (!getButtonNo)
            {
                if (item.Parent != null && item.Parent is MenuItem)
                {
                    retButtonNo = GetMenuButtonNo((MenuItem)item.Parent);
                }
            }
            return retButtonNo;
        }
        
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (!(sender is MenuItem)) return;

            //
            // メニューアイテムのタグとIDと対応させる
            //

            AppParam.ButtonNo buttonNo = GetMenuButtonNo((MenuItem)sender);

            // Clicks that resolve to no button, or whose header is not a known label, are ignored
            // without touching the device.
            if (buttonNo != AppParam.ButtonNo.None)
            {
                byte id;
                Boolean ret = GetMenuItemID(sender, out id);
                if (ret)
                {
                    SetItemSelect(buttonNo, id, true);
                }
            }
        }

        /**************************************************ｗメニューフォントの調整**************************************************/
        private void AdjustMenuFontSize(MenuItem item)
        {
            // 指定したボタン単位のメニュー項目の横幅が指定した値以上の場合はフォントサイズを縮小させる
            double itemWidth = AppUtil.GetTextDisplayAreaSize(
                item.Header.ToString(),
                System.Threading.Thread.CurrentThread.CurrentCulture, item, 12);

            // The width is measured at 12 pt. Headers narrower than 130 keep 12 pt and wider ones
            // drop to 10 pt; for example, a width of 140 gives 10.
            if (itemWidth < 130) item.FontSize = 12;
            else item.FontSize = 10;
        }
        /**************************************************ｘメニューフォントの調整**************************************************/

        /**************************************************ｗButtonCombo更新処理**************************************************/
        /// <summary>
        /// ボタン割り当て設定のボタン面、ボタン単位が入ったコンテナを更新
        /// </summary>
        private void UpdateButtonMenus()
        {
            if (AppParam.Device == null
            || !(AppParam.Device is MouseEntry) )
            {
                return;
            }

            MouseEntry mouse = (MouseEntry)AppParam.Device;

            /*  更新フラグが立っている場合は、処理が呼出し禁止となるため、処理を抜ける   */
            if (this.updateFlg)
            {
                // updateFlg blocks re-entry while a refresh is in progress. It is cleared at the
                // end even when the device read fails.
                return;
            }
            this.updateFlg = true;

            ObrarixMouse.RmSettings settings = new ObrarixMouse.RmSettings();
            // All device settings are read in one call; custom-key fields are requested only when
            // the device supports them.
            AppParam.AppError err = mouse.CMD_GetMouseSettings(out settings, mouse.IsSupportedCustomKeySetting);

            // On a read error nothing is updated, the menus keep their previous text, and no error
            // is reported from here.
            if (err == AppParam.AppError.NoError)
            {
                // The MouseEntry caches are overwritten from the device, including LED, DPI and
                // report settings this method does not show. SetItemSelect's comparisons and later
                // refreshes then use the device's actual state.
                mouse.ButtonSettingList[(int)AppParam.ButtonNo.Button1] = settings.Button1Setting;
                mouse.ButtonSettingList[(int)AppParam.ButtonNo.Button2] = settings.Button2Setting;
                mouse.ButtonSettingList[(int)AppParam.ButtonNo.Button3] = settings.Button3Setting;
                mouse.ButtonSettingList[(int)AppParam.ButtonNo.Button4] = settings.Button4Setting;
                mouse.ButtonSettingList[(int)AppParam.ButtonNo.Button5] = settings.Button5Setting;
                mouse.ButtonSettingList[(int)AppParam.ButtonNo.Button6] = settings.Button6Setting;

                mouse.Color = (AppParam.LedColor)settings.LedColor;
                mouse.Luminance = (AppParam.eLuminance)settings.LedLuminance;
                mouse.IndicatorEnable = settings.LedIndiIndicator;
                mouse.LogoEnable = settings.LedLogo;

                mouse.dpiSettingEnable[0] = settings.IsSetting1Enabled;
                mouse.dpiSettingValue[0] = settings.DpiSetting1;
                mouse.dpiSettingEnable[1] = settings.IsSetting2Enabled;
                mouse.dpiSettingValue[1] = settings.DpiSetting2;
                mouse.dpiSettingEnable[2] = settings.IsSetting3Enabled;
                mouse.dpiSettingValue[2] = settings.DpiSetting3;
                mouse.dpiSettingEnable[3] = settings.IsSetting4Enabled;
                mouse.dpiSettingValue[3] = settings.DpiSetting4;
                mouse.DpiSelected = (AppParam.DpiSettingNo)settings.SelectedSetting;
                mouse.LiftOffDistance = (AppParam.LoD)settings.LiftOffDistance;
                mouse.ReportDiscriptor = (AppParam.ReportDiscriptor)settings.ReportDiscriptor;

                // Custom key slots 0 to 3 are bound to Button3 to Button6, the order that
                // SetItemSelect's listIndex and the loop below assume.
                mouse.CustomKeyList[0].Code = AppParam.ButtonNo.Button3;
                mouse.CustomKeyList[0].Modifier = settings.Button3CustomKeyModifier;
                mouse.CustomKeyList[0].KeyCode = settings.Button3CustomKeyCode;

                mouse.CustomKeyList[1].Code = AppParam.ButtonNo.Button4;
                mouse.CustomKeyList[1].Modifier = settings.Button4CustomKeyModifier;
                mouse.CustomKeyList[1].KeyCode = settings.Button4CustomKeyCode;

                mouse.CustomKeyList[2].Code = AppParam.ButtonNo.Button5;
                mouse.CustomKeyList[2].Modifier = settings.Button5CustomKeyModifier;
                mouse.CustomKeyList[2].KeyCode = settings.Button5CustomKeyCode;

                mouse.CustomKeyList[3].Code = AppParam.ButtonNo.Button6;
                mouse.CustomKeyList[3].Modifier = settings.Button6CustomKeyModifier;
                mouse.CustomKeyList[3].KeyCode = settings.Button6CustomKeyCode;

                // A Button1 setting of 0x02 checks all four switch sub-items and exchanges the
                // labels of the two single-button headers. Any other value unchecks them and shows
                // the labels in 0x01, 0x02 order.
                if (mouse.ButtonSettingList[(int)AppParam.ButtonNo.Button1] == 0x02)
                {
                    menuItem_button1_sub.IsChecked = true;
                    menuItem_button2_sub.IsChecked = true;
                    functonMenuItem_button1_sub.IsChecked = true;
                    functonMenuItem_button2_sub.IsChecked = true;

                    menuItem_button1.Header = GalvaVo.Properties.Resources.MCode0x02;
                    menuItem_button2.Header = GalvaVo.Properties.Resources.MCode0x01;
                }
                else
                {
                    menuItem_button1_sub.IsChecked = false;
                    menuItem_button2_sub.IsChecked = false;
                    functonMenuItem_button1_sub.IsChecked = false;
                    functonMenuItem_button2_sub.IsChecked = false;

                    menuItem_button1.Header = GalvaVo.Properties.Resources.MCode0x01;
                    menuItem_button2.Header = GalvaVo.Properties.Resources.MCode0x02;
                }

                //
                // ボタン3～ボタン6設定
                //
                for (int i = 0; i <= (int)(AppParam.ButtonNo.Button6 - AppParam.ButtonNo.Button3); i++)
                {
                    // For Button3 to Button6 (i from 0 to 3, read from ButtonSettingList[i + 2]),
                    // the first label whose id equals the stored setting becomes the header. A
                    // stored id with no matching label leaves the header as it was.
                    foreach (KeyValuePair<string, byte> buttonSetting in this.ButtonSettingList)
                    {
                        if (mouse.ButtonSettingList[i + 2] == buttonSetting.Value)
                        {
                            /* カスタムキー以外の場合: カスタムキーの場合はボタン面の場合・ボタン単体の場合でッ表示を分ける処理を追加する。　*/
                            List<String> keyTextList = new List<String>();
                            keyTextList.Add(buttonSetting.Key);

                            // The tooltip is cleared first, so a button that no longer holds the
                            // custom key loses its old key tooltip.
                            CustomButtonMenuList[i].ToolTip = null;

                            // For a custom key the header is built from four parts: label, "(",
                            // key text and ")". AdjustCustomKeyTitle requires exactly this shape.
                            if (buttonSetting.Value == 0x2C)
                            {
                                /*  カスタムキーの場合  */
                                keyTextList.Add("(");
                                keyTextList.Add(GetCustomKeyTextForButton(mouse.CustomKeyList[i].Modifier, mouse.CustomKeyList[i].KeyCode));
                                keyTextList.Add(")");

                                if (keyTextList.Count >= 3)
                                {
                                    // The tooltip is attached to the button's Menu rather than its
                                    // item. It shows the full key text even when the header gets
                                    // shortened, and it opens at the mouse pointer, offset 15
                                    // units down.
                                    ToolTip keyToolTip = new ToolTip();
                                    keyToolTip.Style = (Style)this.Resources["CustomKeyToolTip"];

                                    keyToolTip.Content = String.Join("", new string[] {
                                    keyTextList[2]
                                    });

                                    keyToolTip.Visibility = Visibility.Visible;
                                    keyToolTip.Placement = System.Windows.Controls.Primitives.PlacementMode.MousePoint;
                                    keyToolTip.HorizontalOffset = 0;
                                    keyToolTip.VerticalOffset = 15;
                                    CustomButtonMenuList[i].ToolTip = keyToolTip;
                                    // The opening handler keeps the tooltip from showing while the
                                    // pointer is outside the Menu's bounds.
                                    CustomButtonMenuList[i].ToolTipOpening += new ToolTipEventHandler(MenuItem_ToolTipOpening);
                                }

                                // Shortening is measured at 10 pt against a limit of 130, the same
                                // width limit AdjustMenuFontSize applies at 12 pt.
                                AdjustCustomKeyTitle(ref keyTextList, 130, CustomButtonMenuItemList[i]);
                            }

                            // The parts are joined without separators, giving for example the
                            // label, "(", the shortened key text and "…)".
                            CustomButtonMenuItemList[i].Header = String.Join("", keyTextList);
                            break;
                        }
                    }
                }

                // メニュー内のフォントの調整を実施
                AdjustMenuFontSize(menuItem_button1);
                AdjustMenuFontSize(menuItem_button2);
                AdjustMenuFontSize(menuItem_button3);
                AdjustMenuFontSize(menuItem_button4);
                AdjustMenuFontSize(menuItem_button5);
                AdjustMenuFontSize(menuItem_button6);
            }

            this.updateFlg = false;
        }

        /// <summary>
        /// Decodes the stored modifier and key code into keys, the same decoding the dialog
        /// receives, and lets AppUtil.ShowCustomText turn them into display text.
        /// </summary>
        private string GetCustomKeyTextForButton(Byte inModifier, Byte inKeyCode)
        {
            List<Key> CustomKeyCodeList;
            CustomKeySettingToCustomKeyCodeList(inModifier, inKeyCode, out CustomKeyCodeList);
            string titleName = AppUtil.ShowCustomText(CustomKeyCodeList);
            return titleName;
        }

        private Boolean AdjustCustomKeyTitle( ref List<string> refList, double inWidth, MenuItem inItem)
        {
            // Works only on the four-part list built in UpdateButtonMenus; any other shape is left
            // untouched and false is returned.
            if (refList.Count != 4) return false;
            Boolean DotFlag = false;
            
            string str_title = "";
            string str_customText = refList[2];
            double titleLength = 0;
            
            // Each pass measures label, "(", the current key text and the closing part at 10 pt,
            // and stops at the first result narrower than inWidth, storing that key text in
            // refList[2]. The first pass that is too wide turns the closing part into "…)". Every
            // pass that is too wide drops the last character. Example: if key text "ABCD" is too
            // wide, the next passes try "ABC", then "AB", both with "…)"; if "AB" fits, refList[2]
            // becomes "AB".
            for (int j = str_customText.Length; j >= 0; j--)
            {
                // 利用可能領域を構築
                str_title = refList[0] + refList[1] + str_customText + refList[3];

                // 領域を構築
                titleLength = AppUtil.GetTextDisplayAreaSize(
                    str_title,
                    System.Threading.Thread.CurrentThread.CurrentCulture,
                    inItem,
                    10);

                // 閾値を超えていない場合処理を抜ける
                if (titleLength < inWidth)
                {
                    refList[2] = str_customText;
                    break;
                }

                // 超えている場合括弧の最初に"…"をつける
                if (!DotFlag)
                {
                    // The ellipsis goes before the closing bracket, so it stays visible after the
                    // cut text; DotFlag keeps it from being added twice.
                    refList[3] = "…" + refList[3];
                    DotFlag = true;
                }

                // 活字けを削る
                str_customText = str_customText.Substring(0, str_customText.Length - 1);
            }

            return true;
        }

        private void MenuItem_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            // The sender is the Menu the handler was attached to, and GetPosition gives the
            // pointer position relative to it.
            FrameworkElement element = (FrameworkElement)sender;

            System.Windows.Point pos = Mouse.GetPosition(element);
            if (pos.X >= 0 && pos.X <= element.ActualWidth &&
                pos.Y >= 0 && pos.Y <= element.ActualHeight)
            {
                // Leaving Handled false lets the tooltip open; setting it true cancels opening
                // when the pointer lies outside the Menu's rectangle.
                e.Handled = false;
            }
            else
            {
                e.Handled = true;
            }
        }
    }
}
