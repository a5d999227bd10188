namespace Zenlelio.Micro
{
    /// <summary>
    /// Represents a base class for applications modules.
    /// </summary>
    public abstract class ApplicationModule : IApplicationModule
    {
        public virtual void InitializeBeforeUI()
        {
        }

        public virtual void InitializeWithUI()
        {
        }

        public virtual void UnitializeWithUI()
        {
        }

        public virtual void UnitializeAfterUI()
        {
        }
    }
}
