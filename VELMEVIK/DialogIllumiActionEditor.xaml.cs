/*
 * Edits one illumination action on the keyboard: its name, effect type, speed and colour. The
 * caller must set Tag to the action's Int32 index before the window loads. Window_Loaded reads
 * that action from the device, shows it, and stores a snapshot in orgActionParam. The Save button
 * writes the edited values back and replaces the snapshot; Undo reapplies it, so Undo returns to
 * the last loaded or saved state. OK and Cancel only close the window and send nothing; edits
 * reach the device only through Save.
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
	/// Interaction logic for DialogIllumiActionEditor.xaml
	/// </summary>
	public partial class DialogIllumiActionEditor : Window
	{
		/// <summary>
		/// Snapshot of the action as last loaded from or saved to the device; Undo restores the
		/// controls from it.
		/// </summary>
		private SelviRen.KeyboardEntryR3.ActionParam orgActionParam = new SelviRen.KeyboardEntryR3.ActionParam();
		/// <summary>
		/// The colour that Save will send, kept alongside the button brush so it is not read back
		/// from the brush.
		/// </summary>
		private Color		editActionColor		= Colors.Transparent;

		/// <summary>
		/// Constructor
		/// </summary>
		public DialogIllumiActionEditor( )
		{
			// 画面構築
			InitializeComponent();

			// 各種ウィンドウイベントのハンドラ登録
			PreviewKeyDown							+= HandleEsc;
			( ( MainWindow )( Application.Current.MainWindow ) ).CloseSubDialog += CloseDialogFromMain;

			// 初期化
			IDeviceEntry	device	= AppParam.Device;

			// アクション名のテキストボックス初期化
			edit_ActionName.Init( SelviRen.LibParam.CustomLimitEditMode.SYM_ZENKAKU );

			// アプリケーションテーマ適用
			Apply_AppTheme();
		}

		/// <summary>
		/// ウィンドウロード時のコールバック
		/// </summary>
		private void Window_Loaded( object sender, RoutedEventArgs e )
		{
			// 指定された編集アクションの設定を反映する
			LoaActionParam();

			// 初期表示にフォーカスを合わせる
			edit_ActionName.Focus();
		}

		/// <summary>
		/// アプリケーションテーマ適用
		/// </summary>
		private void Apply_AppTheme( )
		{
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
			this.button_cancel_Click( this, null );
		}


		/// <summary>
		/// マウス左ボタンが押された時のハンドラ
		/// </summary>
		private void Window_MouseLeftButtonDown( object sender, MouseButtonEventArgs e )
		{
			// ウィンドウ移動可能範囲を取得（暗いボーダー部だけは無効化）
			Rect	mobileArea	= new Rect( 0, 0, borderWindow.ActualWidth, borderWindow.ActualHeight );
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
			DialogResult = true;
			Close();
		}


		/// <summary>
		/// スライダーコントロールの値から編集中のイルミで使用しているエフェクト値を更新する
		/// </summary>
		private void Update_SliderText( System.Windows.Controls.Slider slider )
		{
			// スライダーがActionの速度ならTextBlockのActionの速度を更新する
			if( slider != null &&
				slider == slider_ActionSpeed )
			{
				// The cast truncates, so a slider value of 75.6 shows as "75%".
				label_ActionSpeed.Content = ( ( int )slider_ActionSpeed.Value ).ToString( ) + "%";
			}
		}

		/// <summary>
		/// スライダーが更新された時の処理を行う
		/// </summary>
		private void effectSlider_ValueChanged( object sender, RoutedPropertyChangedEventArgs<double> e )
		{
			Slider slider = sender as Slider;
			if( slider != null )
			{
				// Only the speed slider has a label, so any other slider passes through without
				// effect.
				Update_SliderText( slider );
			}
		}
		/// <summary>
		/// ColorPickerボタンが押された時のハンドラ
		/// </summary>
		private void Button_Click( object sender, RoutedEventArgs e )
		{

			// 点灯色変更
			if( sender == button_ActionColor )
			{
				// 初期化
				Color	orgColor	= editActionColor;

				// The local copy changes only when the picker returns NoError, so cancelling leaves
				// both the button and the stored colour unchanged.
				if( Call_ColorPickerDialog( ref orgColor ) == LibParam.AppError.NoError )
				{
					// The brush and the stored colour change together, keeping what is shown equal
					// to what Save sends.
					button_ActionColor.Background	= new SolidColorBrush( orgColor );
					editActionColor = orgColor;
				}
			}
		}




		// ColorPickerダイアログを呼び出す
		private LibParam.AppError Call_ColorPickerDialog( ref Color color )
		{
			// Stays at the cancelled value unless the picker returns true.
			LibParam.AppError	ret	= LibParam.AppError.CanceldByUser;
			
			// 初期化
			DialogColorPicker		dialog				= new DialogColorPicker();

			// The picker is positioned relative to this window before it is shown modally.
			LibUtil.DialogLocate( this, dialog, false );			// ダイアログ位置調整
			dialog.Owner		= this;
			dialog.selectColor	= color;						// 現在のLED反映色を設定

			// マスクイメージ表示
			grid_dialog_mask.Visibility	= Visibility.Visible;

			// ShowDialog returns a nullable bool, so only an explicit true counts as acceptance;
			// false or null leave the colour untouched.
			if( dialog.ShowDialog() == true )
			{
				color	= dialog.selectColor;
				ret		= LibParam.AppError.NoError;
			}

			// マスクイメージ解除
			grid_dialog_mask.Visibility	= Visibility.Hidden;

			return( ret );
		}

		/// <summary>
		/// 現在のイルミネーターの設定を指定の編集アクションに設定する
		/// </summary>
		private void LoaActionParam( )
		{
			// 初期化
			KeyboardEntryR3		keyboardR3	= AppParam.Device as KeyboardEntryR3;

			if( keyboardR3 != null )
			{
				// リストからデータを取得し表示に反映
                KeyboardEntryR3.ActionParam actionParam;
				// Tag is unboxed directly, so it must hold a boxed Int32; any other type throws
				// here.
				keyboardR3.X1_GetIlmEditAction( ( Int32 )this.Tag, out actionParam );
				ApplyActionParam( actionParam );
				// The snapshot is taken after the controls are filled, from the same parameter
				// object.
				orgActionParam = actionParam;
			}
		}
		/// <summary>
		/// LEDの取得した情報をコントロールに反映する
		/// </summary>
		private void ApplyActionParam( SelviRen.KeyboardEntryR3.ActionParam actionParam )
		{
			edit_ActionName.SetText( actionParam.Name );
			edit_ActionName.SelectAll();

			// エフェクトの種類をコンボボックスへ反映
			for( int i = 0; i < this.cmb_ActionType.Items.Count; ++i )
			{
				// Tags are converted with Convert.ToInt32, so string or numeric Tags both work; if
				// none matches, the previous selection stays.
				if( System.Convert.ToInt32( ( ( ComboBoxItem )this.cmb_ActionType.Items[ i ] ).Tag ) == ( int )actionParam.Type )
				{
					this.cmb_ActionType.SelectedIndex = i;
					break;
				}
			}

			// 光速度とバーの更新
			this.slider_ActionSpeed.Value = actionParam.Speed;
			// Called explicitly because the ValueChanged event does not fire when the value is
			// unchanged, which could leave the label stale.
			this.Update_SliderText( this.slider_ActionSpeed );

			// カラーコードのボタン背景を反映
			button_ActionColor.Background = new SolidColorBrush( actionParam.Color );
			this.editActionColor = actionParam.Color;
		}

		/// <summary>
		/// 入力された情報を編集アクションを保存する
		/// </summary>
		private void Send_ActiontParam( )
		{
			// 初期化
			KeyboardEntryR3		keyboardR3	= AppParam.Device as KeyboardEntryR3;
            SelviRen.KeyboardEntryR3.ActionParam actionParam = new SelviRen.KeyboardEntryR3.ActionParam();

            actionParam.Name = edit_ActionName.GetText();
            // A fixed fallback type, used when the combo has no selection.
            actionParam.Type = ( SelviRen.KeyboardEntryR3.X1_IllumiEffectType )4;

			// エフェクトタイプを設定
			if( cmb_ActionType.SelectedIndex != -1 && cmb_ActionType.SelectedItem != null )
            {
                // Reads the type from the selected item's Tag, the same mapping ApplyActionParam
                // uses in reverse.
                actionParam.Type = ( SelviRen.KeyboardEntryR3.X1_IllumiEffectType )System.Convert.ToInt32( ( ( ComboBoxItem )cmb_ActionType.SelectedItem ).Tag );
			}

			// カラーコード設定
            actionParam.Color = this.editActionColor;

			// 光速度
            actionParam.Speed = ( int )slider_ActionSpeed.Value;

			keyboardR3.X1_SetIlmEditAction( ( Int32 )this.Tag, actionParam );
			// After a save, Undo reverts to these saved values rather than to the ones first
			// loaded.
			orgActionParam = actionParam;

			// 設定変更フラグ更新
			MainWindow		mainWindow	= ( MainWindow )( Application.Current.MainWindow );
			if( mainWindow != null )
			{
				// Only marks settings as changed; unlike the eco-mode dialog, no control panel
				// refresh happens here.
				mainWindow.SetDeviceSettingsChanged( true );
			}
		}

		/// <summary>
		/// アクション名の編集ボタンが押された時の処理を行う
		/// </summary>
		private void button_ActionClick( object sender, RoutedEventArgs e )
		{
            // One handler serves both buttons and dispatches by sender; any other sender does
            // nothing.
            if( sender == button_SaveAction )
            {
                // キーボードに情報を送信する
				this.Send_ActiontParam();
            }
            else if( sender == button_UndoAction )
            {
                // 行った編集内容を取り消す
                this.ApplyActionParam( orgActionParam );
            }
		}
	}
}
