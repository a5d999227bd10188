using System;
using System.Collections.Generic;
using Zenlelio.Micro;
using CyriTix;
using Zenlelio.Micro.Metadata;

namespace CyriTix.View
{
	/// <summary>A channel setting collection.</summary>
	public class ChannelSettingCollection : FreezableBindableObjectCollection<ChannelSetting>, IXPersistable
	{
		#region public properties

		/// <summary>Gets the <see cref="ChannelSetting"/>.</summary>
		/// <param name="channelName">Name of the channel.</param>
		/// <value>The <see cref="ChannelSetting"/>.</value>
		public ChannelSetting this[string channelName]
		{
			get
			{
				foreach (ChannelSetting channelSetting in this)
				{
					// Returns the first match by name; duplicate names hide the later entries, and
					// no match gives null.
					if (channelSetting.Name == channelName)
					{
						return channelSetting;
					}
				}

				return null;
			}
		}

		#endregion public properties

		#region public members

		/// <summary>Gets the index of an item.</summary>
		/// <param name="channelName">Name of the channel.</param>
		/// <returns>The index of the item or -1 if it cannot be found.</returns>
		public int IndexOf(string channelName)
		{
			// Goes through the name indexer and then the item overload, so this gives the index of
			// the first setting with that name.
			ChannelSetting c = this[channelName];

			if (c == null)
			{
				return -1;
			}

			return this.IndexOf(c);
		}

		/// <summary>Opens by identifier.</summary>
		/// <param name="id">The identifier.</param>
		/// <returns>A ChannelSetting.</returns>
		public ChannelSetting OpenById(string id)
		{
			foreach (var item in this)
			{
				if (item.Id == id)
				{
					return item;
				}
			}

			// create a new setting if needed
			ChannelSetting channelSetting = new ChannelSetting();
			// Unknown ids add a new setting with default values; FindById returns null instead.
			channelSetting.Id = id;
			this.Add(channelSetting);
			return channelSetting;
		}

		/// <summary>Finds the first ChannelSetting with the given identifier.</summary>
		/// <param name="id">The channel setting id.</param>
		/// <returns>A ChannelSetting.</returns>
		public ChannelSetting FindById(string id)
		{
			foreach (var item in this)
			{
				if (item.Id == id)
				{
					return item;
				}
			}

			return null;
		}

		/// <summary>Synchronize from the given <see cref="IImageContainer"/>.</summary>
		/// <param name="imageContainer">The image container.</param>
		/// <param name="bounds">The <see cref="SubsetBounds"/> to use or null to use the <paramref name="imageContainer"/>'s
		/// bounds.</param>
		public void SynchronizeFrom(IImageContainer imageContainer, SubsetBounds bounds)
		{
			if (bounds == null)
			{
				bounds = imageContainer.Bounds;
			}

			// Loops from 0, not StartC, so channels before the subset also get an id, a name and a
			// dye name; for example StartC 2 and SizeC 3 fill indices 0 to 4.
			for (int i = 0, max = bounds.SizeC + bounds.StartC; i < max; ++i)
			{
				if (i >= this.Count)
				{
					this.Add(new ChannelSetting());
				}

				if (string.IsNullOrEmpty(this[i].Id))
				{
					this[i].AssignIdForIndex(i);
				}

				if (string.IsNullOrEmpty(this[i].Name))
				{
					this[i].AssignDefaultNameForIndex(i);
				}

				if (string.IsNullOrEmpty(this[i].DyeName))
				{
					this[i].DyeName = "Dye" + (i + 1);
				}
			}

			int componentBitCount = 0;
			List<ChannelSetting> touched = new List<ChannelSetting>();

			// Load default from metadata
			if (imageContainer.Metadata.Information.Image.HasDimensions && imageContainer.Metadata.Information.Image.Dimensions.HasChannels)
			{
				DimensionChannelMetadataCollection metaChannels = imageContainer.Metadata.Information.Image.Dimensions.Channels;

				foreach (ChannelSetting channelSetting in this)
				{
					// Metadata is matched by the setting's Id, so the ids given above,
					// "Channel:n", must match the metadata channel ids.
					DimensionChannelMetadata channelMetadata = metaChannels.Find(channelSetting.Id);
					channelSetting.DimensionChannel = channelMetadata;

					if (channelMetadata != null)
					{
						if (channelMetadata.HasDetectorSettings && imageContainer.Metadata.Information.HasInstrument)
						{
							InstrumentDetectorMetadata dimDetector = channelMetadata.DetectorSettings.GetDetector(imageContainer.Metadata.Information.Instrument);
							if (dimDetector != null)
							{
								channelSetting.DetectorGammaDefault = dimDetector.GammaDefault;
							}
						}

						bool adjustLowAndHigh = false;
						// Metadata replaces the name, colours and gamma only while the name is
						// still empty or generated, so names set by the user stay.
						if (string.IsNullOrEmpty(channelSetting.Name) || channelSetting.HasDefaultName)
						{
							if (!string.IsNullOrEmpty(channelMetadata.Name))
							{
								adjustLowAndHigh = true;
								channelSetting.Name = channelMetadata.Name;
								channelSetting.Color = channelMetadata.Color;
								channelSetting.OriginalColor = channelMetadata.Color;
								channelSetting.Gamma = DataMapping.GetDefaultGamma(channelMetadata.PixelType);
							}
						}

						if (channelMetadata.HasComponentBitCount)
						{
							// The last channel that has a bit count supplies the fallback used for
							// untouched channels, unless the image-level count replaces it.
							componentBitCount = channelMetadata.ComponentBitCount;

							if (adjustLowAndHigh)
							{
								channelSetting.AdjustLowAndHigh(componentBitCount, channelMetadata.PixelType);
							}

							channelSetting.InitializeRange(componentBitCount, channelMetadata.PixelType);
							// Channels set up from their own bit count are left out of the shared
							// range setup below.
							touched.Add(channelSetting);
						}

						if (!double.IsNaN(channelMetadata.EmissionWavelength))
						{
							channelSetting.DyeMaxEmission = channelMetadata.EmissionWavelength;
						}

						if (!double.IsNaN(channelMetadata.ExcitationWavelength))
						{
							channelSetting.DyeMaxExcitation = channelMetadata.ExcitationWavelength;
						}

						if (!string.IsNullOrEmpty(channelMetadata.DyeId))
						{
							channelSetting.DyeId = channelMetadata.DyeId;
						}

						if (!string.IsNullOrEmpty(channelMetadata.DyeDatabaseId))
						{
							// Guid.Parse throws on an id that does not parse.
							channelSetting.DyeDatabaseId = Guid.Parse(channelMetadata.DyeDatabaseId);
						}
					}
				}
			}

			// Load component bit count
			if (imageContainer.Metadata.Information.HasImage && imageContainer.Metadata.Information.Image.ComponentBitCount > 0)
			{
				componentBitCount = imageContainer.Metadata.Information.Image.ComponentBitCount;
			}

			if (componentBitCount == 0)
			{
				// If no metadata gives a bit count, it comes from the container's pixel type.
				componentBitCount = PixelHelper.GetComponentBitCount(imageContainer.PixelType);
			}

			foreach (ChannelSetting channelSetting in this)
			{
				if (!touched.Contains(channelSetting))
				{
					channelSetting.InitializeRange(componentBitCount, imageContainer.PixelType);
				}
			}
		}

		/// <summary>Sets a size.</summary>
		/// <param name="size">The size.</param>
		public void SetSize(int size)
		{
			// Grow first and then trim from the end; new entries get ids by index but no name.
			for (int i = this.Count; i < size; ++i)
			{
				ChannelSetting cs = new ChannelSetting();
				cs.AssignIdForIndex(i);
				this.Add(cs);
			}

			for (int i = this.Count - 1; i >= size; --i)
			{
				this.RemoveAt(i);
			}
		}

		/// <summary>Sets the ChannelSetting at the given index.</summary>
		/// <param name="index">Zero-based index of the.</param>
		/// <param name="channelSetting">The channel setting.</param>
		public void SetAt(int index, ChannelSetting channelSetting)
		{
			if (index >= this.Count)
			{
				// Pads with default settings up to index and then appends, so the new setting ends
				// up at position index.
				this.SetSize(index);
				this.Add(channelSetting);
			}
			else
			{
				this[index] = channelSetting;
			}
		}

		/// <summary>Clones this object.</summary>
		/// <returns>A copy of this object.</returns>
		public ChannelSettingCollection Clone()
		{
			ChannelSettingCollection other = new ChannelSettingCollection();

			foreach (ChannelSetting channel in this)
			{
				other.Add(channel.Clone());
			}

			return other;
		}

		/// <summary>Merges the other collection into this object.</summary>
		/// <param name="other">The other collection.</param>
		public void Merge(ChannelSettingCollection other)
		{
			int thisCount = this.Items.Count;

			foreach (ChannelSetting channel in other)
			{
				// Pairs channels by position; for duplicate references IndexOf returns the first
				// position.
				int index = other.IndexOf(channel);
				if (index < thisCount)
				{
					this[index].Merge(channel, true, true);
				}
				else
				{
					this.Add(channel.Clone());
				}
			}
		}

		/// <summary>Merge by identifier.</summary>
		/// <param name="other">The other.</param>
		/// <param name="intersect">If true, removes those channels that are not present in the other merge set.</param>
		public void MergeById(ChannelSettingCollection other, bool intersect)
		{
			Dictionary<string, ChannelSetting> thisById = new Dictionary<string, ChannelSetting>();
			Dictionary<string, ChannelSetting> otherById = new Dictionary<string, ChannelSetting>();

			foreach (ChannelSetting cs in other)
			{
				// With duplicate ids the last one wins, and the earlier ones are never merged.
				otherById[cs.Id] = cs;
			}

			foreach (ChannelSetting cs in this)
			{
				thisById[cs.Id] = cs;
			}

			foreach (KeyValuePair<string, ChannelSetting> kvp in otherById)
			{
				if (thisById.ContainsKey(kvp.Key))
				{
					thisById[kvp.Key].Merge(kvp.Value, true, true);
				}
				else
				{
					// Clones are appended, so the two collections never share setting objects.
					this.Add(kvp.Value.Clone());
				}
			}

			if (intersect == true)
			{
				foreach (KeyValuePair<string, ChannelSetting> kvp in thisById)
				{
					if (otherById.ContainsKey(kvp.Key) == false)
					{
						// Removing while iterating the dictionary is allowed because the
						// collection, not the dictionary, is changed.
						this.Remove(kvp.Value);
					}
				}
			}
		}

		/// <summary>Loads from XML.</summary>
		/// <param name="st">The storage.</param>
		public void LoadFromXml(IXStorage st)
		{
			// Clears first, so loading replaces the collection; each Channel element becomes a new
			// setting in document order.
			this.Clear();
			foreach (IXStorage subNode in st.GetElements("Channel"))
			{
				ChannelSetting channel = new ChannelSetting();
				subNode.LoadElementData(channel);
				this.Add(channel);
			}
		}

		/// <summary>Saves to XML.</summary>
		/// <param name="st">The storage.</param>
		public void SaveToXml(IXStorage st)
		{
			// Removes the existing child nodes first so that saving twice does not leave duplicate
			// Channel elements.
			st.RemoveNodes();
			foreach (ChannelSetting channel in this)
			{
				st.SaveAddElementData("Channel", channel);
			}
		}

		/// <summary>Removes the at described by index.</summary>
		/// <param name="index">Zero-based index of the.</param>
		protected override void RemoveItem(int index)
		{
			base.RemoveItem(index);
		}
		#endregion public members
	}
}
