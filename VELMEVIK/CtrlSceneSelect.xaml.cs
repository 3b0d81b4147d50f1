/*
 * Shows a collapsible scene selector for a KeyboardEntryR3 device of the GX1P generation: a header
 * labelled with the scene currently read from the device and, when opened, four rows giving each
 * scene's APC, keymap and LED numbers. A left click on the header reads the device, grows the
 * control and captures the mouse on the arrow image, so the next click anywhere comes back to
 * Border_MouseDown. That click writes the hovered row to the device if it differs from the current
 * scene, then closes the menu. Mouse moves track the hovered row and paint highlights, and Escape
 * or lost capture also close the menu. The fields openMenu, keyboardSelet and mouseSelet carry
 * state between these handlers.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace VELMEVIK
{
    /// <summary>
    /// CtrlSceneSelect.xaml の相互作用ロジック
    /// </summary>
    public partial class CtrlSceneSelect : UserControl
    {
        /// <summary>
        /// Control heights for the closed header alone and for the opened list; SetMenuStatus
        /// switches between them.
        /// </summary>
        private const int MENU_HEIGHT_OFF = 32;
        private const int MENU_HEIGHT_ON = 188;

        private bool openMenu = false;
        /// <summary>
        /// Scene index last read from or written to the device, -1 until a read succeeds.
        /// </summary>
        private int keyboardSelet = -1;
        /// <summary>
        /// Row under the pointer while the menu is open, -1 when the pointer is outside the rows.
        /// </summary>
        private int mouseSelet = -1;
        /// <summary>
        /// One row Grid per scene, indexed like menuItems and used only for highlighting.
        /// </summary>
        private Grid[] menuItem;
        /// <summary>
        /// menuItems[i] holds the four labels of scene i: name, APC, keymap and LED.
        /// </summary>
        private NKLabel[][] menuItems;

        public CtrlSceneSelect()
        {
            InitializeComponent();
            // Stays hidden until Init chooses between Collapsed and Visible.
            this.Visibility = Visibility.Hidden;

            menuItem = new Grid[]
            {
                this.menuItem1,
                this.menuItem2,
                this.menuItem3,
                this.menuItem4
            };

            menuItems = new NKLabel[][]
            {
                new NKLabel[]{this.menuItem10, this.menuItem11, this.menuItem12, this.menuItem13},
                new NKLabel[]{this.menuItem20, this.menuItem21, this.menuItem22, this.menuItem23},
                new NKLabel[]{this.menuItem30, this.menuItem31, this.menuItem32, this.menuItem33},
                new NKLabel[]{this.menuItem40, this.menuItem41, this.menuItem42, this.menuItem43},
            };

            for (int i = 0; i < menuItems.Length; i++)
            {
                // Row 0 reads the localized scene word followed by " 1", and so on; SetMenuStatus
                // copies this text into the header.
                menuItems[i][0].Content = Properties.Resources.SceneSelect_Scene + " " + (i + 1).ToString();
            }

            // 表示用ビットマップイメージ
            {
                // The theme picks the Dark or Light folder of the arrow image resource.
                string theme = ((AppParam.AppTheme == SelviRen.LibParam.AppTheme.Dark) ? "Dark" : "Light");

                string uri = string.Format("pack://application:,,,/OBRARIX Software;component/Resource/{0}/menu_arrorw_d.png", theme);
                menuImage.Source = new BitmapImage(new Uri(uri, UriKind.Absolute));
            }

            gridSeparator.Background = new SolidColorBrush(AppParam.AppTheme == SelviRen.LibParam.AppTheme.Dark ? Color.FromRgb(192, 192, 192) : Color.FromRgb(128, 128, 128));
        }

        /// <summary>
        /// Closes the menu, which also refreshes the header from the device, then shows the control
        /// only for a GX1P device; otherwise it is Collapsed so it takes no layout space.
        /// </summary>
        public void Init()
        {
            SetMenuStatus(false);
            var device = AppParam.Device as SelviRen.KeyboardEntryR3;
            this.Visibility = ((device == null) || (device.keyboardGx1Generation != SelviRen.KeyboardEntryR3.R3_KeyboardGx1Generation.GX1P)) ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// The selected scene is reread on every call, but scene parameters only when opening. The
        /// menu opens only if those parameters were read and are non-empty, so a failed read leaves
        /// it closed even after a click.
        /// </summary>
        private void SetMenuStatus(bool isOpen)
        {
            SelviRen.KeyboardEntryR3.GX1_SceneParam sceneParam = null;
            if (menuItems != null &&  0 < menuItems.Length)
            {
                if (System.Windows.Application.Current.MainWindow is MainWindow)
                {
                    var device = AppParam.Device as SelviRen.KeyboardEntryR3;
                    if ((device != null) && (device.keyboardGx1Generation == SelviRen.KeyboardEntryR3.R3_KeyboardGx1Generation.GX1P))
                    {
                        device.GX1_GetSceneSelect(out keyboardSelet);
                        // A -1 from the device leaves the header text unchanged.
                        if ((keyboardSelet != -1))
                        {
                            this.menuTitle.Content = menuItems[keyboardSelet][0].Content;
                        }
                        if (isOpen)
                        {
                            device.GX1_GetSceneParam(out sceneParam);
                        }
                    }
                }
            }

            if (isOpen && (sceneParam != null) && (0 < sceneParam.Param.Length))
            {
                // Only as many rows are filled as both the UI and the device provide, e.g. 6
                // device entries fill 4 rows.
                int num = Math.Min(menuItems.Length, sceneParam.Param.Length);
                for (int i = 0; i < num; i++)
                {
                    // Device values are zero-based and shown one-based, e.g. SceneAPC 0 displays
                    // "1".
                    menuItems[i][1].Content = (sceneParam.Param[i].SceneAPC + 1).ToString();
                    menuItems[i][2].Content = (sceneParam.Param[i].SceneKeymap + 1).ToString();
                    menuItems[i][3].Content = (sceneParam.Param[i].SceneLED + 1).ToString();
                }
                openMenu = true;
                this.Height = MENU_HEIGHT_ON;
            }
            else
            {
                openMenu = false;
                this.Height = MENU_HEIGHT_OFF;
            }
        }

        /// <summary>
        /// While closed, a left press opens the menu; while open, any press commits the hovered
        /// row, if there is one, and closes it.
        /// </summary>
        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed && !openMenu)
            {
                // Clears the previous hover so a click before any mouse move cannot commit a row
                // from an earlier opening.
                mouseSelet = -1;

                SetMenuStatus(true);
                this.menuImage.CaptureMouse();
            }
            else if (openMenu)
            {
                // Only rows 0 to 3 commit; a click outside the rows just closes the menu.
                if (0 <= mouseSelet && mouseSelet <= 3)
                {
                    var window = System.Windows.Application.Current.MainWindow as MainWindow;
                    if (window != null)
                    {
                        var device = AppParam.Device as SelviRen.KeyboardEntryR3;
                        if ((device != null) && (device.keyboardGx1Generation == SelviRen.KeyboardEntryR3.R3_KeyboardGx1Generation.GX1P))
                        {
                            // Choosing the current scene writes nothing and leaves the
                            // settings-changed flag alone.
                            if (keyboardSelet != mouseSelet)
                            {
                                keyboardSelet = mouseSelet;
                                // The device is told first; then the main window marks settings as
                                // changed and refreshes for the new scene.
                                device.GX1_SetSceneSelect(mouseSelet);
                                window.SetDeviceSettingsChanged(true);
                                window.Update_SceneParam(mouseSelet);
                            }
                        }
                    }
                }

                SetMenuStatus(false);
                // Releasing capture raises LostMouseCapture, which runs SetMenuStatus(false) once
                // more.
                this.menuImage.ReleaseMouseCapture();
            }
        }

        private void Border_LostMouseCapture(object sender, MouseEventArgs e)
        {
            // Closes the menu whenever capture ends, including releases made by the other
            // handlers.
            SetMenuStatus(false);
        }

        private void Border_MouseMove(object sender, MouseEventArgs e)
        {
            base.OnMouseMove(e);
            Point p = e.GetPosition(this);
            if (openMenu)
            {
                // Rows start 60 units below the control's top and share menuItem1's height. With
                // 32-unit rows, Y=130 gives (130-60)/32 = 2, the third row. A point left, right or
                // above gives -1, and one below the last row gives 4 or more, which matches no
                // row.
                mouseSelet = 0d <= p.X && p.X < this.gridMenu.ActualWidth && 60d <= p.Y ? (int)((p.Y - 60d) / menuItem1.ActualHeight) : -1;
                for (int i = 0; i < menuItem.Length; i++)
                {
                    SolidColorBrush mouseOver =  (AppParam.AppTheme == SelviRen.LibParam.AppTheme.Dark) ? new SolidColorBrush(Color.FromArgb(0x80, 0x40, 0x40, 0x40)) : new SolidColorBrush(Color.FromArgb(0x80, 0xA0, 0xA0, 0xA0));
                    SolidColorBrush keySelected = (AppParam.AppTheme == SelviRen.LibParam.AppTheme.Dark) ? new SolidColorBrush(Color.FromArgb(0x80, 0x30, 0x30, 0x30)) : new SolidColorBrush(Color.FromArgb(0x80, 0x80, 0x80, 0x80));
                    // The hover highlight wins over the highlight for the device's current scene;
                    // every other row is cleared.
                    menuItem[i].Background = (mouseSelet == i) ? mouseOver : (keyboardSelet == i) ? keySelected : null;
                }
            }
        }

        private void HandleEsc(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                SetMenuStatus(false);
                this.menuImage.ReleaseMouseCapture();
            }
        }
    }
}
