namespace Zenlelio.Micro.Reflection
{
    /// <summary>
    /// This attribute describes types that can be used as ISystemTester plug-ins.
    /// </summary>
    public sealed class SystemTesterAttribute : PlugInAttribute
    {
        /// <summary>
        /// A marker attribute with no key. It only identifies the type for plug-in discovery.
        /// </summary>
        public SystemTesterAttribute() : base( typeof (SystemTesterAttribute) )
        {
        }
    }
}
