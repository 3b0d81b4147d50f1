/*
 * Builds a fixed-size summary image of the connected keyboard, shows it in this dialog, and can
 * save it as a PNG or export the key-stroke ranking as CSV. createOutputImage draws the whole
 * canvas in layers: the background and optional wallpaper, a header with user and device names, a
 * shadowed user icon, either four APC level tiles or a heat-map legend with a ranking table, and
 * finally the keyboard drawing from PreviewCreateKeyboardImage. Each checkbox click rebuilds the
 * complete image through UpdateDisplayPreview, and saving a PNG rebuilds it again instead of
 * reusing the preview. Heat-map counts are read from the device once, when the window loads, into
 * backupKeyboardHeatmap; the key colouring and the ranking both read that snapshot. Each heat-map
 * render replaces _new_keyrank, and the CSV export writes that collection.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.IO;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SelviRen;

using Microsoft.Win32;
using System.Collections.ObjectModel;

namespace VELMEVIK
{
    public partial class DialogPreview : Window
    {

        /// <summary>
        /// Format flags combined with |, in the manner of a text-drawing call: the low bits select
        /// horizontal alignment, 0x10 to 0x40 select vertical placement, and 0x1000 or 0x2000
        /// select weight. DrawText and DrawKeytopText test each bit on its own, so callers can mix
        /// one flag from each group.
        /// </summary>
        public enum DTFormat
        {
            Left   = 0x0001,
            Center = 0x0002,
            Right  = 0x0004,
            Top = 0x0010,
            VCenter = 0x0020,
            Bottom = 0x0040,
            /// <summary>
            /// Normal is zero, so OR-ing it into a format changes nothing; it only makes the
            /// default weight visible at the call site.
            /// </summary>
            Normal = 0x0,
            Light = 0x1000,
            Bold = 0x2000,
        };


        /// <summary>
        /// Content for one APC level tile, consumed by drawApcInfo. keyCount and keyPercent are
        /// already formatted strings, and keyBrush carries the level colour used for the tile's
        /// caption.
        /// </summary>
        public class PreviewApcSettingsItem
        {
            public ImageSource keyImage { get; set; }
            public string keyText { get; set; }
            public Brush keyBrush { get; set; }
            public string keyCount { get; set; }
            public string keyPercent { get; set; }
        };
        /// <summary>
        /// Side of the keymap shown by the preview. The constructor seeds it from
        /// AppParam.keymapDispSide, and a click on a surface box changes only this field, which the
        /// key-label drawing and Update_KeymapSurfeceControl read.
        /// </summary>
        private AppParam.KeymapSide keymapDispSide;
        /// <summary>
        /// Per-key stroke counts read once by Backup_KeyboardHeatmap, indexed in the same order as
        /// KeytopList. The field stays null until the window loads, or for good if the device is
        /// not a KeyboardEntryR3.
        /// </summary>
        private uint[] backupKeyboardHeatmap = null;

        /// <summary>
        /// Ranking rows for keys with at least one stroke, in descending count order once ranked.
        /// Each heat-map render replaces the collection; until then it is the empty collection from
        /// this initializer, and a CSV export writes only the header row.
        /// </summary>
        private ObservableCollection<KeyRankEntry> _new_keyrank = new ObservableCollection<KeyRankEntry>();

        /// <summary>
        /// Sets every checkbox from AppParam before anything is drawn. The first render happens
        /// later, in Window_Loaded, after the heat map has been captured.
        /// </summary>
        public DialogPreview()
        {
            InitializeComponent();

            // PreviewKeyDown is a tunnelling event, so the window sees Escape before a focused
            // child control can handle it.
            this.PreviewKeyDown += HandleEsc;
            ((MainWindow)System.Windows.Application.Current.MainWindow).CloseSubDialog += CloseDialogFromMain;

            // The key-colour overlay (APC levels or heat map) always starts on, whatever it was
            // the last time the dialog was open.
            checkKeyColor.IsChecked = true;

            // Keymap labels start shown whenever the stored display mode is not 0.
            checkKeyMapping.IsChecked = (uint)AppParam.keymapDispMode != 0;

            SelviRen.KeyboardEntryR3 kbd = AppParam.Device as SelviRen.KeyboardEntryR3;
            // The wallpaper path is built as the roaming AppData folder, then the app work path,
            // then the wallpaper file name. PreviewCreateKeyboardImage builds the same path again,
            // so the two must stay in step.
            string appWorkPath = LibUtil.PathAddBackslash(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
            appWorkPath += AppParam.APP_WORK_PATH;
            appWorkPath += AppParam.KEY_WALLPAPER_FILE;
            // Top panel wallpaper is offered only if the keyboard supports it and the wallpaper
            // file exists.
            check_TopPanel.IsEnabled = kbd.keyboardSupport_TopPanelCustom ? File.Exists(appWorkPath) : false;
            // IsChecked depends on IsEnabled, so a disabled box never starts checked, even if the
            // stored switch is on.
            check_TopPanel.IsChecked = check_TopPanel.IsEnabled && AppParam.KeyboardWallpaperSwitch;
            // Visibility depends only on the support flag. A keyboard that supports a custom panel
            // but has no wallpaper file therefore shows the box, disabled and unchecked.
            check_TopPanel.Visibility = kbd.keyboardSupport_TopPanelCustom ? Visibility.Visible : Visibility.Collapsed;

            // The app-wallpaper box is enabled and checked by the same condition, so it starts
            // checked whenever it can be used at all.
            check_Wallpaper.IsEnabled = AppParam.AppWallpaperIsEnable || KeyboardEnumurator.isCollaboWallpaperModel(kbd.keyboardCaseColor);
            check_Wallpaper.IsChecked = AppParam.AppWallpaperIsEnable || KeyboardEnumurator.isCollaboWallpaperModel(kbd.keyboardCaseColor);

            // Both surface boxes get the same theme-dependent text colour.
            Color themeTextColor = AppParam.AppTheme == LibParam.AppTheme.Dark ? Color.FromRgb(0x67, 0x67, 0x67) : Color.FromRgb(0xda, 0xda, 0xda);
            NormalSurfce.Foreground = new SolidColorBrush(themeTextColor);
            FunctionSurfce.Foreground = new SolidColorBrush(themeTextColor);
            // The side must be copied before Update_KeymapSurfeceControl, which reads
            // keymapDispSide to decide which surface box to check.
            keymapDispSide = AppParam.keymapDispSide;
            Update_KeymapSurfeceControl();

            // Runs last, replacing the close button's content with the themed icon.
            Apply_AppTheme();
        }
        /// <summary>
        /// Picks the "Dark" or "Light" resource folder to match the app theme and puts the close
        /// icon into the button. Stretch.None draws the icon at its native size.
        /// </summary>
        private void Apply_AppTheme()
        {
            string theme = AppParam.AppTheme == LibParam.AppTheme.Dark ? "Dark" : "Light";
            string imagePath = string.Format("pack://application:,,,/OBRARIX Software;component/Resource/{0}/icon-close@2x.png",theme);
            button_close.Content = new Image
            {
                Source = new BitmapImage(new Uri(imagePath, UriKind.Absolute)),
                Stretch = Stretch.None,
            };
        }
        /// <summary>
        /// Runs once, when the window is shown, after the checkbox states from the constructor are
        /// in place.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The heat map must be captured before the first preview, or the preview would show an
            // empty map.
            Backup_KeyboardHeatmap();
            UpdateDisplayPreview();
        }
        /// <summary>
        /// Undoes both subscriptions made in the constructor.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Handlers are removed on close so the main window keeps no reference to this dialog.
            this.PreviewKeyDown -= HandleEsc;
            ((MainWindow)System.Windows.Application.Current.MainWindow).CloseSubDialog -= CloseDialogFromMain;
        }
        /// <summary>
        /// Escape closes without setting DialogResult, so a modal ShowDialog call returns false, as
        /// it does for Cancel.
        /// </summary>
        private void HandleEsc(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
                this.Close();
        }
        /// <summary>
        /// Raised by the main window's CloseSubDialog event, for instance when the main window
        /// wants its sub-dialogs gone.
        /// </summary>
        private void CloseDialogFromMain(object sender, EventArgs e)
        {
            // Closing from the main window counts as a cancel.
            button_cancel_Click(null, null);
        }

        /// <summary>
        /// Starts a window drag only when the press falls inside borderWindow. The rectangle sits
        /// at 0,0 because GetPosition reports the point in borderWindow's own coordinates.
        /// </summary>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Rect rect = new Rect(0, 0, borderWindow.ActualWidth, borderWindow.ActualHeight);
            if (rect.Contains(e.GetPosition(borderWindow)))
                DragMove();
        }
        // HITMAP
        private void Backup_KeyboardHeatmap()
        {
            SelviRen.KeyboardEntryR3 kbd = AppParam.Device as SelviRen.KeyboardEntryR3;

            if (kbd != null)
            {
                // The array is indexed like KeytopList, so non-Button keys and failed reads stay 0
                // and are treated as unused.
                backupKeyboardHeatmap = new uint[kbd.KeytopList.Length];
                for(int i = 0; i < kbd.KeytopList.Length; i++)
                {
                    uint outHeatmap;
                    // The device is asked for index Code - 1, clamped at 0. Code 5 reads index 4,
                    // and codes 1 and 0 both read index 0.
                    if (kbd.KeytopList[i].Type == LibParam.KeytopEntryType.Button &&
                        kbd.R3_GetKeyHeatMap(Math.Max(kbd.KeytopList[i].Code - 1, 0), out outHeatmap) == LibParam.AppError.NoError)
                    {
                        backupKeyboardHeatmap[i] = outHeatmap;
                    }

                }
            }
        }
        /// <summary>
        /// Bounds-unchecked read of the snapshot; index must be a KeytopList position, as every
        /// caller passes.
        /// </summary>
        private uint Get_KeyboardHeatmap(int index)
        {
            // Returns 0 when no snapshot was taken, so all heat map code sees an empty map instead
            // of failing.
            if (backupKeyboardHeatmap == null)
                return 0;
            return backupKeyboardHeatmap[index];
        }

        //更新
        private LibParam.AppError CreateUserImage(out ImageSource outImage, Rect rcImage)
        {
            LibParam.AppError ret = LibParam.AppError.NoError;

            // Everything drawn into this visual is rendered to the output bitmap once the using
            // block closes the context.
            DrawingVisual drawingVisual = new DrawingVisual();

            using (DrawingContext dc = drawingVisual.RenderOpen())
            {

                // create mask
                DrawingVisual maskVisual = new DrawingVisual();
                using (DrawingContext maskedContext = maskVisual.RenderOpen())
                {
                    // The mask starts 10 pixels left of the image so the left corners are rounded
                    // outside the visible area and only the right corners show rounding.
                    maskedContext.DrawRoundedRectangle(new SolidColorBrush(Colors.White), null, new Rect(-10, 0, rcImage.Width + 10, rcImage.Height), 16, 16);
                }

                // The mask is rasterised at 96 dpi, so one unit is one pixel. Clear leaves the
                // bitmap transparent outside the white rounded shape, and only that alpha matters
                // for the opacity mask.
                RenderTargetBitmap maskRTB = new RenderTargetBitmap((int)rcImage.Width, (int)rcImage.Height, 96, 96, PixelFormats.Pbgra32);
                maskRTB.Clear();
                maskRTB.Render(maskVisual);

                // The opacity mask applies to everything drawn until the matching Pop, which here
                // is only the photo.
                dc.PushOpacityMask(new ImageBrush(maskRTB));

                string appWorkPath = LibUtil.PathAddBackslash(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
                appWorkPath += AppParam.APP_WORK_PATH;
                appWorkPath += AppParam.USER_IMAGE_FILE;
                BitmapImage bIcon = null;
                // Falls back to the themed stock photo when the user file is missing or fails to
                // load.
                if (!File.Exists(appWorkPath) || LibUtil.LoadImageFile(appWorkPath, out bIcon) != LibParam.AppError.NoError)
                {
                    string theme = AppParam.AppTheme == LibParam.AppTheme.Dark ? "Dark/user-photo-copy@2x.png" : "Light/user-photo-copy@2x.png";
                    bIcon = new BitmapImage(new Uri("pack://application:,,,/OBRARIX Software;component/Resource/"+ theme, UriKind.Absolute));
                }

                // The photo is stretched to the full rectangle without keeping its aspect ratio.
                dc.DrawImage(bIcon, new Rect(0, 0, rcImage.Width, rcImage.Height));

                dc.Pop(); //opacity mask
            }

            // The size is truncated to whole pixels, so a 210.7-wide rectangle gives a 210-pixel
            // bitmap.
            RenderTargetBitmap rtb = new RenderTargetBitmap((int)rcImage.Width, (int)rcImage.Height, 96, 96, PixelFormats.Pbgra32);
            rtb.Clear();
            rtb.Render(drawingVisual);
            outImage = rtb;

            return ret;
        }
        /// <summary>
        /// Draws one string inside rc with the flag-selected alignment and weight. The
        /// constructor's size 30 and black brush are placeholders that SetFontSize and
        /// SetForegroundBrush replace, and the text wraps at rc.Width and is cut at rc.Height.
        /// </summary>
        public void DrawText(DrawingContext dc, string text, Rect rc, double size, Color color, DTFormat format)
        {
            FormattedText ft = new FormattedText(
                text,
                System.Globalization.CultureInfo.CurrentCulture,
                System.Windows.FlowDirection.LeftToRight,
                new Typeface("SegoeUI"),
                30.0,
                System.Windows.Media.Brushes.Black
                );
            // With MaxTextHeight set, lines that do not fit the box are dropped rather than drawn
            // outside it.
            ft.MaxTextWidth = rc.Width;
            ft.MaxTextHeight = rc.Height;
            ft.SetForegroundBrush(new SolidColorBrush(color));
            ft.SetFontStyle(FontStyles.Normal);
            ft.SetFontSize(size);
            // Light takes priority over Bold when both are set.
            ft.SetFontWeight((format & DTFormat.Light) != 0 ? FontWeights.Light : (format & DTFormat.Bold) != 0 ? FontWeights.Bold : FontWeights.Normal);
            ft.SetFontFamily("SegoeUI");
            // Center wins over Left and Right when several alignment flags are set; no flag means
            // left aligned.
            ft.TextAlignment = (format & DTFormat.Center) != 0 ? TextAlignment.Center : (format & DTFormat.Left) != 0 ? TextAlignment.Left : (format & DTFormat.Right) != 0 ? TextAlignment.Right : TextAlignment.Left;
            if ((format & DTFormat.VCenter) != 0)
            {
                // Only VCenter and Bottom change vertical position; Top and no flag both draw from
                // the top edge.
                dc.DrawText(ft, new Point(rc.Left, rc.Top + (rc.Height / 2 - ft.Height / 2)));
            }
            else if ((format & DTFormat.Bottom) != 0)
            {
                // Example: rc top 100 and height 40 with text 30 high gives y = 140 - 30 = 110, so
                // the last line touches the bottom edge.
                dc.DrawText(ft, new Point(rc.Left, rc.Bottom - ft.Height));
            }
            else
            {
                dc.DrawText(ft, new Point(rc.Left, rc.Top));
            }
        }
        /// <summary>
        /// Draws a key label. The keytop rectangle sets where the text starts and the frame
        /// rectangle sets how far it may run, so long labels can spill past the keytop into the
        /// surrounding frame.
        /// </summary>
        public void DrawKeytopText(DrawingContext dc, string text, Rect rcFrame, Rect rcKeyttop, double size, Color color, DTFormat format)
        {
            FormattedText ft = new FormattedText(
                text,
                System.Globalization.CultureInfo.CurrentCulture,
                System.Windows.FlowDirection.LeftToRight,
                new Typeface("SegoeUI"),
                30.0,
                System.Windows.Media.Brushes.Black
                );

            Rect rect = rcKeyttop;
            // Labels are shifted 4 right and 2 down inside the keytop and may extend to the
            // frame's right and bottom edge.
            rect.Offset(4, 2); //add offset
            // Example: a keytop at x 50 inside a frame whose right edge is 90 gives a label box
            // starting at 54 and 36 wide.
            rect.Width = rcFrame.Right - rect.Left;
            rect.Height = rcFrame.Bottom - rect.Top;

            ft.MaxTextWidth = rect.Width;
            ft.MaxTextHeight = rect.Height;
            ft.SetForegroundBrush(new SolidColorBrush(color));
            ft.SetFontStyle(FontStyles.Normal);
            ft.SetFontSize(size);
            ft.SetFontWeight((format & DTFormat.Light) != 0 ? FontWeights.Light : (format & DTFormat.Bold) != 0 ? FontWeights.Bold : FontWeights.Normal);
            ft.SetFontFamily("SegoeUI");
            ft.TextAlignment = (format & DTFormat.Center) != 0 ? TextAlignment.Center : (format & DTFormat.Left) != 0 ? TextAlignment.Left : (format & DTFormat.Right) != 0 ? TextAlignment.Right : TextAlignment.Left;
            
            if ((format & DTFormat.VCenter) != 0)
            {
                // Vertical centring measures against the keytop height but keeps the 4-pixel left
                // inset.
                rect = rcKeyttop;
                rect.Offset(4, 0); //add offset
                rect.Width -= 4;
                // Only the vertical position comes from the keytop centre; width and height are
                // then recomputed against the frame, so wrapping matches the other branches.
                rect.Y = rect.Top + (rect.Height / 2 - ft.Height / 2);
                rect.Width = rcFrame.Right - rect.Left;
                rect.Height = rcFrame.Bottom - rect.Top;

                dc.DrawText(ft, new Point(rect.Left, rect.Top));

            }
            else if ((format & DTFormat.Bottom) != 0)
            {
                // rect.Bottom equals rcFrame.Bottom after the size set above, so bottom-aligned
                // labels end at the frame edge, not at the keytop edge.
                dc.DrawText(ft, new Point(rect.Left, rect.Bottom - ft.Height));
            }
            else
            {
                // Top placement, and the no-flag case, put the label 2 units below the keytop top
                // and 4 to the right of its left edge.
                dc.DrawText(ft, new Point(rect.Left, rect.Top));
            }
        }
        /// <summary>
        /// Draws one APC summary tile at fixed offsets inside rcApc: the level icon at the left,
        /// the level name 85 below the top, the key count right-aligned in the first 159 units, a
        /// unit label at +164, a 2-unit rule at +71, and the percentage at +139, +77. Colours
        /// follow the theme except for the level name.
        /// </summary>
        private void drawApcInfo(DrawingContext dc, Rect rcApc, PreviewApcSettingsItem apcInfo)
        {
            Color baseColor = AppParam.AppTheme == LibParam.AppTheme.Dark ? Colors.White : Color.FromRgb(0x14, 0x14, 0x14);

            Rect rcImage = new Rect(rcApc.X + 3, rcApc.Y, 64, 73);
            // The icon is stretched into 64 by 73 whatever its own size.
            dc.DrawImage(apcInfo.keyImage, rcImage);
            // The caption box starts 2 left of the tile and is drawn in keyBrush, so each level
            // name matches its key overlay colour.
            Rect rcText = new Rect(rcApc.Left - 2, rcApc.Top + 85, rcApc.Width, rcApc.Height);
            FormattedText text = new FormattedText(
                apcInfo.keyText, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                new Typeface("SegoeUI"), 24.0, apcInfo.keyBrush);
            text.MaxTextWidth = rcText.Width;
            text.MaxTextHeight = rcText.Height;
            text.SetFontStyle(FontStyles.Normal);
            text.SetFontWeight(FontWeights.Normal);
            text.TextAlignment = TextAlignment.Left;
            dc.DrawText(text, new Point(rcText.Left, rcText.Top));

            // The count is right-aligned in a 159-wide box, so its last digit ends just left of
            // the unit label placed at +164.
            rcText = new Rect(rcApc.Left, rcApc.Top + 14, 159, rcApc.Height);
            text = new FormattedText(
                apcInfo.keyCount.ToString(), CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                new Typeface("SegoeUI"), 48.0, new SolidColorBrush(baseColor));
            text.MaxTextWidth = rcText.Width;
            text.MaxTextHeight = rcText.Height;
            text.SetFontStyle(FontStyles.Normal);
            text.TextAlignment = TextAlignment.Right;
            dc.DrawText(text, new Point(rcText.Left, rcText.Top));
            rcText = new Rect(rcApc.Left + 164, rcApc.Top + 33, rcApc.Width, rcApc.Height);
            text = new FormattedText(
                Properties.Resources.PreviewKeys, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                new Typeface("SegoeUI"), 30.0, new SolidColorBrush(baseColor));
            text.MaxTextWidth = rcText.Width;
            text.MaxTextHeight = rcText.Height;
            text.SetFontStyle(FontStyles.Normal);
            text.SetFontWeight(FontWeights.Light);
            text.TextAlignment = TextAlignment.Left;
            dc.DrawText(text, new Point(rcText.Left, rcText.Top));

            Rect rcLine = new Rect(rcApc.Left, rcApc.Top, rcApc.Width, rcApc.Height);
            Pen pen = new Pen(new SolidColorBrush(baseColor), 2);
            // The rule runs from 80 units in to the tile's right edge; with a 219-wide tile it
            // ends at x + 219.
            dc.DrawLine(pen, new Point(rcLine.Left + 80, rcLine.Top + 71), new Point(rcLine.Right, rcLine.Top + 71));

            // The percentage sits below the rule, 77 units from the tile top.
            rcText = new Rect(rcApc.Left + 139, rcApc.Top + 77, rcApc.Width, rcApc.Height);
            text = new FormattedText(
                apcInfo.keyPercent, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                new Typeface("SegoeUI"), 30.0, new SolidColorBrush(baseColor));
            text.MaxTextWidth = rcText.Width;
            text.MaxTextHeight = rcText.Height;
            text.SetFontStyle(FontStyles.Normal);
            text.SetFontWeight(FontWeights.Light);
            text.TextAlignment = TextAlignment.Left;
            dc.DrawText(text, new Point(rcText.Left, rcText.Top));
        }

        /// <summary>
        /// Maps value linearly from minimum..maximum onto a blue-green-red scale and returns it
        /// with fixed half alpha. Both the key heat circles and the legend bar use it.
        /// </summary>
        private Color to_argb(double minimum, double maximum, double value)
        {
            // t runs 0..2 across the range: 0 gives pure blue, 1 gives pure green, 2 gives pure
            // red. E.g. min 10, max 110, value 60 gives t=1, so r=0, b=0, g=255. Only red or blue
            // is ever nonzero, so g never underflows while value stays in range.
            double t = 2 * (value - minimum) / (maximum - minimum);
            // b falls from 255 at t = 0 to 0 at t = 1 and is clamped at 0 above that; r stays 0 up
            // to t = 1 and rises to 255 at t = 2.
            byte b = (byte)Math.Max(0.0, 255 * (1 - t));
            byte r = (byte)Math.Max(0.0, 255 * (t - 1));
            // Example: t = 0.5 gives b = (byte)127.5 = 127, r = 0 and g = 255 - 127 = 128, a
            // blue-green mix.
            byte g = (byte)(255 - b - r);
            // Half alpha lets the keyboard art show through the heat or level colour drawn over a
            // key.
            byte a = 127;

            return Color.FromArgb(a, r, g, b);
        }

        /// <summary>
        /// Writes the current composed image to filePath as a single-frame PNG and returns
        /// FileWrite if the stream or encoder throws. The result of createOutputImage is
        /// overwritten by the save result.
        /// </summary>
        private LibParam.AppError saveImage(string filePath)
        {
            LibParam.AppError ret = LibParam.AppError.NoError;

            BitmapSource bmpSrc;
            // The image is rebuilt from the current checkbox state, so the saved file matches the
            // preview.
            ret = createOutputImage(out bmpSrc);

            // Save bitmap
            FileStream fileStream = null;
            try
            {
                // FileMode.Create replaces any existing file at the path.
                fileStream = new FileStream(filePath, FileMode.Create);

                PngBitmapEncoder endoer = new PngBitmapEncoder();
                // BitmapFrame.Create wraps the rendered bitmap as the PNG's only frame.
                endoer.Frames.Add(BitmapFrame.Create(bmpSrc));

                endoer.Save(fileStream);
            }
            catch (Exception)
            {
                // Any encoding or file error is reported as FileWrite.
                ret = LibParam.AppError.FileWrite;
            }
            finally
            {
                // The stream is closed in finally, so a failed encode does not leave the file
                // handle open.
                if (fileStream != null)
                    fileStream.Close();
            }


            return ret;
        }

        /// <summary>
        /// Asks for a PNG path, saves the composed image there, and closes the dialog with
        /// DialogResult true. If the user cancels the save dialog, this dialog stays open.
        /// </summary>
        private void button_ok_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The starting folder comes from the last saved image path; both an empty string
                // and a lone backslash are treated as no folder.
                string curDirPath = LibUtil.PathAddBackslash(LibUtil.GetDirectoryName(AppParam.OutputImagePath));
                // Falls back to the Documents folder when no previous path is stored or its folder
                // no longer exists.
                if (curDirPath == "" || curDirPath == "\\" || Directory.Exists(curDirPath) == false)
                    curDirPath = LibUtil.PathAddBackslash(Environment.GetFolderPath(Environment.SpecialFolder.Personal));

                SaveFileDialog saveFileDialog = new SaveFileDialog();
                // The folder goes through NormalizationPath and the file name is reused, so the
                // save dialog reopens on the previous choice.
                saveFileDialog.InitialDirectory = LibUtil.NormalizationPath(curDirPath);
                saveFileDialog.FileName = Path.GetFileName(AppParam.OutputImagePath);
                saveFileDialog.Filter = Properties.Resources.PreviewImageExt;

                // The mask covers the dialog while the modal save dialog is open and is hidden
                // again afterwards.
                grid_dialog_mask.Visibility = Visibility.Visible;
                // Passing this as owner keeps the save dialog modal to the preview. The cast to
                // bool assumes ShowDialog returns a value, which it does once the dialog closes.
                bool result = (bool)saveFileDialog.ShowDialog(this);
                grid_dialog_mask.Visibility = Visibility.Hidden;

                if (result)
                {
                    // The chosen path is stored before saving so the next save starts in the same
                    // folder; the dialog closes even if saving fails.
                    AppParam.OutputImagePath = saveFileDialog.FileName;

                    // create image
                    saveImage(AppParam.OutputImagePath);

                    // close dialog
                    this.DialogResult = true;
                    this.Close();
                }
            }
            catch (Exception err)
            {
                // Errors from building the paths or showing the dialog are logged and shown in a
                // message box, and the preview dialog stays open.
                Log.WriteLine(err.Message);
                AppUtil2.MessageBox(this, err.Message);
                return;
            }
        }

        // CSV File ExportdeKeyboardHeat Key Rank
        char[] csvFindChar = { '"', ',', '\t', '\r', '\n' };
        /// <summary>
        /// Returns str ready for one CSV field, quoted only when it holds a character from
        /// csvFindChar. Example: a,b becomes "a,b", and He said "hi" becomes "He said ""hi""" with
        /// the inner quotes doubled.
        /// </summary>
        private string strToCsvText(string str)
        {
            if (str.IndexOfAny(csvFindChar) != -1)
            {
                // Fields holding a quote, comma, tab or line break are wrapped in quotes with
                // inner quotes doubled, following the usual CSV rule.
                return str = "\"" + str.Replace("\"", "\"\"") + "\"";
            }
            else
            {
                return str;
            }
        }

        /// <summary>
        /// Writes a four-column CSV (rank, key, Fn key, strokes) from the ranking built by the last
        /// heat-map render. The StreamWriter(string) constructor writes UTF-8 and overwrites an
        /// existing file.
        /// </summary>
        private LibParam.AppError saveCSV(string filePath)
        {
            LibParam.AppError ret = LibParam.AppError.NoError;
            StreamWriter sw = null;

            try
            {
                sw = new StreamWriter(filePath);

                // The header row uses localised column names, escaped the same way as the data.
                string  strLine  = strToCsvText(Properties.Resources.HeatmapRank)    + ",";
                        strLine += strToCsvText(Properties.Resources.HeatmapKey)     + ",";
                        strLine += strToCsvText(Properties.Resources.HeatmapKeyFn)   + ",";
                        strLine += strToCsvText(Properties.Resources.HeatmapStrokes) ;

                sw.WriteLine(strLine);
                // Every ranked entry is written, including those past the top ten that the image
                // does not show, in the same descending-count order.
                for (int i = 0; i < _new_keyrank.Count; i++)
                {
                    // CountText uses group separators, so 1234 strokes becomes 1,234 and is quoted
                    // because it contains a comma; Rank is a plain integer and is never quoted.
                    strLine  = strToCsvText(_new_keyrank[i].Rank.ToString())    + ",";
                    strLine += strToCsvText(_new_keyrank[i].KeyName)            + ",";
                    strLine += strToCsvText(_new_keyrank[i].KeyNameFn)          + ",";
                    strLine += strToCsvText(_new_keyrank[i].CountText);

                    sw.WriteLine(strLine);
                }

            }
            catch (Exception)
            {
                // Any write failure is reported as FileWrite; the writer is closed either way.
                ret = LibParam.AppError.FileWrite;
            }
            finally
            {
                if (sw != null)
                    sw.Close();
            }

            return ret;
        }

        /// <summary>
        /// Same flow as button_ok_Click, but for the CSV export. It uses its own remembered path in
        /// AppParam.OutputCsvPath, and also closes the dialog with DialogResult true after writing.
        /// </summary>
        private void button_CSV_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A missing or vanished folder falls back to the Documents folder, exactly as for
                // the image path.
                string curDirPath = LibUtil.PathAddBackslash(LibUtil.GetDirectoryName(AppParam.OutputCsvPath));
                if (curDirPath == "" || curDirPath == "\\" || Directory.Exists(curDirPath) == false)
                    curDirPath = LibUtil.PathAddBackslash(Environment.GetFolderPath(Environment.SpecialFolder.Personal));

                SaveFileDialog saveFileDialog = new SaveFileDialog();
                saveFileDialog.InitialDirectory = LibUtil.NormalizationPath(curDirPath);
                saveFileDialog.FileName = Path.GetFileName(AppParam.OutputCsvPath);
                saveFileDialog.Filter = Properties.Resources.PreviewExportCsvExt;

                // The mask is shown only while the modal save dialog is open.
                grid_dialog_mask.Visibility = Visibility.Visible;
                bool result = (bool)saveFileDialog.ShowDialog(this);
                grid_dialog_mask.Visibility = Visibility.Hidden;

                if (result)
                {
                    // The CSV path is remembered separately from the image path.
                    AppParam.OutputCsvPath = saveFileDialog.FileName;

                    // create CSV
                    saveCSV(AppParam.OutputCsvPath);

                    // close dialog
                    this.DialogResult = true;
                    this.Close();
                }
            }
            catch (Exception err)
            {
                // Failures are logged and shown in a message box, and the dialog stays open,
                // matching the image export.
                Log.WriteLine(err.Message);
                AppUtil2.MessageBox(this, err.Message);
                return;
            }
        }

        /// <summary>
        /// Also reached from CloseDialogFromMain with null arguments, which it ignores.
        /// </summary>
        private void button_cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        /// <summary>
        /// Toggling the overlay needs a full rebuild because the overlay is baked into the keyboard
        /// bitmap.
        /// </summary>
        private void checkKeyColor_Click(object sender, RoutedEventArgs e)
        {
            UpdateDisplayPreview();
        }

        /// <summary>
        /// The preview is rebuilt first and the surface boxes second; both read checkKeyMapping, so
        /// their order does not change the result.
        /// </summary>
        private void checkKeyMapping_Click(object sender, RoutedEventArgs e)
        {
            UpdateDisplayPreview();
            Update_KeymapSurfeceControl();
        }

        /// <summary>
        /// The panel wallpaper is drawn inside PreviewCreateKeyboardImage, so the whole image is
        /// rebuilt.
        /// </summary>
        private void check_TopPanel_Click(object sender, RoutedEventArgs e)
        {
            UpdateDisplayPreview();
        }

        /// <summary>
        /// The app wallpaper is the canvas background, drawn first in createOutputImage.
        /// </summary>
        private void check_Wallpaper_Click(object sender, RoutedEventArgs e)
        {
            UpdateDisplayPreview();
        }

        /// <summary>
        /// Recomposes the full image from the current checkbox states and shows it; the result code
        /// is ignored.
        /// </summary>
        private void UpdateDisplayPreview()
        {
            BitmapSource bmpSrc;
            createOutputImage(out bmpSrc);
            previewView.Source = bmpSrc;
        }
        

        /// <summary>
        /// Clicking either surface box also switches keymap labels on, so a single click both
        /// enables the labels and picks the side.
        /// </summary>
        private void keyMapSurfece_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            checkKeyMapping.IsChecked = true;
            // Clicking either surface box turns on keymap display and selects that side.
            keymapDispSide = (sender == NormalSurfce ? AppParam.KeymapSide.Normal : AppParam.KeymapSide.Function);
            Update_KeymapSurfeceControl();
            UpdateDisplayPreview();
			// Marking the event handled keeps the box's own mouse handling from running, so its
			// checked state comes only from Update_KeymapSurfeceControl.
			e.Handled = true;
        }
        /// <summary>
        /// Keeps the two surface boxes in step with checkKeyMapping and keymapDispSide. At most one
        /// is checked, and none when labels are off.
        /// </summary>
        private void Update_KeymapSurfeceControl()
        {
            // With keymap display off, neither surface box appears checked, though the chosen side
            // is kept.
            if (!checkKeyMapping.IsChecked.Value)
            {
                NormalSurfce.IsChecked = false;
                FunctionSurfce.IsChecked = false;
            }
            else
            {
                NormalSurfce.IsChecked = (keymapDispSide == AppParam.KeymapSide.Normal);
                FunctionSurfce.IsChecked = (keymapDispSide == AppParam.KeymapSide.Function);
            }
        }

        /// <summary>
        /// Builds the L-shaped outline of a key spanning two frames. Example: Frame[0] at 100,0
        /// sized 80x50 becomes 107,2 sized 66x40, bottom 42; Frame[1] at 120,50 sized 60x50 becomes
        /// 127,50 sized 46x39, bottom 89. That part is stretched up to start at y 2 with height 87,
        /// then an 8-unit square at 123,38 fills the inner corner, and a rounded square at 119,42
        /// is cut away to round it.
        /// </summary>
        private void CreateEnterGeometry(KeytopEntry keytop, out Geometry clipGeometry)
        {
            Rect rect = keytop.Frame[0];
            // Enter keys span two frames; the shape unites an inset upper and lower rectangle,
            // fills the inner corner with a small square, then rounds that corner by cutting out a
            // rounded square.
            rect.Inflate(-7, 0);
            rect.Y += 2; rect.Height -= 10;
            clipGeometry = new RectangleGeometry(rect, 4, 4);

            Rect rect2 = keytop.Frame[1];
            rect2.Inflate(-7, 0);
            // The lower part is trimmed 11 rather than 10, so its bottom edge ends one unit higher
            // than the single-frame keys' overlay would.
            rect2.Height -= 11;
            // The lower part is stretched up to the top of the upper part so the two overlap with
            // no gap.
            rect2.Height = rect2.Bottom - rect.Top;
            rect2.Y = rect.Y;
            Geometry geom = new RectangleGeometry(rect2, 4, 4);
            clipGeometry = new CombinedGeometry(GeometryCombineMode.Union, clipGeometry, geom);

            Rect rect3 = new Rect(rect2.X - 4, rect.Bottom - 4, 8, 8);
            geom = new RectangleGeometry(rect3);
            clipGeometry = new CombinedGeometry(GeometryCombineMode.Union, clipGeometry, geom);

            Rect rect4 = new Rect(rect3.X - 4, rect.Bottom, 8, 8);
            geom = new RectangleGeometry(rect4, 4, 4);
            clipGeometry = new CombinedGeometry(GeometryCombineMode.Exclude, clipGeometry, geom);
        }
        /// <summary>
        /// Renders the keyboard body, top panel, buttons, optional key labels and the optional APC
        /// or heat-map overlay into one bitmap at 1.25 times the body image size. Keytop
        /// coordinates are used unscaled under a scale transform.
        /// </summary>
        private void PreviewCreateKeyboardImage(out BitmapSource image)
        {
            image = null;

            KeyboardEntryR3 kbd = AppParam.Device as SelviRen.KeyboardEntryR3;

            // No image is produced without a main window or an active keyboard; callers must
            // handle a null result.
            if (System.Windows.Application.Current.MainWindow != null && kbd.IsEnable())
            {
                // Get current keyboard image path
                AppUtil2.KeyboardImages keyboardImagePath;
                // The image set depends on whether key labels are on, so the keyboard art may
                // differ between the two states.
                AppUtil2.Get_KeyboardImagePath(checkKeyMapping.IsChecked.Value, out keyboardImagePath);
                // Create Images
                BitmapImage bImgBoard = new BitmapImage(new Uri(AppParam.APP_KBD_IMG_RES_PATH + keyboardImagePath.keyBody, UriKind.Absolute));
                BitmapImage bImgPanel = new BitmapImage(new Uri(AppParam.APP_KBD_IMG_RES_PATH + keyboardImagePath.keyPanel, UriKind.Absolute));
                BitmapImage bImgButton = new BitmapImage(new Uri(AppParam.APP_KBD_IMG_RES_PATH + keyboardImagePath.keyButton, UriKind.Absolute));

                DrawingVisual drawingVisual = new DrawingVisual();

                // The keyboard is drawn at 1.25 times the image size; the transform pushed below
                // scales keytop coordinates by the same factor.
                Rect rcKeyboard = new Rect(0, 0, bImgBoard.Width * 1.25, bImgBoard.Height * 1.25);

                using (DrawingContext dc = drawingVisual.RenderOpen())
                {
                    // Draw Base
                    dc.DrawImage(bImgBoard, rcKeyboard);

                    // Draw Panel
                    {
                        // The X offset is scaled before truncation but Y is truncated before
                        // scaling, so a 3-pixel height difference gives Y = 1 * 1.25 = 1.25.
                        Rect rcPanel = new Rect((int)((bImgBoard.Width - bImgPanel.Width) / 2 * 1.25), (int)((bImgBoard.Height - bImgPanel.Height) / 2) * 1.25, bImgPanel.Width * 1.25, bImgPanel.Height * 1.25);

                        // The clip keeps the panel colour and wallpaper inside the panel's rounded
                        // corners.
                        dc.PushClip(new RectangleGeometry(rcPanel, 19, 19));

                        // The stock panel image is used when the keyboard has no custom panel or
                        // the chosen type is Image; the Color type fills the user colour; any
                        // other type draws nothing before the wallpaper step.
                        if (!kbd.keyboardSupport_TopPanelCustom || AppParam.KeyboardTopPanel == LibParam.WapllPaperType.Image)
                        {
                            dc.DrawImage(bImgPanel, rcPanel);
                        }
                        else if (AppParam.KeyboardTopPanel == LibParam.WapllPaperType.Color)
                        {
                            Brush brush = new SolidColorBrush(AppParam.KeyboardPanelUserColor);
                            dc.DrawRectangle(brush, null, rcPanel);
                        }

                        // The wallpaper is drawn after the default image or user colour, covering
                        // it when it loads.
                        if (check_TopPanel.IsChecked == true)
                        {
                            string appWorkPath = LibUtil.PathAddBackslash(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
                            appWorkPath += AppParam.APP_WORK_PATH;
                            appWorkPath += AppParam.KEY_WALLPAPER_FILE;

                            BitmapSource src;
                            // If the wallpaper does not load, whatever the step above drew stays
                            // visible.
                            if (((MainWindow)System.Windows.Application.Current.MainWindow).Load_WallpaperImage(appWorkPath, out src) == LibParam.AppError.NoError)
                            {
                                ((MainWindow)System.Windows.Application.Current.MainWindow).Change_ImageAspect(ref src, rcPanel.Width, rcPanel.Height);
                                // The wallpaper is drawn into a panel-sized target at 0,0 and
                                // blurred by the stored blur amount, then placed at rcPanel.
                                dc.RenderBlurred(rcPanel.Width, rcPanel.Height, rcPanel, AppParam.KeyboardWallpaperBlur, (DrawingContext dcBlur) =>
                                {
                                    dcBlur.DrawImage(src, new Rect(0, 0, rcPanel.Width, rcPanel.Height));
                                });

                                
                            }
                        }

                        dc.Pop(); // Clip
                    }

                    // Draw Button
                    {
                        // The button layer is centred by the same rule as the panel, including the
                        // same integer truncation.
                        Rect rcButton = new Rect((int)((bImgBoard.Width - bImgButton.Width) / 2 * 1.25), (int)((bImgBoard.Height - bImgButton.Height) / 2) * 1.25, bImgButton.Width * 1.25, bImgButton.Height * 1.25);
                        dc.DrawImage(bImgButton, rcButton);
                    }

                    // Keytop frames are in the unscaled image's coordinates; this maps them onto
                    // the 1.25 times larger drawing.
                    dc.PushTransform(new ScaleTransform(rcKeyboard.Width / bImgBoard.Width, rcKeyboard.Height / bImgBoard.Height));

                    // Draw Keymap Setting
                    if (checkKeyMapping.IsChecked == true)
                    {
                        // Calc KeytopColor
                        Color charColor;
                        if (kbd.keyboardKeytopColor == KeyboardEntryR3.ColorsRF.Black)
                        {
                            if (kbd.KeyboardSeries == KeyboardEntryR3.R3_KeyboardSeries.X1)
                            {
                                if (kbd.keyboardGx1Generation == KeyboardEntryR3.R3_KeyboardGx1Generation.GX1)
                                    charColor = Color.FromRgb(0xff, 0xff, 0xff);
                                else
                                    charColor = Color.FromRgb(0x89, 0x89, 0x89);
                            }
                            else if (kbd.KeyboardSeries == KeyboardEntryR3.R3_KeyboardSeries.R3)
                                charColor = Color.FromRgb(0x9e, 0x9e, 0x9e);
                            else if (kbd.KeyboardSeries == KeyboardEntryR3.R3_KeyboardSeries.R3S || kbd.KeyboardSeries == KeyboardEntryR3.R3_KeyboardSeries.R4)
                                charColor = Color.FromRgb(0x00, 0x00, 0x00);
                            else
                                charColor = Color.FromRgb(0x7d, 0x7d, 0x7d);
                        }
                        else if (kbd.keyboardKeytopColor == KeyboardEntryR3.ColorsRF.White)
                        {
                            if (kbd.KeyboardSeries == KeyboardEntryR3.R3_KeyboardSeries.R3S || kbd.KeyboardSeries == KeyboardEntryR3.R3_KeyboardSeries.R4)
                                charColor = Color.FromRgb(0x00, 0x00, 0x00);
                            else
                                charColor = Color.FromRgb(0x3c, 0x3c, 0x3c);
                        }
                        else if (kbd.keyboardKeytopColor == KeyboardEntryR3.ColorsRF.Ivory) charColor = Color.FromRgb(0x00, 0x00, 0x00);
                        else if (kbd.keyboardKeytopColor == KeyboardEntryR3.ColorsRF.BlueGray) charColor = Color.FromRgb(0x90, 0x90, 0xab);
                        else if (kbd.keyboardKeytopColor == KeyboardEntryR3.ColorsRF.Brown || kbd.keyboardKeytopColor == KeyboardEntryR3.ColorsRF.CollaboCU) charColor = Color.FromRgb(0x00, 0x00, 0x00);
                        else if (kbd.keyboardKeytopColor == KeyboardEntryR3.ColorsRF.CollaboCSB) charColor = Color.FromRgb(0x14, 0x14, 0x14);
                        else if (kbd.keyboardKeytopColor == KeyboardEntryR3.ColorsRF.CollaboCM) charColor = Color.FromRgb(0xff, 0xff, 0xff);
                        else if (kbd.keyboardKeytopColor == KeyboardEntryR3.ColorsRF.CollaboCNT) charColor = Color.FromRgb(0x14, 0x14, 0x14);
                        else if (kbd.keyboardKeytopColor == KeyboardEntryR3.ColorsRF.CollaboCLD) charColor = Color.FromRgb(0xff, 0xff, 0xff);
                        else charColor = Color.FromRgb(0x14, 0x14, 0x14);

                        // Draw text images
                        for (int j = 0; j < kbd.KeytopList.Count(); j++)
                        {
                            if (kbd.KeytopList[j].Type != LibParam.KeytopEntryType.Button) continue;

                            // keycode stays 0 unless a surface branch reads a code, and a 0 code
                            // draws no label.
                            int keycode = 0;

                            // Surface 0 is the standard keymap; unknown surfaces leave keycode at
                            // 0 and no label is drawn.
                            if (AppParam.keymapDispSurface == 0)
                            {
                                // Each surface reads its Normal side first and asks for the
                                // Function side only when Function display is selected.
                                kbd.R3_GetKeyCode(KeyboardEntryR3.R3_KeymapSide.A_Normal, kbd.KeytopList[j].Code - 1, out keycode);

                                // The same 0x1000 rule applies here: such a key keeps its normal
                                // label even when the Function side is shown.
                                if (keycode != 0x1000)
                                {
                                    if(keymapDispSide == AppParam.KeymapSide.Function)
                                        kbd.R3_GetKeyCode(KeyboardEntryR3.R3_KeymapSide.A_Function, kbd.KeytopList[j].Code - 1, out keycode);
                                }
                            }
                            else if (AppParam.keymapDispSurface == AppParam.KeymapSurface.B_Surface)
                            {
                                kbd.R3_GetKeyCode(KeyboardEntryR3.R3_KeymapSide.B_Normal, kbd.KeytopList[j].Code - 1, out keycode);

                                if (keycode != 0x1000)
                                {
                                    if (keymapDispSide == AppParam.KeymapSide.Function)
                                        kbd.R3_GetKeyCode(KeyboardEntryR3.R3_KeymapSide.B_Function, kbd.KeytopList[j].Code - 1, out keycode);
                                }
                            }
                            else if (AppParam.keymapDispSurface == AppParam.KeymapSurface.C_Surface)
                            {
                                kbd.R3_GetKeyCode(KeyboardEntryR3.R3_KeymapSide.C_Normal, kbd.KeytopList[j].Code - 1, out keycode);

                                if (keycode != 0x1000)
                                {
                                    if (keymapDispSide == AppParam.KeymapSide.Function)
                                        kbd.R3_GetKeyCode(KeyboardEntryR3.R3_KeymapSide.C_Function, kbd.KeytopList[j].Code - 1, out keycode);
                                }
                            }
                            else if (AppParam.keymapDispSurface == AppParam.KeymapSurface.D_Surface)
                            {
                                kbd.R3_GetKeyCode(KeyboardEntryR3.R3_KeymapSide.D_Normal, kbd.KeytopList[j].Code - 1, out keycode);

                                if (keycode != 0x1000)
                                {
                                    if (keymapDispSide == AppParam.KeymapSide.Function)
                                        kbd.R3_GetKeyCode(KeyboardEntryR3.R3_KeymapSide.D_Function, kbd.KeytopList[j].Code - 1, out keycode);
                                }
                            }
                            else
                                keycode = 0;

                            if (keycode != 0)
                            {
                                // usage2text gives the label, and isDrawTop chooses between top
                                // and vertically centred placement inside the keytop.
                                string text = KeyMap.usage2text((ushort)keycode);
                                bool isDrawTop = KeyMap.isDrawTop((ushort)keycode);

                                // Size 10 is in unscaled units, so the label appears at 12.5
                                // pixels in the bitmap.
                                DrawKeytopText(dc, text, kbd.KeytopList[j].Frame[0], kbd.KeytopList[j].Keytop[0], 10.0, charColor, DTFormat.Left | (isDrawTop ? DTFormat.Top : DTFormat.VCenter) | DTFormat.Normal);
                            }
                        }
                    }

                    // The overlay shows either the APC levels or the heat map, as chosen by
                    // AppParam.previewMode.
                    if (checkKeyColor.IsChecked == true)
                    {
                        // The sixteen user custom settings are read from the device on each render
                        // and turned into stroke colours, indexed 0 to 15 for the level switch
                        // below.
                        Color[] colorApcStroke = new Color[16];
                        for (int i = 0; i < 16; i++)
                        {
                            KeyboardEntryR3.R3_ApcUserCustomParam param;
                            kbd.R3_GetApcUserCustomSetting(i, out param);
                            // ActuationPoint is cast to ushort before conversion, so only its low
                            // 16 bits reach APCStrokeToRGB.
                            colorApcStroke[i] = ApcLevelControl.APCStrokeToRGB((ushort)param.ActuationPoint);
                        }

                        if (AppParam.previewMode == AppParam.PreviewMode.Apc)
                        {
                            // Draw Keyboard's Appc buttons
                            int index = -1;
                            // Mash Assist and Hold Swap markers only apply on these models; index
                            // stays -1 elsewhere or when the active function is not Separate1..4,
                            // and no circles are drawn.
                            if (kbd.KeyboardSeries == KeyboardEntryR3.R3_KeyboardSeries.X1 || kbd.keyboardSupport_3rdGenAPCdynamic || kbd.keyboardSupport_HoldSwap)
                                index = kbd.ApcFunction == LibParam.FunctionItem.Separate1 ? 0 : kbd.ApcFunction == LibParam.FunctionItem.Separate2 ? 1 : kbd.ApcFunction == LibParam.FunctionItem.Separate3 ? 2 : kbd.ApcFunction == LibParam.FunctionItem.Separate4 ? 3 : -1;

                            for (int j = 0; j < kbd.KeytopList.Count(); j++)
                            {
                                if (kbd.KeytopList[j].Type != LibParam.KeytopEntryType.Button) continue;
                                
                                Color color = Colors.Transparent;
                                bool isApcUserCustom = false;

                                // With Separate1..4 active the per-key level for that slot is used;
                                // otherwise the keyboard-wide level applies to every key.
                                LibParam.ApcLevel level = kbd.ApcFunction == LibParam.FunctionItem.Separate1 ? kbd.KeytopList[j].ApcLevel[0] : kbd.ApcFunction == LibParam.FunctionItem.Separate2 ? kbd.KeytopList[j].ApcLevel[1] : kbd.ApcFunction == LibParam.FunctionItem.Separate3 ? kbd.KeytopList[j].ApcLevel[2] : kbd.ApcFunction == LibParam.FunctionItem.Separate4 ? kbd.KeytopList[j].ApcLevel[3] : kbd.ApcLevel;
                                // Levels 1 to 4 use fixed app colours; user levels use the stroke
                                // table built above.
                                switch (level)
                                {
                                    case LibParam.ApcLevel.Level1: color = AppParam.ColorButtonApcLevel1; break;
                                    case LibParam.ApcLevel.Level2: color = AppParam.ColorButtonApcLevel2; break;
                                    case LibParam.ApcLevel.Level3: color = AppParam.ColorButtonApcLevel3; break;
                                    case LibParam.ApcLevel.Level4: color = AppParam.ColorButtonApcLevel4; break;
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
                                        // The sixteen user custom levels are assumed to be
                                        // consecutive enum values starting at User01,
                                        // giving indexes 0..15 into colorApcStroke.
                                        color = colorApcStroke[((int)level)-(int)LibParam.ApcLevel.User01];
                                        isApcUserCustom = true;
                                        break;
                                    default:
                                        // Any other value within 15 above User01 also
                                        // maps to one of the sixteen stroke colours; anything else
                                        // is drawn as the clear colour.
                                        if (level >= LibParam.ApcLevel.User01 && level <= LibParam.ApcLevel.User01 + 15)
                                        {
                                            color = colorApcStroke[((int)level) - (int)LibParam.ApcLevel.User01];
                                            isApcUserCustom = true;
                                        }
                                        else
                                            color = AppParam.ColorButtonClear;
                                        break;
                                }
                                // Every level colour is made half transparent so the keycap art
                                // and labels stay visible.
                                color.A = 127;

                                Brush brush = new SolidColorBrush(color);
                                Pen pen = null;
                                // When using per-key APC user custom settings
                                if (isApcUserCustom && kbd.keyboardSupport_ApcUserCustom)
                                {
                                    // User custom keys get a 1-unit outline in the level colour
                                    // and a black-to-colour gradient fill instead of a flat fill.
                                    pen = new Pen(new SolidColorBrush(color), 1.0);
                                    brush = new LinearGradientBrush
                                    {
                                        StartPoint = new Point(0, 0),
                                        EndPoint = new Point(24.0 / kbd.KeytopList[j].Keytop[0].Width, 0),
                                        GradientStops = { new GradientStop(Colors.Black, 0.1), new GradientStop(color, 0.6) },
                                        Transform = new RotateTransform(45, kbd.KeytopList[j].Keytop[0].Left, kbd.KeytopList[j].Keytop[0].Top),
                                    };
                                }

                                // Example: a frame at 0,0 sized 60x60 is drawn as the rounded
                                // rectangle 7,1 sized 46x50 with 4-unit corners.
                                if (kbd.KeytopList[j].Frame.Length == 1)
                                {
                                    Rect rect = kbd.KeytopList[j].Frame[0];
                                    rect.Inflate(-7, 0);
                                    rect.Y += 1; rect.Height -= 10;
                                    dc.DrawRoundedRectangle(brush, pen, rect, 4, 4);
                                }
                                else if (kbd.KeytopList[j].Frame.Length == 2)
                                {
                                    Geometry clipGeom;
                                    CreateEnterGeometry(kbd.KeytopList[j], out clipGeom);
                                    dc.DrawGeometry(brush, pen, clipGeom);
                                }

                                // draw Mash Assist / Hold Swap circle
                                if(index != -1)
                                {
                                    // MashAssist takes precedence over HoldSwap, so a key with
                                    // both shows only the MashAssist colour.
                                    Brush drawBrush = (kbd.KeytopList[j].MashAssist[index]) ? new SolidColorBrush(AppParam.ColorButtonApcDyncamic) : kbd.KeytopList[j].HoldSwap[index] ?  new SolidColorBrush(AppParam.ColorButtonApcHoldSwap) : null;
                                    if (drawBrush != null)
                                    {
                                        // The dot has radius 5 and is centred 6 units left of the
                                        // keytop's right edge and 5 below its top.
                                        Point pos = new Point(kbd.KeytopList[j].Keytop[0].Right - 6, kbd.KeytopList[j].Keytop[0].Top + 5);
                                        dc.DrawEllipse(drawBrush, null, pos, 5, 5);
                                    }
                                }
                            }
                        }
                        else if (AppParam.previewMode == AppParam.PreviewMode.HeatMapping)
                        {
                            // Draw Heatmap color
                            uint maxCount = 0;
                            uint minCount = UInt32.MaxValue;
                            for (int i = 0; i < kbd.KeytopList.Count(); i++)
                            {
                                if (kbd.KeytopList[i].Type != LibParam.KeytopEntryType.Button) continue;

                                uint count = Get_KeyboardHeatmap(i);
                                maxCount = Math.Max(maxCount, count);
                                // Zero counts are left out of the minimum so unused keys do not
                                // pull the colour scale down; if every count is zero, maxCount
                                // stays 0 and nothing is drawn.
                                if (count != 0)
                                    minCount = Math.Min(minCount, count);
                            }

                            if (maxCount > 0)
                            {
                                for (int j = 0; j < kbd.KeytopList.Count(); j++)
                                {
                                    if (kbd.KeytopList[j].Type != LibParam.KeytopEntryType.Button) continue;

                                    uint count = Get_KeyboardHeatmap(j);
                                    // Keys with no strokes get no circle, and to_argb is never
                                    // called for them.
                                    if (count > 0)
                                    {
                                        // Frame Union
                                        Rect rect = kbd.KeytopList[j].Frame[0];
                                        // Uniting the frames gives a multi-frame key one bounding
                                        // box, whose centre is used for the circle.
                                        for (int i = 1; i < kbd.KeytopList[j].Frame.Length; i++)
                                            rect.Union(kbd.KeytopList[j].Frame[i]);

                                        Brush brush = new SolidColorBrush(to_argb(minCount, maxCount, count));
                                        // Radius 27 is unscaled, so each circle is 33.75 pixels
                                        // across the radius in the bitmap.
                                        dc.DrawEllipse(brush, null, new Point(rect.Left + rect.Width / 2, rect.Y + rect.Height / 2), 27, 27);
                                    }
                                }
                            }
                        }
                    }

                    // Pops the scale transform; the clip was popped earlier, so pushes and pops
                    // stay balanced.
                    dc.Pop(); // pop Transform
                }

                // The bitmap matches the scaled keyboard size, truncated to whole pixels.
                RenderTargetBitmap rtb = new RenderTargetBitmap((int)rcKeyboard.Width, (int)rcKeyboard.Height, 96, 96, PixelFormats.Pbgra32);
                rtb.Clear();
                rtb.Render(drawingVisual);
                image = rtb;
            }
        }

        /// <summary>
        /// Composes the full 1544 by 840 summary image in painter's order; later layers cover
        /// earlier ones. It always returns NoError.
        /// </summary>
        private LibParam.AppError createOutputImage(out BitmapSource outBitmp)
        {
            LibParam.AppError ret = LibParam.AppError.NoError;

            KeyboardEntryR3 kbd = AppParam.Device as SelviRen.KeyboardEntryR3;
            // The output image is fixed at 1544 by 840; every position below is an absolute pixel
            // coordinate in that canvas.
            Rect rcImage = new Rect(0, 0, 1544, 840);

            DrawingVisual drawingVisual = new DrawingVisual();

            using (DrawingContext dc = drawingVisual.RenderOpen())
            {
                Color bgColor = AppParam.AppTheme == LibParam.AppTheme.Dark ? Color.FromRgb(0x14, 0x14, 0x14) : Colors.White;
                Color textColor = AppParam.AppTheme == LibParam.AppTheme.Dark ? Colors.White : Color.FromRgb(0x14, 0x14, 0x14);
                // altTextColor carries alpha 0xd4, so the header band stays slightly see-through
                // over the wallpaper.
                Color altTextColor = AppParam.AppTheme == LibParam.AppTheme.Dark ? Color.FromArgb(0xd4, 0x3c, 0x3c, 0x3c) : Color.FromArgb(0xd4, 0xf0, 0xf0, 0xf0);

                // Background 
                dc.DrawRectangle(new SolidColorBrush(bgColor), null, rcImage);

                // The user wallpaper file wins; the collabo image is used only when that file is
                // missing. A file that exists but fails to load leaves the plain background.
                if (check_Wallpaper.IsChecked == true)
                {
                    BitmapImage bmImage = null;
                    string imagePath = LibUtil.PathAddBackslash(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
                    imagePath += AppParam.APP_WORK_PATH;
                    imagePath += AppParam.APP_WALLPAPER_FILE;

                    if (File.Exists(imagePath))
                    {
                        if (LibUtil.LoadImageFile(imagePath, out bmImage) == LibParam.AppError.NoError)
                        {
                            ImageBrush iBrush = new ImageBrush();
                            iBrush.ImageSource = bmImage;
                            // UniformToFill applies inside each tile, and each tile is the image's
                            // own pixel size.
                            iBrush.Stretch = Stretch.UniformToFill;
                            iBrush.TileMode = TileMode.Tile;
                            iBrush.ViewportUnits = BrushMappingMode.Absolute;
                            // The user wallpaper tiles at its own pixel size instead of being
                            // fitted to the canvas.
                            iBrush.Viewport = new Rect(0, 0, bmImage.PixelWidth, bmImage.PixelHeight);
                            
                            // Image Blur
                            if (AppParam.AppWallpaperBlur != 0)
                            {
                                // The blurred wallpaper is drawn at the canvas origin in a target
                                // the size of the canvas, then placed over the whole image.
                                dc.RenderBlurred(rcImage.Width, rcImage.Height, rcImage, AppParam.AppWallpaperBlur, (DrawingContext dcBlur) =>
                                {
                                    dcBlur.DrawRectangle(iBrush, null, new Rect(0, 0, rcImage.Width, rcImage.Height));
                                });
                            }
                            else
                            {
                                dc.DrawRectangle(iBrush, null, rcImage);
                            }
                        }
                    }
                    else if (KeyboardEnumurator.isCollaboWallpaperModel(kbd.keyboardCaseColor))
                    {
                        // The case colour selects which bundled collabo background file is loaded.
                        string keyname =
                        kbd.keyboardCaseColor == KeyboardEntryR3.ColorsRF.CollaboCM ? "Background_X1UCM1" :
                        kbd.keyboardCaseColor == KeyboardEntryR3.ColorsRF.CollaboCSB ? "Background_X1USx1" :
                        kbd.keyboardCaseColor == KeyboardEntryR3.ColorsRF.CollaboCLD ? "Background_X1UxL1" :
                        kbd.keyboardCaseColor == KeyboardEntryR3.ColorsRF.CollaboCNT ? "Background_X1PCNT" :
                        kbd.keyboardCaseColor == KeyboardEntryR3.ColorsRF.CollaboGMCCNU ? "Background_X1PGMCCNU" :
                        kbd.keyboardCaseColor == KeyboardEntryR3.ColorsRF.CollaboGMCCSZ ? "Background_X1PGMCCSZ" :
                        kbd.keyboardCaseColor == KeyboardEntryR3.ColorsRF.CollaboGMZGHS ? "Background_X1PGMZGHS" :
                        kbd.keyboardCaseColor == KeyboardEntryR3.ColorsRF.CollaboGMZGZG ? "Background_X1PGMZGZG" : "";

                        bmImage = new BitmapImage(new Uri("pack://application:,,,/OBRARIX Software;component/Resource/collabo/" + keyname + ".png"));

                        ImageBrush iBrush = new ImageBrush();
                        iBrush.ImageSource = bmImage;
                        iBrush.Stretch = Stretch.UniformToFill;
                        iBrush.TileMode = TileMode.Tile;
                        iBrush.ViewportUnits = BrushMappingMode.Absolute;
                        // W and H are the tile size that just covers the canvas at the image's
                        // aspect ratio.
                        double W, H;
                        // Scales the collabo image to cover the whole 1544 by 840 canvas while
                        // keeping its aspect ratio; e.g. a 1000 by 500 image becomes 1680 by 840.
                        if (rcImage.Height * bmImage.Width < rcImage.Width * bmImage.Height)
                        {
                            W = rcImage.Width;
                            H = rcImage.Width * bmImage.Height / bmImage.Width;
                        }
                        else
                        {
                            H = rcImage.Height;
                            W = rcImage.Height * bmImage.Width / bmImage.Height;
                        }
                        iBrush.Viewport = new Rect(0, 0, W, H);

                        // The collabo image is drawn without blur, unlike the user wallpaper.
                        dc.DrawRectangle(iBrush, null, rcImage);
                    }
                }

                // Top Header
                Rect rcHeader;
                // The header band spans the full width from y 26 to y 226, behind the names and
                // logo.
                rcHeader = new Rect(0, 26, 1544, 200);
                Brush topHeaderBgBrush = new SolidColorBrush(altTextColor);
                dc.DrawRectangle(topHeaderBgBrush, null, rcHeader);

                // Header
                {
                    // userName is reused for the device name read below; it stays empty when the
                    // keyboard is not enabled, so the device line shows an empty name.
                    string userName = "";
                    FormattedText userText;
                    // The header sentence depends on the preview mode; both resource strings take
                    // AppParam.UserName as {0}.
                    if (AppParam.previewMode == AppParam.PreviewMode.Apc)
                        userText = new FormattedText(string.Format(Properties.Resources.PreviewUserNameApcSetting, AppParam.UserName), CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface("SegoeUI"), 34.0, new SolidColorBrush(textColor));
                    else
                        userText = new FormattedText(string.Format(Properties.Resources.PreviewHeatMapping, AppParam.UserName), CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface("SegoeUI"), 34.0, new SolidColorBrush(textColor));

                    // The 1050-wide box starts at x 250, to the right of the 210-wide user icon.
                    userText.MaxTextWidth = 1050;
                    userText.MaxTextHeight = 50;
                    userText.SetForegroundBrush(new SolidColorBrush(textColor));
                    userText.SetFontStyle(FontStyles.Normal);
                    userText.SetFontWeight(FontWeights.Light);
                    userText.TextAlignment = TextAlignment.Left;

                    // The user line sits at 250,40 and the device line below it at 251,92.
                    dc.DrawText(userText, new Point(250, 40));

                    if (kbd.IsEnable())
                    {
                        kbd.R3_GetInfo(SelviRen.KeyboardEntryR3.R3_FirmwareInfo.DeviceName, out userName, false);
                    }

                    FormattedText kbdNameText = new FormattedText(
                        string.Format(AppParam.previewMode == AppParam.PreviewMode.Apc ? Properties.Resources.PreviewDeviceObrarix : Properties.Resources.PreviewDevice, userName),
                        CultureInfo.CurrentCulture, System.Windows.FlowDirection.LeftToRight, new Typeface("SegoeUI"), 30.0, new SolidColorBrush(textColor));

                    kbdNameText.MaxTextWidth = 1245;
                    kbdNameText.MaxTextHeight = 50;
                    kbdNameText.SetForegroundBrush(new SolidColorBrush(textColor));
                    kbdNameText.SetFontStyle(FontStyles.Normal);
                    kbdNameText.SetFontWeight(FontWeights.Light);
                    kbdNameText.TextAlignment = TextAlignment.Left;
                    dc.DrawText(kbdNameText, new Point(251, 92));
                    
                    string logo_url = AppParam.AppTheme == LibParam.AppTheme.Dark ? "Dark/app-logo@2x.png" : "Light/app-logo@2x.png";
                    BitmapImage logo = new BitmapImage(new Uri("pack://application:,,,/OBRARIX Software;component/Resource/" + logo_url, UriKind.Absolute));
                    // The logo is stretched into 186 by 30 near the top-right corner.
                    Rect rect = new Rect(1308, 48, 186, 30);
                    dc.DrawImage(logo, rect);
                }

                // User Icon
                Rect rcIcon;
                // The icon area is 210 by 200 at the top-left; CreateUserImage uses only its size.
                rcIcon = new Rect(0, 8, 210, 200);
                ImageSource iconUser;
                CreateUserImage(out iconUser, rcIcon);
                // The icon is drawn 18 pixels down inside the shadow area to leave room for the
                // shadow.
                DrawingContextExtension.RenderShadow(dc, rcIcon.Width, rcIcon.Height, rcIcon, 18, (DrawingContext dcs) =>
                    {
                        // CreateUserImage renders at 96 dpi, so Width and Height here equal the
                        // pixel size, 210 by 200.
                        dcs.DrawImage(iconUser, new Rect(0, 18, iconUser.Width, iconUser.Height));
                    });

                // Keyboard Image
                rcHeader = new Rect(72, 474, 1400, 340);
                // The panel behind the keyboard reuses the header colour at a higher alpha.
                altTextColor.A = 0xf2;
                Brush headerBgBrush = new SolidColorBrush(altTextColor);
                dc.DrawRoundedRectangle(headerBgBrush, null, rcHeader, 20, 20);

                if (AppParam.previewMode == AppParam.PreviewMode.Apc)
                {
                    // Get Configuration info
                    int[] apcLevelCountTable = new int[4];
                    for (int j = 0; j < 4; j++) apcLevelCountTable[j] = 0;

                    int j2 = 0;
                    int keyCnt = 0;
                    for (; j2 < kbd.KeytopList.Count(); j2++)
                    {
                        if (kbd.KeytopList[j2].Type != LibParam.KeytopEntryType.Button) continue;

                        keyCnt++;
                        int apcLevel = -1;
                        // The level is chosen by the same Separate1..4 rule as in the key
                        // colouring, so tile counts match the colours on the keys.
                        switch (kbd.ApcFunction == LibParam.FunctionItem.Separate1 ? kbd.KeytopList[j2].ApcLevel[0] : kbd.ApcFunction == LibParam.FunctionItem.Separate2 ? kbd.KeytopList[j2].ApcLevel[1] : kbd.ApcFunction == LibParam.FunctionItem.Separate3 ? kbd.KeytopList[j2].ApcLevel[2] : kbd.ApcFunction == LibParam.FunctionItem.Separate4 ? kbd.KeytopList[j2].ApcLevel[3] : kbd.ApcLevel)
                        {
                            case LibParam.ApcLevel.Level1: apcLevel = 0; break;
                            case LibParam.ApcLevel.Level2: apcLevel = 1; break;
                            case LibParam.ApcLevel.Level3: apcLevel = 2; break;
                            case LibParam.ApcLevel.Level4: apcLevel = 3; break;
                        }
                        // User custom and unknown levels count toward keyCnt but toward none of
                        // the four levels.
                        if (apcLevel != -1)
                            apcLevelCountTable[apcLevel]++;
                    }

                    for (j2 = 0; j2 < 4; j2++)
                    {
                        PreviewApcSettingsItem apcInfo = new PreviewApcSettingsItem();

                        // Percent is rounded per level, so the four values may not add up to
                        // exactly 100; with no keys every percent is 0.
                        int percent = (keyCnt==0)?0:(int)Math.Round(100.0 * apcLevelCountTable[j2] / keyCnt);

                        string theme = string.Format("icon-apc-key-{0}@2x.png",j2+1);
                        apcInfo.keyImage = new BitmapImage(new Uri("pack://application:,,,/OBRARIX Software;component/Resource/APC/"+theme, UriKind.Absolute));

                        // Index 0 to 3 maps to level names 1 to 4 and to the matching app colours.
                        apcInfo.keyText = (j2 == 3) ? Properties.Resources.ApcLevel4 : (j2 == 2) ? Properties.Resources.ApcLevel3 : (j2 == 1) ? Properties.Resources.ApcLevel2 : Properties.Resources.ApcLevel1;
                        apcInfo.keyBrush = new SolidColorBrush((j2 == 3) ? AppParam.ColorButtonApcLevel4 : (j2 == 2) ? AppParam.ColorButtonApcLevel3 : (j2 == 1) ? AppParam.ColorButtonApcLevel2 : AppParam.ColorButtonApcLevel1);
                        apcInfo.keyCount = apcLevelCountTable[j2].ToString();
                        apcInfo.keyPercent = percent.ToString() + Properties.Resources.PreviewPercent;

                        // Tiles land at x 337, 595, 853 and 1111, all at y 645.
                        Rect rcApc = new Rect(337, 645, 219, 107);
                        // Four tiles are laid out 258 pixels apart starting at x 337.
                        rcApc.Offset(j2 * 258, 0);
                        drawApcInfo(dc, rcApc, apcInfo);
                    }
                }
                else if (AppParam.previewMode == AppParam.PreviewMode.HeatMapping)
                {
                    uint total = 0;

                    // The ranking is rebuilt on each render; the CSV export writes whatever the
                    // last render produced.
                    _new_keyrank = new ObservableCollection<KeyRankEntry>();
                    for (int j = 0; j < kbd.KeytopList.Count(); j++)
                    {
                        if (kbd.KeytopList[j].Type != LibParam.KeytopEntryType.Button) continue;

                        uint count = Get_KeyboardHeatmap(j);
                        // Keys with no strokes are left out of both the total and the ranking.
                        if (count > 0)
                        {
                            // total is a uint and adds every used key's count.
                            total += count;

                            int keycode;
                            int keycodeFn;
                            {
                                // Any surface other than B, C or D reads the A side.
                                KeyboardEntryR3.R3_KeymapSide workside = AppParam.keymapDispSurface == AppParam.KeymapSurface.B_Surface ? KeyboardEntryR3.R3_KeymapSide.B_Normal : AppParam.keymapDispSurface == AppParam.KeymapSurface.C_Surface ? KeyboardEntryR3.R3_KeymapSide.C_Normal : AppParam.keymapDispSurface == AppParam.KeymapSurface.D_Surface ? KeyboardEntryR3.R3_KeymapSide.D_Normal : KeyboardEntryR3.R3_KeymapSide.A_Normal;

                                kbd.R3_GetKeyCode(workside, kbd.KeytopList[j].Code - 1, out keycode);
                                // A key whose normal code is 0x1000 takes the same code for its Fn
                                // column instead of a separate Fn lookup.
                                if (keycode == 0x1000)
                                    keycodeFn = keycode;
                                else
                                {
                                    workside = AppParam.keymapDispSurface == AppParam.KeymapSurface.B_Surface ? KeyboardEntryR3.R3_KeymapSide.B_Function : AppParam.keymapDispSurface == AppParam.KeymapSurface.C_Surface ? KeyboardEntryR3.R3_KeymapSide.C_Function : AppParam.keymapDispSurface == AppParam.KeymapSurface.D_Surface ? KeyboardEntryR3.R3_KeymapSide.D_Function : KeyboardEntryR3.R3_KeymapSide.A_Function;

                                    kbd.R3_GetKeyCode(workside, kbd.KeytopList[j].Code - 1, out keycodeFn);
                                }
                            }

                            // A zero code gives an empty name instead of a label.
                            string keyName = keycode == 0 ? "" : KeyMap.usage2text((ushort)keycode);
                            string keyFnName = keycodeFn == 0 ? "" : KeyMap.usage2text((ushort)keycodeFn);
                            // Rank is a placeholder until the list is sorted and ranked below.
                            _new_keyrank.Add(new KeyRankEntry
                            {
                                Rank = 0,
                                Count = count,
                                KeyName = keyName,
                                KeyNameFn = keyFnName,
                                CountText = String.Format("{0:#,0}", count),
                            });
                        }
                    }
                    if (_new_keyrank.Count > 0)
                    {
                        // OrderByDescending is a stable sort, so keys with equal counts keep their
                        // KeytopList order.
                        _new_keyrank = new ObservableCollection<KeyRankEntry>(_new_keyrank.OrderByDescending(n => n.Count));

                        // Seed is one below the top count so the first entry always differs and
                        // gets rank 1; equal counts share a rank and the next distinct count takes
                        // its position, e.g. counts 50,50,30 rank 1,1,3.
                        uint srcCount = _new_keyrank[0].Count - 1;
                        int j2 = 0;
                        int rank = 0;
                        for (; j2 < _new_keyrank.Count; j2++)
                        {
                            if (srcCount != _new_keyrank[j2].Count)
                            {
                                srcCount = _new_keyrank[j2].Count;
                                rank = j2 + 1;
                            }
                            _new_keyrank[j2].Rank = rank;
                        }
                    }

                    // High Rank
                    DrawText(dc, Properties.Resources.PreviewHigh, new Rect(100, 490, 60, 36), 24, textColor, DTFormat.Top | DTFormat.Center | DTFormat.Light);

                    // Low Rank
                    DrawText(dc, Properties.Resources.PreviewLow, new Rect(100, 773, 60, 36), 24, textColor, DTFormat.Top | DTFormat.Center | DTFormat.Light);

                    // HeatStatus Bar
                    for (int i = 0; i <= 230; i++)
                    {
                        // The bar is drawn top to bottom from high to low, so the first row (i=0)
                        // maps to value 230 and comes out red, matching the High label above it.
                        Color col = to_argb(0, 230, 230 - i);
                        // Alpha is forced opaque here because the legend sits on the panel
                        // background, not over key art.
                        col.A = 255;
                        Brush brush = new SolidColorBrush(col);
                        // Each row is 2 high but steps by 1, so neighbouring rows overlap and the
                        // bar has no gaps; it spans x 118 to 151 and y 527 to 759.
                        Rect rc = new Rect(0, i, 33, 2);
                        rc.Offset(0 + 118, 0 + 527);
                        dc.DrawRectangle(brush, null, rc);
                    }

                    // The total uses group separators, so 12345 prints as 12,345 in the current
                    // culture.
                    DrawText(dc, Properties.Resources.PreviewTotalKeyStroke + String.Format("{0:#,0}", total), new Rect(240, 597, 1230, 40), 28, textColor, DTFormat.Top | DTFormat.Left);

                    // Devider
                    dc.DrawLine(new Pen(new SolidColorBrush(textColor), 1.0), new Point(209, 642), new Point(209, 788));

                    // Rank
                    DrawText(dc, Properties.Resources.PreviewRank, new Rect(225, 640, 60, 36), 22, textColor, DTFormat.Top | DTFormat.Center | DTFormat.Light);
                    DrawText(dc, Properties.Resources.PreviewKey, new Rect(290, 640, 150, 36), 22, textColor, DTFormat.Top | DTFormat.Center | DTFormat.Light);
                    DrawText(dc, Properties.Resources.PreviewKeyFn, new Rect(443, 640, 150, 36), 22, textColor, DTFormat.Top | DTFormat.Center | DTFormat.Light);
                    DrawText(dc, Properties.Resources.PreviewStrokes, new Rect(596, 640, 110, 36), 22, textColor, DTFormat.Top | DTFormat.Center | DTFormat.Light);
                    // Rows are 40 units apart from y 677; missing entries leave their rows blank.
                    for (int i = 0; i <= 2; i++)
                    {
                        if (i < _new_keyrank.Count)
                        {
                            DrawText(dc, _new_keyrank[i].Rank.ToString(), new Rect(225, 677 + i * 40, 60, 40), 24, textColor, DTFormat.Top | DTFormat.Center);
                            DrawText(dc, _new_keyrank[i].KeyName, new Rect(290, 677 + i * 40, 150, 40), 24, textColor, DTFormat.Top | DTFormat.Center);
                            DrawText(dc, _new_keyrank[i].KeyNameFn, new Rect(443, 677 + i * 40, 150, 40), 24, textColor, DTFormat.Top | DTFormat.Center);
                            DrawText(dc, _new_keyrank[i].CountText, new Rect(596, 677 + i * 40, 110, 40), 24, textColor, DTFormat.Top | DTFormat.Center);
                        }
                    }

                    dc.DrawLine(new Pen(new SolidColorBrush(textColor), 1.0), new Point(721, 642), new Point(721, 788));

                    DrawText(dc, Properties.Resources.PreviewRank, new Rect(741, 640, 50, 34), 20, textColor, DTFormat.Top | DTFormat.Center | DTFormat.Light);
                    DrawText(dc, Properties.Resources.PreviewKey, new Rect(792, 640, 100, 34), 20, textColor, DTFormat.Top | DTFormat.Center | DTFormat.Light);
                    DrawText(dc, Properties.Resources.PreviewKeyFn, new Rect(892, 640, 100, 34), 20, textColor, DTFormat.Top | DTFormat.Center | DTFormat.Light);
                    DrawText(dc, Properties.Resources.PreviewStrokes, new Rect(992, 640, 75, 34), 20, textColor, DTFormat.Top | DTFormat.Center | DTFormat.Light);
                    // The second column holds entries 3 to 6 in 31-unit rows from y 673, with
                    // smaller text.
                    for (int i = 3; i <= 6; i++)
                    {
                        if (i < _new_keyrank.Count)
                        {
                            DrawText(dc, _new_keyrank[i].Rank.ToString(), new Rect(741, 673 + (i - 3) * 31, 50, 34), 18, textColor, DTFormat.Top | DTFormat.Center);
                            DrawText(dc, _new_keyrank[i].KeyName, new Rect(792, 673 + (i - 3) * 31, 100, 34), 18, textColor, DTFormat.Top | DTFormat.Center);
                            DrawText(dc, _new_keyrank[i].KeyNameFn, new Rect(892, 673 + (i - 3) * 31, 100, 34), 18, textColor, DTFormat.Top | DTFormat.Center);
                            DrawText(dc, _new_keyrank[i].CountText, new Rect(992, 673 + (i - 3) * 31, 75, 34), 18, textColor, DTFormat.Top | DTFormat.Center);
                        }
                    }

                    dc.DrawLine(new Pen(new SolidColorBrush(textColor), 1.0), new Point(1085, 642), new Point(1085, 788));

                    // The third column repeats the headers at size 18 for entries 7 to 10.
                    DrawText(dc, Properties.Resources.PreviewRank, new Rect(1100, 640, 50, 34), 18, textColor, DTFormat.Top | DTFormat.Center | DTFormat.Light);
                    DrawText(dc, Properties.Resources.PreviewKey, new Rect(1151, 640, 100, 34), 18, textColor, DTFormat.Top | DTFormat.Center | DTFormat.Light);
                    DrawText(dc, Properties.Resources.PreviewKeyFn, new Rect(1251, 640, 100, 34), 18, textColor, DTFormat.Top | DTFormat.Center | DTFormat.Light);
                    DrawText(dc, Properties.Resources.PreviewStrokes, new Rect(1351, 640, 75, 34), 18, textColor, DTFormat.Top | DTFormat.Center | DTFormat.Light);
                    for (int i = 7; i <= 10; i++)
                    {
                        // The third column stops at rank 10, so ties pushing an entry's rank past
                        // 10 are left out even if a row slot is free.
                        if (i < _new_keyrank.Count && _new_keyrank[i].Rank <= 10)
                        {
                            DrawText(dc, _new_keyrank[i].Rank.ToString(), new Rect(1100, 673 + (i - 7) * 31, 50, 34), 18, textColor, DTFormat.Top | DTFormat.Center);
                            DrawText(dc, _new_keyrank[i].KeyName, new Rect(1151, 673 + (i - 7) * 31, 100, 34), 18, textColor, DTFormat.Top | DTFormat.Center);
                            DrawText(dc, _new_keyrank[i].KeyNameFn, new Rect(1251, 673 + (i - 7) * 31, 100, 34), 18, textColor, DTFormat.Top | DTFormat.Center);
                            DrawText(dc, _new_keyrank[i].CountText, new Rect(1351, 673 + (i - 7) * 31, 75, 34), 18, textColor, DTFormat.Top | DTFormat.Center);
                        }
                    }

                }

                BitmapSource keyboardImage;
                // The keyboard bitmap may be null when there is no main window or the keyboard is
                // not enabled; then no keyboard is drawn.
                PreviewCreateKeyboardImage(out keyboardImage);

                if (keyboardImage != null)
                {
                    // The keyboard is centred in this 1200 by 420 box, which overlaps the header
                    // band and the lower panel.
                    Rect rcBoard = new Rect(238, 145, 1200, 420);
                    rcIcon = new Rect(0, 0, keyboardImage.Width, keyboardImage.Height);
                    // The keyboard image is centred in rcBoard, then moved 18 up and left because
                    // the shadow callback draws it 18 pixels in.
                    rcIcon.Offset((rcBoard.Width - rcIcon.Width)/2, (rcBoard.Height - rcIcon.Height) / 2);
                    rcIcon.Offset(rcBoard.X, rcBoard.Y);
                    // This margin must equal the shadow offset passed below and used inside the
                    // callback.
                    rcIcon.Offset(-18, -18); //add margin
                    // The shadow target is the image size; the callback draws the image 18 units
                    // in, offsetting the margin applied above.
                    DrawingContextExtension.RenderShadow(dc, rcIcon.Width, rcIcon.Height, rcIcon, 18, (DrawingContext dcs) =>
                    {
                        dcs.DrawImage(keyboardImage, new Rect(18, 18, rcIcon.Width, rcIcon.Height));
                    });
                }

            }//using

            // The final bitmap is the fixed canvas size at 96 dpi, so one drawing unit is one
            // output pixel.
            RenderTargetBitmap rtbL = new RenderTargetBitmap((int)rcImage.Width, (int)rcImage.Height, 96, 96, PixelFormats.Pbgra32);
            rtbL.Clear();
            rtbL.Render(drawingVisual);

            outBitmp = rtbL;

            return ret;
        }
    }
}
