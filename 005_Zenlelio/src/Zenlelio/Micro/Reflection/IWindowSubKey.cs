namespace Zenlelio.Micro.Reflection
{
	/// <summary>
	/// Defines methods and values their instances are able to be subscribed in a <see cref="Zenlelio.Micro.Reflection.ExtensionFactory"/>
	/// through subscription of a subkey as a method of a singleton subscriber object.
	/// </summary>
	public interface IWindowSubKey
	{
		/// <summary>
		/// The key under which this instance is registered with the subscriber object.
		/// </summary>
		string SubKey { get; set; }
	}
}
