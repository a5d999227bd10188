/*
 * How the topography view draws the height map: a surface textured with the extended-focus image
 * (EDF), with colour bands of the height (Color), as a grid, or as a plain surface.
 */
namespace CyriTix.ViewModels
{
    public enum RenderMode
    {
        EDF,
        Color,
        Grid,
        Surface,
    }
}
