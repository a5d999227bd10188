using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media.Imaging;
using System.Diagnostics.CodeAnalysis;
using Zenlelio.Micro;

namespace CyriTix.View
{
	/// <summary>
	/// This class is used for settings which influence how the document's image is displayed in contrast
	/// to user settings which are settings the user made which are then stored in the document.
	/// </summary>
	/// <remarks>There maybe more than one DisplaySetting class instance which provides some settings slot serving
	/// as a main setting as well as other temporary ones usually carrying parts of the main settings to apply
	/// temporary settings to it.
	/// Channel settings - an important part of this class's features - are primarily set when connecting a
	/// document to a document view because the channel settings are set loaded from the document and queried
	/// from it's image. The view setting than copy their channel settings - via IChannelsMemento - to an
	/// intermediate display setting instance and then synchronize that one with the document, possibly storing
	/// some channel settings to the document if they are changed by the user in the document view or
	/// by a plugin's GUI. But display settings carry more than channel settings, e.g. IsHistogramLogScaled
	/// is a setting which isn't stored in the document but probably in the application until it (unfortunately)
	/// is spread down to all instances created while the variable had a certain value. Maybe the application
	/// will store these values somewhere specially, maybe it is a display setting so that each new display
	/// setting instance synchronizes the variable down to the document view when one is initialized.
	/// The display setting also temporarily stores some information about the current image like lambda-coding,
	/// what may then influence how the channel settings look like.</remarks>
	[SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Implemented context specific #C3CDA")]
	public class DisplaySetting : BindableObject, IXPersistable
	{
		private int histogramAppearanceModificationId;
		/// <summary>
		/// Keeps the merge state from before the range indicator forced merging off.
		/// </summary>
		private bool mergeChannelsStore;

		private bool showRangeIndicator;
		private bool showLambdaCoded;

        private bool? isHistogramLogScaled;

		private ChannelSettingCollection channels;
		private ChannelSetting selectedChannel;
		private bool lockEvents;

        private QuickColorSetup colorSetup;
		private string histogramRange;

        private LookupTableCollection lookupTables;

        private bool mergeChannels = true;
        private bool showChannelColors = true;
        /// <summary>
        /// The channels that were selected when merging was last turned off, used to restore them
        /// when it is turned back on.
        /// </summary>
        List<ChannelSetting> mergedChannelSelection = new List<ChannelSetting>();

		/// <summary>
		/// Initializes a new instance of the DisplaySetting class.
		/// </summary>
        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors", Justification = "Implemented context specific #C3CDA")]
		public DisplaySetting()
        {
        }

		#region Public properties

        /// <summary>
		/// Gets the collection of channel settings.
		/// </summary>
		public ChannelSettingCollection Channels
        {
            // Created lazily and wired to the change handlers once; SetAndConnectChannels replaces
            // it together with its wiring.
            get
            {
                if (this.channels == null)
                {
                    this.channels = new ChannelSettingCollection();
                    this.channels.CollectionChanged += new NotifyCollectionChangedEventHandler(this.Channels_CollectionChanged);
                    this.channels.CollectionItemPropertyChanged += this.ChannelsItemPropertyChanged;
                }

                return this.channels;
            }
        }

		/// <summary>
        /// Gets the channel color setup instance used to globally set the color mode and color palettes.
		/// </summary>
		public QuickColorSetup ColorSetup
		{
			get
			{
                // The mode is derived from the channels present at first access and is not
                // recomputed afterwards.
                if (this.colorSetup == null)
				{
                    QuickColorSetupMode quickColorSetupMode = this.GetDefaultQuickColorMode();

                    this.colorSetup = new QuickColorSetup(quickColorSetupMode);
                    // A weak owner reference avoids a strong cycle between the setup and this
                    // setting.
                    this.colorSetup.SetOwnerReference(new WeakReference(this));
				}

                return this.colorSetup;
			}
		}

        /// <summary>
        /// Gets or sets a value by which dependent users can identify whether the settings for histogram curve appearance
        /// have been modified.
        /// </summary>
        public int HistogramAppearanceModificationId
        {
            get
            {
                return this.histogramAppearanceModificationId;
            }

            set
            {
                this.histogramAppearanceModificationId = value;
                this.OnPropertyChanged("HistogramAppearanceModificationId");
            }
        }

		/// <summary>
        /// Gets or sets a bool value indicating whether only one channel can be selected at once.
		/// </summary>
		public bool IsSingleChannelSelectable
		{
            get;
            set;
		}

		/// <summary>
        /// Gets or sets whether channel settings reload is locked when connecting to a new document.
		/// </summary>
		public bool IsUpdateOnLoadLocked
		{
            get;
            set;
		}

        /// <summary>
        /// Gets or sets whether the image is lambda-coded.
        /// </summary>
        public bool IsLambdaCoded
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether the current image is part of an xt image.
        /// </summary>
        public bool IsXTImage
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether the current image is flipped.
        /// </summary>
        public bool IsXTImageMirrored
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether the lambda coded channels ("up to four lambdas to RGB conversion") should shown (and the other ones hidden).
        /// </summary>
		public bool ShowLambdaCoded
		{
            get
            {
                return this.showLambdaCoded;
            }

            set
            {
                if (this.showLambdaCoded == value)
                {
                    return;
                }

                this.showLambdaCoded = value;
                // Lambda coding and the range indicator exclude each other; turning lambda coding
                // off also turns merging off.
                if (value)
                {
                    ShowRangeIndicator = false;
                }
                else
                {
                    // MergeChannels is disabled if this.IsLambdaCoded && !this.ShowLambdaCoded.
                    this.MergeChannels = false;
                }

                this.OnPropertyChanged("IsMergeChannelsEnabled");

                ChannelColorModes newMode = this.showLambdaCoded ? ChannelColorModes.Palette : ChannelColorModes.Color;

                for (int i = 0; i < this.Channels.Count; i++)
                {
                    this.Channels[i].ColorMode = newMode;
                }

                this.OnPropertyChanged("ShowLambdaCoded");
            }
		}

        /// <summary>
        /// Gets or sets the selected channel.
        /// </summary>
        public ChannelSetting SelectedChannel
        {
            get
            {
                return this.selectedChannel;
            }

            set
            {
                // Null is ignored, so once a channel is selected this setter cannot clear it;
                // SynchronizeFrom assigns null only when no channel is selected yet.
                if (this.selectedChannel != value && value != null)
                {
                    this.selectedChannel = value;
					++this.HistogramAppearanceModificationId;

                    if (!this.IsSingleChannelSelectable)
                    {
                        foreach (ChannelSetting c in this.Channels)
                        {
                            if (!this.mergeChannels)
                            {
                                // Without merging, selection is exclusive; with merging, the new
                                // channel is added to those already selected.
                                c.IsSelected = c == this.SelectedChannel;
                            }
                            else if (c == this.SelectedChannel)
                            {
                                c.IsSelected = true;
                            }
                        }
                    }

                    this.OnPropertyChanged("SelectedChannel");
                }
            }
        }

        /// <summary>
        /// Gets or sets whether selected channels are merged.
        /// </summary>
        public bool MergeChannels
        {
            get
            {
                return this.mergeChannels;
            }

            set
            {
                if (this.mergeChannels != value)
                {
                    this.mergeChannels = value;

                    if (!this.IsSingleChannelSelectable)
                    {
                        if (!value)
                        {
                            this.mergedChannelSelection.Clear();
                            // Turning merge off keeps the first selected channel as the selection
                            // and remembers all of them; turning it back on reselects the
                            // remembered ones.
                            bool haveSelectedFirst = false;
                            // Save last state of merged selection and possibly disable all selected channels but first ones.
                            foreach (ChannelSetting c in this.Channels)
                            {
                                if (c.IsSelected)
                                {
                                    this.mergedChannelSelection.Add(c);

                                    if (!haveSelectedFirst)
                                    {
                                        // Assigns the field directly, so no SelectedChannel change
                                        // and no histogram bump are raised here.
                                        this.selectedChannel = c;
                                        haveSelectedFirst = true;
                                    }
                                    else
                                    {
                                        c.IsSelected = false;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Restore last state of merged selection.
                            foreach (ChannelSetting c in this.Channels)
                            {
                                if (this.mergedChannelSelection.Contains(c))
                                {
                                    c.IsSelected = true;
                                }
                            }
                        }
                    }

                    this.OnPropertyChanged("MergeChannels");
                }
            }
        }

        /// <summary>
		/// Gets or sets whether channel colors are shown.
		/// </summary>
		public bool ShowChannelColors
		{
			get
			{
                return this.showChannelColors;
            }

			set
			{
                if (this.showChannelColors != value)
                {
                    this.showChannelColors = value;
                    this.OnPropertyChanged("ShowChannelColors");
                }
            }
		}

		/// <summary>
		/// Gets a value whether the channel collection contains more than one element.
		/// </summary>
		public bool IsMultiChannel
		{
			[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Implemented context specific #C3CDA")]
			get
			{
				if (this.channels == null)
				{
					return false;
				}

				if (this.channels.Count <= 1)
				{
					return false;
				}

				return true;
			}
		}

		/// <summary>
		/// Gets a value indication whether the merge channels setting may be changed.
		/// The merge channels settings is indepenent from the add-in setting a MergeChannels could have.
		/// When there is only one channel to display merge channels may not be possible because they wouldn't
		/// have any effect.
		/// </summary>
		public bool IsMergeChannelsEnabled
		{
			[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Implemented context specific #C3CDA")]
			get
			{
				return this.IsMultiChannel && !this.ShowRangeIndicator && (!this.IsLambdaCoded || this.ShowLambdaCoded);
			}
		}

		/// <summary>
		/// Gets a value whether small channel buttons should be set.
		/// </summary>
		public bool ShowSmallChannelButtons
		{
			get
			{
				int count = 0;
				
				foreach (ChannelSetting s in this.Channels)
				{
					if (s.IsAvailable)
					{
						count++;
					}
				}

				// More than 7 available channels switches to small buttons.
				return count > 7;
			}
		}

		/// <summary>
		/// Gets or sets a value whether the channel indicators (with <c>-</c> if there is now channel at that index
		/// and a highlighted one for the selected channel) should be shown.
		/// </summary>
		public bool ShowRangeIndicator
		{
			[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Implemented context specific #C3CDA")]
			get
			{
				return this.showRangeIndicator;
			}

			set
			{
				if (this.showRangeIndicator != value)
				{
					this.showRangeIndicator = value;

					if (value)
					{
						// Must run before the merge state is stored below, because ShowLambdaCoded
						// can itself clear MergeChannels.
						ShowLambdaCoded = false;
					}

					this.OnPropertyChanged("ShowRangeIndicator");

					if (this.showRangeIndicator)
					{
						// MergeChannels is disabled while ShowRangeIndicator is true.
						this.mergeChannelsStore = this.mergeChannels;
						// The stored value is restored when the indicator turns off.
						this.MergeChannels = false;
					}
					else
					{
						this.MergeChannels = this.mergeChannelsStore;
					}

					this.OnPropertyChanged("IsMergeChannelsEnabled");
				}
			}
		}

		/// <summary>
		/// Gets or sets the currently chosen histogram range for displaying single channel histograms or which range indicator (a channel slider) to highlight.
		/// The channel settings filter out all channel settings which have the same appearances (like same histogram range) so that only shown ones are filtered.
		/// </summary>
		public string HistogramRange
		{
			get
			{
				return this.histogramRange;
			}

			set
			{
				if (this.histogramRange != value)
				{
					this.histogramRange = value;
					this.OnPropertyChanged("HistogramRange");
				}
			}
		}

		/// <summary>
		/// Gets or sets a value whether the histogram curves y-axis is logarithmically scaled.
		/// </summary>
        public bool? IsHistogramLogScaled
		{
			get
			{
                return this.isHistogramLogScaled;
			}

			set
			{
                bool? oldValue = this.isHistogramLogScaled;
                if (oldValue != value)
				{
                    this.isHistogramLogScaled = value;
                    this.OnPropertyChanged("IsHistogramLogScaled");
				}
			}
		}

        /// <summary>
        /// Gets a value indicating whether weights are enabled.
        /// </summary>
        public bool IsWeightEnabled
        {
            get
            {
                // Weights matter only when at least two selected channels are merged; the loop
                // stops at the second one found.
                if (this.mergeChannels)
                {
                    int selectCount = 0;

                    foreach (var c in this.Channels)
                    {
                        if (c.IsSelected)
                        {
                            selectCount++;

                            if (selectCount > 1)
                            {
                                return true;
                            }
                        }
                    }
                }

                return false;
            }
        }

		/// <summary>
		/// Gets the collection of known LUTs.
		/// </summary>
		[SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Implemented context specific #C3CDA")]
		public LookupTableCollection LookupTables
		{
			get
            {
                // Stays null until the attachments are known, so callers must handle null.
                if (this.lookupTables == null && this.ContainerAttachments != null)
				{
                    this.lookupTables = new LookupTableCollection();
                    this.lookupTables.TryInitialize(this.ContainerAttachments);
                }

                return this.lookupTables;
			}
		}

        internal BinaryDataCollection ContainerAttachments { get; set; }
        #endregion
        
        #region Public methods
		/// <summary>
		/// Sets the specified channel at the given index.
		/// </summary>
		/// <param name="index">The index.</param>
		/// <param name="channel">The channel.</param>
        public void SetChannel(int index, ChannelSetting channel)
		{
            this.Channels.SetAt(index, channel);
            this.OnPropertyChanged("IsMultiChannel");
            this.OnPropertyChanged("IsMergeChannelsEnabled");
            this.OnPropertyChanged("ShowSmallChannelButtons");
		}

		/// <summary>
		/// Clones this instance.
		/// </summary>
		public DisplaySetting Clone()
		{
			DisplaySetting result = new DisplaySetting();

			// The channels are set before the flags so that the flag setters act on the cloned
			// channels.
			result.SetAndConnectChannels(this.Channels.Clone());

			result.ShowRangeIndicator = this.showRangeIndicator;
            result.MergeChannels = this.mergeChannels;
            result.ShowChannelColors = this.showChannelColors;
			result.IsHistogramLogScaled = this.isHistogramLogScaled;
			result.IsLambdaCoded = this.IsLambdaCoded;
			// Assigns the field to avoid the setter, which would reset channel color modes and
			// merge state on the clone.
			result.showLambdaCoded = this.showLambdaCoded;
            // The lookup tables are shared with the clone, not copied.
            result.lookupTables = this.lookupTables;

			return result;
        }

        /// <summary>
        /// Gets the bitmap source to render the current image with the current display settings using the specified ImageAccessor.
        /// </summary>
        /// <param name="imageAccessor">The optional image accessor to use for rendering instead of the container image accessor.</param>
        /// <param name="bounds">The pixel bounds relative to the imageAccessor</param>
        /// <param name="scale">The optional scale at which the image is to be rendered.</param>
        /// <returns></returns>
        public BitmapSource GetBitmapSource(ImageAccessor imageAccessor, SubsetBounds bounds, double scale)
		{
			return BitmapHelper.CreateBitmapSource(imageAccessor, bounds, this, scale);
		}

		/// <summary>
		/// Raises change notifications indicating that ChannelsSettings have changed. This method is
		/// typically used by dependent views like histogram curve rendering to be refreshed upon a
		/// change notification.
		/// </summary>
		/// <param name="imageAccessor">The current image accessor for gathering the new histogram.</param>
		public void TriggerHistogramCurveUpdate(ImageAccessor imageAccessor)
		{
			this.SetCurrentImageAccessor(imageAccessor);

			this.RaisePropertyChanged("HistogramAppearanceModificationId");
		}

		/// <summary>
        /// Sets the specified image accessor to gather histogram ImageDatsa and intialize each channel setting in a document display setting.
        /// </summary>
        /// <param name="imageAccessor">The current image accessor for gathering the new histogram.</param>
        public void SetCurrentImageAccessor(ImageAccessor imageAccessor)
        {
            // Each channel gets an accessor for a single C slice. Example: with StartC 2 and three
            // channels, the slices start at C 2, 3 and 4.
            int offsetC = 0;
            // Set bounds once and adjust StartC
            var bounds = imageAccessor.Bounds.Clone();
            bounds.SizeC = 1;
            foreach (var c in this.Channels)
            {
                bounds.StartC = offsetC + imageAccessor.Bounds.StartC;
                var channelImageAccessor = imageAccessor.CreateAccessor(bounds);
                c.SetCurrentImageAccessor(channelImageAccessor);
                offsetC++;
            }

            // Change notification for channel functions requiring a ImageAccessor instance (e.g. Gather Min/Max values).
            this.OnPropertyChanged("CurrentImageAccessor");
        }

		/// <summary>
        /// Clears the current image accessor for each channel setting.
        /// </summary>
        public void RemoveCurrentImageAccessor()
		{
            if (this.channels != null)
            {
                foreach (var c in this.Channels)
                {
                    c.SetCurrentImageAccessor(null);
                }
            }
            
            this.OnPropertyChanged("CurrentImageAccessor");
        }

        #endregion

        #region IXPersistable Members

        /// <summary>
        /// Loads the user settings from XML storage.
        /// </summary>
        /// <param name="st">The XML storage node.</param>
        public void LoadFromXml(IXStorage st)
        {
            // If an exception occurs here (e.g. because a plugin window is currently open and
            // has displayed channel settings GUI which doesn't expect that the channels will
            // be reloaded, there would be no way - except killing the application - to get
            // back to an image stack document having an opened plugin window.
            if (!this.IsUpdateOnLoadLocked)
            {
                // A missing MergeChannels or ShowRangeIndicator attribute falls back to its default;
                // a missing HistogramRange keeps its current value. ShowRangeIndicator is loaded
                // before MergeChannels so that restoring the merge state when the indicator turns
                // off does not replace the loaded value.
                this.ShowRangeIndicator = st.GetAttributeValue("ShowRangeIndicator", false);
                this.MergeChannels = st.GetAttributeValue("MergeChannels", true);
                this.HistogramRange = st.GetAttributeValue("HistogramRange", this.histogramRange);

                st.LoadElementData("Channels", this.Channels);
            }
        }

        /// <summary>
        /// Saves the user settings to XML storage.
        /// </summary>
        /// <param name="st">The XML storage node.</param>
        public void SaveToXml(IXStorage st)
        {
            st.RemoveNodes();

            // Only values that differ from the defaults are written, matching the fallback used
            // when loading.
            if (!this.MergeChannels)
            {
                st.SetAttributeValue("MergeChannels", this.mergeChannels);
            }

            if (this.ShowRangeIndicator)
            {
                st.SetAttributeValue("ShowRangeIndicator", this.showRangeIndicator);
            }

            if (!string.IsNullOrEmpty(this.histogramRange))
            {
                st.SetAttributeValue("HistogramRange", this.histogramRange);
            }

            st.SaveElementData("Channels", this.Channels);
        }
		#endregion IXPersistable Members

		/// <summary>
		/// Merges the specified channel settings into this instance.
		/// </summary>
		/// <param name="other">The other channel settings.</param>
		public void Merge(DisplaySetting other)
		{
			this.ShowRangeIndicator = other.showRangeIndicator;
            this.MergeChannels = other.mergeChannels;
            this.ShowChannelColors = other.showChannelColors;

			if (other.channels != null)
			{
				this.Channels.Merge(other.channels);
			}
		}

        /// <summary>
        /// Merges the specified channel settings into this instance.
        /// </summary>
        /// <param name="other">The other channel settings.</param>
        public void Merge(DisplaySetting other, bool mergeColorSetting, bool mergeSelectionState)
        {
            this.ShowRangeIndicator = other.showRangeIndicator;
            this.MergeChannels = other.mergeChannels;
            this.ShowChannelColors = other.showChannelColors;

            // Channels are paired by position; the extra channels on the longer side are left
            // unchanged.
            int minLen = Math.Min(this.Channels.Count, other.Channels.Count);
            for (int i = 0; i < minLen; i++)
            {
                this.Channels[i].Merge(other.Channels[i], mergeColorSetting, mergeSelectionState);
            }
        }

        /// <summary>
        /// Merges the specified channel settings into this instance.
        /// </summary>
        /// <param name="other">The other channel settings.</param>
        public void MergeByName(DisplaySetting other, bool mergeColorSetting)
        {
            // A later channel with a duplicate name replaces the earlier one in the map.
            Dictionary<string, ChannelSetting> channelNames = new Dictionary<string, ChannelSetting>();
            List<ChannelSetting> unknownChannelList = new List<ChannelSetting>();

            foreach (ChannelSetting c in this.Channels)
            {
                channelNames[c.Name] = c;
            }

            {
            	ChannelSetting found;
            	foreach (ChannelSetting c in other.Channels)
            	{
            		if (channelNames.TryGetValue(c.Name, out found))
            		{
            			found.Merge(c, mergeColorSetting, false);
            			channelNames.Remove(c.Name);
            		}
            		else
            		{
            			unknownChannelList.Add(c);
            		}
            	}
            }

            int unknownChannelPos = 0;

            // Channels left unmatched are paired, in dictionary order, with the other side's
            // unmatched channels until either list runs out.
            foreach (KeyValuePair<string, ChannelSetting> pair in channelNames)
            {
                if (unknownChannelPos >= unknownChannelList.Count)
                {
                    break;
                }

                pair.Value.Merge(unknownChannelList[unknownChannelPos], mergeColorSetting, false);
                unknownChannelPos++;
            }
        }

        /// <summary>
        /// Resets self's Channels' data mapping range set by Range property according to range of ImageAccessor.BitCount, ignoring possible dynamic ranges 
        /// stored in container.
        /// </summary>
		public void ResetDataMapping()
		{
            foreach (ChannelSetting c in this.Channels)
            {
                c.Reset();
            }
		}

        /// <summary>
        /// Resets self's channels' data mapping range set by Range property according to the specified range, ignoring possible dynamic ranges stored in container.
        /// </summary>
        /// <param name="rangeLow"></param>
        /// <param name="rangeHigh"></param>
		public void ResetDataMapping(double rangeLow, double rangeHigh)
		{
            foreach (ChannelSetting c in this.Channels)
            {
                c.Reset(rangeLow, rangeHigh);
            }
		}

        /// <summary>
        /// Initializes the display setting's session attributes (like channel names).
        /// </summary>
        /// <param name="componentBitCount">The <see cref="ImageComponentBitCount" /> value.</param>
        /// <param name="pixelType">The image's ImageAccessor.PixelType value. It determines whether PixelRangeDynamicMin/PixelRangeDynamicMax are used.</param>
        public void InitializeRange(int componentBitCount, PixelType pixelType)
        {
            foreach (ChannelSetting c in this.Channels)
            {
                c.InitializeRange(componentBitCount, pixelType);
            }
        }

        /// <summary>
        /// Sets the histogram range in here and downwards in all channel settings. Usually set before the "histogram range" drop down list gets updated.
        /// </summary>
        /// <param name="bitCount"></param>
        public void SetHistogramRange(int bitCount)
        {
            // Example: with bitCount 12 and a channel high value of 65535, maxRange = 4096 / 65536
            // = 0.0625. Channels with a high value of 255 or less keep 1.
            double maxValue = Math.Pow(2, bitCount) - 1;
            foreach (ChannelSetting c in this.Channels)
            {
                double maxRange = 1;
                if (c.ComponentHighValue > 255)
                {
                    maxRange = Math.Min(1, (maxValue + 1) / (c.ComponentHighValue + 1));
                }
                c.SetHistogramRange(0, maxRange);
            }
        }

        /// <summary>
        /// Synchronizes settings from an image container ImageAccessor instance.
        /// </summary>
        /// <param name="imageContainer">The current image container.</param>
        /// <param name="bounds">The current view bounds.</param>
        public void SynchronizeFrom(IImageContainer imageContainer, SubsetBounds bounds)
        {
            if (imageContainer == null)
        	{
                return;
            }

            if (imageContainer.Attachments != null)
            {
                BinaryData lutData = imageContainer.Attachments.Find("LookupTables");
                if (lutData != null)
                {
                    this.lookupTables = new LookupTableCollection();
                    this.lookupTables.Initialize(lutData);
                }
            }

            this.Channels.SynchronizeFrom(imageContainer, bounds);

            // Select a single channel if none was selected yet or the selected channel is no more available in the new document.
            if (this.selectedChannel == null || !this.Channels.Contains(this.selectedChannel))
            {
				if (this.Channels.Count > 0)
				{
					bool haveSelected = false;

					foreach (ChannelSetting c in this.Channels)
					{
						if (c.IsSelected)
						{
							this.SelectedChannel = c;
							haveSelected = true;
							break;
						}
					}

					if (!haveSelected)
					{
						this.SelectedChannel = this.Channels[0];
					}
				}
				else
				{
					this.SelectedChannel = null;
				}
			}
        }

        public void SelectRange(int startC, int sizeC)
        {
            try
            {
                // A start at or past the channel count leaves the channels unchanged. Channels
                // outside the range become unselected and also unavailable.
                if (startC < this.Channels.Count)
                {
                    // Locked so the per-channel selection rules in ChannelsItemPropertyChanged do
                    // not undo the range being set.
                    this.lockEvents = true;

                    for (int i = 0; i < this.channels.Count; i++)
                    {
                        bool isSelected = i >= startC && i < (startC + sizeC);

                        this.channels[i].IsSelected = isSelected;
                        this.channels[i].IsAvailable = isSelected;
                    }

                    this.SelectedChannel = this.channels[startC];

                    this.OnPropertyChanged("ShowSmallChannelButtons");
                }
            }
            finally
            {
                // Always resets to false, even if the lock was held before this call.
                this.lockEvents = false;
            }
        }

        protected override void FreezeEventsCore(bool freeze)
        {
            base.FreezeEventsCore(freeze);

            if (this.channels != null)
            {
                this.channels.FreezeEvents(freeze);
            }
        }

		#region ChannelSettings events
        
        private void ChannelsItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (this.lockEvents)
            {
                return;
            }

            ChannelSetting channel = sender as ChannelSetting;

            if (channel != null && !this.IsSingleChannelSelectable)
            {
                // Locked while the handler changes IsSelected on other channels, so those changes
                // are not handled again recursively.
                this.lockEvents = true;

                if (channel.IsSelected)
                {
                    // If MergeChannels is false make sure only one channel setting has IsSelected set to true.
                    if (!this.mergeChannels)
                    {
                        foreach (ChannelSetting c in this.Channels)
                        {
                            if (c != channel)
                            {
                                c.IsSelected = false;
                            }
                        }

                        this.SelectedChannel = channel;
                    }
                }
                else
                {
                    // If all IsSelected values of all channel settings are false let sender itself be selected.
                    bool selected = false;

                    foreach (ChannelSetting c in this.Channels)
                    {
                        if (c.IsSelected)
                        {
                            selected = true;
                            break;
                        }
                    }

                    // Keeps at least one channel selected by re-selecting the channel that was
                    // just cleared.
                    if (!channel.IsSelected && !selected)
                    {
                        channel.IsSelected = true;
                    }
                }

                this.lockEvents = false;

                switch (e.PropertyName)
                {
                    case "Low":
                    case "High":
                    case "Gamma":
                    case "Weight":
                        this.SetModified();
                        break;

                    case "Color":
                    case "ColorMode":
                    case "PaletteName":
                        this.SetModified();
                        break;

                    case "IsSelected":
                        if (this.MergeChannels)
                        {
                            this.OnPropertyChanged("SelectedChannel");
                        }

                        this.OnPropertyChanged("IsWeightEnabled");
                        this.SetModified();
                        break;

                    case "SplinePoints":
                    case "IsSplineMode":
                        this.SetModified();
                        break;

                    case "Name":
                    case "Description":
                    case "IsAutoApplyEnabled":
                        this.SetModified();
                        break;

                    case "ActualPalette":
                    case "HistogramRange":
                        // Since HistogramRange is part of display setting's Channel[i].
                        this.HistogramAppearanceModificationId += 1;
                        break;

                    case "LowerBestFitThreshold":
                    case "UpperBestFitThreshold":
                    case "":
                        this.SetModified();
                        break;

                    default:
                        break;
                }
            }
        }
		#endregion

		#region Nested channels initialization

        private void SetAndConnectChannels(ChannelSettingCollection channels)
        {
            // The old collection's CollectionChanged handler is not removed here, only its item
            // handler.
            if (this.channels != null)
            {
                this.channels.CollectionItemPropertyChanged -= this.ChannelsItemPropertyChanged;
            }

            this.channels = channels;
            this.channels.CollectionChanged += new NotifyCollectionChangedEventHandler(this.Channels_CollectionChanged);
            
            if (this.channels != null)
            {
                this.channels.CollectionItemPropertyChanged += this.ChannelsItemPropertyChanged;
            }

            this.OnPropertyChanged("IsMultiChannel");
            this.OnPropertyChanged("IsMergeChannelsEnabled");
            this.OnPropertyChanged("ShowSmallChannelButtons");
		}

		private void Channels_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// Exclude indexer setter events, AddAll does Reset which is then consumed by AddRange events.
			// IsMultiChannel, IsMergeChannelsEnabled should be recaulcuated when new channels are set.
			if (e.OldItems == null || e.NewItems == null || (e.NewItems.Count != e.OldItems.Count))
			{
                this.OnPropertyChanged("IsMultiChannel");
                this.OnPropertyChanged("IsMergeChannelsEnabled");
                this.OnPropertyChanged("ShowSmallChannelButtons");
			}
		}
		#endregion

        /// <summary>
        /// Gets a value indicating the intended QuickColorSetupMode for the current channel setting values.
        /// </summary>
        /// <returns>The intended QuickColorSetupMode.</returns>
        private QuickColorSetupMode GetDefaultQuickColorMode()
        {
            // The loop yields None if any channel is None, otherwise Custom.
            var resultMode = QuickColorSetupMode.Custom;

            foreach (ChannelSetting c in this.Channels)
            {
                ChannelColorModes setMode = c.ColorMode;

                if (setMode == ChannelColorModes.None)
                {
                    resultMode = QuickColorSetupMode.None;
                }
                else if (resultMode != QuickColorSetupMode.Custom && resultMode != QuickColorSetupMode.None)
                {
                    resultMode = QuickColorSetupMode.Custom;
                }
            }

            return resultMode;
        }
	}
}
