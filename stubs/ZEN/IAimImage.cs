// Stand-in for the AIM library's native image interface IAimImage, held by pointer in 015 CZenLSMImporter; no native AIM library here.
namespace ZEN
{
    internal struct IAimImage
    {
    }
}
