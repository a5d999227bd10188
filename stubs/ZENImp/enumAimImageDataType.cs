// Stand-in for the AIM image import library's pixel data types, used by the C++/CLI runtime module of 029 (Zenlelio.Native64.cs).
namespace ZENImp
{
    internal enum enumAimImageDataType
    {
        aimDataTypeUInt8,
        aimDataTypeUInt12,
        aimDataTypeUInt16,
        aimDataTypeUInt32,
        aimDataTypeFloat32,
        aimDataTypeFloat64,
    }
}
