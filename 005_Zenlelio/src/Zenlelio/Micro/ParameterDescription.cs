using System;

namespace Zenlelio.Micro
{
    /// <summary>
    /// Description of parameter with key, value and description text
    /// </summary>
    public class ParameterDescription
    {
        private readonly string key;
        private readonly string description;
        /// <summary>
        /// May hold the Message sentinel instead of a real value.
        /// </summary>
        private readonly object value;

        /// <summary>
        /// A special value that can be used as the <see cref="Value"/> parameter for the constructor to indicate that <see cref="Description"/> contains a custom message.
        /// </summary>
        public static readonly object Message = new object();

        /// <summary>
        /// Create a key-value pair with parameter key, description and value.
        /// </summary>
        /// <param name="key">String representation of the parameter. Make sure to localize it if necessary.</param>
        /// <param name="description">Description of the parameter. Make sure to localize it if necessary.</param>
        /// <param name="value">Value of the argument that causes the exception. Make sure to localize the string representation as necessary.</param>
        public ParameterDescription(string key, string description, object value)
        {
            // No null checks; null arguments are stored as is and print as empty text in ToString.
            this.key = key;
            this.description = description;
            this.value = value;
        }

        /// <summary>
        /// Create a key-value pair where only description contains a custom parameter description.
        /// </summary>
        private ParameterDescription(string key, string customtext)
        {
            this.key          = key;
            // The sentinel marks that Description holds free text rather than describing Value;
            // test for it by reference, since it equals nothing else.
            this.value        = Message;
            this.description  = customtext;
        }

        /// <summary>
        /// Paramter name/description or key
        /// </summary>
        public string Key
        {
            get { return this.key; }
        }

        /// <summary>
        /// Paramter description
        /// </summary>
        public string Description
        {
            get { return this.description; }
        }

        /// <summary>
        /// Paramter value or value description
        /// </summary>
        public object Value
        {
            get { return this.value; }
        }

        /// <summary>
        /// Create a new description of a parameter and its value where <see cref="Description"/> contains the string representation of <paramref name="key"/> and <see cref="Value"/> contains <paramref name="val"/>.
        /// </summary>
        /// <param name="key">String representation of the parameter. Make sure to localize it if necessary.</param>
        /// <param name="val">Description of the parameter value</param>
        public static ParameterDescription NewKeyVal(string key, string val)
        {
            // The key doubles as the description. NewKeyVal("Path", "C:\a") gives Key "Path",
            // Description "Path" and Value "C:\a".
            return new ParameterDescription(key, key, val);
        }

        /// <summary>
        /// Create a new parameter description where @customtext is used as a description for the parameter.
        /// </summary>
        /// <param name="key">String representation of the parameter. Make sure to localize it if necessary.</param>
        /// <param name="customtext">Customized detailed description</param>
        /// <remarks>The <see cref="Value"/> property will contain <see cref="Message"/> to indicate that <paramref name="customtext"/> is used as a custom message.</remarks>
        public static ParameterDescription NewCustomText(string key, string customtext)
        {
            // Value is set to the Message sentinel, not to customtext.
            return new ParameterDescription(key, customtext);
        }

        /// <summary>
        /// Converts the <see cref="ParameterDescription"/> to a string representation.
        /// </summary>
        /// <returns>A string representation formatted as "<see cref="Key"/>=<see cref="Value"/>|"<see cref="Description"/>""</returns>
        public override string ToString()
        {
            // Key "Path", Value "C:\a", Description "Path" yields Path=C:\a|"Path". For custom
            // text Value is the plain sentinel object, so it prints its type name.
            return $"{Key}={Value}|\"{Description}\"";
        }
    }
}
