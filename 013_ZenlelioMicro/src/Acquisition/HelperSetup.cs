/*
 * A setup that adds a job to an acquisition block without spanning an image dimension (focus,
 * bleaching, ratio, temperature series, acquisition mode...). Helper setups are stored under
 * "HelperSetups" of the block, each under its setup name.
 */
namespace Zenlelio.Micro.Acquisition
{
    public abstract class HelperSetup : SetupBase
    {
    }
}
