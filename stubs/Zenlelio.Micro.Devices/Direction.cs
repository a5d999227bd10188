// Stand-in for the device host's direction of a drive's motion (the side from which the autofocus approaches the focus after backlash correction).
namespace Zenlelio.Micro.Devices
{
    public enum Direction
    {
        NegativeDirection = -1,
        Unknown = 0,
        PositiveDirection = 1
    }
}
