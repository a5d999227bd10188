/*
 * Describes one control element of an interactive script panel. It holds the element's name, kind,
 * value type, initial value and extra data such as dropdown entries, plus an optional layout row
 * and column and a ReturnValue slot for the value the element ends up with. It derives from
 * StandardOleMarshalObject, so COM callers in other apartments reach it through the standard OLE
 * marshaler rather than calling it directly. The class carries data only: every member is a public
 * auto-property that either side may read or overwrite.
 */
using System;
using System.Runtime.InteropServices;

namespace Zenlelio.Micro.Scripting.Core
{
    /// <summary>
    /// Class handling the communication between the interactive UI and script code
    /// Manages the interaction between main application and a dockable interactive UI utility
    /// </summary>
    public class InteractiveScriptingControl : StandardOleMarshalObject
    {
        /// <summary>
        /// Types of the different UI control elements
        /// </summary>
        public enum ControlType
        {
            /// <summary>
            /// Standard textbox
            /// </summary>
            TextBox,

            /// <summary>
            /// Folder browser
            /// </summary>
            FolderBrowser,

            /// <summary>
            /// Read only text block
            /// </summary>
            TextBlock,

            /// <summary>
            /// Checkbox
            /// </summary>
            Checkbox,

            /// <summary>
            /// Drop down
            /// </summary>
            DropDown,

            /// <summary>
            /// Label
            /// </summary>
            Label,

            /// <summary>
            /// Slider
            /// </summary>
            Range,

            /// <summary>
            /// Image display
            /// </summary>
            Image2dView,

            /// <summary>
            /// Item in a dimension
            /// </summary>
            Dimension,

            /// <summary>
            /// Function parameter
            /// </summary>
            FunctionParameter,
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name">Name of the control element</param>
        /// <param name="type">Type of the control element</param>
        /// <param name="valueType">Type of the value set in this element</param>
        /// <param name="defaultValue">Content to initialize the control element with</param>
        /// <param name="additionalData">Additional argument in the control element's area (e.g. values for dropdown type)</param>
        public InteractiveScriptingControl(string name, ControlType type, Type valueType, object defaultValue, object additionalData)
        {
            // The five-argument form places the element nowhere in the layout: Row and Column are
            // set to null. ReturnValue is set by neither constructor, so it stays null until
            // someone assigns it.
            Name = name;
            // The ControlType members take implicit values 0 to 9 in declared order, so TextBox is
            // 0 and FunctionParameter is 9. Inserting a new member shifts the numbers of every
            // member after it, which matters wherever the number rather than the name is stored or
            // passed on.
            Type = type;
            AdditionalData = additionalData;
            DefaultValue = defaultValue;
            // ValueType is a System.Type meant to describe the element's value. Nothing here
            // checks that DefaultValue is actually of that type, so a mismatch goes through
            // unnoticed.
            ValueType = valueType;
            Row = null;
            Column = null;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name">Name of the control element</param>
        /// <param name="type">Type of the control element</param>
        /// <param name="valueType">Type of the value set in this element</param>
        /// <param name="defaultValue">Content to initialize the control element with</param>
        /// <param name="additionalData">Additional argument in the control element's area (e.g. values for dropdown type)</param>
        /// <param name="row">Row number of the control element in the layout</param>
        /// <param name="column">Column number of the control element in the layout</param>
        public InteractiveScriptingControl(string name, ControlType type, Type valueType, object defaultValue, object additionalData, string row, string column)
        {
            // The layout form stores row and column as strings exactly as given, for example "0"
            // and "2". No parsing, trimming or range check happens here. The other five values are
            // set the same way as in the shorter constructor.
            Name = name;
            Type = type;
            AdditionalData = additionalData;
            DefaultValue = defaultValue;
            ValueType = valueType;
            Row = row;
            Column = column;
        }

        /// <summary>
        /// Gets or sets the name of the control element
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the type of the control element
        /// </summary>
        public ControlType Type { get; set; }

        /// <summary>
        /// Gets or sets the type of the value set in this element
        /// </summary>
        public Type ValueType { get; set; }

        /// <summary>
        /// Gets or sets the content to initialize the control element with
        /// </summary>
        public object DefaultValue { get; set; }

        /// <summary>
        /// Gets or sets the value stored in the element
        /// </summary>
        public object ReturnValue { get; set; }

        /// <summary>
        /// Gets or sets the additional parameters stored in the element
        /// </summary>
        public object AdditionalData { get; set; }

        /// <summary>
        /// Gets or sets the row index of the control element
        /// </summary>
        public string Row { get; set; }

        /// <summary>
        /// Gets or sets the column index of the control element
        /// </summary>
        public string Column { get; set; }
    }
}
