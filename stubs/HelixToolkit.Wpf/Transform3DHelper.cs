// Stand-in for Transform3DHelper of HelixToolkit.Wpf (package not served): combines two 3D transforms.
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf
{
    public static class Transform3DHelper
    {
        /// <summary>A transform that applies <paramref name="t1"/>, then <paramref name="t2"/>.</summary>
        public static Transform3D CombineTransform(Transform3D t1, Transform3D t2)
        {
            var group = new Transform3DGroup();
            group.Children.Add(t1);
            group.Children.Add(t2);
            return group;
        }
    }
}
