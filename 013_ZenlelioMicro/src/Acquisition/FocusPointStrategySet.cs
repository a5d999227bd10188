/*
 * Keeps an ordered list of strategy-name and parameter string pairs, plus two shared options: the
 * prefer-border flag and the point cap. It turns these into focus point strategy objects on
 * demand. LoadFromXml fills the list from storage and detects regular-grid strategies, and
 * SaveToXml writes the same elements back. GetFocusPointStrategyFromList parses each pair's
 * parameter and builds one strategy per entry. It returns null for an empty list, the sole
 * strategy for a single entry, and otherwise a composite in list order. The regular-grid flag is
 * set only during loading and copied by Clone, never when callers edit the list directly.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using Zenlelio.Micro;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.Acquisition
{
	/// <summary>
	/// A list of focus point strategies that can be combined.
	/// </summary>
	/// <remarks>
	/// <para>When you do not add any strategies at all, the
	/// GetFocusPointStrategyFromList() method will return null.</para>
	///
	/// <para>When you add exactly one strategy, that strategy will be
	/// returned.</para>
	///
	/// <para>When you add multiple strategies, a composite strategy including the
	/// corresponding focus point strategies in the specified order is
	/// returned.</para>
	///
	/// <para>The constraints for the specified (single) strategies are:</para>
	/// <list type="bullet">
	///   <item>
	///     <term>OnionSkinFocusPointStrategy</term>
	///     <description>Important: Must be the first strategy in the list, if it
	///      is used at all.</description>
	///   </item>
	///   <item>
	///     <term>CenterOfGravityFocusPointStrategy</term>
	///     <description>Important: Must be the only single strategy, if it is
	///    included at all.</description>
	///   </item>
	///   <item>
	///     <term>GridFocusPointStrategy</term>
	///     <description>Must occur exactly once. Important: One of the
	///    GridFocusPointStrategy, EveryTileFocusPointStrategy and
	///    EveryNthRowAndColumnFocusPointStrategy strategies must be used at
	///    all; otherwise, no tiling will be created.</description>
	///   </item>
	///   <item>
	///     <term>EveryTileFocusPointStrategy</term>
	///     <description>Must occur exactly once. Important: One of the
	///    GridFocusPointStrategy, EveryTileFocusPointStrategy and
	///    EveryNthRowAndColumnFocusPointStrategy strategies must be used at
	///    all; otherwise, no tiling will be created.</description>
	///   </item>
	///   <item>
	///     <term>EveryNthRowAndColumnFocusPointStrategy</term>
	///     <description>Must occur exactly once. Important: One of the
	///    GridFocusPointStrategy, EveryTileFocusPointStrategy and
	///    EveryNthRowAndColumnFocusPointStrategy strategies must be used at
	///    all; otherwise, no tiling will be created.</description>
	///   </item>
	///   <item>
	///     <term>FixedNumberOfPointsFocusPointStrategy</term>
	///     <description>Must occur exactly once.</description>
	///   </item>
	///   <item>
	///     <term>FocusPointDensityStrategy</term>
	///     <description>Must occur exactly once.</description>
	///   </item>
	/// </list>
	///
	/// <para>Restrictions for combining strategies:</para>
	/// <list type="bullet">
	///   <item>EveryTileFocusPointStrategy must not be in the list together with
	///     GridFocusPointStrategy or EveryNthRowAndColumnFocusPointStrategy.</item>
	///   <item>GridFocusPointStrategy must not be in the list together with
	///     EveryTileFocusPointStrategy or EveryNthRowAndColumnFocusPointStrategy.</item>
	///   <item>EveryNthRowAndColumnFocusPointStrategy must not be in the list
	///     together with EveryTileFocusPointStrategy or
	///     GridFocusPointStrategy.</item>
	///   <item>CenterOfGravityFocusPointStrategy must not be combined with
	///     EveryTileFocusPointStrategy, GridFocusPointStrategy, or
	///     EveryNthRowAndColumnFocusPointStrategy. Besides, it must not be in
	///     list which uses composite strategy.</item>
	///   <item>OnionSkinFocusPointStrategy must not be combined with
	///     EveryTileFocusPointStrategy, GridFocusPointStrategy, or
	///     EveryNthRowAndColumnFocusPointStrategy.</item>
	///   <item>Only the first strategy in the list can be of type
	///     OnionSkinFocusPointStrategy.</item>
	/// </list>
	/// </remarks>
	public class FocusPointStrategySet : ICloneable, IXPersistable
	{
		/// <summary>
		/// The list of focus point strategies. Handle with care.
		/// </summary>
		[NotNull]
		public List<KeyValuePair<string, string>> FocusPointStrategyList
		{
			get
			{
				// This is the live list, not a copy. Edits change what later builds and saves use,
				// but they do not update UseRegularGrid.
				return focusPointStrategyList;
			}
		}


		/// <summary>
		/// Provides access to the list of strategy identifiers.
		/// </summary>
		[CanBeNull]
		public KeyValuePair<string, string> this[int index]
		{
			get
			{
				// Throws ArgumentOutOfRangeException for an index outside the list, as List
				// indexing does.
				return focusPointStrategyList[index];
			}
		}

		/// <summary>
		/// The maximum number of focus points.
		/// </summary>
		public int MaxNumberOfPoints
		{
			get
			{
				return maxNumberOfPoints;
			}
			set
			{
				// No range check is made here. A value of zero or less is skipped for the density
				// strategy, but it is still handed unchanged to the onion-skin strategy.
				maxNumberOfPoints = value;
			}
		}

		/// <summary>
		/// Indicates whether regular grid tile centers are used.
		/// This is true if the strategy list contains a EveryTileFocusPointStrategy
		/// or a EveryNthRowAndColumnFocusPointStrategy.
		/// </summary>
		public bool UseRegularGrid
		{
			get { return useRegularGrid; }
		}

		/// <summary>
		/// Create a deep copy of the object.
		/// </summary>
		/// <returns></returns>
		public object Clone()
		{
			// The pairs hold immutable strings in a value type, so copying the entries one by one
			// gives the clone its own independent list.
			var result = new FocusPointStrategySet
			{
				preferBorder = preferBorder,
				maxNumberOfPoints = maxNumberOfPoints,
				useRegularGrid = useRegularGrid
			};
			foreach (var element in FocusPointStrategyList)
			{
				result.FocusPointStrategyList.Add(element);
			}
			return result;
		}

 		#region IXPersistable Members

		/// <summary>
		/// Load FocusPointStrategySet from xml file.
		/// </summary>
		/// <param name="st"></param>
		public void LoadFromXml([NotNull]IXStorage st)
		{
			if (st == null)
			{
				throw new ArgumentNullException("st");
			}

			// The fallback arguments, false and 24, match the field initializers, so a missing
			// element leaves the same state as a new instance.
			preferBorder = st.GetElementValue("PreferBorder", false);
			maxNumberOfPoints = st.GetElementValue("MaxNumberOfPoints", 24);

			// Clearing first makes loading replace the list rather than append. The flag is reset
			// so a value from earlier content cannot survive.
			FocusPointStrategyList.Clear();
			useRegularGrid = false;
			var strategies = st.GetElements("FocusPointStrategy");
			if (strategies != null)
			{
				// Entries keep document order, which later becomes the composite's order.
				foreach (var strategy in strategies.Select(ReadStrategy))
				{
					FocusPointStrategyList.Add(strategy);
					// Matching uses the simple type name, the same spelling as the switch keys
					// below. GridFocusPointStrategy does not set the flag.
					if (strategy.Key == typeof(EveryTileFocusPointStrategy).Name ||
						strategy.Key == typeof(EveryNthRowAndColumnFocusPointStrategy).Name)
					{
						useRegularGrid = true;
					}
				}
			}
		}

		/// <summary>
		/// Save FocusPointStrategySet to xml file.
		/// </summary>
		/// <param name="st"></param>
		public void SaveToXml([NotNull]IXStorage st)
		{
			if (st == null)
			{
				throw new ArgumentNullException("st");
			}

			// Existing child nodes are removed so that repeated saves to the same storage do not
			// accumulate duplicate strategy elements.
			st.RemoveNodes();

			st.SetElementValue("PreferBorder", preferBorder);
			st.SetElementValue("MaxNumberOfPoints", maxNumberOfPoints);

			foreach (var strategy in FocusPointStrategyList)
			{
				// One element is written per entry, with Strategy and Param attributes that
				// ReadStrategy reads back in the same form.
				IXStorage i = st.AddElement("FocusPointStrategy");
				i.SetAttributeValue("Strategy", strategy.Key);
				i.SetAttributeValue("Param", strategy.Value);
			}
		}

		#endregion

		/// <summary>
		/// Returns a suitable strategy according to the evaluation of the
		/// list contents. See class remarks for details.
		/// </summary>
		public IFocusPointStrategy GetFocusPointStrategyFromList()
		{
			IFocusPointStrategy result = null;

			// Slots align with list indexes. A key that matches no case leaves its slot null, and
			// that null is returned as the single strategy or passed into the composite.
			var strategies = new IFocusPointStrategy[FocusPointStrategyList.Count];
			double density = 0;
			for (int i = 0; i < FocusPointStrategyList.Count; i++)
            {
				switch (FocusPointStrategyList[i].Key)
				{
					case "OnionSkinFocusPointStrategy":
						var elementOnion = FocusPointStrategyList[i];
						// Parsing uses the invariant culture, so "0.5" always needs a period. An
						// empty parameter throws FormatException before any strategy is returned.
						// The onion-skin strategy gets fixed arguments 1 and 3 and the current
						// point cap.
						density = double.Parse(elementOnion.Value, CultureInfo.InvariantCulture);
						strategies[i] = new OnionSkinFocusPointStrategy(density, 1, 3, maxNumberOfPoints);
						break;
					case "CenterOfGravityFocusPointStrategy":
						strategies[i] = new CenterOfGravityFocusPointStrategy();
						break;
					case "EveryNthRowAndColumnFocusPointStrategy":
						// Convert.ToInt32 on a string throws FormatException for empty or
						// non-numeric text, and returns 0 for null.
						strategies[i] = new EveryNthRowAndColumnFocusPointStrategy(Convert.ToInt32(FocusPointStrategyList[i].Value));
						break;
					case "EveryTileFocusPointStrategy":
						strategies[i] = new EveryTileFocusPointStrategy();
						break;
					case "FixedNumberOfPointsFocusPointStrategy":
						strategies[i] = new FixedNumberOfPointsFocusPointStrategy(Convert.ToInt32(FocusPointStrategyList[i].Value));
 						((FixedNumberOfPointsFocusPointStrategy)strategies[i]).PreferBorder = preferBorder;
						break;
					case "FocusPointDensityStrategy":
						{
							var element = FocusPointStrategyList[i];
							density = double.Parse(element.Value, CultureInfo.InvariantCulture);
							strategies[i] = new FocusPointDensityStrategy(density);
							((FocusPointDensityStrategy) strategies[i]).PreferBorder = preferBorder;
							// The cap is applied only when positive; otherwise the density
							// strategy keeps whatever limit it has by default.
							if (maxNumberOfPoints > 0)
							{
								((FocusPointDensityStrategy)strategies[i]).MaxNumberOfPoints = maxNumberOfPoints;
							}
							break;
						}
					case "GridFocusPointStrategy":
						// A zero Size, default(Size), is passed as the fallback for the grid
						// spacing string.
						strategies[i] = new GridFocusPointStrategy(PropertyConverter.GetSizeFromString(FocusPointStrategyList[i].Value, default(Size)));
 						((GridFocusPointStrategy)strategies[i]).PreferBorder = preferBorder;
						break;
				}
			}

			// The count checks come after the loop, so every entry is parsed and can throw, even
			// though the result is then chosen only by count.
			if (FocusPointStrategyList.Count == 0)
			{
				return null;
			}
			if (FocusPointStrategyList.Count == 1)
			{
				return strategies[0];
			}
            
			// The composite receives the whole array in list order. The ordering and combination
			// constraints in the class remarks are not checked here.
			result = new CompositeFocusPointStrategy(strategies);

			return result;
		}

		/// <summary>
		/// Reads a single strategy from an xml element.
		/// </summary>
		/// <param name="element">The XML element.</param>
		/// <returns>The strategy id.</returns>
		[NotNull]
		private static KeyValuePair<string, string> ReadStrategy([NotNull]IXStorage element)
		{
			// Missing attributes produce empty strings. An empty key matches no case when
			// strategies are built.
			string strategyType = element.GetAttributeValue("Strategy", "");
			string strategyParam = element.GetAttributeValue("Param", "");

			var result = new KeyValuePair<string, string>(strategyType,
														  strategyParam);
			return result;
		}

		/// <summary>
		/// A list with the focus point strategies configured.
		/// </summary>
		private readonly List<KeyValuePair<string, string>> focusPointStrategyList = new List<KeyValuePair<string, string>>();

		private bool preferBorder;
		private int maxNumberOfPoints = 24;

		/// <summary>
		/// Summarizes if tile centers are calculated via regular grid strategy
		/// (every tile).
		/// </summary>
		private bool useRegularGrid;
	}
}
