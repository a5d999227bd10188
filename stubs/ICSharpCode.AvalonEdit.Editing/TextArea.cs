// Stand-in for TextArea of the AvalonEdit text editor (package not served): the editing surface; the code only imports its namespace.
namespace ICSharpCode.AvalonEdit.Editing
{
    public class TextArea
    {
    }
}
