/*
 * Tests RectSelection as a small state machine. A BeginDraw or BeginAdjust call is followed by
 * Update with the pointer position and then End. The result is read from Current and always stays
 * within the bounds given to the constructor. The last step checks the text that RulerText
 * produces for the clipboard.
 */
using ZenvaZa.Core.Layout;
using ZenvaZa.Core.Ruler;

namespace ZenvaZa.Core.Tests;

public class RulerTests
{
    [Fact]
    public void A_selection_is_drawn_moved_resized_past_an_edge_and_nudged_inside_bounds()
    {
        // These bounds run from X -100 to 200 and from Y 0 to 200, so negative X values are inside
        // them.
        var selection = new RectSelection(new PixelRect(-100, 0, 300, 200));

        selection.BeginDraw(new PixelPoint(50, 50));
        // Dragging up and to the left from (50,50) to (10,20) is normalised to the origin (10,20)
        // with size 40 × 30.
        selection.Update(new PixelPoint(10, 20));
        selection.End();
        Assert.Equal(new PixelRect(10, 20, 40, 30), selection.Current);

        Assert.Equal(SelectionHandle.Body, selection.HitTest(new PixelPoint(30, 30), 5));
        selection.BeginAdjust(SelectionHandle.Body, new PixelPoint(30, 30));
        // Moving 470 px down is clamped: the bottom bound 200 minus the height 30 leaves Y at 170,
        // and X stays at 10.
        selection.Update(new PixelPoint(30, 500));
        selection.End();
        Assert.Equal(new PixelRect(10, 170, 40, 30), selection.Current);

        // The right edge dragged 60 px left of the left edge flips the rectangle.
        Assert.Equal(SelectionHandle.Right, selection.HitTest(new PixelPoint(50, 185), 5));
        selection.BeginAdjust(SelectionHandle.Right, new PixelPoint(50, 185));
        // The left edge stays at 10 and the right edge moves to -10, so the rectangle spans -10 to
        // 10: X -10, width 20.
        selection.Update(new PixelPoint(-10, 185));
        selection.End();
        Assert.Equal(new PixelRect(-10, 170, 20, 30), selection.Current);

        // X is clamped to the left bound -100. Adding 10 to Y would put the bottom at 210, past
        // 200, so Y stays at 170.
        selection.Nudge(-500, 10);
        Assert.Equal(new PixelRect(-100, 170, 20, 30), selection.Current);

        Assert.Equal("20 × 30 px at X -100, Y 170", RulerText.ToClipboard(selection.Current!.Value));
    }

    [Fact]
    public void A_click_without_a_drag_selects_nothing()
    {
        var selection = new RectSelection(new PixelRect(0, 0, 100, 100));
        selection.BeginDraw(new PixelPoint(5, 5));
        // A drag of zero size leaves no selection, so HitTest reports None even within the
        // tolerance.
        selection.Update(new PixelPoint(5, 5));
        selection.End();
        Assert.False(selection.HasSelection);
        Assert.Equal(SelectionHandle.None, selection.HitTest(new PixelPoint(5, 5), 10));
    }
}
