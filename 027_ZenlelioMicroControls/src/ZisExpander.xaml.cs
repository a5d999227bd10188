namespace Zenlelio.Micro.Controls
{
    /// <summary>
    /// ZisExpander.
    /// </summary>
    public partial class ZisExpander
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public ZisExpander()
        {
            // Loads the Expander defined in the XAML.
            InitializeComponent();
        }
    }
}
