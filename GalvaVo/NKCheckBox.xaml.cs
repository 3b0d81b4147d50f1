/*
 * CheckBox whose font is set by AppUtil.InitControlFont and which marks every previewed key press
 * and release handled, so key events stop at the preview stage.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace GalvaVo
{
    class NKCheckBox : CheckBox
    {
        public NKCheckBox()
        {
            AppUtil.InitControlFont(this);

            PreviewKeyDown += Contorl_PreviewKeyDownUp;
            PreviewKeyUp += Contorl_PreviewKeyDownUp;
        }

        private void Contorl_PreviewKeyDownUp(object sender, KeyEventArgs e)
        {
            e.Handled = true;
        }
    }
}
