/*
 * The axis that an ortho view pane holds fixed, as its cut index for ImageOrthoViewModel.ReadPixel:
 * X is the Y-Z pane (0), Y the X-Z pane (1), Z the X-Y pane (2).
 */
namespace CyriTix.Controls
{
    public enum Coordinates
    {
        X = 0,
        Y = 1,
        Z = 2
    }
}
