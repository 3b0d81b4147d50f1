using System;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

using SelviRen;

namespace VELMEVIK
{
	/// <summary>
	/// DialogFirmwareUpdate.xaml の相互作用ロジック
	/// MainWindow.ExecFirmwareUpdate lays this panel over the whole window, calls StartUpdate and
	/// removes the panel again when FirmwareUpdateEnd arrives.
	/// </summary>
	public partial class DialogFirmwareUpdate : UserControl
	{
		/// <summary>
		/// Carries the outcome of the update: true when the image was written.
		/// </summary>
		public class TEventArgs<T> : EventArgs
		{
			public T Result;

			public TEventArgs(T result)
			{
				Result = result;
			}
		}

		public delegate void FirmwareUpdateEndHandler(object sender, TEventArgs<bool> e);
		/// <summary>
		/// Raised once on the UI thread when the write has finished or failed.
		/// </summary>
		public event FirmwareUpdateEndHandler FirmwareUpdateEnd;

		public DialogFirmwareUpdate()
		{
			InitializeComponent();
		}

		/// <summary>
		/// ファームウェア更新開始
		/// Reads the file at AppParam.FirmwareFilePath and writes it to the keyboard on a worker
		/// thread, so the window keeps drawing while the write runs.
		/// </summary>
		public void StartUpdate()
		{
			KeyboardEntryR3 keyboard = AppParam.Device as KeyboardEntryR3;
			string filePath = AppParam.FirmwareFilePath;

			textMessage.Text = Properties.Resources.MsgFirmwareIsUpdatingPleaseWait;

			Thread thread = new Thread(() => {
				bool result = false;
				byte[] image = null;
				try
				{
					image = File.ReadAllBytes(filePath);
				}
				catch (Exception)
				{
					// A file that can no longer be read counts as a failed update.
					image = null;
				}
				if (keyboard != null && image != null)
				{
					result = (keyboard.CMD_WriteFirmware(image) == LibParam.AppError.NoError);
				}
				Dispatcher.BeginInvoke(new Action(() => End_Update(result)));
			});
			thread.IsBackground = true;
			thread.Start();
		}

		/// <summary>
		/// ファームウェア更新終了
		/// </summary>
		private void End_Update(bool result)
		{
			progressUpdate.IsIndeterminate = false;
			if (result)
			{
				textMessage.Text = Properties.Resources.MsgUpdateSucceededPleaseWait;
			}
			else
			{
				// The panel is removed as soon as the end is reported, so a failure is told in a
				// message box first.
				textMessage.Text = Properties.Resources.MsgFailedToUpdateTheFirmware;
				MainWindow mainWindow = Application.Current.MainWindow as MainWindow;
				if (mainWindow != null)
				{
					mainWindow.Masked_MessageBox(mainWindow, Properties.Resources.MsgFailedToUpdateTheFirmware, DialogMessageBox.ResultType.Ok);
				}
			}
			// Raised at background priority so the message above is drawn first; the main window
			// then reconnects on this thread while the message stays on screen.
			Dispatcher.BeginInvoke(new Action(() => {
				if (FirmwareUpdateEnd != null)
				{
					FirmwareUpdateEnd(this, new TEventArgs<bool>(result));
				}
			}), DispatcherPriority.Background);
		}
	}
}
