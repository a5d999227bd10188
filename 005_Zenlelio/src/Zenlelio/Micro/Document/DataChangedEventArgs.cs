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
        }

        private int hint;
    }
}
