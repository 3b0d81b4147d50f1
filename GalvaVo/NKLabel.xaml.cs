/*
 * Label whose font is applied by AppUtil.InitControlFont when it is constructed.
 */
using System.Windows;
using System.Windows.Controls;

namespace GalvaVo
{
    public class NKLabel : Label
    {
        public NKLabel()
        {
            AppUtil.InitControlFont(this);
        }  
    }
}
