/*
 * A user control that shows a key image tinted with a color derived from an actuation level.
 * APCStrokeToRGB maps the level to a color through piecewise linear bands. Update_ApcCustomColor
 * recolors two bitmap resources with that color: one goes to the MyImage property and the other to
 * the button element. A cached level skips the work when the same level is passed again, and Clear
 * resets that cache.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace VELMEVIK
{
	public partial class ApcLevelControl : UserControl
	{
		public ApcLevelControl()
		{
			// 必要な InitializeComponent の呼び出しです。
			this.InitializeComponent();
		}


		#region 公開動作

		/// <summary>
		/// Bindable image, text and brush; MyColor starts as a black brush.
		/// </summary>
		public static readonly DependencyProperty MyImageProperty = DependencyProperty.Register( "MyImage", typeof( ImageSource ), typeof( ApcLevelControl ), new PropertyMetadata( null ) );
		public static readonly DependencyProperty MyTextProperty = DependencyProperty.Register( "MyText", typeof( string ), typeof( ApcLevelControl ), new PropertyMetadata( string.Empty ) );
		public static readonly DependencyProperty MyColorProperty = DependencyProperty.Register( "MyColor", typeof( System.Windows.Media.Brush ), typeof( ApcLevelControl ), new PropertyMetadata( new SolidColorBrush( Colors.Black ) ) );

		public ImageSource MyImage { get { return ( ImageSource ) GetValue( MyImageProperty ); } set { SetValue( MyImageProperty, value ); } }
		public string MyText { get { return ( string ) GetValue( MyTextProperty ); } set { SetValue( MyTextProperty, value ); } }
		public System.Windows.Media.Brush MyColor { get { return ( System.Windows.Media.Brush ) GetValue( MyColorProperty ); } set { SetValue( MyColorProperty, value ); } }

		/// <summary>
		/// Last level drawn; -1 never equals a passed level, so the next update after construction
		/// or Clear always redraws.
		/// </summary>
		private int oldLevel = -1;

		/// <summary>
		/// Integer linear interpolation between (x1,y1) and (x2,y2); for x=45 on 10..80 from 100 to
		/// 194 it gives 100 + 94*35/70 = 147.
		/// </summary>
		static byte interpol( UInt16 x, UInt16 x1, UInt16 x2, byte y1, byte y2 )
		{
			return ( byte ) ( y1 + ( y2 - y1 ) * ( x - x1 ) / ( x2 - x1 ) );
		}

		/// <summary>
		/// Levels below 10 are black; then four bands blend through fixed colors at 10, 80, 150,
		/// 220 and 300. A level of 260 gives red 254 + (-18)*40/80 = 245.
		/// </summary>
		public static Color APCStrokeToRGB( UInt16 s )
		{   // デバイスから同じ処理が送られてくるため、ここでも同じ処理をしているだけ
			byte r;
			byte g;
			byte b;

			if( s < 10 )
			{
				r = 0;
				g = 0;
				b = 0;
			}
			else if( s < 80 )
			{
				r = interpol( s, 10, 80, 0, 0 );
				g = interpol( s, 10, 80, 100, 194 );
				b = interpol( s, 10, 80, 255, 254 );
			}
			else if( s < 150 )
			{
				r = interpol( s, 80, 150, 0, 91 );
				g = interpol( s, 80, 150, 194, 212 );
				b = interpol( s, 80, 150, 254, 0 );
			}
			else if( s < 220 )
			{
				r = interpol( s, 150, 220, 91, 254 );
				g = interpol( s, 150, 220, 212, 199 );
				b = interpol( s, 150, 220, 0, 0 );
			}
			else
			{
				r = interpol( s, 220, 300, 254, 236 );
				g = interpol( s, 220, 300, 199, 28 );
				b = interpol( s, 220, 300, 0, 36 );
			}
			return Color.FromArgb( 255, r, g, b );
		}

		/// <summary>
		/// Does nothing when actLevel matches the last drawn level; otherwise it rebuilds both
		/// tinted bitmaps from resources.
		/// </summary>
		public void Update_ApcCustomColor( int actLevel, bool is3rdGenAPC )
		{
			if( oldLevel != actLevel )
			{
				oldLevel = actLevel;
				Color color = APCStrokeToRGB( (UInt16)actLevel );

				MyColor = new SolidColorBrush( color );

				BitmapImage bitmap = new BitmapImage( new Uri( "pack://application:,,,/OBRARIX Software;component/Resource/APC/" + ( is3rdGenAPC ? "icon-apc-key-user-3rd@2x.png" : "icon-apc-key-user@2x.png" ), UriKind.Absolute ) );

				// Converting to Pbgra32 fixes the byte order as blue, green, red, alpha, which the
				// loops below index directly.
				FormatConvertedBitmap formatedBitmap = new FormatConvertedBitmap( bitmap, PixelFormats.Pbgra32, null, 0 );
				int w = formatedBitmap.PixelWidth;
				int h = formatedBitmap.PixelHeight;
				byte[] pixels = new byte[w * h * 4];
				byte[] newPixels = new byte[w * h * 4];

				// For 32 bits per pixel this is w*4 bytes per row, matching the buffer size.
				int stride = ( w * formatedBitmap.Format.BitsPerPixel + 7 ) / 8;
				formatedBitmap.CopyPixels( pixels, stride, 0 );

				// Scales each color channel by the chosen color over 255 and keeps alpha. With
				// premultiplied pixels, no channel can rise above alpha.
				for( int i = 0; i < pixels.Length; i += 4 )
				{
					newPixels[i + 0] = ( byte ) ( color.B * pixels[i + 0] / 255 );
					newPixels[i + 1] = ( byte ) ( color.G * pixels[i + 1] / 255 );
					newPixels[i + 2] = ( byte ) ( color.R * pixels[i + 2] / 255 );
					newPixels[i + 3] = pixels[i + 3];
				}

				BitmapSource newBitmap = BitmapSource.Create( w, h, bitmap.DpiX, bitmap.DpiY, PixelFormats.Pbgra32, null, newPixels, stride );

				MyImage = newBitmap;
				//Output Color
				BitmapImage _bitmap = new BitmapImage( new Uri( "pack://application:,,,/OBRARIX Software;component/Resource/APC/click-user@2x.png", UriKind.Absolute ) );

				FormatConvertedBitmap _formatedBitmap = new FormatConvertedBitmap( _bitmap, PixelFormats.Pbgra32, null, 0 );
				int _w = _formatedBitmap.PixelWidth;
				int _h = _formatedBitmap.PixelHeight;
				byte[] _pixels = new byte[_w * _h * 4];
				byte[] _newPixels = new byte[_w * _h * 4];

				int _stride = ( _w * _formatedBitmap.Format.BitsPerPixel + 7 ) / 8;
				_formatedBitmap.CopyPixels( _pixels, _stride, 0 );

				// Black には色を付けないとかゆー暴挙
				int _offset = Math.Max( 32, Math.Max( color.R / 8, Math.Max( color.G / 16, color.B / 6 ) ) );
				color.R = ( byte ) Math.Max( color.R, _offset );
				color.G = ( byte ) Math.Max( color.G, _offset );
				color.B = ( byte ) Math.Max( color.B, _offset );

				for( int i = 0; i < _pixels.Length; i += 4 )
				{
					_newPixels[i + 0] = ( byte ) ( color.B * _pixels[i + 0] / 255 );
					_newPixels[i + 1] = ( byte ) ( color.G * _pixels[i + 1] / 255 );
					_newPixels[i + 2] = ( byte ) ( color.R * _pixels[i + 2] / 255 );
					_newPixels[i + 3] = _pixels[i + 3];
				}

				BitmapSource _newBitmap = BitmapSource.Create( _w, _h, _bitmap.DpiX, _bitmap.DpiY, PixelFormats.Pbgra32, null, _newPixels, _stride );

				// 選択中用
				button.Append_ImageSource( new ImageSource[] { null, _newBitmap } );
			}
		}

		/// <summary>
		/// Forces the next Update_ApcCustomColor call to redraw even if its level matches the last
		/// one.
		/// </summary>
		public void Clear()
		{
			oldLevel = -1;
		}



		#endregion

	}
}
