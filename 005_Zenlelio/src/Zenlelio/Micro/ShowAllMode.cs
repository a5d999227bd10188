namespace Zenlelio.Micro
{
	/// <summary>
	/// State that controls how/if a parameter will be shown. The control of the
	/// visability of a paremeter is the responsibility of the component in question.
	/// ShowAlways/ShowNever makes it possible to overrule the controling component.
	/// </summary>
	public enum ShowAllMode
	{
		/// <summary>
		/// ShowAlways is 0, so an unset field shows the item regardless of the IsAdvanced flag.
		/// </summary>
		ShowAlways,		// always show the Drawable. This will override the "IsAdvanced" flag.
		HideInAdvMode,	// hide always in advanced mode, this will not override the "IsAdvanced" flag.
		ShowInAdvMode,	// show only in advanced mode, this will not override the "IsAdvanced" flag.
		ShowNever,		// never show the Drawable. This will override the "IsAdvanced" flag.
		/// <summary>
		/// The names the functions use: None (no override), On and Always for <see cref="ShowAlways"/>, Off and
		/// Never for <see cref="ShowNever"/>.
		/// </summary>
		/// <summary>
		/// More names the processing functions use: True, Visible, VisibleAlways, Show, General, Standard and
		/// Default show the parameter (<see cref="ShowAlways"/>); False, No, Hidden, Hide, Invisible, Excluded
		/// and NotForGui hide it (<see cref="ShowNever"/>); Advanced, ShowAdvanced, Expert and HideSimpleMode
		/// show it in advanced mode only (<see cref="ShowInAdvMode"/>).
		/// </summary>
		/// <summary>
		/// Advanced content that the parameter grid shows expanded.
		/// </summary>
		ExpandedAdvanced = 4,
		/// <summary>
		/// A property just created and not yet shown: it counts as hidden.
		/// </summary>
		NewlyCreated = 5,
		// Names that callers of another version use: they act as the default
		Auto,
		CurrentLevel,
		DefaultValue,
		Disable,
		HiddenInitial,
		HiddenPerpetual,
		HideAll,
		HideShowAll,
		IfNot3d,
		Individual,
		Initial,
		LinkSource,
		LinkTargetImageDimension,
		NoInput,
		NoOutput,
		Perpetual,
		ReadOnly,
		ShowAll_FunctionEditor_ValueInspector,
		ShowEmpty,
		ShowIncompatiblePixelType,
		ShowNo,
		ShowReadOnly,

		// Names that callers of another version use
		NotNecessary,
		ShowEditor
	}
}
