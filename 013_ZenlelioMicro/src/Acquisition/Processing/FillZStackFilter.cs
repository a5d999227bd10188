/*
 * Completes Z stacks for channels that were not scanned in Z. For each camera item whose channel
 * is set to a fill mode, it emits one item per missing slice, holding either the same image or a
 * solid black image of equal size. It then forwards the original item. Channel modes and the slice
 * count come from XML. Non-camera items go to Process2, and camera items stay locked while they
 * are delivered.
 */
namespace Zenlelio.Micro.Acquisition.Processing
{
	using Zenlelio.Micro;
	using Zenlelio.Micro.Reflection;
	using System;
	using Zenlelio.Micro.RawImageDecoders;
	using Zenlelio.Micro.Acquisition;
	using Zenlelio.Micro.Cameras.Primitives;
	using CyriTix.Codecs;
	using CyriTix;
	using Zenlelio.Micro.Diagnostics;
	using Zenlelio.Micro.Processing;
	using CyriTix.Primitives;
	using System.Collections.Generic;
	using System.Threading;

	/// <summary>
	/// Dieser Filter füllt die Bilder in der Z-Richtung auf.
	/// </summary>
	[PlugIn(typeof(IProcessingFilter))]
	public class FillZStackFilter : TransformProcessingFilterBase
	{
		private static readonly ILog2 Log = Log4NetWrapper.GetLogger(typeof(FillZStackFilter));

		/// <summary>
		/// Set from SliceCount on load: 4 gives 2, and 5 gives 3.
		/// </summary>
		private int centerPlaneIndex;

		/// <summary>Ctor.</summary>
		public FillZStackFilter(string name) : base(name)
		{
			return;
		}

		/// <summary>
		/// Anzahl Z-Schichten, die das Bild haben soll
		/// </summary>
		public int SliceCount
		{
			get;
			set;
		}

		/// <summary>
		/// Der Modus für die Aufnahme von Z-Stacks
		/// </summary>
		public Dictionary<int /*channel*/, ZStackMode> Modes
		{
			get;
			set;
		}

		/// <inheritdoc/>
		protected override void Process(IProcessingItem dataItem, CancellationToken token)
		{
			// Null for items that do not implement ICameraProcessingItem.
			var cameraProcessingItem = dataItem as ICameraProcessingItem;
			if (Log.IsDebugEnabled)
			{
				Log.DebugFormat("Process(): Processing item = {0}", dataItem);
			}

			// an unknown data item just pass through
			if (cameraProcessingItem == null)
			{
				this.Process2(dataItem, token);
				return;
			}

			try
			{
				this.Update();

				// Prevent the image of being changed (while we are delivering the image downstream to more than one filter tree)
				cameraProcessingItem.Lock();

				// only handle it when there actually is a mode for this channel, since not every position is scanned in every channel and may not have that channel
				if (this.Modes.ContainsKey(cameraProcessingItem.Bounds.StartC))
				{
					ZStackMode mode = this.Modes[cameraProcessingItem.Bounds.StartC];
					switch (mode)
					{
						// Yes and No deliver only the original item below.
						case ZStackMode.Yes:
							{
								// just pass it through
								break;
							}

						case ZStackMode.No:
							{
								break;
							}

						case ZStackMode.NoFillWithCenter:
						case ZStackMode.NoFillWithBlack:
							{
								// One stream is built per item and shared by all of its copies.
								var camera = new CameraImageStream();

								if (mode == ZStackMode.NoFillWithBlack)
								{
									// The stream itself carries no size or pixel type. The
									// solid-color decoder parameters hold the source's decoded
									// width, height, valid bits and pixel type, so the black
									// slices match the source dimensions.
									camera.Height = 0;
									camera.Width = 0;
									camera.PixelType = PixelType.None;
									camera.DecoderId = ZisRawCompression.BlackImage;
									var parameters = new DecoderParameters(camera.DecoderId, "BlackImage");
									parameters.Width = cameraProcessingItem.Image.DecodedImageSize.Width;
									parameters.Height = cameraProcessingItem.Image.DecodedImageSize.Height;
									parameters.ValidBits = cameraProcessingItem.Image.ValidBits;
									parameters.PixelType = cameraProcessingItem.Image.DecodedPixelType;
									camera.DecoderParameters = parameters;
								}
								else
								{
									camera.AssignFrom(cameraProcessingItem.Image);
								}

								// Example: SliceCount 5 with StartZ 2 emits copies at Z 0, 1, 3
								// and 4, and the original follows below at Z 2. SliceCount 0 emits
								// no copies.
								for (int zIndex = 0; zIndex < this.SliceCount; zIndex++)
								{
									if (zIndex != cameraProcessingItem.Bounds.StartZ)
									{
										// Bounds and metadata are cloned for each copy, so setting
										// StartZ does not change the original item.
										CameraProcessingItem copyCameraProcessingItem = new CameraProcessingItem(
											camera,
											cameraProcessingItem.Bounds.Clone(),
											cameraProcessingItem.Metadata.Clone());

										copyCameraProcessingItem.Bounds.StartZ = zIndex;

										this.DeliverDownStream(copyCameraProcessingItem);
									}
								}

								break;
							}

						default:
							{
								// Unlisted modes throw; the catch below logs the exception, and
								// the original item is then not delivered.
								throw new NotImplementedException();
							}
					}
				}

				this.DeliverDownStream(cameraProcessingItem);
			}
			catch (Exception ex)
			{
				// The exception is logged and not rethrown out of Process.
				Log.ErrorFormat("Process(): Exception: {0}", ex);
			}
			finally
			{
				cameraProcessingItem.Unlock();
			}

			return;
		}

		/// <inheritdoc/>
		protected override void LoadFromXmlCore(IXStorage storage)
		{
			base.LoadFromXmlCore(storage);

			// Rebuilt on every load. A duplicate Channel attribute makes Dictionary.Add throw
			// ArgumentException. A missing Channel reads as 0, and a missing Mode as No.
			this.Modes = new Dictionary<int /*channel*/, ZStackMode>();
			IXStorage modes = storage.GetElement("Modes");
			if (modes != null)
			{
				foreach (IXStorage modeStorage in modes.GetElements("Mode"))
				{
					this.Modes.Add(modeStorage.GetAttributeValue("Channel", 0), modeStorage.GetConvertedAttributeValue<ZStackMode>("Mode", ZStackMode.No));
				}
			}

			this.SliceCount = storage.GetAttributeValue("SliceCount", 0);
			this.centerPlaneIndex = (this.SliceCount % 2 == 0) ? this.SliceCount / 2 : (this.SliceCount + 1) / 2;
			return;
		}

		/// <inheritdoc/>
		protected override void SaveToXmlCore(IXStorage storage)
		{
			base.SaveToXmlCore(storage);

			IXStorage modes = storage.AddElement("Modes");
			foreach (var kvp in this.Modes)
			{
				IXStorage modeStorage = modes.AddElement("Mode");
				modeStorage.SetAttributeValue("Channel", kvp.Key);
				modeStorage.SetConvertedAttributeValue("Mode", kvp.Value);
			}

			// Written as an attribute of the filter element, which matches how LoadFromXmlCore
			// reads it.
			storage.SetAttributeValue("SliceCount", this.SliceCount);
			return;
		}

		/// <summary>Erzeugt eine Menge neuer IProcessingItems auf Basis eines übergebenen IProcessingItems und diese dann dem Delegaten übergibt.</summary>
		private void CreateProcessingItemsForZStack(IProcessingItem processingItem, Action<IProcessingItem> deliverAction)
		{
			// One bounds object is reused, and its StartZ is rewritten before each factory call.
			// The item's own Z index is skipped, as in Process.
			SubsetBounds newBounds = processingItem.Bounds.Clone(false);

			for (var p = 0; p < this.SliceCount; ++p)
			{
				if (p != processingItem.Bounds.StartZ)
				{
					newBounds.StartZ = p;
					deliverAction(ProcessingItemUtils.CreateProcessingItemOfTypeLikeExample(processingItem, newBounds, processingItem.Bounds.SizeX, processingItem.Bounds.SizeY, processingItem.DataBlock.PixelType));
				}
			}

			return;
		}
	}
}
