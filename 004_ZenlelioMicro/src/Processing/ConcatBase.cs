/*
 * Joins two images into one along a chosen dimension, building the result in a temporary document
 * that replaces the output's blocks and metadata only after a run ends without error.
 * PreExecuteOverride checks the inputs and the output size first. ExecuteCore then copies each
 * input's unscaled blocks, lets MapChannels reconcile channel settings and ShiftBounds move the
 * second image's blocks past the first, and gathers both block sets in the temporary document.
 * PostExecuteOverride moves them into Output and always disposes the temporary document. Copy
 * progress and cancellation run through a helper that calls RunSubFunction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using CyriTix;
using CyriTix.View;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Processing.Components;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing
{
	/// <summary>
	///   Generic concatenation of two images along an arbitrary dimension.
	/// </summary>
	[ImageProcessing(2, 1, AffectedImageParts.Pixels | AffectedImageParts.ImageMetadata | AffectedImageParts.ImageBounds, SupportedImageTypes = SupportedImageTypes.IImage, CanProcessMultiBlockImages = false, CanProcessInPlace = true)]
	public abstract class ConcatBase : FunctionBase
	{
		ImageDimension concatDim;
		/// <summary>
		/// Created in ExecuteCore, then emptied and disposed in PostExecuteOverride, so it is null
		/// between runs.
		/// </summary>
		ImageDocument tmpDoc;
		readonly ProgressHelper progress;

		internal ConcatBase(ImageDimension dimension)
		{
			this.InternalConcatenationDimension = dimension;
			this.progress = new ProgressHelper(this.RunSubFunction);
		}

		[FunctionProperty(FunctionPropertyCategories.PrimaryInputImage)]
		public ImageDocument Input { get; set; }

		[FunctionProperty(FunctionPropertyCategories.InputImage)]
		public ImageDocument Input2 { get; set; }

		[FunctionProperty(FunctionPropertyCategories.PrimaryOutputImage)]
		public ImageDocument Output { get; set; }

		internal ImageDimension InternalConcatenationDimension
		{
			get { return this.concatDim; }

			// M and S are rejected, so the held dimension is never one of those two.
			set
			{
				switch (value)
				{
					case ImageDimension.M:
					case ImageDimension.S:
						throw new ArgumentException("Unsupported value " + value + ".", "value");
				}

				this.concatDim = value;
			}
		}

		/// <summary>
		/// True when each input must keep its own B index: when either input already has more than
		/// one B index, or when the inputs differ in a range whose dimension is neither the
		/// concatenation dimension nor B, M, X or Y. For example, joining along T two inputs of
		/// different Z size gives true. Joining along B always gives false.
		/// </summary>
		bool HasTwoBlockOutput
		{
			get
			{
				var input1 = this.Input;
				var input2 = this.Input2;

				if (this.InternalConcatenationDimension == ImageDimension.B)
					return false;

				// Make B separate for mosaic images
				if ((input1.Bounds.ValidB && input1.Bounds.SizeB != 1) ||
					(input2.Bounds.ValidB && input2.Bounds.SizeB != 1))
				{
					return true;
				}

				// A document paired with itself has no differing ranges.
				if (input1 == input2)
					return false;

				var bounds = input1.Bounds.Except(input2.Bounds).Select(range => range.Dimension);

				if (bounds.Any(this.RequiresMultiBlock))
					return true;

				bounds = input2.Bounds.Except(input1.Bounds).Select(range => range.Dimension);

				if (bounds.Any(this.RequiresMultiBlock))
					return true;

				return false;
			}
		}

		public sealed override ProgressInfo GetProgressInfo()
		{
			var baseInfo = base.GetProgressInfo();

			if (!this.IsRunning)
				return baseInfo;

			return ProgressInfo.GetProgressInfo(this.progress.GetProgress(), baseInfo);
		}

		protected sealed override void ExecuteCore()
		{
			this.tmpDoc = new ImageDocument();

			var tempOutput = this.tmpDoc;
			var input1 = this.Input;
			var input2 = this.Input2;
			var blocks1 = input1.SubBlocks.Count;
			var blocks2 = input2.SubBlocks.Count;
			// The lower bound of 1 keeps the divisor nonzero when both inputs have no blocks. With
			// 3 and 1 blocks, the copies count for 0.95 × 3/4 = 0.7125 and 0.95 × 1/4 = 0.2375 of
			// the progress.
			var overallProgress = Math.Max(1, blocks1 + blocks2);
			var concatDim = this.InternalConcatenationDimension;

			this.ProgressMessage = Localizer.Instance.GetString("Concat_ProgressCopyFirst", "Copying the first image...");

			var tempBlocks = tempOutput.SubBlocks;
			tempBlocks.Clear();

			var copy = new CopyImage { UseDirtyHandling = false };

			// IsUnscaled passes only blocks with no pyramid type and no scaling.
			using (var unscaledInput = new ImageDocumentWrapper(input1, IsUnscaled))
			{
				copy.Input = unscaledInput;
				copy.Output = tempOutput;
				this.progress.ExecuteSubFunction(copy, 0.95 * blocks1 / overallProgress);
			}

			// Moves the first image's C range to start at 0, which MapChannels needs to line up C
			// indices with channel setting indices.
			EnsureStartCIsZero(tempBlocks);

			using (var temp = new ImageDocument())
			{
				var tempBlocks2 = temp.SubBlocks;

				this.ProgressMessage = Localizer.Instance.GetString("Concat_ProgressCopySecond", "Copying the second image...");

				using (var unscaledInput2 = new ImageDocumentWrapper(input2, IsUnscaled))
				{
					copy.Input = unscaledInput2;
					copy.Output = temp;
					this.progress.ExecuteSubFunction(copy, 0.95 * blocks2 / overallProgress);
				}

				EnsureStartCIsZero(tempBlocks2);

				this.ProgressMessage = Localizer.Instance.GetString("Concat_ProgressCombining", "Combining images...");
				this.progress.BaseProgress = double.NaN;
				Thread.Sleep(200);

				// Channels must be mapped before ShiftBounds, because MapChannels sets the second
				// image's StartC values and ShiftBounds then leaves C alone.
				MapChannels(tempOutput, temp, concatDim);
				this.ShiftBounds(tempBlocks, tempBlocks2);

				tempOutput.SubBlocks.Add(tempBlocks2);
				// After the move, the blocks remain only in tempOutput when temp is disposed.
				tempBlocks2.Clear();
			}
		}

		protected sealed override void PreExecuteOverride()
		{
			if (this.Input == null)
				throw ProcessingExceptionHelper.MissingInput(this.Name);

			if (this.Input2 == null)
				throw ProcessingExceptionHelper.MissingInput(this.Name, 1, null);

			if (this.Output == null)
				throw ProcessingExceptionHelper.MissingOutput(this.Name);

			// Rejects an oversized result before any copying starts.
			this.CheckOverflow();
		}

		protected sealed override void PostExecuteOverride()
		{
			var output = this.Output;

			try
			{
				// On error, Output is left unchanged; the finally block disposes the temporary
				// document in both cases.
				if (this.LastError == null && this.tmpDoc != null)
				{
					var output_SubBlocks = output.SubBlocks;
					output_SubBlocks.Clear();
					output_SubBlocks.Add(this.tmpDoc.SubBlocks);
					output.SetMetadata(this.tmpDoc.Metadata);
					// Leaves the moved blocks only in Output before the temporary document is
					// disposed.
					this.tmpDoc.SubBlocks.Clear();

					output_SubBlocks.InvalidateCaches();
					output_SubBlocks.SortByScale();

					output.RecalculateBounds();
					output.RaiseDataChanged();
					output.SetModified();
				}
			}
			finally
			{
				if (this.tmpDoc != null)
				{
					this.tmpDoc.Dispose();
					this.tmpDoc = null;
				}
			}

			this.progress.BaseProgress = 0;
		}

		/// <summary>
		/// Shifts every block so the lowest C index becomes 0. For example, blocks at C 2 and 3
		/// become 0 and 1. Caches are invalidated only when something moved.
		/// </summary>
		static void EnsureStartCIsZero(ImageSubBlockCollection blocks1)
		{
			var region1 = blocks1.GetBounds();
			var start1 = region1.StartC;

			if (start1 != 0)
			{
				foreach (var block in blocks1)
				{
					block.Bounds.StartC -= start1;
				}

				blocks1.InvalidateCaches();
			}
		}

		/// <summary>
		/// Fills chSettings2Map, which maps each channel index of the second image to a channel
		/// index of the first. Merging into an equal first-image channel is tried only when not
		/// joining along C, when both documents have the same single pixel type, and when every
		/// second-image block spans one C index. Unmatched channels are appended. Such a channel
		/// gets a new Id if its Id collides, and its dimension metadata is merged under that Id.
		/// Joining along C, 2 first channels plus 1 second channel gives a map of [2].
		/// </summary>
		static void MapChannels(ImageDocument output1, ImageDocument output2, ImageDimension concatDim)
		{
			var blocks1 = output1.SubBlocks;
			var blocks2 = output2.SubBlocks;

			var chSettings1 = output1.Metadata.DisplaySetting.Channels;
			var chSettings2 = output2.Metadata.DisplaySetting.Channels;
			var chSettings2Map = new int[chSettings2.Count];

			bool shouldMerge = concatDim != ImageDimension.C;

			if (shouldMerge)
			{
				var pixel1 = GetSinglePixelType(output1);
				var pixel2 = GetSinglePixelType(output2);
				shouldMerge = pixel1 != null && pixel1 == pixel2 && blocks2.All(block => block.Bounds.SizeC == 1);
			}

			if (chSettings1.Count < output1.Bounds.StartC + output1.Bounds.SizeC || output1.Bounds.StartC < 0)
				throw new ImageProcessingException("ConcatBase", "This function relies on one-to-one correspondence between C indices and channel setting indices.");

			var c1Count = chSettings1.Count;
			var channelComparer = shouldMerge ? new ChannelComparer() : null;

			var chSetting1Ids = chSettings1.Select(chn => chn.Id).ToList();

			for (int i = 0; i < chSettings2Map.Length; i++)
			{
				var chSetting2 = chSettings2[i];
				chSettings2Map[i] = -1;

				if (shouldMerge)
				{
					for (int j = 0; j < c1Count; j++)
					{
						// Checking the earlier entries keeps two second-image channels from
						// claiming the same first-image channel.
						if (!chSettings2Map.Take(i).Contains(j) && channelComparer.Compare(chSetting2, chSettings1[j]) == 0)
						{
							chSettings2Map[i] = j;
							break;
						}
					}
				}

				if (chSettings2Map[i] == -1)
				{
					var oldId = chSetting2.Id;
					if (chSetting1Ids.Contains(chSetting2.Id))
					{
						chSetting2.Id = Guid.NewGuid().ToString();
					}
					chSettings2Map[i] = chSettings1.Count;
					chSettings1.Add(chSetting2);

					MetadataUtility.MergeDimensionChannelInOtherMetadata(oldId, chSetting2.Id, output2.Metadata, output1.Metadata);
				}
			}

			// With one channel in total, C is left untouched. Otherwise the second image's block
			// StartC, read as an index into its own channel settings, is replaced by the mapped
			// index.
			if (chSettings1.Count > 1)
			{
				foreach (var block in blocks1.Concat(blocks2))
				{
					block.Bounds.ValidC = true;
				}

				foreach (var block2 in blocks2)
				{
					block2.Bounds.StartC = chSettings2Map[block2.Bounds.StartC];
				}
			}
		}

		/// <summary>
		/// Returns the document's pixel type when there are no blocks, or when all blocks share one
		/// type that equals it. Otherwise it returns null. Take(2) stops as soon as a second
		/// distinct type appears.
		/// </summary>
		static PixelType? GetSinglePixelType(ImageDocument doc)
		{
			var pixelTypes = doc.SubBlocks.Select(b => b.PixelType).Distinct().Take(2).ToArray();

			if (!pixelTypes.Any())
				return doc.PixelType;
			if (pixelTypes.Skip(1).Any())
				return null;
			return doc.PixelType == pixelTypes.First() ? doc.PixelType : null;
		}

		static bool IsUnscaled(ImageSubBlock b)
			=> b.PyramidType == PyramidType.None && !b.IsScaled;

		/// <summary>
		/// Adds the first image's size along shiftDimension to each second-image block start. With
		/// a first X size of 512, a block at X 0 moves to 512.
		/// </summary>
		private static void ShiftBlocks(IImage subblocks1, IEnumerable<ImageSubBlock> subblocks2, ImageDimension shiftDimension)
		{
			// Get offset.
			var offset = subblocks1.Bounds.GetSize(shiftDimension);

			foreach (var block in subblocks2)
			{
				var val = block.Bounds.GetStart(shiftDimension);

				val = val + offset;

				block.Bounds.SetStart(shiftDimension, val);
			}
		}

		/// <summary>
		/// Sets the concatenation dimension valid, zeroes each input's starts, assigns or drops B,
		/// and then offsets the second input along the concatenation dimension and possibly along
		/// M.
		/// </summary>
		void ShiftBounds(ImageSubBlockCollection subblocks1, ImageSubBlockCollection subblocks2)
		{
			// Make sure the concatenation dimension is valid in all ranges.
			var subblocks = subblocks1.Concat(subblocks2);
			var concat = this.InternalConcatenationDimension;

			foreach (var range in subblocks)
			{
				range.Bounds.SetValid(concat, true);
			}

			// Make sure all ranges except C have a zero start.
			foreach (var blocks in new[] { subblocks1, subblocks2 })
			{
				var bounds = blocks.GetBounds();
				// Moving each input to start at 0 makes the later offset equal to the first
				// image's size alone. C is skipped because MapChannels already placed it.
				foreach (var range in bounds.Where(r => r.Start != 0 && r.Dimension != ImageDimension.C))
				{
					foreach (var block in blocks)
					{
						block.Bounds.SetStart(range.Dimension, block.Bounds.GetStart(range.Dimension) - range.Start);
					}
				}
			}

			// Shift block index.
			if (this.HasTwoBlockOutput)
			{
				// Put the blocks of each input into a separate B index.
				foreach (var block in subblocks1)
				{
					block.Bounds.StartB = 0;
				}

				foreach (var block in subblocks2)
				{
					block.Bounds.StartB = 1;
				}
			}
			// Otherwise drop B unless concatenating along B.
			else if (this.InternalConcatenationDimension != ImageDimension.B)
			{
				foreach (var block in subblocks)
				{
					block.Bounds.ValidB = false;
				}
			}

			// Along C, MapChannels already put the second image's channels after the first.
			if (this.concatDim != ImageDimension.C)
			{
				ShiftBlocks(subblocks1, subblocks2, this.concatDim);
			}

			// M is offset only for single-block output along X or Y, and only when blocks of both
			// inputs carry M.
			if (!this.HasTwoBlockOutput && (this.concatDim == ImageDimension.X || this.concatDim == ImageDimension.Y))
			{
				// Shift M if both inputs have mosaic indices
				if (subblocks1.Any(bb => bb.GetBounds().ValidM && subblocks2.Any(b => b.GetBounds().ValidM)))
				{
					ShiftBlocks(subblocks1, subblocks2, ImageDimension.M);
				}
			}
		}

		/// <summary>
		/// A differing range in this dimension forces separate B indices, except for the
		/// concatenation dimension and for B, M, X and Y.
		/// </summary>
		bool RequiresMultiBlock(ImageDimension rangeDimension)
		{
			if (rangeDimension == this.InternalConcatenationDimension)
				return false;

			switch (rangeDimension)
			{
				case ImageDimension.B:
				case ImageDimension.M:
				case ImageDimension.X:
				case ImageDimension.Y:
					return false;
			}

			return true;
		}

		/// <summary>
		/// The sum is taken in a long so it cannot wrap. Two sizes of 1,500,000,000 give
		/// 3,000,000,000, which is rejected.
		/// </summary>
		void CheckOverflow()
		{
			var input1 = this.Input;
			var input2 = this.Input2;
			long size = input1.Bounds.GetSize(this.InternalConcatenationDimension);
			size += input2.Bounds.GetSize(this.InternalConcatenationDimension);

			if (size > int.MaxValue)
			{
				string message = Localizer.Instance.GetStringFormat(
					"ImageProcessingException_ExcessiveOutputSize",
					"Cannot create an image with size {0}. The image size in a single dimension must not exceed {1}.", size,
					int.MaxValue);

				throw new ImageProcessingException(this.Name, message);
			}
		}

		/// <summary>
		/// Checks for cancellation before and after the call. Any sub-function error is rethrown
		/// wrapped with both function names.
		/// </summary>
		void RunSubFunction(FunctionBase subFunction)
		{
			this.CheckCancel();

			this.RunSubFunction(subFunction, exception =>
				{
					throw ProcessingExceptionHelper.SubroutineError(this.Name, subFunction.Name, exception);
				});

			this.CheckCancel();
		}

		/// <summary>
		/// Only a result of 0, meaning the channels count as the same, matters to MapChannels.
		/// Channels are compared by color mode, then by illumination type. Fluorescence channels
		/// are then compared by dye, dye name or name. Other channels are compared by color, then
		/// by name.
		/// </summary>
		sealed class ChannelComparer : IComparer<ChannelSetting>
		{
			public int Compare(ChannelSetting x, ChannelSetting y)
			{
				int result;

				if (ReferenceEquals(x, null))
				{
					result = ReferenceEquals(y, null) ? 0 : -1;
				}
				else if (ReferenceEquals(y, null))
				{
					result = 1;
				}
				else if (x.ColorMode != y.ColorMode)
				{
					result = ((int)x.ColorMode) - ((int)y.ColorMode);
				}
				else if (x.IlluminationType != y.IlluminationType)
				{
					result = ((int)x.IlluminationType) - ((int)y.IlluminationType);
				}
				else if (x.IlluminationType == IlluminationType.Fluorescence)
				{
					if (x.DyeDatabaseId != Guid.Empty || y.DyeDatabaseId != Guid.Empty)
					{
						result = x.DyeDatabaseId.CompareTo(y.DyeDatabaseId);
						if (result == 0)
						{
							result = StringComparer.Ordinal.Compare(x.DyeId, y.DyeId);
						}
					}
					else if (x.DyeName != null || y.DyeName != null)
					{
						result = StringComparer.OrdinalIgnoreCase.Compare(x.DyeName, y.DyeName);
					}
					else
					{
						result = StringComparer.OrdinalIgnoreCase.Compare(x.Name, y.Name);
					}
				}
				else if (x.Color != y.Color)
				{
					result = x.Color.GetHashCode() - y.Color.GetHashCode();
				}
				else
				{
					result = StringComparer.OrdinalIgnoreCase.Compare(x.Name, y.Name);
				}

				return result;
			}
		}
	}
}
