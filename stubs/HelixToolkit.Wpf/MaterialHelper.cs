// Stand-in for MaterialHelper of HelixToolkit.Wpf (package not served): builds plain WPF materials from a brush or colour.
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf
{
    public static class MaterialHelper
    {
        public static Material CreateMaterial(Color color)
        {
            return CreateMaterial(new SolidColorBrush(color));
        }

        public static Material CreateMaterial(Color color, double opacity)
        {
            return CreateMaterial(new SolidColorBrush(color) { Opacity = opacity });
        }

        public static Material CreateMaterial(Brush brush)
        {
            return new DiffuseMaterial(brush);
        }

        /// <summary>A diffuse material of <paramref name="brush"/> with a white highlight of the given specular power.</summary>
        public static Material CreateMaterial(Brush brush, double specularPower)
        {
            var group = new MaterialGroup();
            group.Children.Add(new DiffuseMaterial(brush));
            group.Children.Add(new SpecularMaterial(Brushes.White, specularPower));
            return group;
        }
    }
}
