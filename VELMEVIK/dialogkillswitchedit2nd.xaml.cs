/*
 * Edits the eight kill-switch entries of a keyboard device in a WPF dialog. Each entry has two key
 * combo boxes, a mode combo box and four check boxes. Window_Loaded fills the combo boxes, reads
 * the device settings for the integer index held in the window's Tag and shows them. While the
 * user edits, any key already chosen by another entry is disabled. OK writes every entry back to
 * the device and marks the main window's settings as changed; Cancel, Escape or a close request
 * from the main window closes without sending.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Controls;

using SelviRen;
using static SelviRen.LibParam;

namespace VELMEVIK
{
	/// <summary>
	/// DialogKillSwitchEdit2nd.xaml の相互作用ロジック
	/// </summary>
	public partial class DialogKillSwitchEdit2nd : Window
	{
		/// <summary>
		/// Stays false until Init_DialogItems has filled and loaded every combo box, so
		/// combobox_SelectionChanged ignores the selection changes raised during that work.
		/// </summary>
		bool isInitialize;  // 初期化済みフラグ
		/// <summary>
		/// Holds the controls of one kill switch so loops can reach them by index; entry i is
		/// paired with param.Param[i] when loading and sending.
		/// </summary>
		private class KillSwitchEntry
		{
			public ComboBox cmbKey1;
			public ComboBox cmbKey2;
			public ComboBox cmbMode;
			public CheckBox[] chkApc;
		}

		/// <summary>
		/// Replaced in the constructor by eight entries; every loop runs to its Length, so the
		/// device Param array must have at least that many elements.
		/// </summary>
		private KillSwitchEntry[] KillSwitchTable = new KillSwitchEntry[0];

		/// <summary>
		/// Filled by Load_DeviceParam and shown through Apply_DeviceParam.
		/// </summary>
		private KeyboardEntryR3.GX1_KillSwitchParam orgDeviceParam;

		/// <summary>
		/// Key codes offered in every key combo box, in display order; each value becomes an item's
		/// int Tag and its text comes from KeyMap.usage2text.
		/// </summary>
		private byte[] keyButtonList = new byte[]{
			0x04, 0x05, 0x06, 0x07, 0x08, 0x09, 0x0a, 0x0b, 0x0c, 0x0d, 0x0e, 0x0f,
			0x10, 0x11, 0x12, 0x13, 0x14, 0x15, 0x16, 0x17, 0x18, 0x19, 0x1a, 0x1b,
			0x1c, 0x1d, 0x27, 0x1e, 0x1f, 0x20, 0x21, 0x22, 0x23, 0x24, 0x25, 0x26,
			0x4f, 0x50, 0x51, 0x52,
			0xe0, 0xe1, 0xe2, 0xe3, 0xe4, 0xe5, 0xe6, 0xe7, 0x2c,
		};

		/// <summary>
		/// The events subscribed here are removed again in Window_Closing.
		/// </summary>
		public DialogKillSwitchEdit2nd()
		{
			// Must run before the table below, because the entries take the controls that
			// InitializeComponent creates.
			InitializeComponent();

			// KillSwitch設定構造体の初期化
			KillSwitchTable = new KillSwitchEntry[]{
				new KillSwitchEntry{ // Switch: 1
					cmbKey1 = cmbKillSwitch1_Key1,
					cmbKey2 = cmbKillSwitch1_Key2,
					cmbMode = cmbKillSwitch1_Mode,
					chkApc = new CheckBox[]{ chkKillSwitch1_Apc1, chkKillSwitch1_Apc2, chkKillSwitch1_Apc3, chkKillSwitch1_Apc4 }
				},
				new KillSwitchEntry{ // Switch: 2
					cmbKey1 = cmbKillSwitch2_Key1,
					cmbKey2 = cmbKillSwitch2_Key2,
					cmbMode = cmbKillSwitch2_Mode,
					chkApc = new CheckBox[]{ chkKillSwitch2_Apc1, chkKillSwitch2_Apc2, chkKillSwitch2_Apc3, chkKillSwitch2_Apc4 }
				},
				new KillSwitchEntry{ // Switch: 3
					cmbKey1 = cmbKillSwitch3_Key1,
					cmbKey2 = cmbKillSwitch3_Key2,
					cmbMode = cmbKillSwitch3_Mode,
					chkApc = new CheckBox[]{ chkKillSwitch3_Apc1, chkKillSwitch3_Apc2, chkKillSwitch3_Apc3, chkKillSwitch3_Apc4 }
				},
				new KillSwitchEntry{ // Switch: 4
					cmbKey1 = cmbKillSwitch4_Key1,
					cmbKey2 = cmbKillSwitch4_Key2,
					cmbMode = cmbKillSwitch4_Mode,
					chkApc = new CheckBox[]{ chkKillSwitch4_Apc1, chkKillSwitch4_Apc2, chkKillSwitch4_Apc3, chkKillSwitch4_Apc4 }
				},
				new KillSwitchEntry{ // Switch: 5
					cmbKey1 = cmbKillSwitch5_Key1,
					cmbKey2 = cmbKillSwitch5_Key2,
					cmbMode = cmbKillSwitch5_Mode,
					chkApc = new CheckBox[]{ chkKillSwitch5_Apc1, chkKillSwitch5_Apc2, chkKillSwitch5_Apc3, chkKillSwitch5_Apc4 }
				},
				new KillSwitchEntry{ // Switch: 6
					cmbKey1 = cmbKillSwitch6_Key1,
					cmbKey2 = cmbKillSwitch6_Key2,
					cmbMode = cmbKillSwitch6_Mode,
					chkApc = new CheckBox[]{ chkKillSwitch6_Apc1, chkKillSwitch6_Apc2, chkKillSwitch6_Apc3, chkKillSwitch6_Apc4 }
				},
				new KillSwitchEntry{ // Switch: 7
					cmbKey1 = cmbKillSwitch7_Key1,
					cmbKey2 = cmbKillSwitch7_Key2,
					cmbMode = cmbKillSwitch7_Mode,
					chkApc = new CheckBox[]{ chkKillSwitch7_Apc1, chkKillSwitch7_Apc2, chkKillSwitch7_Apc3, chkKillSwitch7_Apc4 }
				},
				new KillSwitchEntry{ // Switch: 8
					cmbKey1 = cmbKillSwitch8_Key1,
					cmbKey2 = cmbKillSwitch8_Key2,
					cmbMode = cmbKillSwitch8_Mode,
					chkApc = new CheckBox[]{ chkKillSwitch8_Apc1, chkKillSwitch8_Apc2, chkKillSwitch8_Apc3, chkKillSwitch8_Apc4 }
				},
			};

			// イベント登録
			this.PreviewKeyDown += new KeyEventHandler(this.HandleEsc);
			((MainWindow)Application.Current.MainWindow).CloseSubDialog += CloseDialogFromMain;
			// Done in the constructor so the close button has its image before the window is
			// shown.
			Apply_AppTheme();
		}

		/// <summary>
		/// Items are filled here rather than in the constructor, so the caller can set Tag after
		/// construction; Tag must then hold a boxed int, as Load_DeviceParam unboxes it.
		/// </summary>
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			Init_DialogItems();
		}

		private void Apply_AppTheme()
		{
			// Any theme other than Dark uses the Light resource folder.
			string theme = AppParam.AppTheme == LibParam.AppTheme.Dark ? "Dark" : "Light";
			string url;

			url = String.Format("pack://application:,,,/OBRARIX Software;component/Resource/{0}/icon-close@2x.png", theme);
			button_close.Content = new Image { Source = new BitmapImage(new Uri(url, UriKind.Absolute)), Stretch = Stretch.None };
		}

		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// イベント削除
			this.PreviewKeyDown -= new KeyEventHandler(this.HandleEsc);
			((MainWindow)Application.Current.MainWindow).CloseSubDialog -= CloseDialogFromMain;
		}

		/// <summary>
		/// Closes without setting DialogResult, so ShowDialog returns false and nothing is sent.
		/// </summary>
		private void HandleEsc(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Escape)
				Close();
		}

		/// <summary>
		/// A close request from the main window is handled exactly like pressing Cancel.
		/// </summary>
		private void CloseDialogFromMain(object sender, EventArgs e)
		{
			button_cancel_Click(this, new RoutedEventArgs());
		}

		private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// ウィンドウのドラッグ移動対応
			Rect titlerect = new Rect(0, 0, borderWindow.ActualWidth, borderWindow.ActualHeight);
			// The rectangle spans the whole borderWindow, so a left press anywhere inside it
			// starts a drag.
			if (titlerect.Contains(e.GetPosition(borderWindow)))
			{
				DragMove();
			}
		}

		private void button_cancel_Click(object sender, RoutedEventArgs e)
		{
			// ダイアログをクローズする
			this.DialogResult = false;
			this.Close();
		}

		private void button_ok_Click(object sender, RoutedEventArgs e)
		{
			// The previous override cursor is kept so it can be put back once sending finishes.
			Cursor orgCursor = Mouse.OverrideCursor;
			Mouse.OverrideCursor = Cursors.Wait;

			Send_DeviceParam();

			Mouse.OverrideCursor = orgCursor;

			// ダイアログをクローズする
			this.DialogResult = true;
			this.Close();
		}

		/// <summary>
		/// Selects the first item whose Tag equals tagValue, either as an int or as a string
		/// holding its decimal text; for example, tagValue 3 matches both Tag 3 and Tag "3". Items
		/// with any other Tag type are skipped.
		/// </summary>
		private AppError ComboBox_SelectByTag(ComboBox comboBox, int tagValue)
		{
			AppError result = AppError.NoError;

			int i;
			for (i = 0; i < comboBox.Items.Count; ++i)
			{
				object objTag = ((ComboBoxItem)comboBox.Items[i]).Tag;
				// タグの内容が整数型か
				if ( objTag is int )
				{
					int tagIndex = (int)objTag;
					if (tagIndex != tagValue)
						continue;
				}
				// タグの内容が文字列型か
				else
				{
					string tagText = ((ComboBoxItem)comboBox.Items[i]).Tag as string;
					if (tagText == null)
						continue;

					if (tagText != tagValue.ToString())
						continue;
				}

				comboBox.SelectedIndex = i;
				break;
			}
			// 見付からなかった場合は先頭のアイテムを指す。ただし設定するものがない場合は無視。
			if (i == comboBox.Items.Count && comboBox.Items.Count > 0 && comboBox.SelectedIndex == -1)
				comboBox.SelectedIndex = 0;

			// Every path returns AppError.NoError.
			return result;
		}

		/// <summary>
		/// データーをロードする
		/// </summary>
		private void Load_DeviceParam()
		{
			// If the device is not a KeyboardEntryR3, nothing is loaded and the combo boxes keep
			// no selection.
			KeyboardEntryR3 kbdR3 = AppParam.Device as KeyboardEntryR3;
			if (kbdR3 != null)
			{
				// The dialog's Tag selects which stored kill-switch set is read.
				kbdR3.GX1_GetKillSwitchParam((int)this.Tag, out orgDeviceParam);
				Apply_DeviceParam(orgDeviceParam);
			}
		}

		/// <summary>
		/// デバイス設定を適用する
		/// </summary>
		/// <param name="param"></param>
		private void Apply_DeviceParam(KeyboardEntryR3.GX1_KillSwitchParam param)
		{
			for (int i = 0; i < KillSwitchTable.Length; i++)
			{
				// Values with no matching item fall back to the first item through
				// ComboBox_SelectByTag.
				ComboBox_SelectByTag(KillSwitchTable[i].cmbKey1, param.Param[i].Pair_Key1);
				ComboBox_SelectByTag(KillSwitchTable[i].cmbKey2, param.Param[i].Pair_Key2);
				ComboBox_SelectByTag(KillSwitchTable[i].cmbMode, (int)param.Param[i].Pair_Mode);

				for (int j = 0; j < KillSwitchTable[i].chkApc.Length; j++)
				{
					KillSwitchTable[i].chkApc[j].IsChecked = param.Param[i].Pare_Apc[j];
				}
			}
			// Enabled states are computed from the loaded key values, which are not necessarily
			// the items that ended up selected.
			Update_KillSwitchComboboxItemStatus( param );
		}

		/// <summary>
		/// デバイス設定を送信する
		/// </summary>
		/// <returns></returns>
		private void Send_DeviceParam()
		{
			KeyboardEntryR3 kbdR3 = AppParam.Device as KeyboardEntryR3;
			if (kbdR3 != null)
			{
				// Reads the set for index -1 as a base, so fields this dialog does not edit keep
				// the values returned here before the set is written to index Tag.
				kbdR3.GX1_GetKillSwitchParam(-1, out KeyboardEntryR3.GX1_KillSwitchParam param);
				for (int i = 0; i < KillSwitchTable.Length; i++)
				{
					// Every key and mode item carries an int Tag from Init_DialogItems, so the
					// double cast works once an item is selected.
					param.Param[i].Pair_Key1 = (byte)(int)((ComboBoxItem)KillSwitchTable[i].cmbKey1.SelectedItem).Tag;
					param.Param[i].Pair_Key2 = (byte)(int)((ComboBoxItem)KillSwitchTable[i].cmbKey2.SelectedItem).Tag;
					param.Param[i].Pair_Mode = (KeyboardEntryR3.X1_KillSwitchAction)(int)((ComboBoxItem)KillSwitchTable[i].cmbMode.SelectedItem).Tag;
					for (int j = 0; j < KillSwitchTable[i].chkApc.Length; j++)
					{
						// The bool cast requires IsChecked to be non-null.
						param.Param[i].Pare_Apc[j] = (bool)KillSwitchTable[i].chkApc[j].IsChecked;
					}
				}
				kbdR3.GX1_SetKillSwitchParam((int)Tag, param);

				// 設定が変更された
				MainWindow mainWindow = (MainWindow)Application.Current.MainWindow;
				// Lets the main window know the device settings now differ from what it last saw.
				if (mainWindow != null)
					mainWindow.SetDeviceSettingsChanged( true );
			}
		}

		/// <summary>
		/// ComboBoxKeyButton部作成
		/// </summary>
		/// <param name="cmb"></param>
		private void Init_ComboBoxKeyButton(ComboBox cmb)
		{
			// Cleared first, so calling this again does not duplicate the items.
			cmb.Items.Clear();
			for (int i = 0; i < keyButtonList.Length; i++)
			{
				ComboBoxItem cmbItem = new ComboBoxItem();
				cmbItem.Content = KeyMap.usage2text(keyButtonList[i]);
				// Stored as int so that ComboBox_SelectByTag and Send_DeviceParam can unbox it
				// directly.
				cmbItem.Tag = (int)keyButtonList[i];
				cmb.Items.Add(cmbItem);
			}
		}

		/// <summary>
		/// ダイアログ上の全てのアイテムを初期化する
		/// </summary>
		private void Init_DialogItems()
		{
			// キー選択用のコンボボックスを初期化する
			for (int i = 0; i < KillSwitchTable.Length; i++)
			{
				Init_ComboBoxKeyButton(KillSwitchTable[i].cmbKey1);
				Init_ComboBoxKeyButton(KillSwitchTable[i].cmbKey2);
				// モード系コンボボックスを初期化する
				KillSwitchTable[i].cmbMode.Items.Clear();
				// Display order is 0, 2, 3, 1, 4, 5; the Tag, not the position, is the value cast
				// to X1_KillSwitchAction, so reordering items does not change what is saved.
				KillSwitchTable[i].cmbMode.Items.Add( new ComboBoxItem(){ Tag = 0, Content = Properties.Resources.KillSwitchEditSelectOFF } );
				KillSwitchTable[i].cmbMode.Items.Add( new ComboBoxItem(){ Tag = 2, Content = Properties.Resources.KillSwitchEditSelectForwordPriority } );
				KillSwitchTable[i].cmbMode.Items.Add( new ComboBoxItem(){ Tag = 3, Content = Properties.Resources.KillSwitchEditSelectBackwardPriority } );
				KillSwitchTable[i].cmbMode.Items.Add( new ComboBoxItem(){ Tag = 1, Content = Properties.Resources.KillSwitchEditSelectNeutral } );
				KillSwitchTable[i].cmbMode.Items.Add( new ComboBoxItem(){ Tag = 4, Content = Properties.Resources.KillSwitchEditSelectKey1Priority } );
				KillSwitchTable[i].cmbMode.Items.Add( new ComboBoxItem(){ Tag = 5, Content = Properties.Resources.KillSwitchEditSelectKey2Priority } );
			}
			// データをロードして設定する
			Load_DeviceParam();

			// Set only after loading, so the selection changes made while loading do not reach the
			// handler.
			isInitialize = true;
		}

		/// <summary>
		/// コンボボックスのアイテムの選択可能状態を変更する
		/// </summary>
		/// <param name="comboBox">設定対象のコンボボックス</param>
		/// <param name="Select">他のコンボボックスの設定値</param>
		private void _Update_KillSwitchComboboxItemStatus( ComboBox comboBox, byte[] Select )
		{
			// An item stays enabled if it is this box's own selection or its key is not in Select;
			// because Select includes this box's own key, the selected item has to be allowed
			// explicitly. For example, if switch 1 Key1 holds tag 4, the tag 4 item is disabled in
			// the other fifteen key boxes.
			for (int i = 0; i < comboBox.Items.Count; i++)
			{
				ComboBoxItem item = comboBox.Items[i] as ComboBoxItem;
				if (item != null)
				{
					object objTag = item.Tag;
					if ( objTag is int )
					{
						int tagIndex = (int)objTag;
						// 有効にするアイテムの条件
						// ・自身のコンボボックスの選択アイテムである
						//       または
						// ・他の設定に存在していない
						item.IsEnabled = ( i == comboBox.SelectedIndex || ! Select.Contains((byte)tagIndex) );
					}
				}
			}
		}

		/// <summary>
		/// キーボタンの選択可能状態を更新する
		/// スイッチの各設定から他の設定で選択されているものを未選択可能として、未設定の部分を設定可能とする
		/// </summary>
		/// <param name="param"></param>
		private void Update_KillSwitchComboboxItemStatus( KeyboardEntryR3.GX1_KillSwitchParam param )
		{
			// Two slots per switch, Key1 at ix*2 and Key2 at ix*2+1, giving 16 entries for eight
			// switches; duplicates do no harm.
			byte[] Select = new byte[ KillSwitchTable.Length * 2 ];

			for (int ix = 0; ix < KillSwitchTable.Length; ix++)
			{
				Select[ ix*2 + 0 ] = param.Param[ix].Pair_Key1;
				Select[ ix*2 + 1 ] = param.Param[ix].Pair_Key2;
			}

			// Only the key combo boxes are updated; mode combo boxes are left enabled.
			for (int ix = 0; ix < KillSwitchTable.Length; ix++)
			{
				_Update_KillSwitchComboboxItemStatus( KillSwitchTable[ix].cmbKey1, Select );
				_Update_KillSwitchComboboxItemStatus( KillSwitchTable[ix].cmbKey2, Select );
			}
		}


		/// <summary>
		/// キースイッチコンボボックスの選択変更に対するイベント
		/// コンボボックスの各設定から他の設定で選択されているものを未選択可能として、未設定の部分を設定可能とする
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void combobox_SelectionChanged( object sender, SelectionChangedEventArgs e )
		{
			if (isInitialize == true)
			{
				// Only the key fields are filled, because Update_KillSwitchComboboxItemStatus
				// reads no other field.
				KeyboardEntryR3.GX1_KillSwitchParam param = new KeyboardEntryR3.GX1_KillSwitchParam();

				for (int ix = 0; ix < KillSwitchTable.Length; ix++)
				{
					// Uses the current selections, so moving one box away from a key re-enables
					// that key in all the other boxes.
					param.Param[ix].Pair_Key1 = (byte)(int)((ComboBoxItem)KillSwitchTable[ix].cmbKey1.SelectedItem).Tag;
					param.Param[ix].Pair_Key2 = (byte)(int)((ComboBoxItem)KillSwitchTable[ix].cmbKey2.SelectedItem).Tag;
				}

				Update_KillSwitchComboboxItemStatus( param );
			}
		}

	}
}
