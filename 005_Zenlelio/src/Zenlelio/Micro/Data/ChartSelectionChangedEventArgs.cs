using System;
using System.Windows.Input;

namespace Zenlelio.Micro.Data
{
    /// <summary>
    /// Passed along when a chart selection changes, with the area hit, the selected object and the
    /// key that was down.
    /// </summary>
    public class ChartSelectionChangedEventArgs : EventArgs
    {
        #region Private members

        /// <summary>
        /// Store the selection object.
        /// </summary>
        private object selection;

        /// <summary>
        /// The type of the selection.
        /// </summary>
        private ChartSensitiveArea type;

        /// <summary>
        /// The key held during the selection, so handlers can tell modified clicks apart.
        /// </summary>
        private Key pressedKey;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates a new instance of the <see cref="ChartSelectionChangedEventArgs"/> class.
        /// </summary>
        /// <param name="type">The type of the selection.</param>
        /// <param name="selection">The selection object.</param>
        public ChartSelectionChangedEventArgs(ChartSensitiveArea type, object selection, Key pressedKey)
        {
            this.type = type;
            this.selection = selection;
            this.pressedKey = pressedKey;
        }

        #endregion

        #region Public members

        /// <summary>
        /// Gets the selected object.
        /// </summary>
        public object Selection
        {
            get { return this.selection; }
        }

        /// <summary>
        /// Gets the type of the selection.
        /// </summary>
        public ChartSensitiveArea Type
        {
            get { return this.type; }
        }

        public Key PressedKey
        {
            get
            {
                return this.pressedKey;
            }
        }
        #endregion
    }
}
