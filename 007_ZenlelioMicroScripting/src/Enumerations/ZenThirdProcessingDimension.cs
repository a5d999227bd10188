namespace Zenlelio.Micro.Scripting.Enumerations
{
    /// <summary>
    /// Scripting counterpart of Zenlelio.Micro.Processing.ThirdProcessingDimension: the same member names.
    /// </summary>
    public enum ZenThirdProcessingDimension
    {
        Z = 'Z',
        T = 'T',
        C = 'C',
        R = 'R',
        V = 'V',
        I = 'I',
        H = 'H',
        None = 0,
    }
}
