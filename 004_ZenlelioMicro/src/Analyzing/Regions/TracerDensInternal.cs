/*
 * Subclass of TracerDens that passes the statistics choice straight to the base constructor.
 */
namespace Zenlelio.Micro.Analyzing.Regions
{
    internal class TracerDensInternal : TracerDens
    {
        public TracerDensInternal(DensPrepareCode densPrepareCode) : base(densPrepareCode)
        {
        }
    }
}
