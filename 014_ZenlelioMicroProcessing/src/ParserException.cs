using System;

namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// A simple exception class for the tree parser.
    /// </summary>
    public class ParserException : Exception
    {
        #region Constructors

        /// <summary>
        /// Simple exception for the parser (no arguments).
        /// </summary>
        public ParserException()
        {}

        /// <summary>
        /// Simple exception for the parser (message argument).
        /// </summary>
        /// <param name="message">String containing the message for the exception.</param>
        public ParserException(String message) : base(message)
        {}

        #endregion
    }
}
