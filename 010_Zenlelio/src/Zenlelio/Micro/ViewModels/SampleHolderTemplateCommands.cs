namespace Zenlelio.Micro.ViewModels
{
    using System.Windows.Input;

    /// <summary>
    /// The commands on sample holder templates that SampleHolderTemplatesControl binds: new, edit,
    /// copy, copy and edit, delete.
    /// </summary>
    public static class SampleHolderTemplateCommands
    {
        public static readonly RoutedCommand NewTemplate = new RoutedCommand("NewTemplate", typeof(SampleHolderTemplateCommands));

        public static readonly RoutedCommand EditTemplate = new RoutedCommand("EditTemplate", typeof(SampleHolderTemplateCommands));

        public static readonly RoutedCommand CopyTemplate = new RoutedCommand("CopyTemplate", typeof(SampleHolderTemplateCommands));

        public static readonly RoutedCommand CopyAndEditTemplate = new RoutedCommand("CopyAndEditTemplate", typeof(SampleHolderTemplateCommands));

        public static readonly RoutedCommand DeleteTemplate = new RoutedCommand("DeleteTemplate", typeof(SampleHolderTemplateCommands));
    }
}
