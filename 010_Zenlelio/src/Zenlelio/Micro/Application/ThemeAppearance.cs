/*
 * The appearance of the application's theme: the dark default or the light one.
 */
namespace Zenlelio.Micro.Application
{
    public enum ThemeAppearance
    {
        Dark,
        Light,
    }
}
