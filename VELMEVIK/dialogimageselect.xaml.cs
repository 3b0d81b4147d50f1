/*
 * Dialog for choosing an image file, cropping it to the aspect given at construction and picking a
 * blur amount; callers read the results back through its public methods. SelectImage either opens
 * the file dialog or loads a given path directly, restores a saved crop rectangle when it still
 * fits, and sets the blur slider. cropCanvas holds the loaded bitmap and its crop. imageCanvas
 * shows the same bitmap with the blur effect. SetScrollView places scrollView over the area where
 * the image is drawn. GetAccessPath, GetImageCrop and the blur field expose the choices, and
 * SaveClipImage writes the cropped region as a PNG.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Printing;
using System.Windows.Ink;
using System.Xml.Serialization;
using System.IO;
using System.Windows.Resources;
using Microsoft.Win32;
using VELMEVIK.Properties;


namespace VELMEVIK
{
    /// <summary>
    /// DialogImageSelect.xaml の相互作用ロジック
    /// </summary>
    public partial class DialogImageSelect : Window
    {
        /// <summary>
        /// Inset, in WPF layout units, taken off every side of gridImage before SetScrollView fits
        /// the image inside it.
        /// </summary>
        public const int imageFrame = 12;
        /// <summary>
        /// Path of the last image that loaded successfully; GetAccessPath returns it only while
        /// imageCanvas still shows an image.
        /// </summary>
        private string accessPath = "";

        public DialogImageSelect(Double AspectX, Double AspectY, bool supportBlur)
        {
            InitializeComponent();
            // SelectImage later reads this aspect back as cropCanvas.aspectX and aspectY to decide
            // whether a saved crop still matches.
            cropCanvas.SetAspect(AspectX, AspectY);

            PreviewKeyDown += new KeyEventHandler(HandleEsc);
            MainWindow mainWindow = (MainWindow)System.Windows.Application.Current.MainWindow;
            mainWindow.CloseSubDialog += new MainWindow.CloseSubDialogHandler(CloseDialogFromMain);
            if (!supportBlur)
            {
                // Hidden rather than Collapsed, so gridBlue keeps its layout space.
                gridBlue.Visibility = Visibility.Hidden;
            }
            Apply_AppTheme();
        }

        private void Apply_AppTheme()
        {
            string theme = (AppParam.AppTheme == SelviRen.LibParam.AppTheme.Dark) ? "Dark" : "Light";
            string pngPath_close = $"pack://application:,,,/OBRARIX Software;component/Resource/{theme}/icon-close@2x.png";
            button_close.Content = new System.Windows.Controls.Image { Source = new BitmapImage(new Uri(pngPath_close, UriKind.Absolute)), Stretch = Stretch.None };
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Actual sizes are only known once the window has been laid out; before that,
            // SetScrollView does nothing because gridImage's size is still zero.
            SetScrollView();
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
        /// A close request from the main window is handled like Cancel, giving DialogResult false.
        /// </summary>
        private void CloseDialogFromMain(object sender, EventArgs e)
        {
            button_cancel_Click(null, null);
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Rect Header = new Rect(0, 0, borderWindow.ActualWidth, borderWindow.ActualHeight);
            // Only the top 40 units of the border act as the drag area, so presses below it do not
            // move the window.
            Header.Height = 40;
            if (Header.Contains(e.GetPosition(borderWindow)))
            {
                DragMove();
            }
        }

        public void button_cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void button_ok_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void selectButton_Click(object sender, RoutedEventArgs e)
        {
            // The current accessPath seeds the file dialog's starting folder and file name.
            SelectImageDialog(this, accessPath, new Rect());
        }

        /// <summary>
        /// accessPath is kept, but GetAccessPath returns "" from now on because imageCanvas has no
        /// image.
        /// </summary>
        private void clearButton_Click(object sender, RoutedEventArgs e)
        {
            imagePath.Text = "";
            cropCanvas.image = null;
            imageCanvas.image = null;
            cropCanvas.InvalidateVisual();
            imageCanvas.InvalidateVisual();
        }

        /// <summary>
        /// Returns CanceldByUser when the user cancels the file dialog. On a failed load it
        /// shows a message, returns the LoadImage error and leaves accessPath and both canvases as
        /// they were.
        /// </summary>
        public SelviRen.LibParam.AppError SelectImageDialog(System.Windows.Window parent, String defaultPath, Rect defaultCrop)
        {
            SelviRen.LibParam.AppError ret = SelviRen.LibParam.AppError.NoError;
            String defaultDir = SelviRen.LibUtil.PathAddBackslash(SelviRen.LibUtil.GetDirectoryName(defaultPath));
            String defaultFile = System.IO.Path.GetFileName(defaultPath);
            // When the default path has no usable folder, the user's Pictures folder is used. When
            // the named file no longer exists there, the file name is dropped.
            if ((defaultDir == "") || (defaultDir == "\\") || !System.IO.Directory.Exists(defaultDir))
            {
                defaultDir = SelviRen.LibUtil.PathAddBackslash(System.Environment.GetFolderPath(Environment.SpecialFolder.MyPictures));
            }
            if ((defaultFile != "") && !System.IO.File.Exists(defaultDir + defaultFile))
            {
                defaultFile = "";
            }
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.CheckFileExists = true;
            dialog.CheckPathExists = true;
            dialog.ValidateNames = true;
            dialog.Filter = VELMEVIK.Properties.Resources.ImageSelectImageFileExt;
            dialog.InitialDirectory = SelviRen.LibUtil.NormalizationPath(defaultDir);
            dialog.FileName = defaultFile;
            // The mask covers this dialog while the modal file dialog is open and is hidden again
            // whatever the dialog returns.
            grid_dialog_mask.Visibility = System.Windows.Visibility.Visible;
            bool? result = dialog.ShowDialog(parent);
            grid_dialog_mask.Visibility = System.Windows.Visibility.Hidden;
            if (result == true)
            {
                ret = cropCanvas.LoadImage(dialog.FileName);
                if(ret == SelviRen.LibParam.AppError.NoError)
                {
                    accessPath = dialog.FileName;
                    // 矩形は読み込んだファイルが同名のときのみ反映
                    if ((SelviRen.LibUtil.IsRectZero(defaultCrop) == false) && (String.Compare(accessPath, defaultPath, true) == 0))
                    {
                        // The saved crop is used only if it lies wholly inside the image's pixel
                        // bounds. For a 640x480 image, a crop at x=600 that is 100 wide reaches
                        // 700, so it is ignored and cropCanvas.imageCrop is left untouched.
                        Rect source = new Rect(0, 0, cropCanvas.image.PixelWidth, cropCanvas.image.PixelHeight);
                        if (source.Contains(defaultCrop))
                        {
                            cropCanvas.imageCrop = defaultCrop;
                        }
                    }
                    imagePath.Text = accessPath;
                    // imageCanvas is given the same bitmap that cropCanvas loaded, so both show
                    // one image.
                    imageCanvas.image = cropCanvas.image;
                    imageCanvas.InvalidateVisual();
                    SetScrollView();
                }
                else
                {
                    AppUtil2.MessageBox(parent, VELMEVIK.Properties.Resources.MsgFileIsInvalidOrCorrupted);
                }
            }
            else
            {
                ret = SelviRen.LibParam.AppError.CanceldByUser;
            }
            return ret;
        }

        private void SetScrollView()
        {
            // With a zero width or height, as before layout, the margin is left unchanged.
            if ((gridImage.ActualWidth > 0.0) && (gridImage.ActualHeight > 0.0))
            {
                Rect ImageFrame = new Rect(0, 0, 0, 0);
                Rect Platen = new Rect(0, 0, gridImage.ActualWidth, gridImage.ActualHeight);
                Platen.Inflate(-imageFrame, -imageFrame);
                if (imageCanvas.image != null)
                {
                    ImageFrame = new Rect(0, 0, Platen.Width, Platen.Height);
                    // Fits the image into the inset area while keeping its proportions, comparing
                    // cross products instead of dividing. For a 424x324 gridImage the inset area
                    // is 400x300 at (12,12). An 800x400 image gives 800*300=240000, which is not
                    // below 400*400=160000, so the width stays 400 and the height becomes
                    // 400*400/800=200.
                    if (imageCanvas.image.PixelWidth * Platen.Height < imageCanvas.image.PixelHeight * Platen.Width)
                    {
                        ImageFrame.Width = (Platen.Height * imageCanvas.image.PixelWidth) / imageCanvas.image.PixelHeight;
                    }
                    else
                    {
                        ImageFrame.Height = (Platen.Width * imageCanvas.image.PixelHeight) / imageCanvas.image.PixelWidth;
                    }
                    // Centers the fitted rectangle in the inset area; in the example the top moves
                    // to 12+(300-200)/2=62.
                    ImageFrame.Offset(Platen.Left + (Platen.Width - ImageFrame.Width) / 2, Platen.Top + (Platen.Height - ImageFrame.Height) / 2);
                }
                bool isEmpty = ImageFrame.IsEmpty;
                if (isEmpty == true)
                {
                    scrollView.Margin = new Thickness(0, 0, 0, 0);
                }
                else
                {
                    // Margins are the distances from each gridImage edge to the fitted rectangle;
                    // the example gives (12,62,12,62).
                    scrollView.Margin = new Thickness(ImageFrame.Left, ImageFrame.Top, gridImage.ActualWidth - ImageFrame.Right, gridImage.ActualHeight - ImageFrame.Bottom);
                }
            }
        }

        public SelviRen.LibParam.AppError SelectImage(System.Windows.Window parent, String defaultPath, Rect defaultCrop, bool loadImage, Double blurValue)
        {
            SelviRen.LibParam.AppError ret = SelviRen.LibParam.AppError.NoError;
            // The file dialog opens when defaultPath has no file name or loadImage is false;
            // otherwise the path is loaded directly without asking.
            if ((System.IO.Path.GetFileName(defaultPath) == "") || loadImage == false)
            {
                ret = SelectImageDialog(parent, defaultPath, defaultCrop);
            }
            else
            {
                accessPath = defaultPath;
                if (loadImage == true)
                {
                    ret = cropCanvas.LoadImage(accessPath);
                    if(ret == SelviRen.LibParam.AppError.NoError)
                    {
                        // 矩形は読み込んだファイルが同名、かつアスペクトが同一のときのみ反映
                        if ((SelviRen.LibUtil.IsRectZero(defaultCrop) == false) && (String.Compare(accessPath, defaultPath, true) == 0))
                        {
                            Rect source = new Rect(0, 0, cropCanvas.image.PixelWidth, cropCanvas.image.PixelHeight);
                            if (source.Contains(defaultCrop))
                            {
                                // A saved crop is kept only if its width-to-height ratio is within
                                // 0.1 of the dialog's aspect. With 16:9 (about 1.78), a 1920x1080
                                // crop passes and an 800x600 crop (1.33) is dropped. A zero aspect
                                // on either axis accepts any ratio.
                                if((cropCanvas.aspectX != 0) && (cropCanvas.aspectY != 0))
                                {
                                    if( Math.Abs((defaultCrop.Width / defaultCrop.Height) - (cropCanvas.aspectX / cropCanvas.aspectY)) < 0.1)
                                    {
                                        cropCanvas.imageCrop = defaultCrop;
                                    }
                                }
                                else
                                {
                                    cropCanvas.imageCrop = defaultCrop;
                                }
                            }
                        }
                        imagePath.Text = accessPath;
                        imageCanvas.image = cropCanvas.image;
                        SetScrollView();
                    }
                    else
                    {
                        AppUtil2.MessageBox(parent, VELMEVIK.Properties.Resources.MsgFileIsInvalidOrCorrupted);
                    }
                }
                else
                {
                    imagePath.Text = "";
                    cropCanvas.image = null;
                    cropCanvas.InvalidateVisual();
                }
                imageCanvas.image = cropCanvas.image;
                imageCanvas.InvalidateVisual();
                // This branch returns NoError even when LoadImage failed; the user learns of that
                // failure only through the message box above.
                ret = SelviRen.LibParam.AppError.NoError;
            }
            // Clamped to the 0–100 range, so 150 becomes 100 and -5 becomes 0.
            blurSlider.Value = Math.Max(0 , Math.Min(blurValue, 100));
            Slider_ValueChanged( null, null); //blurSlider.Value は前と同じなのでイベントが発行されない > イベント呼び出し
            return ret;
        }
        
        public SelviRen.LibParam.AppError SaveClipImage(String savePath)
        {
            SelviRen.LibParam.AppError ret = SelviRen.LibParam.AppError.NoError;
            // CroppedBitmap takes the crop in whole pixels from GetCrop32, and the result is
            // written as a single-frame PNG.
            CroppedBitmap clipBitmap = new CroppedBitmap(cropCanvas.image, cropCanvas.GetCrop32());
            FileStream fs = null;
            try
            {
                fs = new FileStream(savePath, FileMode.Create);

                PngBitmapEncoder encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(clipBitmap));
                encoder.Save(fs);
            }
            catch (Exception)
            {
                // Any exception while creating or writing the file becomes FileWrite; the stream
                // is closed in finally in both cases.
                ret = SelviRen.LibParam.AppError.FileWrite;
            }
            finally
            {
                if (fs != null)
                {
                    fs.Close();
                }
            }
            return ret;
        }

        public String GetImagePath()
        {
            return cropCanvas.imagePath;
        }

        public Rect GetImageCrop()
        {
            return cropCanvas.imageCrop;
        }

        public String GetAccessPath()
        {
            // After Clear, or if no image was ever loaded, this returns "" even though accessPath
            // may still hold an older path.
            if(imageCanvas.image != null)
            {
                return accessPath;
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Starts at -1, below any clamped slider value, so the first Slider_ValueChanged call
        /// always sets or clears the effect.
        /// </summary>
        public Double blur = -1;
        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Nothing happens when the value equals the stored blur, so repeated calls with the
            // same value have no effect.
            if(blur != blurSlider.Value)
            {
                blur = blurSlider.Value;
                if(blur == 0)
                {
                    imageCanvas.Effect = null;
                }
                else
                {
                    BlurEffect effect = new BlurEffect();
                    // The radius equals the slider value; for example, 25 gives a 25-unit Gaussian
                    // blur. A value of 0 removes the effect above instead.
                    effect.Radius = blurSlider.Value * 100 / 100.0;
                    effect.KernelType = KernelType.Gaussian;
                    imageCanvas.Effect = effect;
                }
                // The label shows the value truncated to an integer followed by the percent text
                // from resources; for example, 42.7 shows as 42.
                blurDisp.Content = String.Format("{0}{1}", (int)blur, VELMEVIK.Properties.Resources.ImageSelectPercent);
            }
        }
    }
}
