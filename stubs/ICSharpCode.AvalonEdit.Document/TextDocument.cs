// Stand-in for TextDocument of the AvalonEdit text editor (package not served): the text that an editor shows and edits.
namespace ICSharpCode.AvalonEdit.Document
{
    public class TextDocument
    {
        private string text = string.Empty;

        public string Text
        {
            get { return text; }
            set { text = value ?? string.Empty; }
        }

        /// <summary>Inserts <paramref name="insertedText"/> at <paramref name="offset"/> (0 to the text's length).</summary>
        public void Insert(int offset, string insertedText)
        {
            text = text.Insert(offset, insertedText ?? string.Empty);
        }
    }
}
