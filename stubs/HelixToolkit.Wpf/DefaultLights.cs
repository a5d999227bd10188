// Stand-in for DefaultLights of HelixToolkit.Wpf (package not served): an ambient light and one directional light, so that a new viewport shows its models.
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf
{
    public class DefaultLights : ModelVisual3D
    {
        public DefaultLights()
        {
            var group = new Model3DGroup();
            group.Children.Add(new AmbientLight(Color.FromRgb(64, 64, 64)));
            group.Children.Add(new DirectionalLight(Colors.White, new Vector3D(-1, -1, -1)));
            this.Content = group;
        }
    }
}
