/*
 * Lets the user pick an RGB color with a custom picker control or by typing red, green and blue
 * values into three limited text boxes, in decimal or hex. The picker holds the current color.
 * Text edits are parsed, clamped and pushed into it with SetColor, and each refresh reads it back
 * with GetColor to repaint the swatch and rewrite the three boxes. The ignoreText flag is raised
 * around every programmatic rewrite so those writes are not handled as user input. selectColor
 * carries the starting color in and, after OK, the chosen color out.
 */
using SelviRen;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using VELMEVIK.Properties;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace VELMEVIK
{
    public partial class DialogColorPicker
    {
        /// <summary>
        /// True only while Update_DispItem or Update_HexMode writes to the boxes.
        /// Edit_LimitTextChanged returns at once while it is set, so a programmatic write never
        /// re-enters SetColor and Update_DispItem.
        /// </summary>
        private bool ignoreText = false;
        /// <summary>
        /// Assign before the window loads to preset the picker. Only ButtonOK_Click changes it, so
        /// after Cancel or Esc it still holds the starting color.
        /// </summary>
        public Color selectColor = Colors.White;

        public DialogColorPicker()
        {
            InitializeComponent();
            
            // Both handlers added here are removed again in Window_Closing. CloseSubDialog lets
            // the main window cancel this dialog.
            this.PreviewKeyDown += HandleEsc;
            ((MainWindow)Application.Current.MainWindow).CloseSubDialog += CloseDialogFromMain;

            //-------------------------------------------------------------------------

            Apply_AppTheme();

            // イベント関連付け
            this.editR.LimitTextChanged += new CustomLimitTextBox.LimitTextChangedHandler(Edit_LimitTextChanged);
            this.editG.LimitTextChanged += new CustomLimitTextBox.LimitTextChangedHandler(Edit_LimitTextChanged);
            this.editB.LimitTextChanged += new CustomLimitTextBox.LimitTextChangedHandler(Edit_LimitTextChanged);
        }

        // #############################################################################
        // 外観変更
        // #############################################################################
        private void Apply_AppTheme()
        {
            string themeName = (AppParam.AppTheme == LibParam.AppTheme.Dark) ? "Dark" : "Light";
            // The close button image comes from the application's resources, in a Dark or Light
            // folder that matches the current app theme.
            string imagePath = "pack://application:,,,/OBRARIX Software;component/Resource/" + themeName;
            button_close.Content = new Image()
            {
                Source = new BitmapImage(new Uri(imagePath + "/icon-close@2x.png", UriKind.Absolute)),
                Stretch = Stretch.None
            };
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Picker events are wired here and unwired in Window_Unloaded. The explicit
            // Update_DispItem below fills the boxes whether or not SetColor raises ColorChanged.
            colorPicker.ColorChanged += new CustomColorPicker.ColorChangedHandler(this.ColorChanged);
            colorPicker.InitControl();
            colorPicker.SetColor(selectColor);

            // Every load starts in decimal mode. Update_HexMode must run before Update_DispItem so
            // the boxes are in the mode of the text written next.
            checkHex.IsChecked = false;
            Update_HexMode(checkHex.IsChecked.Value);
            Update_DispItem();
        }

        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            // Removing with a new delegate instance works because delegates compare equal by
            // target and method.
            editR.LimitTextChanged -= new CustomLimitTextBox.LimitTextChangedHandler(Edit_LimitTextChanged);
            editG.LimitTextChanged -= new CustomLimitTextBox.LimitTextChangedHandler(Edit_LimitTextChanged);
            editB.LimitTextChanged -= new CustomLimitTextBox.LimitTextChangedHandler(Edit_LimitTextChanged);

            colorPicker.ColorChanged -= new CustomColorPicker.ColorChangedHandler(ColorChanged);
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            this.PreviewKeyDown -= HandleEsc;
            ((MainWindow)Application.Current.MainWindow).CloseSubDialog -= CloseDialogFromMain;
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
            button_cancel_Click(null, null);
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Only the top 12 pixels of gridWindow act as a drag strip for moving the window.
            if (e.GetPosition(gridWindow).Y < 12)
            {
                DragMove();
            }
        }

        private void ColorChanged(object sender, EventArgs e)
        {
            Update_DispItem();
        }

        private void Update_DispItem()
        {
            Color color = colorPicker.GetColor();
            colorImage.Background = new SolidColorBrush(color);

            ignoreText = true;
            if (checkHex.IsChecked.Value)
            {
                // {0:x} gives lowercase hex with no padding, so (255, 128, 10) shows as "ff",
                // "80", "a", and in decimal as "255", "128", "10".
                editR.SetText(string.Format("{0:x}", color.R));
                editG.SetText(string.Format("{0:x}", color.G));
                editB.SetText(string.Format("{0:x}", color.B));
            }
            else
            {
                editR.SetText(color.R.ToString());
                editG.SetText(color.G.ToString());
                editB.SetText(color.B.ToString());
            }
            ignoreText = false;
        }

        private void Update_HexMode(bool hexMode)
        {
            LibParam.CustomLimitEditMode editMode = hexMode ? LibParam.CustomLimitEditMode.Hex : LibParam.CustomLimitEditMode.Int;

            // Init may change the box text, so the guard is raised here too.
            ignoreText = true;
            editR.Init(editMode);
            editG.Init(editMode);
            editB.Init(editMode);
            ignoreText = false;
        }

        private void CheckHex_Click(object sender, RoutedEventArgs e)
        {
            Update_HexMode(checkHex.IsChecked.Value);
            Update_DispItem();
        }

        private void Edit_LimitTextChanged(object sender, TextChangedEventArgs e)
        {
            if (ignoreText == true)
            {
                return;
            }

            int r, g, b;
            if (checkHex.IsChecked.Value)
            {
                // A failed TryParse leaves 0, so an empty or invalid box counts as 0. In hex,
                // "ffffffff" parses to -1.
                int.TryParse(editR.GetText(), NumberStyles.AllowHexSpecifier, null, out r);
                int.TryParse(editG.GetText(), NumberStyles.AllowHexSpecifier, null, out g);
                int.TryParse(editB.GetText(), NumberStyles.AllowHexSpecifier, null, out b);
            }
            else
            {
                int.TryParse(editR.GetText(), out r);
                int.TryParse(editG.GetText(), out g);
                int.TryParse(editB.GetText(), out b);
            }
            // Clamping keeps each channel in 0 to 255 before the byte cast, for example 300
            // becomes 255 and -1 becomes 0.
            r = Math.Max(0, Math.Min(r, 255));
            g = Math.Max(0, Math.Min(g, 255));
            b = Math.Max(0, Math.Min(b, 255));

            Color color = Color.FromRgb((byte)r, (byte)g, (byte)b);
            colorPicker.SetColor(color);

            // Rewrites the boxes with the clamped value, so typing "300" is shown back as "255".
            Update_DispItem();
        }

        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            selectColor = colorPicker.GetColor();
            Close();
        }

        private void button_cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
