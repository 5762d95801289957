namespace Talverio.App.Gui
{
    /// <summary>
    /// The work-area corner the drop target is placed in.
    /// </summary>
    public enum DropTargetPosition
    {
        TopLeft,
        TopRight,
        BottomLeft,
        BottomRight
    }
}
