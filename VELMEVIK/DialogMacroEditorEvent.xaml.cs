/*
 * Shows a modal dialog that collects either one key or mouse usage code, or a macro delay made of
 * a count and a unit, and returns it through public fields once DialogResult is true. The caller
 * sets editMode before showing the dialog. Window_Loaded uses it to pick the title and the visible
 * grid, and in AddEvent it starts a CustomScanKey capture. In that mode, the capture callbacks and
 * the lazily built key menu write UsageCode and toggle OK. In delay modes the edit box and unit
 * combo drive EnableDisableOKButton, and OK copies the clamped values out.
 */
using Microsoft.Win32;
using SelviRen;
using static SelviRen.LibParam;
using System;
using System.CodeDom.Compiler;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace VELMEVIK
{
    public partial class DialogMacroEditorEvent : Window
    {
        public enum EditMode { None = -1, AddEvent, AddDelay, EditDelay }

        /// <summary>
        /// Must be set before the window loads. With None, Window_Loaded changes no title or grid,
        /// and OK stays disabled because EnableDisableOKButton acts only in delay modes.
        /// </summary>
        public EditMode editMode = EditMode.None;
        /// <summary>
        /// Stays -1 until something is chosen. It becomes the chosen usage code, or 0 when a
        /// capture or menu entry yields nothing usable.
        /// </summary>
        public int UsageCode = -1;
        /// <summary>
        /// Serves as input in delay modes, where it preselects the combo, and as output after OK.
        /// The enum's integer value is used directly as the combo index, so both must keep the same
        /// order.
        /// </summary>
        public MacroDelayUnit MacroDelayUnit = MacroDelayUnit.None;
        /// <summary>
        /// Shown as text in the edit box when a delay mode loads, and overwritten by OK with the
        /// value clamped to 0..1000.
        /// </summary>
        public int MacroDelayCount = -1;
        private CustomScanKey customScanKey = new CustomScanKey();
        /// <summary>
        /// True only for the GX1P generation. It gates CustomScanKey_MouseEvent and goes with
        /// revealing the Mouse menu entry.
        /// </summary>
        private bool isEnableMouseEvent = false;
        /// <summary>
        /// Makes menu population run once, on the first submenu opened, so later opens do not
        /// rebuild or duplicate entries.
        /// </summary>
        private bool replaceMenuItem = false;

        public DialogMacroEditorEvent()
        {
            InitializeComponent();

            PreviewKeyDown += HandleEsc;
            (Application.Current.MainWindow as MainWindow).CloseSubDialog += CloseDialogFromMain;

            // Only a KeyboardEntryR3 of the GX1P generation enables mouse events. The loop then
            // shows the first top-level menu item tagged "Mouse" and stops.
            if (AppParam.Device is KeyboardEntryR3 keyboardEntryR3 &&
                (keyboardEntryR3.keyboardGx1Generation == KeyboardEntryR3.R3_KeyboardGx1Generation.GX1P))
            {
                isEnableMouseEvent = true;

                foreach (var menuItem in menuEvent.Items)
                {
                    if (menuItem is MenuItem m)
                    {
                        string tag = m.Tag as string;
                        if (tag != null && tag == "Mouse")
                        {
                            m.Visibility = Visibility.Visible;
                            break;
                        }
                    }
                }
            }

            // Every edit re-evaluates whether the delay value allows OK.
            edit_time.LimitTextChanged += Edit_time_LimitTextChanged;

            // テーマに連動して閉じるボタン画像を切り替える
            Apply_AppTheme();
        }

        private void Apply_AppTheme()
        {
            // Any theme other than Dark loads the image from the Light folder.
            string folderTheme = AppParam.AppTheme == SelviRen.LibParam.AppTheme.Dark ? "Dark" : "Light";

            string fileClose = string.Format("pack://application:,,,/OBRARIX Software;component/Resource/{0}/icon-close@2x.png", folderTheme);

            // Stretch.None shows the close icon at its own pixel size instead of scaling it to the
            // button.
            var imageClose = new Image()
            {
                Source = new BitmapImage(new Uri(fileClose, UriKind.Absolute)),
                Stretch = Stretch.None
            };

            button_close.Content = imageClose;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (editMode == EditMode.AddEvent || editMode == EditMode.AddDelay)
            {
                this.Title = Properties.Resources.MacroEventDlgTitleAdd;
                edit_title.Content = Properties.Resources.MacroEventDlgTitleAdd;
            }
            else if (editMode == EditMode.EditDelay)
            {
                this.Title = Properties.Resources.MacroEventDlgTitleEdit;
                edit_title.Content = Properties.Resources.MacroEventDlgTitleEdit;
            }

            if (editMode == EditMode.AddEvent)
            {
                gridEvent.Visibility = Visibility.Visible;
                gridDelay.Visibility = Visibility.Collapsed;
                customScanKey.CustomKeyEvent += CustomScanKey_KeyEvent;
                customScanKey.CustomMouseEvent += CustomScanKey_MouseEvent;
                // Capture starts only in AddEvent; Window_Closing ends it and unsubscribes under
                // the same condition, so each start is paired with an end.
                customScanKey.Start(this, true);
            }
            else if (editMode == EditMode.AddDelay || editMode == EditMode.EditDelay)
            {
                gridEvent.Visibility = Visibility.Collapsed;
                gridDelay.Visibility = Visibility.Visible;

                // Loads the caller's unit and count into the controls and focuses the count with
                // its text selected, so typing replaces it.
                cmb_unit.SelectedIndex = (int)MacroDelayUnit;
                edit_time.SetText(MacroDelayCount.ToString());
                edit_time.SelectAll();
                edit_time.Focus();
            }

            // OK starts disabled. In AddEvent only a recognised capture or menu choice enables it,
            // while in delay modes the next call recomputes it from the current text.
            buttonOK.IsEnabled = false;
            EnableDisableOKButton();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Detaches every handler attached in the constructor and Window_Loaded. This includes
            // the main window's event, which would otherwise keep calling into this closed dialog.
            edit_time.LimitTextChanged -= Edit_time_LimitTextChanged;
            PreviewKeyDown -= HandleEsc;

            if (editMode == EditMode.AddEvent)
            {
                // The capture is stopped before its callbacks are removed.
                customScanKey.End();
                customScanKey.CustomKeyEvent -= CustomScanKey_KeyEvent;
                customScanKey.CustomMouseEvent -= CustomScanKey_MouseEvent;
            }

            (Application.Current.MainWindow as MainWindow).CloseSubDialog -= CloseDialogFromMain;
        }

        private void HandleEsc(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Close();
            }
        }

        private void CloseDialogFromMain(object sender, EventArgs e)
        {
            // Closing from the main window counts as cancel, so DialogResult is false.
            button_cancel_Click(null, null);
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Window全面のGridでドラッグ移動ができるように
            var rect = new Rect(0, 0, gridWindow.ActualWidth, gridWindow.ActualHeight);
            var p = e.GetPosition(gridWindow);
            if (rect.Contains(p))
            {
                DragMove();
            }
        }

        private void button_ok_Click(object sender, RoutedEventArgs e)
        {
            if ((editMode == EditMode.AddDelay) ||
                (editMode == EditMode.EditDelay))
            {
                string s = edit_time.GetText();
                // The value is clamped to 0..1000; for example, "1500" becomes 1000. The unit is
                // read back from the combo index.
                int n = Math.Max(0, Math.Min(Convert.ToInt32(s), 1000));

                MacroDelayCount = n;
                MacroDelayUnit = (MacroDelayUnit)cmb_unit.SelectedIndex;
            }

            DialogResult = true;
            Close();
        }

        private void button_cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// Gates OK in delay modes. With the ms unit, 1..999 is accepted and anything else disables
        /// OK. With other units, values outside 1..30 are rewritten into range and accepted, so
        /// "45" becomes "30" and "0" becomes "1". Empty text disables OK. Text that does not parse
        /// counts as 0, which disables OK under ms and becomes "1" otherwise. The unit comes from
        /// the MacroDelayUnit field, which the combo handler keeps current.
        /// </summary>
        private void EnableDisableOKButton()
        {
            if (editMode == EditMode.AddDelay || editMode == EditMode.EditDelay)
            {
                bool isOK = false;
                if (edit_time.Text.Length > 0)
                {
                    int num = 0;
                    int.TryParse(edit_time.GetText(), out num);
                    if (MacroDelayUnit == MacroDelayUnit.ms)
                    {
                        isOK = (1 <= num) && (num <= 999);
                    }
                    else
                    {
                        isOK = (1 <= num) && (num <= 30);
                        if (isOK == false)
                        {
                            edit_time.Text = Math.Max(1, Math.Min(num, 30)).ToString();
                            isOK = true;
                        }
                    }
                }
                buttonOK?.SetValue(Button.IsEnabledProperty, isOK);
            }
        }

        private void Edit_time_LimitTextChanged(object sender, TextChangedEventArgs e)
        {
            EnableDisableOKButton();
        }

        private void cmb_unit_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Stores the unit first, because EnableDisableOKButton reads the field. The edit box
            // switches to onlyHalfNumber_3d for ms and onlyHalfNumber_2d otherwise, in step with
            // the 999 and 30 limits.
            MacroDelayUnit = (MacroDelayUnit)cmb_unit.SelectedIndex;
            edit_time.Init(MacroDelayUnit == MacroDelayUnit.ms ? CustomLimitEditMode.onlyHalfNumber_3d : CustomLimitEditMode.onlyHalfNumber_2d);
            EnableDisableOKButton();
            edit_time.SelectAll();
            edit_time.Focus();
        }

        private void CustomScanKey_KeyEvent(object sender, EventArgs e, CustomScanKey.RecordKey record)
        {
            if (editMode != EditMode.AddEvent)
            {
                return;
            }

            // Only presses are handled; releases leave the current choice unchanged.
            if (record.state == CustomScanKey.KeyState.press)
            {
                ushort key;

                // A key that KeyMap cannot map to a usage clears the label, disables OK and sets
                // UsageCode to 0.
                if (KeyMap.TryGetKeyToUsage(record.key, out key))
                {
                    labek_KeyDown.Content = KeyMap.usage2text(key);
                    buttonOK.IsEnabled = true;
                    UsageCode = key;
                }
                else
                {
                    labek_KeyDown.Content = "";
                    buttonOK.IsEnabled = false;
                    UsageCode = 0;
                }
            }
        }

        private void CustomScanKey_MouseEvent(object sender, EventArgs e, CustomScanKey.RecordMouse record)
        {
            if (isEnableMouseEvent == false)
            {
                return;
            }

            if (editMode != EditMode.AddEvent)
            {
                return;
            }

            // Mouse events count only while the pointer is inside labek_KeyDown's bounds. Clicks
            // on OK, the menu or elsewhere therefore do not overwrite the choice.
            Point position = Mouse.GetPosition(labek_KeyDown);
            if ((0 <= position.X) && (position.X < labek_KeyDown.ActualWidth) &&
                (0 <= position.Y) && (position.Y < labek_KeyDown.ActualHeight))
            {
                if (record.state == CustomScanKey.KeyState.press ||
                    record.state == CustomScanKey.KeyState.click)
                {
                    if (record.code != CustomScanKey.MouseEventType.mouse_nothing)
                    {
                        // The mouse event code is taken directly as the usage code; mouse_nothing
                        // clears the choice instead.
                        ushort key = (ushort)record.code;
                        labek_KeyDown.Content = KeyMap.usage2text(key);
                        buttonOK.IsEnabled = true;
                        UsageCode = key;
                    }
                    else
                    {
                        labek_KeyDown.Content = "";
                        buttonOK.IsEnabled = false;
                        UsageCode = 0;
                    }
                }
            }
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Entries without a Tag are ignored.
            if (((MenuItem)sender).Tag != null)
            {
                string key = ((MenuItem)sender).Header.ToString();
                int code = Convert.ToInt32(((MenuItem)sender).Tag);
                // Codes with all of the 0xF000 bits set show the entry's header but disable OK and
                // set UsageCode to 0. Any other code is displayed through KeyMap.usage2text and
                // becomes the selection.
                if ((code & 0xF000) == 0xF000)
                {
                    buttonOK.IsEnabled = false;
                    labek_KeyDown.Content = key;
                    UsageCode = 0;
                }
                else
                {
                    buttonOK.IsEnabled = true;
                    labek_KeyDown.Content = KeyMap.usage2text((ushort)code);
                    UsageCode = code;
                }
            }
        }

        private void AddMenuItem(MenuItem menuItem, KeyMap.Type type)
        {
            // Copies the entries of the KeyMap list for this type into the submenu. Entries with a
            // null or zero tag are skipped, and each new item reuses the parent's template and
            // shares one MenuItem_Click handler.
            ObservableCollection<ListBoxItem> srcItem = KeyMap.lbItems[(int)type];

            RoutedEventHandler clickEvent = new RoutedEventHandler(MenuItem_Click);
            foreach (var item in srcItem)
            {
                if (item.Tag != null)
                {
                    int tag = Convert.ToInt32(item.Tag);
                    if (tag != 0)
                    {
                        MenuItem newItem = new MenuItem()
                        {
                            Header = item.Content,
                            Tag = tag,
                            Template = menuItem.Template
                        };
                        newItem.AddHandler(MenuItem.ClickEvent, clickEvent);
                        menuItem.Items.Add(newItem);
                    }
                }
            }
        }

        private void AddMenuItem(MenuItem menuItem, KeyMap.Type listType, KeyMap.Type itemType)
        {
            // Same as the other overload, but it takes entries from listType's list and keeps only
            // the codes that Check_UsageType accepts for itemType.
            ObservableCollection<ListBoxItem> srcItem = KeyMap.lbItems[(int)listType];

            RoutedEventHandler clickEvent = new RoutedEventHandler(MenuItem_Click);
            foreach (var item in srcItem)
            {
                if (item.Tag != null)
                {
                    int tag = Convert.ToInt32(item.Tag);
                    if (tag != 0 && KeyMap.Check_UsageType((ushort)tag, itemType))
                    {
                        MenuItem newItem = new MenuItem()
                        {
                            Header = item.Content,
                            Tag = tag,
                            Template = menuItem.Template
                        };
                        newItem.AddHandler(MenuItem.ClickEvent, clickEvent);
                        menuItem.Items.Add(newItem);
                    }
                }
            }
        }

        private void ReplaceMenuItem(MenuItem menuItem)
        {
            // Walks the menu tree recursively: untagged items are descended into, and tagged
            // category items are filled only while empty, so calling this again adds no
            // duplicates. Tags other than the four categories are left alone.
            foreach (MenuItem item in menuItem.Items)
            {
                string s = item.Tag as string;
                if (s == null)
                {
                    ReplaceMenuItem(item);
                }
                else if (s == "Basic")
                {
                    // 基本キー
                    if (item.Items.Count == 0)
                    {
                        AddMenuItem(item, KeyMap.Type.ALPHANUM);
                    }
                }
                else if (s == "Modifier")
                {
                    // 修飾キー
                    if (item.Items.Count == 0)
                    {
                        AddMenuItem(item, KeyMap.Type.MODIFIER);
                    }
                }
                else if (s == "Multimedia")
                {
                    // マルチメディア
                    if (item.Items.Count == 0)
                    {
                        AddMenuItem(item, KeyMap.Type.MULTI);
                    }
                }
                else if (s == "Mouse")
                {
                    // マウス
                    if (item.Items.Count == 0)
                    {
                        // The mouse category draws from the DRASANEX list, filtered to R4_MOUSE
                        // codes.
                        AddMenuItem(item, KeyMap.Type.DRASANEX, KeyMap.Type.R4_MOUSE);
                    }
                }
            }
        }

        private void MenuItem_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            MenuItem cur = sender as MenuItem;
            // Only the first opened submenu triggers population, covering the tree below that
            // sender. Because the flag is shared, later opens of any menu do nothing.
            if (replaceMenuItem == false)
            {
                replaceMenuItem = true;
                ReplaceMenuItem(cur);
            }
        }
    }
}
