/*
 * The category names under which setup properties are grouped ([Category(...)]).
 */
namespace Zenlelio.Micro.Reflection
{
    public static class CategoryNames
    {
        public const string Bleaching = "Bleaching";

        public const string CameraSettings = "Camera Settings";
    }
}
