// Stand-in for libjpeg's colour spaces, used by the C++/CLI runtime module of 029 (Zenlelio.Native64.cs).
internal enum J_COLOR_SPACE
{
    JCS_UNKNOWN,
    JCS_GRAYSCALE,
    JCS_RGB,
    JCS_YCbCr,
    JCS_CMYK,
    JCS_YCCK,
}
