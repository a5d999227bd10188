// Stand-in for the device host's ApoTome phase calculator: the grid is moved through its phases in equal steps, so phase i of n lies at the angle i * 360 / n degrees and at i / n of the full phase (the grid travel of one period).
namespace Zenlelio.Micro.Devices.ApoTome
{
    public static class ApoTomePhaseCalculator
    {
        public static void GetPhaseInfo(int phaseCount, double fullPhase, out double[] angles, out double[] positions)
        {
            int count = phaseCount > 0 ? phaseCount : 0;
            angles = new double[count];
            positions = new double[count];
            for (int i = 0; i < count; i++)
            {
                angles[i] = i * 360.0 / count;
                positions[i] = i * fullPhase / count;
            }
        }
    }
}
