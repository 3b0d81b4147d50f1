/*
 * Shows a modal message whose buttons, icon and "don't show again" checkbox are set in
 * Window_Loaded from resultType and askDispAgein, so both must be assigned before the window is
 * shown. OK or Yes sets DialogResult to true, Cancel or No to false, and Escape closes without
 * setting it. Pressing inside gridWindow drags the window.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace VELMEVIK
{
    public partial class DialogMessageBox : Window
    {
        /// <summary>
        /// Yes and YesNo relabel OK as Yes, YesNo also relabels Cancel as No; Ok, Yes and About
        /// hide Cancel, and only About shows the icon.
        /// </summary>
        public enum ResultType
        {
            Ok,
            OkCancel,
            Yes,
            YesNo,
            About
        }

        public ResultType resultType = ResultType.Ok;

        /// <summary>
        /// Set this before the window loads to show chkAgain ("don't show again").
        /// </summary>
        public bool askDispAgein = false;

        public DialogMessageBox()
        {
            InitializeComponent();

            // PreviewKeyDown sees Escape before focused controls do; Window_Closing detaches the
            // handler.
            this.PreviewKeyDown += new KeyEventHandler(HandleEsc);
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            this.PreviewKeyDown -= new KeyEventHandler(HandleEsc);
        }

        private void HandleEsc(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.Close();
            }
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var bounds = new Rect(0, 0, gridWindow.ActualWidth, gridWindow.ActualHeight);
            if (bounds.Contains(e.GetPosition(gridWindow)))
            {
                // ウィンドウの移動
                DragMove();
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if ((resultType == ResultType.Yes) || (resultType == ResultType.YesNo))
            {
                button_ok.Content = Properties.Resources.MsgYes;
            }

            if (resultType == ResultType.YesNo)
            {
                button_cancel.Content = Properties.Resources.MsgNo;
            }

            chkAgain.Visibility = askDispAgein ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;

            if (resultType == ResultType.About)
            {
                imageIcon.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                imageIcon.Visibility = System.Windows.Visibility.Collapsed;
            }

            if ((resultType == ResultType.Ok) || (resultType == ResultType.Yes) || (resultType == ResultType.About))
            {
                button_cancel.Visibility = System.Windows.Visibility.Collapsed;
            }

            // The message width is the panel width minus the icon and its side margins when the
            // icon shows; e.g. a 400 panel, 48 icon and 10+10 margins leave 332.
            this.labelMessage.Width = this.messagePanel.Width;
            this.labelMessage.Width -= (this.imageIcon.Visibility == System.Windows.Visibility.Visible) ? 
                (this.imageIcon.Width + (this.imageIcon.Margin.Left + this.imageIcon.Margin.Right)) : 0;
        }

        private void button_cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void button_ok_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }
    }
}
