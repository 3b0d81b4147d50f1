/*
 * A modal dialog for choosing a keyboard polling rate of 1000, 4000 or 8000 and writing it to the
 * device. The constructor loads the themed close icon and presets the radio buttons from the
 * device's current rate. OK sends the choice under a wait cursor and closes with DialogResult
 * true. Cancel and the main window's CloseSubDialog event close with false, and Escape closes
 * without setting a result. Handlers attached in the constructor are detached in Window_Closing.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace VELMEVIK
{
    /// <summary>
    /// DialogPollingRate.xaml の相互作用ロジック
    /// </summary>
    public partial class DialogPollingRate : Window
    {
        public DialogPollingRate()
        {
            InitializeComponent();
            this.PreviewKeyDown += new KeyEventHandler(HandleEsc);

            (System.Windows.Application.Current.MainWindow as MainWindow).CloseSubDialog += this.CloseDialogFromMain;
           
            Apply_AppTheme();
            Load_DeviceParam();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ;
        }

        private void Apply_AppTheme()
        {
            {
                string theme = ((AppParam.AppTheme == SelviRen.LibParam.AppTheme.Dark) ? "Dark" : "Light");
                {
                    string uri = string.Format("pack://application:,,,/OBRARIX Software;component/Resource/{0}/icon-close@2x.png", theme);
                    button_close.Content = new Image() { Source = new BitmapImage(new Uri(uri, UriKind.Absolute)), Stretch = Stretch.None, };
                }
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Removing a freshly created delegate works because delegates compare equal by target
            // and method, so this detaches the handler added in the constructor.
            this.PreviewKeyDown -= new KeyEventHandler(HandleEsc);

            (System.Windows.Application.Current.MainWindow as MainWindow).CloseSubDialog -= this.CloseDialogFromMain;
        }

        private void HandleEsc(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.Close();
            }
        }

        private void CloseDialogFromMain(object sender, EventArgs e)
        {
            // Reuses the cancel path, so the dialog result is false.
            this.button_cancel_Click(this, new RoutedEventArgs());
        }

        // Drag to Drop 
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Rect rect = new Rect(0, 0, borderWindow.ActualWidth, borderWindow.ActualHeight);
            // Dragging starts only when the press lands inside the border.
            if (rect.Contains(e.GetPosition(borderWindow)))
                this.DragMove();
        }

        // CloseButton
        private void button_cancel_Click(object sender, RoutedEventArgs e)
        {
            // ok:true, cancel:false
            this.DialogResult = false;
            this.Close();
        }
        private void button_ok_Click(object sender, RoutedEventArgs e)
        {
            // The previous override is saved and restored around the device write, which runs on
            // the UI thread.
            var cur = Mouse.OverrideCursor;
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            this.Send_DeviceParam();
            Mouse.OverrideCursor = cur;

            this.DialogResult = true;
            this.Close();
        }

        /// <summary>
        /// XAML の「Tag」文字列を int に変換. XAML 無用な Tag 文字列を控えることで事故を防ぐ.
        /// </summary>
        private SelviRen.LibParam.AppError Control_ConvertTagToInt(ContentControl control)
        {
            SelviRen.LibParam.AppError error = SelviRen.LibParam.AppError.NoError;
            var str = control.Tag as string;
            int value;
            // A string Tag that parses as an integer is replaced by the boxed int, e.g. "3"
            // becomes 3. Other Tags stay as they are, and NoError is returned in every case.
            if (str != null && int.TryParse(str, out value))
            {
                control.Tag = value;
            }
            return (error);
        }

        private void Load_DeviceParam()
        {
            var kbd = AppParam.Device as SelviRen.KeyboardEntryR3;
            if (kbd != null)
            {
                // ポーリングレート
                {
                    int value;
                    // A failed read, or any rate other than the three supported ones, falls back
                    // to 1000, so exactly one radio button ends up checked.
                    if (kbd.GX1_GetPollingRate(out value) != SelviRen.LibParam.AppError.NoError)
                    {
                        value = 1000;
                    }

                    switch (value)
                    {
                        case 1000:
                        case 4000:
                        case 8000:
                            break;
                        default:
                            value = 1000;
                            break;
                    }

                    radPollingRate8000.IsChecked = (value == 8000);
                    radPollingRate4000.IsChecked = (value == 4000);
                    radPollingRate1000.IsChecked = (value == 1000);
                }
            }
        }

        private void Send_DeviceParam()
        {
            SelviRen.LibParam.AppError error = SelviRen.LibParam.AppError.NoError;

            var kbd = AppParam.Device as SelviRen.KeyboardEntryR3;
            if (kbd != null)
            {
                // ポーリングレート
                {
                    // The highest checked rate wins; -1 means none is checked, and nothing is
                    // written.
                    int value = (radPollingRate8000.IsChecked.Value == true) ? 8000 :
                                (radPollingRate4000.IsChecked.Value == true) ? 4000 :
                                (radPollingRate1000.IsChecked.Value == true) ? 1000 : -1;
                    if (value != -1)
                    {
                        int preValue;
                        if (kbd.GX1_GetPollingRate(out preValue) != SelviRen.LibParam.AppError.NoError)
                        {
                            // An unreadable current rate forces -1, so the write is always
                            // attempted.
                            preValue = -1;
                        }

                        // The write happens only on a change; when the rate is unchanged, error
                        // stays NoError and the main window is still told that settings changed.
                        if (preValue != value)
                        {
                            error = kbd.GX1_SetPollingRate(value);
                        }

                        // A failed write leaves the settings-changed flag untouched, though OK
                        // still closes the dialog.
                        if (error == SelviRen.LibParam.AppError.NoError)
                        {
                            MainWindow window = System.Windows.Application.Current.MainWindow as MainWindow;
                            if (window != null)
                            {
                                window.SetDeviceSettingsChanged(true);
                            }
                        }
                    }
                }
            }
        }
    }
}
