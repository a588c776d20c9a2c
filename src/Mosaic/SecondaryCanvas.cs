using System.Windows;
using System.Windows.Media;

namespace Mosaic
{
	public class SecondaryCanvas : FrameworkElement
	{
		public MainWindow Renderer;

		private VisualCollection visuals;

		public SecondaryCanvas()
		{
			visuals = new VisualCollection(this);
		}

		protected override void OnRender(DrawingContext drawingContext)
		{
			if (Renderer != null)
			{
				Renderer.DrawBackgroundView(visuals, base.ActualWidth, base.ActualHeight);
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
