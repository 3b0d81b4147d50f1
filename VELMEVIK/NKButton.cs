/*
 * Numeric keypad button built on the standard Button: it applies the shared font setup, marks
 * every previewed key press and release handled, and stays unfocusable, so it responds to clicks
 * without pulling keyboard focus away from the screen.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SelviRen;

namespace VELMEVIK
{
    /// <summary>
    /// テンキーボタン 標準ボタンから派生させた
    /// </summary>
    public class NKButton : Button
    {
        #region 初期化
        /// <summary>
        /// 初期化
        /// </summary>
        public NKButton()
        {
            //フォントとかを色々入れる
            LibUtil.InitControlFontR3(this);
            //キーイベントを無効化させる
            this.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(Contorl_PreviewKeyDownUp);
            // Key down and key up share one handler, so neither tunnelling event reaches the
            // button's own key handling.
            this.PreviewKeyUp += new System.Windows.Input.KeyEventHandler(Contorl_PreviewKeyDownUp);
            //フォーカスを無効化（画面のフォーカスとけると、特に問題になるため
            this.Focusable = false;
        }
        #endregion

        #region キーイベントを無効化
        /// <summary>
        /// キーイベントを無効化
        /// </summary>
        void Contorl_PreviewKeyDownUp(object sender, KeyEventArgs e)
        {
            //キーボード入力を無効化
            e.Handled = true;
        }
        #endregion
    }
}
