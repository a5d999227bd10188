// Stand-in for the AIM image import library's COM interface IAimImageImport (native), held by pointer in 015 CZenLSMImporter; no native import library here.
namespace ZENImp
{
    internal struct IAimImageImport
    {
    }
}
