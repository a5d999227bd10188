using System.Collections.ObjectModel;

namespace Zenlelio.Micro.ViewModels
{
    /// <summary>
    /// The view model of the options dialog: its pages, kept by name.
    /// </summary>
    public class OptionsViewModel
    {
        private readonly PageCollection pages = new PageCollection();

        public PageCollection Pages
        {
            get
            {
                return this.pages;
            }
        }

        /// <summary>
        /// The pages of the options dialog, each under its name.
        /// </summary>
        public class PageCollection : KeyedCollection<string, UIOptionsItem>
        {
            protected override string GetKeyForItem(UIOptionsItem item)
            {
                return item.Name;
            }
        }
    }
}
