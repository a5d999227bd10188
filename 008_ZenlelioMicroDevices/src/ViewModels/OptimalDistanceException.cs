/*
 * Exception type for every failure in the focus step calculation, carrying an optional Id string
 * next to the message. The Id survives serialization because GetObjectData writes it and the
 * protected constructor reads it back under the same key.
 */
namespace Zenlelio.Micro.Devices.ViewModels
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// An exception that occured in the optimal distance calculations.
    /// </summary>
    public class OptimalDistanceException : Exception
    {
        /// <summary>Initializes a new instance of the <see cref="OptimalDistanceException"/> class.</summary>
        public OptimalDistanceException()
        {
        }

        /// <summary>Initializes a new instance of the <see cref="OptimalDistanceException"/> class.</summary>
        /// <param name="message">The message.</param>
        public OptimalDistanceException(string message)
            : base(message)
        {
        }

        /// <summary>Initializes a new instance of the <see cref="OptimalDistanceException"/> class.</summary>
        /// <param name="message">The message.</param>
        /// <param name="innerException">The inner exception.</param>
        public OptimalDistanceException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>Initializes a new instance of the <see cref="OptimalDistanceException"/> class.</summary>
        /// <param name="info">The info.</param>
        /// <param name="context">The context.</param>
        protected OptimalDistanceException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // The guard lets a null info pass through without reading Id.
            if (info != null)
            {
                // The key must match the one written in GetObjectData, or a deserialized exception
                // either loses its Id or fails when the key is missing.
                this.Id = info.GetString("Id");
            }
        }

        /// <summary>Gets or sets the optional unique id for this error.</summary>
        public string Id { get; set; }

        /// <summary>When overridden in a derived class, sets the <see cref="T:System.Runtime.Serialization.SerializationInfo"/> 
        /// with information about the exception.</summary>
        /// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo"/> that holds the serialized 
        /// object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="T:System.Runtime.Serialization.StreamingContext"/> that contains contextual 
        /// information about the source or destination.</param>
        /// <exception cref="SecurityException">The caller does not have the required permission.</exception>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The base data is written first, and Id is then added under the key that the
            // serialization constructor reads back.
            base.GetObjectData(info, context);

            // A null Id is stored as-is, so a round trip keeps an unset Id null.
            info.AddValue("Id", this.Id);
        }
    }
}
