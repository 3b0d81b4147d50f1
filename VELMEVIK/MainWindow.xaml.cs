/*
 * Hosts the main WPF window of a device configuration tool, handling device enumeration,
 * connection, the control panels, wallpapers and modal dialogs. Window_SourceInitialized calls
 * InitDeviceEnum, which builds the device list and connects the saved or first device. After that,
 * enumerator callbacks (KeyboardListChanged) and WM_COPYDATA messages (WndProc → ChangeDevice)
 * connect or drop devices through ConnectDevice. ConnectDevice opens the device on the UI thread,
 * loads its parameters in a background task, then rebuilds the panels on the dispatcher. Shared
 * state includes conectDevicePath ("" when nothing is connected), the static busyConnect counter
 * and the mask flags. On close, Window_Closing offers to save, runs ExitWindow and stores the
 * window placement.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using System.Windows.Threading;
using SelviRen;
using static SelviRen.KeyboardEnumurator;

namespace VELMEVIK {
	/// <summary>
	/// MainWindow.xaml の相互作用ロジック
	/// </summary>
    public partial class MainWindow : Window {
		/// <summary>
		/// A non-null handler means a sub dialog is open: WndProc skips device switching while one
		/// is attached, and KeyboardListChanged raises it to close the dialog when the connected
		/// path changes.
		/// </summary>
		public delegate void CloseSubDialogHandler(object sender, EventArgs e);
		public event CloseSubDialogHandler CloseSubDialog;

		/// <summary>
		/// Created in InitDeviceEnum during SourceInitialized, so it is still null before then;
		/// WndProc, ChangeDevice and ExitWindow check for that.
		/// </summary>
		private KeyboardEnumurator keyEnum;
		/// <summary>
		/// Every entry from the last enumeration, including disabled entries and entries without a
		/// profile. It is kept between refreshes so SyncDeviceList can be given the previous list,
		/// and SetConnectedDeviceInvalid disables entries here.
		/// </summary>
		private List<KeyboardEnumEntry> planeDeviceList = new List<KeyboardEnumEntry>();
		/// <summary>
		/// The connectable subset of planeDeviceList (enabled and with a Profile), rebuilt by
		/// UpdateDevicePathList; the int passed to ConnectDevice(int) indexes this list.
		/// </summary>
		private List<KeyboardEnumEntry> deviceList = new List<KeyboardEnumEntry>();
		/// <summary>
		/// True only while OnSaveTheDevice shows its confirmation, so a WM_COPYDATA request cannot
		/// switch devices under the open prompt.
		/// </summary>
		private bool askingUserMessage;

		/// <summary>
		/// Path of the connected device, or "" when none. ConnectDevice(entry) sets it and
		/// DisconnectDevice clears it; SetWindowMask keeps the mask shown while it is empty.
		/// </summary>
		private string conectDevicePath = "";

		/// <summary>
		/// WndProc answers WM_NCHITTEST with HTCAPTION only while the window is maximized, so the
		/// custom title bar still drags the window.
		/// </summary>
		private const int WM_NCHITTEST = 0x84;
		private const int HTCAPTION = 2;
		private const int HTMAXBUTTON = 9;
		/// <summary>
		/// Static state shared by all instances; SetWindowMask compares against it so the fade
		/// animation runs only when the state actually changes.
		/// </summary>
		private static bool display_window_mask = false;
		private static bool display_device_list = false;
		/// <summary>
		/// Incremented just before device.Open and decremented once per connect, either in the
		/// dispatcher callback after the background load or in ConnectDevice's finally block on
		/// failure; WndProc ignores connect requests while it is non-zero.
		/// </summary>
		private static int busyConnect = 0;

		/// <summary>
		/// Filled as a pair by controlPanel.DecideControlPanel: FunctionTabs[i] is the tab shown by
		/// the panel at position PanelsPos[i]. Both stay empty until Window_SourceInitialized runs.
		/// </summary>
		private LibParam.FunctionTab[] FunctionTabs = new LibParam.FunctionTab[] { };
		private int[] PanelsPos = new int[] { };
		/// <summary>
		/// Stays -1 until the first scrollControlPanell call; Window_SizeChanged re-centres only
		/// after a panel has been selected.
		/// </summary>
		private int SelectedPanelIndex = -1;
		/// <summary>
		/// Storyboards started by the last doScroll call, stopped and dropped at the start of the
		/// next call so old and new animations never run together.
		/// </summary>
		private List<Storyboard> storyboardList = new List<Storyboard>() { };
		private LibParam.FunctionTab nowFunctionTabSelect;
		/// <summary>
		/// Built-in wallpaper image for the connected keyboard's case colour, loaded by
		/// ApplyAppWallPaper and rescaled to the window by Update_CollboWallPaper.
		/// </summary>
		private BitmapImage collaboWallpaperCache = null;
		/// <summary>
		/// Set when the connected device disappears. Disp_DiscnnectMessage clears it once the
		/// message is shown, and Window_StateChanged retries while it is set, so the message waits
		/// while the window is minimized; ChangeDevice also ignores requests while it is set.
		/// </summary>
		private bool Reserve_DiscnnectMessage;
		/// <summary>
		/// The constructor only prepares an unconnected placeholder device and the UI handlers.
		/// Enumeration and connection wait for SourceInitialized, and placement restore waits for
		/// Loaded, when a window handle exists.
		/// </summary>
		public MainWindow() {
			InitializeComponent();
			// Loaded runs after the HWND exists, which both the message hook and
			// Get/SetWindowPlacement need.
			Loaded += delegate {
				// 現在のウインドウのハンドルを使用してフックプロシージャの追加
				HwndSource.FromHwnd(new WindowInteropHelper(this).Handle).AddHook(WndProc);
				// Any failure during placement restore is swallowed, leaving the window where WPF
				// placed it.
				try {
					// A stored length that differs from the struct size marks a placement that was
					// never saved, so the current placement is captured to give the block below a
					// valid entry.
					if(AppParam.WindowPlacement.length != Marshal.SizeOf(typeof(Win32Api.WINDOWPLACEMENT))) {
						Win32Api.WINDOWPLACEMENT wndPlmt = new Win32Api.WINDOWPLACEMENT();
						Win32Api.GetWindowPlacement(new WindowInteropHelper(this).Handle, ref wndPlmt);
						AppParam.WindowPlacement = wndPlmt;
					}
					if(AppParam.WindowPlacement.length == Marshal.SizeOf(typeof(Win32Api.WINDOWPLACEMENT))) {
						Win32Api.WINDOWPLACEMENT wndpntentry = AppParam.WindowPlacement;
						// showCmd 3 is SW_SHOWMAXIMIZED. It is remembered and then cleared so
						// SetWindowPlacement applies only the normal rectangle; the maximized
						// state is restored afterwards through WindowState.
						bool state_maximize = (wndpntentry.showCmd == 3);
						wndpntentry.flags = 0;
						wndpntentry.showCmd = 0;
						IntPtr hWnd_id = new WindowInteropHelper(this).Handle;
						// Set and then read back, so the clamping below works on the rectangle as
						// Windows actually applied it.
						Win32Api.SetWindowPlacement(hWnd_id, ref wndpntentry);
						Win32Api.GetWindowPlacement(hWnd_id, ref wndpntentry);
						WindowInteropHelper helper = new WindowInteropHelper(Application.Current.MainWindow);
						// The working area of the screen that holds the main window; the restored
						// rectangle is kept inside it.
						var screen = System.Windows.Forms.Screen.FromHandle(helper.Handle);
						System.Drawing.Rectangle worldRect = screen.WorkingArea;
						Win32Api.RECT normaleEntry = wndpntentry.normalPosition;
						Win32Api.RECT OldNormaleEntry = wndpntentry.normalPosition;
						// First shift the window back onto the screen and keep its size, then clip
						// whatever still sticks out. Example: work area 0..1920, Left 1500 Right
						// 2100: Left becomes 1320, the clip sets Right to 1920, and the width of
						// 600 is kept.
						if(normaleEntry.Right> worldRect.Right) {
							normaleEntry.Left -= normaleEntry.Right- worldRect.Right;
						}
						if(normaleEntry.Bottom > worldRect.Bottom) {
							normaleEntry.Top -= normaleEntry.Bottom - worldRect.Bottom;
						}
						// After a shift, a window larger than the work area can still start before
						// its left or top edge, so those edges are pinned and the far edges
						// clipped.
						if(normaleEntry.Left < worldRect.Left) {
							normaleEntry.Left = worldRect.Left;
						}
						if(normaleEntry.Top < worldRect.Top) {
							normaleEntry.Top = worldRect.Top;
						}
						if(normaleEntry.Right > worldRect.Right) {
							normaleEntry.Right = worldRect.Right;
						}
						if(normaleEntry.Bottom > worldRect.Bottom) {
							normaleEntry.Bottom = worldRect.Bottom;
						}
						// SetWindowPlacement is called a second time only when clamping changed
						// the rectangle.
						if(normaleEntry.Left != OldNormaleEntry.Left ||
							normaleEntry.Top != OldNormaleEntry.Top ||
							normaleEntry.Right != OldNormaleEntry.Right ||
							normaleEntry.Bottom != OldNormaleEntry.Bottom) {
							wndpntentry.normalPosition = normaleEntry;
							Win32Api.SetWindowPlacement(hWnd_id, ref wndpntentry);
						}

						if(state_maximize) {
							WindowState = WindowState.Maximized;
						}
					}
					// Deferred through the dispatcher so it runs after any pending work. Setting
					// and clearing Topmost brings the window to the front without leaving it
					// always on top.
					Application.Current.Dispatcher.BeginInvoke(new Action(() => {
						// 最前面に移動させる。
						// ShowDialog表示されていた場合は落ち着くまで表示しない。
						Topmost = true;
						Topmost = false;
						this.Focus();
					}));
				} catch {
				};
			};
			this.InitDialogItem();


			// An unconnected placeholder of the remembered kind, so AppParam.Device is never null
			// before a real device is connected; ConnectDevice replaces it.
			if(AppParam.SelectDeviceType == LibParam.DeviceType.Mouse) {
				AppParam.Device = new MouseEntry();
			}else{
				AppParam.Device = new KeyboardEntryR3();
			}
			labelDeviceName.Text			= "";
			imgDeviceIf.Source				= null;
			labelUserName.Text				= AppParam.UserName;
			labelUserName.ToolTip			= AppParam.UserName != "" ? AppParam.UserName : null;
			controlPanel.grid_keymap.rootWindow = this;
			this.SelectFunctionPanel(AppParam.FunctionTabSelect, AppParam.Device);


			// A press that hits no visual of device_view starts a window drag, so the empty
			// background acts like a title bar.
			grid_main_window.MouseLeftButtonDown	+= new MouseButtonEventHandler(delegate (object sender, MouseButtonEventArgs e) {
				if(e.ButtonState != MouseButtonState.Pressed) {
					return;
				}
				var MouseP = Mouse.GetPosition(device_view);
				HitTestResult res = VisualTreeHelper.HitTest(device_view, MouseP);
				if(res == null) {
					Drag_AppWindow();
				}
			});

			// When illustSB reports a hit, the preview event is marked handled so the click does
			// not also reach controls under the illustration.
			grid_main_window.PreviewMouseDown	+= new MouseButtonEventHandler(delegate (object sender, MouseButtonEventArgs e) {
				if(e.ButtonState != MouseButtonState.Pressed) {
					return;
				}
				if(illustSB.hitTest(e)) {
					e.Handled			= true;
				}
			});
			// The key tooltip closes whenever illustSB.hitTest2 reports the pointer over the
			// illustration.
			MouseMove	+= new MouseEventHandler(delegate(object sender, MouseEventArgs e) {
				if(illustSB.hitTest2(e)) {
					device_view.keyboard_crop.CloseTooltip();
				}
			});
			MouseDoubleClick	+= new MouseButtonEventHandler(delegate (object sender, MouseButtonEventArgs e) {
				illustSB.NextMessage();
			});
		}
		/// <summary>
		/// Converts a screen point to element coordinates and tests the half-open box [0, width) ×
		/// [0, height). Example: width 100 puts X 99.5 inside and X 100 outside.
		/// </summary>
		private bool isInner(FrameworkElement element, Point sp) {
			Point rp		= element.PointFromScreen(sp);
			if(0 <= rp.X && 0 <= rp.Y && rp.X < element.ActualWidth && rp.Y < element.ActualHeight) {
				return true;
			}
			return false;
		}
		/// <summary>
		/// Window hook for two messages. WM_COPYDATA carries either a user-info notice or a device
		/// path to switch to; WM_NCHITTEST while maximized reports the title bar as caption. Any
		/// other case returns zero with handled unchanged, so WPF processes the message normally.
		/// </summary>
		private IntPtr WndProc(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled) {
			// WM_COPYDATA
			if(msg == 0x4A) {
				// Reads the COPYDATASTRUCT that the sender placed behind lParam.
				App.COPYDATASTRUCT cs = (App.COPYDATASTRUCT)Marshal.PtrToStructure(lParam, typeof(App.COPYDATASTRUCT));
				// An empty payload reuses the current path. The message then only raises the
				// window, because the path comparison further down blocks ChangeDevice.
				string newConnectDevice = cs.cbData == 0 ? conectDevicePath : cs.lpData.ToString();
				// This fixed message string is a notice rather than a device path: profile data is
				// reloaded and the user label and image are refreshed.
				if(newConnectDevice.CompareTo(AppParam.APP_MSG_USERINFO_CHANGED_FROM_R3COONECT) == 0) {
					ApplicationProfile.Recive_UserInfo();
					this.Update_UserInfo();
				} else if((busyConnect == 0) && keyEnum != null && keyEnum.isPollingEnable()) {
					// Queued on the dispatcher so the hook returns at once; the conditions are
					// checked again inside, when the UI state may have changed.
					Application.Current.Dispatcher.BeginInvoke(new Action(() => {
						if(this.WindowState == WindowState.Minimized) {
							this.WindowState = WindowState.Normal;
						}
						// 最前面に移動させる。
						// ShowDialog表示されていた場合は落ち着くまで表示しない。
						this.Topmost = true;
						this.Topmost = false;
						this.Focus();
						if(this.CloseSubDialog == null && conectDevicePath.CompareTo(newConnectDevice) != 0 && !askingUserMessage) {
							this.ChangeDevice(newConnectDevice);
						}
					}));
				}
			} else if(msg == WM_NCHITTEST && this.WindowState == WindowState.Maximized) {
				// lParam packs screen X in the low word and Y in the high word. The short casts
				// keep negative coordinates from monitors left of or above the primary one;
				// example: 0xFFF60064 gives X 100 and Y -10.
				Point mousePoint = new Point((short)(((int)(long)lParam) & 0xffff), (short)((((int)(long)lParam) >> 16) & 0xffff) );
				// タイトルバーの上か？
				if(this.isInner(grid_title_bar, mousePoint )){
					// タイトルバー内ならボタンの範囲かを判定する、ボタンのパネル
					Panel grid = grid_title_bar.Children[3] as Panel;
					if (grid != null) {
						bool clickTitleBar = true;
						for (int i = 0; i < grid.Children.Count; i++) {
							Button element = grid.Children[i] as Button;
							// Only enabled buttons count, so a point over a disabled button is
							// still treated as caption.
							if(element != null && element.IsEnabled) {
								if(this.isInner(element, mousePoint)) {
									clickTitleBar = false;
									break;
								}
							}
						}
						if(clickTitleBar) {
							// タイトルバーを選択したと判定する、ボタン以外の部分
							handled = true;
							// HTCAPTION lets Windows drag the maximized window, and apply its own
							// caption behaviour, from any non-button part of the title bar.
							return (IntPtr)HTCAPTION;
						}
					}

				}
			}




			return IntPtr.Zero;
		}
		/// <summary>
		/// Refreshes the list and connects the requested path. A path that is not found falls back
		/// to the first device, and an empty list gives -1, which ConnectDevice(int) handles by
		/// disconnecting.
		/// </summary>
		private void ChangeDevice(string newConnectDevice) {
			// 別の同一デバイスがessageBoxを表示している状態で２度処理されないように、有効なデバイスが接続されていてもガードする
			if(keyEnum != null) { 
				// Ignored while a lost-connection message is pending, so a second request from the
				// same device cannot start another connect behind the message box.
				if(!Reserve_DiscnnectMessage) {
					UpdateDevicePathList();
					int index = keyEnum.GetKeybpardListIndex(ref deviceList,newConnectDevice);
					index = (index >= 0) ? index :
					(deviceList.Count()>0)? 0 : -1;
					ConnectDevice(index);
				}
			}
		}

		/// <summary>
		/// Shutdown sequence: pause the control panel's sub-thread work, wait in 10 ms steps until
		/// an enabled device is no longer busy, stop the panel, the speech polling and the
		/// enumerator, and finally close the device.
		/// </summary>
		private void ExitWindow() {
			controlPanel.Set_SkipSubThreadTask(true);
			if(keyEnum != null) {
				if(AppParam.Device.IsEnable()) { 
					while(AppParam.Device.isBusy) {
						Thread.Sleep(10);
					}
				}
				controlPanel.Prepare_ExitControlPanel();
				illustSB.End_SpeechPolling();
				keyEnum.EndPolling();
			}
			AppParam.Device.Close();
		}
		~MainWindow () {
			ExitWindow();
		}
		/// <summary>
		/// Closing runs in order: refuse while a firmware update dialog is present, offer to keep
		/// unsaved device settings, shut down devices, send user info, store the window placement
		/// and save the settings.
		/// </summary>
		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
			// Firmwareの永続化終了まで終了できないようにしている
			if(grid_firmware_update_panel.Children.Count > 0) {
				e.Cancel = true;
				return;
			}
			// Only a connected device with unsaved edits prompts. Choosing Cancel keeps the window
			// open, and OK closes without writing the settings.
			if (AppParam.Device.IsEnable() && AppParam.DeviceSettingsChanged) {
				SetDialogMask(true);
				if (!Masked_MessageBox(this, Properties.Resources.MsgYouWantExitWithoutSaving, DialogMessageBox.ResultType.OkCancel)) {
					e.Cancel = true;
					SetDialogMask(false);
					return;
				}
				SetDialogMask(false);
			}
			this.ExitWindow();
			((App)Application.Current).Send_UserInfo();
			// The placement is read from Windows and stored in AppParam.WindowPlacement, where the
			// Loaded handler finds it on the next start.
			Win32Api.WINDOWPLACEMENT wndpntentry = new Win32Api.WINDOWPLACEMENT();
			Win32Api.GetWindowPlacement(new WindowInteropHelper(this).Handle, ref wndpntentry);
			AppParam.WindowPlacement = wndpntentry;

			Properties.Settings.Default.Save();
		}


		/// <summary>
		/// Runs once the HWND exists, which InitUsbHandler needs. The device is connected first,
		/// because the panels and menu items that follow depend on which device is connected.
		/// </summary>
		private void Window_SourceInitialized(object sender, EventArgs e) {
			InitDeviceEnum(e);

			Color textColor = (AppParam.AppTheme == LibParam.AppTheme.Dark) ? Colors.White : Color.FromRgb(0x14, 0x14, 0x14);
			labelUserName.Foreground = new SolidColorBrush(textColor);

			// Panel layout comes first; DecideMenuItem may then move FunctionTabSelect to a
			// supported tab, and Scroll_FunctionPanel selects and scrolls to that tab.
			controlPanel.DecideControlPanel(out PanelsPos, out FunctionTabs);
			this.DecideMenuItem();
			Scroll_FunctionPanel( AppParam.FunctionTabSelect );

			AppParam.ImageEffectButtonItem item = new AppParam.ImageEffectButtonItem();
			// The scroll arrow images come from the theme folder, Dark or Light, as relative
			// resource URIs.
			string uncheckImage = AppParam.AppTheme == LibParam.AppTheme.Dark ? "Dark/R3_Panel_Scroll_L.png" : "Light/R3_Panel_Scroll_L.png";
			item.imageUncheck	= new BitmapImage(new Uri(Uri.EscapeUriString("../Resource/" + uncheckImage), UriKind.Relative));
			scrollLeft.DataContext = item;

			AppParam.ImageEffectButtonItem itemR = new AppParam.ImageEffectButtonItem();
			string uncheckImageR = AppParam.AppTheme == LibParam.AppTheme.Dark ? "Dark/R3_Panel_Scroll_R.png" : "Light/R3_Panel_Scroll_R.png";
			itemR.imageUncheck = new BitmapImage(new Uri(Uri.EscapeUriString("../Resource/" + uncheckImageR), UriKind.Relative));
			scrollRight.DataContext = itemR;

			Update_UserInfo();
			Apply_ThemeResource();
		}
		/// <summary>
		/// Reloads every title bar icon from the Dark or Light resource folder. The maximize button
		/// shows icon-minimize while maximized and icon-minimize-maximize otherwise, the same rule
		/// button_WindowLarge and Window_StateChanged use.
		/// </summary>
		public void Apply_ThemeResource() {
			string ThemeName = AppParam.AppTheme == LibParam.AppTheme.Dark ? "Dark" : "Light";
			string rcPath;
			rcPath = String.Format("pack://application:,,,/OBRARIX Software;component/Resource/{0}/app-name@2x.png", ThemeName);
			appMainTitle.Source = new BitmapImage(new Uri(rcPath, UriKind.Absolute));

			rcPath = String.Format("pack://application:,,,/OBRARIX Software;component/Resource/{0}/icon-undo@2x.png", ThemeName);
			button_reset.Content = new Image() { Source = new BitmapImage(new Uri(rcPath, UriKind.Absolute)), Stretch = Stretch.None };

			rcPath = String.Format("pack://application:,,,/OBRARIX Software;component/Resource/{0}/icon-save-to-keyboard@2x.png", ThemeName);
			button_send.Content = new Image() { Source = new BitmapImage(new Uri(rcPath, UriKind.Absolute)), Stretch = Stretch.None };

			rcPath = String.Format("pack://application:,,,/OBRARIX Software;component/Resource/{0}/icon-more@2x.png", ThemeName);
			button_more.Content = new Image() { Source = new BitmapImage(new Uri(rcPath, UriKind.Absolute)), Stretch = Stretch.None };

			rcPath = String.Format("pack://application:,,,/OBRARIX Software;component/Resource/{0}/icon-minimize-to-taskbar@2x.png", ThemeName);
			button_min.Content = new Image() { Source = new BitmapImage(new Uri(rcPath, UriKind.Absolute)), Stretch = Stretch.None };

			if (this.WindowState == WindowState.Maximized){
				rcPath = String.Format("pack://application:,,,/OBRARIX Software;component/Resource/{0}/icon-minimize@2x.png", ThemeName);
			}else {
				rcPath = String.Format("pack://application:,,,/OBRARIX Software;component/Resource/{0}/icon-minimize-maximize@2x.png", ThemeName);
			}
			button_max.Content = new Image() { Source = new BitmapImage(new Uri(rcPath, UriKind.Absolute)), Stretch = Stretch.UniformToFill };

			rcPath = String.Format("pack://application:,,,/OBRARIX Software;component/Resource/{0}/icon-close@2x.png", ThemeName);
			button_close.Content = new Image() { Source = new BitmapImage(new Uri(rcPath, UriKind.Absolute)), Stretch = Stretch.None };
			
			rcPath = String.Format("pack://application:,,,/OBRARIX Software;component/Resource/{0}/stroke-3@2x.png", ThemeName);
			image_settings.Source = new BitmapImage(new Uri(rcPath, UriKind.Absolute));
		}
		/// <summary>
		/// Resets the overlay state. The static mask flag is cleared so the first
		/// SetWindowMask(true) animates, the masks start collapsed, the save and undo buttons
		/// follow the settings-changed flag, and the keyboard wallpaper opacity follows its switch.
		/// </summary>
		private void InitDialogItem () {
			SelviRen.ImageRadioButtonItem myItem = new SelviRen.ImageRadioButtonItem();
			display_window_mask = false;
			grid_window_mask.MouseLeftButtonDown += new MouseButtonEventHandler(GridWindowMask_MouseLeftButtonDown);
			grid_window_mask.Visibility = System.Windows.Visibility.Collapsed;
			grid_disconnect_msg.Visibility = System.Windows.Visibility.Collapsed;
			grid_panel_mask.Visibility = System.Windows.Visibility.Collapsed;
			this.UpdateDeviceSettingsChanged();
			device_view.bkImage.Opacity = (AppParam.KeyboardWallpaperSwitch) ? 1 : 0;
		}

		private void SelectFunctionPanel(LibParam.FunctionTab SelectTab, IDeviceEntry SelectedDeice) {
			return;
		}

		private void button_close_Click(object sender, RoutedEventArgs e) {
			this.Close();
		}
		/// <summary>
		/// Writes to the device only when one is connected and has unsaved changes; the
		/// confirmation and writing happen in OnSaveTheDevice.
		/// </summary>
		private void button_send_Click(object sender, RoutedEventArgs e) {
			if(AppParam.Device.IsEnable() && AppParam.DeviceSettingsChanged) {
				OnSaveTheDevice(false);
			}
		}
		private void button_settings_Click(object sender, RoutedEventArgs e) {
			settings_menu.IsSubmenuOpen = true;
		}

		private void button_WindowSmall(object sender, RoutedEventArgs e) {
			WindowState = WindowState.Minimized;
		}

		/// <summary>
		/// Toggles between Normal and Maximized and swaps the icon: maximizing shows icon-minimize,
		/// and restoring shows icon-minimize-maximize. The folder name comes from the theme enum's
		/// name.
		/// </summary>
		private void button_WindowLarge(object sender, RoutedEventArgs e) {
			string themaPath = AppParam.AppTheme.ToString();
			if(WindowState == WindowState.Normal) {
				themaPath += @"\icon-minimize@2x.png";
				WindowState = WindowState.Maximized;
			}else {
				themaPath += @"\icon-minimize-maximize@2x.png";
				WindowState = WindowState.Normal;
			}
			BitmapImage bitImage = new BitmapImage(new Uri("pack://application:,,,/OBRARIX Software;component/Resource/"+ themaPath, UriKind.Absolute));
			button_max.Content = new Image() { Source = bitImage, Stretch = Stretch.UniformToFill };
		}

		/// <summary>
		/// The link URI is handed to the shell through Process.Start, which opens it in the default
		/// handler.
		/// </summary>
		private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e) {
			System.Diagnostics.Process.Start(e.Uri.ToString());
		}

		/// <summary>
		/// The window mask covers the content, so pressing on it drags the window instead of doing
		/// nothing.
		/// </summary>
		private void GridWindowMask_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
			if(e.ButtonState != MouseButtonState.Pressed) {
				return;
			}
			Drag_AppWindow();
		}

		/// <summary>
		/// While no device is connected the mask is always requested, so SetWindowMask(false)
		/// leaves it shown. Showing makes it visible and fades Opacity 0→1 over 120 ms; hiding
		/// fades 1→0.1 and then collapses it.
		/// </summary>
		public void SetWindowMask(bool enableMask){
			enableMask = (enableMask || conectDevicePath == "" ) ? true : false;
			if(display_window_mask != enableMask) {
				if(enableMask) { 
					device_view.keyboard_crop.CloseTooltip();
				}
				display_window_mask = enableMask;
				var storyboard = new Storyboard();
				{
					display_window_mask = enableMask;
					double from = 0;
					double to = 1;
					Visibility visibility = Visibility.Collapsed;
					if (enableMask) {
						from = 0;
						to = 1;
						visibility = System.Windows.Visibility.Visible;
						// Made visible before the storyboard starts so the fade-in can be seen.
						grid_window_mask.Visibility = visibility;
					}
					else {
						from = 1;
						to = 0.1;
						visibility = System.Windows.Visibility.Collapsed;
					}
					var myDoubleAnimation = new DoubleAnimation { From = from, To = to, Duration = TimeSpan.FromMilliseconds(120) };
					myDoubleAnimation.AccelerationRatio = 0.2;
					myDoubleAnimation.DecelerationRatio = 0.8;
					Storyboard.SetTargetProperty(myDoubleAnimation, new PropertyPath("Opacity"));
					storyboard.Children.Add(myDoubleAnimation);

					var switchAtterwards = new ObjectAnimationUsingKeyFrames();
					// The Visibility key frame fires at 120 ms when hiding, after the fade ends,
					// and at 0 ms when showing.
					TimeSpan time = new TimeSpan(0, 0, 0, 0, visibility==Visibility.Collapsed ? 120 : 0);
					DiscreteObjectKeyFrame keyFrame = new DiscreteObjectKeyFrame(visibility, time);
					switchAtterwards.KeyFrames.Add(keyFrame);
					switchAtterwards.AccelerationRatio = 0.2;
					switchAtterwards.DecelerationRatio = 0.8;
					Storyboard.SetTargetProperty(switchAtterwards, new PropertyPath("Visibility"));
					storyboard.Children.Add(switchAtterwards);

					grid_window_mask.BeginStoryboard(storyboard);
				}
			}
		}
		/// <summary>
		/// Shows or hides the dialog and disconnect masks together with the window mask, and turns
		/// the illustration off while masked. Each call sets the state outright; there is no
		/// nesting count.
		/// </summary>
		public void SetDialogMask(bool enableMask) {
			grid_disconnect_msg_mask.Visibility = (enableMask) ? Visibility.Visible : Visibility.Collapsed;
			grid_dialog_mask.Visibility = (enableMask) ? Visibility.Visible : Visibility.Collapsed;
			SetWindowMask(enableMask);
			illustSB.Enable_Illust(!enableMask);
		}
		/// <summary>
		/// Records the device-list state and ties the window mask to it, acting only when the state
		/// changes.
		/// </summary>
		private void DisplayDeviceList(bool listDisplay) {
			if(display_device_list != listDisplay) {
				display_device_list = listDisplay;
				SetWindowMask(listDisplay);
			}
		}

		/// <summary>
		/// Alt (Key.System), the context-menu key and IME-processed keys are swallowed, so the menu
		/// and IME do not react inside the window; Escape closes the device list.
		/// </summary>
		private void Window_PreviewKeyDown(object sender, KeyEventArgs e) {
			if(e.Key == Key.System || e.Key == Key.Apps || e.Key == Key.ImeProcessed) {
				e.Handled = true;
			} else if(e.Key == Key.Escape) {
				if(display_device_list) {
					this.DisplayDeviceList(false);
				}
			}
		}
		private void Window_PreviewKeyUp(object sender, KeyEventArgs e) {
			if(e.Key == Key.System || e.Key == Key.Apps || e.Key == Key.ImeProcessed) {
				e.Handled = true;
			}
		}

		// Obrarixのデバイスリストを最新の状態に更新する。
		// AppParam.Deviceに接続されたデバイスの情報を設定する。
		// 現在は、接続されたデバイスが無くなったら切断したことにしている。
		private void UpdateDevicePathList() {
			// 新しく検索したリストを取得する
			List<KeyboardEnumEntry> newList = keyEnum.GetDevicePathList();
			// 起動時に渡されたダミーデバイスは Windows が列挙しないので、ここで一覧に加える
			string startDevice = Environment.GetCommandLineArgs().Skip(1).FirstOrDefault();
			// Only the first command-line argument is checked. The added entry is enabled, but it
			// reaches deviceList only once it carries a Profile.
			if(LibUtil.ContainsI(startDevice, ObrarixDevice.DUMMY_DEVICE_MARKER)) {
				newList.Add(new KeyboardEnumEntry() { isEnable = true, DevicePath = startDevice });
			}
			// The previous list is passed before it is replaced, so SyncDeviceList can compare old
			// and new entries.
			keyEnum.SyncDeviceList(ref newList, planeDeviceList);
			planeDeviceList = newList;

			// A fresh list each time keeps indexes used before the refresh from pointing into the
			// new list.
			deviceList = new List<KeyboardEnumEntry>();
			for(int index = 0; index<planeDeviceList.Count(); index++) {
				if(planeDeviceList[index].isEnable && 
					planeDeviceList[index].Profile!=null) {
					deviceList.Add(planeDeviceList[index]);
				}
			}
		}
		/// <summary>
		/// Recomputes the keyboard capability flags from the connected device: both are false
		/// unless the device is an R3 keyboard, which enables the key spacer. R3S and R3 series
		/// keyboards have one keymap page, so the shown surface is forced to A.
		/// </summary>
		private void Check_KeyboardFunction() {
			AppParam.keymapMultiPage			= false;
			AppParam.KeyboardKeySpacerSupport	= false;
			if((AppParam.Device as KeyboardEntryR3) != null) {
				KeyboardEntryR3 keyboardEntry = (AppParam.Device as KeyboardEntryR3);
				AppParam.KeyboardKeySpacerSupport = true;
				// R3S and R3 series keyboards have a single keymap page, so the display falls back
				// to the A surface.
				AppParam.keymapMultiPage		 = (keyboardEntry.KeyboardSeries == KeyboardEntryR3.R3_KeyboardSeries.R3S) || (keyboardEntry.KeyboardSeries == KeyboardEntryR3.R3_KeyboardSeries.R3) ? false : true;
				AppParam.keymapDispSurface		 = AppParam.keymapMultiPage ? AppParam.keymapDispSurface : AppParam.KeymapSurface.A_Surface;
			}
		}

		// R3デバイス検索ハンドラ
		private void KeyboardListChanged(bool autoDetect) {
			// 検索リストを更新する
			if(grid_firmware_update_panel.Children.Count == 0) { 
				// A selected path containing "dumy_dev_" turns off automatic list handling
				// entirely.
				if(!AppParam.SelectDevice.Contains("dumy_dev_")) { 
					// The old path and index are captured before the refresh: the index picks a
					// nearby device when the selected one disappears, and the path detects a
					// connection change.
					string beforeConnectPath = conectDevicePath;
					int beforeIndex = keyEnum.GetKeybpardListIndex(ref deviceList, AppParam.SelectDevice);
					UpdateDevicePathList();
					int keyboardIndex = keyEnum.GetKeybpardListIndex(ref deviceList, AppParam.SelectDevice);
					// Auto-detection with the selected device gone: with nothing connected, the
					// nearest slot is taken, e.g. beforeIndex 3 with 2 devices left gives min(1,
					// 3) = 1, and beforeIndex -1 gives 0. With a device connected, -1 disconnects
					// it.
					if(autoDetect && keyboardIndex == -1) {
						if(!AppParam.Device.IsEnable()) {
							int index = (deviceList.Count() == 0) ? -1 : Math.Max(0, Math.Min(deviceList.Count() - 1, beforeIndex));
							ConnectDevice(index);
						}else {
							ConnectDevice(-1);
						}
					} else {
						// Reconnects the selected device; ConnectDevice(entry) returns at once
						// when it is already connected, and -1 disconnects.
						ConnectDevice(keyboardIndex);
					}
					// A changed connection closes any open sub dialog. The dialog mask is lifted
					// unless the device list is still showing, and focus returns to the window.
					if(beforeConnectPath != conectDevicePath){
						if(this.CloseSubDialog != null) {
							CloseSubDialog(this, new EventArgs());
							if(!display_device_list) {
								SetDialogMask(false);
							}
							this.Focus();
						}
						// Going from a connected device to none schedules the lost-connection
						// message, and Disp_DiscnnectMessage ends by closing the window.
						if(beforeConnectPath != "" && conectDevicePath=="") {
							Reserve_DiscnnectMessage = true;
							illustSB.Change_DeviceStatus();
							Disp_DiscnnectMessage();
						}
					}

				}
			}
		}
		/// <summary>
		/// 指定日接続
		/// 失敗した場合自動的に切断される。接続切断が正しければ成功を返す。 
		/// </summary>
		/// <param name="index"></param>
		/// <returns></returns>
		private void ConnectDevice(int index) {
			// Translates a deviceList index into a connect. An out-of-range index, including -1,
			// counts as a cancel, and any final error disconnects the current device.
			LibParam.AppError err = LibParam.AppError.NoError;
			if(0 <= index && index < deviceList.Count()) {
				KeyboardEnumEntry entry = deviceList[index];
				// Selecting the device that is already connected does nothing.
				if(conectDevicePath != entry.DevicePath) {
					// Before switching away from a device that is still listed and has unsaved
					// edits, the user is asked to save. Declining discards the edits and the
					// switch continues; any other error, such as a lost connection, aborts the
					// switch and leaves state unchanged.
					if(AppParam.DeviceSettingsChanged) {
						if(conectDevicePath != "") {
							if(keyEnum.GetKeybpardListIndex(ref deviceList, conectDevicePath) != -1) {
								err = OnSaveTheDevice();
								if(err == LibParam.AppError.CanceldByUser) {
									SetDeviceSettingsChanged(false);
								}else if(err != LibParam.AppError.NoError) {
									return;
								}
							}
						}
					}
					err = this.ConnectDevice(entry);
				}
			}else {
				err = LibParam.AppError.CanceldByUser;
			}

			if(err != LibParam.AppError.NoError) {
				DisconnectDevice(true);
			}
		}

		/// <summary>
		/// Connects one enumerated entry. The device object is chosen by profile type, its profile
		/// file is loaded, and the device is opened under busyConnect; the old device is then
		/// replaced and parameters load in a background task. A null entry returns NotExistDevice,
		/// and the already-connected path returns NoError without work.
		/// </summary>
		private LibParam.AppError ConnectDevice(KeyboardEnumurator.KeyboardEnumEntry entry) {
			LibParam.AppError err = LibParam.AppError.NoError;
			IDeviceEntry device = null;
			bool succcess = false;
			if(entry == null) {
				err = LibParam.AppError.NotExistDevice;
			} else if(conectDevicePath == entry.DevicePath) {
				return err;
			}
			try{
				// デバイスインスタンスの作成
				if (err == LibParam.AppError.NoError) {
					if(entry.Profile is KeyboardProfile) {
						// A keyboard profile becomes an R3 or a plain keyboard object, chosen by
						// model number; a profile of neither type gives no device and
						// NotUnsatisfied.
						if(KeyboardEnumurator.isR3Device(entry.ModelNumber)) {
							device = new KeyboardEntryR3();
						} else {
							device = new KeyboardEntry();
						}
					} else if(entry.Profile is MouseProfile) {
						device = new MouseEntry();
					}
					if(device == null) {
						err = LibParam.AppError.NotUnsatisfied;
					}
				}
				if(err == LibParam.AppError.NoError) {
					err = device.LoadProfile(entry.Profile.ProfilePath);
				}
				// 接続

				if (err == LibParam.AppError.NoError) {
					// From here busyConnect stays raised until the dispatcher callback below
					// (success) or the finally block (failure) lowers it.
					busyConnect++;	// 通信中に他の接続を阻止する
					controlPanel.Set_SkipSubThreadTask(true);
					err = device.Open(entry.DevicePath);
					if(err == LibParam.AppError.NoError) {
						KeyboardEntryR3 keyboardEntry = (device as KeyboardEntryR3);
						if(keyboardEntry != null) {
							// A keyboard whose firmware supports only detection is marked as an
							// error and rejected. SetConnectedDeviceError re-runs
							// KeyboardListChanged, so another device may be connected from inside
							// this call.
							if(keyboardEntry.FirmwareSupport_findDeviceOnly) {
								SetConnectedDeviceError(entry.DevicePath);
								err = LibParam.AppError.NotUnsatisfied;
							}
						}
					}
					else if(err == LibParam.AppError.AbortFirmwareUpdate) {
						// conectDevicePath = ""はしたくないでしょ
						err = LibParam.AppError.NoError;
						var timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(1) };
						timer.Tick += (s, args) => {
							timer.Stop();
							this.Masked_MessageBox(this, Properties.Resources.MsgTheLastFirmwareUpdateHasFailed, DialogMessageBox.ResultType.Yes);
						};
						timer.Start();
					}
					else if(err != LibParam.AppError.NoError){
						SetConnectedDeviceError(entry.DevicePath);
					}
				}
				if(err == LibParam.AppError.NoError) {
					// デバイス特有パラメータ取得
					Mouse.OverrideCursor = Cursors.Wait;
					grid_clear_mask.Visibility = Visibility.Visible;

					// Closes the previous device and clears conectDevicePath before the new device
					// is installed. The disconnect masks it shows are collapsed again a few lines
					// below.
					this.DisconnectDevice(false);
					AppParam.KeyDrawMode = LibParam.KeyDrawFrom.DRAW_NONE;
					AppParam.AppCropMode = LibParam.CropMode.CROP_NONE;
					AppParam.AppKeyAnimation = LibParam.KeyAnimation.Animation_None;
					AppParam.Kyboard_ScanStroke = -1;
					device_view.ExecluteCallClear();
					AppParam.Device = device;
					// The enumerator is told the new AppParam.Device after the assignment.
					keyEnum.setCnnectedDevice(ref AppParam.Device);
					AppParam.SelectDevice = entry.DevicePath;
					conectDevicePath = entry.DevicePath;
					AppParam.DeviceDisconnectReason_PollingRateChanged = false;
					grid_disconnect_msg.Visibility = Visibility.Collapsed;
					grid_panel_mask.Visibility = Visibility.Collapsed;
					this.button_send.IsEnabled = false;
					this.button_reset.IsEnabled = false;
					this.device_view.Visibility = Visibility.Visible;
					// If the view cannot initialise, succcess stays false and the finally block
					// closes the device and undoes busyConnect.
					err = device_view.Init(AppParam.KeyboardTopPanel, AppParam.KeyboardPanelUserColor);
					if (err == LibParam.AppError.NoError) {
						succcess = true;
						this.SelectFunctionPanel(AppParam.FunctionTabSelect, AppParam.Device);
						SetWindowMask(display_device_list);
						Check_KeyboardFunction();
						illustSB.Change_DeviceStatus();
						this.ApplyWallPaper();
						device_view.BackMode(AppParam.KeyboardWallpaperSwitch?1:0);

						// デバイスにキーパラメータを送信する
						Task.Run(() => {
							string loadDevicePath = conectDevicePath;
							// err is the method's captured local; the dispatcher callback below
							// reads the value this task leaves in it.
							err = device.LoadDeviceParam();
							if (err != LibParam.AppError.NoError) {
								err = device.Close();
							}else {
								device.isStatusEnable = true;
								if(device is KeyboardEntryR3) {
									controlPanel.grid_battery_info.Update_BatteryInfo();
								}
							}
							if(device as KeyboardEntryR3 != null) {
								(device as KeyboardEntryR3).Adjust_Profile_ByDeviceType();
							}
							((App)Application.Current).Send_UserInfo();
							// UI updates must run on the dispatcher. Panels are rebuilt only when
							// the load succeeded, and after the panels' Loaded handlers, which a fast
							// load at start would otherwise overtake.
							Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => {
								// Success rebuilds panels and menus for the loaded device. A lost
								// connection disconnects; other errors disable that entry and
								// rescan.
								if (err == LibParam.AppError.NoError) {
									controlPanel.DecideControlPanel(out PanelsPos, out FunctionTabs);
									this.DecideMenuItem();
									Scroll_FunctionPanel(AppParam.FunctionTabSelect);
									this.InitControlPanel();
									SelectFunctionPanel(AppParam.FunctionTabSelect, AppParam.Device);
								}else if(err == LibParam.AppError.LostConnectionToDevice) {
									this.DisconnectDevice(true);
									// ちらつきを無くすため、マウスが動いてから警告メッセージを表示させる
									Thread.Sleep(1000);
								}else {
									SetConnectedDeviceError(loadDevicePath);
								}
								// These steps run for every outcome: the view is refreshed and the
								// wait cursor and clear mask are removed.
								device_view.Init(AppParam.KeyboardTopPanel, AppParam.KeyboardPanelUserColor);
								device_view.keyboard_illum.InvalidateVisual();
								grid_clear_mask.Visibility = Visibility.Collapsed;
								Mouse.OverrideCursor = null;
								KeyboardEntryR3 keyboardEntryR3 = (device as KeyboardEntryR3);
								if(keyboardEntryR3!=null) {
									if(keyboardEntryR3.KeyboardSeries == KeyboardEntryR3.R3_KeyboardSeries.R3S || keyboardEntryR3.KeyboardSeries == KeyboardEntryR3.R3_KeyboardSeries.R3) { 
										if(keyboardEntryR3.keyboardConnectType == KeyboardEntryR3.R3_KeyboardConnectType.Wired) {
											// Wiredの場合はプロテクトのみAPI０を投げて調査する。
											// Error=正常,4=プロテクトNG
											byte [] data;
											// Only wired R3S/R3 keyboards are probed, and err is
											// overwritten by this probe.
											err = keyboardEntryR3.R3_GetSupportedFunctionInfo(out data);
											if(err == LibParam.AppError.NoError) {
												// A clear bit 0 in the first byte of the
												// supported-function reply triggers the firmware
												// induction dialog. This check applies only to wired
												// R3S or R3 series keyboards.
												if((data[0] & 1) == 0) {
													Show_DialogFirmwareInduction();
												}
											}
										}
									}
								}
								// The release paired with the busyConnect++ before device.Open on
								// the success path.
								controlPanel.Set_SkipSubThreadTask(false);
								busyConnect--;	// 処理停止
							}));
						});
					}
				}
			}
			finally {
				// succcess false means the background task never started. The device is closed on
				// error, the wallpaper and cursor are reset, and the counter raised before Open is
				// lowered here.
				if(!succcess) {
					if(err != LibParam.AppError.NoError) {
						if (device != null) {
							device.Close();
						}
					}
					this.ApplyWallPaper();
					device_view.BackMode(AppParam.KeyboardWallpaperSwitch ? 1 :0);
					grid_clear_mask.Visibility = Visibility.Collapsed;
					Mouse.OverrideCursor = null;
					// スレッドが実行されていない場合は事前に進んでいるカウンタを戻す
					if (busyConnect != 0) {
						controlPanel.Set_SkipSubThreadTask(false);
						busyConnect--;	// 処理停止
					}
				}
			}
			return err;
		}
		/// <summary>
		/// Always leaves an unconnected device object in AppParam.Device, of the same kind as the
		/// one closed, and clears the unsaved flag. reflectUi also hides the keyboard view, closes
		/// the device list, resets scene selection and forces the window mask.
		/// </summary>
		private void DisconnectDevice(bool reflectUi) {
			conectDevicePath = "";
			if(AppParam.Device != null) {
				AppParam.Device.Close();
				if (AppParam.Device as MouseEntry != null) {
					AppParam.Device = new MouseEntry();
				} else if (AppParam.Device as KeyboardEntryR3 != null) {
					AppParam.Device = new KeyboardEntryR3();
				} else {
					AppParam.Device = new KeyboardEntry();
				}
				keyEnum.setCnnectedDevice(ref AppParam.Device);
				this.SetDeviceSettingsChanged(false);
				grid_disconnect_msg.Visibility = Visibility.Visible;
				grid_panel_mask.Visibility = Visibility.Visible;
				if(reflectUi) {
					device_view.Visibility = Visibility.Collapsed;
					device_view.ToolTip_DisplaySwitch(false);
					this.DisplayDeviceList(false);
					ctrlSceneSelect.Init();
					this.SetWindowMask(true);
					this.button_send.IsEnabled = false;
					this.button_reset.IsEnabled = false;
					UpdateDeviceSettingsChanged();
				}
			}
		}
		/// <summary>
		/// Dummy paths are skipped. Otherwise the entry is disabled in planeDeviceList, which the
		/// next UpdateDevicePathList passes to SyncDeviceList as the previous list.
		/// </summary>
		public void SetConnectedDeviceInvalid(string path) {
			if(!LibUtil.ContainsI(path, "dumy_dev_")) {
				int eventIndex = keyEnum.GetKeybpardListIndex(ref planeDeviceList, path);
				if(eventIndex != -1) {
					planeDeviceList[eventIndex].isEnable = false;
				}
			}
		}

		/// <summary>
		/// Disables the entry and rescans without auto-detection, so the connection follows
		/// AppParam.SelectDevice, or is dropped.
		/// </summary>
		public void SetConnectedDeviceError(string path) {
			SetConnectedDeviceInvalid(path);
			this.KeyboardListChanged(false);
		}

		/// <summary>
		/// Does nothing while no device is connected.
		/// </summary>
		public void SetConnectedDeviceError() {
			if(conectDevicePath != "") {
				SetConnectedDeviceError(conectDevicePath);
			}
		}

		/// <summary>
		/// 強制ファームウェアアップデート
		/// </summary>
		public void ExecFirmwareUpdate() {
			// The firmware dialog sits in grid_firmware_update_panel. While it is there,
			// Window_Closing refuses to close and KeyboardListChanged ignores list changes, and
			// sub-thread work stays paused until FirmwareUpdateEnd.
			SetDialogMask(false);
			this.controlPanel.Set_SkipSubThreadTask(true);
			DialogFirmwareUpdate dlg = new DialogFirmwareUpdate();
			dlg.FirmwareUpdateEnd += FirmwareUpdateEnd;
			dlg.MouseLeftButtonDown += new MouseButtonEventHandler(delegate (object sender, MouseButtonEventArgs e) {
				if(e.ButtonState != MouseButtonState.Pressed) {
					return;
				}
				Drag_AppWindow();
			});
			grid_firmware_update_panel.Children.Add(dlg);
			dlg.StartUpdate();
		}

		/// <summary>
		/// Removes the last firmware dialog and unhooks this handler. A successful update
		/// disconnects, rescans and reinitialises the panels; a failure marks the connected device
		/// as an error. Sub-thread work resumes in either case.
		/// </summary>
		private void FirmwareUpdateEnd(object fromSender, DialogFirmwareUpdate.TEventArgs<bool> fromE) {
			int count = grid_firmware_update_panel.Children.Count;
			if(count != 0) {
				DialogFirmwareUpdate dlg = grid_firmware_update_panel.Children[count - 1] as DialogFirmwareUpdate;
				if(dlg != null) {
					dlg.MouseLeftButtonDown += new MouseButtonEventHandler(delegate (object sender, MouseButtonEventArgs e) {
						if(e.ButtonState != MouseButtonState.Pressed) {
							return;
						}
						Drag_AppWindow();
					});
					dlg.FirmwareUpdateEnd -= FirmwareUpdateEnd;
					grid_firmware_update_panel.Children.Remove(dlg);
				}
				if(fromE.Result) {
					DisconnectDevice(false);
					KeyboardListChanged(false);
					InitControlPanel();
				}else {
					SetConnectedDeviceError();
				}
			}
			this.controlPanel.Set_SkipSubThreadTask(false);
		}
		/// <summary>
		/// Looks up the model number of the connected path, then counts entries in planeDeviceList,
		/// disabled ones included, with that model. Two entries of one model, the connected device
		/// among them, give true; an empty model gives false.
		/// </summary>
		public bool isExistSameDeviceType() {
			string modeleNo = "";
			for (int i = 0;i < planeDeviceList.Count(); i++) {
				if(planeDeviceList[i].DevicePath == conectDevicePath) {
					modeleNo = planeDeviceList[i].ModelNumber;
					break;
				}
			}
			int count = 0;
			if(modeleNo != null && modeleNo != "") { 
				for (int i = 0;i < planeDeviceList.Count(); i++) {
					if(planeDeviceList[i].ModelNumber == modeleNo) {
						count++;
					}
				}
			}
			return count >= 2;
		}
		protected void InitDeviceEnum(EventArgs e) {
			// The enumerator is told the placeholder device and builds the first list.
			// KeyboardListChanged is subscribed before the USB handler and polling start, so no
			// change is missed; then the saved selection, or else the first device, is connected.
			keyEnum = new KeyboardEnumurator(AppParam.APP_WORK_PATH, ".key", ".mou", true);
			if(keyEnum != null) {
				// 現在接続されているデバイスパスを教える
				keyEnum.setCnnectedDevice(ref AppParam.Device);
				// 現在接続可能なデバイスリストを更新する
				UpdateDevicePathList();
				// デバイスの追加削除をコールバックさせる、
				keyEnum.DeviceListChanged += KeyboardListChanged;
				keyEnum.InitUsbHandler(Application.Current, this);

				keyEnum.StartPolling();


				int index = keyEnum.GetKeybpardListIndex(ref deviceList, AppParam.SelectDevice);
				index = (index >= 0) ? index :
				(deviceList.Count() > 0) ? 0 : -1;
				ConnectDevice(index);
			} else {
				ConnectDevice(-1);
			}
			// With no devices, no ConnectDevice(entry) call reaches its wallpaper step, so the
			// wallpaper is applied here.
			if(deviceList.Count() == 0) {
				ApplyWallPaper();
			}
		}

		/// <summary>
		/// Asks, then writes the current settings into the device: R3 keyboards use
		/// R3_RegistSetting and mice CMD_RegistSetting. The message text is set only for R3
		/// keyboards, and fromFirmwareUpdate switches it to a Yes/No question. askingUserMessage
		/// blocks device switching while the prompt is open.
		/// </summary>
		public LibParam.AppError OnSaveTheDevice(bool fromFirmwareUpdate=false) {
			LibParam.AppError err = LibParam.AppError.NoError;
			string beginHid = AppParam.Device.hidPath;
			// 確認メッセージ、リモートワイヤレスの場合はデバイスがOFFの可能性があるためメッセージがかわる
			string messageStr = "";
			DialogMessageBox.ResultType resualType = DialogMessageBox.ResultType.OkCancel;
			if(AppParam.Device as KeyboardEntryR3 != null) {
				messageStr = fromFirmwareUpdate ? Properties.Resources.FwYouWantToSaveTheSettings : Properties.Resources.MainYouWantToSaveChanges;
				resualType = fromFirmwareUpdate ? DialogMessageBox.ResultType.YesNo : DialogMessageBox.ResultType.OkCancel;
			}
			this.SetDialogMask(true);
			askingUserMessage = true;
			if(AppUtil2.MessageBox(Application.Current.MainWindow, messageStr, resualType)) {
				Cursor oldCursor = Mouse.OverrideCursor;
				Mouse.OverrideCursor = Cursors.Wait;
				KeyboardEntryR3 r3device = AppParam.Device as KeyboardEntryR3;
				if(r3device != null) {
					err = r3device.R3_RegistSetting();
				}else {
					MouseEntry mouceDevice = (AppParam.Device as MouseEntry);
					if(mouceDevice != null) {
						err = mouceDevice.CMD_RegistSetting();
					}
				}
				// Success clears the unsaved flag. An R3 keyboard whose polling rate changed is
				// then dropped on purpose, and the polling-rate flag picks the message
				// Disp_DiscnnectMessage shows.
				if(err == LibParam.AppError.NoError) {
					this.SetDeviceSettingsChanged(false);
					((App)Application.Current).Send_UserInfo();
					KeyboardEntryR3 entryR3 = (AppParam.Device as KeyboardEntryR3);
					if(entryR3 != null) {
						if(entryR3.keyboard_isPollingRateChanged) {
							AppParam.DeviceDisconnectReason_PollingRateChanged = true;
							SetConnectedDeviceError();
						}
					}
				} else {
					SetConnectedDeviceError();
				}

				Mouse.OverrideCursor = oldCursor;
			}else {
				// A declined prompt reports LostConnectionToDevice if hidPath changed while the
				// box was open, otherwise CanceldByUser; ConnectDevice(int) continues only on the
				// latter.
				err = (beginHid != AppParam.Device.hidPath) ? LibParam.AppError.LostConnectionToDevice : LibParam.AppError.CanceldByUser;
			}
			askingUserMessage = false;
			SetDialogMask(false);
			return err;
		}
		/// <summary>
		/// The save and undo buttons are enabled exactly when there are unsaved device changes.
		/// </summary>
		private void UpdateDeviceSettingsChanged() {
			button_send.IsEnabled	= AppParam.DeviceSettingsChanged;
			button_reset.IsEnabled	= AppParam.DeviceSettingsChanged;
		}
		public void SetDeviceSettingsChanged(bool fChenge) {
			AppParam.DeviceSettingsChanged = fChenge;
			this.UpdateDeviceSettingsChanged();
		}


		/// <summary>
		/// Applies a tab selection: FUNCTION_SETTINGS maps to RGB, and nothing happens when the tab
		/// is already selected. The matching check box and arrow are shown, the tab's crop and draw
		/// modes are set, and the device view is redrawn.
		/// </summary>
		private void SelectMenu (LibParam.FunctionTab newFunctionTab){
			Dictionary<LibParam.FunctionTab, List<object>> buttons = new Dictionary<LibParam.FunctionTab, List<object>>(){
				{ LibParam.FunctionTab.FUNCTION_RGB,          new List<object>{CMenuRLF, MenuArrowRLF} },
				{ LibParam.FunctionTab.FUNCTION_APC,          new List<object>{CMenuApc, MenuArrowApc}},
				{ LibParam.FunctionTab.FUNCTION_KEYMAP,       new List<object>{CMenuMap, MenuArrowMap}},
				{ LibParam.FunctionTab.FUNCTION_ILLUMINATION, new List<object>{CMenuIlm, MenuArrowIlm}},
			};
			newFunctionTab = (newFunctionTab == LibParam.FunctionTab.FUNCTION_SETTINGS) ? LibParam.FunctionTab.FUNCTION_RGB : newFunctionTab;
			if(nowFunctionTabSelect != newFunctionTab) {
				var keyboardEntry = AppParam.Device as KeyboardEntryR3;
				nowFunctionTabSelect = newFunctionTab;
				foreach(var item in buttons) {
					bool newCheck = item.Key == newFunctionTab;
					((NKCheckBox)item.Value[0]).IsChecked = newCheck;
					((Image)item.Value[1]).Visibility = newCheck ? Visibility.Visible : Visibility.Collapsed;
				}
				if(newFunctionTab == LibParam.FunctionTab.FUNCTION_RGB) {
					AppParam.FunctionTabSelect = LibParam.FunctionTab.FUNCTION_RGB;
					AppParam.AppCropMode			= LibParam.CropMode.CROP_NONE;
					AppParam.KeyDrawMode			= LibParam.KeyDrawFrom.DRAW_COLOR;
				} else if(newFunctionTab == LibParam.FunctionTab.FUNCTION_APC) {
					AppParam.FunctionTabSelect		= LibParam.FunctionTab.FUNCTION_APC;
					AppParam.AppCropMode			= LibParam.CropMode.CROP_SENSOR;
					// The APC draw mode follows the keyboard's APC function; without an R3
					// keyboard nothing is drawn.
					AppParam.KeyDrawMode			= (keyboardEntry?.ApcFunction == LibParam.FunctionItem.Collective)			? LibParam.KeyDrawFrom.APC :
													 ((keyboardEntry?.ApcFunction == LibParam.FunctionItem.Separate1)	? LibParam.KeyDrawFrom.APC1 : 
													 ((keyboardEntry?.ApcFunction == LibParam.FunctionItem.Separate2)	? LibParam.KeyDrawFrom.APC2 :
													 ((keyboardEntry?.ApcFunction == LibParam.FunctionItem.Separate3)		? LibParam.KeyDrawFrom.APC3 :
													 ((keyboardEntry?.ApcFunction == LibParam.FunctionItem.Separate4)		? LibParam.KeyDrawFrom.APC4 :
													 LibParam.KeyDrawFrom.DRAW_NONE))));
				} else if(newFunctionTab == LibParam.FunctionTab.FUNCTION_KEYMAP) {
					AppParam.FunctionTabSelect		= LibParam.FunctionTab.FUNCTION_KEYMAP;
					AppParam.AppCropMode			= LibParam.CropMode.CROP_NONE;
					AppParam.KeyDrawMode			= LibParam.KeyDrawFrom.DRAW_TEXT;
					// The keymap tab always shows the Remap mode, and the view is rebuilt only
					// when the mode actually changes.
					if(AppParam.keymapDispMode != AppParam.KeymapMode.Remap) {
						AppParam.keymapDispMode = AppParam.KeymapMode.Remap;
						device_view.Init(AppParam.KeyboardTopPanel, AppParam.KeyboardPanelUserColor);
					}
				}else if(newFunctionTab == LibParam.FunctionTab.FUNCTION_ILLUMINATION) {
					AppParam.FunctionTabSelect		= LibParam.FunctionTab.FUNCTION_ILLUMINATION;
					AppParam.AppCropMode			= LibParam.CropMode.CROP_SENSOR;
					AppParam.KeyDrawMode			= LibParam.KeyDrawFrom.DRAW_ILLUMINATE;
				}
				device_view.Update_DispControl();
			}
		}
		/// <summary>
		/// Finds the panel position of nowFunctionTabSelect, which SelectMenu has just set to the
		/// requested tab, and falls back to 0 when it is not found.
		/// </summary>
		private int get_FunctionTabsIndex (LibParam.FunctionTab select) {
			int fIndex = -1;
			for (int i = 0; i < this.PanelsPos.Length; i++) {
				if(FunctionTabs[i] == nowFunctionTabSelect) {
					fIndex = i;
					break;
				}
			}
			if (fIndex == -1) {
				fIndex = 0;
			}
			return fIndex;
		}
		/// <summary>
		/// A null event means a call from code (Scroll_FunctionPanel); the panel then jumps without
		/// animation and nothing is marked handled.
		/// </summary>
		private void AppMenu_PreviewMouseDown(object sender, MouseButtonEventArgs e) {
			bool animation = (e != null);
			if(sender == CMenuRLF) {
				if(nowFunctionTabSelect != LibParam.FunctionTab.FUNCTION_RGB) {
					SelectMenu(LibParam.FunctionTab.FUNCTION_RGB);
					scrollControlPanell(this.get_FunctionTabsIndex( LibParam.FunctionTab.FUNCTION_RGB ), animation);
				}
			}else if(sender == CMenuApc) {
				if(nowFunctionTabSelect != LibParam.FunctionTab.FUNCTION_APC) {
					SelectMenu(LibParam.FunctionTab.FUNCTION_APC);
					scrollControlPanell(this.get_FunctionTabsIndex(LibParam.FunctionTab.FUNCTION_APC), animation);
				}
			}else if(sender == CMenuMap) {
				if(nowFunctionTabSelect != LibParam.FunctionTab.FUNCTION_KEYMAP) {
					SelectMenu(LibParam.FunctionTab.FUNCTION_KEYMAP);
					scrollControlPanell(this.get_FunctionTabsIndex(LibParam.FunctionTab.FUNCTION_KEYMAP), animation);
				}
			}else if(sender == CMenuIlm) {
				if(nowFunctionTabSelect != LibParam.FunctionTab.FUNCTION_ILLUMINATION) {
					SelectMenu(LibParam.FunctionTab.FUNCTION_ILLUMINATION);
					scrollControlPanell(this.get_FunctionTabsIndex(LibParam.FunctionTab.FUNCTION_ILLUMINATION), animation);
				}
			}
			if (e != null) {
				e.Handled = true;
			}
		}

		/// <summary>
		/// The settings check box is reset straight away so it works as a button. OK applies the
		/// language and theme, refreshes the user image, saves the profile and reapplies the
		/// wallpapers.
		/// </summary>
		private void SettingsMenu_Click(object sender, RoutedEventArgs e) {
			if(sender == this.CMenuSet) {
				this.CMenuSet.IsChecked = false;
				DialogSettings dlg = new DialogSettings();
				dlg._AppLanguage = AppParam.AppLanguage;
				dlg._Theme = AppParam.AppTheme;
				dlg.InitDialogItem();
				LibUtil.DialogLocate(this, dlg, false);
				dlg.Owner = this;
				// ダイアログを表示させる
				this.SetDialogMask(true);
				bool? returnVal = dlg.ShowDialog();
				this.SetDialogMask(false);

				if(returnVal == true) {
					AppParam.AppLanguage = dlg._AppLanguage;
					AppParam.AppTheme = dlg._Theme;
					Update_UserInfo();
					// 保存する
					ApplicationProfile profile = new ApplicationProfile();
					profile.Save();
					ApplyWallPaper();
				}
			}
		}
		/// <summary>
		/// Attached only when a panel's frame fades to 0. Once that fade ends, the frame is
		/// collapsed so it no longer covers the panel.
		/// </summary>
		private async void Story_Completed(object sender, EventArgs e) {
			AnimationClock animClock = sender as AnimationClock;
			if(animClock != null) {
				DoubleAnimation dblAnim = animClock.Timeline as DoubleAnimation;
				if(dblAnim != null) {
					Border target = (Border)Storyboard.GetTarget(dblAnim);
					if(target != null) {
						await Application.Current.Dispatcher.BeginInvoke(new Action(() => {
							target.Visibility = Visibility.Collapsed;
						}));
					}
				}
			}
		}
		/// <summary>
		/// Animates the scroll offset from iFrom to iDest over iSpan ms, then restyles each visible
		/// panel: a panel that fits in the window and belongs to the current tab fades to opacity 1
		/// with its frame fading out, while the others go to 0.9 with a 0.7 frame.
		/// </summary>
		private void doScroll(double iFrom, double iDest, double iSpan) {
			while(storyboardList.Count > 0) {
				storyboardList[0].Stop();
				storyboardList.RemoveAt(0);
			}
			// 表示パネルのスクロール
			DoubleAnimation myDoubleAnimation			= new DoubleAnimation();
			myDoubleAnimation.From						= iFrom;
			myDoubleAnimation.To						= iDest;
			myDoubleAnimation.Duration					= new Duration(new TimeSpan(0, 0, 0, 0, (int)iSpan));
			myDoubleAnimation.AccelerationRatio			= 0.1;
			myDoubleAnimation.DecelerationRatio			= 0.8;
			myDoubleAnimation.FillBehavior				= FillBehavior.HoldEnd;

			Storyboard myStoryboard			            = new Storyboard();
			Storyboard.SetTarget(myDoubleAnimation, scrollViewer);
			// The animation targets the attached property, whose change callback scrolls
			// horizontally.
			Storyboard.SetTargetProperty(myDoubleAnimation, new PropertyPath(ScrollAnimationBehavior.VerticalOffsetProperty));
			myStoryboard.Children.Add(myDoubleAnimation);
			myStoryboard.Begin();
			storyboardList.Add(myStoryboard);
			// 見た目の調整
			int index				= 0;
			// Panels are laid out from 2000 - iDest, each advancing by its width plus 20. Example:
			// iDest 2000 puts the first panel at 0.
			double nowPos			= -iDest + 2000;
			ControlPanel dr 		= this.controlPanel;
			IEnumerable<UserControl> fFun		= dr.panel.Children.OfType<UserControl>();
			int fFunCount						= fFun.Count();
			foreach(UserControl fPanel in dr.panel.Children.OfType<UserControl>()) {
				if(fPanel.Visibility == Visibility.Visible) {
					bool visible			= 0<=nowPos && nowPos+ (fPanel.Content as Grid).ActualWidth< this.ActualWidth;
					// The panel order is assumed fixed from the end: the last two are
					// illumination, then keymap, then APC at count-4, with everything before that
					// RGB. Example: 7 panels give RGB 0–2, APC 3, keymap 4, illumination 5–6.
					if(AppParam.FunctionTabSelect == LibParam.FunctionTab.FUNCTION_RGB)  { visible	= (index <= fFunCount - 5 ) ? visible : false; }
					if(AppParam.FunctionTabSelect == LibParam.FunctionTab.FUNCTION_APC)  { visible	= (index == fFunCount - 4 ) ? visible : false; }
					if(AppParam.FunctionTabSelect == LibParam.FunctionTab.FUNCTION_KEYMAP){ visible	= (index == fFunCount - 3 ) ? visible : false; }
					if(AppParam.FunctionTabSelect == LibParam.FunctionTab.FUNCTION_ILLUMINATION){ visible = (index == fFunCount - 2|| index == fFunCount-1) ? visible : false; }

					// OpacityのAnimation
					{
						var animation		= new DoubleAnimation();
						animation.From		= fPanel.Opacity;
						animation.To		= visible ? 1 : 0.9;
						if(animation.From != animation.To) {
							animation.Duration = new Duration(new TimeSpan(0, 0, 0, 0, (int)iSpan));
							animation.AccelerationRatio = 0.1;
							animation.DecelerationRatio = 0.8;

							var storyboard = new Storyboard();
							Storyboard.SetTarget(animation, fPanel);
							Storyboard.SetTargetProperty(animation, new PropertyPath(UIElement.OpacityProperty));
							storyboard.Children.Add		(animation);
							storyboard.Begin();
							storyboardList.Add(storyboard);
						}else {
							fPanel.Opacity = visible ? 1 : 0.9;
						}
					}
					{
						IEnumerable<Grid> childPanels = (fPanel.Content as Grid).Children.OfType<Grid>();
						if(childPanels.Count() > 0) {
							// The overlay frame is the last Border of the panel's first inner
							// Grid; it is handled only when that Grid has at least two Borders.
							IEnumerable<Border> panelChilds = childPanels.ElementAt(0).Children.OfType<Border>();
							if(panelChilds.Count() >= 2) {
								var fFrame = panelChilds.ElementAt(panelChilds.Count() - 1);
								if(fFrame != null ) {
									var animation = new DoubleAnimation();
									animation.From = fFrame.Opacity;
									animation.To = visible ? 0 : 0.7;
									if(animation.From != animation.To) {
										fFrame.Visibility = Visibility.Visible;
										animation.Duration = new Duration(new TimeSpan(0, 0, 0, 0, (int)iSpan));
										animation.AccelerationRatio = 0.1;
										animation.DecelerationRatio = 0.8;

										var storyboard = new Storyboard();
										Storyboard.SetTarget(animation, fFrame);
										Storyboard.SetTargetProperty(animation, new PropertyPath(UIElement.OpacityProperty));
										if(visible) {
											animation.Completed += new EventHandler(Story_Completed);
										}
										storyboard.Children.Add(animation);
										storyboard.Begin();
										storyboardList.Add(storyboard);
									}else {
										fFrame.Opacity = visible ? 0 : 0.7;
										fFrame.Visibility = visible ? Visibility.Collapsed : Visibility.Visible;
									}
								}
							}
						}
					}

					nowPos			+= (fPanel.Content as Grid).ActualWidth + 20;

				}
				index++;
			}

		}
		/// <summary>
		/// Target offset = 383 × PanelsPos[index] + 2000 − (ActualWidth − 1129) / 2. Example:
		/// position 2 in a 1329-wide window gives 766 + 2000 − 100 = 2666. An animated scroll lasts
		/// one millisecond per pixel of distance, capped at 500; otherwise it is instant.
		/// </summary>
		private void scrollControlPanell (int index, bool animation) {
			this.SelectedPanelIndex		= index;
			double dest					= 383 * (PanelsPos[index]);
			dest						+= 2000;
			dest						-= (this.ActualWidth - 1129)/2;
			double milleSec				= animation ? Math.Min(500,Math.Abs(dest - scrollViewer.HorizontalOffset)) + 0 : 0;
			this.doScroll(this.scrollViewer.HorizontalOffset, dest, milleSec);
			device_view.keyboard_illum.InvalidateVisual();

		}
		/// <summary>
		/// Only for a connected R3 keyboard. After confirmation, CMD_GeneralRequest(2) is sent and
		/// the parameters are reloaded; any failure closes the device. The control panel and view
		/// are rebuilt either way.
		/// </summary>
		private void button_undo_Click(object sender, RoutedEventArgs e) {
			KeyboardEntryR3 keyboard = AppParam.Device as KeyboardEntryR3;
			if(keyboard != null && keyboard.IsEnable()) {
				this.SetDialogMask(false);
				if(Masked_MessageBox(this, Properties.Resources.MainYouWantToDiscardChanges, DialogMessageBox.ResultType.OkCancel)) {
					Cursor oldCursor = Mouse.OverrideCursor;
					Mouse.OverrideCursor = Cursors.Wait;
					LibParam.AppError err= keyboard.CMD_GeneralRequest(2);
					if(err != LibParam.AppError.NoError) {
						// 切断された可能性
						keyboard.Close();
					}else { 
						SetDeviceSettingsChanged(false);
						if(keyboard.LoadDeviceParam() != LibParam.AppError.NoError) {
							// 切断された可能性
							keyboard.Close();
						}
						((App)Application.Current).Send_UserInfo();
					}
					this.InitControlPanel();
					device_view.Update_DispControl();

					Mouse.OverrideCursor = oldCursor;
				}
				this.SetDialogMask(false);
			}
		}
		/// <summary>
		/// Scales the built-in wallpaper to cover the window. Example: a 1600×900 window with a
		/// 1000×1000 image takes the first branch and gives a 1600×1600 tile.
		/// </summary>
		private void Update_CollboWallPaper() {
			if(collaboWallpaperCache != null && this.ActualWidth > 0 && this.ActualHeight > 0) {
				KeyboardEntryR3 keyboard = AppParam.Device as KeyboardEntryR3;
				if(keyboard != null) {
					if(KeyboardEnumurator.isCollaboWallpaperModel(keyboard.keyboardCaseColor)) {
						BitmapSource bitmap = collaboWallpaperCache;
						ImageBrush myImageBrush = new ImageBrush();
						myImageBrush.ImageSource = bitmap;
						myImageBrush.Stretch = Stretch.UniformToFill;
						myImageBrush.TileMode = System.Windows.Media.TileMode.Tile;
						myImageBrush.ViewportUnits = BrushMappingMode.Absolute;
						double changeW, changeH;
						if(this.ActualHeight * bitmap.Width < this.ActualWidth * bitmap.Height){
							// １枚あたりの大きさを少し変える
							changeW = this.ActualWidth;
							changeH = (this.ActualWidth * bitmap.Height) / bitmap.Width;
						}else{
							changeH = this.ActualHeight;
							changeW = (this.ActualHeight * bitmap.Width) / bitmap.Height;
						}
						myImageBrush.Viewport = new Rect(0,0, changeW, changeH);
						appWallpaper.Background = myImageBrush;
					}
				}
			}
		}

		/// <summary>
		/// A wallpaper file that exists is tiled at its pixel size, with optional blur. Otherwise,
		/// a keyboard whose case colour has a built-in wallpaper gets that image, cached and scaled
		/// to the window. The result is always NoError.
		/// </summary>
		public LibParam.AppError ApplyAppWallPaper(string imagePath, int imageBlur) {
			LibParam.AppError err = LibParam.AppError.NoError;
			// The cache is dropped on every call, so a change of case colour loads the matching
			// image.
			if(collaboWallpaperCache != null) {
				collaboWallpaperCache = null;
			}
			if (File.Exists(imagePath)) {
				BitmapImage bitmap;
				if (LibUtil.LoadImageFile(imagePath, out bitmap) == LibParam.AppError.NoError) {
					ImageBrush myImageBrush = new ImageBrush();
					myImageBrush.ImageSource = bitmap;
					myImageBrush.Stretch = Stretch.UniformToFill;
					myImageBrush.TileMode = System.Windows.Media.TileMode.Tile;
					myImageBrush.ViewportUnits = BrushMappingMode.Absolute;
					myImageBrush.Viewport = new Rect(0, 0, bitmap.PixelWidth, bitmap.PixelHeight);

					appWallpaper.Background = myImageBrush;
					if(imageBlur == 0) {
						appWallpaper.Effect = null;
					} else {
						BlurEffect blurEffect = new BlurEffect();
						// Blur is clamped to 0..100; example: 150 gives radius 100 and -5 gives 0.
						blurEffect.Radius = Math.Max(0,Math.Min(imageBlur,100))*100 / 100;
						blurEffect.KernelType = KernelType.Gaussian;
						appWallpaper.Effect = blurEffect;
					}
				}
			}else {
				appWallpaper.Background = null;
				appWallpaper.Effect = null;
				KeyboardEntryR3 keyboard = AppParam.Device as KeyboardEntryR3;
				if(keyboard != null) {
					if(KeyboardEnumurator.isCollaboWallpaperModel(keyboard.keyboardCaseColor)) {
						if(collaboWallpaperCache == null) {
							string wallpaperName = "";
							if(keyboard.keyboardCaseColor == KeyboardEntryR3.ColorsRF.CollaboCM) {
								wallpaperName = "Background_X1UCM1";
							} else if(keyboard.keyboardCaseColor == KeyboardEntryR3.ColorsRF.CollaboCSB) {
								wallpaperName = "Background_X1USx1";
							} else if(keyboard.keyboardCaseColor == KeyboardEntryR3.ColorsRF.CollaboCLD) {
								wallpaperName = "Background_X1UxL1";
							} else if(keyboard.keyboardCaseColor == KeyboardEntryR3.ColorsRF.CollaboCNT) {
								wallpaperName = "Background_X1PCNT";
							}else if(keyboard.keyboardCaseColor == KeyboardEntryR3.ColorsRF.CollaboGMCCNU) {
								wallpaperName = "Background_X1PGMCCNU";
							} else if(keyboard.keyboardCaseColor == KeyboardEntryR3.ColorsRF.CollaboGMCCSZ) {
								wallpaperName = "Background_X1PGMCCSZ";
							} else if(keyboard.keyboardCaseColor == KeyboardEntryR3.ColorsRF.CollaboGMZGHS) {
								wallpaperName = "Background_X1PGMZGHS";
							}else if(keyboard.keyboardCaseColor == KeyboardEntryR3.ColorsRF.CollaboGMZGZG) {
								wallpaperName = "Background_X1PGMZGZG";
							}
							collaboWallpaperCache = new BitmapImage(new Uri("pack://application:,,,/OBRARIX Software;component/Resource/collabo/" + wallpaperName+".png" ));
						}
						Update_CollboWallPaper();
					}
				}
			}
			return err;
		}
		/// <summary>
		/// Crops the image from its top-left corner to the aspect of the R3 case frame, or of the
		/// image itself for other devices, so no crop is made. Example: a 1000×1000 image and a
		/// 400×100 frame give a 1000×250 crop. Load failures and exceptions return FileIsBroken
		/// with a null bitmap.
		/// </summary>
		public LibParam.AppError Load_WallpaperImage(string imagePath, out BitmapSource bitmap) {
			LibParam.AppError err = LibParam.AppError.NoError;
			bitmap = null;
			try {
				BitmapImage image;
				err = LibUtil.LoadImageFile(imagePath,out image);
				if (err == LibParam.AppError.NoError) {
					int changeW = 0, changeH = 0;
					double imageW = 0, imageH = 0;
					KeyboardEntryR3 keyboard = (AppParam.Device as KeyboardEntryR3);
					if(keyboard != null) {
						imageW = keyboard.CaseFrame.Width;
						imageH = keyboard.CaseFrame.Height;
					}else {
						imageW = image.PixelWidth;
						imageH = image.PixelHeight;
					}
					if(image.PixelWidth * imageH < (image.PixelHeight * imageW)) {
						// １枚あたりの大きさを少し変える
						changeW = image.PixelWidth;
						changeH = (int)Math.Max(1,(image.PixelWidth * imageH) / imageW);
					} else {
						changeH = image.PixelHeight;
						changeW = (int)Math.Max(1, (image.PixelHeight * imageW) / imageH);
					}
					if(image.PixelWidth != changeW || image.PixelHeight != changeH) {
						Int32Rect size = new Int32Rect(0, 0, changeW, changeH);
						bitmap = new CroppedBitmap(image, size);
						if(bitmap == null) {
							err = LibParam.AppError.FileIsBroken;
						}
					}else {
						bitmap = image;
					}
				}
			} catch {
				bitmap = null;
				err = LibParam.AppError.FileIsBroken;
			}
			return err;
		}

		/// <summary>
		/// Stretches one axis so the bitmap takes the w:h aspect, using DIP sizes. Example:
		/// 1000×250 toward 400×200 gives 1000×500, a vertical scale of 2. The transform is applied
		/// only when a side changes by at least 1 and both new sides are at least 2.
		/// </summary>
		public LibParam.AppError Change_ImageAspect(ref BitmapSource bitmap, double w, double h) {
			LibParam.AppError err = LibParam.AppError.NoError;
			double changeW = bitmap.Width;
			double changeH = bitmap.Height;
			if(bitmap.Width * h < bitmap.Height * w) {
				// 画像の高さ幅に合わせる
				changeH = bitmap.Height;
				changeW = (bitmap.Height * w) / h;
			} else {
				changeW = bitmap.Width;
				changeH = (bitmap.Width * h) / w;
			}
			if(Math.Abs(changeW - bitmap.Width) >= 1 || Math.Abs(changeH - bitmap.Height) >= 1) {
				// 等倍に潰れていたら変形しない
				if(bitmap.Width * changeW / bitmap.Width >= 2 && bitmap.Height * changeH / bitmap.Height >= 2) {
					bitmap = new TransformedBitmap(bitmap, new ScaleTransform(changeW / bitmap.Width, changeH / bitmap.Height));
				}
			}
			return err;
		}

		/// <summary>
		/// Only an R3 keyboard that supports a custom top panel, with an existing image file, gets
		/// a keyboard wallpaper; otherwise the image and blur are cleared. The aspect fix runs only
		/// when bkPanel has a source.
		/// </summary>
		public LibParam.AppError ApplyKeyboardWallPaper(string imagePath, int imageBlur) {
			LibParam.AppError err = LibParam.AppError.NoError;
			KeyboardEntryR3 keyboard = AppParam.Device as KeyboardEntryR3;
			if(keyboard == null || !keyboard.keyboardSupport_TopPanelCustom || !File.Exists(imagePath) ){
				device_view.bkImage.Source = null;
				device_view.bkImage.Effect = null;
				return err;
			}
			BitmapSource bitmap;
			if(Load_WallpaperImage( imagePath, out bitmap) == LibParam.AppError.NoError) {
				if(device_view.bkPanel.Source != null) {
					Change_ImageAspect(ref bitmap, device_view.bkImage.Width, device_view.bkImage.Height);
				}
				device_view.bkImage.Source = bitmap;
				if(imageBlur == 0) {
					device_view.bkImage.Effect = null;
				} else {
					BlurEffect blurEffect = new BlurEffect();
					blurEffect.Radius = Math.Max(0, Math.Min(imageBlur, 100)) * 100 / 100;
					blurEffect.KernelType = KernelType.Gaussian;
					device_view.bkImage.Effect = blurEffect;
				}
			}
			return err;
		}

		/// <summary>
		/// Both wallpapers are read from fixed file names under the user's roaming AppData work
		/// folder. Their results are ignored, so this always returns NoError.
		/// </summary>
		public LibParam.AppError ApplyWallPaper() {
			LibParam.AppError err = LibParam.AppError.NoError;
			string imagePath = LibUtil.PathAddBackslash(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
			imagePath += AppParam.APP_WORK_PATH;
			imagePath += AppParam.APP_WALLPAPER_FILE;
			ApplyAppWallPaper(imagePath, AppParam.AppWallpaperBlur);

			string imagePathKey = LibUtil.PathAddBackslash(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
			imagePathKey += AppParam.APP_WORK_PATH;
			imagePathKey += AppParam.KEY_WALLPAPER_FILE;
			ApplyKeyboardWallPaper(imagePathKey, AppParam.KeyboardWallpaperBlur);
			return err;
		}

		/// <summary>
		/// Menu items are matched by header text against the localized resource strings, so a
		/// header must equal its resource exactly. Each dialog is modal and masked, and the support
		/// link opens through the shell.
		/// </summary>
		private void MenuItem_Click(object sender, RoutedEventArgs e) {
			string selectMenu = ((MenuItem)sender).Header.ToString();
			if (selectMenu == Properties.Resources.MainProfileManager) {
				DialogProfileManager dlg = new DialogProfileManager();
				LibUtil.DialogLocate(this, dlg, false);
				dlg.Owner = this;
				// ダイアログを表示させる
				this.SetDialogMask(true);
				dlg.ShowDialog();
				this.SetDialogMask(false);
			}else if(selectMenu == Properties.Resources.MainResetSettings) {
				DialogDeviceReset dlg = new DialogDeviceReset();
				LibUtil.DialogLocate(this, dlg, false);
				dlg.Owner = this;
				// ダイアログを表示させる
				this.SetDialogMask(true);
				dlg.ShowDialog();
				this.SetDialogMask(false);
			}else if(selectMenu== Properties.Resources.MenuKeySpacer) {
				DialogAccessory dlg = new DialogAccessory();
				LibUtil.DialogLocate(this, dlg, false);
				dlg.Owner = this;
				// ダイアログを表示させる
				this.SetDialogMask(true);
				dlg.ShowDialog();
				this.SetDialogMask(false);
			} else if(selectMenu == Properties.Resources.MenuPrint) {
				DialogPrint dlg = new DialogPrint();
				LibUtil.DialogLocate(this, dlg, false);
				dlg.Owner = this;
				// ダイアログを表示させる
				this.SetDialogMask(true);
				dlg.ShowDialog();
				this.SetDialogMask(false);
			}else if(selectMenu == Properties.Resources.MainMenuOpenSupportPage) {
				System.Diagnostics.Process.Start(Properties.Resources.MainMenuOpenSupportPageLink);
			}
		}

		/// <summary>
		/// editText is replaced only when the dialog returns true; cancelling leaves it untouched
		/// and returns CanceldByUser.
		/// </summary>
		public LibParam.AppError ExecDialogEditText(string editTitle, LibParam.CustomLimitEditMode editMode, ref string editText) {
			DialogEditText dlg = new DialogEditText();
			LibUtil.DialogLocate(this, dlg, false);
			dlg.DialogTitle = editTitle;
			dlg.EditText = editText;
			dlg.editMode = editMode;
			dlg.Owner = this;
			// ダイアログを表示させる
			this.SetDialogMask(true);
			bool? returnVal = dlg.ShowDialog();
			this.SetDialogMask(false);
			LibParam.AppError result = (returnVal == true) ? LibParam.AppError.NoError : LibParam.AppError.CanceldByUser;
			if(result == LibParam.AppError.NoError) {
				editText = dlg.EditText;
			}
			return result;
		}

		/// <summary>
		/// Steps to the neighbouring panel and wraps at both ends. Example: with 4 panels, left
		/// from 0 gives 3. If the neighbour is APC on a keyboard without APC, one more step is
		/// taken in the same direction.
		/// </summary>
		private void button_scroll_Click(object sender, RoutedEventArgs e) {
			int index = 0;
			if(sender == scrollLeft) {
				index = (this.SelectedPanelIndex == 0) ? this.PanelsPos.Length - 1 : this.SelectedPanelIndex - 1;
			} else if(sender == scrollRight) {
				index = (this.SelectedPanelIndex < (this.PanelsPos.Length - 1)) ? this.SelectedPanelIndex + 1 : 0;
			}
			LibParam.FunctionTab newFunction = FunctionTabs[index];
			if(newFunction == LibParam.FunctionTab.FUNCTION_APC && !IsKeyboardApcSupport()) {
				if (sender == scrollLeft) {
					index = (index == 0) ? this.PanelsPos.Length - 1 : index - 1;
				} else if (sender == scrollRight) {
					index = (index < (this.PanelsPos.Length - 1)) ? index + 1 : 0;
				}
				newFunction = FunctionTabs[index];
			}
			SelectMenu(newFunction);
			scrollControlPanell(index, true);
		}

		public void Disp_PreviewDialog() {
			DialogPreview dlg = new DialogPreview();
			LibUtil.DialogLocate(this, dlg, false);
			dlg.Owner = this;
			// ダイアログを表示させる
			this.SetDialogMask(true);
			dlg.ShowDialog();
			this.SetDialogMask(false);
		}

		/// <summary>
		/// The scroll target depends on ActualWidth, so the selected panel is re-centred instantly
		/// after a resize, and the built-in wallpaper is rescaled.
		/// </summary>
		private void Window_SizeChanged(object sender, SizeChangedEventArgs e) {
			// ウインドウをリサイズした場合にパネルばスライドがリセットされる問題を防止する
			if(SelectedPanelIndex != -1) {
				this.scrollControlPanell(this.SelectedPanelIndex, false);
			}
			Update_CollboWallPaper();
		}

		/// <summary>
		/// A disconnect message deferred while the window was minimized is shown once it is
		/// restored, and the maximize icon follows the new state.
		/// </summary>
		private void Window_StateChanged(object sender, EventArgs e) {
			if(WindowState != WindowState.Minimized) {
				if(Reserve_DiscnnectMessage) {
					Disp_DiscnnectMessage();
				}
				// 内部的に最大化する事になってる場合は、
				// ボタンのアイコンを元のサイズに戻す物に切り替える。
				string theme = AppParam.AppTheme.ToString();
				if(WindowState == WindowState.Normal) {
					theme += @"\icon-minimize-maximize@2x.png";
				} else {
					theme += @"\icon-minimize@2x.png";
				}
				BitmapImage bitImage = new BitmapImage(new Uri("pack://application:,,,/OBRARIX Software;component/Resource/" + theme, UriKind.Absolute));
				button_max.Content = new Image() { Source = bitImage, Stretch = Stretch.UniformToFill };
			}
		}
		/// <summary>
		/// Device enumeration stops at once, even while minimized. The message and Close run only
		/// when the window is not minimized; otherwise Reserve_DiscnnectMessage stays set for
		/// Window_StateChanged. The polling-rate flag picks the text and is cleared.
		/// </summary>
		private void Disp_DiscnnectMessage() {
			text_disconnect_msg.Visibility = System.Windows.Visibility.Collapsed;
			controlPanel.Set_SkipSubThreadTask(true);
			// デバイスの検索を無効化
			if(keyEnum != null) {
				keyEnum.DeviceListChanged -= KeyboardListChanged;
				keyEnum.EndPolling();
			}
			if(WindowState != WindowState.Minimized) {
				Reserve_DiscnnectMessage = false;
				Mouse.OverrideCursor = Cursors.Arrow;
				string messageStr = Properties.Resources.MsgLostConnectionToDevice;
				if(AppParam.DeviceDisconnectReason_PollingRateChanged) {
					messageStr = Properties.Resources.MsgPollingRateChanged;
					AppParam.DeviceDisconnectReason_PollingRateChanged = false;
				}
				Masked_MessageBox(this, messageStr, DialogMessageBox.ResultType.Ok);
				Close();
			}
		}

		/// <summary>
		/// Calls Pause_SpeechBallon(false) on open and true on close. Profile and reset need a
		/// connected device, the key spacer also needs spacer support, and print needs an R3
		/// top-panel custom keyboard; accessory is enabled when spacer or print is.
		/// </summary>
		private void settings_menu_SubmenuOpened(object sender, RoutedEventArgs e) {
			KeyboardEntryR3 keyboard = AppParam.Device as KeyboardEntryR3;
			illustSB.Pause_SpeechBallon(false);
			settings_menu_profile.IsEnabled = (conectDevicePath != "") ? true : false;
			settings_menu_key_spacer.IsEnabled = (conectDevicePath != "") ? AppParam.KeyboardKeySpacerSupport : false;
			settings_menu_print.IsEnabled = (conectDevicePath != "") ? ((keyboard != null) ? keyboard.keyboardSupport_TopPanelCustom : false) : false;
			settings_menu_reset.IsEnabled = (conectDevicePath != "") ? true : false;
			settings_menu_accessory.IsEnabled = (settings_menu_key_spacer.IsEnabled || settings_menu_print.IsEnabled) ? !false:false;
		}
		private void settings_menu_SubmenuClosed(object sender, RoutedEventArgs e) {
			illustSB.Pause_SpeechBallon(true);
		}
		/// <summary>
		/// The user image comes from a file under the roaming AppData work folder when it loads,
		/// otherwise from the theme's default picture.
		/// </summary>
		public void Update_UserInfo() {
			labelUserName.Text = AppParam.UserName;
			labelUserName.ToolTip = (AppParam.UserName != "") ? AppParam.UserName : null;

			ImageBrush userImageBrush = new ImageBrush();
			string userImagePath = LibUtil.PathAddBackslash(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
			userImagePath += AppParam.APP_WORK_PATH;
			userImagePath += AppParam.USER_IMAGE_FILE;
			BitmapImage bitmap;
			if (File.Exists(userImagePath) && LibUtil.LoadImageFile(userImagePath, out bitmap) == LibParam.AppError.NoError) {
				userImageBrush.ImageSource = bitmap;
			}else{
				string imageName = AppParam.AppTheme == LibParam.AppTheme.Dark ? "Dark/user-photo-copy@2x.png" : "Light/user-photo-copy@2x.png";
				userImageBrush.ImageSource = new BitmapImage(new Uri("pack://application:,,,/OBRARIX Software;component/Resource/"+imageName, UriKind.Absolute));
			}
			userImageBrush.Stretch = Stretch.UniformToFill;
			userImage.Background = userImageBrush;
		}

		/// <summary>
		/// A double click toggles maximize; a single press drags.
		/// </summary>
		private void grid_title_bar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
			if(e.ClickCount == 2) {
				if(WindowState == WindowState.Normal) {
					WindowState = WindowState.Maximized;
				}else {
					WindowState = WindowState.Normal;
				}
			}else if(e.ButtonState == MouseButtonState.Pressed) {
				Drag_AppWindow();
			}
		}
		/// <summary>
		/// nowFunctionTabSelect is reset to NONE so the guards in AppMenu_PreviewMouseDown and
		/// SelectMenu pass even for the current tab. A tab other than RGB, keymap or APC maps to
		/// the illumination button.
		/// </summary>
		private void Scroll_FunctionPanel(LibParam.FunctionTab selectTab) {
			nowFunctionTabSelect = LibParam.FunctionTab.FUNCTION_NONE;
			var menuButton = (selectTab == LibParam.FunctionTab.FUNCTION_RGB) ? CMenuRLF :
							 (selectTab == LibParam.FunctionTab.FUNCTION_KEYMAP) ? CMenuMap :
							 (selectTab == LibParam.FunctionTab.FUNCTION_APC) ? CMenuApc : CMenuIlm;
			AppMenu_PreviewMouseDown(menuButton, null);
		}

		/// <summary>
		/// Defaults to true, so the APC menu stays available with no device or a non-R3 device;
		/// only a connected R3 keyboard can report that APC is unsupported.
		/// </summary>
		private bool IsKeyboardApcSupport() {
			bool result = true;
			KeyboardEntryR3 keyboardEntry = AppParam.Device as KeyboardEntryR3;
			if(keyboardEntry != null) {
				if(conectDevicePath != null && conectDevicePath != "") {
					result = keyboardEntry.keyboardSupport_ApcMode;
				}
			}
			return result;
		}
		/// <summary>
		/// True only for a connected R3 keyboard of the X1 series.
		/// </summary>
		private bool IsKeyboardIllumiSupport() {
			bool result = false;
			KeyboardEntryR3 keyboardEntry = AppParam.Device as KeyboardEntryR3;
			if(keyboardEntry != null) {
				if(conectDevicePath != null && conectDevicePath != "") {
					result = keyboardEntry.KeyboardSeries == KeyboardEntryR3.R3_KeyboardSeries.X1;
				}
			}
			return result;
		}

		/// <summary>
		/// Disables APC and moves the selection off it when unsupported, and collapses the
		/// illumination row (star height 0) for non-X1 keyboards. A selection not found in
		/// FunctionTabs falls back to RGB.
		/// </summary>
		private void DecideMenuItem() {
			this.CMenuApc.IsEnabled = IsKeyboardApcSupport();
			if(IsKeyboardApcSupport() == false && AppParam.FunctionTabSelect == LibParam.FunctionTab.FUNCTION_APC) {
				AppParam.FunctionTabSelect = LibParam.FunctionTab.FUNCTION_RGB;
			}
			this.CMenuIlm.Visibility = IsKeyboardIllumiSupport() ? Visibility.Visible : Visibility.Collapsed;
			this.grid_MainMenu.RowDefinitions[3].Height = new GridLength(IsKeyboardIllumiSupport() ? 1 : 0, GridUnitType.Star);
			int index;
			for (index = 0; index < FunctionTabs.Length; index++) {
				if(FunctionTabs[index] == AppParam.FunctionTabSelect) {
					break;
				}
			}
			if(index == FunctionTabs.Length) {
				AppParam.FunctionTabSelect = LibParam.FunctionTab.FUNCTION_RGB;
			}
		}
		/// <summary>
		/// The dialog is owned by and masked on Application.Current.MainWindow rather than this
		/// instance.
		/// </summary>
		private void Show_DialogFirmwareInduction() {
			MainWindow mainWindow = (MainWindow)Application.Current.MainWindow;
			DialogFirmwareInduction dlg = new DialogFirmwareInduction();
			LibUtil.DialogLocate(mainWindow, dlg, false);
			dlg.Owner = mainWindow;
			// ダイアログを表示させる
			mainWindow.SetDialogMask(true);
			dlg.ShowDialog();
			mainWindow.SetDialogMask(false);
		}

		/// <summary>
		/// DragMove returns when the mouse button is released; Pause_SpeechBallon is called with
		/// false before and true after.
		/// </summary>
		private void Drag_AppWindow () {
			illustSB.Pause_SpeechBallon(false);
			this.DragMove();
			illustSB.Pause_SpeechBallon(true);
		}
		/// <summary>
		/// Wraps AppUtil2.MessageBox in the dialog mask and returns its result.
		/// </summary>
		public bool Masked_MessageBox(Window parent, string message, DialogMessageBox.ResultType resultType) { 
			SetDialogMask(true);
			bool returnVal = AppUtil2.MessageBox(parent, message, resultType);
			SetDialogMask(false);
			return returnVal;
		}

		/// <summary>
		/// Only GX1P keyboards apply scenes. The scene's APC, keymap and LED parts are read from
		/// the keyboard and passed to the matching panels; if reading fails, nothing is changed.
		/// </summary>
		public void Update_SceneParam(int inScene) {
			KeyboardEntryR3 keyboard = AppParam.Device as KeyboardEntryR3;
			if(keyboard != null) {
				if(keyboard.keyboardGx1Generation == KeyboardEntryR3.R3_KeyboardGx1Generation.GX1P) {
					KeyboardEntryR3.GX1_SceneParam param;
					if(keyboard.GX1_GetSceneParam(out param) == LibParam.AppError.NoError) {
						// inScene indexes the scene parameter array. Only GX1P keyboards apply
						// scenes.
						controlPanel.grid_apc.Apply_Senen(param.Param[inScene].SceneAPC);
						controlPanel.grid_keymap.Apply_Senen(param.Param[inScene].SceneKeymap);
						controlPanel.grid_illumination_light.Apply_Senen(param.Param[inScene].SceneLED);
					}
				}
			}
		}

		/// <summary>
		/// ScrollViewer.HorizontalOffset is read-only, so doScroll animates this attached double
		/// instead; its change callback scrolls the viewer horizontally, despite the property's
		/// name.
		/// </summary>
		public static class ScrollAnimationBehavior {
			private static void OnVerticalOffsetChanged (DependencyObject target, DependencyPropertyChangedEventArgs e) {
				ScrollViewer scrollviewer = target as ScrollViewer;
				if(scrollviewer != null) {
					scrollviewer.ScrollToHorizontalOffset((double)e.NewValue);
				}
			}

			public static DependencyProperty VerticalOffsetProperty = DependencyProperty.RegisterAttached(
				"VerticalOffset",
				typeof(double),
				typeof(ScrollAnimationBehavior),
				new UIPropertyMetadata(0.0, OnVerticalOffsetChanged));
		}
		/// <summary>
		/// Scene selection is reset before the control panel is rebuilt.
		/// </summary>
		public void InitControlPanel() {
			ctrlSceneSelect.Init();
			controlPanel.InitControlPanel();
		}
	}
}
