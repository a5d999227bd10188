using System;
using System.Runtime.Serialization;

using Zenlelio.Micro.Resources;

namespace Zenlelio.Micro
{
    /// <summary>
    /// Exception that will be thrown when the file/item/container does not exist when one tries to access it
    /// </summary>
    [Serializable]
    public class StorageComponentNotFoundException : StorageException
    {
        /// <summary>
        /// Format string whose placeholder receives the component's UriString, read from resources
        /// on each use so the current culture applies when the exception is thrown.
        /// </summary>
        private static String LocalizedMessage => ResourceStrings.Storage_StorageComponentNotFoundException;

        /// <summary>
        /// Initializes the exception for a specific <see cref="IStorageComponent"/>
        /// </summary>
        /// <param name="component">Item that was not found on the storage and therefore this exception is thrown</param>
        public StorageComponentNotFoundException(IStorageComponent component) : base(string.Format(LocalizedMessage, component.UriString)) { }

        /// <summary>
        /// Initializes the exception based on a <see cref="SerializationInfo"/> with serialized data
        /// </summary>
        /// <param name="info">Serialized object data about the exception being thrown.</param>
        /// <param name="context">Streaming context.</param>
        [Obsolete("Legacy serialization support APIs are obsolete")]
        protected StorageComponentNotFoundException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
