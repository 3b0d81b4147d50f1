/*
 * TextBox whose font is applied by AppUtil.InitControlFont when it is constructed.
 */
using System.Windows;
using System.Windows.Controls;

namespace GalvaVo
{
    class NKTextBox : TextBox
    {
        public NKTextBox()
        {
            AppUtil.InitControlFont(this);
        }  
    }
}
