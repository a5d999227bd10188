// Stand-in for WPF's System.Windows.Media.Imaging.BitmapImage under Mono (runtime only): the type of the image documents' thumbnail fields, so that their classes load (the file-type pool registers them); nothing here decodes an image.
namespace System.Windows.Media.Imaging
{
    public abstract class BitmapImage : BitmapSource
    {
    }
}
