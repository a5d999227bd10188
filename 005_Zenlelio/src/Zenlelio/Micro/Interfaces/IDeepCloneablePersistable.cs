namespace Zenlelio.Micro.Interfaces;
/// <summary>
/// Deep copy for persistable objects; the copy stays persistable.
/// </summary>
public interface IDeepCloneablePersistable : IXPersistable
{
	/// <summary>
	/// Try to make a copy of this object, which should produce a deep copy, NOT a shallow copy.
	/// </summary>
	IDeepCloneablePersistable DeepClone();
}
