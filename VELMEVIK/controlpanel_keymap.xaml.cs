/*
 * Configures the keyboard's key remapping and macro options in a WPF panel, and runs drag-and-drop
 * of remap list items. Init_PanelItem reads the device's current keymap surface and feature flags,
 * rebuilds the surface selector, binds the list boxes to KeyMap.lbItems and sets the edit buttons.
 * Switch_SelectChanged is attached in Panel_Loaded and detached in Panel_Unloaded. It writes
 * AppParam.keymapDispSurface and sends the surface to the device once
 * controlPanel._InitializedItem is true. Drag state (dragListbox, dragItem, dragData, dragAdorner)
 * is set on mouse down and cleared after DoDragDrop returns. The code treats usages 0x10C0–0x10C7
 * as macro slots and 0x10E0–0x10EF as shortcut slots; these choose the editor dialog and the
 * tooltip text.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using SelviRen;
using static SelviRen.KeyboardEntryR3;
using System.Windows.Media;
using static VELMEVIK.AppParam;
using static VELMEVIK.KeyMap;
using System.Windows.Input;
using System.Windows.Documents;

namespace VELMEVIK
{
    /// <summary>
    /// ControlPanel_KeyMap.xaml の相互作用ロジック
    /// </summary>
    public partial class ControlPanel_KeyMap : UserControl
    {
        /// <summary>
        /// Found in Panel_Loaded by walking three parents up and null until then;
        /// ListBoxItem_PreviewMouseMove and Switch_SelectChanged dereference it.
        /// </summary>
        ControlPanel controlPanel = null;
        /// <summary>
        /// Not assigned anywhere in this class, so it must be set before a drag starts, because
        /// ListBoxItem_PreviewMouseMove hooks its drag events without a null check.
        /// </summary>
        public Window rootWindow;

        /// <summary>
        /// List box holding the pressed item; it is the reference element for positions in
        /// OnRootWindow_DragOver and the source element passed to DragAdorner.
        /// </summary>
        private ListBox dragListbox = null;
        private ListBoxItem dragItem = null;

        /// <summary>
        /// Created on the first DragOver of a drag and removed and cleared once DoDragDrop returns.
        /// </summary>
        private DragAdorner dragAdorner = null;
        /// <summary>
        /// Tag of the pressed item; a non-null value lets the next mouse move start a drag, and it
        /// is reset to null when that drag ends.
        /// </summary>
        private Object dragData;


        public ControlPanel_KeyMap()
        {
            InitializeComponent();
            // Column 5 is toggled together with listBox6 by keyboardSupport_Macro in
            // Init_PanelItem; both start hidden and disabled until the device is known.
            grid_RemapList.ColumnDefinitions[5].Width = new GridLength(0, GridUnitType.Star);
            listBox6.IsEnabled = false;

        }
        private void Panel_Initialized(object sender, EventArgs e)
        {
            // Default two-entry selector at 60 units per entry (width 120); Init_PanelItem may
            // rebuild it with four entries.
            var keymapSurface = new string[] { VELMEVIK.Properties.Resources.RemapA, VELMEVIK.Properties.Resources.RemapB };
            keymapDisplaySide.Width = 60 * keymapSurface.Length;
            keymapDisplaySide.Init(keymapSurface, 0, CustomSwitch.DrawStyle.Sellector);

            // Icon strokes follow the theme: white on the dark theme, near-black otherwise.
            Color col = AppParam.AppTheme== LibParam.AppTheme.Dark ? Colors.White : Color.FromArgb(255, 20, 20, 20);
            stroke_del.Stroke = new SolidColorBrush(col);
            stroke_plus_1.Stroke = new SolidColorBrush(col);
            stroke_plus_2.Stroke = new SolidColorBrush(col);

            // Kept hidden here; Init_PanelItem sets the real visibility from keymapMultiPage.
            keymapDisplaySide.Visibility = Visibility.Hidden;

            // Index 0 is the disable entry and index 1 the enable entry, matching how
            // Switch_SelectChanged maps index 1 to MacroEnable true.
            var macroDisable = new string[] { VELMEVIK.Properties.Resources.RemapMacroDisable, VELMEVIK.Properties.Resources.RemapMacroEnable };
            macroEnableSwitch.Init(macroDisable, 0, CustomSwitch.DrawStyle.Toggle);
        }
        private void Panel_Loaded(object sender, RoutedEventArgs e)
        {
            // Requires the control to sit in a StackPanel inside a Grid; either cast throws if the
            // parent chain differs, while the final "as" yields null if the outer element is not a
            // ControlPanel.
            controlPanel = ((Grid)((StackPanel)Parent).Parent).Parent as ControlPanel;
            // Pairing the subscriptions with Panel_Unloaded keeps one handler per load, so
            // repeated load/unload cycles do not run Switch_SelectChanged twice.
            keymapDisplaySide.SelectChanged += Switch_SelectChanged;
            macroEnableSwitch.SelectChanged += Switch_SelectChanged;

        }

        private void Panel_Unloaded(object sender, RoutedEventArgs e)
        {
            macroEnableSwitch.SelectChanged -= Switch_SelectChanged;
            keymapDisplaySide.SelectChanged -= Switch_SelectChanged;
        }
        /// <summary>
        /// Requires AppParam.Device to be a KeyboardEntryR3, since device1 is used without a null
        /// check.
        /// </summary>
        public void Init_PanelItem()
        {

            var device1 = AppParam.Device as KeyboardEntryR3;

            MainWindow mainWindow = (MainWindow)Application.Current.MainWindow;
            // Loads lbItems before they are bound to the list boxes further down.
            KeyMap.LoadKeyMapData();


            KeyboardEntryR3.R3_KeymapSurface keymapSurface = R3_KeymapSurface.A_Surface;

            device1.R3_GetKeyMapSurface(out keymapSurface);

            // On third-generation devices all four surfaces map one to one; an unmatched value
            // leaves the enum's zero value.
            if (device1.keyboardSupport_3rdGenAPC)
            {
                KeymapSurface OldVersionKeymapSurface = 0;
                switch (keymapSurface)
                {
                    case R3_KeymapSurface.A_Surface:
                        OldVersionKeymapSurface = AppParam.KeymapSurface.A_Surface;					//Aサーフェス
                        break;
                    case R3_KeymapSurface.B_Surface:
                        OldVersionKeymapSurface = AppParam.KeymapSurface.B_Surface;					//Bサーフェス
                        break;
                    case R3_KeymapSurface.C_Surface:
                        OldVersionKeymapSurface = AppParam.KeymapSurface.C_Surface;                 //Cサーフェス
                        break;
                    case R3_KeymapSurface.D_Surface:
                        OldVersionKeymapSurface = AppParam.KeymapSurface.D_Surface;                 //Dサーフェス
                        break;
                    default:
                        break;
                }
                AppParam.keymapDispSurface = OldVersionKeymapSurface;

            }
            else
            {
                // Older devices have only A and B, so any reported surface other than B is shown
                // as A; for example, a reported C becomes A.
                AppParam.keymapDispSurface = (keymapSurface == R3_KeymapSurface.B_Surface) ?
                KeymapSurface.B_Surface :
                KeymapSurface.A_Surface;
            }


            if (device1.keyboardSupport_3rdGenAPC)
            {
                // Four entries give a selector 240 units wide, against 120 for the two-entry form.
                var keymapSurfaceSelection = new string[] { VELMEVIK.Properties.Resources.Remap1, VELMEVIK.Properties.Resources.Remap2, VELMEVIK.Properties.Resources.Remap3, VELMEVIK.Properties.Resources.Remap4 };
                keymapDisplaySide.Width = 60 * keymapSurfaceSelection.Length;
                keymapDisplaySide.Init(keymapSurfaceSelection, 0, CustomSwitch.DrawStyle.Sellector);

            }
            else
            {
                var keymapSurfaceSelection = new string[] { VELMEVIK.Properties.Resources.RemapA, VELMEVIK.Properties.Resources.RemapB };
                keymapDisplaySide.Width = 60 * keymapSurfaceSelection.Length;
                keymapDisplaySide.Init(keymapSurfaceSelection, 0, CustomSwitch.DrawStyle.Sellector);

            }


            // Casting the enum to the selector index relies on its numeric values matching the
            // mapping in Switch_SelectChanged (1 is B, 2 is C, 3 is D, otherwise A).
            keymapDisplaySide.SetSelectItem((int)AppParam.keymapDispSurface);


            keymapDisplaySide.Visibility = AppParam.keymapMultiPage == true ? Visibility.Visible : Visibility.Collapsed;


            // The macro column and listBox6 are shown and enabled only when the device supports
            // macros, which also gates Update_MacroEditButton.
            grid_RemapList.ColumnDefinitions[5].Width = new GridLength(device1.keyboardSupport_Macro == true ? 1 : 0, GridUnitType.Star);
            listBox6.IsEnabled = device1.keyboardSupport_Macro == true ? true : false;

            // The indices are not in order: listBox5 gets lbItems[5], the user-added list that
            // AppenKeymapOther fills, and listBox6 gets lbItems[4], whose entries the tooltip uses
            // for macro codes.
            listBox1.DataContext = KeyMap.lbItems[0];
            listBox2.DataContext = KeyMap.lbItems[1];
            listBox3.DataContext = KeyMap.lbItems[2];
            listBox4.DataContext = KeyMap.lbItems[3];
            listBox5.DataContext = KeyMap.lbItems[5];
            listBox6.DataContext = KeyMap.lbItems[4];
            Map_FunctionKeyByState();

            // Visibility is set before Update_ShortcutEditButton because that method enables the
            // button only while it is visible.
            button_ShortcutEdit.Visibility = device1.keyboardSupport_ShortcutKey ? Visibility.Visible : Visibility.Collapsed;

            Update_ShortcutEditButton();
            Update_MacroEditButton();

            // Selector index 1 means enabled; the label is refreshed afterwards to show the chosen
            // entry's text.
            macroEnableSwitch.SetSelectItem(device1.MacroEnable == true ? 1 : 0);
            UpdateEnableSwitchText();

        }

        private void UpdateEnableSwitchText()
        {
            label_macroEnableSwitch.Content = macroEnableSwitch.GetSelectItemText();
        }

        #region Eventhandler

        /// <summary>
        /// Marks the key event handled so the list boxes do not act on keyboard input.
        /// </summary>
        private void Listbox_PreviewKeyDownUp(object sender, KeyEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Replaces the default drag-and-drop cursors with the arrow for the whole drag.
        /// </summary>
        private void KeymapListBox_GiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
            e.UseDefaultCursors = false;
            Cursor = Cursors.Arrow;
            e.Handled = true;
        }



        /// <summary>
        /// Returns `from` itself if it is a T; otherwise it recurses to the visual parent, one call
        /// per level, and returns null once the tree root is passed.
        /// </summary>
        public static T FindAncestor<T>(DependencyObject from) where T : class
        {
            if (from != null)
            {
                var candidate = from as T;
                return candidate != null
                   ? candidate
                   : FindAncestor<T>(VisualTreeHelper.GetParent(from));
            }
            else
            {
                return default(T);
            }
        }

        /// <summary>
        /// Pressing an item selects it and records it, its list box and its Tag, so the next mouse
        /// move can start a drag; the edit buttons are refreshed because the selection changed.
        /// </summary>
        private void ListBoxItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            dragItem = sender as ListBoxItem;
            if (dragItem != null)
            {
                dragItem.IsSelected = true;
                dragListbox = FindAncestor<ListBox>(dragItem);

                dragData = dragItem.Tag;
                Update_ShortcutEditButton();
                Update_MacroEditButton();
            }
        }
        private void ListBoxItem_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var item = sender as ListBoxItem;
            if (item != null)
            {
                var tag = item.Tag as string;
                if (tag != null)
                {
                    // Tags hold decimal strings (value.ToString()), so for example "4320" is
                    // 0x10E0 and opens the shortcut editor, and "4288" is 0x10C0 and opens the
                    // macro editor; a non-numeric tag makes Convert.ToInt32 throw.
                    var usage = Convert.ToInt32(tag);

                    if (0x10c0<=usage && usage< (0x10c0+8))
                    {
                        // The null event args are not read by MacroEdit_ButtonClick, which repeats
                        // its own range check on listBox6.
                        MacroEdit_ButtonClick(button_MacroEdit, null);
                    }else
                    if (0x10e0 <= usage && usage < (0x10e0 + 16))
                    {
                        ShortcutEdit_ButtonClick(button_ShortcutEdit, null);
                    }



                }
            }

        }

        private void ListBoxItem_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            ListBoxItem lbi = sender as ListBoxItem;

            // Any move after a press on a selected item starts the drag; DoDragDrop blocks until
            // drop or cancel, and the root-window hooks exist only for that span.
            if ((dragData != null) && (lbi.IsSelected))
            {
                // Letting the root window accept drops makes DragOver fire anywhere over it, so
                // the adorner follows the mouse outside the source list box.
                rootWindow.AllowDrop = true;
                rootWindow.DragEnter += OnRootWindow_DragEnter;
                rootWindow.DragOver += OnRootWindow_DragOver;
                rootWindow.DragLeave += OnRootWindow_DragLeave;

                // Initialize the drag & drop operation
                DragDrop.DoDragDrop(lbi, lbi, DragDropEffects.Move);

                // Cleanup runs after every drag whether or not it was dropped; clearing dragData
                // stops later mouse moves from starting another drag without a new press.
                RemoveDragAdorner();
                rootWindow.AllowDrop = false;
                rootWindow.DragEnter -= OnRootWindow_DragEnter;
                rootWindow.DragOver -= OnRootWindow_DragOver;
                rootWindow.DragLeave -= OnRootWindow_DragLeave;
                dragData = null;
                controlPanel.Set_lastUpdate_KeyCount(0);

            }
        }

        /// <summary>
        /// Only marks the event handled; the drop effect is left unchanged.
        /// </summary>
        private void OnRootWindow_DragEnter(object sender, DragEventArgs e)
        {
            e.Handled = true;
        }

        private void OnRootWindow_DragLeave(object sender, DragEventArgs e)
        {
            e.Handled = true;
        }

        void OnRootWindow_DragOver(object sender, DragEventArgs e)
        {
            // The offsets cancel out: with the mouse at (100,50) in the list box and (10,5) in the
            // item, currentPosition is (90,45), and adding the item offset back gives (100,50),
            // the mouse position relative to dragListbox.
            Point currentPosition = new Point(e.GetPosition(dragListbox).X - (e.GetPosition(dragItem).X- 0)
            , e.GetPosition(dragListbox).Y -( e.GetPosition(dragItem).Y- 0));
            ShowDragAdorner(new Point { X = e.GetPosition(dragItem).X + currentPosition.X, Y= e.GetPosition(dragItem).Y + currentPosition.Y });
            e.Handled = true;
        }


        /// <summary>
        /// The adorner is built once per drag and added to the adorner layer of the main window's
        /// dragAdornerListBox rather than the source list box; later calls only move it. If there
        /// is no main window, it is created but never added.
        /// </summary>
        public void ShowDragAdorner(Point currentPosition)
        {
            if (dragAdorner == null)
            {
                dragAdorner = new DragAdorner(dragListbox, dragItem);
                MainWindow mainWindow = (MainWindow)Application.Current.MainWindow;
                if (mainWindow != null)
                {
                    var layer = AdornerLayer.GetAdornerLayer(mainWindow.dragAdornerListBox);
                    layer.Add(dragAdorner);
                }
            }

            // Adjustment of display position 
            dragAdorner.SetPosition(currentPosition.X, currentPosition.Y);
        }

        /// <summary>
        /// Removes the adorner from the same layer ShowDragAdorner used and clears the field, so
        /// the next drag builds a new one.
        /// </summary>
        private void RemoveDragAdorner()
        {
            if (dragAdorner != null)
            {
                MainWindow mainWindow = (MainWindow)Application.Current.MainWindow;
                if (mainWindow != null)
                {
                    var layer = AdornerLayer.GetAdornerLayer(mainWindow.dragAdornerListBox);
                    layer.Remove(dragAdorner);
                }
                dragAdorner = null;
            }
        }

        void AppenKeymapOther(int value)
        {
            // Values up to 0xFF get two hex digits and larger ones at least four; for example,
            // 0x2A becomes "2A" and 0x1234 becomes "1234".
            var itemString = string.Format(value<=0xff? "{0,0:X2}": "{0,0:X4}", value);

            var index = AppParam.KeyMappingOther.IndexOf(itemString);

            // KeyMappingOther and lbItems[5] grow together only for a new string, so their indices
            // stay aligned; an existing entry is reselected instead of duplicated.
            if (index == -1)
            {
                AppParam.KeyMappingOther.Add(itemString);
                KeyMap.lbItems[5].Add(new ListBoxItem { Content = itemString, Tag = value.ToString(), HorizontalContentAlignment = HorizontalAlignment.Left, VerticalContentAlignment = VerticalAlignment.Center });



                // The new entry is last in both lists, so its index is Count - 1.
                index = AppParam.KeyMappingOther.Count - 1;
            }
            listBox5.SelectedIndex = index;
        }

        private void Edit_ButtonClick(object sender, RoutedEventArgs e)
        {

            var device1 = AppParam.Device;

            MainWindow mainWindow = (MainWindow)Application.Current.MainWindow;

            LibParam.CustomLimitEditMode limit = LibParam.CustomLimitEditMode.HEX32;
            String value = "";
            String value2 = "";
            // Only button_add gets the preset prompt and the K_USAGE limit; other senders open the
            // dialog with an empty prompt and the HEX32 limit.
            if (sender == button_add)
            {
                value = VELMEVIK.Properties.Resources.RemapAddPreset;
                limit = LibParam.CustomLimitEditMode.K_USAGE;
            }



            if (mainWindow != null)
            {
                var ret = mainWindow.ExecDialogEditText(value, limit, ref value2);
                if (ret == LibParam.AppError.NoError)
                {
                    if (sender == button_add)
                    {
                        int TmpUsage;
                        // The dialog text is parsed as hex; if parsing fails, TmpUsage is 0 and is
                        // added as "00".
                        int.TryParse(value2, System.Globalization.NumberStyles.HexNumber, null, out TmpUsage);
                        AppenKeymapOther(TmpUsage);
                    }


                    if (ret == LibParam.AppError.NoError)
                    {
                        if (sender != button_add)        // increment時は設定ファイル更新しない        P.128 【5-52】
                        {
                            mainWindow.SetDeviceSettingsChanged(true);
                        }
                        ((App)Application.Current).Send_UserInfo();
                    }
                    else
                    {
                        mainWindow.SetConnectedDeviceError();
                    }

                }
            }

        }



        private void DelKeyMap_Click(object sender, RoutedEventArgs e)
        {
            // With no selection (-1) nothing happens; otherwise the same index is removed from
            // both parallel lists, which keeps them aligned.
            if (listBox5.SelectedIndex != -1)
            {
                AppParam.KeyMappingOther.Remove(AppParam.KeyMappingOther[listBox5.SelectedIndex]); //ここでは内部の文字列を削除する
                KeyMap.lbItems[5].Remove(KeyMap.lbItems[5][listBox5.SelectedIndex]); //ここでは表示のListBoxItemを削除する
            }
        }

        /// <summary>
        /// Enables macro editing only while the button and listBox6 are visible, listBox6 is
        /// enabled, and the selection is one of the eight slots 0–7; IsEnabled is written only when
        /// it changes.
        /// </summary>
        void Update_MacroEditButton()
        {


            bool enaledDest = false;
            if (
                button_MacroEdit.Visibility == Visibility.Visible &&
                listBox6.IsEnabled == true &&
                listBox6.Visibility == Visibility.Visible &&
            (0 <= listBox6.SelectedIndex && listBox6.SelectedIndex < 8)

            )
            {
                enaledDest = true;
            }

            if (button_MacroEdit.IsEnabled != enaledDest)
            {
                button_MacroEdit.IsEnabled = enaledDest;
            }
        }
        private void MacroEdit_ButtonClick(object sender, RoutedEventArgs e)
        {
            MainWindow mainWindow = (MainWindow)Application.Current.MainWindow;
            var device1 = AppParam.Device as KeyboardEntryR3;

            // The range check is repeated because the double-click path calls this method without
            // going through the button's enabled state.
            if (mainWindow != null && device1.IsEnable() && (0 <= listBox6.SelectedIndex && listBox6.SelectedIndex < 8))
            {

                var dialog = new DialogMacroEditor();
                LibUtil.DialogLocate(mainWindow, dialog);
                // The selected index (0–7) is passed to the editor as the macro slot.
                dialog.Tag = listBox6.SelectedIndex;
                dialog.Owner = Window.GetWindow(this);
                mainWindow.SetDialogMask(true);
                dialog.ShowDialog();
                mainWindow.SetDialogMask(false);
                
                // Macro data and the device view are refreshed after every close, whatever the
                // dialog result.
                KeyMap.Update_MacroMapData();
                mainWindow.device_view.Update_DispControl();
            }
        }

        /// <summary>
        /// Enabled only while the button is visible and listBox4's selected item has a decimal tag
        /// in 0x10E0–0x10EF.
        /// </summary>
        void Update_ShortcutEditButton()
        {


            bool enaledDest = false;
            if (button_ShortcutEdit.Visibility == Visibility.Visible)
            {
                ListBoxItem item = listBox4.SelectedItem as ListBoxItem;
                if (item != null)
                {
                    var tag = item.Tag as String;
                    if (tag != null)
                    {
                        var usage = Convert.ToInt32(tag);


                        if (0x10e0 <= usage && usage < (0x10e0+16))
                        {
                            enaledDest = true;

                        }
                    }
                }
            }

            if (button_ShortcutEdit.IsEnabled != enaledDest)
            {
                button_ShortcutEdit.IsEnabled = enaledDest;
            }
        }

        private void ShortcutEdit_ButtonClick(object sender, RoutedEventArgs e)
        {
            MainWindow mainWindow = (MainWindow)Application.Current.MainWindow;
            var device1 = AppParam.Device as KeyboardEntryR3;




            if (mainWindow != null && device1.IsEnable())
            {


                ListBoxItem item = listBox4.SelectedItem as ListBoxItem;
                if (item != null)
                {
                    var tag = item.Tag as String;
                    if (tag != null)
                    {
                        var usage = Convert.ToInt32(tag);

                        if (0x10e0 <= usage && usage < (0x10e0 + 16))
                        {

                            var dialog = new DialogShortcutEditor();
                            LibUtil.DialogLocate(mainWindow, dialog);
                            dialog.Owner = Window.GetWindow(this);
                            // The dialog gets the slot number 0–15; for example, usage 0x10E3
                            // gives slot 3.
                            dialog.Tag = usage - 0x10e0;
                            mainWindow.SetDialogMask(true);
                            bool dialog_result = (bool)dialog.ShowDialog();
                            mainWindow.SetDialogMask(false);
                            if (dialog_result == true)
                            {
                                // Shortcut data is reloaded only when the dialog returns true.
                                KeyMap.Update_ShortcutKeyMapData();

                            }

                        }
                    }
                }
            }
        }

        void Switch_SelectChanged(object sender, EventArgs e)
        {
            var device1 = AppParam.Device as KeyboardEntryR3;
            var functionKeySwitch = device1.ApcFunction;
            if (sender == keymapDisplaySide)
            {
                MainWindow mainWindow = (MainWindow)Application.Current.MainWindow;

                // Selector index 1 maps to B, 2 to C, 3 to D, and any other index to A; the
                // illumination view is repainted for the new surface.
                AppParam.keymapDispSurface = keymapDisplaySide.GetSelectItem() == 1 ? KeymapSurface.B_Surface : keymapDisplaySide.GetSelectItem() == 2 ? KeymapSurface.C_Surface : keymapDisplaySide.GetSelectItem() == 3 ? KeymapSurface.D_Surface : KeymapSurface.A_Surface;
                InvalidateIllumi();

                // Until the control panel finishes initializing, a selection changes only the
                // displayed surface and is not sent to the device or marked as a settings change.
                if (controlPanel._InitializedItem == true)
                {


                    var value = AppParam.keymapDispSurface == KeymapSurface.B_Surface ? R3_KeymapSurface.B_Surface :
                                AppParam.keymapDispSurface == KeymapSurface.C_Surface ? R3_KeymapSurface.C_Surface :
                                AppParam.keymapDispSurface == KeymapSurface.D_Surface ? R3_KeymapSurface.D_Surface :
                                R3_KeymapSurface.A_Surface;
                    device1.R3_SetKeyMapSurface(value);



                    if (mainWindow != null)
                    {
                        mainWindow.SetDeviceSettingsChanged(true);
                        mainWindow.device_view.Update_DispControl();
                    }


                }
            }
            else if (sender == macroEnableSwitch)
            {
                // Acts only on a real change: it stores the flag, sends the macro settings to the
                // device, updates the label and marks the settings changed.
                var value = macroEnableSwitch.GetSelectItem() == 1;
                if (device1.MacroEnable != value)
                {
                    device1.MacroEnable = value;
                    device1.Send_MacroSettings();
                    UpdateEnableSwitchText();

                    MainWindow mainWindow = (MainWindow)Application.Current.MainWindow;
                    if (mainWindow != null)
                    {
                        mainWindow.SetDeviceSettingsChanged(true);
                    }

                }
            }
        }

        public void Map_FunctionKeyByState()
        {


            // The guard covers the index 3 access; the scan finds the first item whose text equals
            // usage2text(0x1000).
            if (KeyMap.lbItems.Length >= 4)
            {
                string functionTextByte = KeyMap.usage2text(0x1000);
                int functionListPos = -1;
                for (int i = 0; i < KeyMap.lbItems[3].Count; i++)
                {
                    string tmpText = KeyMap.lbItems[3][i].Content as string;
                    if (tmpText != null)
                    {
                        if (tmpText.CompareTo(functionTextByte) == 0)
                        {
                            functionListPos = i;
                            break;
                        }
                    }
                }

                // The function key entry (0x1000) is listed only while the normal side is shown. It
                // is put at the top and never duplicated, and it is removed on the other sides.
                if (AppParam.keymapDispSide == KeymapSide.Normal)
                {
                    if (functionListPos == -1)
                    {
                        KeyMap.lbItems[3].Insert(0, new ListBoxItem { Content = functionTextByte, Tag = 0x1000.ToString(), HorizontalContentAlignment = HorizontalAlignment.Left, VerticalContentAlignment = VerticalAlignment.Center });

                    }
                }
                else
                {
                    if (functionListPos != -1)
                        KeyMap.lbItems[3].Remove(KeyMap.lbItems[3][functionListPos]);
                }
            }



        }

        #endregion

        public void ToolTipEventHandler(object sender, ToolTipEventArgs e)
        {

            int keyCode = 0;

            ToolTip toolTip = sender as ToolTip;
            if (toolTip != null)
            {
                var device1 = AppParam.Device as KeyboardEntryR3;

                // Tag must hold a boxed int index into KeytopList; key codes are 1-based, so
                // subtracting 1 gives the index into the keymap.
                var indexKey = (int)toolTip.Tag;
                int index = device1.KeytopList[indexKey].Code -1;


                // The normal-side code is read first; the function-side code replaces it only in
                // remap mode while the function side is shown, unless the key is itself mapped to
                // the function key 0x1000.
                if (AppParam.keymapDispSurface == KeymapSurface.A_Surface)                                                  //Aサーフェス
                {
                    device1.R3_GetKeyCode(KeyboardEntryR3.R3_KeymapSide.A_Normal, index, out keyCode);
                    if (keyCode != 0x1000 && AppParam.keymapDispSide == KeymapSide.Function && AppParam.keymapDispMode == KeymapMode.Remap)
                    {
                        device1.R3_GetKeyCode(KeyboardEntryR3.R3_KeymapSide.A_Function, index, out keyCode);
                    }
                }else
                if (AppParam.keymapDispSurface == KeymapSurface.B_Surface)                                                  //Bサーフェス
                {
                    device1.R3_GetKeyCode(KeyboardEntryR3.R3_KeymapSide.B_Normal, index, out keyCode);
                    if (keyCode != 0x1000 && AppParam.keymapDispSide == KeymapSide.Function && AppParam.keymapDispMode == KeymapMode.Remap)
                    {
                        device1.R3_GetKeyCode(KeyboardEntryR3.R3_KeymapSide.B_Function, index, out keyCode);
                    }
                }
                else if (AppParam.keymapDispSurface == KeymapSurface.C_Surface)                                             //Cサーフェス
                {
                device1.R3_GetKeyCode(KeyboardEntryR3.R3_KeymapSide.C_Normal, index, out keyCode);
                    if (keyCode != 0x1000 && AppParam.keymapDispSide == KeymapSide.Function && AppParam.keymapDispMode == KeymapMode.Remap)
                    {
                        device1.R3_GetKeyCode(KeyboardEntryR3.R3_KeymapSide.C_Function, index, out keyCode);
                    }
                }
                else if (AppParam.keymapDispSurface == KeymapSurface.D_Surface)                                             //Dサーフェス
                {
                device1.R3_GetKeyCode(KeyboardEntryR3.R3_KeymapSide.D_Normal, index, out keyCode);
                    if (keyCode != 0x1000 && AppParam.keymapDispSide == KeymapSide.Function && AppParam.keymapDispMode == KeymapMode.Remap)
                    {
                        device1.R3_GetKeyCode(KeyboardEntryR3.R3_KeymapSide.D_Function, index, out keyCode);
                    }
                }


                // Macro codes index lbItems[4] and shortcut codes index aShortcutTooltipText by
                // their offset; for example, 0x10C2 shows macro entry 2.
                if ((0x10C0 <= keyCode) && (keyCode < (0x10C0 + 8)))
                {
                    toolTip.Content = KeyMap.lbItems[4][(keyCode - 0x10C0)].Content;
                }else if((0x10e0 <= keyCode) && (keyCode < (0x10e0 + 16)))
                {
                    
                    toolTip.Content = KeyMap.aShortcutTooltipText[(keyCode - 0x10e0)];


                }
                else
                {
                    var str = KeyMap.usage2text((ushort)keyCode);
                    // If usage2text gives null or empty text, Content keeps whatever it held
                    // before.
                    if (str != null && str != "")
                    {

                        toolTip.Content = str;
                    }

                }


                // In image mode, or for an unmapped key (code 0), the content is cleared and the
                // event marked handled so no tooltip appears.
                if (AppParam.keymapDispMode == KeymapMode.Image || keyCode == 0)
                {
                    toolTip.Content = null;
                    if (e != null)
                    {
                        e.Handled = true;
                    }
                }
            }
        }

        private void InvalidateIllumi()
        {
            MainWindow mainWindow = (MainWindow)Application.Current.MainWindow;
            if (mainWindow != null && mainWindow.device_view != null)
            {
                // Repaints the keyboard illumination so it reflects the newly displayed surface.
                mainWindow.device_view.keyboard_illum.InvalidateVisual();
            }
        }

        /// <summary>
        /// Scene設定受信時
        /// </summary>
        public void Apply_Senen(int iScene)
        {
            // Calling the handler directly runs the same path as a user selection: the display
            // update, plus the device write once the panel is initialized.
            keymapDisplaySide.SetSelectItem(iScene);
            this.Switch_SelectChanged(keymapDisplaySide, null);
        }
        public void Send_Scene(int index)
        {
            KeyboardEntryR3 keyboard = AppParam.Device as KeyboardEntryR3;
            // Only GX1P-generation keyboards are updated; other devices, or a non-R3 device, are
            // ignored.
            if (keyboard != null && keyboard.keyboardGx1Generation == R3_KeyboardGx1Generation.GX1P)
            {
                int sceneSelect;
                keyboard.GX1_GetSceneSelect(out sceneSelect);
                SelviRen.KeyboardEntryR3.GX1_SceneParam sceneParam;
                keyboard.GX1_GetSceneParam(out sceneParam);
                // Read-modify-write of the whole scene block: only the selected scene's keymap
                // index changes, and the other fields are written back as read.
                sceneParam.Param[sceneSelect].SceneKeymap = index;
                keyboard.GX1_SetSceneParam(sceneParam);
            }
        }
    }
}
