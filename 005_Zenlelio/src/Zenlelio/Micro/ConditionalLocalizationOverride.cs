using System;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using Zenlelio.Micro.Localization;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro
{
	/// <summary>
	/// Conditional Localization class, that provides the possibility to override texts w/o serverside reboot or flush.
	/// If plugins providing an implementation of <see cref="IConditionalLocalizationOverride"/> are present, they will be executed before
	/// trying to retrieve the text from anywhere else.
	/// </summary>
	/// <seealso cref="Zenlelio.Micro.Localization.StringPool.GetString" />
	public static class ConditionalLocalization
	{
		/// <summary>
		/// The list is built once, when the type is first initialized. When no service provider or
		/// plug-in provider exists at that point, no overrides are used for the rest of the
		/// process.
		/// </summary>
		private static readonly List<IConditionalLocalizationOverride> Overrides = ApplicationServiceProvider.Instance is { } asp && asp.TryGetService<IPlugInProvider>() is { } pip
			? pip.GetPluginInstances<IConditionalLocalizationOverride>().FilterOutNotSupportedPlugIns<IConditionalLocalizationOverride>().ToList()
			: new List<IConditionalLocalizationOverride>();

		public static String GetString(string localizationId, string defaultText, bool alreadyLocalized = false, ResourceManager rm = null)
		{
			// When several rules claim the same id, the first one in the list is used. MayOverride is
			// evaluated in order until a rule claims the id.
			if(Overrides.FirstOrDefault(rule => rule.MayOverride(localizationId)) is { } rls) {
				return rls.OverrideLocalization(localizationId);
			}
			// Only when no rule applies: text that is already localized is returned as given, and
			// otherwise StringPool resolves it.
			if(!alreadyLocalized) {
				return StringPool.GetString(localizationId, defaultText, rm);
			}
			return defaultText;
		}
	}

	/// <summary>
	/// Conditional Localization Override base class that provides simple Dictionary lookup.
	/// </summary>
	public abstract class ConditionalLocalizationOverrideBase : IConditionalLocalizationOverride, Reflection.IConditionalPlugIn
	{
		/// <summary>
		/// The dictionary in plugin.dll that maps StringIDs (like <c>S_Ribbon_SmartProcessingContextMenu_Method</c> to plugin's text provider delegate like
		/// <c>MyTextProviderClassWithReflectionAndProperties.STR_Method_CommandText</c> for 
		/// an example, see Zenlelio.Micro.Meta.IuSmarPro:
		/// <code language="cs">
		///  public override Dictionary&lt;string, Func&lt;string&gt;&gt; Overrides => new Dictionary&lt;string, Func&lt;string&gt;&gt; {
		///    {
		///		StringIDs.S_Ribbon_SmartProcessingContextMenu_Method,
		///		() => STR_Method_CommandText
		///	}
		///  };
		/// </code>
		/// </summary>
		/// <value>The overrides, accessed by string id.</value>
		public abstract Dictionary<string, Func<string>> Overrides { get; }

		/// <summary>
		/// Support based on plugin.version file.
		/// </summary>
		public abstract bool IsSupported { get;  }

		/// <summary>
		/// See <see cref="IConditionalLocalizationOverride.MayOverride(string)"/>
		/// </summary>
		/// <returns></returns>
		public virtual bool MayOverride(string id) => Overrides.ContainsKey(id);

		/// <summary>
		/// See <see cref="IConditionalLocalizationOverride.OverrideLocalization(string)"/>
		/// </summary>
		public string OverrideLocalization(string id) => Overrides[id]();
	}
}
