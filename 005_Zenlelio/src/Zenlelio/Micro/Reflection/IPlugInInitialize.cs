namespace Zenlelio.Micro.Reflection
{
	/// <summary>
	/// Defines methods and values their instances are able to be subscribed in a <see cref="ExtensionFactory"/>
	/// through subscription of a subkey as a method of a singleton subscriber object.
	/// </summary>
	public interface IPlugInInitialize
	{
		/// <summary>
		/// The type of context is left open here, so an implementer has to cast it to the type it
		/// expects.
		/// </summary>
		bool InitializeAsPlugIn(object context);

		/// <summary>
		/// Reverses InitializeAsPlugIn.
		/// </summary>
		void UninitializeAsPlugIn();
	}
}
