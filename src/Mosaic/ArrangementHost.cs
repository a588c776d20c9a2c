/*
 * A WPF element whose visual children sit in a VisualCollection. The assigned CropWindow fills it
 * on each render, using the element's actual size.
 */
using System.Windows;
using System.Windows.Media;

namespace Mosaic
{
	public class ArrangementHost : FrameworkElement
	{
		public CropWindow Drawer;

		private VisualCollection visuals;

		public ArrangementHost()
		{
			visuals = new VisualCollection(this);
		}

		protected override void OnRender(DrawingContext drawingContext)
		{
			if (Drawer != null)
			{
				Drawer.DrawBackdrop(visuals, base.ActualWidth, base.ActualHeight);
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
