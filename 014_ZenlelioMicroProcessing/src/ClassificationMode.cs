/*
 * What a histogram class counts: counts or sums, absolute or as percentages, per class or
 * cumulative.
 */
namespace Zenlelio.Micro.Processing
{
    public enum ClassificationMode
    {
        Count,
        CountCumulative,
        PercentageCount,
        PercentageCountCumulative,
        Sum,
        SumCumulative,
        PercentageSum,
        PercentageSumCumulative,
    }
}
