using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Win32;

using SelviRen;

namespace VELMEVIK
{
	/// <summary>
	/// DialogFirmwareFileSelect.xaml の相互作用ロジック
	/// The caller sets FilePath to the last firmware file before showing the dialog, and reads it
	/// back when the dialog returns true.
	/// </summary>
	public partial class DialogFirmwareFileSelect : Window
	{
		/// <summary>
		/// ファームウェアファイルのパス
		/// </summary>
		public string FilePath = "";

		public DialogFirmwareFileSelect()
		{
			InitializeComponent();

			// イベント登録
			this.PreviewKeyDown += new KeyEventHandler(this.HandleEsc);
			((MainWindow)Application.Current.MainWindow).CloseSubDialog += CloseDialogFromMain;
			Apply_AppTheme();
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			// FilePath is set by the caller after construction.
			textFilePath.Text = FilePath;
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
			string path = textFilePath.Text;

			// A file whose size lies outside the firmware limits is not an update file.
			if (!File.Exists(path) ||
				new FileInfo(path).Length < AppParam.FirmwareFileLengthMin ||
				new FileInfo(path).Length > AppParam.FirmwareFileLengthMax)
			{
				AppUtil2.MessageBox(this, Properties.Resources.MsgFileIsInvalidOrCorrupted);
				return;
			}

			FilePath = path;
			this.DialogResult = true;
			this.Close();
		}

		private void button_fileSelect_Click(object sender, RoutedEventArgs e)
		{
			OpenFileDialog dialog = new OpenFileDialog();
			dialog.CheckFileExists = true;
			dialog.CheckPathExists = true;
			dialog.Filter = Properties.Resources.FwFirmwareExt;
			// The file dialog opens at the folder of the path shown, when that folder still exists:
			// the last file chosen, or the folder the settings file keeps (it keeps only the folder).
			if (Directory.Exists(LibUtil.GetDirectoryName(textFilePath.Text)))
			{
				dialog.InitialDirectory = LibUtil.GetDirectoryName(textFilePath.Text);
				dialog.FileName = Path.GetFileName(textFilePath.Text);
			}
			if (dialog.ShowDialog(this) == true)
			{
				textFilePath.Text = dialog.FileName;
			}
		}
	}
}
