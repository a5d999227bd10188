/*
 * The markup part of AdvancedContent: a plain ContentControl with nothing of its own to load. It
 * is kept in code, not in a XAML page, so that pages of this assembly can name the elements they
 * put into it (a XAML-defined class opens a name scope of its own, MC3093).
 */
namespace Zenlelio.Micro.CoreControls
{
    public partial class AdvancedContent
    {
        private void InitializeComponent()
        {
        }
    }
}
