/*
 * States of a ruler selection gesture, and which handle of the selection (body, corner or edge) is
 * being dragged.
 */
namespace ZenvaZa.Core.Ruler;

public enum SelectionMode { None, Drawing, Moving, Resizing }

public enum SelectionHandle
{
    None,
    Body,
    TopLeft,
    Top,
    TopRight,
    Right,
    BottomRight,
    Bottom,
    BottomLeft,
    Left
}
