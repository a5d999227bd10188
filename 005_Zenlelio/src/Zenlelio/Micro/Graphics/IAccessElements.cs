using System;
using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.Graphics
{
    /// <summary>
    /// Interface to provide C#-like access to the shape arrays of the native side
    /// </summary>
    /// <typeparam name="T">Type of element to access</typeparam>
    public interface IAccessElements<T>
    {
        /// <summary>
        /// Walks to the element after current and returns false when there is none.
        /// </summary>
        bool Advance(T current, out T next);
    }
}
