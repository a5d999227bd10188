namespace Zenlelio.Micro.SmartSetup
{
    ///  <summary>
    /// The interface for rule conditions.
    ///  </summary>
    /// 
    ///  <typeparam name="T">the tested subject.</typeparam>
    public interface IRuleCondition<T> : IXPersistable
    {
        ///  <summary>
        /// Test if the system meets application specific conditions.
        ///  </summary>
        /// 
        ///  <param name="subject">the tested subject.</param>
        /// <returns>
        /// <see langword="true"/> if the system meets all application
        /// specific conditions and <see langword="false"/> otherwise.
        /// </returns>
        bool Test(T subject);
    }
}
