using System.Collections;

namespace Zenlelio.Micro.ViewModels
{
    /// <summary>
    /// A view model that shows a list of items.
    /// </summary>
    public interface IItemsViewModel
    {
        IList Items { get; set; }
    }
}
