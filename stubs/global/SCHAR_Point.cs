// Stand-in for the native SCHAR_Point of 015's CCrack2Polygon: a step of signed-char x and y, the net movement of up to four packed cracks.
internal struct SCHAR_Point
{
    public sbyte x;
    public sbyte y;
}
