namespace Zenlelio.Micro.Scripting.Enumerations
{
    /// <summary>
    /// Scripting counterpart of Zenlelio.Micro.Processing.Primitives.StatisticsEvaluationMode: the same member names.
    /// </summary>
    public enum ZenStatisticsEvaluationMode
    {
        ComponentWise,
        Absolute,
    }
}
