/*
 * Derives the z-stack range, centre and slice count from the loaded First, Last and Interval
 * values after the base XML load.
 */
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.LM.AcquisitionEngine
{
  [DimensionSetup("ZStackSetup", ExperimentBlockAttribute.ContextMode.Acquisition, DimensionSetupAttribute.DimensionIndex.Z)]
  public class ZStackData : ZStackSetup
  {
    public ZStackData()
    {
    }

    public double Range { get; internal set; }

    public double Center { get; private set; }

    public int SliceCount { get; internal set; }

    protected override void LoadFromXmlCore(IXStorage st)
    {
      base.LoadFromXmlCore(st);

      Range = ZStackCalculations.GetRange(First, Last);
      Center = ZStackCalculations.GetCenter(First, Last);
      // Uses the Range set two lines above, so the range must be computed first.
      SliceCount = ZStackCalculations.GetSliceCount(Range, Interval);
    }
  }
}
