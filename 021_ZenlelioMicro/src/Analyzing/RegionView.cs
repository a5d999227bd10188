/*
 * Declares an empty RegionView class that has no members.
 */
namespace Zenlelio.Micro.Analyzing
{
    public class RegionView
    {
    }
}
