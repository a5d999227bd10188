// Stand-in for BillboardTextItem of HelixToolkit.Wpf (package not served): a text at a 3D position.
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf
{
    public class BillboardTextItem
    {
        public string Text { get; set; }

        public Point3D Position { get; set; }
    }
}
