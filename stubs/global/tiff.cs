// Stand-in for libtiff's native TIFF handle (struct tiff), which the C++/CLI TIFF wrappers of 015 hold by pointer.
public struct tiff
{
    internal int Handle;
}
