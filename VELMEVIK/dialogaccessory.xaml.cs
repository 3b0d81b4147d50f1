/*
 * Lets the user pick the keyboard's spacer setting (none, 2 mm or 3 mm) and writes it to the
 * device only when OK changes it. The constructor preloads the radio buttons from AppParam.Device,
 * but only when that device is a KeyboardEntryR3; otherwise no radio is preloaded and OK writes
 * nothing. Escape, Cancel and the main window's CloseSubDialog event all end the dialog. Cancel
 * and CloseSubDialog end it with DialogResult false. Both handlers attached in the constructor are
 * detached again in Window_Closing.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Media;

namespace VELMEVIK
{
    /// <summary>
    /// DialogAccessory.xaml の相互作用ロジック
    /// </summary>
    public partial class DialogAccessory : Window
    {
        public DialogAccessory()
        {
            InitializeComponent();
            PreviewKeyDown += new KeyEventHandler(HandleEsc);
            MainWindow mainWindow = (MainWindow)System.Windows.Application.Current.MainWindow;
            // The main window raises CloseSubDialog to dismiss open sub-dialogs. The handler is
            // removed in Window_Closing so the main window's event no longer references this
            // dialog after it closes.
            mainWindow.CloseSubDialog += new MainWindow.CloseSubDialogHandler(CloseDialogFromMain);

            // Spacer 設定
            SelviRen.KeyboardEntryR3 deviceOwner = AppParam.Device as SelviRen.KeyboardEntryR3;
            SelviRen.KeyboardEntryR3.R3_SpacerSetting currentSetting;
            if (deviceOwner != null)
            {
                deviceOwner.R3_GetSpacerSetting(out currentSetting);
                // One radio ends up checked when the stored value is one of these three members;
                // any other value leaves all three unchecked.
                radioSpacerSetting_None.IsChecked = currentSetting == SelviRen.KeyboardEntryR3.R3_SpacerSetting.None;
                radioSpacerSetting_2mm.IsChecked = currentSetting == SelviRen.KeyboardEntryR3.R3_SpacerSetting.Spacer2mm;
                radioSpacerSetting_3mm.IsChecked = currentSetting == SelviRen.KeyboardEntryR3.R3_SpacerSetting.Spacer3mm;
            }
            Apply_AppTheme();
        }

        /// <summary>
        /// Replaces the close button's content with the themed close icon from an application pack
        /// URI; any theme other than Dark uses the Light folder.
        /// </summary>
        private void Apply_AppTheme()
        {
            string theme = (AppParam.AppTheme == SelviRen.LibParam.AppTheme.Dark) ? "Dark" : "Light";
            string pngPath_close = $"pack://application:,,,/OBRARIX Software;component/Resource/{theme}/icon-close@2x.png";
            button_close.Content = new System.Windows.Controls.Image { Source = new BitmapImage(new Uri(pngPath_close, UriKind.Absolute)), Stretch = Stretch.None };
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            PreviewKeyDown -= new KeyEventHandler(HandleEsc);
            MainWindow mainWindow = (MainWindow)System.Windows.Application.Current.MainWindow;
            mainWindow.CloseSubDialog -= new MainWindow.CloseSubDialogHandler(CloseDialogFromMain);
        }

        private void HandleEsc(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.Close();
            }
        }

        /// <summary>
        /// A close request from the main window is handled exactly like Cancel, so the dialog ends
        /// with DialogResult false.
        /// </summary>
        private void CloseDialogFromMain(object sender, EventArgs e)
        {
            button_cancel_Click(null, null);
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The drag area is the whole of borderWindow, so a left press anywhere inside it moves
            // the window.
            Rect Header = new Rect(0, 0, borderWindow.ActualWidth, borderWindow.ActualHeight);
            if (Header.Contains(e.GetPosition(borderWindow)))
            {
                DragMove();
            }
        }

        private void button_cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void button_ok_Click(object sender, RoutedEventArgs e)
        {
            // Spacer 設定
            SelviRen.KeyboardEntryR3 deviceOwner = AppParam.Device as SelviRen.KeyboardEntryR3;
            SelviRen.KeyboardEntryR3.R3_SpacerSetting currentSetting;
            if (deviceOwner != null)
            {
                // The device value is read again here so that the write below happens only when
                // the choice really differs.
                deviceOwner.R3_GetSpacerSetting(out currentSetting);
                // If 2 mm is checked it wins, then 3 mm. With nothing checked the setting falls
                // back to None.
                SelviRen.KeyboardEntryR3.R3_SpacerSetting setting = (radioSpacerSetting_2mm.IsChecked.Value) ? SelviRen.KeyboardEntryR3.R3_SpacerSetting.Spacer2mm :
                    (radioSpacerSetting_3mm.IsChecked.Value) ? SelviRen.KeyboardEntryR3.R3_SpacerSetting.Spacer3mm : SelviRen.KeyboardEntryR3.R3_SpacerSetting.None;
                if (currentSetting != setting)
                {
                    deviceOwner.R3_SetSpacerSetting(setting);
                    // MainWindow への状態の反映
                    MainWindow topLevelWindow = (MainWindow)System.Windows.Application.Current.MainWindow;
                    if (topLevelWindow != null)
                    {
                        // Only a changed value flags the main window's device settings as changed;
                        // OK with an unchanged choice skips this call.
                        topLevelWindow.SetDeviceSettingsChanged(true);
                    }
                }
            }

            DialogResult = true;
            this.Close();
        }
    }
}
