// Stand-in for DirectShow's PIN_DIRECTION, used by the C++/CLI runtime module of 029 (Zenlelio.Native64.cs).
internal enum _PinDirection
{
    PINDIR_INPUT,
    PINDIR_OUTPUT,
}
