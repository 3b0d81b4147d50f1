/*
 * Settings window for the user name, theme, language, auto-start and a user image. Theme, language
 * and auto-start pass through the public fields: InitDialogItem copies them into the controls, so
 * they must be set before it is called, and OK writes the chosen values back for reading once
 * DialogResult is true. The user name and the image go straight into AppParam, and the image file
 * on disk is changed while the window is open. To make that undoable, the constructor backs up the
 * saved image to a temporary file. Cancel or Esc restores the path, crop and file from that
 * backup, and OK deletes the backup.
 */
using System;
using System.IO;
using System.Linq;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using SelviRen;

namespace VELMEVIK
{
    /// <summary>
    /// Interaction logic for DialogSettings.xaml
    /// </summary>
    public partial class DialogSettings : Window
    {
        /// <summary>
        /// The image path and crop as they were when the window opened, written back to AppParam on
        /// Cancel.
        /// </summary>
        private string _AppUserImagePath;
        private Rect _AppUserImageRect;
        /// <summary>
        /// True only when a saved image file existed at opening; when it is false, Cancel deletes
        /// any image created during the session.
        /// </summary>
        private Boolean isHaveUserImage;

        public SelviRen.LibParam.AppLanguage _AppLanguage;
        public SelviRen.LibParam.AppTheme _Theme;
        public Boolean _AutoStart;

        public DialogSettings()
        {
            InitializeComponent();
            // PreviewKeyDown is a tunneling event, so the window sees Esc before focused child
            // controls can handle it; Window_Closing removes the handler.
            this.PreviewKeyDown += HandleEsc;
            
            string imagePath = AppParam.AppTheme.ToString() + "\\icon-close@2x.png";
            BitmapImage source = new BitmapImage(new Uri("pack://application:,,,/OBRARIX Software;component/Resource/" + imagePath, UriKind.RelativeOrAbsolute));
            this.SettingCloseBtn.Source = source;

            appUserName.Text = AppParam.UserName.ToString();

            // 画像ファイルの保存
            _AppUserImagePath = AppParam.AppUserImagePath;
            _AppUserImageRect = AppParam.AppUserImageRect;

            // Both paths are AppData plus APP_WORK_PATH plus a file name. Cancel, OK and the image
            // button rebuild the same paths, so all of them must stay in step.
            string saveFilename = LibUtil.PathAddBackslash(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData)); ;
            saveFilename += AppParam.APP_WORK_PATH;
            saveFilename += AppParam.USER_IMAGE_FILE;
            string saveTempFilename = LibUtil.PathAddBackslash(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData)); ;
            saveTempFilename += AppParam.APP_WORK_PATH;
            saveTempFilename += AppParam.USER_IMAGE_TEMP_FILE;

            // A leftover backup is removed first, because File.Copy without an overwrite flag
            // throws when the target already exists.
            LibUtil.FileDelete(saveTempFilename);
            if (File.Exists(saveFilename) == true)
            {
                userIconPath.Text = _AppUserImagePath;
                // This is skipped when no saved image exists, so no backup exists either, and
                // Cancel relies on that.
                File.Copy(saveFilename, saveTempFilename); // 一時的にキャッシュ
                this.isHaveUserImage = true;
            }

            // Keyboard Language
            SelviRen.LibParam.AppLanguage keyboardLayout = LibUtil.getKeyboardLayout();
            // Shows the current keyboard layout: Japanese text only for JAPANESE, and English text
            // for anything else.
            currentInputLanguage.Content = (keyboardLayout == LibParam.AppLanguage.JAPANESE) ?
                VELMEVIK.Properties.Resources.ConnectSettingInterfaceLunguageJapanese : VELMEVIK.Properties.Resources.ConnectSettingInterfaceLunguageEnglish;
        }

        // 初期値へ
        public void InitDialogItem()
        {
            // For the theme, index 0 is Light and 1 is Dark; for the language, 0 is Japanese and 1
            // is English. button_ok_Click maps back with the same order.
            comboBoxTheme.SelectedIndex = (_Theme == LibParam.AppTheme.Dark) ? 1 : 0;
            comboBoxLanguage.SelectedIndex = (_AppLanguage == LibParam.AppLanguage.JAPANESE) ? 0 : 1;
            checkAutoStart.IsChecked = _AutoStart;
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            this.PreviewKeyDown -= HandleEsc;
        }

        // Escキー 押下 → ウィンドウを閉じる
        private void HandleEsc(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // Esc goes through the Cancel handler, so the image backup is restored just as
                // with the button.
                button_cancel_Click(sender, e);
            }
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The bounds are in borderWindow's own coordinates, so only presses inside that
            // element start a window drag.
            Rect rc = new Rect(0, 0, borderWindow.ActualWidth, borderWindow.ActualHeight);
            if (rc.Contains(e.GetPosition(borderWindow)) != false)
            {
                this.DragMove();
            }
        }

        // CANCL
        private void button_cancel_Click(object sender, RoutedEventArgs e)
        {
            AppParam.AppUserImagePath = _AppUserImagePath;
            AppParam.AppUserImageRect = _AppUserImageRect;

            string saveFilename = LibUtil.PathAddBackslash(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData)); ;
            saveFilename += AppParam.APP_WORK_PATH;
            saveFilename += AppParam.USER_IMAGE_FILE;
            string saveTempFilename = LibUtil.PathAddBackslash(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData)); ;
            saveTempFilename += AppParam.APP_WORK_PATH;
            saveTempFilename += AppParam.USER_IMAGE_TEMP_FILE;
            // File.Move throws when the target exists, so the saved file is deleted first;
            // File.Delete does nothing if that file is already gone.
            if(File.Exists(saveTempFilename) == true)
            {
                File.Delete(saveFilename); // 一時的にキャッシュ "USER_IMAGE_FILE" 画像を破棄
                File.Move(saveTempFilename, saveFilename); // "USER_IMAGE_TEMP_FILE" を "USER_IMAGE_FILE" へ
            }
            // With no image at opening there was no backup, so an image saved during the session
            // is removed instead.
            if ((this.isHaveUserImage == false) && (File.Exists(saveFilename) == true))
            {
                File.Delete(saveFilename);
            }

            DialogResult = false;
            this.Close();
        }

        // OK
        private void button_ok_Click(object sender, RoutedEventArgs e)
        {
            string saveFilename = LibUtil.PathAddBackslash(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData)); ;
            saveFilename += AppParam.APP_WORK_PATH;
            saveFilename += AppParam.USER_IMAGE_FILE;
            string saveTempFilename = LibUtil.PathAddBackslash(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData)); ;
            saveTempFilename += AppParam.APP_WORK_PATH;
            saveTempFilename += AppParam.USER_IMAGE_TEMP_FILE;
            // Committing keeps the current saved file as it is and only drops the backup.
            LibUtil.FileDelete(saveTempFilename); // 一時的にキャッシュ "USER_IMAGE_TEMP_FILE" 画像を破棄
            // An empty AppUserImagePath means no image, so any saved file left on disk is removed.
            if (AppParam.AppUserImagePath.Equals(""))  // ユーザー設定画像を削除
            {
                if (File.Exists(saveFilename) == true)  // ユーザー設定画像ファイルを削除
                {
                    File.Delete(saveFilename);
                }
            }

            // ユーザー名
            AppParam.UserName = appUserName.Text.ToString();

            // テーマ設定
            if (comboBoxTheme.SelectedIndex != -1)
            {
                _Theme = (comboBoxTheme.SelectedIndex == 0) ? LibParam.AppTheme.Light : LibParam.AppTheme.Dark;
            }

            // 言語設定
            if (comboBoxLanguage.SelectedIndex != -1)
            {
                _AppLanguage = (comboBoxLanguage.SelectedIndex == 0) ? LibParam.AppLanguage.JAPANESE : LibParam.AppLanguage.ENGLISH;
            }

            // 自動起動
            _AutoStart = (bool)checkAutoStart.IsChecked;

            DialogResult = true;
            this.Close();
        }

        // サポートサイトボタン押下
        private void buttonSupportSite_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start(VELMEVIK.Properties.Resources.ConnectSettingInfomationSupportLink);
        }

        private void checkAutoStart_Checked(object sender, RoutedEventArgs e)
        {
        }

        private void buttonUserIcon_Click(object sender, RoutedEventArgs e)
        {
            string saveFilename = LibUtil.PathAddBackslash(
                System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData)); ;
            saveFilename += AppParam.APP_WORK_PATH;
            // Creates the work folder if it is missing, so the cropped image can be saved there;
            // an existing folder is left as it is.
            Directory.CreateDirectory(saveFilename);
            saveFilename += AppParam.USER_IMAGE_FILE;
            // Whether a saved image already exists is passed to the selector along with the
            // current path, crop and blur.
            bool isExistImage = File.Exists(saveFilename);

            // The mask covers this window while the selector is open and is hidden again on every
            // path below.
            this.grid_dialog_mask.Visibility = Visibility.Visible;
            DialogImageSelect userImage = new DialogImageSelect(1.0, 1.0, false);
            // The selector is shown only when SelectImage reports NoError; otherwise it is closed
            // without being shown.
            if (userImage.SelectImage(
                this,
                AppParam.AppUserImagePath,
                AppParam.AppUserImageRect,
                isExistImage,
                AppParam.AppUserImageBlur)
                == LibParam.AppError.NoError)
            {
                LibUtil.DialogLocate(this, userImage);
                bool? result = userImage.ShowDialog();
                // Only an accepted close returns true; null or false leaves everything unchanged.
                if (result != null && (bool)result)
                {
                    // An empty access path means the image was removed. The path box, the crop and
                    // the saved file are cleared at once, and only Cancel can bring them back from
                    // the backup.
                    if (userImage.GetAccessPath().Equals(""))    // 画像ファイルなし
                    {
                        this.userIconPath.Text = "";
                        AppParam.AppUserImageRect = new Rect(0, 0, 0, 0);
                        File.Delete(saveFilename); // 画像ファイル削除
                    }
                    else  // 画像ファイルあり
                    {
                        AppParam.AppUserImagePath = userImage.GetAccessPath();
                        AppParam.AppUserImageRect = userImage.GetImageCrop();

                        // 画像ファイルの保存
                        if(userImage.SaveClipImage(saveFilename) == LibParam.AppError.NoError)
                        {
                            // ファイル存在チェック
                            BitmapImage loadImage = null;
                            if (LibUtil.LoadImageFile(saveFilename, out loadImage) == LibParam.AppError.NoError)
                            {
                                this.userIconPath.Text = AppParam.AppUserImagePath;
                            }
                            else
                            {
                                MessageBox.Show("error : load file.");
                            }

                        }
                        else
                        {
                            MessageBox.Show("error : save file.");
                            // On a failed save the crop is reset to an empty Rect, while the new
                            // path stays in AppParam.
                            AppParam.AppUserImageRect = new Rect();
                        }
                    }
                    ((MainWindow)System.Windows.Application.Current.MainWindow).Update_UserInfo();
                }
            }
            else
            {
                userImage.Close();
            }
            this.grid_dialog_mask.Visibility = Visibility.Hidden;

        }

        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            // Opens the URI that the hyperlink carries through Process.Start.
            Process.Start(e.Uri.ToString());
        }
    }
}
