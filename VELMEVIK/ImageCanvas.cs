
/*
 * Draws a bitmap stretched over the control's whole rendered area, and draws nothing while the
 * image field is null.
 */
namespace VELMEVIK
{

using System.Windows;
using System.Windows.Media.Imaging;

public class ImageCanvas : System.Windows.Controls.Control
{
	public BitmapImage image;

	static ImageCanvas()
	{
		DefaultStyleKeyProperty.OverrideMetadata(typeof(ImageCanvas), new FrameworkPropertyMetadata(typeof(ImageCanvas)));
	}

	protected override void OnRender(System.Windows.Media.DrawingContext dc)
	{
		System.Windows.Rect rc = new System.Windows.Rect(0, 0, this.ActualWidth, this.ActualHeight);
		if (image != null)
		{
			// The rectangle is ActualWidth by ActualHeight, so the image's aspect ratio is not
			// kept.
			dc.DrawImage(image, rc);
		}

	}
}
}
