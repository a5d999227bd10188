/*
 * Analysis setting contract: clone as object, reset, and test for emptiness.
 */
namespace Zenlelio.Micro.Interfaces
{
    public interface IAnalysisSetting
    {
        object Clone();
        void Reset();
        bool IsImageAnalysisSettingEmpty ();
    }
}
