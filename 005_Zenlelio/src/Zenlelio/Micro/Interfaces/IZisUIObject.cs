/*
 * UI object identified by a settable string Key.
 */
namespace Zenlelio.Micro.Interfaces
{
    public interface IZisUIObject
    {
        string Key { get; set; }
    }
}
