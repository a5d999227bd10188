/*
 * Wraps a single string that is fixed at construction and read back through Text; the type is
 * marked serializable.
 */
namespace Zenlelio.Micro.Data.Views
{
    /// <summary>
    /// Provides an instance of a .NET String class.
    /// </summary>
    [System.Serializable]
    public class DataTableString
    {
        /// <summary>
        /// Stored exactly as passed to the constructor, including null.
        /// </summary>
        private string text;

        /// <summary>
        /// Initializes a new instance of the <see cref="DataTableString"/> class.
        /// </summary>
        /// <param name="text">The text.</param>
        public DataTableString(string text)
        {
            this.text = text;
        }

        /// <summary>
        /// Returns the .NET String.
        /// </summary>
        /// <returns></returns>
        public string Text
        {
            get { return text; }
        }
    }
}
