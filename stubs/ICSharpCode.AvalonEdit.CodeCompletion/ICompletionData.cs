// Stand-in for ICompletionData of the AvalonEdit text editor (package not served): one entry of a code completion list.
namespace ICSharpCode.AvalonEdit.CodeCompletion
{
    public interface ICompletionData
    {
        string Text { get; }

        object Content { get; }

        object Description { get; }
    }
}
