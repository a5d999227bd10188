namespace Zenlelio.Micro.Interfaces;

/// <summary>
/// Implementations must copy the whole object graph.
/// </summary>
public interface IDeepCloneable
{
	/// <summary>
	/// Try to make a copy of this object, which should produce a deep copy, NOT a shallow copy.
	/// </summary>
	IDeepCloneable DeepClone();
}
