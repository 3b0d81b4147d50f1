/*
 * Shows the device's battery level: a child battery control draws the charge and keeps its last
 * reading, and this panel copies that reading into a text label with a percent sign.
 * Update_BatteryInfo asks the control to refresh its reading, while InvalidateBatteryInfo redraws
 * it and rewrites the label; Init_PanelItem only does the latter.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using SelviRen;

namespace VELMEVIK
{
    /// <summary>
    /// ControlPanel_BatteryInfo.xaml の相互作用ロジック
    /// </summary>
	public partial class ControlPanel_BatteryInfo : UserControl
	{
        private ControlPanel	controlPanel = null;			// 親のコントロールパネル
        //-------------------------------------------------
        public ControlPanel_BatteryInfo()
		{
			this.InitializeComponent();
		}
        //-------------------------------------------------
        private void Panel_Initialized(object sender, EventArgs e)
        {
        }
        //-------------------------------------------------
        private void Panel_Loaded(object sender, RoutedEventArgs e)
        {
            controlPanel = ((Grid)((StackPanel)this.Parent).Parent).Parent as ControlPanel;
        }
        //-------------------------------------------------
        private void Panel_Unloaded(object sender, RoutedEventArgs e)
        {
        }
		//-------------------------------------------------
		public  void	Init_PanelItem()
		{
			InvalidateBatteryInfo();
		}
		//-------------------------------------------------
		public  void	Update_BatteryInfo()
		{
			batteryInfo.Update_BattryRemain();
		}
		//-------------------------------------------------
		public  void	InvalidateBatteryInfo()
		{
			batteryInfo.InvalidateVisual();

            int batValue		= batteryInfo.Get_LastValue();

			// A reading of -1 gives an empty label, which also hides the percent sign; a reading
			// of 85 shows "85" with it.
			string text			= batValue == -1 ? "" : batValue.ToString();

			textBatteryRemain.Content = text;
			textBatteryRemainPercent.Visibility = text == "" ? Visibility.Collapsed : Visibility.Visible;
		}
    }
}
