using System;

namespace Zenlelio.Micro.Algorithm
{
    /// <summary>
    /// Cholesky throws this when a pivot sum is zero or negative, so the factor cannot be computed.
    /// This exception also reaches callers of SolvePositiveSymmetricMatrix.
    /// </summary>
    public class MatrixNotPositivDefiniteException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MatrixNotPositivDefiniteException"/> class.
        /// </summary>
        public MatrixNotPositivDefiniteException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MatrixNotPositivDefiniteException"/> class with a specified error message.
        /// </summary>
        /// <param name="message">
        /// The message that describes the error.
        /// </param>
        public MatrixNotPositivDefiniteException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MatrixNotPositivDefiniteException"/> class with a specified error message and a reference to the inner exception that is the cause of this exception.
        /// </summary>
        /// <param name="message">
        /// The message that describes the error.
        /// </param>
        /// <param name="innerException">
        /// The inner exception.
        /// </param>
        public MatrixNotPositivDefiniteException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
