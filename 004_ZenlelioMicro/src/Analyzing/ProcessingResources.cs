/*
 * The resources class that the analysis and processing enumerations name for the texts of their
 * members (LocalizedDescription keys). The build has no resource file for it, so the keys stand
 * for themselves.
 */
namespace Zenlelio.Micro
{
    internal sealed class ProcessingResources
    {
    }
}
