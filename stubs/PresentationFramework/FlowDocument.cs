// Stand-in for WPF's System.Windows.Documents.FlowDocument under Mono (runtime only): the type of the rich-text document's content field, so that its class loads (the file-type pool registers its file types); it holds no content.
namespace System.Windows.Documents
{
    public class FlowDocument
    {
    }
}
