/*
 * Where the Elnerio processing takes its compensation factor from: the calibration, the input
 * image, or the value that the user sets.
 */
namespace Zenlelio.Micro.Processing.Primitives
{
    public enum CompensationMode
    {
        Calibration,
        InputImage,
        User,
    }
}
