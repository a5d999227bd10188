using System;
using System.Text.RegularExpressions;

#if !SILVERLIGHT
//	Silverlight doesn't support serialization at the moment
using System.Security.Permissions;
using System.Runtime.Serialization;
#endif

namespace Zenlelio.Micro.Devices.Cameras
{
    /// <summary>
    ///     Represents an error, that has occurred during acquisition or live.
    ///     Handling of these errors is less complex than for normal exceptions.
    /// </summary>
    [Serializable]
    public sealed class CameraTaskException : Exception
    {
        #region Overrides of Exception

        public override string Message
        {
            get { return Reason + " (ErrorType=" + ErrorCategory + ")"; }
        }

        #endregion

        #region Implementation of ISerializable

#if !SILVERLIGHT
		//	Silverlight doesn't support serialization at the moment

        /// <summary>
        /// Initializes a new instance of the <see cref="CameraTaskException"/> class with serialized data.
        /// </summary>
        /// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo"/> that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="T:System.Runtime.Serialization.StreamingContext"/> that contains contextual information about the source or destination.</param>
        /// <exception cref="T:System.ArgumentNullException">The <paramref name="info"/> parameter is null.</exception>
        private CameraTaskException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            #region Implementation

            CameraErrorCategories erEncode;
            if (Enum.TryParse(info.GetString("ErrorType"), out erEncode))
            {
                //	TryParse doesn't throw exceptions but may return false
                ErrorCategory = erEncode;
            }
            Reason = info.GetString("Reason");

            #endregion
        }

        /// <summary>
        /// When overridden in a derived class, sets the <see cref="T:System.Runtime.Serialization.SerializationInfo"/> with information about the exception.
        /// </summary>
        /// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo"/> that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="T:System.Runtime.Serialization.StreamingContext"/> that contains contextual information about the source or destination.</param>
        /// <exception cref="T:System.ArgumentNullException">The <paramref name="info"/> parameter is a null reference (Nothing in Visual Basic).</exception>
        /// <PermissionSet>
        /// <IPermission class="System.Security.Permissions.SecurityPermission, mscorlib, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089" version="1" Flags="SerializationFormatter"/>
        /// </PermissionSet>
        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            #region Implementation

            base.GetObjectData(info, context);

            info.AddValue("ErrorType", ErrorCategory);
            info.AddValue("Reason", Reason);

            #endregion
        }
#endif

        #endregion

        #region Initialization and disposal

        #region CameraTaskException

        /// <summary>
        ///     Create an exception, that indicates an issue, by which a camera grab is aborted.
        /// </summary>
        /// <param name="errorCategories">The error category of the issue.</param>
        /// <param name="message">Details on the encountered issue.</param>
        /// <param name="innerException">An exception, that is responsible for the current camera task exception.</param>
        /// <seealso cref="CameraErrorCategories" />
        public CameraTaskException(CameraErrorCategories errorCategories, string message = null,
            Exception innerException = null) : base(message, innerException)
        {
            #region Implementation

            ErrorCategory = errorCategories;
            Reason = (message == null ? string.Empty : message);

            #endregion
        }
        #endregion

        #endregion

        #region Properties

        /// <summary>
        ///     Gets the error category of the issue, that caused an acquisition error
        /// </summary>
        public CameraErrorCategories ErrorCategory { get; private set; }

        /// <summary>
        ///     Gets the short error description of the issue, that caused an acquisition error
        /// </summary>
        public string Reason { get; private set; }

        #endregion

        #region Methods

        public static bool TryParse(string message, out CameraTaskException result)
        {
            #region Implementation

            var emptyResult = new CameraTaskException(CameraErrorCategories.Unkown, message);

            Regex regSplitter = new Regex(@"([\S\s]*)\(ErrorType=([\S\s]*)\)");
            var matches = regSplitter.Matches(message);
            if (matches.Count == 0)
            {
                result = emptyResult;
                return false;
            }

            var match = matches[0];
            const int expectedMatchGroupCount = 3;
            if (match.Groups.Count != expectedMatchGroupCount)
            {
                result = emptyResult;
                return false;
            }

            CameraErrorCategories code;
            if (!Enum.TryParse(match.Groups[2].Value, out code))
            {
                //	TryParse doesn't throw exceptions but may return false
                result = emptyResult;
                return false;
            }

            result = new CameraTaskException(code, match.Groups[1].Value.Trim());
            return true;

            #endregion
        }

        #endregion
    }
}
