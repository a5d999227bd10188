/*
 * Keeps a lazily created collection of channel setups for live acquisition and stores it as a
 * Channels element with one child per channel. Clone and Copy share CloneInternal, which builds a
 * new LiveSetup, duplicates every channel through ChannelSetup.Clone or ChannelSetup.Copy, and
 * then calls SetClone. GetExpectedRange always returns null.
 */
#region Using directives

using System.Diagnostics.CodeAnalysis;

using Zenlelio.Micro.Graphics;
using CyriTix;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro;

#endregion

namespace Zenlelio.Micro.Acquisition
{
	/// <summary>
	/// This class holds the data for the live setup.
	/// </summary>
	public class LiveSetup : DimensionSetup
	{
		/// <summary>
		/// Gets the expected image dimension range that fits this setup.
		/// </summary>
		/// <returns></returns>
		public override ImageDimensionRange GetExpectedRange()
		{
			return null;
		}

		#region ICopyable Members

		/// <summary>
		/// Clones the current instance.
		/// </summary>
		/// <returns></returns>
		public override object Clone()
		{
			return CloneInternal(false);
		}

		/// <summary>
		/// Clones the current instance without id.
		/// </summary>
		/// <returns></returns>
		public object Copy()
		{
			return CloneInternal(true);
		}

		#endregion

		#region Xml Storage

		/// <summary>
		/// Loads the experiment from xml stream.
		/// </summary>
		/// <param name="st">The storage.</param>
		protected override void LoadFromXmlCore(IXStorage st)
		{
			base.LoadFromXmlCore(st);

			IXStorage channelsSt = st.GetElement("Channels");
			// A missing or empty Channels element leaves the collection untouched. The collection
			// is not cleared first, so loaded channels are appended after any already present.
			if (channelsSt != null && channelsSt.HasElements)
			{
				IXStorage[] channelElements = channelsSt.GetElements(null);

				for (int i = 0; i < channelElements.Length; i++)
				{
					ChannelSetup channel = new ChannelSetup();
					Channels.Add(channel);
					channelElements[i].LoadElementData(channel);
				}

			}
		}

		/// <summary>
		/// Saves the experiment to xml stream.
		/// </summary>
		/// <param name="st">The storage.</param>
		protected override void SaveToXmlCore(IXStorage st)
		{
			base.SaveToXmlCore(st);

			// The Channels element is written even when no collection was ever created. A setup
			// without channels therefore saves an empty element, which LoadFromXmlCore skips
			// through its HasElements test.
			IXStorage channelsSt = st.AddElement("Channels");
			if (channels != null)
			{
				foreach (ChannelSetup setup in channels)
				{
					channelsSt.SaveAddElementData("Channel", setup);
				}
			}
		}
		#endregion

	

		#region Private functions

		private object CloneInternal(bool withoutIds)
		{
			LiveSetup setup = new LiveSetup();
			// Reads the backing field rather than Channels, so cloning a setup that has no
			// channels does not create an empty collection on the source.
			if (channels != null)
			{
				foreach (ChannelSetup channel in channels)
				{
					ChannelSetup clonedSetup = null;
					if (withoutIds)
					{
						clonedSetup = (ChannelSetup)channel.Copy();
					}
					else
					{
						clonedSetup = (ChannelSetup)channel.Clone();
					}
					setup.Channels.Add(clonedSetup);
				}
			}

			SetClone(setup, this);
			return setup;
		}
		#endregion

		#region Members

		ChannelSetupCollection channels;

		#region Properties

		/// <summary>
		/// Gets the collection of channel setups.
		/// </summary>
		public ChannelSetupCollection Channels
		{
			get { return (channels ?? (channels = new ChannelSetupCollection())); }
		} 

		#endregion

		#endregion

	}
}
