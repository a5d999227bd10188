namespace Zenlelio.Micro.SmartSetup
{
    ///   <summary>
    /// The interface for rule actions.
    ///   </summary>
    /// 
    ///   <typeparam name="T">the action subject.</typeparam>
    public interface IRuleAction<T> : IXPersistable
    {
        ///   <summary>
        /// Execute the action.
        ///   </summary>
        /// 
        ///   <param name="subject">the action subject.</param>
        /// <param name="contextSensitive">
        /// if <see langword="true"/> the executed action is limited to system settings
        /// that are considered to be "context sensitive".
        /// </param>
        void Execute(T subject, bool contextSensitive);
    }
}
