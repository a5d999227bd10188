// Stand-in for ZenColorsObsolete of the absent control library Zenlelio.Micro.CoreControls: the theme's grey brushes by their resource keys (B16, B17, B18, B20), looked up in the running application's resources; null where the theme holds none (the theme stand-in holds none).
using System.Windows;
using System.Windows.Media;

namespace Zenlelio.Micro.CoreControls
{
    public static class ZenColorsObsolete
    {
        public static Brush B16
        {
            get { return Find("B16"); }
        }

        public static Brush B17
        {
            get { return Find("B17"); }
        }

        public static Brush B18
        {
            get { return Find("B18"); }
        }

        public static Brush B20
        {
            get { return Find("B20"); }
        }

        private static Brush Find(string key)
        {
            System.Windows.Application application = System.Windows.Application.Current;
            return application == null ? null : application.TryFindResource(key) as Brush;
        }
    }
}
