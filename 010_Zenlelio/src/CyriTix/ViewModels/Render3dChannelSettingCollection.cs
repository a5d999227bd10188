/*
 * Holds the per-channel 3D settings keyed by channel, watches each item for selection changes, and
 * derives three read-only channel lists from the item flags and the current render mode. Each list
 * is a snapshot computed on every get. So when an item is inserted, replaced, removed or cleared,
 * when an item changes IsSelected or a mixed-mode visibility flag, or when RenderMode changes, the
 * collection raises notifications for all three lists. XML reading matches incoming
 * ChannelSetting3D elements to existing items by position and name and can append new ones;
 * writing emits each item's element in collection order.
 */
using Zenlelio.Micro;
using Zenlelio.Micro.Core;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Zenlelio.Micro.Reflection;
using CyriTix.View;


namespace CyriTix.ViewModels
{
	/// <summary>
	/// Provides a typed collection of channel settings.
	/// </summary>
	[XmlRoot(ElementName = XmlElementName, Namespace = "http://www.vendor.example/micro/imaging/view/3D/2011")]
	public class Render3dChannelSettingCollection : ObservableKeyedCollection<ChannelSetting, Render3dChannelSetting>, IXmlSerializableElement, INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		internal const string XmlElementName = "ChannelSettings";


		#region Private Fields

		/// <summary>
		/// Backing field for RenderMode; it holds the enum's default value until the owner assigns
		/// a mode.
		/// </summary>
		private Render3dMode renderMode;

		#endregion


		#region Public Properties

		/// <summary>
		/// Gets the set of channels that are selected.
		/// </summary>
		/// <value>A collection of selected <see cref="Render3dChannelSetting"/> objects.</value>
		[NotNull]
		public ICollection<Render3dChannelSetting> SelectedChannels
		{
			// Builds a new snapshot on each get, so a result a caller already holds does not see
			// later selection changes; the PropertyChanged notifications tell bindings to fetch
			// again.
			get { return new ReadOnlyCollection<Render3dChannelSetting>(this.Where(ch => ch.IsSelected).ToArray()); }
		}

		/// <summary>
		/// Gets the set of channels that contribute to transparency.
		/// </summary>
		/// <value>A collection of <see cref="Render3dChannelSetting"/> objects that contribute to transparency.</value>
		/// <remarks>This property is not guaranteed to be related to <see cref="Render3dChannelSetting.IsTransparencyVisible"/> at all. In certain render modes, this property always returns <see cref="SelectedChannels"/>.</remarks>
		[NotNull]
		public ICollection<Render3dChannelSetting> TransparencyChannels
		{
			get
			{
				// This is a bitwise test: any mode containing all bits of Mixed takes this branch.
				// Here the per-item mixed-mode flag decides membership, independently of
				// IsSelected.
				if ((this.RenderMode & Render3dMode.Mixed) == Render3dMode.Mixed)
				{
					return new ReadOnlyCollection<Render3dChannelSetting>(this.Where(ch => ch.IsTransparencyVisibleInMixedMode).ToArray());
				}
				else if ((this.RenderMode.GetSupportedFeatures() & Render3dFeatures.Transparency) == Render3dFeatures.Transparency)
				{
					// Reached for non-mixed modes whose supported features include Transparency.
					// GetSupportedFeatures adds that flag for the Transparency, MaximumIntensity
					// and Shadow families, so in those families every selected channel is a
					// transparency channel.
					return this.SelectedChannels;
				}
				else
				{
					// Modes without transparency support get an empty array, never null, which
					// keeps the NotNull contract.
					return new Render3dChannelSetting[0];
				}
			}
		}

		/// <summary>
		/// Gets the set of channels that contribute to surfaces.
		/// </summary>
		/// <value>A collection of <see cref="Render3dChannelSetting"/> objects that contribute to surfaces.</value>
		/// <remarks>This property is not guaranteed to be related to <see cref="Render3dChannelSetting.IsSurfaceVisible"/> at all. In certain render modes, this property always returns <see cref="SelectedChannels"/>.</remarks>
		[NotNull]
		public ICollection<Render3dChannelSetting> SurfaceChannels
		{
			get
			{
				// Resolves channels the same way as TransparencyChannels but uses the surface
				// flags, so a change to one getter's rules usually belongs in the other too.
				if ((this.RenderMode & Render3dMode.Mixed) == Render3dMode.Mixed)
				{
					return new ReadOnlyCollection<Render3dChannelSetting>(this.Where(ch => ch.IsSurfaceVisibleInMixedMode).ToArray());
				}
				else if ((this.RenderMode.GetSupportedFeatures() & Render3dFeatures.Surface) == Render3dFeatures.Surface)
				{
					// Taken when GetSupportedFeatures reports Surface for a non-mixed mode.
					return this.SelectedChannels;
				}
				else
				{
					return new Render3dChannelSetting[0];
				}
			}
		}

		/// <summary>
		/// Gets or sets the render mode that should be taken into account for resolving which channels are selected, transparency channels, and surface channels.
		/// </summary>
		internal Render3dMode RenderMode { get { return this.renderMode; } set { if (this.RenderMode != value) { this.renderMode = value; this.OnChannelSelectionChanged(); } } }
		#endregion


		#region IXmlSerializableElement

		public void WriteElement(XmlWriter writer)
		{
			if (writer == null)
				throw new ArgumentNullException("writer");

			// Writes the wrapper element itself, while WriteXml writes only the children, which is
			// the split the IXmlSerializable contract expects.
			writer.WriteStartElement(Render3dChannelSettingCollection.XmlElementName, "http://www.vendor.example/micro/imaging/view/3D/2011");
			this.WriteXml(writer);
			writer.WriteEndElement();
		}

		public XmlSchema GetSchema()
		{
			return null;
		}

		#endregion


		#region IXmlSerializable

		public void ReadXml(XmlReader reader)
		{
			// This is the overload XmlSerializer calls, so channels that match no existing item
			// are appended rather than skipped.
			this.ReadXml(reader, existingChannelsOnly: false);
		}

		public void ReadXml(XmlReader reader, bool existingChannelsOnly)
		{
			if (reader == null)
				throw new ArgumentNullException("reader");

			// An empty ChannelSettings element has no end tag, so one Read finishes it and the
			// collection is left unchanged.
			if (reader.IsEmptyElement)
			{
				reader.Read();
				return;
			}

			// Remembers the wrapper's name so the loop can stop when the reader reaches a node
			// with that name, which is the wrapper's end tag.
			string name = reader.Name;
			reader.Read();

			// Position counter: the n-th ChannelSetting3D element is compared with the n-th item,
			// not looked up by key.
			int index = 0;
			reader.MoveToContent();
			while (reader.Name != name && !reader.EOF)
			{
				if (reader.IsStartElement("ChannelSetting3D", "http://www.vendor.example/micro/imaging/view/3D/2011"))
				{
					// Example: items [A, B] and elements A, C, B. A is read into item 0. C is
					// compared with B, does not match, and is appended (unless
					// existingChannelsOnly), giving [A, B, C]. B is then compared with C at index
					// 2 and is likewise treated as new.
					var setting = this.Count > index ? this[index] : null;
					index++;

					string channelName = reader.GetAttribute("Name");
					bool success = false;

					// An element without a Name attribute is never read into any setting; it is
					// skipped below.
					if (channelName != null)
					{
						if (setting != null && setting.Name == channelName)
						{
							setting.ReadXml(reader);
							success = true;
						}
						else if (!existingChannelsOnly)
						{
							// The name is set before ReadXml and before Add, and Add derives the
							// item's key from its Channel.
							setting = new Render3dChannelSetting();
							setting.Channel.Name = channelName;
							setting.ReadXml(reader);
							this.Add(setting);
							success = true;
						}
					}

					// A skipped element must still be consumed, otherwise the loop would test the
					// same start tag again and never advance.
					if (!success)
						reader.LeaveElement();
				}
				else
				{
					// Any other node is passed with a single Read, so unrecognised content is
					// walked one node at a time.
					reader.Read();
				}
				reader.MoveToContent();
			}

			// Consumes the wrapper's end tag and leaves the reader just after it.
			reader.ReadEndElement();
		}

		public void WriteXml(XmlWriter writer)
		{
			if (writer == null)
				throw new ArgumentNullException("writer");

			// Writes in collection order, which is the order that the positional matching in
			// ReadXml relies on when the data is read back.
			foreach (var setting in this)
			{
				setting.WriteElement(writer);
			}
		}

		#endregion


		#region ObservableKeyedCollection<ChannelSetting, Render3dChannelSetting> Method Overrides

		/// <summary>
		/// Items are keyed by their Channel object, not by name.
		/// </summary>
		protected override ChannelSetting GetKeyForItem(Render3dChannelSetting item)
		{
			return item.Channel;
		}

		protected override void RemoveItem(int index)
		{
			// The handler is detached only for a valid index; an out-of-range index reaches the
			// base call without any unsubscribe.
			if (index >= 0 && index < this.Count)
			{
				this[index].PropertyChanged -= OnItemPropertyChanged;
			}

			base.RemoveItem(index);
			this.OnChannelSelectionChanged();
		}

		protected override void InsertItem(int index, Render3dChannelSetting item)
		{
			if (item == null)
				throw new ArgumentNullException("item");

			base.InsertItem(index, item);
			// The handler is attached only after the base insert returns, so an insert that throws
			// leaves no handler attached.
			this[index].PropertyChanged += OnItemPropertyChanged;
			this.OnChannelSelectionChanged();
		}

		protected override void ClearItems()
		{
			// Handlers are detached before the base empties the list, because after that the items
			// can no longer be reached.
			foreach (var item in this.Where(item => item != null))
			{
				item.PropertyChanged -= OnItemPropertyChanged;
			}

			base.ClearItems();
			this.OnChannelSelectionChanged();
		}

		protected override void SetItem(int index, Render3dChannelSetting item)
		{
			if (item == null)
				throw new ArgumentNullException("item");

			// The old item is captured first, because after base.SetItem this[index] returns the
			// new item.
			var oldItem = index >= 0 && index < this.Count ? this[index] : null;

			base.SetItem(index, item);
			if (oldItem != null)
				oldItem.PropertyChanged -= OnItemPropertyChanged;
			this[index].PropertyChanged += OnItemPropertyChanged;

			this.OnChannelSelectionChanged();
		}

		#endregion


		#region OnItemPropertyChanged Event Handler

		private void OnItemPropertyChanged(object sender, PropertyChangedEventArgs args)
		{
			// Only these three flags feed the derived lists; other item property changes are
			// ignored.
			switch (args.PropertyName)
			{
				case "IsTransparencyVisibleInMixedMode":
				case "IsSurfaceVisibleInMixedMode":
				case "IsSelected":
					this.OnChannelSelectionChanged();
					break;
			}
		}

		#endregion


		#region Private Methods

		/// <summary>
		/// Tells bindings that one of the channel lists above changed.
		/// </summary>
		private void OnPropertyChanged(string propertyName)
		{
			this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		private void OnChannelSelectionChanged()
		{
			// All three lists are signalled together, because one change, such as IsSelected, can
			// affect several of them depending on the render mode.
			this.OnPropertyChanged("SelectedChannels");
			this.OnPropertyChanged("TransparencyChannels");
			this.OnPropertyChanged("SurfaceChannels");
		}

		#endregion
	}
}
