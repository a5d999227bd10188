/*
 * The naming half that processing functions use for a new output image: the name comes from the
 * application's indexed name of the naming category (e.g. "Function"), else the default untitled name.
 */
using Zenlelio.Micro;

namespace CyriTix
{
    public partial class ImageDocument
    {
        /// <summary>
        /// Names the document after the indexed name of the category, with the additional token and
        /// the original name as that indexed name's pattern takes them; without such a category the
        /// document keeps (or gets) its default untitled name.
        /// </summary>
        public void SetDefaultNameForCategory(string namingCategory, string additionalToken, string originalName)
        {
            if (ApplicationInfo.Instance.IndexedNames.Contains(namingCategory))
            {
                this.Name = ApplicationInfo.Instance.IndexedNames[namingCategory].CreateNewName(additionalToken, originalName);
            }
            else
            {
                this.SetDefaultName();
            }
        }
    }
}
