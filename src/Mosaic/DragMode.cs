namespace Mosaic
{
    /// <summary>
    /// What a mouse drag on the canvas does. None is also what GetHandleAt returns off the
    /// handles; ScaleLeft and const_4 are the left and right handles of a caption.
    /// </summary>
    public enum DragMode
    {
        None,
        MoveImage,
        ResizeImage,
        ScaleLeft,
        const_4
    }
}
