/*
 * Gives an object a settable Name and declares nothing more.
 */
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Interfaces
{
    public interface IImage3dUnsafe
    {
        string Name { get; set; }
    }
}
