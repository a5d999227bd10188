/*
 * The quality, and so the effort, of a registration; the names match the scripting enumeration.
 */
namespace Zenlelio.Micro.Processing.Primitives
{
    public enum RegistrationQuality
    {
        Low = 0,
        Medium = 1,
        High = 2,
        Highest = 3,
        Best,
        Fast,
        Normal,
    }
}
