
/*
 * Edits one keyboard illumination effect in a dialog, picking the effect by the window's Tag as an
 * int index. On load it reads that effect from the device, fills the name box, type list, speed
 * and size sliders and gradient picker, and keeps that copy as the undo point. Save builds a new
 * effect from the controls, sends it to the device, makes it the new undo point and flags the main
 * window's settings as changed. Size controls are shown only for the four wave types. Handlers
 * subscribed in the constructor are removed again in Window_Closing.
 */
namespace VELMEVIK
{
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

/// <summary>
/// ダイアログ(イルミエフェクト編集)
/// </summary>
public partial class DialogIllumiEffectEditor : Window
{
	/// <summary>
	/// Last effect loaded from or sent to the device. Undo reapplies it, and Save takes its Size
	/// for types that have no size control. It stays default if the device is not a
	/// KeyboardEntryR3.
	/// </summary>
	private SelviRen.KeyboardEntryR3.EffectParam orgEffectParam;

	/// <summary>
	/// コンストラクタ
	/// </summary>
	public DialogIllumiEffectEditor()
	{
		this.InitializeComponent();
		// The same handler is removed in Window_Closing. Delegate equality compares target and
		// method, so the new delegate built there matches this one.
		this.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(this.HandleEsc);

		MainWindow parent = (MainWindow)Application.Current.MainWindow;
		// Lets the main window close this dialog through CloseSubDialog. The subscription is
		// dropped in Window_Closing so the main window no longer calls into a closed dialog.
		parent.CloseSubDialog += new MainWindow.CloseSubDialogHandler(this.CloseDialogFromMain);

		var device = AppParam.Device;

		// 文字入力
		edit_EffectName.Init(SelviRen.LibParam.CustomLimitEditMode.G1_Effect_name);

		// イベント追加
		gradationPicker.SelectChanged += this.gradationPicker_SelectChanged;

		// UI反映
		Apply_AppTheme();
	}

	/// <summary>
	/// ロード時の処理
	/// </summary>
	private void Window_Loaded(object sender, RoutedEventArgs e)
	{
		// Reads Tag, which must hold a boxed int by the time Loaded fires, or the cast inside
		// throws.
		this.InitLoadEffectParam();

		// 初期フォーカス
		this.edit_EffectName.Focus();
	}

	/// <summary>
	/// UI反映
	/// </summary>
	private void Apply_AppTheme()
	{
		// Any theme other than Dark uses the Light icon folder.
		string theme = AppParam.AppTheme == SelviRen.LibParam.AppTheme.Dark ? "Dark" : "Light";

		// 閉じるボタンのアイコン更新
		{
			string str = String.Format("pack://application:,,,/OBRARIX Software;component/Resource/{0}/icon-close@2x.png", theme);
			// Stretch None shows the icon at its own pixel size instead of scaling it to the
			// button.
			button_close.Content = new Image() { Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(str, UriKind.Absolute)), Stretch = System.Windows.Media.Stretch.None };
		}
	}

	/// <summary>
	/// ダイアログを閉じるとき
	/// </summary>
	private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
	{
		// Removes each handler the constructor added, so the picker and the main window stop
		// calling into this dialog once it closes.
		gradationPicker.SelectChanged -= this.gradationPicker_SelectChanged;
		this.PreviewKeyDown -= new System.Windows.Input.KeyEventHandler(this.HandleEsc);

		// メイン画面イベント削除
		MainWindow parent = (MainWindow)Application.Current.MainWindow;
		parent.CloseSubDialog -= new MainWindow.CloseSubDialogHandler(this.CloseDialogFromMain);
	}

	/// <summary>
	/// ESCキー押下したらダイアログを閉じる
	/// </summary>
	/// <param name="sender"></param>
	/// <param name="e"></param>
	private void HandleEsc(object sender, System.Windows.Input.KeyEventArgs e)
	{
		if (e.Key == System.Windows.Input.Key.Escape)
		{
			// Closes without setting DialogResult, unlike the cancel and OK buttons.
			this.Close();
		}
	}

	/// <summary>
	/// メイン画面指示イベントによるダイアログ終了
	/// </summary>
	/// <param name="sender"></param>
	/// <param name="e"></param>
	private void CloseDialogFromMain(object sender, EventArgs e)
	{
		// Goes through the cancel path so DialogResult is false, the same as when the user
		// cancels.
		button_cancel_Click(this, new RoutedEventArgs());
	}

	/// <summary>
	/// 左クリック押下で画面移動する
	/// </summary>
	private void Window_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
	{
		// 移動領域
		System.Windows.Rect rc = new System.Windows.Rect(0, 0, borderWindow.ActualWidth, borderWindow.ActualHeight);
		// Dragging starts only when the press falls inside borderWindow's own bounds.
		if (rc.Contains(e.GetPosition(borderWindow)))
		{
			DragMove();
		}
	}

	/// <summary>
	/// キャンセルボタン押下
	/// </summary>
	private void button_cancel_Click(object sender, RoutedEventArgs e)
	{
		DialogResult = false;
		Close();
	}

	/// <summary>
	/// OKボタン押下
	/// </summary>
	private void button_ok_Click(object sender, RoutedEventArgs e)
	{
		DialogResult = true;
		Close();
	}

	/// <summary>
	/// Shows the slider value truncated to an int with a percent sign, for example 37.8 shows as
	/// 37%. Sliders other than speed and size are ignored, as is null.
	/// </summary>
	private void Update_SliderText(Slider slider)
	{
		if (slider == null)
		{
			return;
		}

		if (slider == this.slider_EffectSpeed)
		{
			this.label_EffectSpeed.Content = ((int)slider_EffectSpeed.Value).ToString() + "%";
		}
		else if (slider == this.slider_EffectSizeValue)
		{
			this.label_EffectSizeValue.Content = ((int)slider_EffectSizeValue.Value).ToString() + "%";
		}
	}

	private void effectSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
	{
		Slider slider = sender as Slider;

		// スライダーの数値表示
		if (slider != null)
		{
			Update_SliderText(slider);
		}
	}

	private void Button_Click(object sender, RoutedEventArgs e)
	{
		// Opens the picker on the gradient's currently selected color. On OK both the swatch
		// button and that gradient handle take the new color; on cancel nothing changes.
		if (sender == this.button_EffectColor)
		{
			System.Windows.Media.Color color = gradationPicker.GetSelectedColor();

			// 色設定ダイアログ表示
			if (Call_ColorPickerDialog(ref color) == SelviRen.LibParam.AppError.NoError)
			{
				button_EffectColor.Background = new SolidColorBrush(color);
				gradationPicker.SetSelectedColor(color);	// 色を反映
			}
		}
	}

	private void gradationPicker_SelectChanged(object sender, EventArgs e)
	{
		// Keeps the swatch button showing the color of whichever gradient handle is now selected.
		button_EffectColor.Background = new SolidColorBrush(gradationPicker.GetSelectedColor());
	}

	/// <summary>
	/// 色を指定するダイアログ
	/// </summary>
	private SelviRen.LibParam.AppError Call_ColorPickerDialog(ref System.Windows.Media.Color color)
	{
		DialogColorPicker dialog = new DialogColorPicker();
		SelviRen.LibUtil.DialogLocate(this, dialog);
		dialog.Owner = this;
		dialog.selectColor = color;
		// The mask is visible only while the modal picker is open and is hidden again once
		// ShowDialog returns.
		grid_dialog_mask.Visibility = Visibility.Visible;
		var result = dialog.ShowDialog();
		grid_dialog_mask.Visibility = Visibility.Collapsed;
		// Anything but true counts as CanceldByUser, and color is then left unchanged.
		SelviRen.LibParam.AppError error = result.Value ? SelviRen.LibParam.AppError.NoError : SelviRen.LibParam.AppError.CanceldByUser;
		if (error == SelviRen.LibParam.AppError.NoError)
		{
			color = dialog.selectColor;
		}
		return error;
	}

	private void Add_ButtonClick(object sender, RoutedEventArgs e)
	{
		this.gradationPicker.Append_GradientHandle();
		this.Update_HandleAppendDelete();
	}

	private void Update_HandleAppendDelete()
	{
		// Add is enabled below ten handles and delete above one. For example, at 10 handles only
		// delete works, and at 1 handle only add works.
		this.button_add.IsEnabled = this.gradationPicker.GetHandleCount() < 10;
		this.button_del.IsEnabled = this.gradationPicker.GetHandleCount() > 1;
	}

	private void Del_ButtonClick(object sender, RoutedEventArgs e)
	{
		this.gradationPicker.Delete_GradientHandle();
		this.Update_HandleAppendDelete();
	}

	private void button_EffectClick(object sender, RoutedEventArgs e)
	{
		if (sender == button_SaveEffect)
		{
			this.Send_EffectParam();
		}
		else if (sender == button_UndoEffect)
		{
			// Reverts the controls to the last loaded or saved effect without sending anything to
			// the device.
			ApplyEffectParam(orgEffectParam);
		}
	}

	private void InitLoadEffectParam()
	{
		SelviRen.KeyboardEntryR3 device = AppParam.Device as SelviRen.KeyboardEntryR3;
		if (device != null)
		{
			SelviRen.KeyboardEntryR3.EffectParam t;
			device.X1_GetIlmEditEffect((int)Tag, out t);
			// Passing init as true makes the size slider take the stored Size even when the type
			// is not a wave type.
			ApplyEffectParam(t, true);
			orgEffectParam = t;
		}
	}

	/// <summary>
	/// エフェクトパラメータをUIに反映する
	/// </summary>
	/// <param name="effectParam"></param>
	private void ApplyEffectParam(SelviRen.KeyboardEntryR3.EffectParam effectParam, bool init = false)
	{
		this.edit_EffectName.SetText(effectParam.Name);
		this.edit_EffectName.SelectAll();

		// Selects the item whose Tag, as an int, equals the effect type. If no item matches, the
		// previous selection stays.
		for (int i = 0; i < cmb_EffectType.Items.Count; i++)
		{
			if (Convert.ToInt32(((ComboBoxItem)cmb_EffectType.Items[i]).Tag) == (int)(effectParam.Type))
			{
				cmb_EffectType.SelectedIndex = i;
				break;
			}
		}
		this.slider_EffectSpeed.Value = effectParam.Speed;
		Update_SliderText(slider_EffectSpeed);
		// とりあえず、前に定義されているものは初期化する
		if (init ||
			(effectParam.Type == SelviRen.KeyboardEntryR3.X1_IllumiEffectType.RightWave ||
					effectParam.Type == SelviRen.KeyboardEntryR3.X1_IllumiEffectType.LeftWave ||
					effectParam.Type == SelviRen.KeyboardEntryR3.X1_IllumiEffectType.UpWave ||
					effectParam.Type == SelviRen.KeyboardEntryR3.X1_IllumiEffectType.DownWave))
		{
			// For non-wave types after init, the slider keeps its current value rather than the
			// stored Size.
			this.slider_EffectSizeValue.Value = effectParam.Size;
		}
		Update_SliderText(slider_EffectSizeValue);

		// エフェクトのグラデーション
		this.gradationPicker.SetGradient(effectParam.gradCount, effectParam.gradPosition, effectParam.gradColor);

		// Re-evaluates the add and delete buttons because SetGradient may change the handle count.
		this.Update_HandleAppendDelete();

		// サイズがあるタイプはサイズが選べるように変更する
		Update_EffectSizeStatus();
	}

	/// <summary>
	/// エフェクトの編集をゲームキーボードに送る
	/// </summary>
	private void Send_EffectParam()
	{
		SelviRen.KeyboardEntryR3 device = AppParam.Device as SelviRen.KeyboardEntryR3;
		SelviRen.KeyboardEntryR3.EffectParam effectParam = new SelviRen.KeyboardEntryR3.EffectParam();

		effectParam.Name = this.edit_EffectName.GetText();
		// Falls back to Fade (Stable) when nothing is selected.
		effectParam.Type = SelviRen.KeyboardEntryR3.X1_IllumiEffectType.Fade;
		if (this.cmb_EffectType.SelectedIndex != -1 && this.cmb_EffectType.SelectedItem != null)
		{
			effectParam.Type = (SelviRen.KeyboardEntryR3.X1_IllumiEffectType)(Convert.ToInt32(((ComboBoxItem)((this.cmb_EffectType).SelectedItem)).Tag));
		}
		effectParam.Speed = (int)this.slider_EffectSpeed.Value;
		// Only wave types take Size from the slider. Other types send the Size last loaded or
		// saved, since their size control is hidden.
		effectParam.Size = (effectParam.Type == SelviRen.KeyboardEntryR3.X1_IllumiEffectType.RightWave ||
				effectParam.Type == SelviRen.KeyboardEntryR3.X1_IllumiEffectType.LeftWave ||
				effectParam.Type == SelviRen.KeyboardEntryR3.X1_IllumiEffectType.UpWave ||
				effectParam.Type == SelviRen.KeyboardEntryR3.X1_IllumiEffectType.DownWave) ? (int)this.slider_EffectSizeValue.Value : orgEffectParam.Size;

		// エフェクトのグラデーション
		this.gradationPicker.GetGradient(ref effectParam.gradCount, ref effectParam.gradPosition, ref effectParam.gradColor);

		// Tag picks the effect slot to overwrite, the same index that InitLoadEffectParam read
		// from.
		device.X1_SetIlmEditEffect((int)Tag, effectParam);

		// The sent values become the undo point, so Undo after Save returns to the saved effect,
		// not the one first loaded.
		orgEffectParam = effectParam;

		// 設定変更状態を更新
		MainWindow parent = (MainWindow)Application.Current.MainWindow;
		if (parent != null)
		{
			parent.SetDeviceSettingsChanged(true);
		}
	}

	/// <summary>
	/// エフェクトのサイズを設定できるか判断
	/// </summary>
	private void Update_EffectSizeStatus()
	{
		Visibility visibility = Visibility.Collapsed;
		if (cmb_EffectType != null)
		{
			// The range check covers the case of no selection (-1), which leaves the size controls
			// collapsed.
			if (0 <= cmb_EffectType.SelectedIndex && cmb_EffectType.SelectedIndex < cmb_EffectType.Items.Count)
			{
				SelviRen.KeyboardEntryR3.X1_IllumiEffectType effectType = (SelviRen.KeyboardEntryR3.X1_IllumiEffectType)(Convert.ToInt32(((ComboBoxItem)cmb_EffectType.Items[cmb_EffectType.SelectedIndex]).Tag));
				visibility = (effectType == SelviRen.KeyboardEntryR3.X1_IllumiEffectType.RightWave ||
				effectType == SelviRen.KeyboardEntryR3.X1_IllumiEffectType.LeftWave ||
				effectType == SelviRen.KeyboardEntryR3.X1_IllumiEffectType.UpWave ||
				effectType == SelviRen.KeyboardEntryR3.X1_IllumiEffectType.DownWave) ? Visibility.Visible : Visibility.Collapsed;
			}
		}
		// The null checks let this run even if some named controls are not yet assigned.
		if (label_EffectSize != null)
			label_EffectSize.Visibility = visibility;
		if (label_EffectSizeValue != null)
			label_EffectSizeValue.Visibility = visibility;
		if (slider_EffectSizeValue != null)
			slider_EffectSizeValue.Visibility = visibility;

	}

	private void EffectTypeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
	{
		// Changing the type only toggles the size controls' visibility. The values themselves are
		// read on Save.
		Update_EffectSizeStatus();
	}
}
}
