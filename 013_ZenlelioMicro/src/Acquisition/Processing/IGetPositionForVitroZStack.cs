/*
 * Gives the z positions of widefield or confocal stack slices that are known in advance, either
 * one slice at a time or as a start and step when the spacing is even.
 */
namespace Zenlelio.Micro.Acquisition.Processing
{
    /// <summary>
    /// Selects which stack a query is about; Widefield is 0 and Confocal is 1, which is the {0,1}
    /// set named in the parameter notes below.
    /// </summary>
    public enum VitroZStackType
    {
        Widefield,
        Confocal
    }

    /// <summary>
    /// Interface, that allows to access the position information of Z stacks that are known before AF map detection
    /// Assumption: In VitroScan we virtually know how AF map and Zstack is placed (bot halves). We need the positions
    /// of the image slices where we build a Z stack and for the stacking we can use these precke positions, 
    /// so we do not need to detect anything (AF precision in z.)
    /// This interface defines a common access point
    /// </summary>
    public interface IGetPositionForVitroZStack
    {
        /// <summary>
        /// Returns the number of slices for the given stack type, which bounds the indexZ values
        /// worth passing to TryGetZPos.
        /// </summary>
        int GetNumberOfZs(VitroZStackType stackType);
        /// <summary>
        /// Follows the Try pattern: it returns false when no position is available for that stack
        /// type and index. For an evenly spaced stack, the same position equals start + indexZ *
        /// increment from TryGetEquistantInformation if the lower end counts as index 0; for
        /// example, start 10.0 and increment 0.5 give 12.0 for indexZ 4.
        /// </summary>
        bool TryGetZPos(VitroZStackType stackType, int indexZ, out double position);

        /// <summary>
        /// In case, when it is allowed to compute the position instead of getting it by iteration or
        /// or access to underlying position array. Here the start position and the change in z is provided.
        /// </summary>
        /// <param name="stackType">Set {0,1} is stack type that is considered</param>
        /// <param name="start">Position (height) to the left/lower end of the stack</param>
        /// <param name="increment">Increment between to positions</param>
        /// <returns>Returns true, if and only if the position can be computed. </returns>
        bool TryGetEquistantInformation(VitroZStackType stackType, out double start, out double increment);
    }
}
