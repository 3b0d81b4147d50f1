/*
 * ListBox whose font comes from SelviRen.LibUtil.InitControlFontR3 and which marks every previewed
 * key press and release handled, so key events stop at the preview stage.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace VELMEVIK
{
    class NKListBox : ListBox
    {
        public NKListBox()
        {
            SelviRen.LibUtil.InitControlFontR3(this);

            PreviewKeyDown += Contorl_PreviewKeyDownUp;
            PreviewKeyUp += Contorl_PreviewKeyDownUp;
        }

        private void Contorl_PreviewKeyDownUp(object sender, KeyEventArgs e)
        {
            e.Handled = true;
        }
    }
}
