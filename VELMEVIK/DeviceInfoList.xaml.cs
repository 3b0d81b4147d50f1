/*
 * Builds the rows of a WPF device list and turns a row selection into an action. UpdateDeviceList
 * rebuilds _customers from enumerated devices, sorting each by model-number prefix into a row with
 * type text, connection type, icons and, for collaboration models, a banner and gradient.
 * Selecting a row either starts one of two executables beside this program with the device path as
 * argument, or, for find-only rows, starts the firmware update through FirwareUpdate_ButtonClick
 * and the main window. AutoStart reads _customers by index, so it must follow UpdateDeviceList
 * over the same devices in the same order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using System.IO;

namespace VELMEVIK
{
	/// <summary>
	/// DeviceInfoList.xaml の相互作用ロジック
	/// </summary>
	public partial class DeviceInfoList : UserControl
	{
		/// <summary>
		/// Row models kept parallel to the last searchList and to CustomerListView.Items: entry i
		/// is the row for searchList[i].
		/// </summary>
		private List<Customer> _customers = new List<Customer>();

		public DeviceInfoList()
		{
			this.InitializeComponent();

			_customers.Clear();
		}

		/// <summary>
		/// True only for the four HYBRID_RGB_X1PGUNDAM* values; these rows use Dark icons and their
		/// own gradient and label colours.
		/// </summary>
		private bool isGundom(SelviRen.KeyboardEntryR3.ColorsRF col)
		{
			return (col == SelviRen.KeyboardEntryR3.ColorsRF.HYBRID_RGB_X1PGUNDAMCC ||
					col == SelviRen.KeyboardEntryR3.ColorsRF.HYBRID_RGB_X1PGUNDAMCQ ||
					col == SelviRen.KeyboardEntryR3.ColorsRF.HYBRID_RGB_X1PGUNDAMZG ||
					col == SelviRen.KeyboardEntryR3.ColorsRF.HYBRID_RGB_X1PGUNDAMMS
			);
		}

		/// <summary>
		/// Every branch below adds exactly one Customer, so _customers[i] after the branches is the
		/// row just built. An empty searchList leaves the view empty and shows DeviceListNon
		/// instead.
		/// </summary>
		public void UpdateDeviceList(ref List<CONNECT_DEVICE_LIST> searchList)
		{
			_customers.Clear();
			CustomerListView.Items.Clear();

			int searchCount = searchList.Count();

			if (searchCount > 0)
			{
				for (int i = 0; i < searchCount; i++)
				{
					string connectType = "";
					string deviceType = "";
					string modelNumber = searchList[i].ModelNumber;
					bool isBtDeviceConnect = SelviRen.KeyboardEnumurator.isBleConnect(searchList[i].DevicePath);
					// The interface icon folder follows the app theme except for isGundom models,
					// which always use Dark; e.g. Light theme over BLE gives
					// "Light/icon-if-bt.png".
					string imagePath = (isGundom(searchList[i].CollaboModel) ? SelviRen.LibParam.AppTheme.Dark.ToString() : AppParam.AppTheme.ToString()) + (isBtDeviceConnect ? "/icon-if-bt.png" : "/icon-if-usb.png");

					BitmapImage imageIF = imagePath == null ? null : new BitmapImage(new Uri("pack://application:,,,/OBRARIX CONNECT;component/Resource/" + imagePath, UriKind.Absolute));

					// IndexOf(...) == 0 is a starts-with test; models matching neither the X1 nor
					// the R3/R4/C1/T1 prefixes fall to the last branch.
					if (modelNumber.IndexOf("X1") == 0)
					{
						deviceType = modelNumber.IndexOf("X1P") == 0 ? "GX1 Plus KEYBOARD" : "GX1 KEYBOARD";

						// Only X1U and X1PC prefixes are wired; e.g. "X1PC…" gives "GX1 Plus
						// KEYBOARD", Wired, while other "X1P…" models are Hybrid.
						if (modelNumber.IndexOf("X1U") == 0 || modelNumber.IndexOf("X1PC") == 0)
						{
							connectType = "Wired";
						}
						else
						{
							connectType = "Hybrid";
						}

						imagePath = AppParam.AppTheme.ToString() + "/icon-dev-kb.png";

						BitmapImage imageKB = new BitmapImage(new Uri("pack://application:,,,/OBRARIX CONNECT;component/Resource/" + imagePath, UriKind.Absolute));

						_customers.Add(new Customer() {
							DeviceName = (searchList[i].isFindDeviceOnly ? "" : searchList[i].DeviceName),
							DeviceType = deviceType,
							ModelNumber = searchList[i].ModelNumber,
							HardNumber = searchList[i].HardNumber,
							Model_R2 = "",
							ConnectType = connectType,
							ConnectUSBPath = searchList[i].DevicePath,
							ImageKB = imageKB,
							ImageMouse = null,
							ImageIF = imageIF
						});

						// Collaboration styling exists only in this X1 branch: the row switches to
						// the collabo template, with a white normal stop and a theme-dependent
						// select stop unless overridden below.
						if (searchList[i].CollaboModel != SelviRen.KeyboardEntryR3.ColorsRF.UNSET)
						{
							Customer c = _customers[_customers.Count - 1];
							if (c != null)
							{
								c.VisibilityNormal = Visibility.Collapsed;
								c.VisibilityCollabo = Visibility.Visible;

								c.GradColorNormal1 = System.Windows.Media.Colors.White;

								c.GradColorSelect1 = (AppParam.AppTheme == SelviRen.LibParam.AppTheme.Dark) ?
									System.Windows.Media.Color.FromRgb(0xE8, 0xE8, 0xE8) :
									System.Windows.Media.Color.FromRgb(0xF9, 0xF9, 0xF9);

								string imageNameCollabo = "";

								// CollaboModel equals at most one of these members, so at most one
								// name is appended.
								imageNameCollabo += (searchList[i].CollaboModel == SelviRen.KeyboardEntryR3.ColorsRF.WIRED_TKL_COLLABORATION1) ? "Banner_X1UCU1" : "";
								imageNameCollabo += (searchList[i].CollaboModel == SelviRen.KeyboardEntryR3.ColorsRF.WIRED_TKL_COLLABORATION2) ? "Banner_X1UCM1" : "";
								imageNameCollabo += (searchList[i].CollaboModel == SelviRen.KeyboardEntryR3.ColorsRF.WIRED_TKL_COLLABORATION3) ? "Banner_X1UCSB" : "";
								imageNameCollabo += (searchList[i].CollaboModel == SelviRen.KeyboardEntryR3.ColorsRF.WIRED_TKL_COLLABORATION4) ? "Banner_X1UCLD" : "";
								imageNameCollabo += (searchList[i].CollaboModel == SelviRen.KeyboardEntryR3.ColorsRF.HYBRID_RGB_X1PCNT) ? "Banner_X1PCNT" : "";
								imageNameCollabo += (searchList[i].CollaboModel == SelviRen.KeyboardEntryR3.ColorsRF.HYBRID_RGB_X1PGUNDAMCC) ? "Banner_X1PGMCC" : "";
								imageNameCollabo += (searchList[i].CollaboModel == SelviRen.KeyboardEntryR3.ColorsRF.HYBRID_RGB_X1PGUNDAMCQ) ? "Banner_X1PGMCC" : "";
								imageNameCollabo += (searchList[i].CollaboModel == SelviRen.KeyboardEntryR3.ColorsRF.HYBRID_RGB_X1PGUNDAMZG) ? "Banner_X1PGMZG" : "";
								imageNameCollabo += (searchList[i].CollaboModel == SelviRen.KeyboardEntryR3.ColorsRF.HYBRID_RGB_X1PGUNDAMMS) ? "Banner_X1PGMZG" : "";

								c.ImageCollabo = new BitmapImage(new Uri("pack://application:,,,/OBRARIX CONNECT;component/Resource/Collabo/" + imageNameCollabo + ".png", UriKind.Absolute));

								if (searchList[i].CollaboModel == SelviRen.KeyboardEntryR3.ColorsRF.HYBRID_RGB_X1PCNT)
								{
									// Dark theme runs the gradient from x 0.55 to 0.98, Light from
									// 0.68 to 1.00, at mid height.
									c.GradPoint0 = new Point(((AppParam.AppTheme == SelviRen.LibParam.AppTheme.Dark) ? 0.55 : 0.68), 0.5);
									c.GradPoint1 = new Point(((AppParam.AppTheme == SelviRen.LibParam.AppTheme.Dark) ? 0.98 : 1.00), 0.5);

									c.GradColorNormal1 = System.Windows.Media.Color.FromRgb(0x38, 0x3C, 0x57);

									// The select colour brightens each channel: Dark adds 0x08,
									// giving 0x40,0x44,0x5F; Light adds 0x10, giving
									// 0x48,0x4C,0x67, all below 0xFF.
									int addColor = (AppParam.AppTheme == SelviRen.LibParam.AppTheme.Dark) ? 0x08 : 0x10;

									c.GradColorSelect1 = System.Windows.Media.Color.FromRgb(
										System.Convert.ToByte(0x38 + addColor),
										System.Convert.ToByte(0x3C + addColor),
										System.Convert.ToByte(0x57 + addColor)
									);
								}
								else if (isGundom(searchList[i].CollaboModel) == true)
								{
									// These rows share gradient points; each Select0 colour is its
									// Normal0 plus 0x20 per channel, e.g. 0x17,0x2A,0x4B becomes
									// 0x37,0x4A,0x6B.
									c.GradPoint0 = new Point(0.00, 0.5);
									c.GradPoint1 = new Point(0.90, 0.5);

									//　機種別のグラデーション設定
									if (searchList[i].CollaboModel == SelviRen.KeyboardEntryR3.ColorsRF.HYBRID_RGB_X1PGUNDAMCC)
									{
										c.GradColorNormal0 = System.Windows.Media.Color.FromRgb(0x17, 0x2A, 0x4B);
										c.GradColorSelect0 = System.Windows.Media.Color.FromRgb(0x37, 0x4A, 0x6B);
									}
									if (searchList[i].CollaboModel == SelviRen.KeyboardEntryR3.ColorsRF.HYBRID_RGB_X1PGUNDAMCQ)
									{
										c.GradColorNormal0 = System.Windows.Media.Color.FromRgb(0xC9, 0x17, 0x1D);
										c.GradColorSelect0 = System.Windows.Media.Color.FromRgb(0xE9, 0x37, 0x3D);
									}
									if (searchList[i].CollaboModel == SelviRen.KeyboardEntryR3.ColorsRF.HYBRID_RGB_X1PGUNDAMZG)
									{
										c.GradColorNormal0 = System.Windows.Media.Color.FromRgb(0xC6, 0x9E, 0x3D);
										c.GradColorSelect0 = System.Windows.Media.Color.FromRgb(0xE6, 0xBE, 0x5D);
									}
									if (searchList[i].CollaboModel == SelviRen.KeyboardEntryR3.ColorsRF.HYBRID_RGB_X1PGUNDAMMS)
									{
										c.GradColorNormal0 = System.Windows.Media.Color.FromRgb(0x15, 0x57, 0xA0);
										c.GradColorSelect0 = System.Windows.Media.Color.FromRgb(0x35, 0x77, 0xC0);
									}

									//　キーボードアイコン再設定
									c.ImageKB = new BitmapImage(new Uri("pack://application:,,,/OBRARIX CONNECT;component/Resource/Dark/icon-dev-kb.png", UriKind.Absolute));

									//　フォント変更
									c.DeviceLabelColor = new SolidColorBrush(System.Windows.Media.Colors.White);
									c.FirmwareLabelColor = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0x14, 0x14, 0x14));

									//　アイコン変更
									c.FirmwareUpdateIcon = new Image() { Source = new BitmapImage(new Uri("pack://application:,,,/OBRARIX CONNECT;component/Resource/Light/invalid-name@2x.png", UriKind.Absolute)), Stretch = Stretch.None };
								}
							}
						}
					}
					else if (modelNumber.IndexOf("R3") == 0 || modelNumber.IndexOf("R4") == 0 || modelNumber.IndexOf("C1") == 0 || modelNumber.IndexOf("T1") == 0)
					{
						// R4 is tested first, then R3S, C1 and T1, defaulting to R3; e.g. "R3S…"
						// gives "R3S KEYBOARD".
						deviceType = modelNumber.IndexOf("R4") == 0 ? "R4 KEYBOARD" : (modelNumber.IndexOf("R3S") == 0) ? "R3S KEYBOARD" : (modelNumber.IndexOf("C1") == 0) ? "RC1 KEYBOARD" : (modelNumber.IndexOf("T1") == 0) ? "RT1 TENKEYBOARD" : "R3 KEYBOARD";

						// Wired for R4U, R3U, C1U, T1U and R3S prefixes; every other model in this
						// family is Hybrid.
						if (modelNumber.IndexOf("R4U") == 0 || modelNumber.IndexOf("R3U") == 0 || modelNumber.IndexOf("C1U") == 0 || modelNumber.IndexOf("T1U") == 0 || modelNumber.IndexOf("R3S") == 0)
						{
							connectType = "Wired";
						}
						else
						{
							connectType = "Hybrid";
						}

						imagePath = AppParam.AppTheme.ToString() + "/icon-dev-kb.png";

						BitmapImage imageKB = new BitmapImage(new Uri("pack://application:,,,/OBRARIX CONNECT;component/Resource/" + imagePath, UriKind.Absolute));

						_customers.Add(new Customer() {
							DeviceName = (searchList[i].isFindDeviceOnly ? "" : searchList[i].DeviceName),
							DeviceType = deviceType,
							ModelNumber = searchList[i].ModelNumber,
							HardNumber = searchList[i].HardNumber,
							Model_R2 = "",
							ConnectType = connectType,
							ConnectUSBPath = searchList[i].DevicePath,
							ImageKB = imageKB,
							ImageMouse = null,
							ImageIF = imageIF
						});
					}
					else
					{
						// All remaining devices are shown as wired R2 devices, with the model
						// number in Model_R2 and no name or hardware number.
						connectType = "Wired";

						// R2DeviceType must not be null here; any value other than "Keyboard" is
						// shown as a mouse, "RM1 MOUSE" when the model starts with M02.
						if (searchList[i].R2DeviceType.Equals("Keyboard") == true)
						{
							deviceType = "R2 KEYBOARD";

							imagePath = AppParam.AppTheme.ToString() + "/icon-dev-kb.png";

							BitmapImage imageKB = new BitmapImage(new Uri("pack://application:,,,/OBRARIX CONNECT;component/Resource/" + imagePath, UriKind.Absolute));

							_customers.Add(new Customer() {
								DeviceName = "",
								DeviceType = deviceType,
								ModelNumber = searchList[i].ModelNumber,
								HardNumber = "",
								Model_R2 = modelNumber,
								ConnectType = connectType,
								ConnectUSBPath = searchList[i].DevicePath,
								ImageKB = imageKB,
								ImageMouse = null,
								ImageIF = imageIF
							});
						}
						else
						{
							deviceType = modelNumber.IndexOf("M02") == 0 ? "RM1 MOUSE" : "MOUSE";

							imagePath = AppParam.AppTheme.ToString() + "/icon-dev-mouse.png";

							BitmapImage imageMouse = new BitmapImage(new Uri("pack://application:,,,/OBRARIX CONNECT;component/Resource/" + imagePath, UriKind.Absolute));

							// The model number needs at least six characters, or Substring throws.
							string prefixModelNumber = Properties.Resources.PrefixMouseModelNumber + modelNumber.Substring(0, 6);

							_customers.Add(new Customer() {
								DeviceName = "",
								DeviceType = deviceType,
								ModelNumber = searchList[i].ModelNumber,
								HardNumber = "",
								Model_R2 = prefixModelNumber,
								ConnectType = connectType,
								ConnectUSBPath = searchList[i].DevicePath,
								ImageKB = null,
								ImageMouse = imageMouse,
								ImageIF = imageIF
							});
						}
					}

					_customers[i].FirmwareVersionTitle = Properties.Resources.DevFwVersion;
					_customers[i].FirmwareVersionValue = searchList[i].FirmwareVersion;

					_customers[i].FirmwareUpdateTooltip = Properties.Resources.DevFirmwareUpdate;

					_customers[i].isFindDeviceOnly = searchList[i].isFindDeviceOnly;

					// Firmware update is offered only for devices isR3Device accepts and is
					// disabled over BLE; find-only rows of this kind are drawn at 0.3 opacity.
					if (SelviRen.KeyboardEnumurator.isR3Device(modelNumber) == true)
					{
						_customers[i].FirmwareUpdateVisibe = Visibility.Visible;
						_customers[i].FirmwareUpdateEnable = !isBtDeviceConnect;

						// The command carries its own row as parameter and calls the handler a
						// find-only selection uses; its can-execute is always true, so
						// FirmwareUpdateEnable governs the button.
						_customers[i].FirmwareUpdateCommand = new DelegateCommand(((object sender) =>
						{
							DelegateCommand dc = sender as DelegateCommand;
							if (dc != null)
							{
								Customer p = dc.Param() as Customer;

								if (p != null)
								{
									FirwareUpdate_ButtonClick(p, null);
								}
							}
						}), (() => { return true; }), _customers[i]);

						_customers[i].OpacityIsEnableConnect = _customers[i].isFindDeviceOnly ? 0.3 : 1.0;
					}
					else
					{
						_customers[i].FirmwareUpdateVisibe = Visibility.Collapsed;
						_customers[i].FirmwareUpdateEnable = false;

						_customers[i].OpacityIsEnableConnect = 1.0;
					}

					CustomerListView.Items.Add(_customers[i]);
				}

				DeviceListNon.Visibility = Visibility.Hidden;
			}
			else
			{
				DeviceListNon.Visibility = Visibility.Visible;
			}
		}

		/// <summary>
		/// Starts each executable at most once: the first non-find-only device isR3Device accepts
		/// starts the R3 one, the first other device the R2 one, each given that device's path,
		/// when the file exists.
		/// </summary>
		public void AutoStart(ref List<SelviRen.KeyboardEnumurator.KeyboardEnumEntry> searchList)
		{
			// The executables are looked for in the directory of the running program, taken from
			// the first command-line argument.
			string path = Environment.GetCommandLineArgs()[0];
			string exeDir = System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(path));

			bool execR3 = false;
			bool execR2 = false;

			for (int i = 0; i < searchList.Count(); i++)
			{
				if (_customers[i].isFindDeviceOnly == false)
				{
					if (SelviRen.KeyboardEnumurator.isR3Device(searchList[i].ModelNumber) == true)
					{
						path = exeDir + "\\OBRARIX Software.exe";
						if (File.Exists(path) == true && execR3 == false)
						{
							System.Diagnostics.Process.Start(path, searchList[i].DevicePath);
							execR3 = true;
						}
					}
					else
					{
						path = exeDir + "\\OBRARIX R2 Software.exe";
						if (File.Exists(path) == true && execR2 == false)
						{
							System.Diagnostics.Process.Start(path, searchList[i].DevicePath);
							execR2 = true;
						}
					}
				}
			}
		}

		/// <summary>
		/// A find-only row starts the firmware update when enabled; any other row starts the R3 or
		/// R2 executable with its device path. Setting SelectedIndex to -1 lets the same row be
		/// chosen again, and the SelectionChanged this raises is ignored by the -1 check.
		/// </summary>
		private void CustomerListView_SelectionChanged(object sender, EventArgs e) 
		{
			int selectedIndex = this.CustomerListView.SelectedIndex;
			if (selectedIndex != -1 && selectedIndex < _customers.Count)
			{
				if (_customers[selectedIndex].isFindDeviceOnly == true)
				{
					if (_customers[selectedIndex].FirmwareUpdateEnable == true)
					{
						this.FirwareUpdate_ButtonClick(_customers[selectedIndex], null);
					}
				}
				else
				{
					String type = _customers[selectedIndex].DeviceType;
					String usbPath = _customers[selectedIndex].ConnectUSBPath;

					string path = Environment.GetCommandLineArgs()[0];
					string exeDir = System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(path));

					// Routing relies on DeviceType matching the strings UpdateDeviceList writes;
					// R2 keyboards and mice go to the R2 executable.
					if (type.Equals("R4 KEYBOARD") == true || type.Equals("R3 KEYBOARD") == true || type.Equals("R3S KEYBOARD") == true || type.Equals("RC1 KEYBOARD") == true || type.Equals("RT1 TENKEYBOARD") == true  || type.Equals("GX1 KEYBOARD") == true ||type.Equals("GX1 Plus KEYBOARD") == true)
					{
						path = exeDir + "\\OBRARIX Software.exe";
					}
					else
					{
						path = exeDir + "\\OBRARIX R2 Software.exe";
					}

					if (File.Exists(path) == true)
					{
						System.Diagnostics.Process.Start(path, usbPath);
					}
				}

				this.CustomerListView.SelectedIndex = -1;
			}
		}

		private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
		{
			// Passes the link's URI to the shell to open.
			System.Diagnostics.Process.Start(e.Uri.ToString());
		}

		/// <summary>
		/// Returns without action unless the main window exists, Check_R3AppExist passes,
		/// ConnectDevice succeeds and AppParam.Device is an enabled KeyboardEntryR3.
		/// </summary>
		private void FirwareUpdate_ButtonClick(object sender, RoutedEventArgs e)
		{
			Customer c = sender as Customer;

			if (c != null)
			{
				MainWindow w = Application.Current.MainWindow as MainWindow;

				if (w != null && w.Check_R3AppExist(w) == true && w.ConnectDevice(c.ModelNumber, c.ConnectUSBPath) == SelviRen.LibParam.AppError.NoError)
				{
					SelviRen.KeyboardEntryR3 device = AppParam.Device as SelviRen.KeyboardEntryR3;

					if (device != null && device.IsEnable() == true)
					{
						// The mask stays on when the update starts; this method clears it, and
						// disconnects, only when the dialog is cancelled or the repeated check
						// fails.
						w.SetDialogMask(true);

						DialogFirmwareFileSelect d = new DialogFirmwareFileSelect();

						d.Owner = Window.GetWindow(this);

						d.FilePath = AppParam.FirmwareFilePath;

						SelviRen.LibUtil.DialogLocate(w, d);

						// A confirmed path is stored for the next dialog.
						if (d.ShowDialog() == true && w.Check_R3AppExist(w) == true)
						{
							AppParam.FirmwareFilePath = d.FilePath;

							w.ExecFirmwareUpdate();
						}
						else
						{
							w.SetDialogMask(false);
							w.DisconnectDevice();
						}
					}
				}
			}
		}
	}
}
