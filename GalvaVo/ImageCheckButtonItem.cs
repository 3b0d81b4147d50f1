/*
 * Holds two images for a check button, one for its unchecked state and one for its checked state.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace GalvaVo
	{
	public class ImageCheckButtonItem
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
		}
	}
