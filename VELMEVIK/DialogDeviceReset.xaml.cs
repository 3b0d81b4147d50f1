/*
 * Builds a modal dialog where the user picks which settings of the connected keyboard to restore,
 * then sends one reset request per chosen item. The constructor reads feature flags from the
 * device in AppParam.Device and uses Init_CheckBox to hide and disable the check boxes that do not
 * apply. Every click goes through checkBox_Click or checkAll_Click, which both end in
 * Update_AllCheck to keep the "select all" box and the reset button in step with the enabled
 * boxes. Check_ApcSettingsConnectApcLayout greys out the APC page boxes while APC mode reset is
 * checked. On confirmation, Call_ResetDevice sends the requests for the boxes that are both
 * enabled and checked, and the main window is then told to refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace VELMEVIK
{
	/// <summary>
	/// Interaction logic for DialogDeviceReset.xaml
	/// </summary>
	public partial class DialogDeviceReset : Window
	{
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public DialogDeviceReset()
		{
			// This must run first, because every named check box and panel used below is created
			// from the XAML here.
			InitializeComponent();

            // エスケープキー機能をセット
            this.PreviewKeyDown += new KeyEventHandler(HandleEsc);

            // 親Windowのイベントに登録
            MainWindow mw = (MainWindow)System.Windows.Application.Current.MainWindow;
            // The handler is removed again in Window_Closing, so the main window does not keep
            // calling into a dialog that has closed.
            mw.CloseSubDialog += this.CloseDialogFromMain;

            // 接続デバイスインスタンス取得
            SelviRen.KeyboardEntryR3 ken = AppParam.Device as SelviRen.KeyboardEntryR3;

            // CheckBox内容を動的設定
            checkBox_DeviceName.Content = (ken.keyboardConnectType == SelviRen.KeyboardEntryR3.R3_KeyboardConnectType.Hybrid) ? Properties.Resources.DevresetDeviceNameAndSlotNames : Properties.Resources.DevresetDeviceName;
            // The label changes with shortcut key support: such devices get the "reset all"
            // wording for the APC mode box.
            checkBox_ApcMode.Content = (ken.keyboardSupport_ShortcutKey == true) ? Properties.Resources.DevresetApcResetAll : Properties.Resources.DevresetApcMode;
            // Devices with 3rd generation APC show the APC page boxes as custom pages; the others
            // show them as separate pages. Both labels follow the same flag.
            checkBox_ApcCollect_1.Content = (ken.keyboardSupport_3rdGenAPC == true) ? Properties.Resources.DevresetApcCustom1 : Properties.Resources.DevresetApcSeparate1;
            checkBox_ApcCollect_2.Content = (ken.keyboardSupport_3rdGenAPC == true) ? Properties.Resources.DevresetApcCustom2 : Properties.Resources.DevresetApcSeparate2;

            // 不要な個所をdisable
            if (ken.keyboardSupport_ApcMode == false)
            {
                // Without APC mode support these three boxes are only disabled, not collapsed, so
                // they stay on screen greyed out. Being disabled is enough to drop them from
                // Update_AllCheck and from Call_ResetDevice.
                checkBox_ApcMode.IsEnabled = false;
                checkBox_ApcCollect_1.IsEnabled = false;
                checkBox_ApcCollect_2.IsEnabled = false;
            }
            
            // Pages 3 and 4 exist only when the device supports both APC mode and 3rd generation
            // APC. If either flag is false, both boxes are unchecked and collapsed.
            if ((ken.keyboardSupport_ApcMode == false)
                || (ken.keyboardSupport_3rdGenAPC == false))
            {
                Init_CheckBox(checkBox_ApcCollect_3, false);
                Init_CheckBox(checkBox_ApcCollect_4, false);
            }

            // The LED settings box is collapsed when custom LED is unsupported. The X1 check
            // further down can collapse it again even when this flag is true.
            if(ken.keyboardSupport_LedCcustom == false)
            {
                Init_CheckBox(checkBox_LedConfig, false);
            }

            // The eco mode box is offered only for the Hybrid connect type, the same type that
            // selects the longer device name label above.
            if (ken.keyboardConnectType != SelviRen.KeyboardEntryR3.R3_KeyboardConnectType.Hybrid)
            {
                Init_CheckBox(checkBox_EcoMode, false);
            }

            // 無変換 / 登録キーマップページ数
            if (AppParam.keymapMultiPage == true)
            {
                // With several keymap pages, the surface box and pages A and B are shown and
                // unchecked. Their labels may be changed again just below.
                checkBox_KeyMap_A.Content = Properties.Resources.DevresetRemapA;
                Init_CheckBox(checkBox_KeyMapSurface, true);
                Init_CheckBox(checkBox_KeyMap_A, true);
                Init_CheckBox(checkBox_KeyMap_B, true);

                // Alpha42対応 APCページ数K型(3rd Gen APC)/E型(APCページ2)
                if (ken.keyboardSupport_3rdGenAPC == true)
                {
                    // On 3rd generation APC devices, pages A and B are relabelled as pages 1 and
                    // 2, and pages 3 and 4 are added, giving four keymap boxes plus the surface
                    // box.
                    checkBox_KeyMap_A.Content = Properties.Resources.DevresetRemap1;
                    checkBox_KeyMap_B.Content = Properties.Resources.DevresetRemap2;

                    Init_CheckBox(checkBox_KeyMap_3, true);
                    Init_CheckBox(checkBox_KeyMap_4, true);
                }
                else
                {
                    Init_CheckBox(checkBox_KeyMap_3, false);
                    Init_CheckBox(checkBox_KeyMap_4, false);
                }
            }
            else
            {
                // On a single-page device only page A stays, with a single-page label. The surface
                // box and pages B, 3 and 4 are all collapsed.
                checkBox_KeyMap_A.Content = Properties.Resources.DevresetRemapSingle;
                Init_CheckBox(checkBox_KeyMapSurface, false);
                Init_CheckBox(checkBox_KeyMap_A, true);
                Init_CheckBox(checkBox_KeyMap_B, false);
                Init_CheckBox(checkBox_KeyMap_3, false);
                Init_CheckBox(checkBox_KeyMap_4, false);
            }

            // R3 X1の場合、X1専用機能関連を可視化する
            panel_X1Settings.Visibility = (ken.KeyboardSeries == SelviRen.KeyboardEntryR3.R3_KeyboardSeries.X1 || ken.keyboardSupport_Macro == true) ? Visibility.Visible : Visibility.Collapsed;
            // The panel is shown for the X1 series or for macro support, but the two macro boxes
            // need macro support alone. An X1 device without macros therefore shows the panel with
            // both macro boxes collapsed.
            Init_CheckBox(checkBox_MacroSetting, ken.keyboardSupport_Macro);
            Init_CheckBox(checkBox_MacroEditorSetting, ken.keyboardSupport_Macro);

            // X1とそれ以外のシリーズで無効にする項目を分ける
            if (ken.KeyboardSeries == SelviRen.KeyboardEntryR3.R3_KeyboardSeries.X1)
            {
                // This runs after the custom LED check, so an X1 device never offers the LED
                // settings box, whatever its custom LED flag says.
                Init_CheckBox(checkBox_LedConfig, false);
            }
            else
            {
                // The six illumination boxes belong to the X1 series only, and every other series
                // collapses all of them.
                Init_CheckBox(checkBox_IllumiBaseSetting, false);
                Init_CheckBox(checkBox_IllumiLightSetting, false);
                Init_CheckBox(checkBox_IllumiCustomPatternEffect, false);
                Init_CheckBox(checkBox_IllumiCustomPatternAction, false);
                Init_CheckBox(checkBox_IllumiCustomEditorEffect, false);
                Init_CheckBox(checkBox_IllumiCustomEditorAction, false);
            }

            // vG2になった機能向けのチェックボックス設定
            bool _isVirtualG2 = ken.keyboardGx1Generation == SelviRen.KeyboardEntryR3.R3_KeyboardGx1Generation.GX1P;
            // The scene selection box and the four scene boxes are shown only when the device
            // reports the GX1P generation.
            Init_CheckBox(checkBox_SceneSelect, _isVirtualG2);
            Init_CheckBox(checkBox_Scene1, _isVirtualG2);
            Init_CheckBox(checkBox_Scene2, _isVirtualG2);
            Init_CheckBox(checkBox_Scene3, _isVirtualG2);
            Init_CheckBox(checkBox_Scene4, _isVirtualG2);

            // 対象デバイスが未対応ならショートカットキー設定項目を不活性化
            if (ken.keyboardSupport_ShortcutKey == false)
            {
                // The shortcut key box is disabled and collapsed but keeps its XAML check state.
                // Being disabled is enough to exclude it from both checks in Update_AllCheck and
                // from Call_ResetDevice.
                checkBox_ShortcutKey.IsEnabled = false;
                checkBox_ShortcutKey.Visibility = Visibility.Collapsed;
            }

            // APCモードリセットの関係で「APCページ開く」の有効状態を更新する
            Check_ApcSettingsConnectApcLayout();

            // 「すべて選択」含む各チェックの状態を更新
            Update_AllCheck();

            // テーマ依存部分
            Apply_AppTheme();
        }

        /// <summary>
        /// チェックボックスを初期化する
        /// </summary>
        private void Init_CheckBox(CheckBox control, bool isEnable)
        {
            // Init_CheckBox always clears the check, so any box it touches starts unchecked
            // whether it is shown or hidden.
            control.IsChecked = false;
            control.IsEnabled = isEnable;
            // Enabled and visible go together here: a hidden box is also disabled, and every
            // IsEnabled test in this class then skips it.
            control.Visibility = (isEnable == true) ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// UIにテーマ設定を効かせる
        /// </summary>
        private void Apply_AppTheme()
        {
            // Closeボタンのアイコンを切り替え
            string _appTheme = (AppParam.AppTheme == SelviRen.LibParam.AppTheme.Dark) ? "Dark" : "Light";
            // Only the Dark theme selects the Dark folder, and every other theme value falls back
            // to Light.
            string _closeButtonPath = string.Format("pack://application:,,,/OBRARIX Software;component/Resource/{0}/icon-close@2x.png", _appTheme);
            // Stretch.None draws the icon at its own pixel size instead of scaling it to the
            // button.
            button_close.Content = new Image()
            {
                Source = new BitmapImage(new Uri(_closeButtonPath, UriKind.Absolute)),
                Stretch = Stretch.None
            };
        }

        /// <summary>
        /// 【イベント】ウィンドウ表示開始時
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
		{
            // ウィンドウの高さを中身から動的に設定
            this.Height = this.gridItemArea.ActualHeight + (116 + 116);
		}

        /// <summary>
        /// 【イベント】ウィンドウが閉じられる時
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // エスケープキー機能の解除
            this.PreviewKeyDown -= new KeyEventHandler(HandleEsc);

            // 親Windowのイベントから削除
            MainWindow mw = (MainWindow)System.Windows.Application.Current.MainWindow;
            // A new delegate for the same instance and method compares equal, so this removes the
            // handler added in the constructor. The same holds for the PreviewKeyDown removal
            // above it.
            mw.CloseSubDialog -= this.CloseDialogFromMain;
        }

        /// <summary>
		/// 【イベント】キー入力時の分岐処理
		/// </summary>
        private void HandleEsc(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // キーで特殊処理するものをここに列挙
            switch(e.Key)
            {
                // PreviewKeyDown tunnels from the window down to its children, so Escape closes
                // the dialog even while a check box has focus.
                case Key.Escape:
                    this.Close();
                    break;

                // All other keys are left unhandled and reach the focused control as usual.
                default:
                    break;
            }
        }

        /// <summary>
        /// 【イベント】本ダイアログを閉じるようメインウィンドウから指示された時
        /// </summary>
        private void CloseDialogFromMain(object sender, EventArgs e)
        {
            // A close request from the main window takes the same path as the close button, so the
            // dialog ends with DialogResult false.
            this.button_cancel_Click(this, new RoutedEventArgs());
        }

        /// <summary>
        /// イベント - ウィンドウ上をマウスで左クリック。
        /// </summary>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
            // The rectangle is in borderWindow's own coordinates, starting at 0,0 and as wide and
            // tall as its current rendered size.
            Rect rect = new Rect(0, 0, borderWindow.ActualWidth, borderWindow.ActualHeight);

            // Dragging starts only when the press lands inside that border. For example, with a
            // border 400 wide, a click at x = 410 is ignored.
            if (rect.Contains(e.GetPosition(borderWindow)))
                this.DragMove();
		}

		/// <summary>
		/// イベント - 閉じるボタンクリック。
		/// </summary>
		private void button_cancel_Click(object sender, RoutedEventArgs e)
		{
			// DialogResult false tells the caller of ShowDialog that no reset was done. Escape
			// calls Close without setting it.
			this.DialogResult = false;
			this.Close();
		}

        /// <summary>
        /// イベント - リセット実行ボタンクリック。
        /// </summary>
        private void button_ok_Click(object sender, RoutedEventArgs e)
        {
            // 実行確認
            this.grid_dialog_mask.Visibility = Visibility.Visible;
            // The mask stays visible while the confirmation box is open, and it is hidden again
            // whatever the answer is.
            string messageBody = Properties.Resources.DevresetYouWantToReset;
            // OkCancel returns true for OK. Any other result leaves the dialog open with the
            // choices unchanged.
            bool result = AppUtil2.MessageBox(this, messageBody, DialogMessageBox.ResultType.OkCancel);
            this.grid_dialog_mask.Visibility = Visibility.Collapsed;

            // Cancelling returns before the cursor changes or any request is sent.
            if (result == false)
            {
                // キャンセル
                return;
            }

            // マウスポインタ待機
            Cursor tmpPointer = Mouse.OverrideCursor;
            // The previous override is saved first, so it can be put back after the requests
            // instead of being cleared.
            Mouse.OverrideCursor = Cursors.Wait;

            // リセット実行
            this.Call_ResetDevice();

            // 待機解除
            Mouse.OverrideCursor = tmpPointer;

            // 親ウィンドウに初期化を通知
            MainWindow _mw = (MainWindow)System.Windows.Application.Current.MainWindow;
            // The main window is told the settings changed, its input mode panel is rebuilt, and
            // its device view is redrawn. This lets it show the values the reset reloaded.
            if (_mw != null)
            {
                // 設定状態が輸出元値から変化した
                _mw.SetDeviceSettingsChanged(true);

                // 入力モード設定欄の初期化
                _mw.InitControlPanel();

                // LED設定の初期化
                _mw.device_view.Update_DispControl();
            }

            // DialogResult is true even when Call_ResetDevice sent nothing because the device was
            // not enabled.
            this.DialogResult = true;
            this.Close();
        }

        /// <summary>
        /// 全チェックボックスのクリック時(targetを引数で渡せれば良かったのだが、チェック状態読み取りに必要かもしれないので)
        /// </summary>
        private void checkBox_Click(object sender, RoutedEventArgs e)
        {
            // 特定のチェックボックスが押された際に特化の処理を走らせる場合にここへ記載
            if (sender == checkBox_ApcMode)
            {
                // Only the APC mode box changes the enabled state of the APC page boxes, so the
                // relink must run before Update_AllCheck reads those states.
                this.Check_ApcSettingsConnectApcLayout();
            }

            // 全般的な処理を実行
            this.Update_AllCheck();
        }

        /// <summary>
        /// 【アクション】すべてが選択済みかどうか確認し、全選択ボタンを更新する
        /// </summary>
        private void Update_AllCheck()
        {
            // 全ての項目が選択されているか Nullable boolかつdisableは代入不可なのでかなりまどろっこしい
            if ((this.checkBox_DeviceName.IsEnabled == false || this.checkBox_DeviceName.IsChecked == true)
                && (this.checkBox_ApcMode.IsEnabled == false || this.checkBox_ApcMode.IsChecked == true)
                && (this.checkBox_ApcCollect_1.IsEnabled == false || this.checkBox_ApcCollect_1.IsChecked == true)
                && (this.checkBox_ApcCollect_2.IsEnabled == false || this.checkBox_ApcCollect_2.IsChecked == true)
                && (this.checkBox_ApcCollect_3.IsEnabled == false || this.checkBox_ApcCollect_3.IsChecked == true)
                && (this.checkBox_ApcCollect_4.IsEnabled == false || this.checkBox_ApcCollect_4.IsChecked == true)
                && (this.checkBox_KeyMapSurface.IsEnabled == false || this.checkBox_KeyMapSurface.IsChecked == true)
                && (this.checkBox_KeyMap_A.IsEnabled == false || this.checkBox_KeyMap_A.IsChecked == true)
                && (this.checkBox_KeyMap_B.IsEnabled == false || this.checkBox_KeyMap_B.IsChecked == true)
                && (this.checkBox_KeyMap_3.IsEnabled == false || this.checkBox_KeyMap_3.IsChecked == true)
                && (this.checkBox_KeyMap_4.IsEnabled == false || this.checkBox_KeyMap_4.IsChecked == true)
                && (this.checkBox_LedConfig.IsEnabled == false || this.checkBox_LedConfig.IsChecked == true)
                && (this.checkBox_EcoMode.IsEnabled == false || this.checkBox_EcoMode.IsChecked == true)
                && (this.checkBox_SpacerSetting.IsEnabled == false || this.checkBox_SpacerSetting.IsChecked == true)
                && (this.checkBox_ShortcutKey.IsEnabled == false || this.checkBox_ShortcutKey.IsChecked == true)
                && (this.checkBox_MacroSetting.IsEnabled == false || this.checkBox_MacroSetting.IsChecked == true)
                && (this.checkBox_MacroEditorSetting.IsEnabled == false || this.checkBox_MacroEditorSetting.IsChecked == true)
                && (this.checkBox_IllumiBaseSetting.IsEnabled == false || this.checkBox_IllumiBaseSetting.IsChecked == true)
                && (this.checkBox_IllumiLightSetting.IsEnabled == false || this.checkBox_IllumiLightSetting.IsChecked == true)
                && (this.checkBox_IllumiCustomPatternEffect.IsEnabled == false || this.checkBox_IllumiCustomPatternEffect.IsChecked == true)
                && (this.checkBox_IllumiCustomPatternAction.IsEnabled == false || this.checkBox_IllumiCustomPatternAction.IsChecked == true)
                && (this.checkBox_IllumiCustomEditorEffect.IsEnabled == false || this.checkBox_IllumiCustomEditorEffect.IsChecked == true)
                && (this.checkBox_IllumiCustomEditorAction.IsEnabled == false || this.checkBox_IllumiCustomEditorAction.IsChecked == true)
                //Gx1専用機能
                && (this.checkBox_SceneSelect.IsEnabled == false || this.checkBox_SceneSelect.IsChecked == true)
                && (this.checkBox_Scene1.IsEnabled == false || this.checkBox_Scene1.IsChecked == true)
                && (this.checkBox_Scene2.IsEnabled == false || this.checkBox_Scene2.IsChecked == true)
                && (this.checkBox_Scene3.IsEnabled == false || this.checkBox_Scene3.IsChecked == true)
                && (this.checkBox_Scene4.IsEnabled == false || this.checkBox_Scene4.IsChecked == true)
                )
            {
                // Disabled boxes count as satisfied in this test. "Select all" is therefore
                // checked when every enabled box is checked, and also when every box is disabled.
                this.checkAll.IsChecked = true;
            }
            else
            {
                // If even one enabled box is unchecked, "select all" is cleared. For example, with
                // device name checked and keymap page A unchecked, it shows unchecked.
                this.checkAll.IsChecked = false;
            }

            // いずれか1つでもチェック済みであればリセット実行ボタンを有効 Nullable boolかつdisableは代入不可なのでかなりまどろっこしい
            if ((this.checkBox_DeviceName.IsEnabled == true && this.checkBox_DeviceName.IsChecked == true)
             || (this.checkBox_ApcMode.IsEnabled == true && this.checkBox_ApcMode.IsChecked == true)
             || (this.checkBox_ApcCollect_1.IsEnabled == true && this.checkBox_ApcCollect_1.IsChecked == true)
             || (this.checkBox_ApcCollect_2.IsEnabled == true && this.checkBox_ApcCollect_2.IsChecked == true)
             || (this.checkBox_ApcCollect_3.IsEnabled == true && this.checkBox_ApcCollect_3.IsChecked == true)
             || (this.checkBox_ApcCollect_4.IsEnabled == true && this.checkBox_ApcCollect_4.IsChecked == true)
             || (this.checkBox_KeyMapSurface.IsEnabled == true && this.checkBox_KeyMapSurface.IsChecked == true)
             || (this.checkBox_KeyMap_A.IsEnabled == true && this.checkBox_KeyMap_A.IsChecked == true)
             || (this.checkBox_KeyMap_B.IsEnabled == true && this.checkBox_KeyMap_B.IsChecked == true)
             || (this.checkBox_KeyMap_3.IsEnabled == true && this.checkBox_KeyMap_3.IsChecked == true)
             || (this.checkBox_KeyMap_4.IsEnabled == true && this.checkBox_KeyMap_4.IsChecked == true)
             || (this.checkBox_LedConfig.IsEnabled == true && this.checkBox_LedConfig.IsChecked == true)
             || (this.checkBox_EcoMode.IsEnabled == true && this.checkBox_EcoMode.IsChecked == true)
             || (this.checkBox_SpacerSetting.IsEnabled == true && this.checkBox_SpacerSetting.IsChecked == true)
             || (this.checkBox_ShortcutKey.IsEnabled == true && this.checkBox_ShortcutKey.IsChecked == true)
             || (this.checkBox_MacroSetting.IsEnabled == true && this.checkBox_MacroSetting.IsChecked == true)
             || (this.checkBox_MacroEditorSetting.IsEnabled == true && this.checkBox_MacroEditorSetting.IsChecked == true)
             || (this.checkBox_IllumiBaseSetting.IsEnabled == true && this.checkBox_IllumiBaseSetting.IsChecked == true)
             || (this.checkBox_IllumiLightSetting.IsEnabled == true && this.checkBox_IllumiLightSetting.IsChecked == true)
             || (this.checkBox_IllumiCustomPatternEffect.IsEnabled == true && this.checkBox_IllumiCustomPatternEffect.IsChecked == true)
             || (this.checkBox_IllumiCustomPatternAction.IsEnabled == true && this.checkBox_IllumiCustomPatternAction.IsChecked == true)
             || (this.checkBox_IllumiCustomEditorEffect.IsEnabled == true && this.checkBox_IllumiCustomEditorEffect.IsChecked == true)
             || (this.checkBox_IllumiCustomEditorAction.IsEnabled == true && this.checkBox_IllumiCustomEditorAction.IsChecked == true)
             || (this.checkBox_SceneSelect.IsEnabled == true && this.checkBox_SceneSelect.IsChecked == true)
             || (this.checkBox_Scene1.IsEnabled == true && this.checkBox_Scene1.IsChecked == true)
             || (this.checkBox_Scene2.IsEnabled == true && this.checkBox_Scene2.IsChecked == true)
             || (this.checkBox_Scene3.IsEnabled == true && this.checkBox_Scene3.IsChecked == true)
             || (this.checkBox_Scene4.IsEnabled == true && this.checkBox_Scene4.IsChecked == true)
                )
            {
                // The reset button needs at least one box that is both enabled and checked. A box
                // that is checked but disabled, such as an APC page greyed out by APC mode reset,
                // does not count.
                this.buttonReset.IsEnabled = true;
            }
            else
            {
                // With nothing selected that Call_ResetDevice would send, the button stays
                // disabled, so OK cannot confirm an empty reset.
                this.buttonReset.IsEnabled = false;
            }
        }

        /// <summary>
        /// 【アクション】APCページを開く機能とAPCモードリセットのチェック状態を連動させる
        /// </summary>
        private void Check_ApcSettingsConnectApcLayout()
        {
            // ショートカットキー対応デバイスでAPCモードリセットが有効でなければ実行要無し
            SelviRen.KeyboardEntryR3 ken = AppParam.Device as SelviRen.KeyboardEntryR3;
            // The relink runs only on devices with shortcut key support and while the APC mode box
            // is visible and enabled. On other devices the APC mode and APC page boxes are
            // independent.
            if((ken != null) && (ken.keyboardSupport_ShortcutKey == true) && (this.checkBox_ApcMode.Visibility == Visibility.Visible) && (this.checkBox_ApcMode.IsEnabled == true))
            {
                // A null IsChecked counts as not checked, which takes the branch that enables the
                // page boxes again.
                if(this.checkBox_ApcMode.IsChecked == true)
                {
                    // APCモードリセット実行状態なら「APCページ開く」を連動させてゲレーアウトさせる
                    if (this.checkBox_ApcCollect_1.IsVisible)
                    {
                        // IsVisible is true only while the box is actually rendered. During the
                        // constructor, before the window is shown, these tests are false and no
                        // page box changes.
                        this.checkBox_ApcCollect_1.IsEnabled = false;
                    }
                    if (this.checkBox_ApcCollect_2.IsVisible)
                    {
                        this.checkBox_ApcCollect_2.IsEnabled = false;
                    }
                    if (this.checkBox_ApcCollect_3.IsVisible)
                    {
                        this.checkBox_ApcCollect_3.IsEnabled = false;
                    }
                    if (this.checkBox_ApcCollect_4.IsVisible)
                    {
                        this.checkBox_ApcCollect_4.IsEnabled = false;
                    }
                }
                else
                {
                    // APCモードリセット非実行状態なら「APCページ開く」を有効化する
                    if (this.checkBox_ApcCollect_1.IsVisible)
                    {
                        // A page box hidden by Init_CheckBox fails IsVisible, so it is never
                        // enabled again here.
                        this.checkBox_ApcCollect_1.IsEnabled = true;
                    }
                    if (this.checkBox_ApcCollect_2.IsVisible)
                    {
                        this.checkBox_ApcCollect_2.IsEnabled = true;
                    }
                    if (this.checkBox_ApcCollect_3.IsVisible)
                    {
                        this.checkBox_ApcCollect_3.IsEnabled = true;
                    }
                    if (this.checkBox_ApcCollect_4.IsVisible)
                    {
                        this.checkBox_ApcCollect_4.IsEnabled = true;
                    }
                }
            }
        }

        /// <summary>
        /// イベント - 全選択ボタン
        /// </summary>
        private void checkAll_Click(object sender, RoutedEventArgs e)
        {
            // すべて選択ボタンのチェック状態を反映する
            bool allCheck = this.checkAll.IsChecked.GetValueOrDefault() ? true : false;

            // Hidden and disabled boxes are checked or cleared too. This does no harm, because
            // every reader here tests IsEnabled first.
            this.checkBox_DeviceName.IsChecked = allCheck;
            this.checkBox_ApcMode.IsChecked = allCheck;
            // These APC page boxes are checked before the relink below runs. If APC mode reset is
            // now checked, the relink then disables them, so their requests are not sent.
            this.checkBox_ApcCollect_1.IsChecked = allCheck;
            this.checkBox_ApcCollect_2.IsChecked = allCheck;
            this.checkBox_ApcCollect_3.IsChecked = allCheck;
            this.checkBox_ApcCollect_4.IsChecked = allCheck;
            this.checkBox_KeyMapSurface.IsChecked = allCheck;
            this.checkBox_KeyMap_A.IsChecked = allCheck;
            this.checkBox_KeyMap_B.IsChecked = allCheck;
            this.checkBox_KeyMap_3.IsChecked = allCheck;
            this.checkBox_KeyMap_4.IsChecked = allCheck;
            this.checkBox_LedConfig.IsChecked = allCheck;
            this.checkBox_EcoMode.IsChecked = allCheck;
            this.checkBox_SpacerSetting.IsChecked = allCheck;
            this.checkBox_ShortcutKey.IsChecked = allCheck;
            this.checkBox_MacroSetting.IsChecked = allCheck;
            this.checkBox_MacroEditorSetting.IsChecked = allCheck;
            this.checkBox_IllumiBaseSetting.IsChecked = allCheck;
            this.checkBox_IllumiLightSetting.IsChecked = allCheck;
            this.checkBox_IllumiCustomPatternEffect.IsChecked = allCheck;
            this.checkBox_IllumiCustomPatternAction.IsChecked = allCheck;
            this.checkBox_IllumiCustomEditorEffect.IsChecked = allCheck;
            this.checkBox_IllumiCustomEditorAction.IsChecked = allCheck;
            this.checkBox_SceneSelect.IsChecked = allCheck;
            this.checkBox_Scene1.IsChecked = allCheck;
            this.checkBox_Scene2.IsChecked = allCheck;
            this.checkBox_Scene3.IsChecked = allCheck;
            this.checkBox_Scene4.IsChecked = allCheck;

            // APCモードリセットの関係で「APCページ開く」の有効状態を更新する
            Check_ApcSettingsConnectApcLayout();

            // 「すべて選択」含む各チェックの状態を更新
            Update_AllCheck();
        }

        /// <summary>
        /// デバイスにリセット要求を送信
        /// </summary>
        private SelviRen.LibParam.AppError Call_ResetDevice()
        {
            // ret is set once here and returned as is; none of the requests below change it.
            SelviRen.LibParam.AppError ret = SelviRen.LibParam.AppError.NoError;

            SelviRen.KeyboardEntryR3 ken = AppParam.Device as SelviRen.KeyboardEntryR3;
            // If the device is not enabled, no request is sent and the settings are not reloaded.
            // The method still returns NoError.
            if (ken.IsEnable() == true)
            {
                // Each item follows the same pattern: a request is sent only when its box is both
                // enabled and checked. Requests go out one by one in the order written here.
                if(this.checkBox_DeviceName.IsEnabled == true)
                {
                    if (this.checkBox_DeviceName.IsChecked == true)
                        ken.CMD_GeneralRequest(SelviRen.ObrarixKeyboardApiR3.REQUEST_RELOAD_STRINGS);
                }

                if (this.checkBox_ApcMode.IsEnabled == true)
                {
                    if (this.checkBox_ApcMode.IsChecked == true)
                        ken.CMD_GeneralRequest(SelviRen.ObrarixKeyboardApiR3.REQUEST_RELOAD_APC_MODE);
                }

                // On shortcut key devices, checking APC mode reset disables these page boxes, so
                // only the APC mode request is sent for that group.
                if (this.checkBox_ApcCollect_1.IsEnabled == true)
                {
                    if (this.checkBox_ApcCollect_1.IsChecked == true)
                        ken.CMD_GeneralRequest(SelviRen.ObrarixKeyboardApiR3.REQUEST_RELOAD_APC_1);
                }
                if (this.checkBox_ApcCollect_2.IsEnabled == true)
                {
                    if (this.checkBox_ApcCollect_2.IsChecked == true)
                        ken.CMD_GeneralRequest(SelviRen.ObrarixKeyboardApiR3.REQUEST_RELOAD_APC_2);
                }
                if (this.checkBox_ApcCollect_3.IsEnabled == true)
                {
                    if (this.checkBox_ApcCollect_3.IsChecked == true)
                        ken.CMD_GeneralRequest(SelviRen.ObrarixKeyboardApiR3.REQUEST_RELOAD_APC_3);
                }
                if (this.checkBox_ApcCollect_4.IsEnabled == true)
                {
                    if (this.checkBox_ApcCollect_4.IsChecked == true)
                        ken.CMD_GeneralRequest(SelviRen.ObrarixKeyboardApiR3.REQUEST_RELOAD_APC_4);
                }

                // Keymap page A is outside the multi-page guard because the constructor shows it
                // on both single-page and multi-page devices.
                if (this.checkBox_KeyMap_A.IsEnabled == true)
                {
                    if (this.checkBox_KeyMap_A.IsChecked == true)
                        ken.CMD_GeneralRequest(SelviRen.ObrarixKeyboardApiR3.REQUEST_RELOAD_KEYMAP_1);
                }

                // Pages B, 3, 4 and the surface are sent only on multi-page devices. On
                // single-page devices the constructor has already disabled those boxes.
                if (AppParam.keymapMultiPage == true)
                {
                    if (this.checkBox_KeyMap_B.IsEnabled == true)
                    {
                        if (this.checkBox_KeyMap_B.IsChecked == true)
                            ken.CMD_GeneralRequest(SelviRen.ObrarixKeyboardApiR3.REQUEST_RELOAD_KEYMAP_2);
                    }
                    if (this.checkBox_KeyMap_3.IsEnabled == true)
                    {
                        if (this.checkBox_KeyMap_3.IsChecked == true)
                            ken.CMD_GeneralRequest(SelviRen.ObrarixKeyboardApiR3.REQUEST_RELOAD_KEYMAP_3);
                    }
                    if (this.checkBox_KeyMap_4.IsEnabled == true)
                    {
                        if (this.checkBox_KeyMap_4.IsChecked == true)
                            ken.CMD_GeneralRequest(SelviRen.ObrarixKeyboardApiR3.REQUEST_RELOAD_KEYMAP_4);
                    }
                    if (this.checkBox_KeyMapSurface.IsEnabled == true)
                    {
                        if (this.checkBox_KeyMapSurface.IsChecked == true)
                            ken.CMD_GeneralRequest(SelviRen.ObrarixKeyboardApiR3.REQUEST_RELOAD_KEYMAP_SURFACE);
                    }
                }

                // The LED settings request is named as a load, not a reload like the others. It is
                // sent only on non-X1 devices with custom LED, the only case where the constructor
                // keeps this box.
                if (this.checkBox_LedConfig.IsEnabled == true)
                {
                    if (this.checkBox_LedConfig.IsChecked == true)
                        ken.CMD_GeneralRequest(SelviRen.ObrarixKeyboardApiR3.REQUEST_LOAD_LED_SETTINGS);
                }

                // The eco mode box is enabled only for the Hybrid connect type, so this request
                // goes only to such devices. The spacer box has no device check in the constructor
                // and follows its XAML state.
                if (this.checkBox_EcoMode.IsEnabled == true)
                {
                    if (this.checkBox_EcoMode.IsChecked == true)
                        ken.CMD_GeneralRequest(SelviRen.ObrarixKeyboardApiR3.REQUEST_RELOAD_ECO_MODE);
                }
                if (this.checkBox_SpacerSetting.IsEnabled == true)
                {
                    if (this.checkBox_SpacerSetting.IsChecked == true)
                        ken.CMD_GeneralRequest(SelviRen.ObrarixKeyboardApiR3.REQUEST_RELOAD_SPACER_SETTING);
                }
                if (this.checkBox_ShortcutKey.IsEnabled == true)
                {
                    if (this.checkBox_ShortcutKey.IsChecked == true)
                        ken.CMD_GeneralRequest(SelviRen.ObrarixKeyboardApiR3.REQUEST_RELOAD_SHORTCUR);
                }
                if (this.checkBox_MacroSetting.IsEnabled == true)
                {
                    if (this.checkBox_MacroSetting.IsChecked == true)
                        ken.CMD_GeneralRequest(SelviRen.ObrarixKeyboardApiR3.REQUEST_RELOAD_MACRO_ENABLE);
                }
                if (this.checkBox_MacroEditorSetting.IsEnabled == true)
                {
                    if (this.checkBox_MacroEditorSetting.IsChecked == true)
                        ken.CMD_GeneralRequest(SelviRen.ObrarixKeyboardApiR3.REQUEST_RELOAD_MACRO_EDITOR);
                }

                // The illumination requests can only go to X1 devices, because every other series
                // has these boxes disabled.
                if (this.checkBox_IllumiBaseSetting.IsEnabled == true)
                {
                    if (this.checkBox_IllumiBaseSetting.IsChecked == true)
                        ken.CMD_GeneralRequest(SelviRen.ObrarixKeyboardApiR3.REQUEST_RELOAD_ILLUMI_BASE);
                }
                if (this.checkBox_IllumiLightSetting.IsEnabled == true)
                {
                    if (this.checkBox_IllumiLightSetting.IsChecked == true)
                        ken.CMD_GeneralRequest(SelviRen.ObrarixKeyboardApiR3.REQUEST_RELOAD_ILLUMI_LIGHT);
                }
                if (this.checkBox_IllumiCustomPatternEffect.IsEnabled == true)
                {
                    if (this.checkBox_IllumiCustomPatternEffect.IsChecked == true)
                        ken.CMD_GeneralRequest(SelviRen.ObrarixKeyboardApiR3.REQUEST_RELOAD_EFFECT);
                }
                if (this.checkBox_IllumiCustomPatternAction.IsEnabled == true)
                {
                    if (this.checkBox_IllumiCustomPatternAction.IsChecked == true)
                        ken.CMD_GeneralRequest(SelviRen.ObrarixKeyboardApiR3.REQUEST_RELOAD_ACTION);
                }
                if (this.checkBox_IllumiCustomEditorEffect.IsEnabled == true)
                {
                    if (this.checkBox_IllumiCustomEditorEffect.IsChecked == true)
                        ken.CMD_GeneralRequest(SelviRen.ObrarixKeyboardApiR3.REQUEST_RELOAD_EDITOR_EFFECT);
                }
                if (this.checkBox_IllumiCustomEditorAction.IsEnabled == true)
                {
                    if (this.checkBox_IllumiCustomEditorAction.IsChecked == true)
                        ken.CMD_GeneralRequest(SelviRen.ObrarixKeyboardApiR3.REQUEST_RELOAD_EDITOR_ACTION);
                }

                // Gx1G2専用機能
                if (this.checkBox_SceneSelect.IsEnabled == true)
                {
                    // The scene requests can only go to GX1P generation devices, the only ones
                    // whose scene boxes stay enabled.
                    if (this.checkBox_SceneSelect.IsChecked == true)
                        ken.CMD_GeneralRequest(SelviRen.ObrarixKeyboardApiR3.REQUEST_RELOAD_SCENE_SELECT);
                }
                if (this.checkBox_Scene1.IsEnabled == true)
                {
                    if (this.checkBox_Scene1.IsChecked == true)
                        ken.CMD_GeneralRequest(SelviRen.ObrarixKeyboardApiR3.REQUEST_RELOAD_SCENE_1);
                }
                if (this.checkBox_Scene2.IsEnabled == true)
                {
                    if (this.checkBox_Scene2.IsChecked == true)
                        ken.CMD_GeneralRequest(SelviRen.ObrarixKeyboardApiR3.REQUEST_RELOAD_SCENE_2);
                }
                if (this.checkBox_Scene3.IsEnabled == true)
                {
                    if (this.checkBox_Scene3.IsChecked == true)
                        ken.CMD_GeneralRequest(SelviRen.ObrarixKeyboardApiR3.REQUEST_RELOAD_SCENE_3);
                }

                if (this.checkBox_Scene4.IsEnabled == true)
                {
                    if (this.checkBox_Scene4.IsChecked == true)
                        ken.CMD_GeneralRequest(SelviRen.ObrarixKeyboardApiR3.REQUEST_RELOAD_SCENE_4);
                }

                // あらためて設定値をロードしておく
                ken.LoadDeviceParam();

                // リセットに反映するために現在のアプリ情報を送信しておく
                App app = (App)Application.Current;
                // LoadDeviceParam on the line above reads the settings back after all the
                // requests. The current app information is then sent so that the reset reflects
                // it.
                app.Send_UserInfo();
            }

            // The caller in button_ok_Click ignores this value and reports success through
            // DialogResult alone.
            return ret;
        }
    }
}
