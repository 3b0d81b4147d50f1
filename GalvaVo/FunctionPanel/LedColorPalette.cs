/*
 * Draws a vertical brightness slider for the LED color palette and produces a brightness-scaled
 * copy of a 256×256 color-picker image. Pressing the left button captures the mouse, and pressing
 * or dragging maps the pointer's Y to colorLevel (top 255, bottom 0), repaints, and raises
 * ColorPaletteSliderChanged. GetImage scales every pixel of the loaded map by colorLevel into a
 * second buffer, and GetColorPickerColor reads that scaled buffer, so GetImage must run after a
 * level change before colors are sampled.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace GalvaVo.FunctionPanel
{
	/// <summary>
	/// LEDカラーパレットの明るさスライダー
	/// </summary>
	public class LedColorPalette : Control
	{
		// --- パレットのカラーマップ -------
		int ColorPickerMapStride;
		int ColorPickerMapWidth;
		int ColorPickerMapHeight;
		/// <summary>
		/// ColorPickerPixelMap holds the loaded Bgra32 map; LedelPickerPixelMap holds its copy
		/// scaled by colorLevel, both stride × height bytes.
		/// </summary>
		byte[] ColorPickerPixelMap = null;
		byte[] LedelPickerPixelMap = null;

		/// <summary>
		/// Brightness 0–255; 255 puts the marker at the top of the slider, 0 at the bottom.
		/// </summary>
		int colorLevel = 255;
		public delegate void ColorPaletteSliderChangedHnadler(object sender, EventArgs e);
		/// <summary>
		/// Raised after each press and each captured drag step.
		/// </summary>
		public event ColorPaletteSliderChangedHnadler ColorPaletteSliderChanged;

		public LedColorPalette ()
		{
			this.colorLevel = 255;
			// パレットのLEDELマップを読み込む
			LoadColorPickerMap();

			this.MouseLeftButtonDown += new MouseButtonEventHandler(ColorPaletteSlider_MouseLeftButtonDown);
			this.MouseLeftButtonUp += new MouseButtonEventHandler(ColorPaletteSlider_MouseLeftButtonUp);
			this.MouseMove += new MouseEventHandler(ColorPaletteSlider_MouseMove);
		}
		private void ColorPaletteSlider_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			if (this.IsMouseCaptured)
				this.ReleaseMouseCapture();
		}
		private void ColorPaletteSlider_MouseMove(object sender, MouseEventArgs e)
		{
			if (this.IsMouseCaptured)
			{
				Point p = e.GetPosition((LedColorPalette)sender);
				
				// With ActualHeight 200 and p.Y 50, val = 12750 / 200 = 63 and colorLevel = 192; a
				// pointer above or below the control clamps to 255 or 0.
				int val = (int)((p.Y) * 255 / this.ActualHeight);
				this.colorLevel = 255 - Math.Max(0, Math.Min(255, val));
				this.InvalidateVisual();

				// 変更通知
				if (this.ColorPaletteSliderChanged != null)
					this.ColorPaletteSliderChanged(this, new EventArgs());

			}
		}
		private void ColorPaletteSlider_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// Capture keeps MouseMove events coming while the pointer is outside the control,
			// until the button is released.
			this.CaptureMouse();
			Point p = e.GetPosition((LedColorPalette)sender);
			int val = (int)((p.Y) * 255 / this.ActualHeight);
			this.colorLevel = 255 - Math.Max(0, Math.Min(255, val));
			this.InvalidateVisual();

			// 変更通知
			if (this.ColorPaletteSliderChanged != null)
				this.ColorPaletteSliderChanged(this, new EventArgs());

		}
		protected override void OnRender(DrawingContext dc)
		{
			int level = colorLevel; // 0 - 255
			// Inverts the level: 255 draws the marker at y 0, 0 draws it at ActualHeight - 1.
			int y = (int)(((this.ActualHeight - 1) * (255 - level)) / 255) ;

			// A nearly transparent fill over the whole control makes its entire area, margins
			// included, hit-testable for the mouse handlers.
			Brush b = new SolidColorBrush(Color.FromArgb(1, 0, 0, 0));
			Rect r = new Rect(0, 0, this.ActualWidth, this.ActualHeight);
			dc.DrawRectangle(b, null, r);

			// 全体のグラデーション
			Color whiteColor = Colors.White;
			// Angle 90 runs white at the top to black at the bottom, inset 8 pixels on each side.
			LinearGradientBrush brush = new LinearGradientBrush(whiteColor, Colors.Black, 90);
			Rect automation = new Rect(8, 0, this.ActualWidth - 16, this.ActualHeight);
			dc.DrawRectangle(brush, null, automation);

			// 横棒を引く
			Point point1 = new Point(7, y);
			LineSegment[] segments = {
										new LineSegment(new Point(0, y-4), true),
										new LineSegment(new Point(0, y+4),  true ),
										};
			// Closed triangle with its tip at x 7, just left of the bar, and an 8-pixel base on
			// the left edge.
			PathFigure path = new PathFigure(point1, segments, true);
			PathGeometry geo = new PathGeometry(new PathFigure[] { path });
			dc.DrawGeometry(Brushes.White, null, geo);

			// 横棒に見える色を引く
			Rect dr = new Rect(8, 0, this.ActualWidth - 16, 1);
			dr.Offset(0, y);
			// Shifts the level by 96 and wraps: level 100 gives 196, level 200 gives 296 - 255 =
			// 41.
			int dcolor = level + 96;
			dcolor = dcolor > 255 ? dcolor - 255 : dcolor;
			Color drcolor = Color.FromRgb((byte)dcolor, (byte)dcolor, (byte)dcolor);
			dc.DrawRectangle(new SolidColorBrush(drcolor), null, dr);
		}

		// 色見本マップファイルの読み込み
		void LoadColorPickerMap()
		{

			// バッファは一度だけ確保する
			if (ColorPickerPixelMap == null)
			{
				ColorPickerMapWidth = 256;
				ColorPickerMapHeight = 256;
				
				// Bgra32 is 4 bytes per pixel, so the stride is 256 × 4 = 1024 bytes.
				ColorPickerMapStride = ColorPickerMapWidth * (PixelFormats.Bgra32.BitsPerPixel / 8);
				ColorPickerPixelMap = new byte[ColorPickerMapStride * ColorPickerMapHeight];
				LedelPickerPixelMap = new byte[ColorPickerMapStride * ColorPickerMapHeight];

			}

			// カラーマップファイルをロード
			BitmapImage bmp = new BitmapImage(new Uri("pack://application:,,,/OBRARIX Software;component/Resource/ColorPicker.png", UriKind.Absolute));
			if (bmp!=null)
			{
					// Fills the original map from the packed PNG; the buffer is sized for a
					// 256×256 Bgra32 image.
					bmp.CopyPixels(ColorPickerPixelMap, ColorPickerMapStride, 0);
			}

			// Builds the scaled buffer once here so GetColorPickerColor has data before the first
			// slider change.
			GetImage();
		}
		// 描画カラーバッファを生成し、返して呼出元はそれを描画する
		public BitmapSource GetImage()
		{
			BitmapSource bms = null;
			for (int i = 0; i < 256; i++)
			{
				for (int j = 0; j < 256; j++)
				{
					int factor = colorLevel;//カラーピッカーに影響を受けさせないためスライダーの変化値をセットする。

					// 階調の変化をLEDELにも反映させる
					byte r = (byte)((ColorPickerPixelMap[i * ColorPickerMapStride + j * 4 + 0] * factor) / 255);
					byte g = (byte)((ColorPickerPixelMap[i * ColorPickerMapStride + j * 4 + 1] * factor) / 255);
					byte b = (byte)((ColorPickerPixelMap[i * ColorPickerMapStride + j * 4 + 2] * factor) / 255);
				
					LedelPickerPixelMap[i * ColorPickerMapStride + j * 4 + 0] = r;
					LedelPickerPixelMap[i * ColorPickerMapStride + j * 4 + 1] = g;
					LedelPickerPixelMap[i * ColorPickerMapStride + j * 4 + 2] = b;
					LedelPickerPixelMap[i * ColorPickerMapStride + j * 4 + 3] = 255;

				}
			}
			bms = BitmapSource.Create(256, 256, 96, 96, PixelFormats.Bgra32, null, LedelPickerPixelMap, ColorPickerMapStride);

			// Freezing makes the returned bitmap immutable and usable from other threads.
			bms.Freeze();
			return bms;
		}
		// 色見本枠のMapからカラー値を返す
		public Color GetColorPickerColor(int px, int py, int wi, int hi)
		{
			Color col = Colors.Black;
			if (ColorPickerPixelMap != null)
			{
				// Scales a point in a wi×hi frame to map coordinates, e.g. wi 128 and px 64 give
				// 255 × 64 / 127 = 128; wi and hi must be greater than 1.
				int x = ((ColorPickerMapWidth - 1) * px / (wi - 1));
				int y = ((ColorPickerMapHeight - 1) * py / (hi - 1));
				// アルゴリズム上1ドットぐらいの誤差は発生するため、レンジ内に収める
				x = x < 0 ? 0 : (x > ColorPickerMapWidth - 1) ? ColorPickerMapWidth - 1 : x;
				y = y < 0 ? 0 : (y > ColorPickerMapHeight - 1) ? ColorPickerMapHeight - 1 : y;

				int p = y * ColorPickerMapStride + x * 4;

				// Reads the scaled buffer in Bgra32 order, so the color reflects the last GetImage
				// call; alpha is read but the result is built opaque.
				byte B = LedelPickerPixelMap[p];
				byte G = LedelPickerPixelMap[p + 1];
				byte R = LedelPickerPixelMap[p + 2];
				byte A = LedelPickerPixelMap[p + 3];

				col = Color.FromRgb(R, G, B);
			}
			return col;
		}
	}
}
