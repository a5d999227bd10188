/*
 * Exception for image export failures that carries an error Category and a CanContinue flag chosen
 * by the thrower. Constructors without those arguments fall back to Category.Internal with
 * CanContinue false. The deserialization constructor also sets these defaults rather than reading
 * the two values from SerializationInfo.
 */
using System;
using System.Runtime.Serialization;
using Zenlelio.Micro.Processing;

namespace Zenlelio.Micro.Processing {
    [Serializable]
    public class ExportImageWriterException:Exception {
        public const string DATAFILENAME = "Filename";
        public const string ERRORDURINGCREATIONOFFILE = "DuringFileCreation";
        public const string MISSINGCOMPONENT = "MissingComponent";

        public enum Category {
            FileIO            = 0,
            Internal            = 1,
            NoCodec             = 2,
            UserAborted         = 3,
            // Names that callers of another version use: they act as the default
            None,
            FormalFileExists,
            MissingComponent,
        }

        private bool canContinue;
        private Category errorCategory;

        /// <summary>
        /// The caller picks the category and whether export may go on after this error.
        /// </summary>
        public ExportImageWriterException(string errorMessage, Category errortype, bool canContinue) : base(errorMessage) {
            CanContinue = canContinue;
            ErrorCategory = errortype;
        }

        public ExportImageWriterException(string errorMessage, Category errortype, bool canContinue, Exception innerEx)
            : base(errorMessage, innerEx) {
            CanContinue = canContinue;
            ErrorCategory = errortype;
        }

        /// <summary>
        /// Message-only failures are treated as internal and unrecoverable.
        /// </summary>
        public ExportImageWriterException(string message) : base(message) {
            CanContinue = false;
            ErrorCategory = Category.Internal;
        }

        public ExportImageWriterException(string message, Exception innerException) : base(message, innerException) {
            CanContinue = false;
            ErrorCategory = Category.Internal;
        }

        protected ExportImageWriterException(SerializationInfo info, StreamingContext context) : base(info, context) {
            CanContinue = false;
            ErrorCategory = Category.Internal;
        }

        public Category ErrorCategory {
            get => errorCategory;
            set => errorCategory = value;
        }

        /// <summary>
        /// Both properties have public setters, so a handler can change them after the exception is
        /// constructed.
        /// </summary>
        public bool CanContinue {
            get => canContinue;
            set => canContinue = value;
        }
    }
}
