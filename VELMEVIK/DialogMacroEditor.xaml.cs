/*
 * Edits the eight keyboard macros of a KeyboardEntryR3 device. The constructor reads all eight
 * into macroParamList. The selected macro is unpacked into editEventArray, and listBox_Event
 * mirrors that array one item per code, plus a trailing End item. Each code is a 16-bit word whose
 * top nibble gives its kind (key, consumer or mouse down/up, or delay) and whose low bits hold a
 * usage or a delay length. Codes arrive through the context menu, which opens
 * DialogMacroEditorEvent, or through recording, where CustomScanKey key events become down/up
 * codes with timed delays and NormalizationCapture then pairs, trims and merges them. On
 * loop-capable devices Update_LoopControlStatus allows Hold/Toggle only while every event is
 * followed by a delay, and the insert and record paths add 15 ms delays to keep that true.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SelviRen;
using VELMEVIK.Properties;
using System.Windows.Shell;
using System.Windows.Media.Animation;

namespace VELMEVIK {
	/// <summary>
	/// DialogMacroEditor.xaml の相互作用ロジック
	/// </summary>
	public partial class DialogMacroEditor : Window {
		#region 内部クラス

		/// <summary>
		/// How recording fills the gap between two captured events: Normal uses the measured time,
		/// Fixed always 15 ms, and None inserts no delay. The mode is taken from the delay radio
		/// buttons when recording starts.
		/// </summary>
		enum RecordDelay {
			Normal,
			Fixed,
			None,
		};

		#endregion
		#region 変数

		/// <summary>
		/// Entries one menu insert of an event needs at least: down code, 15 ms delay and up code.
		/// menuCheck_GetInsertEventCount adds up to two more on loop-capable devices.
		/// </summary>
		const int DelayBase = 3;
		/// <summary>
		/// Slots in a device macro. editEventArray may hold at most this many codes,
		/// RegistMacroEvent writes exactly this many padded with zero, and the rest-count label
		/// shows what is left.
		/// </summary>
		const int FSEMaxUsageCount = 48;
		// マクロイベントコードの種別
		const int TypeMask = 0xF000;
		/// <summary>
		/// Kind values in the top nibble of a code. Down and up of the same kind differ by 0x2000,
		/// so OR-ing an up kind onto a down code gives the matching up code, e.g. 0xC000 | 0xD000 =
		/// 0xD000.
		/// </summary>
		const int KeyDownType = 0x0000;
		const int ConsumerDownType = 0x1000;
		const int KeyUpType = 0x2000;
		const int ConsumerUpType = 0x3000;
		/// <summary>
		/// Delay codes; their layout is decoded in macroToText and built in Get_DelayCode.
		/// </summary>
		const int DelayType = 0xA000;
		const int MouseDownType = 0xC000;
		const int MouseUpType = 0xD000;
		/// <summary>
		/// Delay items are drawn in this blue so they stand apart from key events in listBox_Event.
		/// </summary>
		static readonly Brush DelayColorBrush = new SolidColorBrush(Color.FromRgb(0x00, 0x80, 0xFF));
		/// <summary>
		/// Working copy of the device's eight macros, filled by the constructor and updated by the
		/// Regist methods on save. Undo reloads from here, so it restores the last loaded or saved
		/// state.
		/// </summary>
		private readonly KeyboardEntryR3.MacroParam[] macroParamList = new KeyboardEntryR3.MacroParam[8];



		/// エベントリストボックス上で前回選択を実施したアイテム指標
		/// 複数選択時の選択アイテムを定めるために使用します。
		int listBox_Event_lastSelected = -1;
		/// エベントリストボックス上で前回フォーカスが当てられたアイテム指標
		/// 複数選択時の選択アイテムを定めるために使用します。
		int listBox_Event_lastFocused = -1;
		/// エベントリストボックス上の右クリックで開かれたときの
		/// ポインタ座標
		Point ptMenuOpen;
		#endregion
		#region 外部dll参照
		/// <summary>
		/// Win32 call polled by Delay_KeyUpStatus; any nonzero return is treated as the key being
		/// down.
		/// </summary>
		[DllImport("user32.dll", CallingConvention = CallingConvention.StdCall)]
		static extern short GetAsyncKeyState(int vKey);  // 宣言
		#endregion
		/// <summary>
		/// Builds the dialog from the device: reads each of the eight macros, trims its name and
		/// lists it as M1..M8, adding a space and the name when it is not empty, e.g. slot 2 named
		/// "Copy" shows as "M3 Copy". Nothing is read when there is no enabled KeyboardEntryR3, so
		/// the macro list stays empty.
		/// </summary>
		public DialogMacroEditor() {
			this.InitializeComponent();
			// Escape and the list keys are handled in the preview phase so HandleEsc sees them
			// before child controls do.
			this.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(HandleEsc);
			// クローズイベントハンドラの追加
			MainWindow mw = (MainWindow)System.Windows.Application.Current.MainWindow;
			// Lets the main window close this dialog; the handler is removed again in
			// Window_Closing.
			mw.CloseSubDialog += new MainWindow.CloseSubDialogHandler(CloseDialogFromMain);
			KeyboardEntryR3 device = AppParam.Device as KeyboardEntryR3; // Forceキーボード
			edit_name.Init(LibParam.CustomLimitEditMode.UsageMacroName);
			// マクロリスト
			listBox_Macro.Items.Clear();
			if(device != null && device.IsEnable()) {
				KeyboardEntryR3.MacroParam param = default(KeyboardEntryR3.MacroParam);
				for(int i = 0; i < 8; i++) {
					device.X1_GetMacro(i, out param);
					param.Name = param.Name.Trim();
					listBox_Macro.Items.Add("M" + (i + 1) + (param.Name == "" ? "" : " ") + param.Name);
					macroParamList[i] = param;
				}
				listBox_Macro.SelectedIndex = 0;
			}
			// Event間隔
			switch(AppParam.eventDelayType) {
			// eventDelayType 1 means Fixed and 2 means None; any other value, 0 included, selects
			// Normal, matching what Window_Closing writes back.
			default:
				radio_EventDelayNormal.IsChecked = true;
				break;
			case 1:
				radio_EventDelayFixed.IsChecked = true;
				break;
			case 2:
				radio_EventDelayNo.IsChecked = true;
				break;
			}
			// ループモードの表示可否
			gridLoopMode.Visibility = device != null && device.keyboardGx1Generation == KeyboardEntryR3.R3_KeyboardGx1Generation.GX1P ?
				Visibility.Visible : Visibility.Collapsed;

			Apply_AppTheme();

			// 録画中のカバー色
			var brushColor = AppParam.AppTheme == LibParam.AppTheme.Dark ?
				Color.FromArgb(176, 48, 48, 48) : Color.FromArgb(128, 224, 224, 224);
			// Overlay shown by CaptureMask while recording; it is translucent so the list stays
			// visible behind it.
			grid_capture_mask.Background = new SolidColorBrush(brushColor);
		}

		/// <summary>
		/// Recording state: recordFirst suppresses the delay before the first captured event,
		/// recordIndex is where the next code goes (-1 when not recording), recordTime is the
		/// previous event's time, and recordingFlag gates CustomScanKey_KeyEvent.
		/// </summary>
		private bool recordFirst = true;
		private int recordIndex = -1;
		private RecordDelay recordDelay = RecordDelay.None;
		private bool recordingFlag;
		private UInt32 recordTime;
		/// <summary>
		/// Codes of the macro being edited. Item i of listBox_Event shows editEventArray[i], and
		/// the list always has one extra End item after them, so loops that read the selection stop
		/// at editEventArray.Count.
		/// </summary>
		readonly List<UInt16> editEventArray = new List<UInt16>();
		readonly CustomScanKey customScanKey = new CustomScanKey();

		/// <summary>
		/// ウィンドウが読み込まれた時の処理
		/// </summary>
		private void Window_Loaded(object sender, RoutedEventArgs e) {

			// Tag must hold a boxed int from 0 to 7 set by the opener; it picks the macro to edit
			// and indexes macroParamList directly.
			listBox_Macro.SelectedIndex = (int)this.Tag;
			ApplyMacroParam(macroParamList[listBox_Macro.SelectedIndex]);
			edit_name.Focus();
			// Runs after ApplyMacroParam so the loop and delay radios reflect the loaded codes.
			Update_LoopControlStatus();
		}

		private void Apply_AppTheme() {
			string themeName = AppParam.AppTheme == LibParam.AppTheme.Dark ? "Dark" : "Light";
			// The close-button icon comes from the theme's resource folder in the application
			// assembly, so Dark and Light use different images.
			string image24name = string.Format("pack://application:,,,/OBRARIX Software;component/Resource/{0}/icon-close@2x.png", themeName);
			button_close.Content = new Image() {
				Source = new BitmapImage(new Uri(image24name, UriKind.Absolute)),
				Stretch = Stretch.None
			};
		}

		/// <summary>
		/// Saves the delay mode as 1 for Fixed, 2 for None and 0 for Normal, the numbers the
		/// constructor reads back.
		/// </summary>
		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
			// Event間隔設定
			AppParam.eventDelayType = radio_EventDelayFixed.IsChecked.Value == true ? 1 :
				radio_EventDelayNo.IsChecked.Value == true ? 2 : 0;
			// クローズイベントハンドラの削除
			this.PreviewKeyDown -= new System.Windows.Input.KeyEventHandler(HandleEsc);
			// Removing newly built delegates works because delegates compare equal by target and
			// method.
			MainWindow mw = (MainWindow)System.Windows.Application.Current.MainWindow;
			mw.CloseSubDialog -= new MainWindow.CloseSubDialogHandler(CloseDialogFromMain);
		}

		/// <summary>
		/// Handling the Escape key and the keys on the event list
		/// </summary>
		private void HandleEsc(object sender, KeyEventArgs e) {
			if(e.Key == Key.Escape) {
				// Escape key to close dialog
				this.Close();
				return;
			}
			// イベントリストボックス上でのキー(マルチセレクト等)
			if(listBox_Event.IsFocused) {
				// Delete acts only when a real code is selected; listBox_Event_GetSelectedCount
				// never counts the End item.
				if(e.Key == Key.Delete) {
					// delete key
					int selectedCount = listBox_Event_GetSelectedCount();
					if(selectedCount > 0) {
						// 削除処理
						Delete_SelectedEvent();
					}
				} else if(e.Key == Key.A && (System.Windows.Forms.Control.ModifierKeys & System.Windows.Forms.Keys.Control) != 0) {
					// Ctrl+A key
					for(int i = 0; i < listBox_Event.Items.Count; i++) {
						((ListBoxItem)listBox_Event.Items[i]).IsSelected = true;
					}
					// Ctrl+A also selects the End item. Anchor and focus move to the top, so a
					// following Shift+arrow extends from item 0.
					listBox_Event_lastSelected = 0;
					listBox_Event_lastFocused = 0;
				} else if(e.Key == Key.Up || e.Key == Key.Down || e.Key == Key.Home || e.Key == Key.End || e.Key == Key.PageUp || e.Key == Key.PageDown) {
					if(listBox_Event.Items.Count > 0) {
						// Navigation starts from listBox_Event_lastFocused, not the ListBox's own
						// focus, and is clamped to the item range, End item included. Example: 10
						// items, focus 5, PageDown gives 13, clamped to 9.
						int focusIndex = listBox_Event_lastFocused;
						if(e.Key == Key.Up) {
							focusIndex--;
						} else if(e.Key == Key.Down) {
							focusIndex++;
						} else if(e.Key == Key.Home) {
							focusIndex = 0;
						} else if(e.Key == Key.End) {
							focusIndex = listBox_Event.Items.Count - 1;
						} else if(e.Key == Key.PageUp) {
							focusIndex -= 8;
						} else if(e.Key == Key.PageDown) {
							focusIndex += 8;
						}
						focusIndex = Math.Max(0, Math.Min(focusIndex, listBox_Event.Items.Count - 1));
						int minSelectIndex;
						int maxSelectIndex;
						minSelectIndex = maxSelectIndex = focusIndex;
						// With Shift the anchor listBox_Event_lastSelected stays fixed and
						// everything between it and the new focus is selected. Example: anchor and
						// focus at 2, two Shift+Up presses select 1..2 and then 0..2.
						if((System.Windows.Forms.Control.ModifierKeys & System.Windows.Forms.Keys.Shift) != 0) {
							// Shiftで範囲選択
							minSelectIndex = Math.Min(listBox_Event_lastSelected, focusIndex);
							maxSelectIndex = Math.Max(listBox_Event_lastSelected, focusIndex);
						} else {
							// Without Shift the new focus becomes the anchor and is the only
							// selected item.
							listBox_Event_lastSelected = focusIndex;
						}
						for(int i = 0; i < listBox_Event.Items.Count; i++) {
							ListBoxItem listBoxItem = (ListBoxItem)listBox_Event.Items[i];
							listBoxItem.IsSelected = (minSelectIndex <= i && i <= maxSelectIndex) ? true : false;
						}
						listBox_Event_lastFocused = focusIndex;
						listBox_Event.ScrollIntoView(listBox_Event.Items[focusIndex]);
					}
				}
			}
		}

		/// <summary>
		/// The main window's request to close sub dialogs is handled as Cancel, so DialogResult
		/// becomes false and nothing is saved.
		/// </summary>
		private void CloseDialogFromMain(object sender, EventArgs e) {
			this.button_cancel_Click(this, new RoutedEventArgs());
		}

		/// <summary>
		/// background mouse down event
		/// </summary>
		private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
			// Dragging starts only when the press lies inside borderWindow's bounds, measured in
			// its own coordinates.
			Rect inner = new Rect(0, 0, borderWindow.ActualWidth, borderWindow.ActualHeight);
			if(inner.Contains(e.GetPosition(borderWindow)))
				this.DragMove();
		}

		/// <summary>
		/// close dialog
		/// </summary>
		private void button_cancel_Click(object sender, RoutedEventArgs e) {
			this.DialogResult = false;
			this.Close();
		}

		/// <summary>
		/// button ok click
		/// </summary>
		private void button_ok_Click(object sender, RoutedEventArgs e) {
			// 保存処理
			button_MacroSaveUndo_Click(button_MacroSave, null);
			// ダイアログの戻り値
			this.DialogResult = true;
			// Reached after the save routine ran with button_MacroSave as sender, which writes any
			// change to the device and may first show the loop-wait note.
			this.Close();
		}

		/// <summary>
		/// ラジオボタン共通 click
		/// </summary>
		private void radioButton_Click(object sender, RoutedEventArgs e) {
			// Any radio change, delay mode or loop mode, recomputes which loop and no-delay
			// options are allowed.
			Update_LoopControlStatus();
		}

		/// <summary>
		/// Mouse selection for listBox_Event, driven by the current modifier keys. Shift selects
		/// from the clicked item to the anchor inclusive and keeps the anchor, clearing others
		/// unless Ctrl is also held. Ctrl toggles the clicked item and makes it the anchor. No
		/// modifier selects only the clicked item. Example: anchor 1, Shift-click on 4 selects 1..4
		/// with focus on 4.
		/// </summary>
		void Update_ListBoxItem(ListBoxItem listBoxItem) {
			for(int itm = 0; itm < listBox_Event.Items.Count; itm++) {
				if((System.Windows.Forms.Control.ModifierKeys & System.Windows.Forms.Keys.Shift) != 0) {
					// Shift
					if(listBox_Event.Items[itm] == listBoxItem) {
						if((System.Windows.Forms.Control.ModifierKeys & System.Windows.Forms.Keys.Control) == 0) {
							for(int i = 0; i < listBox_Event.Items.Count; i++) {
								((ListBoxItem)listBox_Event.Items[i]).IsSelected = false;
							}
						}
						// Steps from the clicked index toward the anchor; the loop stops before
						// the anchor, so the anchor is selected after it.
						for(int i = itm; i != listBox_Event_lastSelected; i += (listBox_Event_lastSelected > itm) ? 1 : -1) {
							((ListBoxItem)listBox_Event.Items[i]).IsSelected = true;
						}
						((ListBoxItem)listBox_Event.Items[listBox_Event_lastSelected]).IsSelected = true;
						listBox_Event_lastFocused = itm;
						break;
					}
				} else if((System.Windows.Forms.Control.ModifierKeys & System.Windows.Forms.Keys.Control) != 0) {
					if(listBox_Event.Items[itm] == listBoxItem) {
						((ListBoxItem)listBox_Event.Items[itm]).IsSelected ^= true;
						listBox_Event_lastSelected = itm;
						listBox_Event_lastFocused = itm;
						break;
					}
				} else {
					if(listBox_Event.Items[itm] == listBoxItem) {
						((ListBoxItem)listBox_Event.Items[itm]).IsSelected = true;
						listBox_Event_lastSelected = itm;
						listBox_Event_lastFocused = itm;
					} else {
						((ListBoxItem)listBox_Event.Items[itm]).IsSelected = false;
					}
				}
			}
		}

		/// <summary>
		/// ListBoxItem PreviewMouseDown
		/// TemplateBindingを使うとDataTemplateが働かず出来ないので
		/// Update_ListBoxItemに処理を集約（流用）
		/// </summary>
		private void ListBoxEventItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
			ListBoxItem item = sender as ListBoxItem;
			// Only items belonging directly to listBox_Event are routed here; items are added as
			// ListBoxItem objects, so their Parent is the list box.
			if(item != null && item.Parent == listBox_Event) {
				Update_ListBoxItem(item);
			}
			if(!listBox_Event.IsFocused) {
				// The list is kept non-focusable. Focusable is switched on just for the Focus call
				// so that HandleEsc, which checks listBox_Event.IsFocused, handles the list keys.
				listBox_Event.Focusable = true;
				listBox_Event.Focus();
				listBox_Event.Focusable = false;
			}
		}

		/// <summary>
		/// ListBoxItem MouseDoubleClick
		/// </summary>
		private void ListBoxEventItem_MouseDoubleClick(object sender, MouseButtonEventArgs e) {
			// While recording (Stop button visible) double-clicks are swallowed, so the list
			// cannot be edited mid-capture.
			if(button_CaptureStop.Visibility == Visibility.Visible) {
				e.Handled = true;
				return;
			}
			// Double-click opens an editor only for delays; key events have no edit dialog.
			if(listBox_Event_IsDelaySelected()) {
				Open_MacroEditorEventDialog(DialogMacroEditorEvent.EditMode.EditDelay);
			}
		}

		/// <summary>
		/// Clear Event list
		/// </summary>
		void Clear_EventList() {
			// Empties both the codes and the list and puts back the End item, keeping the list one
			// item longer than editEventArray. Selection, anchor and focus all move to that End
			// item at index 0.
			editEventArray.Clear();
			listBox_Event.Items.Clear();
			listBox_Event.Items.Add(new ListBoxItem { Content = Properties.Resources.MacroEditorEventEnd });
			listBox_Event.SelectedIndex = 0;
			listBox_Event_lastFocused = 0;
			listBox_Event_lastSelected = 0;
		}

		/// <summary>
		/// enable justify DelayTime display
		/// </summary>
		ListBoxItem NewDelayListBoxItem(string text) {
			return new ListBoxItem {
				Content = text,
				Foreground = DelayColorBrush
			};
		}

		/// <summary>
		/// Apply eventArray to EventEdit
		/// </summary>
		void ApplyMacroParam(KeyboardEntryR3.MacroParam param) {
			// Name
			edit_name.SetText(param.Name);
			edit_name.SelectAll();
			// Event
			Clear_EventList();
			// Codes are copied until the first zero, which marks the end because RegistMacroEvent
			// pads with zeros. Each is inserted just before the End item, so editEventArray[i] and
			// item i stay aligned.
			for(int i = 0; i < param.MacroArray.Length; i++) {
				if(param.MacroArray[i] == 0) break;
				editEventArray.Add(param.MacroArray[i]);
				if((param.MacroArray[i] & TypeMask) == DelayType) {
					listBox_Event.Items.Insert(listBox_Event.Items.Count - 1, NewDelayListBoxItem(macroToText(editEventArray[i])));
				} else {
					listBox_Event.Items.Insert(listBox_Event.Items.Count - 1, new ListBoxItem { Content = macroToText(editEventArray[i]) });
				}
			}
			listBox_Event.SelectedIndex = 0;
			listBox_Event.ScrollIntoView(listBox_Event.Items[0]);
			// LoopMode
			radio_LoopOff.IsChecked = (param.LoopMode == 0);
			radio_LoopHold.IsChecked = (param.LoopMode == 1);
			radio_LoopToggle.IsChecked = (param.LoopMode == 2);
			// LoopModeが選択されている時にDelay設定を遷移禁止なので、自動で標準にする
			if(radio_EventDelayNo.IsChecked.Value == true) {
				if(radio_LoopHold.IsChecked.Value == true || radio_LoopToggle.IsChecked.Value == true) {
					radio_EventDelayNormal.IsChecked = true;
				}
			}
			Update_EventRestCount();
		}

		/// <summary>
		/// Update the Rest Count in Event List
		/// </summary>
		void Update_EventRestCount() {
			// Example: 45 codes shows 3 remaining.
			label_EventRestCount.Content = string.Format(Properties.Resources.MacroEditorEventLeft, FSEMaxUsageCount - editEventArray.Count);
		}

		/// <summary>
		/// MacroArray to text
		/// </summary>
		string macroToText(UInt16 code) {
			// Turns one code into its list text. Delays become a millisecond total, e.g. a
			// seconds-unit count of 2 shows as "2000 ms". Events become KeyMap's name for the
			// usage plus "down" or "up". Codes of any other kind give an empty string.
			string retStr = "";
			int eType = code & TypeMask;
			if(eType == DelayType) {
				// Bits 10-11 hold the unit (ms, s or min) and bits 0-9 hold the count, up to 1023.
				// The result is always shown in milliseconds.
				LibParam.MacroDelayUnit unitType = (LibParam.MacroDelayUnit)((code & 0x0c00) >> 10);
				int consUnitMs = unitType == LibParam.MacroDelayUnit.min ? 60000 :
					unitType == LibParam.MacroDelayUnit.s ? 1000 :
					unitType == LibParam.MacroDelayUnit.ms ? 1 : -1;
				retStr = consUnitMs != -1 ? (((code & 0x3FF) * consUnitMs).ToString() + " ms") : "(error)";
			} else if(eType == KeyDownType || eType == KeyUpType) {
				// Key usages are looked up by their 12-bit value alone, while mouse and consumer
				// usages are looked up with 0xC000 or 0x1000 restored, the down kind in both
				// cases.
				retStr = KeyMap.usage2text((UInt16)(code & 0xFFF)) + " " + (eType == KeyDownType ? "down" : "up");
			} else if(eType == MouseDownType || eType == MouseUpType) {
				retStr = KeyMap.usage2text((UInt16)((code & 0xFFF) | 0xC000)) + " " + (eType == MouseDownType ? "down" : "up");
			} else if(eType == ConsumerDownType || eType == ConsumerUpType) {
				retStr = KeyMap.usage2text((UInt16)((code & 0xFFF) | 0x1000)) + " " + (eType == ConsumerDownType ? "down" : "up");
			}
			return retStr;
		}

		/// <summary>
		/// Return Delay time (ms) from code
		/// </summary>
		UInt64 Get_DelayTime(UInt16 code) {
			// Same decoding as macroToText but numeric, used when NormalizationCapture merges
			// delays. A non-delay code or an unknown unit yields 0. Example: unit s with count 5
			// gives 5000.
			UInt64 time = 0;
			if((code & TypeMask) == DelayType) {
				LibParam.MacroDelayUnit unitType = (LibParam.MacroDelayUnit)((code & 0x0c00) >> 10);
				time = (UInt16)(code & 0x3ff);
				int consmaUnitMs = unitType == LibParam.MacroDelayUnit.min ? 60000 :
					unitType == LibParam.MacroDelayUnit.s ? 1000 :
					unitType == LibParam.MacroDelayUnit.ms ? 1 : 0;
				time = time * (UInt64)consmaUnitMs;
			}
			return time;
		}
		/// <summary>
		/// Create Delay Code from Set value
		/// </summary>
		UInt16 Get_DelayCode(LibParam.MacroDelayUnit unit, int timeCount) {
			// Packs a delay: type bits, the unit's low two bits in bits 10-11, and the count
			// masked to 10 bits. The recording paths keep counts at or below 1000 (seconds up to
			// 30, milliseconds up to 1000), which fits; a larger count keeps only its low 10 bits.
			return (UInt16)(DelayType | (((byte)unit & 0x03) << 10) | ((UInt16)timeCount & 0x3FF));
		}
		
		/// <summary>
		/// get cursor position
		/// </summary>
		Point Get_MousePoint() {
			// Cursor.Position is in device pixels, and the window's composition target converts it
			// to WPF device-independent units. This needs the window to be shown, since it relies
			// on PresentationSource.FromVisual.
			System.Drawing.Point ptDrawMouse = System.Windows.Forms.Cursor.Position;
			Point ptMouse = new Point(ptDrawMouse.X, ptDrawMouse.Y);
			PresentationSource source = PresentationSource.FromVisual(this);
			return source.CompositionTarget.TransformFromDevice.Transform(ptMouse);
		}

		/// <summary>
		/// Add Media KeyEvent
		/// </summary>
		int AddEventFromMenu(int UsageCode, int index) {
			// Inserts a down, a 15 ms delay and the matching up at index, and returns how many
			// codes were added; CustomScanKey_AddEvent uses that count to move recordIndex. The up
			// code keeps the low 12 bits and changes kind: mouse to MouseUpType, consumer to
			// ConsumerUpType, and otherwise KeyUpType is OR-ed in.
			int oldEventCount = 0;
			UInt16 keydownCode;
			UInt16 keyupCode;
			if((UsageCode & TypeMask) == MouseDownType) {
				keydownCode = (UInt16)UsageCode;
				keyupCode = (UInt16)((UsageCode & 0x0FFF) | MouseUpType);
			} else if((UsageCode & TypeMask) == ConsumerDownType) {
				keydownCode = (UInt16)UsageCode;
				keyupCode = (UInt16)((UsageCode & 0x0FFF) | ConsumerUpType);
			} else {
				keydownCode = (UInt16)UsageCode;
				keyupCode = (UInt16)(UsageCode | KeyUpType);
			}
			// 挿入場所が Event-Event
			if(gridLoopMode.Visibility == Visibility.Visible && index >= 1 && (editEventArray[index-1] & TypeMask) != DelayType) {
				// Delay挿入
				editEventArray.Insert(index, Get_DelayCode(LibParam.MacroDelayUnit.ms, 15));
				listBox_Event.Items.Insert(index, NewDelayListBoxItem(macroToText(editEventArray[index])));
				index++;
				oldEventCount++;
			}
			editEventArray.Insert(index, keydownCode);
			editEventArray.Insert(index + 1, Get_DelayCode(LibParam.MacroDelayUnit.ms, 15));
			editEventArray.Insert(index + 2, keyupCode);
			listBox_Event.Items.Insert(index, new ListBoxItem { Content = macroToText(editEventArray[index]) });
			listBox_Event.Items.Insert(index + 1, NewDelayListBoxItem(macroToText(editEventArray[index + 1])));
			listBox_Event.Items.Insert(index + 2, new ListBoxItem { Content = macroToText(editEventArray[index + 2]) });
			index += 3;
			oldEventCount += 3;
			// A delay is likewise added after the new up unless one already follows, including at
			// the end. Example on a loop device, inserting B at 3 into [A down, 15 ms, A up]:
			// delay at 3, B down/15 ms/B up at 4..6, delay at 7, returning 5.
			if(gridLoopMode.Visibility == Visibility.Visible) {
				if(editEventArray.Count <= index || (editEventArray[index] & TypeMask) != DelayType) {
					// Delay挿入
					editEventArray.Insert(index, Get_DelayCode(LibParam.MacroDelayUnit.ms, 15));
					listBox_Event.Items.Insert(index, NewDelayListBoxItem(macroToText(editEventArray[index])));
					index++;
					oldEventCount++;
				}
			}
			// Selection moves to the item right after the inserted block, possibly the End item,
			// and it becomes the new anchor and focus.
			listBox_Event.UnselectAll();
			listBox_Event.SelectedIndex = index;
			listBox_Event.ScrollIntoView(listBox_Event.Items[listBox_Event.SelectedIndex]);
			listBox_Event_lastSelected = listBox_Event.SelectedIndex;
			listBox_Event_lastFocused = listBox_Event.SelectedIndex;
			return oldEventCount;
		}

		/// <summary>
		/// open MacroEditorEvent dialog
		/// Delayを選択している時のみ呼び出し元のマウスカーソルLocationを元にして最も近いものを編集する
		/// </summary>
		LibParam.AppError Open_MacroEditorEventDialog(DialogMacroEditorEvent.EditMode editMode, Point? ptMouse = null) {
			// Runs the event dialog in one of three modes and applies its result at
			// listBox_Event_lastFocused, clamped to 0..editEventArray.Count so that the End item's
			// position appends. The dialog starts from the delay values last stored in AppParam.
			DialogMacroEditorEvent dialog = new DialogMacroEditorEvent();
			SelviRen.LibUtil.DialogLocate(this, dialog);
			dialog.Owner = this;
			dialog.editMode = editMode;
			dialog.MacroDelayCount = AppParam.MacroDelayCount;
			dialog.MacroDelayUnit = AppParam.MacroDelayUnit;
			// For editing, the preset values come from the selected delay whose vertical center is
			// nearest the pointer. That is the point where the context menu opened when called
			// from the menu, or the current cursor on a double-click.
			if(editMode == DialogMacroEditorEvent.EditMode.EditDelay) {
				// ダイアログオープン位置に近いDelayを編集する
				int delaySelectIndex = -1;
				double diffDelayDist = 0;
				ptMouse = ptMouse == null ? Get_MousePoint() : (Point)ptMouse;
				for(int itm = 0; itm < editEventArray.Count; itm++) {
					if(((ListBoxItem)listBox_Event.Items[itm]).IsSelected == true) {
						if((editEventArray[itm] & TypeMask) == DelayType) {
							// Items are ListBoxItem objects added directly, so the container
							// lookup returns the same item whose screen position is measured.
							var lbi = listBox_Event.ItemContainerGenerator.ContainerFromIndex(itm) as ListBoxItem;
							Point pt = lbi.PointToScreen(new Point(0, 0));
							double diff = Math.Abs(pt.Y + lbi.ActualHeight / 2.0 - ptMouse.Value.Y);
							if(delaySelectIndex == -1 || diffDelayDist > diff) {
								delaySelectIndex = itm;
								diffDelayDist = diff;
								dialog.MacroDelayCount = editEventArray[itm] & 0x3FF;
								dialog.MacroDelayUnit = (LibParam.MacroDelayUnit)((editEventArray[itm] & 0xC00) >> 10);
							}
						}
					}
				}
			}
			// ダイアログマスク
			grid_dialog_mask.Visibility = Visibility.Visible;
			// grid_dialog_mask covers this window only while the modal dialog is open. ShowDialog
			// returning false or null both count as CanceldByUser.
			bool flgDialogResult = dialog.ShowDialog() == true;
			// ダイアログマスクを解除
			grid_dialog_mask.Visibility = Visibility.Collapsed;

			LibParam.AppError retError = flgDialogResult == true ? LibParam.AppError.NoError : LibParam.AppError.CanceldByUser;
			if(retError == LibParam.AppError.NoError) {
				int insertIndex = listBox_Event_lastFocused != -1 ? listBox_Event_lastFocused : editEventArray.Count;
				insertIndex = Math.Max(0, Math.Min(insertIndex, editEventArray.Count));
				// Menu inserts go through AddEventFromMenu, so they get the same down/delay/up
				// block and loop delays as recorded consumer clicks.
				if(editMode == DialogMacroEditorEvent.EditMode.AddEvent) {
					AddEventFromMenu(dialog.UsageCode, insertIndex);
				} else if(editMode == DialogMacroEditorEvent.EditMode.AddDelay) {
					// Accepted delay values become the defaults for the next dialog.
					AppParam.MacroDelayCount = dialog.MacroDelayCount;
					AppParam.MacroDelayUnit = dialog.MacroDelayUnit;
					editEventArray.Insert(insertIndex, Get_DelayCode(AppParam.MacroDelayUnit, AppParam.MacroDelayCount));
					listBox_Event.Items.Insert(insertIndex, NewDelayListBoxItem(macroToText(editEventArray[insertIndex])));
					listBox_Event.UnselectAll();
					// Selection moves to the item after the new delay.
					listBox_Event.SelectedIndex = insertIndex + 1;
					listBox_Event.ScrollIntoView(listBox_Event.Items[listBox_Event.SelectedIndex]);
					listBox_Event_lastSelected = listBox_Event.SelectedIndex;
					listBox_Event_lastFocused = listBox_Event.SelectedIndex;
				} else if(editMode == DialogMacroEditorEvent.EditMode.EditDelay) {
					AppParam.MacroDelayCount = dialog.MacroDelayCount;
					AppParam.MacroDelayUnit = dialog.MacroDelayUnit;
					// Every selected delay gets the new value, not only the one used to fill the
					// dialog; selected key events are left unchanged.
					for(int itm = 0; itm < editEventArray.Count; itm++) {
						if(((ListBoxItem)listBox_Event.Items[itm]).IsSelected == true) {
							if((editEventArray[itm] & TypeMask) == DelayType) {
								editEventArray[itm] = Get_DelayCode(AppParam.MacroDelayUnit, AppParam.MacroDelayCount);
								((ListBoxItem)listBox_Event.Items[itm]).Content = macroToText(editEventArray[itm]);
							}
						}
					}
				}
			}
			// Counts and loop availability are refreshed even after a cancel.
			Update_EventRestCount();
			Update_LoopControlStatus();   // added 2016.7.13
			return retError;
		}

		/// <summary>
		/// Get Selected count from listBox_event
		/// </summary>
		int listBox_Event_GetSelectedCount() {
			// Counts selected codes only; a selection holding just the End item gives 0.
			int retint = 0;
			for(int itm = 0; itm < editEventArray.Count; itm++) {
				if(((ListBoxItem)listBox_Event.Items[itm]).IsSelected == true) {
					retint++;
				}
			}
			return retint;
		}

		/// <summary>
		/// Get Selected Delay Event from listBox_event
		/// </summary>
		bool listBox_Event_IsDelaySelected() {
			bool ret = false;
			for(int itm = 0; itm < editEventArray.Count; itm++) {
				if(((ListBoxItem)listBox_Event.Items[itm]).IsSelected == true) {
					if((editEventArray[itm] & TypeMask) == DelayType) {
						ret = true;
						break;
					}
				}
			}
			return ret;
		}

		/// <summary>
		/// 挿入できるアイテム数のチェック
		/// </summary>
		int menuCheck_GetInsertEventCount() {
			// まず、イベント挿入に必要な3項目分を確保
			int count = DelayBase;
			// Mirrors AddEventFromMenu's loop-device rules to predict its size: one extra delay
			// when the previous code is an event, and one more when the next code is not a delay
			// or there is none. Example: inserting at the end after "A up" needs 3 + 1 + 1 = 5.
			if(gridLoopMode.Visibility == Visibility.Visible) {
				// LoopMode機能があるキーボードの場合、
				int insertIndex = listBox_Event_lastFocused != -1 ? listBox_Event_lastFocused : editEventArray.Count;
				insertIndex = Math.Max(0, Math.Min(insertIndex, editEventArray.Count));
				if(insertIndex >= 1 && (editEventArray[insertIndex - 1] & TypeMask) != DelayType) {
					// 挿入場所が Event-Event の場合は、Delayを1個余計に挿入する必要がある
					count++;
				}
				if(editEventArray.Count <= insertIndex || (editEventArray[insertIndex] & TypeMask) != DelayType) {
					// 挿入場所が Event-Event Event-End EventがあってDelayがない場所は、Delayを1個余計に挿入する必要がある
					count++;
				}
			}
			return count;
		}

		/// <summary>
		/// Delete Wait/DelayのメニューEnableチェック
		/// </summary>
		bool menuCheck_IsDeleteWaitEnable() {
			// Deleting a delay is refused while Hold or Toggle is chosen on a loop device, since
			// removing it could leave an event without the delay those modes need.
			bool ret = true;
			if(gridLoopMode.Visibility == Visibility.Visible) {
				// LoopMode機能があるキーボード
				if(radio_LoopHold.IsChecked.Value == true || radio_LoopToggle.IsChecked.Value == true) {
					// Hold/Toggle時は、
					for(int itm = 0; itm < editEventArray.Count; itm++) {
						if(((ListBoxItem)listBox_Event.Items[itm]).IsSelected == true) {
							if((editEventArray[itm] & TypeMask) == DelayType) {
								ret = false;
								break;
							}
						}
					}
				}
			}
			return ret;
		}

		#region 各リストボックス等のイベント

		/// <summary>
		/// click ListBoxEventItem contextmenu
		/// </summary>
		private void listBox_Event_ContextMenuOpening(object sender, ContextMenuEventArgs e) {
			// No menu while recording.
			if(button_CaptureStop.Visibility == Visibility.Visible) {
				e.Handled = true;
				return;
			}
			// Saved so an edit chosen from the menu targets the delay nearest where the menu
			// opened, not where the menu item was clicked.
			ptMenuOpen = this.Get_MousePoint(); // Delayダイアログはここで指定した座標で開く
			if(listBox_Macro.SelectedIndex == -1) {
				listBox_Event.ContextMenu.IsEnabled = false;
				return;
			}
			// A delay needs one free slot and an event needs menuCheck_GetInsertEventCount slots.
			// Example with 48 slots: 44 codes allow an event needing 4 but not one needing 5.
			menu_insert.IsEnabled = editEventArray.Count <= FSEMaxUsageCount - 1;
			menu_event.IsEnabled = editEventArray.Count <= FSEMaxUsageCount - menuCheck_GetInsertEventCount();
			menu_edit.IsEnabled = listBox_Event_IsDelaySelected();
			// Delete needs at least one selected code and is blocked by
			// menuCheck_IsDeleteWaitEnable when a selected delay must stay.
			menu_delete.IsEnabled = (listBox_Event_GetSelectedCount() > 0) ? menuCheck_IsDeleteWaitEnable() : false;
		}

		/// <summary>
		/// Delete Selected Event
		/// </summary>
		void Delete_SelectedEvent() {
			// Removes every selected code, and for each key, mouse or consumer event also its
			// first matching partner: the next matching up after a down, or the nearest earlier
			// matching down before an up. Delays between them stay.
			if(listBox_Event_GetSelectedCount() > 0) {
				// 選択インデックス
				int selIndex = -1;
				// After each removal itm steps back, so the loop next looks at the code that moved
				// into the freed position.
				for(int itm = 0; itm < editEventArray.Count; itm++) {
					if(((ListBoxItem)listBox_Event.Items[itm]).IsSelected == true) {
						// 削除対象取得
						int targetCode = editEventArray[itm];
						// 削除
						editEventArray.RemoveAt(itm);
						listBox_Event.Items.Remove(listBox_Event.Items[itm]);
						selIndex = itm;
						// 削除対象がDelayではないときの処理、keyUp/keyDown on の場合は対になるコードもセットで削除する
						if((targetCode & TypeMask) != DelayType) {
							int targetType = targetCode & TypeMask;
							int targetValue = targetCode & 0x0FFF;
							int startIndex = 0;
							int addValue = 0;
							int endIndex = 0;
							if(targetType == KeyDownType || targetType == MouseDownType || targetType == ConsumerDownType) {
								// 削除コードがdownのとき
								startIndex = itm;
								addValue = 1;
								endIndex = editEventArray.Count;
							} else if(targetType == KeyUpType || targetType == MouseUpType || targetType == ConsumerUpType) {
								// 削除コードがupのとき
								startIndex = itm - 1;
								addValue = -1;
								endIndex = -1;
							}
							int upperBaseCode = targetValue & 0x0FFF;
							int upperSwitchCode = targetType == KeyDownType ? KeyUpType :
								targetType == KeyUpType ? KeyDownType :
								targetType == MouseDownType ? MouseUpType :
								targetType == MouseUpType ? MouseDownType :
								targetType == ConsumerDownType ? ConsumerUpType :
								targetType == ConsumerUpType ? ConsumerDownType : 0;
							int targetInverse = upperBaseCode | upperSwitchCode;
							// The search starts where the removed code was: forward for an up,
							// backward for a down. Example: deleting "A up" at 2 in [A down, 15
							// ms, A up] also removes "A down" at 0, leaving [15 ms] with selection
							// on index 1, the End item.
							for(int i = startIndex; i != endIndex; i += addValue) {
								if(editEventArray[i] == targetInverse) {
									editEventArray.RemoveAt(i);
									listBox_Event.Items.Remove(listBox_Event.Items[i]);
									if(i < selIndex) {
										selIndex--;
									}
									// A partner removed before itm shifts the current position
									// down by one more.
									itm -= (addValue < 0) ? 1 : 0;
									break;
								}
							}
						}
						itm--;
					}
				}
				// The item now at the last deleted position, an event or the End item, is selected
				// and becomes anchor and focus.
				if(selIndex != -1 && 0 <= selIndex && selIndex < listBox_Event.Items.Count) {
					((ListBoxItem)listBox_Event.Items[selIndex]).IsSelected = true;
					listBox_Event_lastSelected = selIndex;
					listBox_Event_lastFocused = selIndex;
					listBox_Event.ScrollIntoView(listBox_Event.Items[selIndex]);
				}
				Update_EventRestCount();
				Update_LoopControlStatus();   // added 2016.7.13
			}
		}

		/// <summary>
		/// ohClick MenuItem
		/// </summary>
		private void MenuItem_Click(object sender, RoutedEventArgs e) {
			switch(((MenuItem)sender).Tag as string) {
			case "insertEvent":
				Open_MacroEditorEventDialog(DialogMacroEditorEvent.EditMode.AddEvent);
				break;

			case "insertDelay":
				Open_MacroEditorEventDialog(DialogMacroEditorEvent.EditMode.AddDelay);
				break;

			case "editDelay":
				Open_MacroEditorEventDialog(DialogMacroEditorEvent.EditMode.EditDelay, ptMenuOpen);
				break;

			case "deleteEvent":
				Delete_SelectedEvent();
				break;
			}
		}

		#endregion
		#region capture
		/// <summary>
		/// キーボードキャプチャー時のマスク
		/// コントロール全UnenableされていてTabフォーカスが抜けても、名前テキストだけに当たっていると
		/// 入力するとマクロ入力できてしまうので、追加してブロックする。
		/// </summary>
		void CaptureMask(bool mode) {
			// Switches the dialog between editing and capture. true disables the controls, shows
			// grid_capture_mask and dims the radio buttons by the theme's opacity; false restores
			// them.
			bool normalMode = mode == false;
			// ダイアログ上の各コントロールの状態
			button_close.IsEnabled = normalMode;
			label_name.IsEnabled = normalMode;
			edit_name.IsEnabled = normalMode;
			label_delay.IsEnabled = normalMode;
			radio_EventDelayNormal.IsEnabled = normalMode;
			radio_EventDelayFixed.IsEnabled = normalMode;
			radio_EventDelayNo.IsEnabled = normalMode;
			label_loop.IsEnabled = normalMode;
			radio_LoopOff.IsEnabled = normalMode;
			radio_LoopHold.IsEnabled = normalMode;
			radio_LoopToggle.IsEnabled = normalMode;
			button_MacroSave.IsEnabled = normalMode;
			button_MacroUndo.IsEnabled = normalMode;
			button_ok.IsEnabled = normalMode;
			button_cancel.IsEnabled = normalMode;
			// カバーマスクの状態
			grid_capture_mask.Visibility = mode == true ? Visibility.Visible : Visibility.Collapsed;
			double opacity = normalMode ? 1.0 : AppParam.AppTheme == LibParam.AppTheme.Dark ? 0.4 : 0.75;
			radio_EventDelayNormal.Opacity = opacity;
			radio_EventDelayFixed.Opacity = opacity;
			radio_EventDelayNo.Opacity = opacity;
			radio_LoopOff.Opacity = opacity;
			radio_LoopHold.Opacity = opacity;
			radio_LoopToggle.Opacity = opacity;
		}

		/// <summary>
		/// Shiftを離すまで待機する
		/// </summary>
		void Delay_KeyUpStatus() {
			// Blocks the UI thread, yielding with Sleep(0), until GetAsyncKeyState reports Shift
			// as up.
			bool busy;
			do {
				busy = false;
				for(int i = 1; i <= 254; i++) {
					if((GetAsyncKeyState(0x10	/* Shift */) != 0)) {
						busy = true;
						System.Threading.Thread.Sleep(0);
						break;
					}
				}
			} while(busy);
		}

		/// <summary>
		/// Record start
		/// </summary>
		private void button_Record_Click(object sender, RoutedEventArgs e) {
			// The Start button's visibility tells which state the dialog is in. The stop branch is
			// also reached from CustomScanKey_AddEvent, with null arguments, once the macro fills
			// up.
			if(button_CaptureStart.Visibility == Visibility.Visible) {
				// REC ON
				Clear_EventList();
				Update_EventRestCount();
				recordIndex = listBox_Event_lastFocused != -1 ? listBox_Event_lastFocused : editEventArray.Count;
				recordFirst = true;
				recordTime = 0;
				recordingFlag = true;
				CaptureMask(true);
				button_CaptureStart.Visibility = Visibility.Collapsed;
				button_CaptureStop.Visibility = Visibility.Visible;
				listBox_Event.ScrollIntoView(listBox_Event.Items[recordIndex]);
				recordDelay = radio_EventDelayNormal.IsChecked.Value == true ? RecordDelay.Normal :
					radio_EventDelayFixed.IsChecked.Value == true ? RecordDelay.Fixed : RecordDelay.None;
				// Handlers are attached before Start and removed before End; recordingFlag gates
				// key events as well.
				customScanKey.CustomKeyEvent += CustomScanKey_KeyEvent;
				customScanKey.CustomMouseEvent += CustomScanKey_MouseEvent;
				// Shift must be up before the scanner starts and again before it stops.
				Delay_KeyUpStatus();
				customScanKey.Start(this, false);
			} else {
				// REC Off
				CaptureMask(false);
				button_CaptureStart.Visibility = Visibility.Visible;
				button_CaptureStop.Visibility = Visibility.Collapsed;
				customScanKey.CustomKeyEvent -= CustomScanKey_KeyEvent;
				customScanKey.CustomMouseEvent -= CustomScanKey_MouseEvent;
				Delay_KeyUpStatus();
				customScanKey.End();
				// ここにCapture結果の正規化作業
				NormalizationCapture();
				recordingFlag = false;
				recordIndex = -1;
				listBox_Event.Focusable = true;
				listBox_Event.Focus();
				listBox_Event.Focusable = false;
				Update_LoopControlStatus();
			}
		}

		/// <summary>
		/// キャプチャーした記録を正規化して、eventListBoxアイテムを作る
		/// </summary>
		private void NormalizationCapture() {
			// On loop devices recording with delays, one slot is held back for the 15 ms delay
			// appended after the loop below, so the result still fits the slot limit.
			int maxUsageCount = FSEMaxUsageCount;
			if(gridLoopMode.Visibility == Visibility.Visible && recordDelay != RecordDelay.None) {
				maxUsageCount = FSEMaxUsageCount - 1;
			}
			int baseQuitIndex;
			// checkArray runs parallel to editEventArray: 0 is an unused code, 1 an up already
			// paired in this pass, and 2 a delay appended here that is dropped if it follows
			// another delay.
			List<byte> checkArray = new List<byte>(new byte[editEventArray.Count]);
			// This loop repeats until no key-down is left without a matching key-up. Each pass
			// either appends the missing up code or, when the list is too full, drops the
			// unmatched down. It then tidies trailing, duplicate and adjacent delays.
			do {
				// CheckArray 1→0へ
				for(int i = 0; i < editEventArray.Count; i++) {
					if(checkArray[i] == 1) {
						checkArray[i] = 0;
					}
				}
				// 必要の無い操作を検索 => 一対の Event コードを排除する
				int baseCodeIndex = -1;
				int pairdCodeIndex = -1;
				UInt16 forceDeleteCode = 0xFFFF;
				baseQuitIndex = -1;
				// Each down is paired with the first later up of the same usage not yet taken.
				// baseQuitIndex ends as the last down with no partner.
				for(int i = 0; i < editEventArray.Count; i++) {
					int type = editEventArray[i] & TypeMask;
					if(type != KeyDownType && type != MouseDownType && type != ConsumerDownType) {
						continue;
					}
					baseCodeIndex = i;
					pairdCodeIndex = -1;
					// Partner code: the down's low 12 bits with the matching up kind.
					UInt16 targetCode = (UInt16)((editEventArray[i] & (~TypeMask)) | (type == MouseDownType ? MouseUpType : type == ConsumerDownType ? ConsumerUpType : KeyUpType));
					int j;
					for(j = i + 1; j < editEventArray.Count; j++) {
						if(checkArray[j] == 0 && editEventArray[j] == targetCode) {
							checkArray[j] = 1;
							pairdCodeIndex = j;
							break;
						}
					}
					if(j == editEventArray.Count) {
						// keydownキーでupキーが無いものは追加しないと入力完了時不具合になるので省く
						// 保存後に削除するとしても、次の再編集時に蘇生するので削除する。
						baseQuitIndex = i;
						forceDeleteCode = targetCode;
					}
				}
				if(baseQuitIndex != -1) {
					// There is room when fewer than maxUsageCount codes exist with no delays, or
					// fewer than maxUsageCount - 1 otherwise. With room, the missing up is
					// appended at the end, after a 15 ms delay when recording with delays and the
					// last code is not a delay. Without room the unmatched down is dropped. Either
					// way each pass settles one down, so the loop ends.
					if((recordDelay == RecordDelay.None && editEventArray.Count < maxUsageCount) ||
						(editEventArray.Count < maxUsageCount - 1)) {
						// Delay付き記録で満杯でない時、最下部に必要コードがない状態のEventキーを無理やり追加するように
						if((recordDelay == RecordDelay.Normal || recordDelay == RecordDelay.Fixed) && (editEventArray[editEventArray.Count - 1] & TypeMask) != DelayType) {
							editEventArray.Add(Get_DelayCode(LibParam.MacroDelayUnit.ms, 15));
							checkArray.Add(2); // 新規追加フラグ
							listBox_Event.Items.Insert(listBox_Event.Items.Count - 1, NewDelayListBoxItem(macroToText(editEventArray[editEventArray.Count - 1])));
						}
						editEventArray.Add(forceDeleteCode);
						checkArray.Add(1);
						listBox_Event.Items.Insert(listBox_Event.Items.Count - 1, new ListBoxItem { Content = macroToText(editEventArray[editEventArray.Count - 1]) });
					} else {
						// 削除処理: the unmatched down has no pair, so it alone is removed.
						editEventArray.RemoveAt(baseQuitIndex);
						checkArray.RemoveAt(baseQuitIndex);
						listBox_Event.Items.RemoveAt(baseQuitIndex);
					}
				}
				// 最下部にある残っているDelayを削除する
				for(int i = editEventArray.Count - 1; i >= 0; i--) {
					if((editEventArray[i] & TypeMask) != DelayType) {
						break;
					}
					editEventArray.RemoveAt(i);
					checkArray.RemoveAt(i);
					listBox_Event.Items.RemoveAt(i);
				}
				// 新規にInstDelayを挿入した時に直前がDelayだった場合は削除する
				for(int i = 1; i < editEventArray.Count; i++) {
					// A delay added above that landed right after another delay is removed again.
					if(checkArray[i] == 2 && (editEventArray[i - 1] & TypeMask) == DelayType) {
						editEventArray.RemoveAt(i);
						checkArray.RemoveAt(i);
						listBox_Event.Items.RemoveAt(i);
						i--;
					}
				}
				// Delay-Delayを検索 => 分単位と秒単位への変換をする
				for(int i = 1; i < editEventArray.Count; i++) {
					if((editEventArray[i] & TypeMask) != DelayType || (editEventArray[i - 1] & TypeMask) != DelayType) {
						continue;
					}
					UInt64 delayTimeMs;
					delayTimeMs = Get_DelayTime(editEventArray[i - 1]);
					editEventArray.RemoveAt(i - 1);
					checkArray.RemoveAt(i - 1);
					listBox_Event.Items.RemoveAt(i - 1);
					i--;
					while(i < editEventArray.Count && (editEventArray[i] & TypeMask) == DelayType) {
						delayTimeMs += Get_DelayTime(editEventArray[i]);
						delayTimeMs = recordDelay == RecordDelay.Normal ? delayTimeMs : recordDelay == RecordDelay.Fixed ? 15UL : 000UL;
						delayTimeMs = Math.Max(0, Math.Min(delayTimeMs, 30000));
						editEventArray.RemoveAt(i);
						checkArray.RemoveAt(i);
						listBox_Event.Items.RemoveAt(i);
					}
					// i now points at the code before the run, so the new delays go in at i + 1.
					i--;
					// Delay分単位か秒単位を挿入してから、マイクロ秒単位に挿入する
					if(delayTimeMs >= 1000L) {
						UInt64 delayTimeS;
						delayTimeS = Math.Min(30, delayTimeMs / 1000);
						editEventArray.Insert(i + 1, Get_DelayCode(LibParam.MacroDelayUnit.s, (UInt16)delayTimeS));
						listBox_Event.Items.Insert(i + 1, NewDelayListBoxItem(macroToText(editEventArray[i + 1])));
						checkArray.Insert(i + 1, 0);
						delayTimeMs -= delayTimeS * 1000;
						i++;
					}
					if(delayTimeMs != 0) {
						editEventArray.Insert(i + 1, Get_DelayCode(LibParam.MacroDelayUnit.ms, (UInt16)delayTimeMs));
						listBox_Event.Items.Insert(i + 1, NewDelayListBoxItem(macroToText(editEventArray[i + 1])));
						checkArray.Insert(i + 1, 0);
						i++;
					}
				}
			} while(baseQuitIndex != -1);
			// On loop devices the last event also needs a delay after it for the loop modes; this
			// uses the slot reserved at the start.
			if(gridLoopMode.Visibility == Visibility.Visible && recordDelay != RecordDelay.None && editEventArray.Count > 0) {
				// 終了後にDelayを挿入する。
				editEventArray.Add(Get_DelayCode(LibParam.MacroDelayUnit.ms, 15));
				checkArray.Add(2);
				listBox_Event.Items.Insert(listBox_Event.Items.Count - 1, NewDelayListBoxItem(macroToText(editEventArray[editEventArray.Count - 1])));
			}
			// Selection ends on the End item.
			listBox_Event.SelectedIndex = listBox_Event.Items.Count - 1;
			listBox_Event_lastSelected = listBox_Event.SelectedIndex;
			listBox_Event_lastFocused = listBox_Event.SelectedIndex;
			listBox_Event.ScrollIntoView(listBox_Event.Items[listBox_Event.SelectedIndex]);
			Update_EventRestCount();
		}

		/// <summary>
		/// Event登録関数
		/// </summary>
		void CustomScanKey_AddEvent(UInt16 usageCode, CustomScanKey.KeyState eventState, UInt32 eventtime) {
			// Adds one captured event at recordIndex. Except for the first event, it is preceded
			// by the delay since the previous event. Recording stops once the macro is full. On
			// loop devices recording with delays, one slot is reserved, as in
			// NormalizationCapture.
			int maxUsageCount = FSEMaxUsageCount;
			if(gridLoopMode.Visibility == Visibility.Visible && recordDelay != RecordDelay.None) {
				maxUsageCount = FSEMaxUsageCount - 1;
			}
			if(recordFirst == false) {
				// 2回目以降呼ばれた時だけDelayを挿入
				UInt64 delayTimeMs;
				// Normal uses the measured gap, raised to 15 ms when it is zero; Fixed uses 15 ms
				// and None 0. Example: a 2500 ms gap becomes a 2 s code and a 500 ms code, while
				// exactly 1000 ms stays a single millisecond code.
				delayTimeMs = recordDelay == RecordDelay.Normal ? eventtime - recordTime : recordDelay == RecordDelay.Fixed ? 15UL : 0UL;
				delayTimeMs = recordDelay == RecordDelay.Normal && delayTimeMs == 0 ? 15L : delayTimeMs;
				delayTimeMs = Math.Max(0, Math.Min(delayTimeMs, 30000));
				// With the 30000 ms cap this writes at most one seconds code, then the rest as
				// milliseconds; delays are skipped when the macro is already full.
				while(delayTimeMs > 1000L) {
					if(editEventArray.Count >= maxUsageCount) {
						break;
					}
					UInt64 delayTimeS;
					delayTimeS = Math.Min(30, delayTimeMs / 1000);
					editEventArray.Insert(recordIndex, Get_DelayCode(LibParam.MacroDelayUnit.s, (UInt16)delayTimeS));
					listBox_Event.Items.Insert(recordIndex, NewDelayListBoxItem(macroToText(editEventArray[recordIndex])));
					recordIndex++;
					delayTimeMs -= delayTimeS * 1000;
				}
				if(delayTimeMs != 0 && editEventArray.Count < maxUsageCount) {
					editEventArray.Insert(recordIndex, Get_DelayCode(LibParam.MacroDelayUnit.ms, (UInt16)delayTimeMs));
					listBox_Event.Items.Insert(recordIndex, NewDelayListBoxItem(macroToText(editEventArray[recordIndex])));
					recordIndex++;
				}
			}
			recordFirst = false;
			recordTime = eventtime;
			if(editEventArray.Count < maxUsageCount) {
				int type = usageCode & TypeMask;
				// Consumer clicks arrive as one event and are expanded by AddEventFromMenu into
				// down, delay and up (plus loop delays); recordIndex moves by the count it
				// returns.
				if(type == ConsumerDownType && eventState == CustomScanKey.KeyState.click) {
					recordIndex += AddEventFromMenu(usageCode, recordIndex);
				} else {
					// A press keeps the down code and a release ORs in the up kind, e.g. mouse
					// 0xC000 becomes 0xD000.
					usageCode |= (UInt16)((type == MouseDownType) ? (eventState == CustomScanKey.KeyState.press ? 0 : MouseUpType) :
						(type == ConsumerDownType) ? (eventState == CustomScanKey.KeyState.press ? 0 : ConsumerUpType) :
						(eventState == CustomScanKey.KeyState.press ? 0 : KeyUpType));
					editEventArray.Insert(recordIndex, usageCode);
					listBox_Event.Items.Insert(recordIndex, new ListBoxItem { Content = macroToText(editEventArray[recordIndex]) });
					recordIndex++;
					listBox_Event.SelectedIndex = recordIndex;
					listBox_Event.ScrollIntoView(listBox_Event.Items[recordIndex]);
				}
			}
			// Once full, codes beyond maxUsageCount (possible after a multi-code insert) are
			// trimmed from the end and recording is stopped, which also normalizes the capture.
			if(editEventArray.Count >= maxUsageCount) {
				for(; editEventArray.Count > maxUsageCount;) {
					listBox_Event.Items.RemoveAt(editEventArray.Count - 1);
					editEventArray.RemoveAt(editEventArray.Count - 1);
					recordIndex--;
				}
				listBox_Event.SelectedIndex = recordIndex;
				listBox_Event.ScrollIntoView(listBox_Event.Items[recordIndex]);
				this.button_Record_Click(null, null);
			}
			Update_EventRestCount();
		}

		void CustomScanKey_KeyEvent(Object sender, EventArgs e, CustomScanKey.RecordKey record) {
			UInt16 recordCode;
			// Only keys KeyMap can turn into a usage code are recorded, and only while
			// recordingFlag is set.
			if(recordingFlag && KeyMap.TryGetKeyToUsage(record.key, out recordCode)) {
				CustomScanKey_AddEvent(recordCode, record.state, record.time);
			}
		}

		void CustomScanKey_MouseEvent(Object sender, EventArgs e, CustomScanKey.RecordMouse record) {
		}
		#endregion
		#region button save/undo

		/// <summary>
		/// Save name
		/// draw selected name
		/// </summary>
		bool RegistMacroName() {
			bool retMacroSettingChanged = false;
			// Renames the selected macro in macroParamList and in listBox_Macro when the edited
			// text differs, and returns whether it changed.
			if(0 <= listBox_Macro.SelectedIndex && listBox_Macro.SelectedIndex < 8) {
				// select
				int saveIndex = listBox_Macro.SelectedIndex;
				string newStr = edit_name.GetText();
				if(macroParamList[listBox_Macro.SelectedIndex].Name != newStr) {
					// change
					macroParamList[listBox_Macro.SelectedIndex].Name = newStr;
					listBox_Macro.Items[listBox_Macro.SelectedIndex] = "M" + (listBox_Macro.SelectedIndex + 1) + (newStr == "" ? "" : " ") + newStr;
					// The selection is set back after the list entry is replaced.
					listBox_Macro.SelectedIndex = saveIndex;
					retMacroSettingChanged = true;
				}
			}
			return retMacroSettingChanged;
		}
		/// <summary>
		/// Save event
		/// </summary>
		bool RegistMacroEvent() {
			bool retMacroSettingChanged = false;
			if(0 <= listBox_Macro.SelectedIndex && listBox_Macro.SelectedIndex < 8) {
				// Writes all 48 slots with zero after the last code, so a shorter macro clears
				// stale codes. Returns true when any slot differed.
				for(int i = 0; i < FSEMaxUsageCount; i++) {
					int eCode = i < editEventArray.Count ? editEventArray[i] : 0;
					UInt16 targetCode = (UInt16)(eCode);
					if(macroParamList[listBox_Macro.SelectedIndex].MacroArray[i] != targetCode) {
						macroParamList[listBox_Macro.SelectedIndex].MacroArray[i] = targetCode;
						retMacroSettingChanged = true;
					}
				}
			}
			Update_EventRestCount();
			return retMacroSettingChanged;
		}
		/// <summary>
		/// Save LoopMode
		/// </summary>
		bool RegistLoopMode() {
			bool retMacroSettingChanged = false;
			// Off 0, Hold 1, Toggle 2; no checked radio counts as Off.
			int targetLoopMode =
				radio_LoopOff.IsChecked.Value == true ? 0 :
				radio_LoopHold.IsChecked.Value == true ? 1 :
				radio_LoopToggle.IsChecked.Value == true ? 2 : 0;
			if(macroParamList[listBox_Macro.SelectedIndex].LoopMode != targetLoopMode) {
				macroParamList[listBox_Macro.SelectedIndex].LoopMode = targetLoopMode;
				retMacroSettingChanged = true;
			}
			return retMacroSettingChanged;
		}

		/// <summary>
		/// button save/undo
		/// </summary>
		private void button_MacroSaveUndo_Click(object sender, RoutedEventArgs e) {
			// Shared by Save, Undo and the OK button, told apart by sender.
			if(sender == button_MacroSave) {
				// Save
				if(listBox_Macro.SelectedIndex != -1) {
					// The loop-wait note appears before each save unless it has been suppressed.
					Disp_LoopWaitWarning();
					bool changed = false;
					// Each Regist call runs on its own line, so all three update macroParamList
					// even after an earlier one reports a change.
					changed = RegistMacroName() == true ? true : changed;
					changed = RegistMacroEvent() == true ? true : changed;
					changed = RegistLoopMode() == true ? true : changed; // マクロ Event とループのセット
					if(changed == true) {
						(AppParam.Device as KeyboardEntryR3).X1_SetMacro(listBox_Macro.SelectedIndex, macroParamList[listBox_Macro.SelectedIndex]);
						// After the device write, the main window is told that settings changed.
						MainWindow localWindow = (MainWindow)System.Windows.Application.Current.MainWindow;
						if(localWindow != null) {
							localWindow.SetDeviceSettingsChanged(true);
						}
					}
				}
			} else if(sender == button_MacroUndo) {
				// Undo
				if(listBox_Macro.SelectedIndex != -1) {
					// Undo reloads the copy in macroParamList, which holds the state from the last
					// load or save, discarding unsaved edits.
					ApplyMacroParam(macroParamList[listBox_Macro.SelectedIndex]);
					Update_LoopControlStatus();
				}
			}
		}
		#endregion
		#region think about loop control
		/// <summary>
		/// 全てのEventの後にDelayがあり、Loop機能を有効にできるかを確認する
		/// </summary>
		bool checkEnableLoopStatusFromMacroList() {
			// True when every non-delay code is immediately followed by a delay; an empty macro
			// passes. Example: [A down, 15 ms, A up] fails because A up is last.
			bool retBool = true;
			for(int itm = 0; itm < editEventArray.Count; itm++) {
				if((editEventArray[itm] & TypeMask) != DelayType) {
					if(editEventArray.Count <= itm + 1 || (editEventArray[itm + 1] & TypeMask) != DelayType) {
						retBool = false;
					}
				}
			}
			return retBool;
		}

		/// <summary>
		/// DelayMode/Loop/WaitなどのEnable切り替え
		/// </summary>
		void Update_LoopControlStatus() {
			// These rules apply only to loop-capable devices. Hold and Toggle are allowed only
			// when delays are recorded and checkEnableLoopStatusFromMacroList passes; otherwise
			// Off is forced. No-delay is then allowed only while Off is selected, so No-delay and
			// a loop mode are never allowed together.
			if(gridLoopMode.Visibility == Visibility.Visible) {
				// Loop Off/Hold/Toggleの可否を決めるDelayDelay
				bool foldenable = radio_EventDelayNo.IsChecked.Value == false && checkEnableLoopStatusFromMacroList() == true;
				double enable = foldenable == true ? 1.0 : AppParam.AppTheme == LibParam.AppTheme.Dark ? 0.4 : 0.75;
				radio_LoopHold.IsEnabled = radio_LoopToggle.IsEnabled = foldenable;
				radio_LoopHold.Opacity = radio_LoopToggle.Opacity = enable;
				if(foldenable == false) {
					radio_LoopOff.IsChecked = true;
					radio_LoopHold.IsChecked = false;
					radio_LoopToggle.IsChecked = false;
				}
				// EventDelay-NoDelayを設定できるかどうかはLoopOffのときのみに限る
				foldenable = radio_LoopHold.IsChecked.Value == false && radio_LoopToggle.IsChecked.Value == false ? true : false;
				enable = foldenable == true ? 1.0 : AppParam.AppTheme == LibParam.AppTheme.Dark ? 0.4 : 0.75;
				radio_EventDelayNo.IsEnabled = foldenable;
				radio_EventDelayNo.Opacity = enable;
			}
		}

		/// <summary>
		/// LoopModeにおけるLoopWait警告ダイアログ表示
		/// </summary>
		void Disp_LoopWaitWarning() {
			// Shows the note on loop devices unless the skip box was ticked before, and saves the
			// box's new state. If building or showing the custom dialog throws, a standard
			// MessageBox shows the same text.
			if(gridLoopMode.Visibility == Visibility.Visible && AppParam.MacroSkipLoopWaitWarning == false) {
				// Loop機能があり、LoopWaitの警告ダイアログが許可されればダイアログを表示
				try {
					DialogMessageBox dialog = new DialogMessageBox();
					dialog.MinWidth = 520;
					dialog.labelTitle.Content = Properties.Resources.MessageBoxTitleNote;
					dialog.labelMessage.Text = Properties.Resources.MacroEditorLoopWaitWarningMessage;
					dialog.askDispAgein = true;
					dialog.chkAgain.IsChecked = AppParam.MacroSkipLoopWaitWarning;
					dialog.resultType = DialogMessageBox.ResultType.Ok;
					LibUtil.DialogLocate(this, dialog);
					dialog.Owner = this;
					dialog.ShowDialog();
					AppParam.MacroSkipLoopWaitWarning = dialog.chkAgain.IsChecked.Value;
				} catch(Exception e) {
					Debug.WriteLine("open messagebox exception:" + e.Message);
					System.Windows.MessageBox.Show(Properties.Resources.MacroEditorLoopWaitWarningMessage, "OBRARIX Software");
				}
			}
		}
		#endregion
	}
}
