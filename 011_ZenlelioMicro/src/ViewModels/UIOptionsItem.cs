namespace Zenlelio.Micro.ViewModels
{
    /// <summary>
    /// A page of the options dialog: the control that shows it, where it is listed and the data
    /// that it binds to.
    /// </summary>
    public class UIOptionsItem
    {
        public UIOptionsItem(string name)
        {
            this.Name = name;
        }

        /// <summary>
        /// Gets the page's name, its key among the pages.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Gets or sets the control of the page: the assembly and the full type name, separated by ';'.
        /// </summary>
        public string Source { get; set; }

        /// <summary>
        /// Gets or sets the localizer key of the page's title.
        /// </summary>
        public string LocalizerID { get; set; }

        /// <summary>
        /// Gets or sets the group that lists the page.
        /// </summary>
        public string Group { get; set; }

        /// <summary>
        /// Gets or sets the key of the object that the page binds to.
        /// </summary>
        public string DataContext { get; set; }
    }
}
