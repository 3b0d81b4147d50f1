using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using SelviRen;

namespace VELMEVIK
{
	/// <summary>
	/// The program's start: one instance at a time, the settings loaded before the main window is
	/// built and saved on exit.
	/// </summary>
	public partial class App : Application
	{
		private const int WM_COPYDATA = 0x4A;

		/// <summary>
		/// WM_COPYDATA の内容 (MainWindow.WndProc が受け取る)
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct COPYDATASTRUCT
		{
			public IntPtr dwData;
			public int cbData;
			[MarshalAs(UnmanagedType.LPWStr)]
			public string lpData;
		}

		[DllImport("user32.dll", CharSet = CharSet.Unicode)]
		private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, ref COPYDATASTRUCT lParam);

		private static Mutex instanceMutex;

		protected override void OnStartup(StartupEventArgs e)
		{
			string devicePath = e.Args.Length > 0 ? e.Args[0] : null;

			// 二重起動：先に起動しているウインドウへデバイスパスを渡して終了する
			instanceMutex = new Mutex(true, AppParam.APP_WORK_PATH.Replace('\\', '_'), out bool createdNew);
			if(!createdNew) {
				instanceMutex = null;	// 設定を読んでいないので終了時に保存しない
				Send_Message(Process.GetCurrentProcess().ProcessName, devicePath ?? "");
				Shutdown();
				return;
			}

			new ApplicationProfile().Load();
			if(devicePath != null) {
				AppParam.SelectDevice = devicePath;
			}
			CultureInfo culture = new CultureInfo(AppParam.AppLanguage == LibParam.AppLanguage.JAPANESE ? "ja-JP" : "en-US");
			Thread.CurrentThread.CurrentUICulture = culture;
			CultureInfo.DefaultThreadCurrentUICulture = culture;

			base.OnStartup(e);
		}

		protected override void OnExit(ExitEventArgs e)
		{
			if(instanceMutex != null) {
				new ApplicationProfile().Save();
			}
			base.OnExit(e);
		}

		/// <summary>
		/// ユーザー情報の変更を R3 コネクトへ通知する (起動していなければ何もしない)
		/// </summary>
		public void Send_UserInfo()
		{
			Send_Message(AppParam.APP_NAME_R3_CONNECT, AppParam.APP_MSG_USERINFO_CHANGED_FROM_R3SOFTWARE);
		}

		private static void Send_Message(string processName, string message)
		{
			int self = Process.GetCurrentProcess().Id;
			foreach(Process p in Process.GetProcessesByName(processName).Where(p => p.Id != self)) {
				if(p.MainWindowHandle != IntPtr.Zero) {
					COPYDATASTRUCT cds = new COPYDATASTRUCT { dwData = IntPtr.Zero, cbData = message.Length == 0 ? 0 : (message.Length + 1) * 2, lpData = message };
					SendMessage(p.MainWindowHandle, WM_COPYDATA, IntPtr.Zero, ref cds);
				}
			}
		}
	}
}
