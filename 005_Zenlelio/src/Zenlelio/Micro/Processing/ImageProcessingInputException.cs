namespace Zenlelio.Micro.Processing
{
    using System;
    using System.Runtime.Serialization;
    using System.Security.Permissions;
    using CyriTix;

    ///<summary>
    ///The exception that is thrown when the image to be processed is missing or invalid.
    ///</summary>
    [Serializable]
    public class ImageProcessingInputException : ImageProcessingException
    {
        /// <summary>
        /// Stays 0 for the parameterless, message-only and message-plus-inner constructors, so 0
        /// can mean either the first input or no index given.
        /// </summary>
        private readonly int index;

        ///<summary>
        ///Initializes a new instance of the ImageProcessingInputException class.
        ///</summary>
        public ImageProcessingInputException()
        {
        }

        ///<summary>
        ///Initializes a new instance of the ImageProcessingInputException class with a specified error message.
        ///</summary>
        ///<param name="message">The message that describes the error.</param>
        public ImageProcessingInputException(string message)
            : base(message)
        {
        }

        ///<summary>
        ///Initializes a new instance of the ImageProcessingInputException class with a specified error message 
        /// and a reference to the inner exception that is the cause of this exception.
        ///</summary>
        ///<param name="message">The message that describes the error.</param>
        ///<param name="innerException">The exception that is the cause of the current exception.</param>
        public ImageProcessingInputException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        ///<summary>
        ///Creates a instance of ImageProcessingInputException based on previously thrown exceptions.
        ///</summary>
        /// <param name="index">The index of the input image in the function parameter list.</param>
        /// <param name="functionOrPrimitive">The name of the function that failed. If possible full names with assembly and namespaces are preferred (e.g. "MIL.Zenlelio.Micro.Height.CalculateHeightCurve").</param> 
        /// <param name="message">The message that describes the error.</param>
        /// <param name="innerException">The exception that is the cause of the current exception.</param>
        /// <param name="imageName">The name of the input image.</param>
        public ImageProcessingInputException(int index, string functionOrPrimitive, string message, Exception innerException = null, string imageName = null)
            : base(functionOrPrimitive, message, innerException)
        {
            this.index = index;
            // A null name is skipped, so no ImageNameKey entry is added to Data and ImageName
            // keeps returning null.
            if (imageName != null)
            {
                ImageName = imageName;
            }
        }

        /// <summary>
        ///Creates a instance of ImageProcessingInputException based on previously thrown exceptions.
        /// This variant hides the input image index with its default value (0).
        ///</summary>
        /// <param name="functionOrPrimitive">The name of the function that failed. If possible full names with assembly and namespaces are preferred (e.g. "MIL.Zenlelio.Micro.Height.CalculateHeightCurve").</param> 
        /// <param name="message">The message that describes the error.</param>
        /// <param name="innerException">The exception that is the cause of the current exception.</param>
        public ImageProcessingInputException(string functionOrPrimitive, string message, Exception innerException = null)
            : this(0, functionOrPrimitive, message, innerException)
        {
        }

        ///<summary>
        ///Initializes a new instance of the ImageProcessingInputException class with serialized data.
        ///</summary>
        ///<remarks>
        /// This constructor is called during deserialization to reconstitute the exception object transmitted over a stream.
        /// The constructor was declared to be protected (i.e. an inheriting class should call the constructor to successfully instantiate an object).
        ///</remarks>
        ///<param name="info">The SerializationInfo that holds the serialized object data about the exception being thrown.</param>
        ///<param name="context">The StreamingContext that contains contextual information about the source or destination.</param>
        protected ImageProcessingInputException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Only the index and the name are read back here; everything else is restored by the
            // base constructor.
            if (info != null)
            {
                // The key must match the one GetObjectData writes, or deserialization throws
                // SerializationException.
                index = info.GetInt32("inputIndex");
                string imageName = info.GetString("imageName");
                // GetObjectData always writes this key, even with a null value, so the read
                // succeeds and only non-null names are put back into Data.
                if (imageName != null)
                {
                    ImageName = imageName;
                }
            }
        }

        ///<summary>
        ///Gets the index of the input image to be processed.
        ///</summary>
        public int InputIndex
        {
            get { return index; }
        }

        ///<summary>
        ///Gets the Name of the input image to be processed.
        ///</summary>
        public string ImageName
        {
            // The name lives in the exception's Data dictionary rather than a field, so it appears
            // wherever Data is logged or copied. Without an entry the getter returns null instead
            // of throwing.
            get { return Data.Contains(ImageNameKey) ? (string)Data[ImageNameKey] : null; }

            // Setting null leaves the key in Data with a null value; Contains still sees it, and
            // the getter returns null.
            set { Data[ImageNameKey] = value; }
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
            // The key names here must stay in step with those read by the serialization
            // constructor.
            info.AddValue("inputIndex", index);
            info.AddValue("imageName", ImageName);
        }
    }
}
