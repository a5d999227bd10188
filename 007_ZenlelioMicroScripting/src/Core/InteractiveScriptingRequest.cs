/*
 * Carries one named request between the interactive panel and script code: the name of the
 * function to run, its argument array, and a ReturnValue slot for the result. Like the control
 * descriptor, it derives from StandardOleMarshalObject for COM access and holds data only.
 */
using System.Runtime.InteropServices;

namespace Zenlelio.Micro.Scripting.Core
{
    /// <summary>
    /// Class handling the communication between the interactive UI and script code
    /// Manages the interaction between main application and a dockable interactive UI utility
    /// </summary>
    public class InteractiveScriptingRequest : StandardOleMarshalObject
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name">Name of the request</param>
        /// <param name="function">Name of the function to execute</param>
        /// <param name="additionalData">Additional parameters passed with the request</param>
        public InteractiveScriptingRequest(string name, string function, params object[] additionalData)
        {
            // The argument array is stored by reference, so later changes the caller makes to its
            // elements show up through AdditionalData. ReturnValue starts as null.
            Name = name;
            Function = function;
            AdditionalData = additionalData;
        }

        /// <summary>
        /// Gets or sets the name of the request
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the name of the function to execute
        /// </summary>
        public string Function { get; set; }

        /// <summary>
        /// Gets or sets the return value of the request execution
        /// </summary>
        public object ReturnValue { get; set; }

        /// <summary>
        /// Gets or sets the additional parameters passed with the request
        /// </summary>
        public object[] AdditionalData { get; set; }
    }
}
