namespace Zenlelio.Micro.Mvc
{
    /// <summary>
    /// Asks the application for the view named by a source of the UI configuration
    /// ("assembly;type").
    /// </summary>
    public class ViewRequest
    {
        public ViewRequest(string source)
        {
            this.Source = source;
        }

        public string Source { get; private set; }
    }
}
