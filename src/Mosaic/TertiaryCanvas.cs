using System.Windows;
using System.Windows.Media;

namespace Mosaic
{
	public class TertiaryCanvas : FrameworkElement
	{
		public MainWindow Renderer;

		private VisualCollection visuals;

		public TertiaryCanvas()
		{
			visuals = new VisualCollection(this);
		}

		protected override void OnRender(DrawingContext drawingContext)
		{
			if (Renderer != null)
			{
				Renderer.DrawZoomView(visuals, base.ActualWidth, base.ActualHeight);
			}
		}

		protected override int VisualChildrenCount
		{
			get
			{
				return visuals.Count;
			}
		}

		protected override Visual GetVisualChild(int index)
		{
			return visuals[index];
		}
	}
}
