/*
 * Gives an image object a settable Name and declares nothing more.
 */
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Interfaces
{
    public interface IImage2dExtensions
    {
        string Name { get; set; }
    }
}
