// Stand-in for the native ScaleInfo that 015's CCrack2Polygon hands to the crack-to-polygon routine: bitmap pixels per image pixel and the view's top-left corner.
namespace Zenlelio.Native
{
    internal struct ScaleInfo
    {
        public double ScaleX;
        public double ScaleY;
        public double OffsetX;
        public double OffsetY;
    }
}
