/*
 * Builds the WPF visual trees for three views of the collage (a main view, a preview and a
 * navigator) and forwards canvas clicks to the collage. All three size the page with
 * ComputeFittedRect; the main view also scales it by zoomFactor and shifts it by
 * ComputeOriginOffset. DrawMainView stores the visible part of the page in viewportBounds, and
 * DrawNavigator reads that field to draw its frame, so the frame shows the state from the last
 * main-view draw. The two input methods turn a canvas position into page coordinates the same way,
 * then pass it to the collage and redraw.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace App.Imaging
{
    public partial class MainWindow2 : Window
    {
        public void DrawMainView(System.Windows.Media.VisualCollection visuals, double width, double height)
        {
            // Clearing first means each call replaces the previous drawing rather than stacking
            // visuals on top of it.
            visuals.Clear();

            DrawingVisual drawingVisual = new DrawingVisual();

            // 背景の描画
            using (DrawingContext drawingContext = drawingVisual.RenderOpen())
            {
                drawingContext.DrawRectangle(Brushes.White, null, new Rect(0, 0, width, height));
            }

            // The clip keeps the shifted page children from drawing outside the control's width
            // and height.
            drawingVisual.Clip = new RectangleGeometry(new Rect(0, 0, width, height));

            // viewM is the scroll origin, so viewMRrect is the window onto the page that the
            // control currently shows.
            var viewM = ComputeOriginOffset(new Rect(0, 0, width, height));
            Rect viewMRrect = new Rect(viewM.X, viewM.Y, width, height);

            var viewS = ComputeFittedRect(new Rect(0, 0, width, height));
            // The page size is the fitted size times the zoom; for example, a fitted 400x300 at
            // zoomFactor 2 gives an 800x600 page.
            var pageWidth = viewS.Width *
                          zoomFactor;
            var pageHeight = viewS.Height *
                          zoomFactor;

            Rect rect = new Rect(0, 0, pageWidth, pageHeight);

            Rect rectR = new Rect(viewMRrect.X, viewMRrect.Y, viewMRrect.Width, viewMRrect.Height);
            // After this call rectR holds only the part of the window that lies on the page. With
            // no overlap, WPF makes it Rect.Empty.
            rectR.Intersect(rect);

            // The visible part is stored as fractions of the page. A window at (200,150) sized
            // 400x300 on an 800x600 page gives (0.25, 0.25, 0.5, 0.5).
            viewportBounds = new Rect(rectR.X / pageWidth, rectR.Y / pageHeight, rectR.Width / pageWidth, rectR.Height / pageHeight);

            ResetStatusPanel();

            var offsetVisual = new ContainerVisual();
            // The negative offset moves the page so that the point viewM lands at the control's
            // top-left corner.
            offsetVisual.Offset = new Vector(-viewM.X, -viewM.Y);

            var clipVisual = new ContainerVisual();
            clipVisual.Clip = new RectangleGeometry(new Rect(0, 0, pageWidth, pageHeight));

            // The page is rendered at its zoomed size into clipVisual, which is clipped to the
            // page bounds. The flag comes from packed data.
            collage.RenderPage(clipVisual, pageWidth, pageHeight, 0, pageHeight, PackedDataReader.ReadInt32(2988) != 0,
                 null, 0, 1);

            offsetVisual.Children.Add(clipVisual);
            drawingVisual.Children.Add(offsetVisual);

            visuals.Add(drawingVisual);
        }

        public void DrawPreview(System.Windows.Media.VisualCollection visuals, double width, double height)
        {
            visuals.Clear();

            DrawingVisual drawingVisual = new DrawingVisual();

            // 背景の描画
            using (DrawingContext drawingContext = drawingVisual.RenderOpen())
            {
                drawingContext.DrawRectangle(Brushes.Gray, null, new Rect(0, 0, width, height));
            }

            // The preview uses the fitted rect with no zoom, drawn over a gray background.
            var viewS = ComputeFittedRect(new Rect(0, 0, width, height));

            var offsetVisual = new ContainerVisual();
            // Moving the label to the fitted rect's top-left places it within the control.
            offsetVisual.Offset = new Vector(viewS.X, viewS.Y);

            var clipVisual = new ContainerVisual();
            clipVisual.Clip = new RectangleGeometry(new Rect(0, 0, viewS.Width, viewS.Height));
            collage.DrawLabel(clipVisual, viewS.Width, viewS.Height,
                 PackedDataReader.ReadDouble(3056), PackedDataReader.ReadInt32(3064) != 0);

            offsetVisual.Children.Add(clipVisual);
            drawingVisual.Children.Add(offsetVisual);
            visuals.Add(drawingVisual);
        }

        public void DrawNavigator(System.Windows.Media.VisualCollection visuals, double width, double height)
        {
            visuals.Clear();

            DrawingVisual drawingVisual = new DrawingVisual();

            var viewS = ComputeFittedRect(new Rect(0, 0, width, height));
            // The fitted rect is also kept in imageBounds for use outside this method.
            imageBounds = viewS;

            Rect viewSrect = new Rect(0, 0, viewS.Width, viewS.Height);

            var offsetVisual = new ContainerVisual();
            offsetVisual.Offset = new Vector(viewS.X, viewS.Y);

            var clipVisual = new ContainerVisual();
            clipVisual.Clip = new RectangleGeometry(new Rect(0, 0, viewS.Width, viewS.Height));
            collage.DrawLabel(clipVisual, viewS.Width, viewS.Height,
                 PackedDataReader.ReadDouble(3116), PackedDataReader.ReadInt32(3124) != 0);

            DrawingVisual frameVisual = new DrawingVisual();
            using (DrawingContext drawingContext = frameVisual.RenderOpen())
            {
                // The fractional viewport is scaled back to navigator pixels. On a 200x150 image,
                // (0.25, 0.25, 0.5, 0.5) becomes (50, 37.5, 100, 75).
                var visibleRect = new Rect(
                     viewSrect.Width * viewportBounds.X,
                     viewSrect.Height * viewportBounds.Y,
                     viewSrect.Width * viewportBounds.Width,
                     viewSrect.Height * viewportBounds.Height);
                var pageGeometry = new RectangleGeometry(viewSrect);
                var visibleGeometry = new RectangleGeometry(visibleRect);
                // Exclude leaves the page minus the visible area, so only the parts outside the
                // main view are shaded.
                var shade = new CombinedGeometry(GeometryCombineMode.Exclude, pageGeometry, visibleGeometry);
                drawingContext.DrawGeometry(new SolidColorBrush(Color.FromArgb(
                    (byte)PackedDataReader.ReadInt32(3132), (byte)PackedDataReader.ReadInt32(3136), (byte)PackedDataReader.ReadInt32(3140),
                    (byte)PackedDataReader.ReadInt32(3144))), null, shade);
                // The visible area is outlined in red, with a pen width read from packed data.
                drawingContext.DrawRectangle(null, new Pen(Brushes.Red, PackedDataReader.ReadDouble(3148)), visibleRect);
            }

            offsetVisual.Children.Add(clipVisual);
            // The frame is added after the label so it draws on top of it.
            offsetVisual.Children.Add(frameVisual);
            drawingVisual.Children.Add(offsetVisual);
            visuals.Add(drawingVisual);
        }

        private void AddCollagePoint(List<int> ids, Point position, double width, double height)
        {
            // A point is added only while the collage is not initialized. Otherwise the user gets
            // a warning and nothing changes.
            if (!collage.IsInitialized)
            {
                UpdateCollage(PackedDataReader.ReadInt32(3156) != 0,
                              PackedDataReader.ReadInt32(3160) != 0, PackedStringReader.ReadString(14300));

                var viewS = ComputeOriginOffset(new Rect(0, 0,
                                          HexagonCanvas.Width, HexagonCanvas.Height));

                Rect viewSrect = ComputeFittedRect(new Rect(0, 0,
                                          HexagonCanvas.Width, HexagonCanvas.Height));
                double pageWidth = viewSrect.Width * zoomFactor;
                double pageHeight = viewSrect.Height * zoomFactor;

                // Adding the origin offset turns a canvas position into page coordinates, matching
                // what DrawMainView shows at that spot.
                Point vsPos = new Point((position.X + viewS.X), (position.Y + viewS.Y));

                collage.AddPoint(vsPos, pageWidth, pageHeight, ids);

                // After the collage changes, the canvas is invalidated, the view state is applied
                // and the views are refreshed, in that order.
                HexagonCanvas.InvalidateVisual();

                ApplyViewState();

                RefreshView();
            }
            else
            {
                MessageBox.Show(this, PackedStringReader.ReadString(14387),
                                       PackedStringReader.ReadString(14442), MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// 画面上の描画座標の左ボタンが押された時
        /// </summary>
        private void onScreenDrawingView_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The collage is updated and its IsLoaded flag is set before the click position is
            // worked out.
            UpdateCollage(PackedDataReader.ReadInt32(3204) != 0,
                          PackedDataReader.ReadInt32(3208) != 0, PackedStringReader.ReadString(14473));

            collage.IsLoaded = PackedDataReader.ReadInt32(3212) != 0;

            System.Windows.Point viewPos = e.GetPosition(HexagonCanvas);

            var viewS = ComputeOriginOffset(new Rect(0, 0,
                                      this.HexagonCanvas.Width, this.HexagonCanvas.Height));

            Rect viewSrect = ComputeFittedRect(new Rect(0, 0,
                                      this.HexagonCanvas.Width, this.HexagonCanvas.Height));
            double pageWidth = viewSrect.Width * zoomFactor;
            double pageHeight = viewSrect.Height * zoomFactor;

            // This is the same canvas-to-page conversion as in AddCollagePoint: the click position
            // plus the scroll origin.
            Point vsPos = new Point();
            vsPos.X = (viewPos.X + viewS.X);
            vsPos.Y = (viewPos.Y + viewS.Y);

            // The canvas and the raw event args go along with the page point and the zoomed page
            // size.
            collage.HandleMouseDown(HexagonCanvas, vsPos, pageWidth, pageHeight, e);

            HexagonCanvas.InvalidateVisual();

            ApplyViewState();

            RefreshView();
        }
    }
}
