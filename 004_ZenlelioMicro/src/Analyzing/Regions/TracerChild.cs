/*
 * Singly linked list node holding one child label of a traced region.
 */
namespace Zenlelio.Micro.Analyzing.Regions
{
    internal class TracerChild
    {
        public TracerChild next;

        public int label;
    }
}
