// Stand-in for Microsoft.WindowsAPICodePack.Dialogs.CommonOpenFileDialog (Windows API Code Pack),
// which no package registry here serves. It holds only the members DialogProfileManager uses to
// pick a folder, and hands the choice on to the framework's System.Windows.Forms.FolderBrowserDialog.
using System;
using System.Windows;
using System.Windows.Interop;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
	public enum CommonFileDialogResult
	{
		None = 0,
		Ok = 1,
		Cancel = 2,
	}

	public class CommonOpenFileDialog
	{
		/// <summary>
		/// The stand-in always picks a folder; the flag is kept for the caller's initializer.
		/// </summary>
		public bool IsFolderPicker { get; set; }
		public bool EnsureReadOnly { get; set; }
		public bool AllowNonFileSystemItems { get; set; }
		public string InitialDirectory { get; set; }
		/// <summary>
		/// Used when InitialDirectory is empty.
		/// </summary>
		public string DefaultDirectory { get; set; }
		/// <summary>
		/// The chosen folder after ShowDialog returns Ok.
		/// </summary>
		public string FileName { get; private set; } = "";

		public CommonFileDialogResult ShowDialog(Window ownerWindow)
		{
			using (System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog())
			{
				dialog.SelectedPath = !string.IsNullOrEmpty(InitialDirectory) ? InitialDirectory : (DefaultDirectory ?? "");
				OwnerHandle owner = new OwnerHandle(new WindowInteropHelper(ownerWindow).Handle);
				if (dialog.ShowDialog(owner) != System.Windows.Forms.DialogResult.OK)
				{
					return CommonFileDialogResult.Cancel;
				}
				FileName = dialog.SelectedPath;
				return CommonFileDialogResult.Ok;
			}
		}

		/// <summary>
		/// Hands the WPF owner window to the Windows Forms dialog.
		/// </summary>
		private class OwnerHandle : System.Windows.Forms.IWin32Window
		{
			public OwnerHandle(IntPtr handle)
			{
				Handle = handle;
			}

			public IntPtr Handle { get; private set; }
		}
	}
}
