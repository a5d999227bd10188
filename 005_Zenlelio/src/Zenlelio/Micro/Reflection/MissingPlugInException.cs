using System;

namespace Zenlelio.Micro.Reflection
{
    /// <summary>
    /// The MissingPlugInException.
    /// </summary>
    public class MissingPlugInException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MissingPlugInException"/> class.
        /// </summary>
        /// <param name="message">The exception message.</param>
        public MissingPlugInException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MissingPlugInException"/> class.
        /// </summary>
        /// <param name="message">The exception message.</param>
        /// <param name="innerException">The inner exception.</param>
        public MissingPlugInException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
