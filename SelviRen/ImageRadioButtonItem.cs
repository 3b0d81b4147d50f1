/*
 * Holds a radio button's unchecked and checked images together with the text label shown beside
 * it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SelviRen
	{
	public class ImageRadioButtonItem
		{
		//画像のアドレス
		public ImageSource imageUncheck
			{
			get;
			set;
			}
		public ImageSource imageCheckd
			{
			get;
			set;
			}
		public string label
			{
			get;
			set;
			}
		}
	}
