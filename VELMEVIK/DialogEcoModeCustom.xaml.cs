/*
 * Lets the user view and change the eco-mode settings of a keyboard. These are an LED on/off
 * choice, an action, and a wait time in multiples of 10. The constructor adapts the layout to the
 * keyboard series and then calls Set_EcoModeCustomizeNotSupported. That method checks a support
 * bit, reads the current settings into the controls and sets enableEcoModeCustom only if the read
 * succeeds; otherwise it locks every input and the OK button. button_ok_Click writes the settings
 * back only when that flag is set, then marks the main window's settings as changed and refreshes
 * its panels. The main window's CloseSubDialog event is subscribed while the dialog is open and
 * closes it as a cancel.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SelviRen;
using System.Windows.Controls;

namespace VELMEVIK
{
	/// <summary>
	/// Interaction logic for DialogEcoModeCustom.xaml
	/// </summary>
	public partial class DialogEcoModeCustom : Window
	{
		/// <summary>
		/// Also the step size: a duration maps to a duration combo index as duration / 10 - 1, so
		/// 10 is index 0 and 180 is index 17.
		/// </summary>
		private const Int32			ECO_MODE_DURATION_MIN = 10;								// エコモード待機時間下限
		private const Int32			ECO_MODE_DURATION_MAX = 180;							// エコモード待機時間上限
		private const Int32			ECO_MODE_DURATION_DEFAULT = 30;							// エコモード待機時間標準

		/// <summary>
		/// True only after the device's current settings were read successfully; it gates both the
		/// write in button_ok_Click and the enabling of the duration combo.
		/// </summary>
		private Boolean				enableEcoModeCustom;									// 有効フラグ
								
		/// <summary>
		/// コンストラクタ
		/// </summary>
		public DialogEcoModeCustom( )
		{
			// 画面構築
			InitializeComponent();

			// 各種ウィンドウイベントのハンドラ登録
			PreviewKeyDown += HandleEsc;
			( ( MainWindow )( Application.Current.MainWindow ) ).CloseSubDialog += CloseDialogFromMain;

			// 初期化
			KeyboardEntryR3		keyboardR3	= AppParam.Device as KeyboardEntryR3;

			// アプリケーションテーマ適用
			Apply_AppTheme();

			// 機種依存の制御 Series6   使用してよい機能を選択してください。
			if( ( keyboardR3 != null ) && ( keyboardR3.KeyboardSeries == KeyboardEntryR3.R3_KeyboardSeries.R4 ) )
			{
				// On this series the dialog shrinks to its minimum height and hides the LED radio
				// group and the first action entry, leaving the remaining actions selectable.
				Height								= MinHeight;
				gridEcoModeLed.Visibility			= Visibility.Collapsed;

				// インジケーター点灯の先頭項目を非表示
				if( comboEcoModeAvtion.Items != null )
				{
					ComboBoxItem comboItem = comboEcoModeAvtion.Items[0] as ComboBoxItem;
					if( comboItem != null )
					{
						comboItem.Visibility		= Visibility.Collapsed;
					}
				}
			}

			// エコモードカスタマイズ無効で初期化
			enableEcoModeCustom	= false;

			// 機能非対応なら非対応とする
			Set_EcoModeCustomizeNotSupported();
		}



		/// <summary>
		/// アプリケーションテーマ適用
		/// </summary>
		private void Apply_AppTheme( )
		{
			// Any theme other than Dark falls back to the Light image set.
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
		private void HandleEsc( object sender, KeyEventArgs e )
		{
			if ( e.Key == Key.Escape )
			{
				// Closing here leaves DialogResult unset, unlike the Cancel button, which sets it
				// to false explicitly.
				Close();
			}
		}

		/// <summary>
		/// Close System Sub Dialog
		/// </summary>
		private void CloseDialogFromMain( object sender, EventArgs e )
		{
			// A close requested by the main window takes the same path as Cancel, so the caller
			// sees DialogResult false.
			button_cancel_Click( this, null );
		}


		/// <summary>
		/// マウス左ボタンが押された時のハンドラ
		/// </summary>
		private void Window_MouseLeftButtonDown( object sender, MouseButtonEventArgs e )
		{
			// ウィンドウ移動可能範囲を取得（暗いボーダー部だけは無効化）
			Rect	mobileArea	= new Rect( 0, 0, borderWindow.ActualWidth, borderWindow.ActualHeight );
			// The drag only starts when the click lands inside borderWindow's own bounds.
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
			DialogResult	= false;
			Close();
		}

		/// <summary>
		/// OKボタンが押された時のハンドラ
		/// </summary>
		private void button_ok_Click( object sender, RoutedEventArgs e )
		{
			// 初期化
			KeyboardEntryR3		keyboardR3	= AppParam.Device as KeyboardEntryR3;

			if( keyboardR3 != null )
			{
				// Without a successful read at construction nothing is written, but the
				// main-window refresh below still runs.
				if( enableEcoModeCustom == true )
				{
					// カーソルを砂時計に
					Cursor	cursor			= Mouse.OverrideCursor;
					// The previous override is saved so it can be restored after the device call
					// rather than being reset to null.
					Mouse.OverrideCursor	= Cursors.Wait;
					
					// エコモードカスタマイズに設定
					KeyboardEntryR3.R3_EcoModeCustomLED		led			= ( radioEcoModeAvtionOn.IsChecked.Value == true )? KeyboardEntryR3.R3_EcoModeCustomLED.On : KeyboardEntryR3.R3_EcoModeCustomLED.Off;
					// The action value is taken from the selected item's integer Tag, so combo
					// Tags must match R3_EcoModeCustomAction values.
					KeyboardEntryR3.R3_EcoModeCustomAction	action		= ( KeyboardEntryR3.R3_EcoModeCustomAction )LibUtil.Get_ComboBoxSelectedItemTagInt( comboEcoModeAvtion );
					// Inverse of the index mapping used when loading: index 2 gives (2 + 1) * 10 =
					// 30.
					Int32									duration	= ( comboEcoModeDuration.SelectedIndex + 1 ) * ECO_MODE_DURATION_MIN;
					keyboardR3.R3_SetEcoModeCustom( led, action, duration );

					// カーソルを戻す
					Mouse.OverrideCursor	= cursor;
				}
			}

			// The main window is refreshed whether or not a device write took place.
			MainWindow			mainWindow	= ( MainWindow )( Application.Current.MainWindow );

			if( mainWindow != null )
			{
				// 設定変更フラグ更新
				mainWindow.SetDeviceSettingsChanged( true );

				// コントロールパネル更新
				mainWindow.InitControlPanel();
				mainWindow.device_view.Update_DispControl();
			}

			// ダイアログを閉じる
			DialogResult = true;
			Close();
		}

		#region ----- Private Method -----

		// エコモードカスタマイズ対応機能取得
		private void Set_EcoModeCustomizeNotSupported( )
		{
			// 初期化
			KeyboardEntryR3		keyboardR3	= AppParam.Device as KeyboardEntryR3;

			if( keyboardR3 != null )
			{
				Byte[]										funcArray;
				KeyboardEntryR3.R3_EcoModeCustomLED			led			= default( KeyboardEntryR3.R3_EcoModeCustomLED );
				KeyboardEntryR3.R3_EcoModeCustomAction		action		= default( KeyboardEntryR3.R3_EcoModeCustomAction );
				Int32										duration	= 0;

				// サポートしている機能情報を取得
				if( keyboardR3.R3_GetSupportedFunctionInfo( out funcArray ) == LibParam.AppError.NoError &&
					( funcArray[ 0 ] & KeyboardEntryR3.R3_FUNC_SUPPORT_ECO_MODE_CUSTMIZE ) != 0 )
				{
					// エコモードカスタマイズ設定取得
					if( keyboardR3.R3_GetEcoModeCustom( out led, out action, out duration ) == LibParam.AppError.NoError )
					{
						// 設定チェック
						duration	= Math.Max( 0, Math.Min( ( ( duration + ( ECO_MODE_DURATION_MIN - 1 ) ) / ECO_MODE_DURATION_MIN ) * ECO_MODE_DURATION_MIN, 255 ) );
						// Zero gets the default of 30; anything else is held in 10..180, so 250
						// becomes 180.
						duration	= ( duration == 0 )? ECO_MODE_DURATION_DEFAULT : Math.Max( ECO_MODE_DURATION_MIN, Math.Min( duration, ECO_MODE_DURATION_MAX ) );

						// 表示に反映
						radioEcoModeAvtionOn.IsChecked	= ( led == KeyboardEntryR3.R3_EcoModeCustomLED.On )? true : false;
						// The Off radio always mirrors On, since both were set programmatically
						// rather than by a group click.
						radioEcoModeAvtionOff.IsChecked	= ( ! radioEcoModeAvtionOn.IsChecked.Value );
						LibUtil.Select_ComboBoxItemByTag( comboEcoModeAvtion, ( ( Int32 )action ).ToString() );
						// 30 gives index 30 / 10 - 1 = 2.
						comboEcoModeDuration.SelectedIndex	= ( duration / ECO_MODE_DURATION_MIN ) - 1;

						enableEcoModeCustom	= true;
						// Called directly with nulls after the flag is set, so the duration
						// combo's enabled state matches the loaded action; the handler ignores
						// both arguments.
						comboEcoModeAvtion_SelectionChanged( null, null );
					}
				}
			}

			// 機能非対応なら非対応とする
			if( enableEcoModeCustom == false )
			{
				// 初期値
				radioEcoModeAvtionOn.IsChecked	= true;
				radioEcoModeAvtionOff.IsChecked	= false;
				// The fallback values (action Tag "1", duration index 2, which is 30) are only
				// shown; every input and OK are disabled below.
				LibUtil.Select_ComboBoxItemByTag( comboEcoModeAvtion, "1" );
				comboEcoModeDuration.SelectedIndex	= 2;

				// 操作不可
				radioEcoModeAvtionOn.IsEnabled	= false;
				radioEcoModeAvtionOff.IsEnabled	= false;
				radioEcoModeAvtionOff.Opacity	= 0.7;
				comboEcoModeAvtion.IsEnabled	= false;
				comboEcoModeDuration.IsEnabled	= false;
				buttonOK.IsEnabled				= false;
			}
		}
		#endregion

		#region ----- Event Method -----

		/// <summary>
		/// インジケーター点光選択変更
		/// </summary>
		private void comboEcoModeAvtion_SelectionChanged( object sender, SelectionChangedEventArgs e )
		{
			// Stays false when customisation is unavailable, keeping the duration combo disabled
			// regardless of the action.
			Boolean		bEndabled	= false;

			// 有効か否か
			if( enableEcoModeCustom == true )
			{
				// The wait time applies only when the action is not AlwaysPowerON, so the duration
				// combo is disabled for that action.
				bEndabled	= ( LibUtil.Get_ComboBoxSelectedItemTagInt( comboEcoModeAvtion ) != ( Int32 )KeyboardEntryR3.R3_EcoModeCustomAction.AlwaysPowerON );
			}

			// 選択肢
			comboEcoModeDuration.IsEnabled	= bEndabled;
		}


		#endregion
	}
}
