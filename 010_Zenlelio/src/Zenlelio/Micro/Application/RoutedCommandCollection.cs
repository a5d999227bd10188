namespace Zenlelio.Micro.Application
{
    using System.Collections.ObjectModel;
    using System.Windows.Input;

    /// <summary>
    /// The routed commands of the application, each under its name.
    /// </summary>
    public sealed class RoutedCommandCollection : KeyedCollection<string, RoutedCommand>
    {
        protected override string GetKeyForItem(RoutedCommand item)
        {
            return item.Name;
        }
    }
}
