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
	/// DialogApcUserCustomEditor.xaml の相互作用ロジック
	/// Edits one user APC slot. The caller sets Tag to the slot 0..15 before showing the dialog.
	/// Distances are in hundredths of a millimetre, as the device keeps them; the slider ranges
	/// in the XAML (0.1 to 3.0 mm, offsets 0.1 to 2.5 mm, steps of 0.1 mm) are this dialog's
	/// choice, since the first commit names no limits.
	/// </summary>
	public partial class DialogApcUserCustomEditor : Window
	{
		public delegate void ValueChangedHandler(int index);
		/// <summary>
		/// Raised with the slot after its values have been sent to the device.
		/// </summary>
		public event ValueChangedHandler ValueChanged;

		/// <summary>
		/// Values last loaded or saved. Revert returns to these.
		/// </summary>
		private KeyboardEntryR3.R3_ApcUserCustomParam orgDeviceParam = new KeyboardEntryR3.R3_ApcUserCustomParam();

		public DialogApcUserCustomEditor()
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
			this.DialogResult = true;
			this.Close();
		}

		private void button_Save_Click(object sender, RoutedEventArgs e)
		{
			Send_DeviceParam();
		}

		private void button_Revert_Click(object sender, RoutedEventArgs e)
		{
			Apply_DeviceParam(orgDeviceParam);
		}

		private void slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			Update_SliderText();
		}

		/// <summary>
		/// スライダーの値を表示する (150 shows as "1.5mm")
		/// </summary>
		private void Update_SliderText()
		{
			// ValueChanged is raised while InitializeComponent sets the XAML values, before the
			// labels exist.
			if (label_ActuationPoint == null || label_OffDistance == null || label_OnDistance == null)
				return;

			label_ActuationPoint.Content = (slider_ActuationPoint.Value / 100.0).ToString("0.0") + Properties.Resources.UserApcUnitMM;
			label_OffDistance.Content = (slider_OffDistance.Value / 100.0).ToString("0.0") + Properties.Resources.UserApcUnitMM;
			label_OnDistance.Content = (slider_OnDistance.Value / 100.0).ToString("0.0") + Properties.Resources.UserApcUnitMM;
		}

		/// <summary>
		/// データーをロードする
		/// </summary>
		private void Load_DeviceParam()
		{
			KeyboardEntryR3 kbdR3 = AppParam.Device as KeyboardEntryR3;
			if (kbdR3 != null)
			{
				kbdR3.R3_GetApcUserCustomSetting((int)this.Tag, out orgDeviceParam);
				Apply_DeviceParam(orgDeviceParam);
			}
		}

		/// <summary>
		/// デバイス設定を適用する
		/// </summary>
		private void Apply_DeviceParam(KeyboardEntryR3.R3_ApcUserCustomParam param)
		{
			slider_ActuationPoint.Value = param.ActuationPoint;
			slider_OffDistance.Value = param.DynamicModeOffDistance;
			slider_OnDistance.Value = param.DynamicModeOnDistance;
			check_Continuous.IsChecked = param.DynamicModeContinuousSwitch;
			// Setting an equal value raises no ValueChanged, so the labels are refreshed here.
			Update_SliderText();
		}

		/// <summary>
		/// デバイス設定を送信する
		/// </summary>
		private void Send_DeviceParam()
		{
			KeyboardEntryR3 kbdR3 = AppParam.Device as KeyboardEntryR3;
			if (kbdR3 != null)
			{
				KeyboardEntryR3.R3_ApcUserCustomParam param = new KeyboardEntryR3.R3_ApcUserCustomParam();
				param.ActuationPoint = (int)slider_ActuationPoint.Value;
				param.DynamicModeOffDistance = (int)slider_OffDistance.Value;
				param.DynamicModeOnDistance = (int)slider_OnDistance.Value;
				param.DynamicModeContinuousSwitch = (check_Continuous.IsChecked == true);

				Cursor orgCursor = Mouse.OverrideCursor;
				Mouse.OverrideCursor = Cursors.Wait;
				LibParam.AppError result = kbdR3.R3_SetApcUserCustomSetting((int)this.Tag, param);
				Mouse.OverrideCursor = orgCursor;

				if (result == LibParam.AppError.NoError)
				{
					// After a save, Revert returns to the saved values.
					orgDeviceParam = param;

					// 設定が変更された
					MainWindow mainWindow = (MainWindow)Application.Current.MainWindow;
					if (mainWindow != null)
						mainWindow.SetDeviceSettingsChanged(true);

					if (ValueChanged != null)
						ValueChanged((int)this.Tag);
				}
			}
		}
	}
}
