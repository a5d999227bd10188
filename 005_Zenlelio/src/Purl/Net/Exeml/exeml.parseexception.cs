namespace Purl.Net.Exeml
{
    using System;
    using System.Xml;
    using System.Runtime.Serialization;

    /// <summary>Represents an error that occurs during ExeML parsing.</summary>
    /// <remarks>Uses the IXmlLineInfo interface to highlight the location of the error.</remarks>
    [Serializable]
    public class ExemlParseException : Exception
    {
        /// <summary>Initializes a new instance of the ExemlParseException class.</summary>
        public ExemlParseException() { }

        /// <summary>Initializes a new instance of the ExemlParseException class with a specified error message.</summary>
        /// <param name="message">The message that describes the error.</param>
        public ExemlParseException(string message) : base(message) { }

        /// <summary>Initializes a new instance of the ExemlParseException class with a specified error message and a reference to the inner exception that is the cause of this exception.</summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        /// <param name="innerException">The exception that is the cause of the current exception. If the innerException parameter is not a null reference, the current exception is raised in a catch block that handles the inner exception.</param>
        public ExemlParseException(string message, Exception innerException) : base(message, innerException) { }

        /// <summary>Initializes a new instance of the ExemlParseException class with a specified error message and information on the XML node that generated the error.</summary>
        /// <param name="baseUri">The URL to the file that generated the parsing error, or a null reference if the XmlReader represents any arbitrary stream.</param>
        /// <param name="lineInfo">If the XML node is derived from an XmlReader interface, use the line info obtained from the IXmlLineInfo interface value. Otherwise, pass in null.</param>
        public ExemlParseException(string baseUri, IXmlLineInfo lineInfo) : base( ConstructMessage( baseUri, lineInfo, null ) ) { }

        /// <summary>Initializes a new instance of the ExemlParseException class with a specified error message and information on the XML node that generated the error.</summary>
        /// <param name="baseUri">The Uri to the file that generated the parsing error, or a null reference if the XmlReader represents any arbitrary stream.</param>
        /// <param name="lineInfo">If the XML node is derived from an XmlReader interface, use the line info obtained from the IXmlLineInfo interface value. Otherwise, pass in null.</param>
        public ExemlParseException(Uri baseUri, IXmlLineInfo lineInfo) : base(ConstructMessage(baseUri == null ? null : baseUri.ToString(), lineInfo, null)) { }

        /// <summary>Initializes a new instance of the ExemlParseException class with a specified error message and information on the XML node that generated the error.</summary>
        /// <param name="baseUri">The URL to the file that generated the parsing error, or a null reference if the XmlReader represents any arbitrary stream.</param>
        /// <param name="lineInfo">If the XML node is derived from an XmlReader interface, use the line info obtained from the IXmlLineInfo interface value. Otherwise, pass in null.</param>
        /// <param name="message">The error message that explains the reason for the exception, or null for a generic message.</param>
        public ExemlParseException(string baseUri, IXmlLineInfo lineInfo, string message) : base( ConstructMessage( baseUri, lineInfo, message ) ) { }

        /// <summary>Initializes a new instance of the ExemlParseException class with a specified error message and information on the XML node that generated the error.</summary>
        /// <param name="baseUri">The URL to the file that generated the parsing error, or a null reference if the XmlReader represents any arbitrary stream.</param>
        /// <param name="lineInfo">If the XML node is derived from an XmlReader interface, use the line info obtained from the IXmlLineInfo interface value. Otherwise, pass in null.</param>
        /// <param name="message">The error message that explains the reason for the exception, or null for a generic message.</param>
        public ExemlParseException(Uri baseUri, IXmlLineInfo lineInfo, string message) : base(ConstructMessage(baseUri == null ? null : baseUri.ToString(), lineInfo, message)) { }

        /// <summary>Initializes a new instance of the ExemlParseException class with a specified error message, information on the XML node that generated the error, and a reference to the inner exception that is the cause of the exception.</summary>
        /// <param name="baseUri">The URL to the file that generated the parsing error, or a null reference if the XmlReader represents any arbitrary stream.</param>
        /// <param name="lineInfo">If the XML node is derived from an XmlReader interface, use the line info obtained from the IXmlLineInfo interface value. Otherwise, pass in null.</param>
        /// <param name="message">The error message that explains the reason for the exception</param>
        /// <param name="innerException">The innerException is a reference to an inner exception. If the inner exception is not a null reference, the current exception is raised in a catch block that handles the inner exception.</param>
        public ExemlParseException(string baseUri, IXmlLineInfo lineInfo, string message, Exception innerException) : base( ConstructMessage( baseUri, lineInfo, message ), innerException ) { }

        /// <summary>Initializes a new instance of the ExemlParseException class with a specified error message, information on the XML node that generated the error, and a reference to the inner exception that is the cause of the exception.</summary>
        /// <param name="baseUri">The URL to the file that generated the parsing error, or a null reference if the XmlReader represents any arbitrary stream.</param>
        /// <param name="lineInfo">If the XML node is derived from an XmlReader interface, use the line info obtained from the IXmlLineInfo interface value. Otherwise, pass in null.</param>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        /// <param name="innerException">The innerException is a reference to an inner exception. If the inner exception is not a null reference, the current exception is raised in a catch block that handles the inner exception.</param>
        public ExemlParseException(Uri baseUri, IXmlLineInfo lineInfo, string message, Exception innerException) : base(ConstructMessage(baseUri == null ? null : baseUri.ToString(), lineInfo, message), innerException) { }

        /// <summary>Initializes a new instance of the ExemlParseException class with serialized data.</summary>
        /// <param name="info">The SerializationInfo that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The StreamingContext that contains contextual information about the source or destination.</param>
        protected ExemlParseException(SerializationInfo info, StreamingContext context) : base(info, context) { }

        /// <summary>Creates a new ExemlParseException whose error message is a generic one (e.g. "Unexpected content: Comment found.").</summary>
        /// <param name="reader">The XmlReader reader currently being used to parse data, or null if arbitrary stream is being parsed.</param>
        /// <param name="found">Name of what was found (e.g. "Element").</param>
        public static ExemlParseException UnexpectedContent(XmlReader reader, string found)
        {
            if ( reader == null ) throw new ArgumentNullException( "reader" );
            // BaseURI may be empty for an in-memory stream; ConstructMessage then omits the
            // location text.
            return new ExemlParseException( reader.BaseURI, reader as IXmlLineInfo, "Unexpected content: " + found + '.' );
        }

        /// <summary>Creates a new ExemlParseException whose error message is a generic one (e.g. "Unexpected content: Comment found.").</summary>
        /// <param name="baseUri">Uri of file or stream being parsed, or null if arbitrary stream is being parsed.</param>
        /// <param name="location">The IXmlLineInfo showing the current position in the file being parsed, or null if they are not available.</param>
        /// <param name="found">Name of what was found (e.g. "Element").</param>
        public static ExemlParseException UnexpectedContent(string baseUri, IXmlLineInfo location, string found)
        {
            return new ExemlParseException(baseUri, location, "Unexpected content: " + found + '.');
        }

        /// <summary>Creates a new ExemlParseException whose error message is a generic one (e.g. "Unexpected content: Comment found - expected CDATA.").</summary>
        /// <param name="reader">The XmlReader currently being used to parse data, or null if an arbitrary stream is being parsed.</param>
        /// <param name="found">Name of what was found (e.g. "Comment").</param>
        /// <param name="expected">Name of what was expected (e.g. "CDATA").</param>
        public static ExemlParseException UnexpectedContent(XmlReader reader, string found, string expected)
        {
            // Unlike the two-argument overload, a null reader is allowed here and yields a message
            // without location.
            return new ExemlParseException(reader == null ? null : reader.BaseURI, reader as IXmlLineInfo, "Unexpected content: " + found + ", expected: " + expected + '.');
        }

        /// <summary>Creates a new ExemlParseException whose error message is a generic one (e.g. "Unexpected content: Comment found - expected CDATA.").</summary>
        /// <param name="baseUri">Uri of file or stream being parsed, or null if arbitrary stream is being parsed.</param>
        /// <param name="location">The IXmlLineInfo showing the current position in the file being parsed, or null if they are not available.</param>
        /// <param name="found">Name of what was found (e.g. "Comment").</param>
        /// <param name="expected">Name of what was expected (e.g. "CDATA").</param>
        public static ExemlParseException UnexpectedContent(string baseUri, IXmlLineInfo location, string found, string expected)
        {
            return new ExemlParseException(baseUri, location, "Unexpected content: " + found + ", expected: " + expected + '.');
        }


        /// <summary>
        /// Builds for example "Error parsing exeml at l. 12, c. 5, file.xml: Unexpected content:
        /// &lt;foo&gt;."; with no location and no message it is just "Error parsing exeml.".
        /// </summary>
        private static string ConstructMessage(string baseUri, IXmlLineInfo lineInfo, string message)
        {
            // Readers without line info may still implement IXmlLineInfo, so HasLineInfo is
            // checked as well as null.
            bool hasLineInfo = lineInfo != null && lineInfo.HasLineInfo();
            bool hasBaseUri = !string.IsNullOrEmpty(baseUri);
            string s = string.Empty;
            if (hasBaseUri || hasLineInfo) s = " at ";
            if (hasLineInfo) {
                s += "l. " + lineInfo.LineNumber + ", c. " + lineInfo.LinePosition;
                if (hasBaseUri) s += ", ";
            }
            if (hasBaseUri) s += baseUri;

            string errorMessage = "Error parsing exeml" + s;
            if (string.IsNullOrEmpty(message)) errorMessage += '.';
            else errorMessage += ": " + message;
            return errorMessage;
        }
    }
}
