/*
 * Builds a ranked list of key press counts read from the device. For each Button keytop it reads a
 * count, adds it to a total and, when the count is nonzero, looks up the key's names on the normal
 * and Fn layers of the displayed surface. Rows are sorted by count with tied ranks, and the list
 * is rebound only when it differs from the one already shown. The reset button clears the counts
 * on the device and then refreshes the illumination and the list.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Collections.ObjectModel;

using SelviRen;

namespace VELMEVIK
{
	/// <summary>
	/// ControlPanel_HeatMapping
	/// </summary>
	public partial class ControlPanel_HeatMapping : UserControl
	{
		/// <summary>
		/// One ranking row: the raw count, its formatted text, the shared rank, and the key's names
		/// on the normal and Fn layers.
		/// </summary>
		public class	KeyRankEntry
		{
			public	uint		Count		{ get; set; }
			public	int			Rank		{ get; set; }
			public	string		KeyName		{ get; set; }
			public	string		KeyNameFn	{ get; set; }
			public	string		CountText	{ get; set; }
        }

        private ControlPanel	controlPanel = null;			// 親のコントロールパネル

		private ObservableCollection<KeyRankEntry>	_disp_keyrank	= new ObservableCollection<KeyRankEntry>();
        //-------------------------------------------------
        public ControlPanel_HeatMapping()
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
		}
		//-------------------------------------------------
        private void KeyCountListBoxItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ListBoxItem item = sender as ListBoxItem;
            if (item != null) {
                // Selecting on the tunnelling preview event makes a press anywhere on the row
                // select it, before any child element handles the click.
                item.IsSelected = true;
            }
        }
		//-------------------------------------------------
		private	void	PreviewOutputImage_Click(object sender, RoutedEventArgs e)
		{
			AppParam.previewMode	= AppParam.PreviewMode.HeatMapping;
			MainWindow mainWindow	= (MainWindow)Application.Current.MainWindow;
			if (mainWindow != null) {
				mainWindow.Disp_PreviewDialog();
			}
		}
		//-------------------------------------------------
		public	LibParam.AppError	Update_KeyCount()
		{
			LibParam.AppError result				= LibParam.AppError.NoError;
			KeyboardEntryR3 keyboard				= AppParam.Device as KeyboardEntryR3;
			ObservableCollection<KeyRankEntry> keys	= new ObservableCollection<KeyRankEntry>();
			uint countSum							= 0;

			for (int i=0 ; i<keyboard.KeytopList.Length ; i++) {
				KeytopEntry keytop	= keyboard.KeytopList[i];
				if (keytop.Type == LibParam.KeytopEntryType.Button) {
					uint count;

					// Keytop codes are one-based while the device tables are zero-based; the clamp
					// makes code 0 read entry 0.
					keyboard.R3_GetKeyHeatMap(Math.Max(keytop.Code-1, 0), out count);
					countSum			+= count;
					if (count > 0)
					{
						// The displayed surface picks the normal layer: B, C and D map to their
						// own sides, anything else maps to A.
						KeyboardEntryR3.R3_KeymapSide pageIndex = (AppParam.keymapDispSurface == AppParam.KeymapSurface.B_Surface) ? KeyboardEntryR3.R3_KeymapSide.B_Normal : (AppParam.keymapDispSurface == AppParam.KeymapSurface.C_Surface) ? KeyboardEntryR3.R3_KeymapSide.C_Normal : (AppParam.keymapDispSurface == AppParam.KeymapSurface.D_Surface) ? KeyboardEntryR3.R3_KeymapSide.D_Normal : KeyboardEntryR3.R3_KeymapSide.A_Normal;

						int keycode;
						keyboard.R3_GetKeyCode(pageIndex, keytop.Code-1, out keycode);
						int keycodeFn;
						// When the normal code is 4096 the Fn name reuses it; otherwise the Fn
						// code comes from the same surface's Function side.
						if (keycode == 4096)
						{
							keycodeFn = keycode;
						}
						else
						{
							pageIndex = (AppParam.keymapDispSurface == AppParam.KeymapSurface.B_Surface) ? KeyboardEntryR3.R3_KeymapSide.B_Function : (AppParam.keymapDispSurface == AppParam.KeymapSurface.C_Surface) ? KeyboardEntryR3.R3_KeymapSide.C_Function : (AppParam.keymapDispSurface == AppParam.KeymapSurface.D_Surface) ? KeyboardEntryR3.R3_KeymapSide.D_Function : KeyboardEntryR3.R3_KeymapSide.A_Function;
							keyboard.R3_GetKeyCode(pageIndex, keytop.Code-1, out keycodeFn);
						}

						// A code of 0 gives an empty name.
						string key		= (keycode == 0) ? "" : KeyMap.usage2text((UInt16)keycode);
						string fnKey	= (keycodeFn == 0) ? "" : KeyMap.usage2text((UInt16)keycodeFn);
						
						keys.Add(new KeyRankEntry{
							Rank		= 0,
							Count		= count,
							KeyName		= key,
							KeyNameFn	= fnKey,
							CountText	= string.Format("{0:#,0}", count)
						});
					}
				}
			}

			keyCount.Text	= string.Format("{0:#,0}", countSum);

			if (keys.Count > 0) {
				keys				= new ObservableCollection<KeyRankEntry>(keys.OrderByDescending(n => n.Count));

				// Starting one below the top count forces the first row to rank 1, and this cannot
				// wrap because every row's count is above zero. Tied rows share a rank and the
				// next distinct count takes its position, so counts 50, 30, 30, 10 rank 1, 2, 2,
				// 4.
				uint prevCount		= (keys[0].Count - 1);
				int rank			= 0;
				for (int i=0 ; i<keys.Count ; i++) {
					if (prevCount != keys[i].Count) {
						prevCount	= keys[i].Count;
						rank		= i+1;
                    }
					keys[i].Rank	= rank;
				}
			}

			bool isUpdateRanking	= true;
			// The list is rebound only when its length, or any rank, count or name, differs, so an
			// unchanged ranking keeps its current binding.
			if (_disp_keyrank.Count == keys.Count) {
				isUpdateRanking		= false;
				for (int i=0 ; i<keys.Count ; i++) {
					if (_disp_keyrank[i].Rank != keys[i].Rank || _disp_keyrank[i].Count != keys[i].Count || _disp_keyrank[i].KeyName.CompareTo(keys[i].KeyName) != 0 || _disp_keyrank[i].KeyNameFn.CompareTo(keys[i].KeyNameFn) != 0) {
						isUpdateRanking = true;
						break;
					}
				}
			}
			if (isUpdateRanking == true) {
				_disp_keyrank		= keys;
				keyCountList.ItemsSource = _disp_keyrank;
			}

			return result;
		}
		//-------------------------------------------------
		private void KeyCountResetButton_Click(object sender, RoutedEventArgs e)
		{
			MainWindow			mainWindow	= Application.Current.MainWindow as MainWindow;
			if (mainWindow != null) {
				// Without a main window the reset goes ahead with no confirmation.
				if (mainWindow.Masked_MessageBox(Application.Current.MainWindow, VELMEVIK.Properties.Resources.HeatmapAreYouWantToReset, DialogMessageBox.ResultType.OkCancel) == false) {
					return;
				}
			}

			KeyboardEntryR3 keyboard	= AppParam.Device as KeyboardEntryR3;
			keyboard.CMD_GeneralRequest(7);			// heat map reset
			keyboard.R3_UpdateHeatmap();

			// controlPanel must already have been set by Panel_Loaded.
			controlPanel.InvalidateIllumi();
			Update_KeyCount();
		}
	}
}
