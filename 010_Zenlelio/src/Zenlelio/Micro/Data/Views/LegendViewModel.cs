/*
 * Holds the legend settings that a chart view binds to, and turns each choice in the screen's
 * localized lists into a typed value. The position, vertical-alignment and horizontal-alignment
 * lists each pair an enum value with a localized caption, and each selected item is kept in step
 * with its enum property. Choosing the CustomMove position or switching the area size between
 * fixed and free recalculates the two flags that decide which area-size controls the screen
 * enables. Property changes from the nested font model are relayed as this object's own
 * notifications, so DisposeViewModel must be called to detach that handler when the view model is
 * discarded.
 */
using System;

using System.ComponentModel;
using System.Windows;
using System.Windows.Media;

using Zenlelio.Micro.Application;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Data;
using Zenlelio.Micro;

namespace Zenlelio.Micro.Data.Views
{
	[DataContextEntry("LegendViewModel")]
	public class LegendViewModel : BindableObject
	{
		#region Fields

		/// <summary>
		/// Written only through SelectedShowLegend or directly; both paths raise ShowLegend change
		/// notifications.
		/// </summary>
		private bool showLegend = true;
		private TypefaceFontViewModel legendTypefaceFontViewModel = new TypefaceFontViewModel();
		private LegendPosition legendPosition = LegendPosition.Bottom;
		private bool selectedShowLegend;
		private MetadataListItem legendPositionItem;
		/// <summary>
		/// Replaced in the constructor, so this initializer never reaches callers.
		/// </summary>
		private MetadataListItemCollection legendPositionItems = new MetadataListItemCollection();
		private bool canFixedLegendAreaSize = true;
		private bool isFixedLegendAreaSize = true;
		/// <summary>
		/// Default share of the plot area given to the legend.
		/// </summary>
		private int legendAreaSizePercent = 10;
		/// <summary>
		/// Rect.Empty marks that no free placement rectangle has been stored yet.
		/// </summary>
		private Rect legendCustomRectPosition = Rect.Empty;
		private bool legendCustomMoved = false;
		private bool legendItemsRearranged = false;
		private VerticalAlignment legendVerticalAlignment = VerticalAlignment.Top;
		private MetadataListItem legendVerticalAlignmentItem;
		private MetadataListItemCollection legendVerticalAlignmentItems;
		private HorizontalAlignment legendHorizontalAlignment = HorizontalAlignment.Left;
		private MetadataListItem legendHorizontalAlignmentItem;
		private MetadataListItemCollection legendHorizontalAlignmentItems;
		private Boolean canManuallyChangeAreaSize = false;

		#endregion

		#region Constructor

		public LegendViewModel()
		{
			//Legend
			legendPositionItems = new MetadataListItemCollection();
			legendPositionItems.Add(new MetadataListItem(LegendPosition.Left, Localizer.Instance.GetString("TableLegendPosition_Left", "Left")));
			legendPositionItems.Add(new MetadataListItem(LegendPosition.Top, Localizer.Instance.GetString("TableLegendPosition_Top", "Top")));
			legendPositionItems.Add(new MetadataListItem(LegendPosition.Right, Localizer.Instance.GetString("TableLegendPosition_Right", "Right")));
			legendPositionItems.Add(new MetadataListItem(LegendPosition.Bottom, Localizer.Instance.GetString("TableLegendPosition_Bottom", "Bottom")));
			legendPositionItems.Add(new MetadataListItem(LegendPosition.CustomMove, Localizer.Instance.GetString("TableLegendPosition_CustomMove", "Custom Move")));
			// Index 3 is Bottom in the list above, matching the legendPosition default; keep the
			// index in step if the list order changes.
			legendPositionItem = legendPositionItems[3];

			legendVerticalAlignmentItems = new MetadataListItemCollection();
			legendVerticalAlignmentItems.Add(new MetadataListItem(VerticalAlignment.Top, Localizer.Instance.GetString("TableLegendAlignment_Top", "Top")));
			legendVerticalAlignmentItems.Add(new MetadataListItem(VerticalAlignment.Center, Localizer.Instance.GetString("TableLegendAlignment_Center", "Center")));
			legendVerticalAlignmentItems.Add(new MetadataListItem(VerticalAlignment.Bottom, Localizer.Instance.GetString("TableLegendAlignment_Bottom", "Bottom")));
			// Index 0 is Top, matching the legendVerticalAlignment default.
			legendVerticalAlignmentItem = legendVerticalAlignmentItems[0];

			legendHorizontalAlignmentItems = new MetadataListItemCollection();
			legendHorizontalAlignmentItems.Add(new MetadataListItem(HorizontalAlignment.Left, Localizer.Instance.GetString("TableLegendAlignment_Left", "Left")));
			legendHorizontalAlignmentItems.Add(new MetadataListItem(HorizontalAlignment.Center, Localizer.Instance.GetString("TableLegendAlignment_Center", "Center")));
			legendHorizontalAlignmentItems.Add(new MetadataListItem(HorizontalAlignment.Right, Localizer.Instance.GetString("TableLegendAlignment_Right", "Right")));
			// Index 0 is Left, matching the legendHorizontalAlignment default.
			legendHorizontalAlignmentItem = legendHorizontalAlignmentItems[0];

			// Legend text starts in the application's font family at size 10.
			LegendTypefaceFontViewModel.TypefaceFont = new TypefaceFont(
					new Typeface(ApplicationOptions.FontFamily)
				, 10
				, null);
			// Detached again in DisposeViewModel.
			LegendTypefaceFontViewModel.PropertyChanged += TypefaceFont_PropertyChanged; 
			
		}

		#endregion

		#region Properties

		public TypefaceFontViewModel LegendTypefaceFontViewModel
		{
			get { return legendTypefaceFontViewModel; }
		}

		public bool ShowLegend
		{
			get { return showLegend; }
			set
			{
				showLegend = value;
				OnPropertyChanged("ShowLegend");
			}
		}

		/// <summary>
		/// The getter reads ShowLegend, so this is a second binding name for the same flag and
		/// reports both names on change.
		/// </summary>
		public bool SelectedShowLegend
		{
			get
			{
				if (ShowLegend)
					return true;
				return false;
			}
			set
			{
				selectedShowLegend = value;
				if (value == true)
				{
					ShowLegend = true;
				}
				else
				{
					ShowLegend = false;
				}
				OnPropertyChanged("SelectedShowLegend");
			}
		}

		/// <summary>
		/// The enum and the list item call each other's setters. This terminates because
		/// legendPosition is assigned before the item lookup, so the nested LegendPosition call
		/// sees an equal value and skips the block. A null lookup result is ignored by the item
		/// setter.
		/// </summary>
		public LegendPosition LegendPosition
		{
			get { return legendPosition; }
			set
			{
				if (legendPosition != value)
				{
					legendPosition = value;
					LegendPositionItem = legendPositionItems.GetAtValue(value);
					// Free placement (CustomMove) has no fixed area size to choose.
					if (legendPosition != LegendPosition.CustomMove)
						CanFixedLegendAreaSize = true;
					else
						CanFixedLegendAreaSize = false;

					// Same rule as in IsFixedLegendAreaSize: manual sizing is possible only for a
					// docked legend whose area is not fixed. For example, Left with a non-fixed
					// area gives true, and CustomMove always gives false.
					if (legendPosition != LegendPosition.CustomMove &&
						isFixedLegendAreaSize == false)
						CanManuallyChangeAreaSize = true;
					else
						CanManuallyChangeAreaSize = false;
				}

				// Raised even when the value is unchanged, including the nested call from
				// LegendPositionItem.
				OnPropertyChanged("LegendPosition");
			}
		}

		/// <summary>
		/// Raises no change notification, so bound controls are not told about updates.
		/// </summary>
		public Rect LegendCustomRectPosition
		{
			get { return legendCustomRectPosition; }
			set
			{
				if (legendCustomRectPosition != value)
				{
					legendCustomRectPosition = value;
				}
			}
		}

		/// <summary>
		/// Plain flags with no notification; other code sets and reads them.
		/// </summary>
		public bool LegendCustomMoved
		{
			get { return legendCustomMoved; }
			set { legendCustomMoved = value; }
		}

		public bool LegendItemsRearranged
		{
			get { return legendItemsRearranged; }
			set { legendItemsRearranged = value; }
		}

		public VerticalAlignment LegendVerticalAlignment
		{
			get { return legendVerticalAlignment; }
			set
			{
				legendVerticalAlignment = value;
				OnPropertyChanged("LegendVerticalAlignment");
			}
		}

		public MetadataListItem LegendVerticalAlignmentItem
		{
			get { return legendVerticalAlignmentItem; }
			set
			{
				// Null items or items without a value are ignored, so a cleared selection keeps
				// the last alignment.
				if (value != null && value.Value != null)
				{
					legendVerticalAlignmentItem = value;
					legendVerticalAlignmentItem = value;
					// Goes through the property so LegendVerticalAlignment listeners are notified
					// as well.
					LegendVerticalAlignment = (VerticalAlignment)value.Value;
					OnPropertyChanged("LegendVerticalAlignmentItem");
				}
			}
		}

		public MetadataListItemCollection LegendVerticalAlignmentItems
		{
			get { return legendVerticalAlignmentItems; }
		}

		public HorizontalAlignment LegendHorizontalAlignment
		{
			get { return legendHorizontalAlignment; }
			set
			{
				legendHorizontalAlignment = value;
				OnPropertyChanged("LegendHorizontalAlignment");
			}
		}

		public MetadataListItem LegendHorizontalAlignmentItem
		{
			get { return legendHorizontalAlignmentItem; }
			set
			{
				// Only a null item is ignored here; the cast unboxes Value to HorizontalAlignment.
				if (value != null)
				{
					legendHorizontalAlignmentItem = value;
					legendHorizontalAlignmentItem = value;
					LegendHorizontalAlignment = (HorizontalAlignment)value.Value;
					OnPropertyChanged("LegendHorizontalAlignmentItem");
				}
			}
		}

		public MetadataListItemCollection LegendHorizontalAlignmentItems
		{
			get { return legendHorizontalAlignmentItems; }
		}

		public MetadataListItemCollection LegendPositionItems
		{
			get { return legendPositionItems; }
		}

		public MetadataListItem LegendPositionItem
		{
			get { return legendPositionItem; }
			set
			{
				if (value != null)
				{
					legendPositionItem = value;
					// Setting the enum also re-applies the area-size flags and re-selects the
					// matching item.
					LegendPosition = (LegendPosition)value.Value;
					OnPropertyChanged("LegendPositionItem");
				}
			}
		}

		public bool CanFixedLegendAreaSize
		{
			get { return canFixedLegendAreaSize; }
			set
			{
				canFixedLegendAreaSize = value;
				OnPropertyChanged("CanFixedLegendAreaSize");
			}
		}

		public Boolean CanManuallyChangeAreaSize
		{
			get { return canManuallyChangeAreaSize; }
			set
			{
				canManuallyChangeAreaSize = value;
				OnPropertyChanged("CanManuallyChangeAreaSize");
			}
		}

		/// <summary>
		/// Rechecks the manual-sizing rule only when the value actually changes; defaults to true,
		/// so CanManuallyChangeAreaSize starts false.
		/// </summary>
		public bool IsFixedLegendAreaSize
		{
			get { return isFixedLegendAreaSize; }
			set
			{
				if (isFixedLegendAreaSize != value)
				{
					isFixedLegendAreaSize = value;

					if (legendPosition != LegendPosition.CustomMove &&
						isFixedLegendAreaSize == false)
						CanManuallyChangeAreaSize = true;
					else
						CanManuallyChangeAreaSize = false;

					OnPropertyChanged("IsFixedLegendAreaSize");
				}
			}
		}

		/// <summary>
		/// No range check is applied; any int is stored.
		/// </summary>
		public int LegendAreaSizePercent
		{
			get { return legendAreaSizePercent; }
			set
			{
				if (legendAreaSizePercent != value)
				{
					legendAreaSizePercent = value;
					OnPropertyChanged("LegendAreaSizePercent");
				}
			}
		}

		#endregion

		/// <summary>
		/// Sets the fixed-size flag to true; the next method clears it.
		/// </summary>
		public void LegendAreaSizeAuto()
		{
			IsFixedLegendAreaSize = true;
		}

		public void LegendAreaSizeFixed()
		{
			IsFixedLegendAreaSize = false;
		}

		/// <summary>
		/// Forwards the font model's property name unchanged, so this object's listeners see it as
		/// if it were one of their own properties.
		/// </summary>
		public void TypefaceFont_PropertyChanged(object sender,PropertyChangedEventArgs e)
		{
			OnPropertyChanged(e.PropertyName);
		}

		public void DisposeViewModel()
		{
			if(legendTypefaceFontViewModel != null)
				legendTypefaceFontViewModel.PropertyChanged -= TypefaceFont_PropertyChanged; 
		}
	}
}
