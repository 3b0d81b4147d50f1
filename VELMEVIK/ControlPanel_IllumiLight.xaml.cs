/*
 * Drives a WPF user control that edits a keyboard's lighting: the normal and idle lighting modes,
 * an idle timeout, a per-scene display side on GX1P devices, and per-key effects, actions or
 * colours chosen from a 3-by-7 grid of buttons. The grid's selection is kept in each button's
 * IsTabStop flag, read back by GetEffectButtonSelect and used by ApplyKeySelect to change selected
 * keys and by ApplyKeyDraw to paint the keyboard preview. Changes are written into the shared
 * KeyboardEntryR3 object from AppParam.Device, sent through Send_KeyboardCommand or the device's
 * own send methods, and flagged as unsaved on the main window. Init_PanelItem picks menus or combo
 * boxes by device generation, and Update_LeftPaint re-syncs the controls from the device. A
 * picture import samples an image once per key and stores the resulting colours as custom key
 * effects.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Markup;
using System.Windows.Media.Animation;

using SelviRen;
using static SelviRen.LibParam;

using Res = VELMEVIK.Properties.Resources;

namespace VELMEVIK
{
	/// <summary>
	/// ControlPanel_IllumiLight.xaml の相互作用ロジック
	/// </summary>
	public partial class ControlPanel_IllumiLight : UserControl
	{
		/// <summary>
		/// Folder or file the image dialog opens on. It starts as the desktop folder with a
		/// trailing separator and becomes the last chosen file, so the next import dialog opens in
		/// that file's folder with its name filled in. Being static, it is shared by every instance
		/// of the panel.
		/// </summary>
		private static String ImagePath = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory) + Path.DirectorySeparatorChar;

		/// <summary>
		/// Owning panel, found in Panel_Loaded by walking up StackPanel, Grid and ControlPanel;
		/// Send_KeyboardCommand reads its _InitializedItem flag, so commands can only go out after
		/// the panel has loaded.
		/// </summary>
		ControlPanel controlPanel;
		/// <summary>
		/// Last index passed to SetEffectButtonSelect, or -1 before the first call;
		/// EffectButton_Click reads it before changing the selection so that a cancelled colour
		/// pick can restore the earlier button.
		/// </summary>
		int LastEffectSelect = -1;

		// Effect Button list
		Button[] effectButtonList = new Button[00];

		/// <summary>
		/// Buttons per row of the grid. Row 0 (indices 0-6) holds Off and the six editable slots,
		/// row 1 (7-13) the standard colours and row 2 (14-20) the custom colours, so an index
		/// divided by 7 gives its row and the remainder its position.
		/// </summary>
		const int BUT_COL_NUM = 7;

		/// <summary>
		/// Icon for each effect type, filled in Panel_Initialized; Update_EffectButtonFace looks up
		/// every slot's type here with no fallback, so each slot type must be one of the six
		/// registered keys.
		/// </summary>
		Dictionary<KeyboardEntryR3.X1_IllumiEffectType, BitmapImage> FxImage = new Dictionary<KeyboardEntryR3.X1_IllumiEffectType, BitmapImage>();
		/// <summary>
		/// Icon currently shown on each of the six editable slots, indexed by slot 0-5;
		/// ApplyKeyDraw indexes it with the integer value of a key's effect.
		/// </summary>
		BitmapImage[] FxBrush = new BitmapImage[6];
		/// <summary>
		/// Display names of the six slots in slot order, rebuilt by Update_EffectButtonFace; button
		/// n of row 0 shows FxName[n - 1] as its tooltip, and key tooltips index it by the integer
		/// value of the key's effect.
		/// </summary>
		List<string> FxName = new List<string>();

		/// <summary>
		/// Index of the first editable slot button; the editor dialogs receive the button index
		/// minus this value as the slot number, so button 1 is slot 0 and button 6 is slot 5.
		/// </summary>
		const Int32 X1_ILLUMI_CUSTOM_INDEX = 1;

		/// <summary>
		/// Sets up the side selector with four tabs at 48 units each (192 wide), lays the 21 grid
		/// buttons into effectButtonList in row order, selects the first editable slot, and paints
		/// rows 1 and 2 from the shared standard and custom colour tables.
		/// </summary>
		public ControlPanel_IllumiLight()
		{
			InitializeComponent();
			String[] tabStr = { VELMEVIK.Properties.Resources.Remap1, VELMEVIK.Properties.Resources.Remap2, VELMEVIK.Properties.Resources.Remap3, VELMEVIK.Properties.Resources.Remap4 };
			this.illumiDisplaySide.Width = 48 * tabStr.Length;
			this.illumiDisplaySide.Init(tabStr, 0, CustomSwitch.DrawStyle.Sellector);

			// Create Effect Button List
			effectButtonList = new Button[7 + (BUT_COL_NUM * 2)];
			// Row 0: Off followed by the six editable slots.
			this.effectButtonList[0] = this.IllmiEffect0x;
			this.effectButtonList[1] = this.IllmiEffect1x;
			this.effectButtonList[2] = this.IllmiEffect2x;
			this.effectButtonList[3] = this.IllmiEffect3x;
			this.effectButtonList[4] = this.IllmiEffect4x;
			this.effectButtonList[5] = this.IllmiEffect5x;
			this.effectButtonList[6] = this.IllmiEffect6x;

			// Row 1: the seven standard colour buttons.
			this.effectButtonList[7] = this.IllmiEffectB0;
			this.effectButtonList[8] = this.IllmiEffectB1;
			this.effectButtonList[9] = this.IllmiEffectB2;
			this.effectButtonList[10] = this.IllmiEffectB3;
			this.effectButtonList[11] = this.IllmiEffectB4;
			this.effectButtonList[12] = this.IllmiEffectB5;
			this.effectButtonList[13] = this.IllmiEffectB6;

			// Row 2: the seven custom colour buttons.
			this.effectButtonList[14] = this.IllmiEffectU0;
			this.effectButtonList[15] = this.IllmiEffectU1;
			this.effectButtonList[16] = this.IllmiEffectU2;
			this.effectButtonList[17] = this.IllmiEffectU3;
			this.effectButtonList[18] = this.IllmiEffectU4;
			this.effectButtonList[19] = this.IllmiEffectU5;
			this.effectButtonList[20] = this.IllmiEffectU6;
			SetEffectButtonSelect(X1_ILLUMI_CUSTOM_INDEX + 0);

			for (int i = 0; i < effectButtonList.Length; ++i)
			{
				// Each button gets its own ToolTip with no content; IllmiEffect_ToolTipOpening
				// fills it in when it opens, and cancels it when no text applies.
				var toolTip = new ToolTip();
				toolTip.Content = null;
				toolTip.FontFamily = new System.Windows.Media.FontFamily("Segoe UI");
				this.effectButtonList[i].ToolTip = toolTip;
			}

			for (int i = 0; i < BUT_COL_NUM; ++i)
			{
				effectButtonList[(BUT_COL_NUM * 1) + i].Background = new SolidColorBrush(AppParam.StanderdColor[i]);
			}

			for (int i = 0; i < BUT_COL_NUM; ++i)
			{
				// Transparent marks a custom slot that has never been defined; it is painted black
				// here but still counts as unset, so clicking it opens the colour picker.
				Color fillColor = (AppParam.CustomColor[i] != Colors.Transparent ? AppParam.CustomColor[i] : Colors.Black);
				effectButtonList[(BUT_COL_NUM * 2) + i].Background = new SolidColorBrush(fillColor);
			}
		}

		/// <summary>
		/// Registers the icon for each of the six effect types and sets the effect/action switch
		/// from the stored mode. Clear comes first because Dictionary.Add throws on a duplicate key
		/// if this runs again.
		/// </summary>
		private void Panel_Initialized(object sender, EventArgs e)
		{
			// Marks the first editable slot as selected, the same button the constructor selects.
			IllmiEffect1x.IsTabStop = true;

			FxImage.Clear();
			FxImage.Add(KeyboardEntryR3.X1_IllumiEffectType.RightWave, new BitmapImage(new Uri("pack://application:,,,/OBRARIX Software;component/Resource/fx_icon/fx_icon_rightarrow.png", UriKind.Absolute)));
			FxImage.Add(KeyboardEntryR3.X1_IllumiEffectType.LeftWave, new BitmapImage(new Uri("pack://application:,,,/OBRARIX Software;component/Resource/fx_icon/fx_icon_leftarrow.png", UriKind.Absolute)));
			FxImage.Add(KeyboardEntryR3.X1_IllumiEffectType.UpWave, new BitmapImage(new Uri("pack://application:,,,/OBRARIX Software;component/Resource/fx_icon/fx_icon_uparrow.png", UriKind.Absolute)));
			FxImage.Add(KeyboardEntryR3.X1_IllumiEffectType.DownWave, new BitmapImage(new Uri("pack://application:,,,/OBRARIX Software;component/Resource/fx_icon/fx_icon_downarrow.png", UriKind.Absolute)));
			FxImage.Add(KeyboardEntryR3.X1_IllumiEffectType.Fade, new BitmapImage(new Uri("pack://application:,,,/OBRARIX Software;component/Resource/fx_icon/fx_icon_fade.png", UriKind.Absolute)));
			FxImage.Add(KeyboardEntryR3.X1_IllumiEffectType.Line, new BitmapImage(new Uri("pack://application:,,,/OBRARIX Software;component/Resource/fx_icon/fx_icon_line.png", UriKind.Absolute)));

			// Item 0 is effect and item 1 is action; the selected index is the mode stored in
			// AppParam.IllumiEffectActionMode.
			String[] cmbArrayStr = { VELMEVIK.Properties.Resources.IllumiEffect, VELMEVIK.Properties.Resources.IllumiAction };
			this.effectActionSelector.Init(cmbArrayStr, 0, CustomSwitch.DrawStyle.Sellector);
			this.effectActionSelector.SetSelectItem(AppParam.IllumiEffectActionMode);
			this.comboBoxNormalEffect.SelectedIndex = 0;
			this.comboBoxIdleEffect.SelectedIndex = 0;
		}

		/// <summary>
		/// Looks up the owning ControlPanel and subscribes the selector and tooltip handlers;
		/// Panel_Unloaded removes the same ones, so a panel loaded several times never holds
		/// duplicate subscriptions.
		/// </summary>
		private void Panel_Loaded(object sender, RoutedEventArgs e)
		{
			// The casts assume the panel sits in a StackPanel inside a Grid whose parent is the
			// ControlPanel; any other layout throws an InvalidCastException or leaves controlPanel
			// null.
			this.controlPanel = ((Grid)((StackPanel)this.Parent).Parent).Parent as ControlPanel;

			this.illumiDisplaySide.SelectChanged += new CustomSwitch.SelectChangedHandler(this.Switch_SelectChanged);
			for (int i = 0; i < effectButtonList.Length; ++i)
			{
				this.effectButtonList[i].ToolTipOpening += this.IllmiEffect_ToolTipOpening;
			}
			this.effectActionSelector.SelectChanged += new CustomSwitch.SelectChangedHandler(this.Switch_SelectChanged);
		}

		private void Panel_Unloaded(object sender, RoutedEventArgs e)
		{
			// A new delegate for the same target and method compares equal, so this removes the
			// handler added in Panel_Loaded.
			this.illumiDisplaySide.SelectChanged -= new CustomSwitch.SelectChangedHandler(this.Switch_SelectChanged);
			for (int i = 0; i < effectButtonList.Length; ++i)
			{
				this.effectButtonList[i].ToolTipOpening -= this.IllmiEffect_ToolTipOpening;
			}
			this.effectActionSelector.SelectChanged -= new CustomSwitch.SelectChangedHandler(this.Switch_SelectChanged);
		}

		/// <summary>
		/// Prepares the panel for the current device: GX1P keyboards get the scene side selector
		/// and the effect menus, other generations get trimmed combo boxes, and then every control
		/// is re-synced from the device.
		/// </summary>
		public void Init_PanelItem()
		{
			KeyboardEntryR3 keyboard = AppParam.Device as KeyboardEntryR3;

			// Both collaboration menu items are shown only when the device reports the Pattern160
			// effect as enabled.
			MenuItem_CollaboCNT_N.Visibility = MenuItem_CollaboCNT_I.Visibility = keyboard.IsEnableItem(KeyboardEntryR3.X1_IllumiEffect.Pattern160) ? Visibility.Visible : Visibility.Collapsed;

			if (keyboard.keyboardGx1Generation == KeyboardEntryR3.R3_KeyboardGx1Generation.GX1P)
			{
				this.illumiDisplaySide.Visibility = Visibility.Visible;

				int SelectNo;
				KeyboardEntryR3.GX1_SceneParam param;

				// The side selector shows the SceneLED value stored for the currently selected
				// scene.
				keyboard.GX1_GetSceneSelect(out SelectNo);
				keyboard.GX1_GetSceneParam(out param);
				this.illumiDisplaySide.SetSelectItem(param.Param[SelectNo].SceneLED);

				UpdateEffectMenuTitle(menuItemNormalEffect, keyboard.NormalMode);
				UpdateEffectMenuTitle(menuItemIdleEffect, keyboard.IdleMode);
				comboBoxNormalEffect.Visibility = comboBoxIdleEffect.Visibility = Visibility.Collapsed;
				menuNormalEffect.Visibility = menuIdleEffect.Visibility = Visibility.Visible;
			}
			else
			{
				this.illumiDisplaySide.Visibility = Visibility.Collapsed;
				this.illumiDisplaySide.SetSelectItem(0);

				while (comboBoxNormalEffect.Items.Count > 18) comboBoxNormalEffect.Items.RemoveAt(18);
				while (comboBoxIdleEffect.Items.Count > 16) comboBoxIdleEffect.Items.RemoveAt(16);
				// The trims above leave 18 normal and 16 idle entries; removed items are gone for
				// the life of this panel, and the combo boxes take the place of the menus.
				comboBoxNormalEffect.Visibility = comboBoxIdleEffect.Visibility = Visibility.Visible;
				menuNormalEffect.Visibility = menuIdleEffect.Visibility = Visibility.Collapsed;
			}
			// Reads modes and idle time back from the device, then refreshes slot icons, the
			// colour-picker mask and the editor button state.
			this.Update_LeftPaint();
			this.Update_EffectButtonFace();
			this.Update_SwitchSelected();
			this.Update_EffectButtonSelect();
		}

		/// <summary>
		/// Sends the lighting settings only when the device is enabled and the owning panel has
		/// finished initialising; otherwise nothing is sent and NoError is returned. After a send,
		/// the main window is marked as having unsaved changes whatever the send returned.
		/// </summary>
		private AppError Send_KeyboardCommand()
		{
			AppError result = AppError.NoError;

			KeyboardEntryR3 keyboard = AppParam.Device as KeyboardEntryR3;
			if (keyboard.IsEnable() && controlPanel._InitializedItem)
			{
				// キーボード本体へコマンド送信
				result = keyboard.Send_IllumiLightSettings();
				// セーブされていない項目が変更された状態にする
				var mainWindow = Application.Current.MainWindow as MainWindow;
				if (mainWindow != null)
				{
					mainWindow.SetDeviceSettingsChanged(true);
				}
			}
			return result;
		}

		/// <summary>
		/// Applies the effect/action switch: effect mode (0) enables the colour picker, action mode
		/// dims it to 30% and shows a mask over it. Colours have no meaning for actions, so a
		/// selected colour button (index 7 to 20) is replaced by Off (0). Any non-zero switch value
		/// is stored as 1.
		/// </summary>
		private void Update_SwitchSelected()
		{
			Int32 selectActionMode = this.effectActionSelector.GetSelectItem();
			if (selectActionMode == 0)
			{
				this.grid_ColorPicker.Opacity = 1;
				this.grid_ColorPickerMask.Visibility = Visibility.Collapsed;
			}
			else
			{
				Int32 buttonIndex = this.GetEffectButtonSelect();
				if ((BUT_COL_NUM * 1) <= buttonIndex && buttonIndex < (BUT_COL_NUM * 3))
				{
					this.SetEffectButtonSelect(0);
				}
				this.grid_ColorPicker.Opacity = 0.3;
				this.grid_ColorPickerMask.Visibility = Visibility.Visible;
			}
			AppParam.IllumiEffectActionMode = (selectActionMode != 0) ? 1 : 0;
			this.InvalidateIllumi();
		}

		/// <summary>
		/// Custom per-key lighting applies only while the normal mode is None on GX1P, or while
		/// combo index 1 is selected on other generations. Setting the combo raises
		/// SelectionChanged, which sends the command.
		/// </summary>
		private void Change_ToEffectToCustom()
		{
			KeyboardEntryR3 keyboard = AppParam.Device as KeyboardEntryR3;
			if (keyboard != null && keyboard.keyboardGx1Generation == KeyboardEntryR3.R3_KeyboardGx1Generation.GX1P)
			{
				keyboard.NormalMode = KeyboardEntryR3.X1_IllumiEffect.None;
				UpdateEffectMenuTitle(menuItemNormalEffect, KeyboardEntryR3.X1_IllumiEffect.None);
				// GX1P uses menus, which raise no SelectionChanged, so the command is sent here
				// directly.
				this.Send_KeyboardCommand();
			}
			else if (this.comboBoxNormalEffect.SelectedIndex != 1) this.comboBoxNormalEffect.SelectedIndex = 1;
			this.InvalidateIllumi();
		}

		/// <summary>
		/// Shared handler for both switches. Changing effect/action mode updates the mask, forces
		/// the custom normal mode and reloads the six slot faces, since the slots then show actions
		/// instead of effects or the reverse. Changing the display side stores it for the current
		/// scene.
		/// </summary>
		private void Switch_SelectChanged(Object sender, EventArgs e)
		{
			KeyboardEntryR3 keyboard = AppParam.Device as KeyboardEntryR3;
			if (sender == this.effectActionSelector)
			{
				Update_SwitchSelected();
				this.Change_ToEffectToCustom();
				Update_EffectButtonFace();
				return;
			}

			if (sender == illumiDisplaySide)
			{
				this.Send_Scene(illumiDisplaySide.GetSelectItem());
			}
		}

		/// <summary>
		/// Updates the label on every move but sends only when the value differs from the device,
		/// so Update_LeftPaint setting the slider to the device's own value sends nothing unless
		/// that value had to be clamped.
		/// </summary>
		private void IdleTimeSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			KeyboardEntryR3 keyboard = AppParam.Device as KeyboardEntryR3;
			if (keyboard.IsEnable())
			{
				this.Update_SliderLabel();

				if (keyboard.IdleEnterTime != IdleTimeSlider.Value)
				{
					keyboard.IdleEnterTime = (Int32)IdleTimeSlider.Value;
					this.Send_KeyboardCommand();
				}
			}
		}

		private void Update_SliderLabel()
		{
			Int32 IdleTimeSliderValue = (Int32)IdleTimeSlider.Value;
			// A value of 0 shows the OFF text; any other value is followed by the minutes unit,
			// e.g. 5 gives 5 plus that unit.
			IdleTimeLabel.Content = (IdleTimeSliderValue == 0) ? VELMEVIK.Properties.Resources.IllumiLightingIdleOFF : IdleTimeSliderValue.ToString() + Res.IllumiLightingIdleAfterUnitMin;
		}

		/// <summary>
		/// Selects the clicked button and switches the normal mode to custom, then sets the paint
		/// colour: a standard colour button copies its colour, a defined custom slot copies its
		/// colour, and an undefined custom slot (Transparent) opens the picker first. buttonIndex
		/// starts at Int32.MaxValue so a sender not in the grid matches no colour range.
		/// </summary>
		private void EffectButton_Click(object sender, RoutedEventArgs e)
		{
			Int32 lastEffectSelect = this.LastEffectSelect;
			Int32 buttonIndex = Int32.MaxValue;
			for (int i = 0; i < effectButtonList.Length; ++i)
			{
				if (effectButtonList[i] == sender)
				{
					buttonIndex = i;
					this.SetEffectButtonSelect(i);
					this.Change_ToEffectToCustom();
					break;
				}
			}

			if ((BUT_COL_NUM * 1) <= buttonIndex && buttonIndex < (BUT_COL_NUM * 2))
			{
				// E.g. button 10 is standard colour 3.
				buttonIndex -= (BUT_COL_NUM * 1);
				AppParam.SelectColor = AppParam.StanderdColor[buttonIndex];
			}
			else if ((BUT_COL_NUM * 2) <= buttonIndex && buttonIndex < (BUT_COL_NUM * 3))
			{
				// E.g. button 16 is custom slot 2.
				buttonIndex -= (BUT_COL_NUM * 2);
				if (AppParam.CustomColor[buttonIndex] == Colors.Transparent)
				{
					Color selectColor = AppParam.SelectColor;
					// The picker starts from the current paint colour; on OK the colour is stored
					// in the slot and painted on its button, on cancel the previously selected
					// button is selected again.
					if (Call_ColorPickerDialog(ref selectColor) == AppError.NoError)
					{
						AppParam.CustomColor[buttonIndex] = selectColor;
						AppParam.SelectColor = selectColor;
						effectButtonList[(BUT_COL_NUM * 2) + buttonIndex].Background = new SolidColorBrush(AppParam.SelectColor);
					}
					else
					{
						SetEffectButtonSelect(lastEffectSelect);
					}
				}
				else
				{
					AppParam.SelectColor = AppParam.CustomColor[buttonIndex];
				}
			}
		}

		/// <summary>
		/// A double-click acts like the editor button for the current selection.
		/// </summary>
		private void EffectButton_DoubleClick(object sender, MouseButtonEventArgs e)
		{
			this.EffectEditor_ButtonClick(sender, null);
		}

		/// <summary>
		/// Shows the colour picker modally over a masked main window, starting from selectColor and
		/// writing the chosen colour back only on OK; cancel returns CanceldByUser and leaves
		/// selectColor untouched.
		/// </summary>
		private AppError Call_ColorPickerDialog(ref Color selectColor)
		{
			AppError result = AppError.NoError;

			var MainWindow = (Application.Current.MainWindow as MainWindow);
			KeyboardEntryR3 keyboard = (KeyboardEntryR3)AppParam.Device;
			if (MainWindow != null && keyboard.IsEnable())
			{
				DialogColorPicker dialog = new DialogColorPicker();
				LibUtil.DialogLocate(MainWindow, dialog);
				// オーナーを指定する。指定しなくても動作するが、何もしないとメインウィンドウの中央にならない。
				dialog.Owner = Window.GetWindow(this);
				dialog.selectColor = selectColor;
				MainWindow.SetDialogMask(true);

				Boolean? isClickOK = dialog.ShowDialog();
				// Only an explicit OK counts as success. With no main window or no enabled device,
				// this returns NoError and leaves the colour unchanged.
				result = (isClickOK.Value) ? AppError.NoError : AppError.CanceldByUser;
				if (result == AppError.NoError)
				{
					selectColor = dialog.selectColor;
				}
				MainWindow.SetDialogMask(false);
			}
			return result;
		}

		/// <summary>
		/// Opens the editor for the selected button after forcing the custom normal mode. Slot
		/// buttons 1-6 open the effect or action editor according to the switch, with the slot
		/// number 0-5 in Tag; custom colour buttons reopen the picker from the stored colour so a
		/// defined colour can be changed. Off and standard colour buttons do nothing, the same
		/// ranges for which Update_EffectButtonSelect enables buttonEA.
		/// </summary>
		private void EffectEditor_ButtonClick(object sender, RoutedEventArgs e)
		{
			var MainWindow = (Application.Current.MainWindow as MainWindow);
			KeyboardEntryR3 keyboard = (KeyboardEntryR3)AppParam.Device;
			if (keyboard.IsEnable() && MainWindow != null)
			{
				this.Change_ToEffectToCustom();
				Int32 buttonIndex = this.GetEffectButtonSelect();
				if (X1_ILLUMI_CUSTOM_INDEX + 0 <= buttonIndex && buttonIndex < BUT_COL_NUM)
				{
					if (this.effectActionSelector.GetSelectItem() == 0)
					{
						var dialogEffectEditor = new DialogIllumiEffectEditor();
						LibUtil.DialogLocate(MainWindow, dialogEffectEditor);
						// オーナーを指定する。指定しなくても動作するが、何もしないとメインウィンドウの中央にならない。
						dialogEffectEditor.Owner = Window.GetWindow(this);
						// E.g. button 3 passes Tag 2.
						dialogEffectEditor.Tag = this.GetEffectButtonSelect() - X1_ILLUMI_CUSTOM_INDEX;
						MainWindow.SetDialogMask(true);
						dialogEffectEditor.ShowDialog();
						MainWindow.SetDialogMask(false);
					}
					else
					{
						var dialogEffectEditor = new DialogIllumiActionEditor();
						LibUtil.DialogLocate(MainWindow, dialogEffectEditor);
						// オーナーを指定する。指定しなくても動作するが、何もしないとメインウィンドウの中央にならない。
						dialogEffectEditor.Owner = Window.GetWindow(this);
						dialogEffectEditor.Tag = this.GetEffectButtonSelect() - X1_ILLUMI_CUSTOM_INDEX;
						MainWindow.SetDialogMask(true);
						dialogEffectEditor.ShowDialog();
						MainWindow.SetDialogMask(false);
					}
					// The editor may have changed slot types or names, so icons, tooltip names and
					// the preview are refreshed.
					this.Update_EffectButtonFace();
					this.InvalidateIllumi();
				}
				else if ((BUT_COL_NUM * 2) <= buttonIndex && buttonIndex < (BUT_COL_NUM * 3))
				{
					buttonIndex -= (BUT_COL_NUM * 2);
					Color selectColor = AppParam.CustomColor[buttonIndex];
					if (Call_ColorPickerDialog(ref selectColor) == AppError.NoError)
					{
						AppParam.CustomColor[buttonIndex] = selectColor;
						AppParam.SelectColor = selectColor;
						effectButtonList[(BUT_COL_NUM * 2) + buttonIndex].Background = new SolidColorBrush(AppParam.SelectColor);
					}
				}
			}
		}

		/// <summary>
		/// Shared by both combo boxes; each ComboBoxItem's Tag holds the effect value as text. A
		/// command is sent only when the value differs from the device, so Update_LeftPaint
		/// selecting the device's own value sends nothing. A null SelectedItem is ignored.
		/// </summary>
		private void comboBoxlEffect_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			KeyboardEntryR3 keyboard = AppParam.Device as KeyboardEntryR3;
			var comboBox = sender as ComboBox;
			if (keyboard.IsEnable())
			{
				if (sender == comboBoxNormalEffect)
				{
					if (comboBox.SelectedItem != null)
					{
						KeyboardEntryR3.X1_IllumiEffect NormalMode = (KeyboardEntryR3.X1_IllumiEffect)Convert.ToInt32((comboBox.SelectedItem as ComboBoxItem).Tag as String);
						if (keyboard.NormalMode != NormalMode)
						{
							keyboard.NormalMode = NormalMode;
							this.Send_KeyboardCommand();
							this.InvalidateIllumi();
						}
					}
				}
				else
				{
					if (comboBox.SelectedItem != null)
					{
						KeyboardEntryR3.X1_IllumiEffect IdleMode = (KeyboardEntryR3.X1_IllumiEffect)Convert.ToInt32((comboBox.SelectedItem as ComboBoxItem).Tag as String);
						if (keyboard.IdleMode != IdleMode)
						{
							keyboard.IdleMode = IdleMode;
							this.Send_KeyboardCommand();
							this.InvalidateIllumi();
						}
					}
				}
			}
		}

		/// <summary>
		/// The editor button is enabled only for the six slot buttons (1 to 6) and the custom
		/// colour buttons (14 to 20), the ranges EffectEditor_ButtonClick acts on.
		/// </summary>
		private void Update_EffectButtonSelect()
		{
			Int32 buttonIndex = this.GetEffectButtonSelect();
			this.buttonEA.IsEnabled = ((1 <= buttonIndex && buttonIndex <= (BUT_COL_NUM * 1) - 1) || ((BUT_COL_NUM * 2) <= buttonIndex && buttonIndex <= (BUT_COL_NUM * 3) - 1)) ? true : false;
		}

		/// <summary>
		/// Returns the first button whose IsTabStop is set, which is how the grid stores its
		/// selection. If none is set, for example after SetEffectButtonSelect got an index outside
		/// 0-20, Off (0) is selected and returned, so the result is always 0 to 20.
		/// </summary>
		private Int32 GetEffectButtonSelect()
		{
			Int32 buttonIndex = -1;
			for (int i = 0; i < effectButtonList.Length; ++i)
			{
				if (effectButtonList[i].IsTabStop == true)
				{
					buttonIndex = i;
					break;
				}
			}
			// もしButtonが未設定だったら0にする
			if (buttonIndex == -1)
			{
				this.SetEffectButtonSelect(0);
				buttonIndex = 0;
			}
			return buttonIndex;
		}

		/// <summary>
		/// Sets IsTabStop only on the button at select and enables its inner label when its content
		/// is a two-child Grid whose second child is a Label; every other button is cleared. An
		/// out-of-range select clears all buttons.
		/// </summary>
		private void SetEffectButtonSelect(Int32 select)
		{
			this.LastEffectSelect = select;
			for (int i = 0; i < effectButtonList.Length; ++i)
			{
				effectButtonList[i].IsTabStop = (i == select) ? true : false;
				Grid temp;
				if ((temp = (effectButtonList[i].Content as Grid)) != null && temp.Children.Count == 2)
				{
					Label temp2;
					if ((temp2 = (temp.Children[1] as Label)) != null)
					{
						temp2.IsEnabled = (i == select) ? true : false;
					}
				}
			}
			Update_EffectButtonSelect();
		}

		/// <summary>
		/// Raises value/255 to the power 1/gamma, then multiplies by 255 and shift and truncates to
		/// a byte. E.g. value 128, gamma 0.6, shift 1: 0.502^1.667 is about 0.317, giving 80; with
		/// shift 0.4 the full value 255 becomes 102. Gamma below 1 darkens mid tones.
		/// </summary>
		byte gammaValue(int value, double gamma, double shift = 1.0)
		{
			return (byte)(Math.Pow(value / 255.0, 1.0 / gamma) * 255.0 * shift);
		}
		
		/// <summary>
		/// Imports a picture as per-key colours: the image is scaled to the keyboard's keytop
		/// frame, each button key's area is reduced to one colour, that colour is corrected, and
		/// the key becomes a custom-coloured key. Holding Shift or Control when the dialog closes
		/// selects a correction preset; Control wins if both are held because it is checked second.
		/// </summary>
		private void button_PictureModeClick(object sender, RoutedEventArgs e)
		{
			var mainWindow = (Application.Current.MainWindow as MainWindow);
			var keyboard = AppParam.Device as KeyboardEntryR3;
			if (mainWindow != null && keyboard != null)
			{
				Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();

				dlg.Filter = "Image|*.BMP;*.GIF;*.JPG;*.JPEG;*.PNG;*.TIF;*.TIFF";
				dlg.InitialDirectory = LibUtil.NormalizationPath(LibUtil.PathAddBackslash(LibUtil.GetDirectoryName(ImagePath)));
				dlg.FileName = Path.GetFileName(ImagePath);

				mainWindow.SetDialogMask(true);
				Boolean? isClickOK = dlg.ShowDialog();
				mainWindow.SetDialogMask(false);
				if (isClickOK.Value)
				{
					// The chosen path is kept even if loading fails, so the next dialog reopens
					// there.
					ImagePath = dlg.FileName;
					try
					{
						// Gamma 1 and shift 1 on every channel leave colours roughly as sampled.
						double RG = 1.0;
						double GG = 1.0;
						double BG = 1.0;
						double RS = 1.0;
						double GS = 1.0;
						double BS = 1.0;

						// キーが押されてたらガンマ補正を変更
						if ((Keyboard.Modifiers & ModifierKeys.Shift) != 0)
						{
							// Shift preset: red unchanged, green gamma 0.6 and blue gamma 0.3
							// darken those channels, blue most.
							RG = 1.0;
							GG = 0.6;
							BG = 0.3;

							RS = 1.0;
							GS = 1.0;
							BS = 1.0;
						}
						if ((Keyboard.Modifiers & ModifierKeys.Control) != 0)
						{
							// Control preset: red gamma 0.8, with green scaled to 80% and blue to
							// 40% of their corrected values.
							RG = 0.8;
							GG = 1.0;
							BG = 1.0;

							RS = 1.0;
							GS = 0.8;
							BS = 0.4;
						}
						System.Drawing.Bitmap loadBmp = (System.Drawing.Bitmap)System.Drawing.Bitmap.FromFile(dlg.FileName);

						if (loadBmp != null)
						{
							// Working copy of the image at the size of the keytop frame, so key
							// rectangles can be read in its pixel coordinates after offsetting by
							// the frame origin.
							System.Drawing.Bitmap storeBmp = new System.Drawing.Bitmap((int)keyboard.KeytopFrame.Width, (int)keyboard.KeytopFrame.Height);
							var storeG = System.Drawing.Graphics.FromImage(storeBmp);

							// 補間モードを変更(キレイに拡大縮小するようになります)
							storeG.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.Bilinear;

							var rectW = new System.Drawing.Rectangle(0, 0, (int)keyboard.KeytopFrame.Width, (int)keyboard.KeytopFrame.Height);
							var rectL = new System.Drawing.Rectangle(0, 0, loadBmp.Width, loadBmp.Height);
							rectL.Width = (rectL.Width >= 2) ? (rectL.Width - 1) : rectL.Width;
							rectL.Height = (rectL.Height >= 2) ? (rectL.Height - 1) : rectL.Height;
							// アンチエイリアスをかけると周りの黒くなきレ.
							storeG.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;

							// 指定した矩形に、読み込んだビットマップイメージの指定した矩形を指定した大きさで描画
							storeG.DrawImage(loadBmp, rectW, rectL, System.Drawing.GraphicsUnit.Pixel);
							loadBmp.Dispose();

							// Graphics over a bitmap one frame wide and 16 pixels taller, cleared
							// to transparent; each key's colour is filled into it in the loop
							// below.
							var saveG = System.Drawing.Graphics.FromImage(new System.Drawing.Bitmap((int)keyboard.KeytopFrame.Width, (int)keyboard.KeytopFrame.Height + 16));
							saveG.Clear(System.Drawing.Color.Transparent);

							// Before any key is changed, the panel is put into custom effect mode
							// with the first standard colour button selected, so the result shows
							// as custom colours.
							this.Change_ToEffectToCustom();
							AppParam.IllumiEffectActionMode = 0;
							effectActionSelector.SetSelectItem(AppParam.IllumiEffectActionMode);
							this.Update_SwitchSelected();
							SetEffectButtonSelect(BUT_COL_NUM + 0);

							// Each key's area is drawn into this 3x3 bitmap, so the resampling
							// blends the key into nine pixels and the centre pixel (1,1) stands
							// for the key's colour.
							System.Drawing.Bitmap tempBmp = new System.Drawing.Bitmap(3, 3);
							var tempG = System.Drawing.Graphics.FromImage(tempBmp);

							// 補間モードを変更(キレイに拡大縮小するようになります)
							tempG.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.Bilinear;
							tempG.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBilinear;

							var rectT = new System.Drawing.Rectangle(0, 0, tempBmp.Width, tempBmp.Height);
							var rect = new System.Drawing.Rectangle(0, 0, 1, 1);

							// Only Button keys are sampled; other keytop types keep their
							// settings.
							for (int i = 0; i < keyboard.KeytopList.Length; ++i)
							{
								// 各キーを調査
								if (keyboard.KeytopList[i].Type == KeytopEntryType.Button)
								{
									System.Windows.Rect store = keyboard.KeytopList[i].Frame[0];
									// Key frames are in device coordinates; offsetting by the
									// keytop frame origin maps them into storeBmp, e.g. a frame at
									// (110, 40) with the origin at (10, 20) becomes (100, 20).
									store.Offset(-keyboard.KeytopFrame.X, -keyboard.KeytopFrame.Y);
									rect = new System.Drawing.Rectangle((int)store.X, (int)store.Y, (int)store.Width, (int)store.Height);
									tempG.DrawImage(storeBmp, rectT, rect, System.Drawing.GraphicsUnit.Pixel);

									// 中心から色を取る(リサイズアルゴリズムを変更すると中心で色取らない様式でも大丈夫になる)
									System.Drawing.Color cc = tempBmp.GetPixel(1, 1);

									// ガンマ変換 + シフト変換
									cc = System.Drawing.Color.FromArgb(255, gammaValue(cc.R, RG, RS), gammaValue(cc.G, GG, GS), gammaValue(cc.B, BG, BS));

									// Clearing the 3x3 bitmap gives the next key a fresh sample.
									tempG.Clear(System.Drawing.Color.Transparent);

									// キーの外枠色を描画
									var pen = new System.Drawing.Pen(cc, 4);

									// キーの外枠の矩形作成
									rect.Inflate(-4, -4);
									// The 4-pixel outline is drawn 4 pixels inside the key on
									// storeBmp, after this key's sample was taken from it.
									storeG.DrawRectangle(pen, rect);

									// キーを色で塗りつぶす用の矩形作成
									var brush = new System.Drawing.SolidBrush(cc);

									// キーを塗りつぶす為に大きくする
									rect.Inflate(4, 4);
									saveG.FillRectangle(brush, rect);
									pen.Dispose();
									brush.Dispose();

									// ここで、キー設定が終わる。ちなみにキー情報もここで設定している。
									keyboard.KeytopList[i].KeyEffect = R3_KeyButtonEffect.Custom;
									// The key's colour keeps the alpha of 255 set in the gamma
									// step.
									keyboard.KeytopList[i].KeyEffectColor = Color.FromArgb(cc.A, cc.R, cc.G, cc.B);
								}
							}
							tempG.Dispose();
							storeG.Dispose();
							saveG.Dispose();
							tempBmp.Dispose();
							storeBmp.Dispose();

							// キーボード本体へコマンド送信
							keyboard.Send_IllumiLightSettings();
							// Both the lighting mode and every key's effect are sent, then the
							// settings are flagged unsaved.
							keyboard.Send_KeybuttonEffect();
							
							// セーブされていない項目が変更された状態にする
							mainWindow.SetDeviceSettingsChanged(true);
							this.InvalidateIllumi();
						}
					}
					catch (System.SystemException)
					{
					}
				}
				// Redraws even when the dialog was cancelled or the import threw; a
				// SystemException ends the import silently, and keys already changed in the loop
				// keep their new values.
				this.InvalidateIllumi();
			}
		}

		/// <summary>
		/// Asks the keyboard illumination view of the main window to repaint; does nothing when the
		/// main window or its device view is missing.
		/// </summary>
		void InvalidateIllumi()
		{
			var mainWindow = (Application.Current.MainWindow as MainWindow);
			if (mainWindow != null && mainWindow.device_view != null)
			{
				mainWindow.device_view.keyboard_illum.InvalidateVisual();
			}
		}

		/// <summary>
		/// Reloads the six slot icons and names from the device's effect or action slots, according
		/// to the stored effect/action mode. FxName is cleared and refilled in slot order, so index
		/// n names slot n, and an empty name is shown as the untitled text. With no KeyboardEntryR3
		/// device nothing changes.
		/// </summary>
		private void Update_EffectButtonFace()
		{
			var keyboard = AppParam.Device as KeyboardEntryR3;
			Image[] images = { IllmiEffect1xIM, IllmiEffect2xIM, IllmiEffect3xIM, IllmiEffect4xIM, IllmiEffect5xIM, IllmiEffect6xIM };
			if (keyboard != null)
			{
				this.FxName.Clear();
				if (AppParam.IllumiEffectActionMode == 0)
				{
					for (int i = 0; i < 6; ++i)
					{
						KeyboardEntryR3.EffectParam param;
						keyboard.X1_GetIlmEditEffect(i, out param);
						BitmapImage bmp = this.FxImage[param.Type];
						images[i].Source = bmp;
						FxBrush[i] = bmp;
						String FxName = (param.Name != "" ? param.Name : Res.IllumiEffectActionUntitled);
						this.FxName.Add(FxName);
					}
				}
				else
				{
					for (int i = 0; i < 6; ++i)
					{
						KeyboardEntryR3.ActionParam param;
						keyboard.X1_GetIlmEditAction(i, out param);
						BitmapImage bmp = this.FxImage[param.Type];
						images[i].Source = bmp;
						FxBrush[i] = bmp;
						String FxName = (param.Name != "" ? param.Name : Res.IllumiEffectActionUntitled);
						this.FxName.Add(FxName);
					}
				}
			}
		}

		/// <summary>
		/// Draws the icon as a 24x24 square centred in rc; e.g. a 40x40 rect at (100, 50) becomes
		/// (108, 58, 24, 24). A null icon draws nothing.
		/// </summary>
		private void DrawFxIcon(System.Windows.Media.DrawingContext dc, Rect rc, BitmapImage bmp)
		{
			if (bmp != null)
			{
				int size = 24;
				rc.Offset((rc.Width - size) / 2, (rc.Height - size) / 2);
				rc.Width = rc.Height = size;
				dc.DrawImage(bmp, rc);
			}
		}

		/// <summary>
		/// Paints the per-key overlay onto the keyboard preview, only while the normal mode is
		/// None. Each button key shows its stored effect or action, while selected keys show what
		/// the current grid selection would apply: custom keys as a rounded fill in their colour at
		/// half alpha, other non-Off keys as a grey shade with the slot icon and slot number.
		/// Always returns true.
		/// </summary>
		public bool ApplyKeyDraw(object sender, System.EventArgs e, System.Windows.Media.DrawingContext dc)
		{
			KeyboardEntryR3 keyboard = AppParam.Device as KeyboardEntryR3;
			KeyboardIllumination illumination = sender as KeyboardIllumination;

			// 描画
			Rect rect = new Rect();
			// The shade is darker and more opaque on white keytop models (alpha 207, grey 56) than
			// on others (alpha 127, grey 132).
			var brush = KeyboardEnumurator.isWhiteModel(keyboard.keyboardKeytopColor) ? new SolidColorBrush(Color.FromArgb(207, 056, 056, 056)) : new SolidColorBrush(Color.FromArgb(127, 132, 132, 132));
			Color cc;
			R3_KeyButtonEffect selectEffect = R3_KeyButtonEffect.Custom;
			Int32 buttonIndex = this.GetEffectButtonSelect();
			// Same mapping as ApplyKeySelect: 0 is Off, 1-6 are the six slots, and any colour
			// button previews as Custom.
			switch (buttonIndex)
			{
			case 0:	selectEffect = R3_KeyButtonEffect.Off0; break;
			case 1 + (BUT_COL_NUM * 0): selectEffect = R3_KeyButtonEffect.Right; break;
			case 2 + (BUT_COL_NUM * 0): selectEffect = R3_KeyButtonEffect.Left; break;
			case 3 + (BUT_COL_NUM * 0): selectEffect = R3_KeyButtonEffect.Up; break;
			case 4 + (BUT_COL_NUM * 0): selectEffect = R3_KeyButtonEffect.Down; break;
			case 5 + (BUT_COL_NUM * 0): selectEffect = R3_KeyButtonEffect.Fade; break;
			case 6 + (BUT_COL_NUM * 0): selectEffect = R3_KeyButtonEffect.Line; break;
			default: selectEffect = R3_KeyButtonEffect.Custom; break;
			}

			for (int i = 0; i < keyboard.KeytopList.Count(); ++i)
			{
				if (keyboard.KeytopList[i].Type == KeytopEntryType.Button && keyboard.NormalMode == KeyboardEntryR3.X1_IllumiEffect.None)
				{
					cc = keyboard.KeytopList[i].KeyEffectColor;

					R3_KeyButtonEffect effect = (AppParam.IllumiEffectActionMode == 0) ? keyboard.KeytopList[i].KeyEffect : keyboard.KeytopList[i].KeyEffectAction;
					if (keyboard.KeytopList[i].Select == true)
					{
						cc = AppParam.SelectColor;
						effect = selectEffect;
					}
					// Halving alpha makes the fill half transparent, e.g. 255 becomes 127.
					cc.A = (byte)(cc.A >> 1);

					if (AppParam.IllumiEffectActionMode == 0 && effect == R3_KeyButtonEffect.Custom)
					{
						var storeBrush = new SolidColorBrush(cc);
						if (keyboard.KeytopList[i].Keytop.Length == 1)
						{
							rect = keyboard.KeytopList[i].Keytop[0];
							dc.DrawRoundedRectangle(storeBrush, null, rect, 4, 4);
						}
						else if (keyboard.KeytopList[i].Keytop.Length == 2)
						{
							Geometry geometry;
							// A key with two rectangles is drawn as one Enter-shaped outline.
							illumination.CreateEnterKeyGeometry(out geometry, keyboard.KeytopList[i].Keytop, 4);
							dc.DrawGeometry(storeBrush, null, geometry);
						}
					}
					else if (effect != R3_KeyButtonEffect.Off0)
					{
						var storeBrush = FxBrush[(int)effect];
						if (keyboard.KeytopList[i].Keytop.Length == 1)
						{
							rect = keyboard.KeytopList[i].Keytop[0];
							dc.DrawRoundedRectangle(brush, null, rect, 4, 4);
						}
						else if (keyboard.KeytopList[i].Keytop.Length == 2)
						{
							Geometry geometry;
							illumination.CreateEnterKeyGeometry(out geometry, keyboard.KeytopList[i].Keytop, 4);
							dc.DrawGeometry(brush, null, geometry);
							// For a two-rectangle key the icon is centred in a box using the
							// second rectangle's horizontal extent, from the top of the first
							// rectangle to the bottom of the second.
							rect = keyboard.KeytopList[i].Keytop[1];
							rect.Y = keyboard.KeytopList[i].Keytop[0].Top;
							rect.Height = keyboard.KeytopList[i].Keytop[1].Bottom - rect.Top;
						}
						DrawFxIcon(dc, rect, storeBrush);
						switch (effect)
						{
							case R3_KeyButtonEffect.Right:		cc = System.Windows.Media.Color.FromRgb(255, 000, 000); break;
							case R3_KeyButtonEffect.Left:		cc = System.Windows.Media.Color.FromRgb(255, 255, 000); break;
							case R3_KeyButtonEffect.Up:			cc = System.Windows.Media.Color.FromRgb(000, 255, 000); break;
							case R3_KeyButtonEffect.Down:		cc = System.Windows.Media.Color.FromRgb(000, 255, 255); break;
							case R3_KeyButtonEffect.Fade:		cc = System.Windows.Media.Color.FromRgb(000, 000, 255); break;
							case R3_KeyButtonEffect.Line:		cc = System.Windows.Media.Color.FromRgb(255, 000, 255); break;
							default: cc = System.Windows.Media.Color.FromRgb(224, 224, 224); break;
						}
						// The number shown on the key is the effect's integer value plus one,
						// drawn in that effect's colour; effects outside the six use light grey.
						String idxStr = String.Format("{0}", (int)effect + 1);
						illumination.DrawKeytopIndexText(dc, keyboard.KeytopList[i], cc, idxStr);
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Applies the grid selection to every selected key, only while the normal mode is None;
		/// otherwise returns false and changes nothing. In effect mode slot buttons set the key
		/// effect and colour buttons set Custom plus the paint colour; in action mode colour
		/// buttons map to Off. Keys change only on the illumination tab, yet key settings are sent
		/// on every call. Returns true even if no key changed, and marks unsaved changes only when
		/// one did.
		/// </summary>
		public bool ApplyKeySelect(object sender, System.EventArgs e)
		{
			KeyboardEntryR3 keyboard = AppParam.Device as KeyboardEntryR3;
			Boolean success = false;
			if (keyboard.NormalMode == KeyboardEntryR3.X1_IllumiEffect.None)
			{
				if (this.effectActionSelector.GetSelectItem() == 0)
				{
					R3_KeyButtonEffect selectEffect = R3_KeyButtonEffect.Custom;
					switch (this.GetEffectButtonSelect())
					{
					case 0:	selectEffect = R3_KeyButtonEffect.Off0; break;
					case 1 + (BUT_COL_NUM * 0): selectEffect = R3_KeyButtonEffect.Right; break;
					case 2 + (BUT_COL_NUM * 0): selectEffect = R3_KeyButtonEffect.Left; break;
					case 3 + (BUT_COL_NUM * 0): selectEffect = R3_KeyButtonEffect.Up; break;
					case 4 + (BUT_COL_NUM * 0): selectEffect = R3_KeyButtonEffect.Down; break;
					case 5 + (BUT_COL_NUM * 0): selectEffect = R3_KeyButtonEffect.Fade; break;
					case 6 + (BUT_COL_NUM * 0): selectEffect = R3_KeyButtonEffect.Line; break;
					default: selectEffect = R3_KeyButtonEffect.Custom; break;
					}

					if (AppParam.FunctionTabSelect == FunctionTab.FUNCTION_ILLUMINATION)
					{
						for (int i = 0; i < keyboard.KeytopList.Length; i++)
						{
							// キートップが選択状態の場合
							if (keyboard.KeytopList[i].Select == true)
							{
								if (keyboard.KeytopList[i].KeyEffect != selectEffect)
								{
									keyboard.KeytopList[i].KeyEffect = selectEffect;
									success = true;
								}
								// The colour is compared and stored only for Custom, so switching
								// a key to an effect leaves its earlier colour in place.
								if (selectEffect == R3_KeyButtonEffect.Custom && keyboard.KeytopList[i].KeyEffectColor != AppParam.SelectColor)
								{
									keyboard.KeytopList[i].KeyEffectColor = AppParam.SelectColor;
									success = true;
								}
							}
						}
					}
					keyboard.Send_KeybuttonEffect();
				}
				else
				{
					R3_KeyButtonEffect selectAction = R3_KeyButtonEffect.Off0;
					switch (this.GetEffectButtonSelect())
					{
					case 0: selectAction = R3_KeyButtonEffect.Off0; break;
					case 1 + (BUT_COL_NUM * 0): selectAction = R3_KeyButtonEffect.Right; break;
					case 2 + (BUT_COL_NUM * 0): selectAction = R3_KeyButtonEffect.Left; break;
					case 3 + (BUT_COL_NUM * 0): selectAction = R3_KeyButtonEffect.Up; break;
					case 4 + (BUT_COL_NUM * 0): selectAction = R3_KeyButtonEffect.Down; break;
					case 5 + (BUT_COL_NUM * 0): selectAction = R3_KeyButtonEffect.Fade; break;
					case 6 + (BUT_COL_NUM * 0): selectAction = R3_KeyButtonEffect.Line; break;
					default: selectAction = R3_KeyButtonEffect.Off0; break;
					}
					if (AppParam.FunctionTabSelect == FunctionTab.FUNCTION_ILLUMINATION)
					{
						for (int i = 0; i < keyboard.KeytopList.Length; i++)
						{
							// キートップが選択状態の場合
							if (keyboard.KeytopList[i].Select == true && keyboard.KeytopList[i].KeyEffectAction != selectAction)
							{
								keyboard.KeytopList[i].KeyEffectAction = selectAction;
								success = true;
							}
						}
					}
					keyboard.Send_KeybuttonAction();
				}
			}
			else
			{
				return false;
			}

			if (success == true)
			{
				// セーブされていない項目が変更された状態にする
				var mainWindow = Application.Current.MainWindow as MainWindow;
				if (mainWindow != null)
				{
					mainWindow.SetDeviceSettingsChanged(true);
				}
			}
			return true;
		}

		/// <summary>
		/// Selects the first item whose Tag text equals tagValue. When none matches, the current
		/// selection is kept if there is one, otherwise the first item is selected. Every item must
		/// be a ComboBoxItem or the cast throws; always returns NoError.
		/// </summary>
		private AppError Select_ComboBoxWithTag(ComboBox comboBox, String tagValue)
		{
			AppError result = AppError.NoError;
			Int32 index = 0;
			for (; index < comboBox.Items.Count; ++index)
			{
				var tag = ((ComboBoxItem)comboBox.Items[index]).Tag as String;
				if (tag != null && tag == tagValue)
				{
					comboBox.SelectedIndex = index;
					break;
				}
			}
			if (index == comboBox.Items.Count && comboBox.Items.Count > 0 && comboBox.SelectedIndex == -1)
			{
				comboBox.SelectedIndex = 0;
			}
			return result;
		}

		/// <summary>
		/// Shows or collapses only the first item whose Tag equals tagValue; always returns
		/// NoError.
		/// </summary>
		private AppError Enable_ComboBoxWithTag(ComboBox comboBox, String tagValue, Boolean enableItem)
		{
			AppError result = AppError.NoError;
			for (int index = 0; index < comboBox.Items.Count; ++index)
			{
				var tag = ((ComboBoxItem)comboBox.Items[index]).Tag as String;
				if (tag != null && tag == tagValue)
				{
					((ComboBoxItem)comboBox.Items[index]).Visibility = enableItem ? Visibility.Visible : Visibility.Collapsed;
					break;
				}
			}
			return result;
		}

		/// <summary>
		/// Fills a grid button's tooltip just before it opens: Off or the slot name for row 0, a
		/// colour code for rows 1 and 2. An undefined custom slot, or a button with no text, gets
		/// none, and the tooltip is cancelled by marking the event handled.
		/// </summary>
		private void IllmiEffect_ToolTipOpening(object sender, ToolTipEventArgs e)
		{
			var button = sender as Button;
			if (button != null)
			{
				String toolStr = null;
				for (int index = 0; index < effectButtonList.Length; ++index)
				{
					if (effectButtonList[index] == sender)
					{
						if (index < (BUT_COL_NUM * 1))
						{
							// Button n of row 0 names slot n-1, e.g. button 3 shows FxName[2].
							toolStr = (index == 0) ? Res.IllumiEffectActionOFF : FxName[index - 1];
							break;
						}
						if (((BUT_COL_NUM * 2) <= index) && (AppParam.CustomColor[index - (BUT_COL_NUM * 2)] == Colors.Transparent))
						{
							// 何もしない
						}
						else
						{
							var brush = button.Background as SolidColorBrush;
							if(brush != null)
							{
								// E.g. a background of (255, 128, 0) gives #FF8000 on the first
								// line and RGB(255,128,0) on the second.
								toolStr = String.Format("#{0:X2}{1:X2}{2:X2}\nRGB({3},{4},{5})", brush.Color.R, brush.Color.G, brush.Color.B, brush.Color.R, brush.Color.G, brush.Color.B);
							}
						}
						break;
					}
				}

				var toolTip = button.ToolTip as ToolTip;
				if (toolTip != null && toolStr != null)
				{
					toolTip.Content = toolStr;
				}
				else
				{
					if (e != null) e.Handled = true;
				}
			}
		}

		/// <summary>
		/// Returns the tooltip text for the key at keyCode, an index into KeytopList: Off, the
		/// colour code of a custom key, or the slot name. Out-of-range indices, non-button keys and
		/// custom keys in action mode give null.
		/// </summary>
		private String Get_EffectToolTipText(int keyCode)
		{
			String tipText = null;
			var device = AppParam.Device as KeyboardEntryR3;
			if (device != null && (0 <= keyCode && keyCode < device.KeytopList.Length) && device.KeytopList[keyCode].Type == KeytopEntryType.Button)
			{
				R3_KeyButtonEffect keyEffect;
				if (this.effectActionSelector.GetSelectItem() == 0)
				{
					keyEffect = device.KeytopList[keyCode].KeyEffect;
					switch (keyEffect)
					{
					case R3_KeyButtonEffect.Off0: tipText = VELMEVIK.Properties.Resources.IllumiEffectActionOFF; break;
					case R3_KeyButtonEffect.Custom: tipText = String.Format("#{0:X2}{1:X2}{2:X2}\nRGB({3},{4},{5})", 
						device.KeytopList[keyCode].KeyEffectColor.R, device.KeytopList[keyCode].KeyEffectColor.G, device.KeytopList[keyCode].KeyEffectColor.B, 
						device.KeytopList[keyCode].KeyEffectColor.R, device.KeytopList[keyCode].KeyEffectColor.G, device.KeytopList[keyCode].KeyEffectColor.B); break;
					case R3_KeyButtonEffect.Right:
					case R3_KeyButtonEffect.Left:
					case R3_KeyButtonEffect.Up:
					case R3_KeyButtonEffect.Down:
					case R3_KeyButtonEffect.Fade:
					case R3_KeyButtonEffect.Line: tipText = FxName[(int)device.KeytopList[keyCode].KeyEffect]; break;
					}
				}
				else
				{
					keyEffect = device.KeytopList[keyCode].KeyEffectAction;
					switch (keyEffect)
					{
					case R3_KeyButtonEffect.Off0: tipText = VELMEVIK.Properties.Resources.IllumiEffectActionOFF; break;
					case R3_KeyButtonEffect.Custom: break;
					case R3_KeyButtonEffect.Right:
					case R3_KeyButtonEffect.Left:
					case R3_KeyButtonEffect.Up:
					case R3_KeyButtonEffect.Down:
					case R3_KeyButtonEffect.Fade:
					case R3_KeyButtonEffect.Line: tipText = FxName[(int)device.KeytopList[keyCode].KeyEffectAction]; break;
					}
				}
			}
			return tipText;
		}

		/// <summary>
		/// Tooltip handler for keys: the ToolTip's Tag must hold the key index as a boxed int. Text
		/// appears only while the normal mode is None and a text exists; otherwise the tooltip is
		/// cancelled.
		/// </summary>
		public void ToolTipEventHandler(object sender, ToolTipEventArgs e)
		{
			Boolean visible = false;
			var toolTip = sender as ToolTip;
			if (toolTip != null && (AppParam.Device as KeyboardEntryR3).NormalMode == KeyboardEntryR3.X1_IllumiEffect.None)
			{
				String tipText = Get_EffectToolTipText((int)toolTip.Tag);
				if (tipText != null)
				{
					toolTip.Content = tipText;
					visible = true;
				}
			}
			if (!visible && e != null) e.Handled = true;
		}

		/// <summary>
		/// Selects a scene display side and runs the same path as a user change, so it is stored
		/// for the current scene.
		/// </summary>
		public void Apply_Senen(int iScene)
		{
			illumiDisplaySide.SetSelectItem(iScene);
			Switch_SelectChanged(illumiDisplaySide, null);
		}

		/// <summary>
		/// GX1P only: reads the scene parameters, writes index as the SceneLED of the currently
		/// selected scene, stores them back, refreshes the panel and flags unsaved changes. Other
		/// generations ignore the call.
		/// </summary>
		public void Send_Scene(Int32 index)
		{
			var device = AppParam.Device as KeyboardEntryR3;
			if (device != null && device.keyboardGx1Generation == KeyboardEntryR3.R3_KeyboardGx1Generation.GX1P)
			{
				Int32 SelectNo;
				device.GX1_GetSceneSelect(out SelectNo);

				KeyboardEntryR3.GX1_SceneParam param;
				device.GX1_GetSceneParam(out param);
				param.Param[SelectNo].SceneLED = index;
				device.GX1_SetSceneParam(param);
				this.Update_LeftPaint();

				// セーブされていない項目が変更された状態にする
				var mainWindow = Application.Current.MainWindow as MainWindow;
				if (mainWindow != null)
				{
					mainWindow.SetDeviceSettingsChanged(true);
				}
			}
		}

		/// <summary>
		/// Re-syncs the left side from the device: mode menus on GX1P, or combo boxes with the
		/// Custom entry shown only when the device supports user custom, then the idle slider and
		/// the dependent button state.
		/// </summary>
		private void Update_LeftPaint()
		{
			KeyboardEntryR3 keyboard = (AppParam.Device as KeyboardEntryR3);
			// If the device is not enabled, the controls show None for both modes and 0 for the idle
			// time.
			KeyboardEntryR3.X1_IllumiEffect normalMode = KeyboardEntryR3.X1_IllumiEffect.None;
			KeyboardEntryR3.X1_IllumiEffect idelMode = KeyboardEntryR3.X1_IllumiEffect.None;
			Int32 IdleEnterTime = 0;
			if (keyboard != null && keyboard.IsEnable())
			{
				normalMode = keyboard.NormalMode;
				idelMode = keyboard.IdleMode;
				IdleEnterTime = keyboard.IdleEnterTime;
			}

			if (keyboard.keyboardGx1Generation == KeyboardEntryR3.R3_KeyboardGx1Generation.GX1P)
			{
				UpdateEffectMenuTitle(menuItemNormalEffect, normalMode);
				UpdateEffectMenuTitle(menuItemIdleEffect, idelMode);
			}
			else
			{
				this.Enable_ComboBoxWithTag(comboBoxNormalEffect, ((int)KeyboardEntryR3.X1_IllumiEffect.Custom).ToString(), keyboard.keyboardSupport_ApcUserCustom);
				this.Enable_ComboBoxWithTag(comboBoxIdleEffect, ((int)KeyboardEntryR3.X1_IllumiEffect.Custom).ToString(), keyboard.keyboardSupport_ApcUserCustom);
				this.Select_ComboBoxWithTag(comboBoxNormalEffect, ((int)normalMode).ToString());
				this.Select_ComboBoxWithTag(comboBoxIdleEffect, ((int)idelMode).ToString());
			}

			// The idle time is clamped to the slider range; e.g. if Maximum were 60, a stored 90
			// shows 60, and the ValueChanged handler then sends 60 because it differs from the
			// device.
			IdleEnterTime = Math.Max((int)IdleTimeSlider.Minimum, Math.Min(IdleEnterTime, (int)IdleTimeSlider.Maximum));
			IdleTimeSlider.Value = IdleEnterTime;
			this.Update_SliderLabel();

			this.Update_EffectButtonFace();
			this.Update_SwitchSelected();
			this.Update_EffectButtonSelect();
		}

		/// <summary>
		/// Handles a leaf item of either effect menu. The Tag is the effect value as text, accepted
		/// only from 0 to 255; walking up through parent MenuItems finds the owning Menu, which
		/// tells normal from idle. The device is updated, the title refreshed and the command sent
		/// only when the value changes.
		/// </summary>
		private void LedMenuItem_Click(object sender, RoutedEventArgs e)
		{
			var menuItemChild = sender as MenuItem;
			if (menuItemChild != null)
			{
				var str = menuItemChild.Tag as String;
				if (str != null)
				{
					DependencyObject parent = menuItemChild.Parent;
					MenuItem menuItemParent;
					// MenuItemの親は Menu か MenuItem
					while ((menuItemParent = parent as MenuItem) != null) parent = menuItemParent.Parent;
					Menu menuParent = parent as Menu;
					if (menuParent != null)
					{
						int value;
						if (int.TryParse(str, out value) && 0 <= value && value <= 255)
						{
							KeyboardEntryR3 keyboard = AppParam.Device as KeyboardEntryR3;
							if (keyboard != null)
							{
								// && binds tighter than ||, so each menu is compared with its own
								// mode.
								if (menuParent == menuNormalEffect && (int)keyboard.NormalMode != value ||
									menuParent == menuIdleEffect && (int)keyboard.IdleMode != value)
								{
									if (menuParent == menuNormalEffect)
									{
										keyboard.NormalMode = (KeyboardEntryR3.X1_IllumiEffect)value;
										UpdateEffectMenuTitle(menuItemNormalEffect, keyboard.NormalMode);
									}
									else if (menuParent == menuIdleEffect)
									{
										keyboard.IdleMode = (KeyboardEntryR3.X1_IllumiEffect)value;
										UpdateEffectMenuTitle(menuItemIdleEffect, keyboard.IdleMode);
									}
									this.Send_KeyboardCommand();
									this.InvalidateIllumi();
								}
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// Searches a menu tree depth first for the leaf whose numeric Tag equals effect and
		/// returns its Header text; the first match wins. Items with children are only searched,
		/// never matched, and a non-string Header gives null.
		/// </summary>
		String SearchEffectMenuTitle(MenuItem menuItem, KeyboardEntryR3.X1_IllumiEffect effect)
		{
			String result = null;
			if (menuItem.Items.Count == 0)
			{
				String str = menuItem.Tag as String;
				int value;
				if (str != null && int.TryParse(str, out value) && 0 <= value && value <= 255 && effect == (KeyboardEntryR3.X1_IllumiEffect)value)
				{
					result = menuItem.Header as String;
				}
			}
			else
			{
				for (int i=0; result == null && i< menuItem.Items.Count; ++i)
				{
					var menuItemTemp = menuItem.Items[i] as MenuItem;
					if (menuItemTemp != null)
					{
						result = SearchEffectMenuTitle(menuItemTemp, effect);
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Shows the current effect's name as the header of the top menu item, or an empty header
		/// when no leaf matches.
		/// </summary>
		void UpdateEffectMenuTitle(MenuItem menuItem, KeyboardEntryR3.X1_IllumiEffect effect)
		{
			String title = SearchEffectMenuTitle(menuItem, effect);
			menuItem.Header = (title != null) ? title : "";
		}
	}
}
