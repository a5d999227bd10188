namespace Zenlelio.Micro.Diagnostics
{
    /// <summary>
    /// The part of the program a <see cref="TimingSection"/> measures.
    /// </summary>
    public enum TimingClass
    {
        General,
        Application
    }
}
