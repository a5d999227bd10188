// Stand-in for the native description of one movie writer class (NS_MovieWrite, 029), which CMovieWriterEnumerator turns into a MovieWriterClassInfo.
internal unsafe struct Int_AVIWriterInfo
{
    public System.Guid ClsId;
    public fixed char WriterType[32];
    public fixed char DisplayName[64];
    public fixed char SuggestedExtension[16];

    /// <summary>
    /// Nonzero when the writer takes the standard TV sizes (SD) and the HD sizes.
    /// </summary>
    public int StandardSDFormats;
    public int StandardHDFormats;
    public int MinWidth;
    public int MaxWidth;
    public int MinHeight;
    public int MaxHeight;
    public int MinFrameDuration;
    public int MaxFrameDuration;
}
