/*
 * Pans a zoom view by dragging its viewport and lets pictures be dragged from a list and dropped
 * on the drawing canvas. A left press records the pointer position relative to the image. If that
 * position falls inside a rectangle that DrawingHelper.AdjustRect derives from the viewport, the
 * mouse is captured and the state becomes Dragging. PanZoomView then shifts the fractional origin
 * by the pointer movement, clamps it and redraws the canvas, while a release or leave ends the
 * drag. A list drag sends the selected indices as text, which the drop handler parses back and
 * inserts at the drop point.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.ComponentModel;

namespace App.Imaging
{
    /// <summary>
    /// The zoom view's panning and the pictures dragged from the list and dropped on the drawing view.
    /// </summary>
    public partial class MainWindow2 : Window
    {
        /// <summary>
        /// Moves by the step between the last two pointer positions, but only while dragState is
        /// Dragging; the event is marked handled in every state.
        /// </summary>
        private void PanZoomView(System.Windows.Input.MouseEventArgs e)
        {
            System.Windows.Point position = this.GetZoomViewPosition(e);
            this.previousPoint = this.currentPoint;
            this.currentPoint = position;
            double deltaX = this.currentPoint.X - this.previousPoint.X;
            double deltaY = this.currentPoint.Y - this.previousPoint.Y;
            if (this.dragState == ToggleState.Dragging)
            {
                // Origin is kept as a fraction of the image size, so pixel deltas are divided by
                // it; with an image 600 wide, a 30 pixel move adds 0.05 to origin.X.
                this.origin = new System.Windows.Point(this.origin.X + deltaX / this.imageBounds.Width, this.origin.Y + deltaY / this.imageBounds.Height);
                // The four checks keep each origin coordinate between a sixth of the viewport size
                // and one minus that; a viewport width of 0.3 limits origin.X to 0.05 through
                // 0.95.
                if (this.origin.X < this.viewportBounds.Width / 6.0)
                {
                    this.origin = new System.Windows.Point(this.viewportBounds.Width / 6.0, this.origin.Y);
                }
                if (this.origin.X > 1.0 - this.viewportBounds.Width / 6.0)
                {
                    this.origin = new System.Windows.Point(1.0 - this.viewportBounds.Width / 6.0, this.origin.Y);
                }
                if (this.origin.Y < this.viewportBounds.Height / 6.0)
                {
                    this.origin = new System.Windows.Point(this.origin.X, this.viewportBounds.Height / 6.0);
                }
                if (this.origin.Y > 1.0 - this.viewportBounds.Height / 6.0)
                {
                    this.origin = new System.Windows.Point(this.origin.X, 1.0 - this.viewportBounds.Height / 6.0);
                }
                // The canvas must be redrawn for the new origin to show.
                this.HexagonCanvas.InvalidateVisual();
            }
            e.Handled = true;
        }
        private void MarkMouseEventHandled(System.Windows.Input.MouseEventArgs e)
        {
            e.Handled = true;
        }
        /// <summary>
        /// Gives image-local pixels: the position relative to dragSource minus the image's top-left
        /// corner.
        /// </summary>
        private System.Windows.Point GetZoomViewPosition(System.Windows.Input.MouseEventArgs e)
        {
            System.Windows.Point position = e.GetPosition(this.dragSource);
            return new System.Windows.Point(position.X - this.imageBounds.TopLeft.X, position.Y - this.imageBounds.TopLeft.Y);
        }
        private void zoomView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.dragState = ToggleState.Pressed;
            System.Windows.Point position = this.GetZoomViewPosition(e);
            this.mouseDownPoint = position;
            this.previousPoint = position;
            this.currentPoint = position;
            // viewportBounds is fractional, so it is scaled into image pixels; a 600x400 image
            // with viewport (0.25, 0.25, 0.5, 0.5) gives the rectangle (150, 100, 300, 200).
            Rect viewRect = new Rect(this.imageBounds.Width * this.viewportBounds.X, this.imageBounds.Height * this.viewportBounds.Y, this.imageBounds.Width * this.viewportBounds.Width, this.imageBounds.Height * this.viewportBounds.Height);
            Rect hitRect = DrawingHelper.AdjustRect(viewRect, 6.0, 6.0);
            if (hitRect.Contains(position))
            {
                this.dragState = ToggleState.Dragging;
                // Capture keeps move and up events coming to dragSource even when the pointer
                // leaves it mid-drag.
                this.dragSource.CaptureMouse();
            }
            else
            {
                // A press outside the hit rectangle is only recorded as a click and does not pan.
                this.dragState = ToggleState.Clicked;
            }
            e.Handled = true;
        }
        private void zoomView_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            System.Windows.Point position = this.GetZoomViewPosition(e);
            this.previousPoint = this.currentPoint;
            this.currentPoint = position;
            if (this.dragState != ToggleState.None)
            {
                this.dragSource.ReleaseMouseCapture();
            }
            // The state is reset whatever it was, so the next press starts fresh.
            this.dragState = ToggleState.None;
            e.Handled = true;
        }
        private void zoomView_MouseLeave(object sender, MouseEventArgs e)
        {
            Console.WriteLine("Leave");
            // Leaving the view is handled as a left-button release, built with timestamp 1000, so
            // a drag ends the same way.
            this.zoomView_MouseLeftButtonUp(sender, new MouseButtonEventArgs(e.MouseDevice, 1000, MouseButton.Left));
            e.Handled = true;
        }
        private void imageBrowser_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // A drag starts only when the sender is present and the left button is held.
            if (sender != null && e.LeftButton == MouseButtonState.Pressed)
            {
                ListBox listBox = (ListBox)sender;
                if (listBox != null && listBox.SelectedItem != null)
                {
                    List<int> list = new List<int>();
                    string text = "";
                    // Indices are collected in list order, not in the order the items were
                    // selected.
                    for (int i = 0; i < listBox.Items.Count; i++)
                    {
                        object item = listBox.Items[i];
                        if (listBox.SelectedItems.Contains(item))
                        {
                            list.Add(i);
                            text = text + ";" + i;
                        }
                    }
                    // The drop reads plain text that carries the marker, as in
                    // "imagesToInsertAtPoint;0;2".
                    DragDrop.DoDragDrop(listBox, "imagesToInsertAtPoint" + text, DragDropEffects.Move);
                }
            }
        }
        private void onScreenDrawingView_Drop(object sender, System.Windows.DragEventArgs e)
        {
            // Only string payloads are considered; other drag data is ignored.
            if (e.Data.GetDataPresent(System.Windows.DataFormats.StringFormat))
            {
                string text = (string)e.Data.GetData(System.Windows.DataFormats.StringFormat);
                if (text != null && text.Length > 0)
                {
                    if (text.Contains("imagesToInsertAtPoint"))
                    {
                        DrawingHelper.LogMessage(text);
                        // Splitting "imagesToInsertAtPoint;0;2" on ";" gives the marker, then "0"
                        // and "2".
                        string[] tokens = text.Split(new char[]
                        {
                            ';'
                        });
                        for (int i = 0; i < tokens.Length; i++)
                        {
                            tokens[i] = tokens[i].Trim();
                        }
                        if (tokens.Length >= 1)
                        {
                            // If any index token fails to parse, the exception is swallowed before
                            // InsertImagesAtPoint runs, so nothing is inserted for that drop.
                            try
                            {
                                List<int> list = new List<int>();
                                // Index 1 is the first token to read, because the marker comes
                                // before the first ";".
                                for (int j = 1; j < tokens.Length; j++)
                                {
                                    int item = int.Parse(tokens[j]);
                                    list.Add(item);
                                }
                                // The drop point is taken relative to HexagonCanvas and passed on
                                // with the canvas's actual width and height.
                                System.Windows.Point point = e.GetPosition(this.HexagonCanvas);
                                DrawingHelper.LogMessage("intoview: " + point.X + ", " + point.Y);
                                this.InsertImagesAtPoint(list, point, this.HexagonCanvas.ActualWidth, this.HexagonCanvas.ActualHeight);
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }
            }
        }
    }
}
