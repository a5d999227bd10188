/*
 * Singly linked list node holding one crack code of a contour.
 */
namespace Zenlelio.Micro.Analyzing.Regions
{
    internal class TracerCrack
    {
        public TracerCrack next;

        public CrackCode code;
    }
}
