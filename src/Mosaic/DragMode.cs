namespace Mosaic
{
    /// <summary>
    /// What a mouse drag on the canvas does. None is also what GetHandleAt returns off the
    /// handles; ScaleLeft and ScaleRight are the left and right handles of a caption.
    /// </summary>
    public enum DragMode
    {
        None,
        MoveImage,
        ResizeImage,
        ScaleLeft,
        ScaleRight
    }
}
