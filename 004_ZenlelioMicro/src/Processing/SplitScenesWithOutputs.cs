/*
 * Splits a multi-scene image into one output image per scene. When the input changes, the output
 * list is resized to the scene count and listeners are told to re-read the property list, which
 * exposes Output2 and generated ExtraOutput entries for further slots. ExecuteCore extracts each
 * scene with CreateSubset into a temporary document kept in tmpDocs, while the composer field lets
 * GetProgressInfo report that sub-function's progress. PostExecuteOverride then moves each
 * temporary document's sub-blocks and metadata into the matching output and disposes the temporary
 * document.
 */
namespace Zenlelio.Micro.Processing
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Linq;

	using Zenlelio.Micro;
	using Zenlelio.Micro.Document;
	using CyriTix;
	using CyriTix.Primitives;
	using Zenlelio.Micro.Processing;
	using Zenlelio.Micro.Processing.Primitives;
	using Zenlelio.Micro.Reflection;
	using Zenlelio.Micro.Utilities;
	using Zenlelio.Micro.Processing.Reflection;

	/// <summary>
	/// Extracts one or multiple subsets of multiscene images.
	/// </summary>
	[Function("SplitScenesWithOutputs", "Splits a multi scene image into the single scenes selected.")]
	[ImageProcessing(1, 1, 1, Int32.MaxValue, AffectedImageParts.ImageMetadata | AffectedImageParts.ImageStructure, SupportedImageTypes = SupportedImageTypes.IImage, CanProcessRois = false, CanProcessMultiBlockImages = false)]
	public class SplitScenesWithOutputs : ImageProcessingFunction1In1Out, IExposeFunctionProperties
	{
		#region Fields

		/// <summary>
		/// Set once per scene during ExecuteCore and cleared in its finally block; GetProgressInfo
		/// reads it from whatever thread polls progress.
		/// </summary>
		private FunctionComposer composer;
		/// <summary>
		/// Temporary per-scene results, matched to OutputImages by position; filled by ExecuteCore
		/// and drained by PostExecuteOverride.
		/// </summary>
		private List<IImage> tmpDocs;
		#endregion Fields

		#region Events

		/// <summary>
		/// Backing delegate for the explicitly implemented interface event, so that
		/// RaiseFunctionPropertiesChanged can invoke it.
		/// </summary>
		private event EventHandler FunctionPropertiesChangedImpl;

		event EventHandler IExposeFunctionProperties.FunctionPropertiesChanged
		{
			add { this.FunctionPropertiesChangedImpl += value; }
			remove { this.FunctionPropertiesChangedImpl -= value; }
		}

		#endregion Events

		#region Properties

		#region Output

        /// <summary>
        /// Gets or sets an additional output image if more than one scene is selected.
        /// </summary>
        [FunctionProperty(FunctionPropertyCategories.PrimaryOutputImage)]
        public virtual IImage Output2
        {
            get { return base.OutputImages.GetItemSafe(1); }
            set
            {
                // OnOutputChanged is raised only when SetItemSafe returns true.
                if (base.OutputImages.SetItemSafe(1, value))
                    this.OnOutputChanged();
            }
        }
        #endregion Output
        #endregion Properties

        #region Methods

        #region Public

        IList<IFunctionProperty> IExposeFunctionProperties.GetFunctionProperties() { return this.GetFunctionProperties(); }

        /// <summary>
        /// Provides progress information about the current operation
        /// </summary>
        /// <returns>Current operation progress.</returns>
        public override ProgressInfo GetProgressInfo()
        {
            // Copied to a local because ExecuteCore's finally block may null the field between the
            // null test and the call.
            var composer = this.composer;
            var ret = base.GetProgressInfo();
            return composer == null ? ret : composer.GetProgressInfo(ret);
        }

        /// <summary>
        /// Checks wether the function can process a certain <see cref="PixelType"/>.
        /// </summary>
        /// <param name="inputPixelType">Tested <see cref="PixelType"/>.</param>
        /// <returns>True if the functino can process buffers with the given <see cref="PixelType"/>.</returns>
        public override bool SupportsInputPixelType(PixelType inputPixelType)
        {
            return true;
        }

        /// <summary>
        /// Get all images which have been modified by the function and return them as an <see cref="IEnumerable"/>
        /// </summary>
        /// <returns>Collection of images</returns>
        public override IEnumerable<IImage> GetModifiedImages()
        {
            // Empty slots are skipped, so only outputs that exist are reported.
            return base.OutputImages.WhereNotNull();
        }
        #endregion Public

        #region Non-Public
        protected override void OnInputChanged()
        {
            var currentInput = Input;
            if (currentInput != null)
            {
                // SizeS is the scene count; for example, 4 scenes give 4 output slots, and
                // GetFunctionProperties then exposes Output2, Output3 and Output4.
                var numScenes = currentInput.Bounds.SizeS;
                base.OutputImages.AdaptListSize(numScenes);
                // Raised because the number of output properties depends on the slot count just
                // set.
                RaiseFunctionPropertiesChanged();
            }
            base.OnInputChanged();
        }

        /// <summary>
        /// Implementation of the execute function which must be overriden in any ProcessingFunction
        /// </summary>
        protected override void ExecuteCore()
        {
            ImageDocument current = null;
            try 
            {
                var count = this.OutputImages.Count;
                // Building the list from an array of count nulls gives it count entries, so
                // tmpDocs[i] can be assigned by index below; an empty list would throw on that
                // assignment.
                this.tmpDocs = new List<IImage>(new ImageDocument[count]);
                // Scene indices need not start at 0, so the loop index is offset: with StartS 2,
                // slot 0 takes scene 2.
                var startS = Input.Bounds.StartS;
                // Each scene gets an equal share of progress, for example 0.25 with four outputs.
                var subsetProgress = 1.0 / count;
                for(int i=0; i<count; i++)
                {
                    // A subset of size 1 in S selects exactly one scene for this slot.
                    var subsetStr = new SubsetInfo(new[]{
                        new SubsetInfo.DimensionSubset(ImageDimension.S, i + startS, 1)
                    }).SubsetString;
                    current = new ImageDocument();
                    var sf = new CreateSubset { SubsetString = subsetStr, Input = Input, Output = current };

                    // A fresh composer per scene is stored in the field so GetProgressInfo can
                    // scale that sub-function's progress.
                    composer = new ImageProcessingFunction.FunctionComposer(this);

                    composer.ExecuteSubFunction(sf, subsetProgress);
                    // Kept aside rather than written to the output now; PostExecuteOverride
                    // transfers it only if no error occurred.
                    this.tmpDocs[i] = sf.Output;
                    current = null;
                }
            }
            catch
            {
                // Temporary documents made before the failure are released here, since
                // PostExecuteOverride will not take them.
                if (current != null)
                    current.Dispose();
                if (this.tmpDocs != null)
                {
                    this.tmpDocs.OfType<IDisposable>().DisposeAll();
                    this.tmpDocs = null;
                }
                throw;
            }
            finally 
            {
                // Cleared even on failure so that GetProgressInfo falls back to the base progress.
                this.composer = null;
            }
        }

        protected override void InitializeOutputImageDocumentOverride(ImageDocument inputImageDocument, ImageDocument outputImageDocument)
        {
            // The output starts with no sub-blocks; its content is moved in from the temporary
            // scene documents after execution.
            outputImageDocument.SubBlocks.Clear();
        }

        protected override void Execute2d(CyriTix.Primitives.Image2d input, CyriTix.Primitives.Image2d output, TileContext tileContext)
        {
            var changePixelType = new ChangePixelType2d { ExecuteSite = ExecuteSite };
            // Copies the tile into the output with the output's pixel type; the site is detached
            // afterwards so the helper keeps no reference to it.
            changePixelType.Execute(input, output);
            changePixelType.ExecuteSite = null;
        }

        protected override void PostExecuteOverride()
        {
            // On error, or when ExecuteCore never filled tmpDocs, the outputs are left as
            // initialized.
            if (LastError == null && tmpDocs != null)
            {
                // Zip pairs by position and stops at the shorter sequence, so slot i receives
                // scene i.
                var docs = OutputImages.Zip(tmpDocs, (od, td) => new Pair<IImage, IImage>(od, td));
                foreach(var doc in docs)
                {
                    var orig = (ImageDocument)doc.First;
                    var toTake = (ImageDocument)doc.Second;
                    var scrcSubBlocks = orig.SubBlocks;
                    scrcSubBlocks.Clear();

                    // Order matters here: orig takes toTake's sub-blocks, toTake's list is
                    // emptied, and only then is toTake disposed, so that disposal runs on a
                    // document with no sub-blocks.
                    scrcSubBlocks.Add(toTake.SubBlocks);
                    orig.SetMetadata(toTake.Metadata);
                    
                    toTake.SubBlocks.Clear();
                    // Once the sub-block set changes, caches are invalidated, blocks sorted and
                    // bounds recalculated before the change is announced, so listeners see
                    // consistent bounds.
                    scrcSubBlocks.InvalidateCaches();
                    scrcSubBlocks.SortByScale();
                    orig.RecalculateBounds();
                    orig.RaiseDataChanged();
                    orig.SetModified();
                    toTake.Dispose();
                }
            }

            base.PostExecuteOverride();
        }

        #region FunctionProperty

        protected virtual IList<IFunctionProperty> GetFunctionProperties()
        {
            var result = FunctionProperty.Extract(this);

            var images = this.OutputImages;
            // Slots 0 and 1 get no generated entries; Output2 already covers slot 1.
            const int fixedOutputParamsCount = 2;
            switch(images.Count)
            {
                // With at most one slot, Output2 would refer to nothing, so its extracted property
                // is removed.
                case 0:
                case 1:
                    for(int i=0; i<result.Count; i++)
                    {
                        if(result[i].Name == "Output2")
                        {
                            result.RemoveAt(i);
                            break;
                        }
                    }
                    break;
                case 2:
                    break;
                default: 
                    // With five slots, this adds ExtraOutput entries for slots 2, 3 and 4, named
                    // Output3, Output4 and Output5.
                    for(int i=fixedOutputParamsCount; i<images.Count; i++)
                    {
                        result.Add(new ExtraOutput(this, images, i));
                    }
                    break;
            }

            return result;
        }

        protected void RaiseFunctionPropertiesChanged()
        {
            // Copied to a local so that a handler removed on another thread between the test and
            // the call cannot cause a null invocation.
            var handler = this.FunctionPropertiesChangedImpl;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        #region ImageDocument

        /// <summary>
        /// Property entry for an output slot beyond Output2; it refers to the live output list
        /// rather than a snapshot, so later resizing is visible through Value.
        /// </summary>
        private class ExtraOutput : IFunctionProperty
        {
            private readonly IList<IImage> images;
            private readonly int index;

            public ExtraOutput(FunctionBase owner, IList<IImage> images, Int32 index)
            {
                FunctionInstance = owner;
                this.images = images;
                this.index = index;
                // Names are one-based: slot 2 becomes Output3.
                Name = String.Concat("Output", index + 1);
                Metadata = new FunctionPropertyMetadata(Name);
            }
            public bool CanWrite
            {
                get { return true; }
            }

            public FunctionPropertyCategories Category
            {
                get { return FunctionPropertyCategories.PrimaryOutputImage; }
            }

            [NotNull]
            public string LocalizedName
            {
                get { return Metadata.Text; }
            }

            [NotNull]
            public FunctionPropertyMetadata Metadata { get; private set; }

            [NotNull]
            public Object FunctionInstance { get; private set; }

            [NotNull]
            public String Name { get; private set; }

            [NotNull]
            public Type PropertyType
            {
                get { return typeof(IImage); }
            }

            [CanBeNull]
            public object Value
            {
                get
                {
                    // Returns null, and the setter below does nothing, once the list has shrunk
                    // below this slot since the entry was made.
                    if(images.Count > this.index)
                        return images[this.index];
                    return null;
                }
                set
                {
                    if (images.Count > this.index)
                        images[this.index] = (IImage)value;
                }
            }

            object[] IFunctionProperty.GetCustomAttributes(Type attributeType, Boolean inherit)
            {
                // Reports no attributes of any type.
                return new object[]{};
            }
        }
        #endregion ImageDocument
        #endregion FunctionProperty
        #endregion Non-Public
        #endregion Methods
    }
}
