/*
 * Runs the mouse function menu. Each click is matched to an action by comparing the menu item's
 * header text with localized resource strings and is then dispatched in MenuItem_Click. The
 * actions save settings to the device, restore factory settings and reload them, save pending
 * changes before choosing a firmware file and starting an update, choose the profile folder, open
 * help web pages, or show version information. Modal steps are wrapped in the main window's dialog
 * mask, raised before and lowered after, except on the path that starts a firmware update.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace GalvaVo.FunctionPanel
{
    /// <summary>
    /// Interaction logic for FunctionMOtherSetting.xaml
    /// </summary>
    public partial class FunctionMOtherSetting : UserControl
    {
        /// <summary>
        /// Resets the shared PaintColor to transparent, calls EnableMenuItem with true, and calls
        /// ExecluteCallClear on the main window's device view.
        /// </summary>
        public FunctionMOtherSetting()
        {
            InitializeComponent();

            AppParam.PaintColor = Colors.Transparent;
            AppParam.AppError err = AppParam.AppError.NoError;

            /* Error Check. */

            if (AppParam.Device == null || !(AppParam.Device is KeyboardEntry))
            {
                err = AppParam.AppError.BadDevice;
            }

            var device = (MouseEntry)AppParam.Device;
            
            // Position for mouse
            InitDialogItem();

            // menu Enable/Disable
            EnableMenuItem(true);
            var mainWindow = (MainWindow)Application.Current.MainWindow;
            mainWindow.device_view.ExecluteCallClear();
        }

        // Get MenuItem ID.
        private AppParam.FunctionItem GetMenuItemID(object sender)
        {
            // Matching uses the displayed header string, so it depends on the items' headers being
            // exactly these resource strings in the current UI language. Any other header maps to
            // None. The sender must be a MenuItem with a non-null Header, or the cast or ToString
            // throws.
            AppParam.FunctionItem ret = AppParam.FunctionItem.None;
            string header = ((MenuItem)sender).Header.ToString();

            // Get MenuItem Name.
            if (header.Equals(Properties.Resources.ToSaveTheMouse))
            {
                ret = AppParam.FunctionItem.ToSaveTheDevice;
            }
            else if (header.Equals(Properties.Resources.ToInitialSetting))
            {
                ret = AppParam.FunctionItem.ToInitialSetting;
            }
            else if (header.Equals(Properties.Resources.FWUpdate))
            {
                ret = AppParam.FunctionItem.FWUpdate;
            }
            else if (header.Equals(Properties.Resources.FolderSetting))
            {
                ret = AppParam.FunctionItem.FolderSetting;
            }
            else if (header.Equals(Properties.Resources.Help_KeyboardManual))
            {
                ret = AppParam.FunctionItem.Help_DeviceManual;
            }
            else if (header.Equals(Properties.Resources.Help_KeyboardFaq))
            {
                ret = AppParam.FunctionItem.Help_DeviceFaq;
            }
            else if (header.Equals(Properties.Resources.Help_KeyboardSupport))
            {
                ret = AppParam.FunctionItem.Help_DeviceSupport;
            }
            else if (header.Equals(Properties.Resources.AppVersionInfo))
            {
                ret = AppParam.FunctionItem.AppVersionInfo;
            }
            else
            {
                ret = AppParam.FunctionItem.None;
            }

            return ret;
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            // None and any unmatched ID fall through to a case that does nothing.
            AppParam.FunctionItem menuID = this.GetMenuItemID(sender);

            var mainWindow = (MainWindow)System.Windows.Application.Current.MainWindow;

            // Execute for each MenuItem
            switch (menuID)
            {
                case AppParam.FunctionItem.None:
                    {
                        break;
                    }
                case AppParam.FunctionItem.ToSaveTheDevice:
                    {
                        // Save settings to the device.
                        mainWindow.SetDialogMask(true);
                        mainWindow.OnSaveTheDevice();
                        mainWindow.SetDialogMask(false);
                        break;
                    }
                // Asks for confirmation first. On Yes it shows a wait cursor and resets the
                // device; only if that succeeds does it mark the settings as changed and reload
                // the device parameters. An error from either the reset or the reload shows the
                // connected-device error. The mask is lowered whether or not the user confirmed.
                case AppParam.FunctionItem.ToInitialSetting:
                    {
                        // restore factory defaults.
                        mainWindow.SetDialogMask(true);
                        if (AppUtil.MessageBox(System.Windows.Application.Current.MainWindow, Properties.Resources.CheckKeyboardRestoreDefault, DialogMessageBox.ResultType.YesNo))
                        {
                            // The prior override cursor is saved so it is put back, rather than
                            // cleared, once the reset finishes.
                            Cursor prevCc = Mouse.OverrideCursor;
                            Mouse.OverrideCursor = Cursors.Wait;
                            AppParam.AppError errCode = AppParam.Device.CMD_FactorySetting();
                            // If success, Reload device setting.
                            if(errCode == AppParam.AppError.NoError)
                            {
                                mainWindow.SetDeviceSettingsChanged(true);
                                errCode = AppParam.Device.LoadDeviceParam();
                            }
                            // Display UI error for normal.
                            if (errCode != AppParam.AppError.NoError)
                            {
                                mainWindow.SetConnectedDeviceError();
                            }

                            Mouse.OverrideCursor = prevCc;
                        }
                        mainWindow.SetDialogMask(false);
                        break;
                    }
                // Unsaved changes are saved before the file dialog opens. A failed save lowers the
                // mask and stops here, but a UiCancel result from the save does not stop the
                // update.
                case AppParam.FunctionItem.FWUpdate:
                    {
                        mainWindow.SetDialogMask(true);

                        if (AppParam.DeviceSettingsChanged == true)
                        {
                            AppParam.AppError errCode = mainWindow.OnSaveTheDevice();
                            if ((errCode != AppParam.AppError.NoError) && (errCode != AppParam.AppError.UiCancel))
                            {
                                mainWindow.SetDialogMask(false);
                                break;
                            }
                        }

                        DialogFirmwareFileSelect fileDialog = new DialogFirmwareFileSelect();
                        fileDialog.Owner = Window.GetWindow(this);
                        fileDialog.FilePath = AppParam.FirmwareFilePath;
                        AppUtil.DialogLocate(mainWindow, fileDialog);

                        // Get execute answer flag.
                        bool? isFileOperate = fileDialog.ShowDialog();
                        // On OK the chosen path is stored in AppParam.FirmwareFilePath before
                        // ExecFirmwareUpdate runs. The mask is not lowered in this method on that
                        // path, only when the dialog is cancelled.
                        if (isFileOperate == true)
                        {
                            // Reflect result.
                            AppParam.FirmwareFilePath = fileDialog.FilePath;

                            // Execute firmware update.
                            mainWindow.ExecFirmwareUpdate();
                        }
                        else
                        {
                            mainWindow.SetDialogMask(false);
                        }
                        break;
                    }
                // The mask is raised only around ShowDialog, after the dialog is set up. The new
                // folder path is stored only when the dialog returns true.
                case AppParam.FunctionItem.FolderSetting:
                    {
                        DialogProfileFolderSelect profileFolderDialog = new DialogProfileFolderSelect();
                        profileFolderDialog.Owner = Window.GetWindow(this);
                        profileFolderDialog.FilePath = AppParam.UserProfileFilePath;
                        AppUtil.DialogLocate(mainWindow, profileFolderDialog);

                        // Get execute answer flag.
                        mainWindow.SetDialogMask(true);

                        bool? isFileOperate = profileFolderDialog.ShowDialog();

                        mainWindow.SetDialogMask(false);

                        if (isFileOperate == true)
                        {
                            // Reflect result.
                            AppParam.UserProfileFilePath = profileFolderDialog.FilePath;
                        }
                        break;
                    }
                case AppParam.FunctionItem.Help_DeviceManual:
                    {
                        // Each help item passes a URL string from the resources to Process.Start,
                        // and no dialog mask is used.
                        string url = Properties.Resources.WebLink_MouseManual;
                        Process.Start(url);
                        break;
                    }
                case AppParam.FunctionItem.Help_DeviceFaq:
                    {
                        string url = Properties.Resources.WebLink_MouseFaq;
                        Process.Start(url);
                        break;
                    }
                case AppParam.FunctionItem.Help_DeviceSupport:
                    {
                        string url = Properties.Resources.WebLink_MouseSupport;
                        Process.Start(url);
                        break;
                    }
                case AppParam.FunctionItem.AppVersionInfo:
                    {
                        FileVersionInfo info = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
                        string message = info.ProductName + "\n" + Properties.Resources.Version + " " + info.ProductVersion + "\n" + info.LegalCopyright;
                        mainWindow.SetDialogMask(true);
                        AppUtil.MessageBox(System.Windows.Application.Current.MainWindow, message, DialogMessageBox.ResultType.About);
                        mainWindow.SetDialogMask(false);
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
        }

        /// <summary>
        /// Only disabling has an effect: with false, the save, initial-setting, firmware and folder
        /// items are disabled by their header text. With true it returns without touching them, so
        /// the constructor's call leaves the items in their current state.
        /// </summary>
        public void EnableMenuItem(bool isEnable)
        {
            if (isEnable == false)
            {
                AppUtil.EnableMenuItem(this.functonMenu, Properties.Resources.ToSaveTheMouse, isEnable);
                AppUtil.EnableMenuItem(this.functonMenu, Properties.Resources.ToInitialSetting, isEnable);
                AppUtil.EnableMenuItem(this.functonMenu, Properties.Resources.FWUpdate, isEnable);
                AppUtil.EnableMenuItem(this.functonMenu, Properties.Resources.FolderSetting, isEnable);
            }
        }

        private void InitDialogItem()
        {
        }
    }
}
