using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using SelviRen;

namespace VELMEVIK
{
	/// <summary>
	/// DialogShortcutEditor.xaml の相互作用ロジック
	/// Records one shortcut (modifiers plus one key) for the slot in Tag (0..15). The keys are
	/// taken from what is pressed while the edit box has the focus.
	/// </summary>
	public partial class DialogShortcutEditor : Window
	{
		/// <summary>
		/// The keys of the shortcut being edited.
		/// </summary>
		private List<Key> customKeyList = new List<Key>();

		public DialogShortcutEditor()
		{
			InitializeComponent();

			// イベント登録
			this.PreviewKeyDown += new KeyEventHandler(this.HandleEsc);
			((MainWindow)Application.Current.MainWindow).CloseSubDialog += CloseDialogFromMain;
			Apply_AppTheme();
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			// Tag is set by the caller after construction.
			Load_DeviceParam();
			edit_ShortcutKey.Focus();
		}

		private void Apply_AppTheme()
		{
			string theme = (AppParam.AppTheme == LibParam.AppTheme.Dark) ? "Dark" : "Light";
			string url = String.Format("pack://application:,,,/OBRARIX Software;component/Resource/{0}/icon-close@2x.png", theme);
			button_close.Content = new Image { Source = new BitmapImage(new Uri(url, UriKind.Absolute)), Stretch = Stretch.None };
		}

		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// イベント削除
			this.PreviewKeyDown -= new KeyEventHandler(this.HandleEsc);
			((MainWindow)Application.Current.MainWindow).CloseSubDialog -= CloseDialogFromMain;
		}

		private void HandleEsc(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Escape)
				Close();
		}

		private void CloseDialogFromMain(object sender, EventArgs e)
		{
			button_cancel_Click(this, new RoutedEventArgs());
		}

		private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// ウィンドウのドラッグ移動対応
			Rect titlerect = new Rect(0, 0, borderWindow.ActualWidth, borderWindow.ActualHeight);
			if (titlerect.Contains(e.GetPosition(borderWindow)))
			{
				DragMove();
			}
		}

		private void button_cancel_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = false;
			this.Close();
		}

		private void button_ok_Click(object sender, RoutedEventArgs e)
		{
			Send_DeviceParam();

			this.DialogResult = true;
			this.Close();
		}

		/// <summary>
		/// 押されたキーを記録する
		/// The modifiers held down and the key pressed make the shortcut; each press replaces the
		/// previous one.
		/// </summary>
		private void edit_ShortcutKey_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			Key key = (e.Key == Key.System) ? e.SystemKey : (e.Key == Key.ImeProcessed) ? e.ImeProcessedKey : e.Key;

			List<Key> keyList = new List<Key>();
			foreach (Key modifier in AppParam.ModifierDict.Keys)
			{
				if (Keyboard.IsKeyDown(modifier))
					keyList.Add(modifier);
			}
			if (!keyList.Contains(key))
				keyList.Add(key);

			customKeyList = keyList;
			Update_ShortcutText();

			// Tab, Alt and the like are taken as keys here, not as focus or menu moves.
			e.Handled = true;
		}

		/// <summary>
		/// ショートカットの表示を更新する
		/// </summary>
		private void Update_ShortcutText()
		{
			edit_ShortcutKey.Text = AppUtil2.ShowCustomText(customKeyList);
			text_PlaceHolder.Visibility = (edit_ShortcutKey.Text == "") ? Visibility.Visible : Visibility.Collapsed;
		}

		/// <summary>
		/// データーをロードする
		/// </summary>
		private void Load_DeviceParam()
		{
			KeyboardEntryR3 kbdR3 = AppParam.Device as KeyboardEntryR3;
			if (kbdR3 != null)
			{
				KeyboardEntryR3.R3_ShortcutKeyParam param;
				kbdR3.R3_GetShortcutKeySettings((int)this.Tag, out param);
				KeyMap.CustomKeySettingToCustomKeyCodeList(param.KeyModifier, param.KeyCode, out customKeyList);
			}
			Update_ShortcutText();
		}

		/// <summary>
		/// デバイス設定を送信する
		/// </summary>
		private void Send_DeviceParam()
		{
			KeyboardEntryR3 kbdR3 = AppParam.Device as KeyboardEntryR3;
			if (kbdR3 != null)
			{
				KeyboardEntryR3.R3_ShortcutKeyParam param = new KeyboardEntryR3.R3_ShortcutKeyParam();
				KeyMap.CustomKeyCodeListToCustomKeySetting(customKeyList, out param.KeyModifier, out param.KeyCode);

				if (kbdR3.R3_SetShortcutKeySettings((int)this.Tag, param) == LibParam.AppError.NoError)
				{
					// 設定が変更された
					MainWindow mainWindow = (MainWindow)Application.Current.MainWindow;
					if (mainWindow != null)
						mainWindow.SetDeviceSettingsChanged(true);
				}
			}
		}
	}
}
