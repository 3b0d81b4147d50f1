/*
 * Shows an informational firmware dialog with a hyperlink that opens in the system's handler. Both
 * the OK and Cancel buttons close it with DialogResult false, as does a close request from the
 * main window. The constructor subscribes to the Escape key and to the main window's
 * CloseSubDialog event. Window_Closing removes both subscriptions, so the main window holds a
 * reference to the dialog only while it is open.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SelviRen;
using System.Windows.Navigation;
using System.Diagnostics;

namespace VELMEVIK
{
	/// <summary>
	/// Interaction logic for DialogFirmwareInduction.xaml
	/// </summary>
	public partial class DialogFirmwareInduction : Window
	{
		public DialogFirmwareInduction( )
		{
			// 画面構築
			InitializeComponent();

			// 初期化
			InitializeComponent();

			// 各種ウィンドウイベントのハンドラ登録
			PreviewKeyDown += HandleEsc;
			( ( MainWindow )( Application.Current.MainWindow ) ).CloseSubDialog += CloseDialogFromMain;

			// 初期化
			IDeviceEntry device	= AppParam.Device;

			// アプリケーションテーマ適用
			Apply_AppTheme();
		}

		/// <summary>
		/// アプリケーションテーマ適用
		/// </summary>
		private void Apply_AppTheme( )
		{
			// Any theme other than Dark selects the Light close-button image.
			String		themeResouces = (AppParam.AppTheme == LibParam.AppTheme.Dark)? "Dark" : "Light";
			
			// 「X」ボタンを適用テーマの画像に変更
			String		imagePathX	  = String.Format("pack://application:,,,/OBRARIX Software;component/Resource/{0}/icon-close@2x.png", themeResouces);
			button_close.Content	  = new Image { Source = new BitmapImage( new Uri(imagePathX, UriKind.Absolute)), Stretch = Stretch.None };
		}



		/// <summary>
		/// ウィンドウが閉じる直前コール処理
		/// </summary>
		private void Window_Closing( object sender, System.ComponentModel.CancelEventArgs e )
		{
			// 各種ウィンドウイベントのハンドラ破棄
			PreviewKeyDown -= HandleEsc;
			( ( MainWindow )( Application.Current.MainWindow ) ).CloseSubDialog -= CloseDialogFromMain;
		}

		/// <summary>
		/// ESCキーで閉じる
		/// </summary>
		private void HandleEsc( object sender, System.Windows.Input.KeyEventArgs e )
		{
			if ( e.Key == System.Windows.Input.Key.Escape )
			{
				this.Close();
			}
		}

		/// <summary>
		/// Close System Sub Dialog
		/// </summary>
		private void CloseDialogFromMain( object sender, EventArgs e )
		{
			// A close requested by the main window is handled as a Cancel.
			this.button_cancel_Click( this, null );
		}

		/// <summary>
		/// マウス左ボタンが押された時のハンドラ
		/// </summary>
		private void Window_MouseLeftButtonDown( object sender, MouseButtonEventArgs e )
		{
			// ウィンドウ移動可能範囲を取得（暗いボーダー部だけは無効化）
			Rect	mobileArea	= new Rect( 0, 0, borderWindow.ActualWidth, borderWindow.ActualHeight );
			// DragMove starts only when the press lies inside borderWindow's bounds.
			if( mobileArea.Contains( e.GetPosition( borderWindow ) ) )
			{
				// ウィンドウ移動可能範囲なのでウィンドウ移動を開始する
				DragMove();
			}
		}


		/// <summary>
		/// Cancelボタンが押された時のハンドラ
		/// </summary>
		private void button_cancel_Click( object sender, RoutedEventArgs e )
		{
			DialogResult = false;
			Close();
		}

		/// <summary>
		/// OKボタンが押された時のハンドラ
		/// </summary>
		private void button_ok_Click( object sender, RoutedEventArgs e )
		{
			// OK reports false, the same result as Cancel, so the caller cannot tell the two apart
			// by DialogResult.
			DialogResult = false;
			Close();
		}

		/// <summary>
		/// link button click hander
		/// </summary>
		private void Hyperlink_RequestNavigate( object sender, RequestNavigateEventArgs e )
		{
			// The link's URI is passed as-is to Process.Start; the navigation is not marked
			// handled.
			Process.Start( e.Uri.ToString() );
		}
	}
}
