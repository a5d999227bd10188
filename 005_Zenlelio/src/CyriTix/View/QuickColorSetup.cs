/*
 * Sets the colors of every channel of an owning DisplaySetting from a chosen quick mode. The owner
 * is held through a WeakReference that SetOwnerReference must supply before Mode is set, or before
 * ReferencePaletteName is set in palette mode, because ApplySelection reads its Target. The
 * channel colors are saved once, on the first mode applied, and Custom mode later restores them.
 * If the owner has been collected, applying a mode does nothing.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using Zenlelio.Micro;

namespace CyriTix.View
{
	public class QuickColorSetup : BindableObject
	{
		/// <summary>
		/// The mode starts as Custom, so setting Custom again applies nothing until another mode
		/// has been chosen.
		/// </summary>
		private QuickColorSetupMode mode = QuickColorSetupMode.Custom;
		private WeakReference owner;
		private List<Color> savedColors = new List<Color>();
		private string referencePaletteName;
		/// <summary>
		/// Static and built on first read, so all instances share one list that pairs each mode
		/// with its display text.
		/// </summary>
		private static MetadataListItemCollection modeListItems;

		internal QuickColorSetup()
		{
		}

		internal QuickColorSetup(QuickColorSetupMode mode)
		{
			this.mode = mode;
		}

		public MetadataListItemCollection ModeListItems
		{
			get
			{
				if (modeListItems == null)
					modeListItems = new MetadataListItemCollection(new object[] {
						QuickColorSetupMode.None, "@S_ColorNone|[No pseudocolor]",
						QuickColorSetupMode.Gray, "@S_ColorGray|Gray",
						QuickColorSetupMode.BGR, "BGR",
						QuickColorSetupMode.GRB, "GRB",
						QuickColorSetupMode.RGB, "RGB",
						QuickColorSetupMode.Palette, "@S_ColorLUT|LUT",
						QuickColorSetupMode.Custom, "@S_ColorCustom|Custom",
						QuickColorSetupMode.Dye, "@S_ColorDye|Dye",
					});
				return modeListItems;
			}
		}

		public string ReferencePaletteName
		{
			get { return referencePaletteName; }
			set
			{
				referencePaletteName = value;
				// The change notification uses the property name.
				OnPropertyChanged("ReferencePaletteName");
				// A new palette name is applied at once only in Palette mode; in any other mode it
				// is used when Palette is chosen later.
				if (mode == QuickColorSetupMode.Palette)
					ApplySelection(mode);
			}
		}

		public QuickColorSetupMode Mode
		{
			get { return mode; }
			set
			{
				if (mode != value)
				{
					mode = value;
					// Colors are applied before Mode is announced, so listeners already see the
					// updated channels.
					ApplySelection(value);
					OnPropertyChanged("Mode");
				}
			}
		}

		internal void SetOwnerReference(WeakReference owner)
		{
			this.owner = owner;
		}

		private static void SetChannelColors(DisplaySetting displaySetting, int startIndex, Color color)
		{
			// Colors every channel from startIndex to the last; BGR, GRB and RGB use it to turn
			// the channels after the first three white.
			for (int c = startIndex; c < displaySetting.Channels.Count; ++c)
				SetChannelColor(displaySetting, c, color);
		}
		private static void SetChannelColor(DisplaySetting displaySetting, int index, Color color)
		{
			// Out-of-range indices are skipped, so the three-color modes still work with fewer
			// than three channels.
			if (index < 0 || index >= displaySetting.Channels.Count)
				return;
			displaySetting.Channels[index].ColorMode = ChannelColorModes.Custom;
			displaySetting.Channels[index].Color = color;
		}

		private void ApplySelection(QuickColorSetupMode mode)
		{
			var displaySetting = owner.Target as DisplaySetting;
			if (displaySetting == null)
				return;

			SaveCurrentColors(displaySetting);
			switch (mode)
			{
				// Channel 0 gets blue and channel 2 gets red, the reverse of RGB.
				case QuickColorSetupMode.BGR:
					SetChannelColor(displaySetting, 2, Colors.Red);
					SetChannelColor(displaySetting, 1, Colors.Lime);
					SetChannelColor(displaySetting, 0, Colors.Blue);
					SetChannelColors(displaySetting, 3, Colors.White);
					break;
				case QuickColorSetupMode.Gray:
					SetChannelColors(displaySetting, 0, Colors.White);
					break;
				case QuickColorSetupMode.GRB:
					SetChannelColor(displaySetting, 1, Colors.Red);
					SetChannelColor(displaySetting, 0, Colors.Lime);
					SetChannelColor(displaySetting, 2, Colors.Blue);
					SetChannelColors(displaySetting, 3, Colors.White);
					break;
				case QuickColorSetupMode.RGB:
					SetChannelColor(displaySetting, 0, Colors.Red);
					SetChannelColor(displaySetting, 1, Colors.Lime);
					SetChannelColor(displaySetting, 2, Colors.Blue);
					SetChannelColors(displaySetting, 3, Colors.White);
					break;
				// In dye mode each channel returns to its OriginalColor.
				case QuickColorSetupMode.Dye:
					for (int i = 0; i < displaySetting.Channels.Count; ++i )
					{
						displaySetting.Channels[i].ColorMode = ChannelColorModes.Dye;
						displaySetting.Channels[i].Color = displaySetting.Channels[i].OriginalColor;
					}
					break;
				case QuickColorSetupMode.Palette:
					if (!string.IsNullOrEmpty(referencePaletteName))
					{
						var palette = ImagePaletteManager.Instance.TryOpen(referencePaletteName);
						if (palette != null)
						{
							// Samples the palette at evenly spaced entries, each centred in its
							// slice; with 256 entries and 3 channels the step is 85, so the
							// channels take entries 42, 127 and 212. With fewer entries than
							// channels the step is 0 and every channel takes entry 0.
							int channels = displaySetting.Channels.Count;
							int pi = palette.Items.Length / channels;
							int pe = pi / 2;
							for (int i = 0; i < displaySetting.Channels.Count; ++i)
							{
								pe = Math.Min(pe, palette.Items.Length - 1);
								displaySetting.Channels[i].ColorMode = ChannelColorModes.Color;
								var entry = palette.Items[pe];
								displaySetting.Channels[i].Color = Color.FromRgb(entry.Red, entry.Green, entry.Blue);
								pe += pi;
							}
						}
					}
					break;
				// Only the color mode changes here; the stored colors are kept for a later mode.
				case QuickColorSetupMode.None:
					for (int i = 0; i < displaySetting.Channels.Count; ++i )
					{
						displaySetting.Channels[i].ColorMode = ChannelColorModes.None;
					}
					break;
				case QuickColorSetupMode.Custom:
					// Restores the colors saved on the first apply and switches each channel to
					// custom mode; saved entries beyond the current channel count are skipped.
					for (int i = 0; i < savedColors.Count; ++i)
					{
						SetChannelColor(displaySetting, i, savedColors[i]);
					}
					break;
			};
		}

		private void SaveCurrentColors(DisplaySetting displaySetting)
		{
			// Later calls keep this first snapshot, so colors set by any later mode never
			// overwrite it.
			if (savedColors.Count == 0)
			{
				// Save only once
				for (int i = 0; i < displaySetting.Channels.Count; ++i)
					savedColors.Add(displaySetting.Channels[i].Color);
			}
		}

	}
}
