/*
 * Drives a keyboard preview control. It loads body, panel and frame images for the current device,
 * centres them, and mirrors shared AppParam settings onto the key-map surface toggles and the
 * case-colour/wallpaper toggles. Each input handler changes AppParam first, then calls Init or the
 * Update_ methods so the controls and images follow the new state, and invalidates keyboard_illum
 * to redraw. Init always ends in Update_DispControl, so any image reload also refreshes the
 * toggles and the tooltip mode. Key drawing and key selection are passed out through the
 * ApplyKeyDraw and ApplyKeySelect events, and both results fall back to false when nothing is
 * subscribed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SelviRen;
using System.Windows.Media.Animation;

namespace VELMEVIK
{
    public partial class KeyboardView : UserControl
    {
        public KeyboardView()
        {
            InitializeComponent();

            // The three switch backgrounds are initialised with no labels, index 0 and the empty
            // draw style, so they act only as backdrops behind the real toggles.
            string[] text = { };
            gradBack.Init(text, 0, CustomSwitch.DrawStyle.Eempty);
            keymapSwitchBack.Init(text, 0, CustomSwitch.DrawStyle.Eempty);
            wallpaerSwitchBack.Init(text, 0, CustomSwitch.DrawStyle.Eempty);


            // Separator colour depends on the theme: white on Light, near-black 0x141414
            // otherwise.
            Color colorBorder = AppParam.AppTheme == LibParam.AppTheme.Light ?
                Color.FromRgb(0xFF, 0xFF, 0xFF) : Color.FromRgb(0x14, 0x14, 0x14);
            sepKeyMap.Background = new SolidColorBrush(colorBorder); 
            sepWallpaper.Background = new SolidColorBrush(colorBorder);

            // Toggle text uses mid-grey on Light and light grey on other themes, so it stays
            // readable against either background.
            Color colorControl = AppParam.AppTheme == LibParam.AppTheme.Light ?
                Color.FromRgb(0x67, 0x67, 0x67) : Color.FromRgb(0xDA, 0xDA, 0xDA);
            NormalSurfce.Foreground = new SolidColorBrush(colorControl);
            FunctionSurfce.Foreground = new SolidColorBrush(colorControl);
            buttonCaseColor.Foreground = new SolidColorBrush(colorControl);
            buttonPanelPicture.Foreground = new SolidColorBrush(colorControl);

            // Syncs the toggle states with AppParam at construction, before any image has been
            // loaded by Init.
            Update_KeymapSurfeceControl();
            Update_WallPaperControl();
        }

        private void Set_DisplayWallpaperSwitch(int sw)
        {
            // Opacity is a double, but only 0 or 1 is ever assigned here, so the int comparison
            // skips the animation when the image is already in the requested state.
            if (bkImage.Opacity != sw)
            {
                // The opacity is set to the animation's start value first, so the 100 ms fade
                // always runs from a known value. For example, sw = 1 gives a fade from 0 to 1,
                // and sw = 0 gives a fade from 1 to 0.
                bkImage.Opacity = sw == 0 ? 1 : 0;

                Storyboard myStoryboard = new Storyboard();
                TimeSpan duration = new TimeSpan(0, 0, 0, 0, 100);
                DoubleAnimation doubleAnimation = new DoubleAnimation();
                doubleAnimation.From = sw == 0 ? 1 : 0;
                doubleAnimation.To = sw != 0 ? 1 : 0;
                doubleAnimation.Duration = new Duration(duration);
                // The target is resolved by name against this control in Begin(this), so bkImage
                // must have an x:Name in the control's name scope.
                Storyboard.SetTargetName(doubleAnimation, bkImage.Name);
                Storyboard.SetTargetProperty(doubleAnimation, new PropertyPath(UserControl.OpacityProperty));
                myStoryboard.Children.Add(doubleAnimation);
                myStoryboard.Begin(this);
            }
        }

        private void InvalidateKeyboard()
        {
            keyboard_illum.InvalidateVisual();
        }

        public void ExecluteCallClear()
        {
        }

        /// <summary>
        /// The gradient background is shown only on the livedCSP tab. Crop-edit tooltips are
        /// enabled only on the Word and Image tabs. The toggles are then re-synced and the keyboard
        /// redrawn.
        /// </summary>
        public void Update_DispControl()
        {
            gridGradBack.Visibility = AppParam.FunctionTabSelect == LibParam.FunctionTab.livedCSP ?
                    Visibility.Visible : Visibility.Collapsed;

            bool isCropEditMode = AppParam.FunctionTabSelect == LibParam.FunctionTab.Word ||
                                  AppParam.FunctionTabSelect == LibParam.FunctionTab.Image;

            ToolTip_DisplaySwitch(isCropEditMode);

            Update_KeymapSurfeceControl();
            Update_WallPaperControl();
            InvalidateKeyboard();
        }
        public delegate bool ApplyKeySelectHandler(object sender, EventArgs e);
        public event ApplyKeySelectHandler ApplyKeySelect;
        public delegate bool ApplyKeyDrawHandler(object sender, EventArgs e, DrawingContext dc);
        public event ApplyKeyDrawHandler ApplyKeyDraw;
        /// <summary>
        /// Raises ApplyKeyDraw with the caller's DrawingContext. With no subscriber the null result
        /// becomes false. With several subscribers the multicast call returns only the last
        /// handler's value.
        /// </summary>
        public bool ApplyCropDraw(object sender, DrawingContext dc)
        {
            var ret = ApplyKeyDraw?.Invoke(sender, EventArgs.Empty, dc);
            return (bool)(ret is null ? false : ret);
        }
        /// <summary>
        /// Same null-to-false rule as ApplyCropDraw, but the sender is always this control.
        /// </summary>
        public bool ApplySetting()
        {
            var ret = ApplyKeySelect?.Invoke(this, EventArgs.Empty);
            return (bool)(ret is null ? false : ret);
        }

        /// <summary>
        /// Only mode 1 turns the wallpaper on. Any other value turns it off in AppParam, although
        /// Set_DisplayWallpaperSwitch fades bkImage in for every non-zero mode.
        /// </summary>
        public void BackMode(int mode)
        {
            AppParam.KeyboardWallpaperSwitch = mode == 1;
            Update_WallPaperControl();
            Set_DisplayWallpaperSwitch(mode);
        }

        /// <summary>
        /// Flips between the Image and Remap display modes. Init is re-run because the image set
        /// depends on whether the mode is Image.
        /// </summary>
        private void checkKeyMapping_Click(object sender, RoutedEventArgs e)
        {
            AppParam.keymapDispMode =
                (AppParam.keymapDispMode == AppParam.KeymapMode.Image) ?
                 AppParam.KeymapMode.Remap : AppParam.KeymapMode.Image;
            Init(AppParam.KeyboardTopPanel, AppParam.KeyboardPanelUserColor);
            InvalidateKeyboard();
            Update_KeymapSurfeceControl();
        }

        /// <summary>
        /// A press on NormalSurfce selects the Normal side, and a press on any other sender selects
        /// the Function side. Either press forces Remap mode.
        /// </summary>
        void keyMapSurfece_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            AppParam.keymapDispMode = AppParam.KeymapMode.Remap;
            AppParam.keymapDispSide = sender == NormalSurfce ?
                AppParam.KeymapSide.Normal : AppParam.KeymapSide.Function;
            Update_KeymapSurfeceControl();
            Init(AppParam.KeyboardTopPanel, AppParam.KeyboardPanelUserColor);
            InvalidateKeyboard();
            MainWindow window = (MainWindow)Application.Current.MainWindow;
            if (window != null)
            {
                // The control panel's key grid is re-mapped so it shows the keys of the side just
                // chosen.
                window.controlPanel.grid_keymap.Map_FunctionKeyByState();
            }
            // Marking the preview event handled stops the toggle from processing the press itself,
            // so its checked state stays as set in code.
            e.Handled = true;
        }

        private void Update_KeymapSurfeceControl()
        {
            // In Image mode neither surface toggle is checked. In Remap mode exactly one is
            // checked, according to keymapDispSide.
            if (AppParam.keymapDispMode == AppParam.KeymapMode.Image)
            {
                NormalSurfce.IsChecked = false;
                FunctionSurfce.IsChecked = false;
            }
            else
            {
                if (AppParam.keymapDispSide == AppParam.KeymapSide.Normal)
                {
                    NormalSurfce.IsChecked = true;
                    FunctionSurfce.IsChecked = false;
                }
                else
                {
                    NormalSurfce.IsChecked = false;
                    FunctionSurfce.IsChecked = true;
                }
            }
            checkKeyMapping.IsChecked = AppParam.keymapDispMode != AppParam.KeymapMode.Image;

            if (!AppParam.keymapMultiPage)
            {
                checkKeyMapping.Content = Properties.Resources.KeyMapSingle;
            }
            else
            {
                // Multi-page labels depend on the device. A third-gen device maps B, C and D to
                // KeyMap2, KeyMap3 and KeyMap4, and any other surface to KeyMap1. Other devices,
                // including a missing one, get only KeyMapB or KeyMapA.
                KeyboardEntryR3 keyboard3 = AppParam.Device as KeyboardEntryR3;
                if ((keyboard3 != null) && (keyboard3.keyboardSupport_3rdGenAPC == true))
                {
                    checkKeyMapping.Content =
                        AppParam.keymapDispSurface == AppParam.KeymapSurface.B_Surface ? Properties.Resources.KeyMap2 :
                        AppParam.keymapDispSurface == AppParam.KeymapSurface.C_Surface ? Properties.Resources.KeyMap3 :
                        AppParam.keymapDispSurface == AppParam.KeymapSurface.D_Surface ? Properties.Resources.KeyMap4 :
                                                                                         Properties.Resources.KeyMap1;
                }
                else
                {
                    checkKeyMapping.Content =
                        AppParam.keymapDispSurface == AppParam.KeymapSurface.B_Surface ? Properties.Resources.KeyMapB :
                                                                                         Properties.Resources.KeyMapA;
                }
            }
        }

        private void Update_WallPaperControl()
        {
            KeyboardEntryR3 keyboard3 = AppParam.Device as KeyboardEntryR3;

            // The two toggles are kept mutually exclusive: exactly one is checked, according to
            // KeyboardWallpaperSwitch.
            if (AppParam.KeyboardWallpaperSwitch == true)
            {
                buttonCaseColor.IsChecked = false;
                buttonPanelPicture.IsChecked = true;
            }
            else
            {
                buttonCaseColor.IsChecked = true;
                buttonPanelPicture.IsChecked = false;
            }
            buttonPanelPicture.IsEnabled = AppParam.KeyboardWallpaperIsEnable;
            // The whole wallpaper switch group is hidden unless the device is a KeyboardEntryR3
            // that supports a custom top panel.
            wallpaerSwitchGrid.Visibility = ((keyboard3 != null) && (keyboard3.keyboardSupport_TopPanelCustom == true)) ?
                                                Visibility.Visible : Visibility.Collapsed;
        }
        void panelWallpaerButton_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // The picture button turns the wallpaper on only when a wallpaper is enabled.
            // Otherwise it, like the case-colour button, leaves the wallpaper off.
            AppParam.KeyboardWallpaperSwitch = sender == buttonPanelPicture ? AppParam.KeyboardWallpaperIsEnable : false;
            Update_WallPaperControl();
            Set_DisplayWallpaperSwitch(AppParam.KeyboardWallpaperSwitch ? 1 : 0);
            InvalidateKeyboard();
            e.Handled = true;
        }

        /// <summary>
        /// Loads the case, panel and frame images for the current display mode and lays them out.
        /// Returns Error when there is no main window or the device is
        /// not enabled. The display controls are refreshed either way.
        /// </summary>
        public LibParam.AppError Init(LibParam.WapllPaperType wapllPaperType, Color wallpaperColor)
        {
            LibParam.AppError ret = LibParam.AppError.NoError;

            KeyboardEntryR3 keyboard3 = AppParam.Device as KeyboardEntryR3;
            MainWindow window = (MainWindow)Application.Current.MainWindow;
            // The device must be a KeyboardEntryR3, a main window must exist, and IsEnable must be
            // true. Otherwise nothing is loaded and Error is returned.
            if ((window != null) && (keyboard3 != null) && (keyboard3.IsEnable() == true))
            {
                Rect rcDraw = new Rect(0, 0, this.ActualWidth, this.ActualHeight);
                AppUtil2.KeyboardImages keyboardImages;

                // The status image set is requested only when the device status is enabled and the
                // display is not in Image mode.
                ret = AppUtil2.Get_KeyboardImagePath((keyboard3.isStatusEnable == true) &&
                                                     (AppParam.keymapDispMode != AppParam.KeymapMode.Image), out keyboardImages);
                if (ret == LibParam.AppError.NoError)
                {
                    // Each file name from keyboardImages is appended to APP_KBD_IMG_RES_PATH and
                    // must form an absolute URI.
                    BitmapImage bmpCaseBack = new BitmapImage(new Uri($"{AppParam.APP_KBD_IMG_RES_PATH}{keyboardImages.keyBody}", UriKind.Absolute));
                    BitmapImage bmpLight = new BitmapImage(new Uri($"{AppParam.APP_KBD_IMG_RES_PATH}{keyboardImages.keyPanel}", UriKind.Absolute));
                    BitmapImage bmpCaseFrame = new BitmapImage(new Uri($"{AppParam.APP_KBD_IMG_RES_PATH}{keyboardImages.keyButton}", UriKind.Absolute));

                    // The body is centred horizontally in the control. For example, a width of
                    // 1000 with an 800-wide image gives a left margin of 100. keyboard_illum and
                    // keyboard_crop reuse the same margin and size, so they overlay the body
                    // exactly.
                    Thickness thickness = new Thickness((rcDraw.Width - bmpCaseBack.Width) / 2,
                                                        (bmpCaseBack.Height - bmpCaseBack.Height) / 2, 0, 0);
                    bkCaseBack.Margin = thickness;
                    bkCaseBack.Source = bmpCaseBack;
                    keyboard_illum.Margin = thickness;
                    keyboard_illum.Width = bmpCaseBack.Width;
                    keyboard_illum.Height = bmpCaseBack.Height;
                    keyboard_crop.Margin = thickness;
                    keyboard_crop.Width = bmpCaseBack.Width;
                    keyboard_crop.Height = bmpCaseBack.Height;

                    // The panel is centred against the body image, not the control. For example, a
                    // body height of 400 and a panel height of 300 give a top margin of 50. The
                    // two masks also take the panel bitmap.
                    thickness = new Thickness((rcDraw.Width - bmpLight.Width) / 2,
                                              (bmpCaseBack.Height - bmpLight.Height) / 2, 0, 0);
                    bkPanel.Margin = thickness;
                    bkPanel.Width = bmpLight.Width;
                    bkPanel.Height = bmpLight.Height;
                    bkPanel.Source = bmpLight;
                    kbPanelMask.ImageSource = bmpLight;
                    bkImage.Margin = thickness;
                    bkImage.Width = bmpLight.Width;
                    bkImage.Height = bmpLight.Height;
                    kbMask.ImageSource = bmpLight;

                    // The widths are truncated to int before centring, so the frame offset is a
                    // whole or half pixel. For example, (1001 - 800) / 2.0 gives 100.5.
                    thickness = new Thickness(((int)rcDraw.Width - (int)bmpCaseFrame.Width) / 2.0,
                                              ((int)bmpCaseBack.Height - (int)bmpCaseFrame.Height) / 2.0, 0, 0);
                    bkCaseFrame.Margin = thickness;
                    bkCaseFrame.Source = bmpCaseFrame;

                    // For a colour wallpaper, the panel source is replaced by an 8×8 solid bitmap
                    // of wallpaperColor. The masks keep the panel image set above.
                    if ((keyboard3.keyboardSupport_TopPanelCustom == true) && (wapllPaperType == LibParam.WapllPaperType.Color))
                    {
                        DrawingVisual drawingVisual = new DrawingVisual();
                        using (DrawingContext dc = drawingVisual.RenderOpen())
                        {
                            Rect rect = new Rect(0, 0, 8, 8);
                            Brush brush = new SolidColorBrush(wallpaperColor);
                            dc.DrawRectangle(brush, null, rect);
                        }
                        RenderTargetBitmap bmp = new RenderTargetBitmap(8, 8, 96, 96, PixelFormats.Pbgra32);
                        // The 8×8 bitmap is cleared to transparent before the visual is rendered
                        // into it.
                        bmp.Clear();
                        bmp.Render(drawingVisual);
                        bkPanel.Source = bmp;
                    }
                }
            }
            else
            {
                ret = LibParam.AppError.Error;
            }
            // The controls are refreshed even when loading failed, so the toggles still match
            // AppParam.
            Update_DispControl();
            return ret;
        }

        public void ToolTip_DisplaySwitch(bool dispSwitch)
        {
            keyboard_crop.ToolTip_DisplaySwitch(dispSwitch);
        }

        /// <summary>
        /// Tooltip events are forwarded to the control panel. Without a main window the event is
        /// marked handled, which for a ToolTipOpening event keeps the tooltip from appearing.
        /// </summary>
        private void ToolTipEventHandler(object sender, ToolTipEventArgs e)
        {
            MainWindow window = (MainWindow)Application.Current.MainWindow;
            if (window != null)
            {
                window.controlPanel.ToolTipEventHandler(sender, e);
            }
            else
            {
                e.Handled = true;
            }
        }
    }
}
