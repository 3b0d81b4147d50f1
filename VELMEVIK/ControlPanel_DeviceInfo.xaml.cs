/*
 * Shows and edits the connected keyboard's identity: hardware number, editable device name,
 * firmware version, and, for GX1P keyboards only, the polling rate. Init_PanelItem fills the
 * labels from the device and copies the name and a Bluetooth or USB icon into the main window
 * header. The buttons open modal dialogs while the main window is masked, to rename the device,
 * change the polling rate or pick a firmware file before starting an update.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using System.Diagnostics;

using SelviRen;

namespace VELMEVIK
{
    /// <summary>
    /// ControlPanel_DeviceInfo.xaml の相互作用ロジック
    /// </summary>
	public partial class ControlPanel_DeviceInfo : UserControl
	{
        private ControlPanel	controlPanel = null;			// 親のコントロールパネル
        //-------------------------------------------------
        public ControlPanel_DeviceInfo()
		{
			this.InitializeComponent();

			// The polling-rate row stays hidden until Init_PanelItem finds a GX1P keyboard.
			gridPollingRate.Visibility	= Visibility.Collapsed;
			txtPollingRate.Text			= "";
		}
        //-------------------------------------------------
        private void Panel_Initialized(object sender, EventArgs e)
        {
            // The labels start blank, so nothing shows until Init_PanelItem reads the device; the
            // firmware button gets its image for the current theme.
            HardNumber.Content	= "";
            DeviceName.Text		= "";
            DeviceName.ToolTip	= null;
            FirmwareVer.Content	= "";

            string theme		= (AppParam.AppTheme == LibParam.AppTheme.Dark) ? "Dark" : "Light";
            string uriString	= string.Format("pack://application:,,,/OBRARIX Software;component/Resource/{0}/invalid-name@2x.png", theme);
            firmwareUpdateButton.Content = new Image() {
				Source		= new BitmapImage(new Uri(uriString, UriKind.Absolute)), Stretch = Stretch.None
			};
        }
        //-------------------------------------------------
        private void Panel_Loaded(object sender, RoutedEventArgs e)
        {
            // Finds the owning panel by climbing exactly three levels: StackPanel, then Grid, then
            // the panel. The two casts throw if the layout differs, and the last step yields null
            // if the top element is not a ControlPanel.
            controlPanel = ((Grid)((StackPanel)this.Parent).Parent).Parent as ControlPanel;
        }
        //-------------------------------------------------
        private void Panel_Unloaded(object sender, RoutedEventArgs e)
        {
        }
		//-------------------------------------------------
		public  void	Init_PanelItem()
		{
			KeyboardEntryR3 keyboard		= AppParam.Device as KeyboardEntryR3;
			MainWindow mainWindow			= (MainWindow)Application.Current.MainWindow;

			string deviceNumber;
			keyboard.R3_GetInfo(KeyboardEntryR3.R3_FirmwareInfo.HardNumber, out deviceNumber, false);
			HardNumber.Content				= deviceNumber;

			string deviceName;
			keyboard.R3_GetInfo(KeyboardEntryR3.R3_FirmwareInfo.DeviceName, out deviceName, false);
			DeviceName.Text					= deviceName;
			// An empty name gets no tooltip rather than an empty one.
			DeviceName.ToolTip				= (deviceName == "") ? null : deviceName;

			if (mainWindow != null) {
				mainWindow.labelDeviceName.Text = deviceName;

				string theme				= (AppParam.AppTheme == LibParam.AppTheme.Dark) ? "Dark" : "Light";
				// The interface icon follows the connection: the Bluetooth icon when the HID path
				// is reported as BLE, the USB icon otherwise, taken from the folder for the
				// current theme.
				string fileName				= KeyboardEnumurator.isBleConnect(keyboard.hidPath) ? "icon-if-bt.png" : "icon-if-usb.png";

				mainWindow.imgDeviceIf.Source = new BitmapImage(new Uri(string.Format("pack://application:,,,/OBRARIX Software;component/Resource/{0}/{1}", theme, fileName), UriKind.Absolute));
			}

			FirmwareVer.Content = keyboard.FirmwareVersion;

			if (keyboard.keyboardGx1Generation == KeyboardEntryR3.R3_KeyboardGx1Generation.GX1P) {
				gridPollingRate.Visibility	= Visibility.Visible;
				Update_DispPollingRate();
			} else {
				gridPollingRate.Visibility	= Visibility.Collapsed;
			}
		}
        //-------------------------------------------------
        private void Edit_ButtonClick(object sender, RoutedEventArgs e)
        {
			KeyboardEntryR3 keyboard = AppParam.Device as KeyboardEntryR3;
            MainWindow mainWindow = (MainWindow)Application.Current.MainWindow;
            Button button = sender as Button;

            if (button != null) {
                // Both buttons share this handler and are told apart by their XAML names; any
                // other name does nothing.
                if (button.Name == "editDeviceName") {
					LibParam.CustomLimitEditMode limit = LibParam.CustomLimitEditMode.InvalidChars | LibParam.CustomLimitEditMode.EmptyString;
					string title = "";
					string text = "";

					if (mainWindow != null) {
						title		= VELMEVIK.Properties.Resources.DevnameRenameDevice;
						// With a main window present, the byte-width limit is added to the
						// limits set above.
						limit		|= LibParam.CustomLimitEditMode.ByteWidth;
						text		= DeviceName.Text;
						// Nothing changes unless the edit dialog returns NoError, so a cancelled
						// edit leaves the name alone. After a successful device write the settings
						// are flagged as changed and user info is sent; a failed write reports a
						// connection error instead.
						if (mainWindow.ExecDialogEditText(title, limit, ref text) == LibParam.AppError.NoError) {
							DeviceName.Text			= text;
							DeviceName.ToolTip		= (text == "") ? null : text;
							mainWindow.labelDeviceName.Text = text;

							LibParam.AppError result = keyboard.R3_SetInfo(KeyboardEntryR3.R3_FirmwareInfo.DeviceName, text);
							if (result != LibParam.AppError.NoError) {
								mainWindow.SetConnectedDeviceError();
							}else {
								mainWindow.SetDeviceSettingsChanged(true);
								((App)Application.Current).Send_UserInfo();
							}
						}
					}
                } else if (button.Name == "btnPollingRate") {
                    DialogPollingRate dialog = new DialogPollingRate();
                    dialog.Owner	  = Window.GetWindow(this);
					LibUtil.DialogLocate(mainWindow, dialog, false);
					// The mask covers only the time the modal dialog is open, and the displayed
					// rate is read again afterwards whatever the dialog did.
					mainWindow.SetDialogMask(true);
                    dialog.ShowDialog();
					mainWindow.SetDialogMask(false);
					Update_DispPollingRate();
                }
            }
        }
        //-------------------------------------------------
        private void FirwareUpdate_ButtonClick(object sender, RoutedEventArgs e)
        {
            MainWindow mainWindow = (MainWindow)Application.Current.MainWindow;
            Debug.Assert(AppParam.Device is KeyboardEntryR3, "Bad application");

            // The mask set here is cleared on a failed save or a cancelled file dialog; on the OK
            // path it is still set when ExecFirmwareUpdate is called.
            if (((KeyboardEntryR3)AppParam.Device).IsEnable() && (mainWindow != null)) {
				mainWindow.SetDialogMask(true);
				/*
				 * Whether or not to save there is no effect on firmware update.
				 * Forces a save by up to [YES]. Not saved if you click [NO].
				 */
				if (AppParam.DeviceSettingsChanged == true) {
					LibParam.AppError result = mainWindow.OnSaveTheDevice(true);
					// CanceldByUser counts as success, so declining the save still lets the update
					// go on; any other error aborts.
					if (!((result == LibParam.AppError.NoError) || (result == LibParam.AppError.CanceldByUser))) {
						mainWindow.SetDialogMask(false);
						return;
					}
				}

                DialogFirmwareFileSelect dialog = new DialogFirmwareFileSelect();
                dialog.Owner = Window.GetWindow(this);
                // The dialog opens on the last chosen firmware path, and the new choice is stored
                // only when the dialog returns true.
                dialog.FilePath = AppParam.FirmwareFilePath;
				LibUtil.DialogLocate(mainWindow, dialog, false);
                if (dialog.ShowDialog() == true) {
                    AppParam.FirmwareFilePath = dialog.FilePath;
                    mainWindow.ExecFirmwareUpdate();
                } else {
					mainWindow.SetDialogMask(false);
				}
            }
        }
        //-------------------------------------------------
        private void Update_DispPollingRate()
        {
            bool valid = false;
			KeyboardEntryR3 keyboard		= AppParam.Device as KeyboardEntryR3;

			if ((keyboard != null) && keyboard.IsEnable() && (keyboard.KeyboardSeries == KeyboardEntryR3.R3_KeyboardSeries.X1) && (keyboard.keyboardGx1Generation == KeyboardEntryR3.R3_KeyboardGx1Generation.GX1P)) {
				int pollingRate;

				// A failed read or a negative rate leaves valid false, so the text is cleared; a
				// rate of 1000 shows as "1000 Hz".
				if ((keyboard.GX1_GetPollingRate(out pollingRate) == LibParam.AppError.NoError) && 0 <= pollingRate) {
                    valid	= true;
                    txtPollingRate.Text	= pollingRate.ToString() + " Hz";
                }
            }

            if (!valid)
                txtPollingRate.Text	= "";
        }
        //-------------------------------------------------
    }
}
