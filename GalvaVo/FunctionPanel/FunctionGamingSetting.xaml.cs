/*
 * Lets the user switch key lock on and off for a connected keyboard, and lock or unlock single
 * keys. The constructor reads the lock status from the device, shows it in the check box, stops
 * the device effect and sets the crop and draw mode. The check box handler sends the enable flag.
 * ApplyKeySelect, subscribed only while loaded, toggles one selected key and sends the whole lock
 * table. UpdateKeyboardCropMode ties cropping and key drawing to the check box state after each of
 * these steps.
 */
using System;
using System.Linq;

using System.Windows;
using System.Windows.Controls;


namespace GalvaVo.FunctionPanel
{
    /// <summary>
    /// FunctionGamingSetting.xaml の相互作用ロジック
    /// </summary>
    public partial class FunctionGamingSetting : UserControl
    {
        public FunctionGamingSetting()
        {
            InitializeComponent();

            if (AppParam.Device == null || !(AppParam.Device is KeyboardEntry))
                return;

            KeyboardEntry device = (KeyboardEntry)AppParam.Device;
            bool loaded;
            // Refreshes the key-lock status from the device before KeyLockEnable is read for the
            // check box below.
            device.LoadDeviceStatus(DeviceParamPart.KeyLockStatus, out loaded);

            // The flag is pushed only once a keyboard is known, and popped at the end of the
            // constructor so the flag afterwards matches the flag before.
            AppParam.DeviceSettingsChangedStack.Push(AppParam.DeviceSettingsChanged);

            InitDialogItem();

            AppParam.PaintColor = AppParam.ColorButtonKeyLock;

            this.checkKeyLock.IsChecked = (device.KeyLockEnable == AppParam.KeyLockFunction.Enable) ? true : false;

            MainWindow mw = (MainWindow)Application.Current.MainWindow;

            //キーのビューのゲーミング設定のハイライト表示を止める
            mw.device_view.ExecluteCallClear();

            // A failure here is reported, but the constructor goes on and still sets the crop
            // mode.
            AppParam.AppError err = device.StopEffect();
            if (err != AppParam.AppError.NoError)
            {
                mw.SetConnectedDeviceError();
            }
            //キークロップ処理
            UpdateKeyboardCropMode();

            //パラメータ操作不可フラグの復帰処理
            mw.SetDeviceSettingsChanged(AppParam.DeviceSettingsChangedStack.Pop());
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (Application.Current != null && Application.Current.MainWindow != null)
            {
                MainWindow mw = (MainWindow)Application.Current.MainWindow;
                mw.device_view.ApplyKeySelect += ApplyKeySelect;
            }
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (Application.Current != null && Application.Current.MainWindow != null)
            {
                MainWindow mw = (MainWindow)Application.Current.MainWindow;
                mw.device_view.ApplyKeySelect -= ApplyKeySelect;
            }
        }

        private void InitDialogItem()
        {
        }


        /// <summary>
        /// IsChecked.Value assumes a two-state check box, because a null state throws. A value that
        /// already matches the device is neither written nor sent; only the crop mode is refreshed.
        /// </summary>
        private void checkKeyLock_Checked(object sender, RoutedEventArgs e)
        {
            if (AppParam.Device == null || !(AppParam.Device is KeyboardEntry))
                return;

            KeyboardEntry device = (KeyboardEntry)AppParam.Device;

            //deviceからのロード時のイベントハンドラーなどの呼び出し処理を抑止する
            AppParam.KeyLockFunction param_check = (this.checkKeyLock.IsChecked.Value) ? AppParam.KeyLockFunction.Enable : AppParam.KeyLockFunction.Disable;

            if (device.KeyLockEnable != param_check)
            {
                device.KeyLockEnable = param_check;

                //パラメータを上げたためMainWindow側に通知バーに変更を表す記号を表示する
                MainWindow mw = (MainWindow)Application.Current.MainWindow;
                //お使いのキーボードを処理

                AppParam.KeyLockFunction checkBoxStatus = (this.checkKeyLock.IsChecked.Value) ? AppParam.KeyLockFunction.Enable : AppParam.KeyLockFunction.Disable;
                // The device object already holds the new value before the command is sent, and
                // keeps it whether or not the send succeeds.
                AppParam.AppError err = device.CMD_SetKeyLockEnable(checkBoxStatus);
                if (err == AppParam.AppError.NoError)
                {
                    mw.SetDeviceSettingsChanged(true);
                }
                else 
                {
                    mw.SetConnectedDeviceError();
                }
            }
            //キークロップ処理
            UpdateKeyboardCropMode();
        }



        /// <summary>
        /// Toggles the Lock of only the first selected keytop in list order, of any type, then
        /// sends a 128-entry table indexed by key code. Codes with no Button keytop default to
        /// Unlock. For example, a selected Unlock keytop with Code 10 becomes Lock and sets
        /// locks[10] to Lock. With no selected keytop nothing is sent.
        /// </summary>
        private void ApplyKeySelect(object sender, EventArgs e)
        {
            if (AppParam.Device == null || !(AppParam.Device is KeyboardEntry))
                return;

            KeyboardEntry device = (KeyboardEntry)AppParam.Device;

            bool isSelected = false;

            for (int i = 0; i < device.KeytopList.Length; i++)
            {
                if (device.KeytopList[i].Select)
                {
                    device.KeytopList[i].Lock = (device.KeytopList[i].Lock == AppParam.KeytopLock.Unlock ?  AppParam.KeytopLock.Lock : AppParam.KeytopLock.Unlock);
                    isSelected = true;
                    break;
                }
            }

            if(isSelected)
            { 
                AppParam.KeytopLock[] locks = AppUtil.Alloc<AppParam.KeytopLock>(128, AppParam.KeytopLock.Unlock);

                for (int i = 0; i < device.KeytopList.Length; i++)
                { 
                    if (device.KeytopList[i].Type == AppParam.KeytopEntryType.Button)
                    {
                        locks[device.KeytopList[i].Code] = device.KeytopList[i].Lock;
                    }
                }
            
                MainWindow mw = (MainWindow)Application.Current.MainWindow;

                AppParam.AppError err = device.CMD_SetKeyLock(locks, true);
                if (err == AppParam.AppError.NoError)
                {
                    mw.SetDeviceSettingsChanged(true);
                }
                else
                {
                    mw.SetConnectedDeviceError();
                }
            }
        }

        //キークロップ処理（機能切り替えで呼び出される処理）
        private void UpdateKeyboardCropMode()
        {
            // Only an explicit false turns cropping off; a null (indeterminate) state takes the
            // key-lock branch.
            if(this.checkKeyLock.IsChecked == false)
            {
                AppParam.AppCropMode = AppParam.CropMode.None;
                AppParam.KeyDrawMode = AppParam.KeyDrawFrom.None;
            }
            else
            {
                AppParam.AppCropMode = AppParam.CropMode.PushButton;
                AppParam.KeyDrawMode = AppParam.KeyDrawFrom.KeyLock;

            }

            MainWindow mw = (MainWindow)Application.Current.MainWindow;
            // Redraws the illumination view so the new crop and draw mode show at once.
            mw.device_view.keyboard_illum.InvalidateVisual();


        }

    }
}
