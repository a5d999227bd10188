// Stand-in for the Win32 POINTL (two 32-bit coordinates, the layout of System.Drawing.Point), in which the native crack-to-polygon routine of 015/029 returns its points.
internal struct _POINTL
{
    public int x;
    public int y;
}
