// Added (absent from the first commit): a value that a user of the binary data keeps with it (e.g. a decoder caches the data's bytes there).
namespace CyriTix
{
    public partial class BinaryData
    {
        /// <summary>
        /// Gets or sets a value that the user of the data keeps with it; the data itself does not read it.
        /// </summary>
        public object UserState { get; set; }
    }
}
