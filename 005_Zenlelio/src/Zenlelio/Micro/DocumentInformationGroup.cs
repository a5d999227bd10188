/*
 * Holds one settable collection of document information entries, stored and returned by reference
 * with no checks.
 */
namespace Zenlelio.Micro
{
    public class DocumentInformationGroup
    {
        DocumentInformationCollection items;
        public DocumentInformationCollection Items
        {
            get
            {
                return items;
            }
            set
            {
                items = value;
            }
        }
    }
}
