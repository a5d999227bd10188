using System;


namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// TableProcessingException
    /// </summary>
    public class TableProcessingException : Exception
    {
        /// <summary>
        /// TableProcessingException
        /// </summary>
        public TableProcessingException()
            : base()
        {
        }

        /// <summary>
        /// TableProcessingException
        /// </summary>
        /// <param name="message"></param>
        public TableProcessingException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// TableProcessingException
        /// </summary>
        /// <param name="message"></param>
        /// <param name="innerException"></param>
        public TableProcessingException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
