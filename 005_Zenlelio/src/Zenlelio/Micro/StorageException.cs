using System;
using System.Runtime.Serialization;

using Zenlelio.Micro.Resources;

namespace Zenlelio.Micro
{
    /// <summary>
    /// The base type of <see cref="StorageComponentNotFoundException"/>.
    /// </summary>
    [Serializable]
    public class StorageException : Exception
    {
        #region CtorAndDtor

        /// <summary>
        /// Initializes a new instance of the <see cref="StorageException"/> class with a specified error message.
        /// </summary>
        /// <param name="message">Error message that explains the reason for the exception.</param>
        public StorageException(String message) : base(message) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="StorageException"/> class with a specified
        /// error message and a reference to the inner exception that is the cause of this exception.
        /// </summary>
        /// <param name="message">Error message that explains the reason for the exception.</param>
        /// <param name="innerException">
        /// The exception that is the cause of the current exception, or a <c>null</c> if no inner exception is specified.
        /// </param>
        public StorageException(String message, Exception innerException) : base(message, innerException) { }

        /// <summary>
        /// Initializes a new StorageException with serialized data.
        /// </summary>
        /// <param name="info">Serialized object data about the exception being thrown.</param>
        /// <param name="context">Streaming context.</param>
        [Obsolete("Legacy serialization support APIs are obsolete")]
        protected StorageException(SerializationInfo info, StreamingContext context) : base(info, context) { }

        /// <summary>
        /// Each message is read from localized resources on every access, so it follows the culture
        /// current at throw time. Names ending in Format contain placeholders that must be filled
        /// with string.Format.
        /// </summary>
        internal class Messages
        {
            public static String LocationAlreadyOccupiedByItemFormat 
                => ResourceStrings.Storage_StorageException_LocationAlreadyOccupiedByItem;

            public static String LocationAlreadyOccupiedByContainerFormat 
                => ResourceStrings.Storage_StorageException_LocationAlreadyOccupiedByContainer;

            public static String StreamAlreadyOpened 
                => ResourceStrings.Storage_StorageException_StreamAlreadyOpened;

            public static String ElementAlreadyExistsFormat 
                => ResourceStrings.Storage_StorageException_ItemAlreadyExists;

            /// <summary>
            /// Used by both the item and the container Move when source equals destination.
            /// </summary>
            public static String SourceAndDestinationMustNotBeEqual 
                => ResourceStrings.Storage_StorageException_SourceAndDestinationMustNotBeEqual;

            /// <summary>
            /// Used by the container Move when the destination lies below the source.
            /// </summary>
            public static String CannotMoveContainerIntoOwnSubcontainer 
                => ResourceStrings.Storage_StorageException_CannotMoveContainerIntoOwnSubcontainer;

            public static String UriResolverNotFoundFormat 
                => ResourceStrings.Storage_StorageException_UriResolverNotFound;

            public static String MovingOperationNotSupportedFoundFormat 
                => ResourceStrings.Storage_StorageException_MovingOperationNotSupported;

            public static String UnsafeStreamAccessNotSupported 
                => ResourceStrings.Storage_StorageExceptionUnsafeStreamAccessNotSupported;

            /// <summary>
            /// Formatted with the file name when a delete fails with an IOException.
            /// </summary>
            public static String CannotDeleteFile 
                => ResourceStrings.Storage_StorageException_CannotDeleteFile;
        }
        #endregion
    }
}
