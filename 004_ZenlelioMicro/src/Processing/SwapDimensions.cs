/*
 * Swaps two image dimensions (among T, Z, H, I, R, V) in place on InputImage by rewriting every
 * sub-block's bounds, then swaps the matching scaling entries; there is no output image.
 * PreExecuteOverride checks the input and creates an Executer, which copies the chosen dimensions
 * and rejects blocks that extend over more than one position in either of them. ExecuteCore then
 * has the Executer swap start, size and validity block by block. PostExecuteOverride closes it,
 * which refreshes the image's caches and bounds, and finally exchanges the scaling. UpdateMetadata
 * limits the selectable dimensions to those the input contains.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyriTix;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Processing.Components;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Document;

namespace Zenlelio.Micro.Processing
{
	/// <summary>
	/// Function to swap dimensions.
	/// </summary>
	[Function("SwapDimensions")]
	[ImageProcessingAttribute(1, 0,
		AffectedImageParts.ImageBounds,
		CanProcessMultiBlockImages = true,
		SupportedImageTypes = SupportedImageTypes.IImage,
		SupportedPixelTypes = SupportedPixelTypes.All,
		NativelySupportedPixelTypes = SupportedPixelTypes.All,
		SuppressPyramid = true)]
	public sealed class SwapDimensions : FunctionBase, IDynamicMetadata
	{
		/// <summary>
		/// The only dimensions the two setters accept. UpdateMetadata also offers only these.
		/// </summary>
		private static readonly ImageDimension[] allowedDimensions = new ImageDimension[] { 
			ImageDimension.T,
			ImageDimension.Z,
			ImageDimension.H,
			ImageDimension.I,
			ImageDimension.R,
			ImageDimension.V,
		};

		/// <summary>
		/// List items shown for DimensionA and DimensionB. UpdateMetadata refills them in place, so
		/// the metadata objects built in the constructor stay bound to the same collections.
		/// </summary>
		private readonly MetadataListItemCollection metaA = new MetadataListItemCollection();
		private readonly MetadataListItemCollection metaB = new MetadataListItemCollection();
		/// <summary>
		/// Exists only between PreExecuteOverride and PostExecuteOverride.
		/// </summary>
		private Executer executer;
		private ImageDimension dimensionA = ImageDimension.T;
		private ImageDimension dimensionB = ImageDimension.Z;

		/// <summary>
		/// Initializes a new instance of the <see cref="SwapDimensions" /> class.
		/// </summary>
		public SwapDimensions()
		{
			((IDynamicMetadata)this).UpdateMetadata();
			FunctionPropertyMetadata metaItem = new FunctionPropertyMetadata("DimensionA", metaA, ImageDimension.T);
			Metadata.Add(metaItem);
			metaItem = new FunctionPropertyMetadata("DimensionB", metaB, ImageDimension.Z);
			Metadata.Add(metaItem);
		}

		/// <summary>
		/// Gets or sets the input image to be processed.
		/// </summary>
		/// <value>The input <see cref="ImageDocument" /> to process.</value>
		[FunctionProperty(FunctionPropertyCategories.Parameter, 0)]
		public ImageDocument InputImage { get; set; }

		/// <summary>
		/// Gets or sets the first dimension to be swapped.
		/// </summary>
		/// <value>The first dimension to be swapped.</value>
		[FunctionProperty(FunctionPropertyCategories.Parameter, 1)]
		public ImageDimension DimensionA
		{
			get { return dimensionA; }
			set
			{
				// Assigning the current value skips the check, so the defaults T and Z never need
				// validating.
				if (dimensionA != value)
				{
					if (!(allowedDimensions.Contains(value)))
					{
						throw new ArgumentOutOfRangeException("value");
					}

					dimensionA = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets the second dimension to be swapped.
		/// </summary>
		/// <value>The second dimension to be swapped.</value>
		[FunctionProperty(FunctionPropertyCategories.Parameter, 2)]
		public ImageDimension DimensionB
		{
			get { return dimensionB; }
			set
			{
				if (dimensionB != value)
				{
					if (!(allowedDimensions.Contains(value)))
					{
						throw new ArgumentOutOfRangeException("value");
					}

					dimensionB = value;
				}
			}
		}

		/// <summary>
		/// Computes the offered choices as allowedDimensions intersected with the dimensions
		/// InputImage contains. Without an input, all six are offered.
		/// </summary>
		void IDynamicMetadata.UpdateMetadata()
		{
			IEnumerable<ImageDimension> choice = allowedDimensions;
			if (InputImage != null)
			{
				ImageDimension[] dims = InputImage.Bounds.GetContainedDimensions(false);
				choice = choice.Intersect(dims);
			}

			ImageDimension[] choices = choice.ToArray();

			IEnumerable<ImageDimension> A;
			IEnumerable<ImageDimension> B;
			// Each list leaves out the dimension currently picked in the other, so the two cannot
			// be set equal. Example: the input has T, Z and H, A=T and B=Z; A then offers T and H,
			// and B offers Z and H.
			if (DimensionB != DimensionA && choices.Length > 1)
			{
				A = choices.Where(d => d != DimensionB);
				B = choices.Where(d => d != DimensionA);
			}
			else
			{
				A = B = choices;
			}

			// Set
			Update(metaA, A);
			Update(metaB, B);
		}

		/// <summary>
		/// Performs function-specific execute work. This operation is called from the base implementation of
		/// <see cref="ExecuteCore" />, while exception handling is provided by the base in all cases.
		/// </summary>
		/// <remarks>Components should not override this method directly, but rather override the Execute
		/// methods such as <see cref="ProcessingFunctionBase{TInput,TOutput}.Execute2d" />.</remarks>
		protected override void ExecuteCore()
		{
			executer.Execute();
		}

		/// <summary>
		/// Provides an opportunity to perform component-specific work after executing the component successfully.
		/// </summary>
		protected override void PostExecuteOverride()
		{
			// The field is cleared before Close runs, so the Executer is released even if Close
			// throws.
			Executer exec = executer;
			executer = null;
			exec.Close();
			// Runs even when the two dimensions are equal. In that case itemA and itemB are the
			// same entry, which is removed and put back, leaving the scaling unchanged.
			SwapScaling();
		}

		/// <summary>
		/// Provides an opportunity to perform component-specific work prior to executing the component.
		/// </summary>
		protected override void PreExecuteOverride()
		{
			ImageProcessingFunction.DataCheck.GetClassChecks(this).CheckData(this, new IImage[] { InputImage }, new IImage[0]);
			executer = new Executer(this);
		}

		/// <summary>
		/// Updates the given metadataItem collection  with the items of the metadata enum.
		/// </summary>
		/// <param name="collection">The metadataItem collection.</param>
		/// <param name="choice">The metadata enum.</param>
		private static void Update(
			MetadataListItemCollection collection,
			IEnumerable<ImageDimension> choice)
		{
			// Init collection                
			collection.Clear();
			foreach (ImageDimension dimension in choice)
			{
				collection.Add(MetadataListItem.ForEnum(dimension));
			}
		}

		/// <summary>
		/// Swaps the scaling.
		/// </summary>
		private void SwapScaling()
		{
			string dimA = DimensionA.ToString();
			string dimB = DimensionB.ToString();

			// Scaling entries are keyed by the dimension's enum name.
			Scaling scaling = InputImage.Metadata.Scaling;
			UnitItem itemA = scaling.Items.Contains(dimA) ? scaling[dimA] : null;
			UnitItem itemB = scaling.Items.Contains(dimB) ? scaling[dimB] : null;

			if (itemA != null || itemB != null)
			{
				// Both keys are removed before the crossed assignments are made. An entry present
				// on only one side therefore ends up only under the other key.
				scaling.Items.Remove(dimA);
				scaling.Items.Remove(dimB);
				if (itemB != null)
				{
					scaling[dimA] = itemB;
				}

				if (itemA != null)
				{
					scaling[dimB] = itemA;
				}
			}
		}

		#region class Executer
		/// <summary>
		/// Holds a copy of the settings taken at PreExecute time, so changing the properties during
		/// execution has no effect on the run.
		/// </summary>
		private sealed class Executer
		{
			private readonly SwapDimensions owner;

			public Executer(SwapDimensions owner)
			{
				this.owner = owner;
				DimensionA = owner.DimensionA;
				DimensionB = owner.DimensionB;
				InputImage = owner.InputImage;
				// First check all Blocks for loss of information
				if (DimensionA != DimensionB)
				{
					// Validation happens in the constructor, before any bounds are changed. A bad
					// block therefore aborts the run before any block has been altered.
					CheckBlocks(InputImage.SubBlocks.Select(b => b.Bounds));
				}
			}

			private ImageDimension DimensionA { get; set; }

			private ImageDimension DimensionB { get; set; }

			private ImageDocument InputImage { get; set; }

			public void Close()
			{
				if (DimensionA == DimensionB)
				{
					return;
				}

				// The image is refreshed only when no error was recorded. Caches are invalidated
				// before RecalculateBounds so that the recalculation sees the rewritten block
				// bounds.
				if (owner.LastError == null)
				{
					InputImage.SubBlocks.InvalidateCaches();
					InputImage.RecalculateBounds();
					InputImage.RaiseDataChanged();
				}
			}

			public void Execute()
			{
				if (DimensionA == DimensionB)
				{
					return;
				}

				SubsetBounds[] bounds = InputImage.SubBlocks.Select(b => b.Bounds).ToArray();
				int count = bounds.Length;
				for (int k = 0; k < count; k++)
				{
					// Reports progress before each block, so the value reaches
					// 100*(count-1)/count. With 4 blocks it reports 0, 25, 50 and 75.
					owner.ProgressPercentage = (int)(100.0 * k / count);
					SubsetBounds bound = bounds[k];
					Swap(bound, DimensionA, DimensionB);
				}
			}

			private static void Swap(SubsetBounds bounds, ImageDimension dimA, ImageDimension dimB)
			{
				// All six values are read before any is written, so writing B cannot clobber A's
				// data. Example: T start 3, Z start 0 becomes T start 0, Z start 3.
				bool isValidA = bounds.GetValid(dimA);
				int startA = bounds.GetStart(dimA);
				int sizeA  = bounds.GetSize(dimA);
				bool isValidB = bounds.GetValid(dimB);
				int startB = bounds.GetStart(dimB);
				int sizeB  = bounds.GetSize(dimB);

				bounds.SetStart(dimB, startA);
				bounds.SetSize(dimB, sizeA);
				bounds.SetValid(dimB, isValidA);

				bounds.SetStart(dimA, startB);
				bounds.SetSize(dimA, sizeB);
				bounds.SetValid(dimA, isValidB);
			}

			/// <summary>
			/// Every block must have a size of at most one in both dimensions wherever the
			/// dimension is valid. Swapping then only relabels block positions and never reorders
			/// pixels.
			/// </summary>
			private void CheckBlocks(IEnumerable<SubsetBounds> blockBounds)
			{
				foreach (SubsetBounds bounds in blockBounds)
				{
					if (bounds.GetValid(DimensionA) && bounds.GetSize(DimensionA) > 1)
					{
						throw new ImageProcessingInputException(0, owner.Name,
							string.Format("The input image has a subblock whose size in the {0} dimension is greater than one.", DimensionA),
							null, null);
					}

					if (bounds.GetValid(DimensionB) && bounds.GetSize(DimensionB) > 1)
					{
						throw new ImageProcessingInputException(0, owner.Name,
							string.Format("The input image has a subblock whose size in the {0} dimension is greater than one.", DimensionB),
							null, null);
					}
				}
			}
		}
		#endregion class Executer
	}
}
