/*
 * Lets the user choose, for one kill switch record of the keyboard, the two keys and the action of
 * each of its two key pairs. On load the six combo boxes are filled with fixed choices whose Tag
 * holds the value. They are then set from the record read for the index in Tag. OK reads the
 * record again, overwrites the six fields from the selected tags and writes it back, marking the
 * main window's settings as changed when the write succeeds. Cancel, Escape and the main window's
 * CloseSubDialog event close the dialog without writing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using SelviRen;

namespace VELMEVIK
{
	/// <summary>
	/// DialogKillSwitchEdit.xaml の相互作用ロジック
	/// Edits the two key pairs of one kill switch record. The caller sets Tag to the scene 0..3,
	/// or -1 in the all-keys mode; GX1P keyboards use DialogKillSwitchEdit2nd instead.
	/// </summary>
	public partial class DialogKillSwitchEdit : Window
	{
		/// <summary>
		/// The same key choices as DialogKillSwitchEdit2nd.
		/// </summary>
		private byte[] keyButtonList = new byte[]{
			0x04, 0x05, 0x06, 0x07, 0x08, 0x09, 0x0a, 0x0b, 0x0c, 0x0d, 0x0e, 0x0f,
			0x10, 0x11, 0x12, 0x13, 0x14, 0x15, 0x16, 0x17, 0x18, 0x19, 0x1a, 0x1b,
			0x1c, 0x1d, 0x27, 0x1e, 0x1f, 0x20, 0x21, 0x22, 0x23, 0x24, 0x25, 0x26,
			0x4f, 0x50, 0x51, 0x52,
			0xe0, 0xe1, 0xe2, 0xe3, 0xe4, 0xe5, 0xe6, 0xe7, 0x2c,
		};

		/// <summary>
		/// Subscribing to CloseSubDialog lets the main window cancel this dialog; the cast assumes
		/// Application.Current.MainWindow is a MainWindow.
		/// </summary>
		public DialogKillSwitchEdit()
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
			Init_DialogItems();
			// Runs after Init_DialogItems, since selecting by tag needs the items to exist.
			Load_DeviceParam();
		}

		private void Apply_AppTheme()
		{
			string theme = (AppParam.AppTheme == LibParam.AppTheme.Dark) ? "Dark" : "Light";
			string url = String.Format("pack://application:,,,/OBRARIX Software;component/Resource/{0}/icon-close@2x.png", theme);
			button_close.Content = new Image { Source = new BitmapImage(new Uri(url, UriKind.Absolute)), Stretch = Stretch.None };
		}

		/// <summary>
		/// A new delegate to the same method and target compares equal, so the -= calls remove what
		/// the constructor added, and a later CloseSubDialog no longer reaches this closed dialog.
		/// </summary>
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
			// A close request from the main window is handled as Cancel, so nothing is written.
			button_cancel_Click(this, new RoutedEventArgs());
		}

		private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// ウィンドウのドラッグ移動対応
			Rect titlerect = new Rect(0, 0, borderWindow.ActualWidth, borderWindow.ActualHeight);
			// The rectangle covers the whole border, so pressing anywhere on it starts a drag.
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
			// The wait cursor covers the device write, which runs on the UI thread; the previous
			// override is restored after it, and DialogResult is then set to true whatever the
			// write returned.
			Cursor orgCursor = Mouse.OverrideCursor;
			Mouse.OverrideCursor = Cursors.Wait;

			Send_DeviceParam();

			Mouse.OverrideCursor = orgCursor;

			this.DialogResult = true;
			this.Close();
		}

		/// <summary>
		/// Selects the item whose tag is the value, or the first item when none has it.
		/// </summary>
		private void ComboBox_SelectByTag(ComboBox comboBox, int tagValue)
		{
			// Example: a device key code that matches none of the choices leaves the first choice
			// selected, and OK then writes that choice back.
			comboBox.SelectedIndex = 0;
			for (int i = 0; i < comboBox.Items.Count; ++i)
			{
				// Tags hold boxed int values and the unboxing cast needs exactly an int, which is
				// why the Init methods cast every tag to int.
				if ((int)((ComboBoxItem)comboBox.Items[i]).Tag == tagValue)
				{
					comboBox.SelectedIndex = i;
					break;
				}
			}
		}

		private int ComboBox_SelectedTag(ComboBox comboBox)
		{
			// Needs a selected item; Load_DeviceParam selects one in each box when the device is
			// present, the same condition under which Send_DeviceParam reads them.
			return (int)((ComboBoxItem)comboBox.SelectedItem).Tag;
		}

		/// <summary>
		/// ComboBoxKeyButton部作成
		/// </summary>
		private void Init_ComboBoxKeyButton(ComboBox cmb)
		{
			cmb.Items.Clear();
			for (int i = 0; i < keyButtonList.Length; i++)
			{
				// Each Tag is the byte widened to int, so it matches the device's key bytes on
				// load and casts back to byte on save.
				cmb.Items.Add(new ComboBoxItem() { Tag = (int)keyButtonList[i], Content = KeyMap.usage2text(keyButtonList[i]) });
			}
		}

		/// <summary>
		/// モード系コンボボックス作成
		/// </summary>
		private void Init_ComboBoxMode(ComboBox cmb)
		{
			cmb.Items.Clear();
			// The tags are the action enum values, so load and save match by tag, not by the
			// display order.
			cmb.Items.Add(new ComboBoxItem() { Tag = (int)KeyboardEntryR3.X1_KillSwitchAction.OFF, Content = Properties.Resources.KillSwitchEditSelectOFF });
			cmb.Items.Add(new ComboBoxItem() { Tag = (int)KeyboardEntryR3.X1_KillSwitchAction.ForwordPriority, Content = Properties.Resources.KillSwitchEditSelectForwordPriority });
			cmb.Items.Add(new ComboBoxItem() { Tag = (int)KeyboardEntryR3.X1_KillSwitchAction.BackwardPriority, Content = Properties.Resources.KillSwitchEditSelectBackwardPriority });
			cmb.Items.Add(new ComboBoxItem() { Tag = (int)KeyboardEntryR3.X1_KillSwitchAction.Neutral, Content = Properties.Resources.KillSwitchEditSelectNeutral });
			cmb.Items.Add(new ComboBoxItem() { Tag = (int)KeyboardEntryR3.X1_KillSwitchAction.Key1Priority, Content = Properties.Resources.KillSwitchEditSelectKey1Priority });
			cmb.Items.Add(new ComboBoxItem() { Tag = (int)KeyboardEntryR3.X1_KillSwitchAction.Key2Priority, Content = Properties.Resources.KillSwitchEditSelectKey2Priority });
		}

		/// <summary>
		/// ダイアログ上の全てのアイテムを初期化する
		/// </summary>
		private void Init_DialogItems()
		{
			Init_ComboBoxKeyButton(cmbKillSwitch1_Key1);
			Init_ComboBoxKeyButton(cmbKillSwitch1_Key2);
			Init_ComboBoxMode(cmbKillSwitch1_Mode);
			Init_ComboBoxKeyButton(cmbKillSwitch2_Key1);
			Init_ComboBoxKeyButton(cmbKillSwitch2_Key2);
			Init_ComboBoxMode(cmbKillSwitch2_Mode);
		}

		/// <summary>
		/// データーをロードする
		/// </summary>
		private void Load_DeviceParam()
		{
			KeyboardEntryR3 kbdR3 = AppParam.Device as KeyboardEntryR3;
			if (kbdR3 != null)
			{
				KeyboardEntryR3.GX1_KillSwitchParam param;
				// Tag is the record index passed to the device; the pairs' key bytes are matched
				// against the key boxes and their modes against the mode boxes.
				kbdR3.GX1_GetKillSwitchParam((int)this.Tag, out param);
				ComboBox_SelectByTag(cmbKillSwitch1_Key1, param.Pair1_Key1);
				ComboBox_SelectByTag(cmbKillSwitch1_Key2, param.Pair1_Key2);
				ComboBox_SelectByTag(cmbKillSwitch1_Mode, (int)param.Pair1_Mode);
				ComboBox_SelectByTag(cmbKillSwitch2_Key1, param.Pair2_Key1);
				ComboBox_SelectByTag(cmbKillSwitch2_Key2, param.Pair2_Key2);
				ComboBox_SelectByTag(cmbKillSwitch2_Mode, (int)param.Pair2_Mode);
			}
		}

		/// <summary>
		/// デバイス設定を送信する
		/// </summary>
		private void Send_DeviceParam()
		{
			KeyboardEntryR3 kbdR3 = AppParam.Device as KeyboardEntryR3;
			if (kbdR3 != null)
			{
				// The record is read first, so its enable flag (set by the kill switch toggle)
				// is written back unchanged.
				KeyboardEntryR3.GX1_KillSwitchParam param;
				kbdR3.GX1_GetKillSwitchParam((int)this.Tag, out param);
				param.Pair1_Key1 = (byte)ComboBox_SelectedTag(cmbKillSwitch1_Key1);
				param.Pair1_Key2 = (byte)ComboBox_SelectedTag(cmbKillSwitch1_Key2);
				param.Pair1_Mode = (KeyboardEntryR3.X1_KillSwitchAction)ComboBox_SelectedTag(cmbKillSwitch1_Mode);
				param.Pair2_Key1 = (byte)ComboBox_SelectedTag(cmbKillSwitch2_Key1);
				param.Pair2_Key2 = (byte)ComboBox_SelectedTag(cmbKillSwitch2_Key2);
				param.Pair2_Mode = (KeyboardEntryR3.X1_KillSwitchAction)ComboBox_SelectedTag(cmbKillSwitch2_Mode);

				// The main window is marked changed only when the device reports NoError.
				if (kbdR3.GX1_SetKillSwitchParam((int)this.Tag, param) == LibParam.AppError.NoError)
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
