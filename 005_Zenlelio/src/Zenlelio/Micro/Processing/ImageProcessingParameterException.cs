namespace Zenlelio.Micro.Processing
{
    using System;
    using System.Runtime.Serialization;
    using System.Security.Permissions;

    ///<summary>
    ///The exception that is thrown when the image processing parameters are invalid.  
    ///</summary>
    [Serializable]
    public class ImageProcessingParameterException : ImageProcessingException
    {
        /// <summary>
        /// Null for every constructor that takes no parameter name.
        /// </summary>
        private readonly string parameter;

        ///<summary>
        ///Initializes a new instance of the ImageProcessingParameterException class.
        ///</summary>
        public ImageProcessingParameterException()
        {
        }

        ///<summary>
        ///Initializes a new instance of the ImageProcessingParameterException class with a specified error message.
        ///</summary>
        ///<param name="message">The message that describes the error.</param>
        public ImageProcessingParameterException(string message)
            : base(message)
        {
        }

        ///<summary>
        ///Initializes a new instance of the ImageProcessingParameterException class with a specified error message 
        /// and a reference to the inner exception that is the cause of this exception.
        ///</summary>
        ///<param name="message">The message that describes the error.</param>
        ///<param name="innerException">The exception that is the cause of the current exception.</param>
        public ImageProcessingParameterException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        ///<summary>
        ///Initializes a new instance of the ImageProcessingParameterException class with the specified parameter name.
        ///</summary>
        /// <param name="parameterName">The name of the parameter that caused the exception to be thrown.</param>
        /// <param name="functionOrPrimitive">The name of the function that failed. If possible full names with assembly and namespaces are preferred (e.g. "MIL.Zenlelio.Micro.Height.CalculateHeightCurve").</param> 
        /// <param name="message">The message that describes the error.</param>
        /// <param name="innerException">The exception that is the cause of the current exception.</param>
        public ImageProcessingParameterException(string parameterName, string functionOrPrimitive, string message, Exception innerException = null)
            : base(functionOrPrimitive, message, innerException)
        {
            parameter = parameterName;
        }

        ///<summary>
        ///Initializes a new instance of the ImageProcessingParameterException class with serialized data.
        ///</summary>
        ///<remarks>
        /// This constructor is called during deserialization to reconstitute the exception object transmitted over a stream.
        /// The constructor was declared to be protected (i.e. an inheriting class should call the constructor to successfully instantiate an object).
        ///</remarks>
        ///<param name="info">The SerializationInfo that holds the serialized object data about the exception being thrown.</param>
        ///<param name="context">The StreamingContext that contains contextual information about the source or destination.</param>
        protected ImageProcessingParameterException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Only the parameter name is read back here; the rest is restored by the base
            // constructor.
            if (info != null)
            {
                // GetObjectData always writes "parameterName", even when it is null, so this
                // lookup finds the key; a null value leaves the field null.
                string parameterName = info.GetString("parameterName");
                if (parameterName != null)
                {
                    parameter = parameterName;
                }
            }
        }

        ///<summary>
        /// Gets the name of the parameter that caused the exception to be thrown. 
        ///</summary>
        public string ParameterName
        {
            get { return parameter; }
        }

        ///<summary>
        ///Sets the SerializationInfo with information about the exception. 
        ///</summary>
        ///<param name="info">The SerializationInfo that holds the serialized object data about the exception being thrown.</param>
        ///<param name="context">The StreamingContext that contains contextual information about the source or destination.</param>
        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // The key must match the serialization constructor, or the name is lost after a round
            // trip.
            info.AddValue("parameterName", ParameterName);
        }
    }
}
