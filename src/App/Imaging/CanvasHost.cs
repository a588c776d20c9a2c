using System.Windows;
using System.Windows.Media;

namespace App.Imaging
{
    /// <summary>
    /// Control that hosts the visuals drawn by a crop window
    /// </summary>
    public class CanvasHost : FrameworkElement
    {
        /// <summary>
        /// Crop window that draws into this control
        /// </summary>
        public CropWindow Renderer;

        /// <summary>
        /// Visual collection for display
        /// </summary>
        private VisualCollection _visuals;

        public CanvasHost()
        {
            // Passing this makes the control the parent of every added visual.
            _visuals = new VisualCollection(this);
        }

        /// <summary>
        /// Draw the overlay
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            // The overlay goes into the collection, not drawingContext; with no renderer there is
            // no overlay.
            if (this.Renderer != null)
            {
                this.Renderer.RenderOverlay(_visuals, this.ActualWidth, this.ActualHeight);
            }
        }

        /// <summary>
        /// WPF renders and hit-tests only the children reported here and by GetVisualChild.
        /// </summary>
        protected override int VisualChildrenCount
        {
            get { return _visuals.Count; }
        }

        protected override Visual GetVisualChild(int index)
        {
            return _visuals[index];
        }

    }
}
