namespace Zenlelio.Micro.Reflection
{
    /// <summary>
    /// This attribute describes test cases
    /// </summary>
    public sealed class MicrosoftTestClassAttribute : PlugInAttribute
    {
        /// <summary>
        /// A marker attribute with no key, used only to find test-case types.
        /// </summary>
        public MicrosoftTestClassAttribute() : base( typeof (MicrosoftTestClassAttribute) )
        {
        }
    }
}
