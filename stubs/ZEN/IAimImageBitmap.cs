// Stand-in for the AIM library's native thumbnail bitmap interface IAimImageBitmap, held by pointer in 015 CZenLSMImporter; no native AIM library here.
namespace ZEN
{
    internal struct IAimImageBitmap
    {
    }
}
