/*
 * The layouts of the two views of a dual view recording.
 */
namespace Zenlelio.Micro.Processing
{
    public enum ElnerioProcessingMode
    {
        SideBySide,
        Reflected,
        Flat,
        DenseCameraRefinedChannelTransform,
    }
}
