/*
 * Builds the "other settings" function menu panel and routes its menu clicks to actions on the
 * connected keyboard and on the main window. The constructor resets the shared paint, crop and
 * key-draw modes in AppParam, reads the CapsLock/Ctrl swap state from the device, syncs the menu
 * check mark and LED item, then clears the device view and stops any running effect. A click is
 * mapped back to a FunctionItem by comparing the clicked header text with resource strings, so
 * menu headers and resources must match exactly. Most dialog actions run between
 * SetDialogMask(true) and SetDialogMask(false) on the main window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using GalvaVo.FunctionPanel;
using GalvaVo.Dialog;
using GalvaVo.Properties;

namespace GalvaVo.FunctionPanel
{
	/// <summary>
	/// FunctionOtherSetting.xaml の相互作用ロジック
	/// </summary>
	public partial class FunctionOtherSetting : UserControl
	{
		public FunctionOtherSetting()
		{
			this.InitializeComponent();

			// Resets the shared paint color to transparent on entry to this panel.
			AppParam.PaintColor = Colors.Transparent;
			AppParam.AppError appErr = AppParam.AppError.NoError;

			// デバイスエラーのチェック
			if (AppParam.Device == null || AppParam.Device as KeyboardEntry == null)
			{
				// A missing device, or one that is not a KeyboardEntry, marks the panel BadDevice;
				// that skips menu initialization below, but the view clearing still runs.
				appErr = AppParam.AppError.BadDevice;
			}

			KeyboardEntry dev = AppParam.Device as KeyboardEntry;
			// CapsLockとCtrlの入れ替え状態を取得する
			bool isKeyCodeChnage;
			if (dev != null)
			{
				// Queried only when a KeyboardEntry is present, since dev is null otherwise.
				dev.LoadDeviceStatus(DeviceParamPart.KeyCodeChangeStatus, out isKeyCodeChnage);
			}

			// ここからアプリ画面初期化
			if (appErr == AppParam.AppError.NoError)
			{
				// Resets the shared crop and key-draw modes to None on entry to this panel.
				AppParam.AppCropMode = AppParam.CropMode.None;
				AppParam.KeyDrawMode = AppParam.KeyDrawFrom.None;

				// Capslock入れ替え状態に反映
				bool Isctrl = (dev.DeviceKeyCodeChange == AppParam.KeyCodeChange.Enable) ? true : false;
				// Ticks the CapsLock/Ctrl item only when the swap is Enable; the item is
				// identified by its resource header string.
				AppUtil.CheckMenuItem(this.functonMenu, Properties.Resources.CapsLkCtrl, Isctrl);

				// Passing true changes only the indicator LED item's visibility; the other items
				// are touched by EnableMenuItem only when disabling.
				this.EnableMenuItem(true);
			}

			MainWindow window = (MainWindow)Application.Current.MainWindow;

			// Runs whatever the device check found, unlike the menu setup above.
			window.device_view.ExecluteCallClear();

			// 発行中のエフェクトを終了する
			if (dev != null)
			{
				// StopEffect's result overwrites appErr; any failure flags the connected device as
				// in error on the main window.
				appErr = dev.StopEffect();
				if (appErr != AppParam.AppError.NoError)
				{
					window.SetConnectedDeviceError();
				}
			}
		}
		/// <summary>
		/// Maps a clicked MenuItem to a FunctionItem by exact, case-sensitive comparison of its
		/// Header text with resource strings; for example, a header equal to Resources.FWUpdate
		/// returns FunctionItem.FWUpdate. Keyboard-named resources map to the Device-named items,
		/// an unmatched header yields None, and the sender must be a MenuItem or the cast throws.
		/// </summary>
		private AppParam.FunctionItem GetMenuItemID(object sender)
		{
			AppParam.FunctionItem item = AppParam.FunctionItem.None;
			String menuitemtxt = ((MenuItem)sender).Header.ToString();

			if (menuitemtxt.Equals(Properties.Resources.ToSaveTheKeyboard)){
				item = AppParam.FunctionItem.ToSaveTheDevice;
			}
			else if (menuitemtxt.Equals(Properties.Resources.ToInitialSetting))
			{
				item = AppParam.FunctionItem.ToInitialSetting;
			}
			else if (menuitemtxt.Equals(Properties.Resources.CapsLkCtrl))
			{
				item = AppParam.FunctionItem.CapsLkCtrl;
			}
			else if (menuitemtxt.Equals(Properties.Resources.IndicatorLedSettings))
			{
				item = AppParam.FunctionItem.IndicatorLedSettings;
			}
			else if (menuitemtxt.Equals(Properties.Resources.FWUpdate))
			{
				item = AppParam.FunctionItem.FWUpdate;
			}
			else if (menuitemtxt.Equals(Properties.Resources.FolderSetting))
			{
				item = AppParam.FunctionItem.FolderSetting;
			}
			else if (menuitemtxt.Equals(Properties.Resources.AppendDevice))
			{
				item = AppParam.FunctionItem.AppendDevice;
			}
			else if (menuitemtxt.Equals(Properties.Resources.Help_KeyboardManual))
			{
				item = AppParam.FunctionItem.Help_DeviceManual;
			}
			else if (menuitemtxt.Equals(Properties.Resources.Help_KeyboardFaq)){
				item = AppParam.FunctionItem.Help_DeviceFaq;
			}
			else if (menuitemtxt.Equals(Properties.Resources.Help_KeyboardSupport)){
				item = AppParam.FunctionItem.Help_DeviceSupport;
			}
			else if (menuitemtxt.Equals(Properties.Resources.AppVersionInfo))
			{
				item = AppParam.FunctionItem.AppVersionInfo;
			}
			else
			{
				item = AppParam.FunctionItem.None;
			}

			return item;
		}


		/// <summary>
		/// Resolves the item first, then returns without action when there is no KeyboardEntry
		/// device or the item is None, so every branch below can use dev.
		/// </summary>
		private void MenuItem_Click(object sender, RoutedEventArgs e)
		{
			// Click された resourceid により仕分け
			AppParam.FunctionItem item = GetMenuItemID(sender);
			MainWindow window = (MainWindow)Application.Current.MainWindow;
			if (AppParam.Device == null || AppParam.Device as KeyboardEntry == null)
			{
				return;
			}
			KeyboardEntry dev = AppParam.Device as KeyboardEntry;

			if (item == AppParam.FunctionItem.None)
			{
				return;
			}
			else if (item == AppParam.FunctionItem.ToSaveTheDevice)
			{

				// The dialog mask stays raised for the whole manual save.
				window.SetDialogMask(true);

				// 保存の自動処理が走る前に手動保存
				window.OnSaveTheDevice();

				window.SetDialogMask(false);

			}
			else if (item == AppParam.FunctionItem.ToInitialSetting)
			{
				window.SetDialogMask(true);
				// Factory reset runs only when the user answers Yes; on No the device is untouched
				// and the mask is still cleared below.
				if (AppUtil.MessageBox(Application.Current.MainWindow, Properties.Resources.CheckKeyboardRestoreDefault, DialogMessageBox.ResultType.YesNo))
				{
					// The previous override cursor is kept so the wait cursor can be reverted
					// after the device commands finish.
					System.Windows.Input.Cursor PrevCursor = System.Windows.Input.Mouse.OverrideCursor;
					System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

				// On success the settings are marked changed and device parameters are reloaded;
				// an error from either the reset or the reload flags the device error.
				AppParam.AppError err = dev.CMD_FactorySetting();
				if (err == AppParam.AppError.NoError)
				{
						// 設定変更済みに
						window.SetDeviceSettingsChanged(true);
						err = dev.LoadDeviceParam();
					}

				if (err != AppParam.AppError.NoError)
				{
					window.SetConnectedDeviceError();
				}
					System.Windows.Input.Mouse.OverrideCursor = PrevCursor;
				}
				window.SetDialogMask(false);
			}

			else if (item == AppParam.FunctionItem.CapsLkCtrl)
			{
				// CapsLockとCtrlの入れ替え

				if (dev.DeviceKeyCodeChange == AppParam.KeyCodeChange.Enable)
				{
					// Enable flips to Disable; any other value, in the else branch, becomes
					// Enable.
					dev.DeviceKeyCodeChange = AppParam.KeyCodeChange.Disable;
				}
				else
				{
					dev.DeviceKeyCodeChange = AppParam.KeyCodeChange.Enable;
				}

				// 入れ替えを送信
				AppParam.AppError err = dev.CMD_SetKeyCodeChange(dev.DeviceKeyCodeChange);
				// The local value stays toggled whether or not sending succeeds; only the result
				// decides between marking settings changed and flagging a device error.
				if (err == AppParam.AppError.NoError)
				{
					// 設定変更済みに
					window.SetDeviceSettingsChanged(true);
				}
				else
				{
					window.SetConnectedDeviceError();
				}

				bool Isctrl = (dev.DeviceKeyCodeChange == AppParam.KeyCodeChange.Enable) ? true : false;
				// The check mark is re-synced from the local value after each click.
				AppUtil.CheckMenuItem(this.functonMenu, Properties.Resources.CapsLkCtrl, Isctrl);

			}
			else if (item == AppParam.FunctionItem.IndicatorLedSettings)
			{
				// LED設定
				Dialog.DialogIndicatorLedSettings dlg = new Dialog.DialogIndicatorLedSettings();

				// Positioned relative to the main window and owned by it before being shown
				// modally.
				AppUtil.DialogLocate(window, dlg);
				dlg.Owner = window;

				window.SetDialogMask(true);

				// ダイアログ起動
				bool dialogResult = (bool)dlg.ShowDialog();

				window.SetDialogMask(false);
			}
			else if (item == AppParam.FunctionItem.FWUpdate)
			{
				// Unsaved settings are saved first; a save error other than UiCancel clears the
				// mask and aborts, while a user cancel still goes on to file selection.
				window.SetDialogMask(true);

				// FW更新前に操作設定保存
				if (AppParam.DeviceSettingsChanged)
				{
					AppParam.AppError err = window.OnSaveTheDevice();
					if (err != AppParam.AppError.NoError && err != AppParam.AppError.UiCancel)
					{
						// デバイスPING NGの場合は保存しない
						window.SetDialogMask(false);

						return;
					}
				}
				DialogFirmwareFileSelect wdw = new DialogFirmwareFileSelect();
				
				// ファイルが選ばれていたら、選ばれたファイルにもどす
				wdw.Owner = Window.GetWindow(this);
				// Pre-fills the dialog with the last chosen firmware path.
				wdw.FilePath = AppParam.FirmwareFilePath;

				AppUtil.DialogLocate(window, wdw);
				bool dialogResult = (bool)wdw.ShowDialog();
				if (dialogResult)
				{
					// ファイルが変更されたら記録して、更新実行
					AppParam.FirmwareFilePath = wdw.FilePath;

					// The mask is cleared here only on cancel, so it is still raised when
					// ExecFirmwareUpdate is called.
					window.ExecFirmwareUpdate();
				}
				else
				{
					window.SetDialogMask(false);
				}

			}
			else if (item == AppParam.FunctionItem.FolderSetting)
			{
				// プロファイルフォルダ変更ダイアログ起動
				DialogProfileFolderSelect wdw = new DialogProfileFolderSelect();
				// Shown with the current profile folder; the stored path changes only when the
				// dialog returns true.
				wdw.Owner = Window.GetWindow(this);


				// フォルダが選ばれていたら、選ばれたフォルダにもどす
				wdw.FilePath = AppParam.UserProfileFilePath;
				AppUtil.DialogLocate(window, wdw);
				window.SetDialogMask(true);
				bool dialogResult = (bool)wdw.ShowDialog();
				window.SetDialogMask(false);

				if (dialogResult)
				{
					// 選ばれたフォルダを記録する
					AppParam.UserProfileFilePath = wdw.FilePath;
				}


			}
			else if (item == AppParam.FunctionItem.AppendDevice)
			{
				// キーボード追加ダイアログ起動
				DialogAppendKeyboard wdw = new DialogAppendKeyboard();
				
				wdw.Owner = Window.GetWindow(this);
				// Seeds from and writes back AppParam.FirmwareFilePath, the same setting the
				// firmware update uses, and the profile list is extended only on OK.
				wdw.FilePath = AppParam.FirmwareFilePath;
				AppUtil.DialogLocate(window, wdw);

				window.SetDialogMask(true);
				bool dialogResult = (bool)wdw.ShowDialog();

				if (dialogResult)
				{
					// ファイルが変更されたら記録して、プロファイル一覧に追加
					AppParam.FirmwareFilePath = wdw.FilePath;

					window.AppendKeyboardProfileList();
				}

				window.SetDialogMask(false);
			}
			else if (item == AppParam.FunctionItem.Help_DeviceManual)
			{
				// リンク先を開く
				string link = Properties.Resources.WebLink_KeyboardManual;
				// Process.Start hands the resource link to the shell's default handler; the other
				// help items work the same way.
				System.Diagnostics.Process.Start(link);

			}
			else if (item == AppParam.FunctionItem.Help_DeviceFaq)
			{
				// リンク先を開く
				String link = Properties.Resources.WebLink_KeyboardFaq;
				System.Diagnostics.Process.Start(link);

			}
			else if (item == AppParam.FunctionItem.Help_DeviceSupport)
			{
				// リンク先を開く
				String link = Properties.Resources.WebLink_KeyboardSupport;
				System.Diagnostics.Process.Start(link);

			}
			else if (item == AppParam.FunctionItem.AppVersionInfo)
			{
				System.Diagnostics.FileVersionInfo aver = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location);
				String AppInfo = aver.ProductName + "\n" + Properties.Resources.Version + " " + aver.ProductVersion + "\n" + aver.LegalCopyright;
				// このアプリケーションのバージョン情報を表示後、マスクを解除するため、メッセージ後にマウスを押すとペイントされてしまう
				window.SetDialogMask(true);
				AppUtil.MessageBox(Application.Current.MainWindow, AppInfo, DialogMessageBox.ResultType.About);
				window.SetDialogMask(false);

			}
		}

		// メニュー項目の有効化
		public void EnableMenuItem(bool isEnable)
		{
			// "ﾌｧﾝｸｼｮﾝ"のメニュー項目の有効化
			if (AppParam.Device == null || AppParam.Device as KeyboardEntry == null)
			{
				// Does nothing when there is no KeyboardEntry device, leaving every item as it
				// was.
				return;
			}
			KeyboardEntry dev = AppParam.Device as KeyboardEntry;


			// Only disabling touches these items: save, initial setting, CapsLock/Ctrl, firmware
			// update and folder setting are disabled and the CapsLock/Ctrl check is cleared;
			// AppendDevice and help items are never changed here.
			if (isEnable == false)
			{
				AppUtil.EnableMenuItem(this.functonMenu, Properties.Resources.ToSaveTheKeyboard, isEnable);
				AppUtil.EnableMenuItem(this.functonMenu, Properties.Resources.ToInitialSetting, isEnable);
				AppUtil.EnableMenuItem(this.functonMenu, Properties.Resources.CapsLkCtrl, isEnable);
				AppUtil.CheckMenuItem(this.functonMenu, Properties.Resources.CapsLkCtrl, false);
				AppUtil.EnableMenuItem(this.functonMenu, Properties.Resources.FWUpdate, isEnable);
				AppUtil.EnableMenuItem(this.functonMenu, Properties.Resources.FolderSetting, isEnable);
				
			}
			// The LED item is visible only when enabling and the device reports
			// SupportIndicatorLedSettings; otherwise it is collapsed.
			Visibility check_Visibility = ((isEnable && dev.SupportIndicatorLedSettings) ? Visibility.Visible : Visibility.Collapsed);
			AppUtil.VisibilityMenuItem(this.functonMenu, Properties.Resources.IndicatorLedSettings, check_Visibility);
		}

	}
}
