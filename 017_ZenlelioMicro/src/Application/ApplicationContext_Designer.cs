/*
 * Gives ApplicationContext empty transaction-designer hooks, so calling either one does nothing.
 */
namespace Zenlelio.Micro.Application
{
    public partial class ApplicationContext
    {
        partial void DisposeTransactionDesigner()
        {
        }

        partial void InitializeTransactionDesigner()
        {
        }
    }
}
