/*
 * Builds small 16 by 16 colour swatch images, either square or round, for tree node icons. Each
 * one draws a transparent background over the full 16 by 16 area, so every swatch has the same
 * bounds. A grey-bordered shape filled with the given colour sits inside it. The result is frozen
 * before it is returned.
 */
using System.Windows.Media;

namespace Obtanix.ToolKitWpf.ToolDesigner.ToolTree
{
	public class ColorSwatch
	{	
		public static ImageSource Square(Color color)
		{
			// The transparent rectangle fixes the drawing bounds at 16 by 16; without it the image
			// would shrink to the coloured square plus its pen.
			GeometryDrawing backgroundDrawing = new GeometryDrawing(Brushes.Transparent, null, new RectangleGeometry(new System.Windows.Rect(0, 0, 16, 16)));

			//Border
			GeometryDrawing colorArea = new GeometryDrawing();
			colorArea.Pen = new Pen(Brushes.DarkGray, 1);
			colorArea.Brush = new SolidColorBrush(color);
			// Starting at 2.5 puts the centre of the 1-pixel pen on a half pixel, so the border
			// covers exactly pixels 2 to 3 instead of blurring across two pixels.
			colorArea.Geometry = new RectangleGeometry(new System.Windows.Rect(2.5, 2.5, 11, 11));
			
			DrawingImage finalDrawingImage = new DrawingImage(new DrawingGroup() { Children = { backgroundDrawing, colorArea } });
			// Freezing makes the image immutable, so WPF can share it and use it across threads.
			finalDrawingImage.Freeze();
		
			return finalDrawingImage;
		}

		public static ImageSource Circle(Color color)
		{
			GeometryDrawing backgroundDrawing = new GeometryDrawing(Brushes.Transparent, null, new EllipseGeometry(new System.Windows.Rect(0, 0, 16, 16)));

			//Border
			GeometryDrawing colorArea = new GeometryDrawing();
			colorArea.Pen = new Pen(Brushes.DarkGray, .5);
			colorArea.Brush = new SolidColorBrush(color);
			// The 10 by 10 circle sits at 3.5, leaving room inside the 16 by 16 bounds for the
			// thinner 0.5 pen.
			colorArea.Geometry = new EllipseGeometry(new System.Windows.Rect(3.5, 3.5, 10, 10));
			
			DrawingImage finalDrawingImage = new DrawingImage(new DrawingGroup() { Children = { backgroundDrawing, colorArea } });
			finalDrawingImage.Freeze();

			return finalDrawingImage;
		}
	}
}
