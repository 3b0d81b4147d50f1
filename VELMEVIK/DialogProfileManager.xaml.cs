/*
 * Manages saved keyboard profile files in one user folder: it lists them, exports the current
 * device settings to a new or existing file, imports a chosen file onto the device, and deletes
 * files. fileNameList holds the names without ".prf" and is the list box's item source. Paths are
 * rebuilt as AppParam.UserProfileFilePath + name + ".prf", so that folder path must end with a
 * backslash. InitDefaluOrOverwiteItem is the common refresh: it rescans the folder, then either
 * puts the next free default name in the name box or selects and loads a list entry.
 * Update_ProfileSelectStatus gates Delete and Import on a selection.
 */
using Microsoft.WindowsAPICodePack.Dialogs;
using SelviRen;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace VELMEVIK
{
    /// <summary>
    /// Interaction logic for DialogProfileManager.xaml
    /// </summary>
    public partial class DialogProfileManager : Window
    {
        /// <summary>
        /// List positions match the list box's item indexes, because this collection is its
        /// ItemsSource. Delete and Import turn the selected index into a file path through it.
        /// </summary>
        private ObservableCollection<string> fileNameList = new ObservableCollection<string>();

        public DialogProfileManager()
        {
            InitializeComponent();

            this.PreviewKeyDown += HandleEsc;
            ((MainWindow)Application.Current.MainWindow).CloseSubDialog += CloseDialogFromMain;

            // The folder is created before the first scan so the list and the default name refer
            // to an existing location.
            LibUtil.CreateDirectory(AppParam.UserProfileFilePath);

            textFolderPath.Text = AppParam.UserProfileFilePath;
            // false selects default-name mode: the list is filled and the name box gets the first
            // unused generated name.
            InitDefaluOrOverwiteItem(false);
            // Names are limited to one line of at most 32 characters before ".prf" is appended.
            textFileName.MaxLength = 32;
            textFileName.MaxLines = 1;

            Apply_AppTheme();
        }

        // #############################################################################
        // 外観変更
        // #############################################################################
        private void Apply_AppTheme()
        {
            string themeName = (AppParam.AppTheme == LibParam.AppTheme.Dark) ? "Dark" : "Light";
            string imagePath = "pack://application:,,,/OBRARIX Software;component/Resource/" + themeName;
            button_close.Content = new Image()
            {
                Source = new BitmapImage(new Uri(imagePath + "/icon-close@2x.png", UriKind.Absolute)),
                Stretch = Stretch.None
            };
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void Window_Closing(object sender, CancelEventArgs e)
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

        // #############################################################################
        // ウインドウの移動
        // #############################################################################
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The rectangle spans the whole border, so any left press on it that reaches this
            // handler starts a window drag.
            System.Windows.Rect MoveArea = new System.Windows.Rect(0, 0, borderWindow.ActualWidth, borderWindow.ActualHeight);
            if (MoveArea.Contains(e.GetPosition(borderWindow)))
            {
                DragMove();
            }
        }

        private void button_ok_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void button_cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void button_folderSelect_Click(object sender, RoutedEventArgs e)
        {
            // The current folder text, with a trailing backslash and passed through
            // ExtractEnablePath and NormalizationPath, becomes the picker's initial and default
            // folder.
            string defaultPath = LibUtil.ExtractEnablePath(LibUtil.PathAddBackslash(textFolderPath.Text));

            var dialog = new CommonOpenFileDialog()
            {
                // フォルダ選択
                IsFolderPicker = true,

                EnsureReadOnly = false,
                AllowNonFileSystemItems = false,

                // 初期選択
                InitialDirectory = LibUtil.NormalizationPath(defaultPath),
                DefaultDirectory = LibUtil.NormalizationPath(defaultPath),
            };

            if (dialog.ShowDialog(this) == CommonFileDialogResult.Ok)
            {
                // The chosen folder is stored with a trailing backslash, which the name + ".prf"
                // concatenations rely on. It also becomes the app-wide profile path, so it is used
                // on the next open.
                textFolderPath.Text = LibUtil.PathAddBackslash(dialog.FileName);
                AppParam.UserProfileFilePath = textFolderPath.Text;

                // Errors from Directory.CreateDirectory are ignored here. LibUtil.CreateDirectory
                // is then called on the same path, and the rescan shows whatever the folder holds.
                try
                {
                    Directory.CreateDirectory(LibUtil.PathAddBackslash(textFolderPath.Text));
                }
                catch (Exception)
                {
                }
                LibUtil.CreateDirectory(LibUtil.PathAddBackslash(textFolderPath.Text));
                InitDefaluOrOverwiteItem(false);
            }
            dialog = null;
            
            // Runs whether or not a folder was chosen. It returns focus to the name box with the
            // caret at the end.
            textFileName.Focus();
            textFileName.Select(textFileName.Text.Length, 0);
        }

        private void button_export_Click(object sender, RoutedEventArgs e)
        {
            // 前後の空白を削除
            string filename = textFileName.Text.Trim();
            // The trimmed name is written back so the box shows exactly the name that will be
            // saved.
            textFileName.Text = filename;

            // フォルダ書き込み可能チェック
            if (LibUtil.IsEnableFoldrWrite(AppParam.UserProfileFilePath) == false)
            {
                // The folder is checked for writing before the name, so an unwritable folder fails
                // even with a valid name.
                AppUtil2.MessageBox(this, Properties.Resources.ProfilemngrFailedToSaveTheProfile);
                return;
            }

            // Rejects an empty name or any character that Path.GetInvalidFileNameChars lists, for
            // example "a:b", and selects the text so it can be retyped.
            if ((filename == "") || (filename.IndexOfAny(Path.GetInvalidFileNameChars()) != -1))
            {
                AppUtil2.MessageBox(this, Properties.Resources.ProfilemngrFailedToSaveTheProfile);
                
                textFileName.Focus();
                textFileName.Select(0, textFileName.Text.Length);
                return;
            }

            // For folder "C:\Profiles\" and name "R3KB0001" this gives "C:\Profiles\R3KB0001.prf".
            string filePath = AppParam.UserProfileFilePath + filename + ".prf";
            // If UserProfileR3.Contains reports a profile at this path, the user must confirm the
            // replace. Cancel keeps the name selected and saves nothing.
            if (UserProfileR3.Contains(filePath, AppParam.Device.ProfileExt))
            {
                if (AppUtil2.MessageBox(this, Properties.Resources.ProfilemngrTheProfileReplaceIt, DialogMessageBox.ResultType.OkCancel) == false)
                {
                    textFileName.Focus();
                    textFileName.Select(0, textFileName.Text.Length);
                    return;
                }
            }

            string profileDesc = "";
            // Writes the current device with an empty description. The cast requires
            // AppParam.Device to be a KeyboardEntryR3, or it throws InvalidCastException.
            if (UserProfileR3.Write(filePath, AppParam.Device.ProfileExt, (KeyboardEntryR3)AppParam.Device, profileDesc) == LibParam.AppError.NoError)
            {
                // 成功したら次の名前を設定する
                textFileName.Text = Path.GetFileNameWithoutExtension(CreateNextFileName());
            }
            else
            {
                AppUtil2.MessageBox(this, Properties.Resources.ProfilemngrFailedToSaveTheProfile);
                return;
            }
            InitDefaluOrOverwiteItem(false);

            // 今保存したファイルを表示
            for (int i = 0; i < fileNameList.Count; i++)
            {
                // The match is exact and case-sensitive. Since i indexes both fileNameList and the
                // list box items, the saved entry is scrolled into view.
                if (fileNameList[i].Equals(filename))
                    listboxFileList.ScrollIntoView(listboxFileList.Items[i]);
            }
        }

        // #############################################################################
        // 次の名称を取得（横スクロールバー表示回避を目的とした桁数指定）
        // #############################################################################
        private string CreateNextFileName()
        {

            // デバイスに合わせてプロファイル名のプレフィックスを決める
            string profileNamePrefix = "R3KB";
            // The prefix is "R3KB" unless an enabled KeyboardEntryR3 device is present. Then it is
            // the first four characters of ModelNumber padded with zeros, so "12" gives "1200" and
            // "ABCDE" gives "ABCD".
            KeyboardEntryR3 paramDevice = AppParam.Device as KeyboardEntryR3;
            if ((paramDevice != null) && paramDevice.IsEnable())
            {
                // 4桁型番 + "0000"で、先頭から4桁を切り出す
                profileNamePrefix = (paramDevice.ModelNumber + "0000").Substring(0, 4);
            }

            // 空いている名称を探す
            int num = 0;
            // Tries "R3KB0000", "R3KB0001" and so on. It returns the first name with no file or
            // folder called name + ".prf". D4 is only a minimum width, so numbers past 9999 get
            // five digits. The loop ends only when a free name is found.
            do
            {
                string fileName = string.Format("{0}{1:D4}", profileNamePrefix, num++);
                string filePath = AppParam.UserProfileFilePath + fileName + ".prf";

                if ((File.Exists(filePath) == false) && (Directory.Exists(filePath) == false))
                {
                    return fileName;
                }
            }
            while (true);
        }

        private void UpdateListboxSelectItem(int index)
        {
            // Any index outside the list, including the -1 for no selection, clears the name box
            // instead.
            if ((0 <= index) && (index < fileNameList.Count()))
            {
                textFileName.Text = fileNameList[index];
                textFileName.SelectAll();

                // プロファイル読込
                UserProfileR3_File profileData;
                if (UserProfileR3.Read(AppParam.UserProfileFilePath + fileNameList[index] + ".prf",
                                        AppParam.Device.ProfileExt, out profileData) == LibParam.AppError.NoError)
                {
                }
            }
            else
            {
                textFileName.Text = "";
            }
            // Runs on both paths so the buttons always follow the new selection.
            Update_ProfileSelectStatus();
        }

        // #############################################################################
        // リストボックスの選択変更時に呼ばれる
        // #############################################################################
        private void listboxFileList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Stays -1 unless the sender is a list box with a real selected item.
            int index = -1;

            ListBox listBox = sender as ListBox;
            if ((listBox != null) && (listBox.SelectedItem != null) && (listBox.SelectedIndex != -1))
            {
                index = listBox.SelectedIndex;
            }
            UpdateListboxSelectItem(index);
        }

        private void UpdateListboxWithFileList()
        {
            List<string> plofileNameList = new List<string>();
            if (plofileNameList != null)
            {
                // An unwritable folder is not scanned, so the list comes out empty.
                if (LibUtil.IsEnableFoldrWrite(AppParam.UserProfileFilePath) == true)
                {
                    string[] files = LibUtil.GetFiles(AppParam.UserProfileFilePath);
                    for (int i = 0; i < files.Count(); i++)
                    {
                        // Only an exact, case-sensitive ".prf" extension passes, so "A.PRF" is
                        // skipped. Files must also pass UserProfileR3.Contains for the device's
                        // ProfileExt.
                        if (String.Compare(Path.GetExtension(files[i]), ".prf") == 0)
                        {
                            if (UserProfileR3.Contains(files[i], AppParam.Device.ProfileExt) == true)
                            {
                                plofileNameList.Add(files[i]);
                            }
                        }
                    }
                    // All entries share one folder, so sorting the full paths orders them by file
                    // name.
                    plofileNameList.Sort();
                }
            }

            // The collection is refilled in place, so the list box bound to it sees the new names.
            fileNameList.Clear();
            for (int i = 0; i < plofileNameList.Count(); i++)
            {
                fileNameList.Add(Path.GetFileNameWithoutExtension(plofileNameList[i]));
            }
            this.listboxFileList.ItemsSource = fileNameList;
            Update_ProfileSelectStatus();
        }

        private void InitDefaluOrOverwiteItem(bool isOverwrite)
        {
            // The folder is rescanned first, so both modes work on the current disk contents.
            UpdateListboxWithFileList();

            textFileName.IsEnabled = true;

            if (isOverwrite == false)
            {
                // デフォルト名称を入れる
                textFileName.Text = Path.GetFileNameWithoutExtension(CreateNextFileName());
                textFileName.Focus();
                textFileName.Select(0, textFileName.Text.Length);
            }
            else
            {
                // In overwrite mode the first entry is selected if none is, then loaded into the
                // name box. An empty list leaves the index at -1, which clears the box.
                if ((listboxFileList.SelectedIndex == -1) && (fileNameList.Count() > 0))
                {
                    listboxFileList.SelectedIndex = 0;
                }
                UpdateListboxSelectItem(listboxFileList.SelectedIndex);
                listboxFileList.Focus();
            }
        }

        // #############################################################################
        // 削除ボタンが押された
        // #############################################################################
        private void button_delete_Click(object sender, RoutedEventArgs e)
        {
            if (this.listboxFileList.SelectedIndex != -1)
            {
                // Deleting needs a KeyboardEntryR3 device, the same check that import uses.
                if ((AppParam.Device == null) || (AppParam.Device is KeyboardEntryR3 == false))
                {
                    return;
                }
                string message = string.Format(Properties.Resources.ProfilemngrYouWantToDelete, fileNameList[listboxFileList.SelectedIndex]);
                if (AppUtil2.MessageBox(this, message, DialogMessageBox.ResultType.OkCancel))
                {
                    // The wait cursor replaces any earlier override, which is restored after the
                    // delete whatever its result.
                    Cursor backupCursor = Mouse.OverrideCursor;
                    Mouse.OverrideCursor = Cursors.Wait;

                    // The path comes from the selected name, so the selection must still match
                    // fileNameList when this runs.
                    LibParam.AppError ret = LibUtil.FileDelete(AppParam.UserProfileFilePath + fileNameList[listboxFileList.SelectedIndex] + ".prf");
                    if (ret == LibParam.AppError.NoError)
                    {
                        // リストボックスから削除
                        fileNameList.RemoveAt(listboxFileList.SelectedIndex);
                        // After the removal the list is rescanned from disk and a fresh default
                        // name is filled in.
                        InitDefaluOrOverwiteItem(false);
                    }

                    Mouse.OverrideCursor = backupCursor;

                    // The error message is shown only after the cursor has been restored.
                    if (ret != LibParam.AppError.NoError)
                    {
                        AppUtil2.MessageBox(this, Properties.Resources.MsgFailedToAccessTheFile);
                    }
                }
            }
            Update_ProfileSelectStatus();
        }

        // #############################################################################
        // プロファイルを読み込むボタンが押された
        // #############################################################################
        private void button_import_Click(object sender, RoutedEventArgs e)
        {
            if (this.listboxFileList.SelectedIndex != -1)
            {
                if ((AppParam.Device == null) || (AppParam.Device is KeyboardEntryR3 == false))
                {
                    return;
                }

                Cursor backupCursor = Mouse.OverrideCursor;
                Mouse.OverrideCursor = Cursors.Wait;

                KeyboardEntryR3 keyboard = AppParam.Device as KeyboardEntryR3;
                LibParam.AppError ret;

                UserProfileR3_File profileData;
                // Reads with the keyboard's own ProfileExt. Apply then writes the data into the
                // keyboard by ref. Only a successful apply marks the main window's device settings
                // as changed.
                ret = UserProfileR3.Read(AppParam.UserProfileFilePath + fileNameList[listboxFileList.SelectedIndex] + ".prf",
                                                keyboard.ProfileExt, out profileData);
                if (ret == LibParam.AppError.NoError)
                {
                    ret = UserProfileR3.Apply(ref keyboard, profileData, null);
                    // 適用成功ならフラグを立てる
                    if (ret == LibParam.AppError.NoError)
                    {
                        ((MainWindow)Application.Current.MainWindow).SetDeviceSettingsChanged(true);
                    }
                }
                // ユーザー情報送信
                ((App)Application.Current).Send_UserInfo();

                // The Send_UserInfo call above runs whether read and apply succeeded or not. ret
                // holds the first failure, from either the read or the apply.
                Mouse.OverrideCursor = backupCursor;

                if (ret != LibParam.AppError.NoError)
                {
                    AppUtil2.MessageBox(this, Properties.Resources.ProfilemngrFailedToLoadTheProfile);
                }
            }
        }

        // #############################################################################
        // プロファイル削除、読込ボタンの enable / disable
        // #############################################################################
        private void Update_ProfileSelectStatus()
        {
            // Delete and Import share one rule: both need a non-empty list and a selected entry.
            buttonDelete.IsEnabled = ((fileNameList.Count() == 0) || (this.listboxFileList.SelectedIndex == -1)) ? false : true;
            buttonImport.IsEnabled = ((fileNameList.Count() == 0) || (this.listboxFileList.SelectedIndex == -1)) ? false : true;
        }

        private void ListBoxItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ListBoxItem listBoxItem = sender as ListBoxItem;
            if (listBoxItem != null)
            {
                // This handler runs in the tunneling preview phase, so a press anywhere on the
                // item selects it before the item's children handle the press.
                listBoxItem.IsSelected = true;
            }
        }
    }
}
