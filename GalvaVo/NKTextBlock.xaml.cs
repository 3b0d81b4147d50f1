/*
 * TextBlock whose font is applied by AppUtil.InitControlFont when it is constructed.
 */
using System.Windows;
using System.Windows.Controls;

namespace GalvaVo
{
    class NKTextBlock : TextBlock
    {
        public NKTextBlock()
        {
            AppUtil.InitControlFont(this);
        }  
    }
}
