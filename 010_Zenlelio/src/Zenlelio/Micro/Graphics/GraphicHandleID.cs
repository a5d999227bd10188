namespace Zenlelio.Micro.Graphics
{
    /// <summary>
    /// Owner contexts of the handles of a box-shaped element (see AnchorPointsGraphics and
    /// RectangleGraphics): 0 is the whole box (moves it), 1 to 9 the corners, edge middles and
    /// centre, row by row from the top left.
    /// </summary>
    public enum GraphicHandleID
    {
        Center = 0,
        RectangleLeftTop = 1,
        RectangleMiddleTop = 2,
        RectangleRightTop = 3,
        RectangleLeftMiddle = 4,
        RectangleCenter = 5,
        RectangleRightMiddle = 6,
        RectangleLeftBottom = 7,
        RectangleMiddleBottom = 8,
        RectangleRightBottom = 9
    }
}
