// Stand-in for the exception of the native performance-primitives wrapper (absent assembly): carries the library's status code.
using System;

namespace Zenlelio.Micro.Processing.Ipp
{
    /// <summary>
    /// Thrown when a primitive cannot run; <see cref="IppReturnValue"/> is the status code.
    /// </summary>
    [Serializable]
    public class IppPrimitivesException : Exception
    {
        public IppPrimitivesException(int ippReturnValue, string message)
            : base(message)
        {
            IppReturnValue = ippReturnValue;
        }

        public int IppReturnValue { get; }
    }
}
