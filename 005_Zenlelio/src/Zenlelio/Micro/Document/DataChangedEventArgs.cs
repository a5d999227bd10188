using System;

namespace Zenlelio.Micro.Document
{
    /// <summary>
    /// Carries an integer hint describing a document data change.
    /// </summary>
    public class DataChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the document hint.
        /// </summary>
        public int Hint
        {
            get { return hint; }
        }



        /// <summary>
        /// Constructor.
        /// </summary>
        public DataChangedEventArgs(int hint)
        {
            this.hint = hint;
            this.hints = (DataChangeHints)hint;
        }

        /// <summary>
        /// Constructor for a change of the given kinds over the whole document.
        /// </summary>
        public DataChangedEventArgs(DataChangeHints hints)
            : this(hints, null)
        {
        }

        /// <summary>
        /// Constructor for a change of the given kinds inside the given bounds (null: everywhere).
        /// </summary>
        public DataChangedEventArgs(DataChangeHints hints, CyriTix.SubsetBounds bounds)
        {
            this.hints = hints;
            this.bounds = bounds;
            this.hint = (int)hints;
        }

        /// <summary>
        /// Gets the kinds of change.
        /// </summary>
        public DataChangeHints Hints
        {
            get { return hints; }
        }

        /// <summary>
        /// Gets the bounds of the changed data; null when the change is not bounded.
        /// </summary>
        public CyriTix.SubsetBounds Bounds
        {
            get { return bounds; }
        }

        private int hint;
        private DataChangeHints hints;
        private CyriTix.SubsetBounds bounds;
    }
}
