// Stand-in for IHighlightingDefinition of the AvalonEdit text editor (package not served): a syntax colouring scheme; the code only imports its namespace.
namespace ICSharpCode.AvalonEdit.Highlighting
{
    public interface IHighlightingDefinition
    {
        string Name { get; }
    }
}
