/*
 * Each plane of the input (one block, Z, time, scene and rotation index) is handled in turn. The
 * graphic layers on that plane are cloned and their measurements refreshed on the copies. The
 * copies are then drawn once per channel into RGB sub-blocks of a separate annotation document.
 * ExecuteCore then runs the Merge sub-function to combine input and annotation, using
 * ChangePixelType first when PixelType differs from the input's. If nothing was drawn, or the run
 * was cancelled, the input is only converted or copied to the output.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using Zenlelio.Micro.Analyzing.InteractiveMeasurement;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Graphics;
using CyriTix;
using CyriTix.View;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing
{
    [ImageProcessingAttribute(1, 1, AffectedImageParts.Pixels, CanProcessMultiBlockImages = true)]
    public class BurnInAnnotation : ImageProcessingFunction1In1Out
    {
        /// <summary>
        /// Pixel type the output must have; when the input's type differs, a ChangePixelType
        /// sub-function is run on the way to the output.
        /// </summary>
        public PixelType PixelType { get; set; }

        /// <summary>
        /// Display setting handed to special measurers; for multi-block documents GetDisplaySetting
        /// replaces it with a per-block copy taken from the document metadata.
        /// </summary>
        public DisplaySetting DisplaySetting { get; set; }

        protected override void ExecuteCore()
        {
            if (Input == null || Output == null)
                return;
            ImageDocument inputImageDocument = Input as ImageDocument;
            ImageDocument outputImageDocument = Output as ImageDocument;

            // A null result covers three cases: no plane had graphic elements, every render
            // failed, or the user cancelled. In each case the input is still passed to the output
            // without annotation.
            ImageDocument annotationDocument = CreateAnnotationDocument(inputImageDocument);
            if (annotationDocument == null)
            {
                OutputWithoutAnnotation(inputImageDocument, outputImageDocument);
                return;
            }
            MergeInputWithAnnotation(inputImageDocument, annotationDocument, outputImageDocument);
        }

        protected override void PreExecuteOverride()
        {
            // Input and Output may be the same document, so OutputWithoutAnnotation and
            // MergeInputWithAnnotation must never write into the document they are still reading.
            CanProcessInplace = true;
            base.PreExecuteOverride();
        }

        // ImageDocument: for images with multiple ImageBlocks (different posX, posY), it only support one SubBlock
        static ImageSubBlock CreateImageSubBlockFromVisual(SubsetBounds subsetBounds, Visual visual)
        {
            // Renders the visual into a bitmap the size of the bounds and returns it as an Rgb24
            // sub-block placed at those bounds. Null input or any failure gives null, and the
            // caller then adds nothing for that channel.
            if (visual == null || subsetBounds == null)
                return null;

            try
            {
                // At 96 DPI one WPF unit is one pixel, so bounds of 1024×768 capture the visual's
                // area from 0,0 to 1024,768 in image pixel coordinates.
                RenderTargetBitmap renderTargetBitmap = new RenderTargetBitmap(subsetBounds.SizeX, subsetBounds.SizeY, 96, 96, PixelFormats.Pbgra32);
                renderTargetBitmap.Render(visual);
                renderTargetBitmap.Freeze();

                ImageSubBlock imageSubBlock = new ImageSubBlock();
                // The sub-block is Rgb24, so the premultiplied alpha of the Pbgra32 bitmap is
                // dropped when the pixels are copied in.
                imageSubBlock.Initialize(PixelType.Bgr24, subsetBounds);
                imageSubBlock.CopyPixelsFromBitmapSource(renderTargetBitmap);

                return imageSubBlock;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Builds a new collection from the document-level layers plus the layers of every metadata
        /// node inside subsetBounds. With null bounds only the document-level layers are included.
        /// </summary>
        static GraphicLayerCollection GetLayers(ImageDocument imageDocument, SubsetBounds subsetBounds)
        {
            if (imageDocument == null)
                return null;
            GraphicLayerCollection layers = new GraphicLayerCollection();
            layers.Merge(imageDocument.Metadata.Layers);

            // Add SubBlock Metadata Layers
            if (subsetBounds != null)
            {
                ImageMetadataNodeCollection subsetMetadataNodes = imageDocument.Metadata.MetadataNodes.GetSubset(subsetBounds);
                foreach (ImageMetadataNode metadataNode in subsetMetadataNodes)
                    if (metadataNode.HasLayers)
                        layers.Merge(metadataNode.Layers);
            }

            return layers;
        }

        /// <summary>
        /// Draws every element of every layer into one DrawingVisual. Each layer's opacity is
        /// pushed before its elements and popped after them, so it applies to that layer alone.
        /// </summary>
        static Visual GetAnnotationVisual(GraphicLayerCollection layers)
        {
            TimingSection timingSection = new TimingSection(typeof(BurnInAnnotation), 4, "GetAnnotationVisual");
            if (layers == null)
                return null;
            DrawingVisual drawingVisual = new DrawingVisual();
            using (DrawingContext drawingContext = drawingVisual.RenderOpen())
            {
                RenderContext renderContext = new RenderContext();
                foreach (GraphicLayer layer in layers)
                {
                    drawingContext.PushOpacity(layer.Opacity);
                    foreach (GraphicElement graphicElement in layer.Elements)
                    {
                        // An element whose LastRenderScale is NaN is drawn with the scale left by
                        // the previous element, or with the RenderContext default if it comes
                        // first.
                        if (!Double.IsNaN(graphicElement.LastRenderScale))
                            renderContext.Scale = graphicElement.LastRenderScale;
                        TimingSection sectionElement = new TimingSection(typeof(BurnInAnnotation), 5, "Render-Element");
                        graphicElement.Render(drawingContext, renderContext);
                        sectionElement.Stop();
                    }
                    drawingContext.Pop();
                }
            }
            timingSection.Stop();

            return drawingVisual;
        }

        // Merge the OriginalImageDocument and Annotation Document
        private void MergeInputWithAnnotation(ImageDocument inputImageDocument, ImageDocument annotationDocument, ImageDocument outputImageDocument)
        {
            // If the input already has the target type and Merge supports it, input and annotation
            // are merged straight into the output. If the types differ and Merge supports the
            // target type, the input is first converted into a temporary document and then merged.
            // Otherwise the output only receives the converted input, without annotation.
            Merge merge = new Merge();

            if (inputImageDocument.PixelType == PixelType)
            {
                if (merge.SupportsInputPixelType(inputImageDocument.PixelType))
                {
                    merge.Input = inputImageDocument;
                    merge.Input2 = annotationDocument;
                    merge.Output = outputImageDocument;
                    RunSubFunction(merge);
                    return;
                }
                OutputWithoutAnnotation(inputImageDocument, outputImageDocument);
            }
            else
            {
                ChangePixelType changePixelType = new ChangePixelType();
                changePixelType.PixelType = PixelType;
                changePixelType.Input = inputImageDocument;
                if (merge.SupportsInputPixelType(PixelType))
                {
                    // Converting into a separate document leaves the input untouched, which
                    // matters when input and output are the same document.
                    ImageDocument tempImageDocument = new ImageDocument();
                    changePixelType.Output = tempImageDocument;
                    RunSubFunction(changePixelType);

                    merge.Input = tempImageDocument;
                    merge.Input2 = annotationDocument;
                    merge.Output = outputImageDocument;
                    RunSubFunction(merge);
                    return;
                }

                // Merge cannot take the target type here, so the output holds the converted input
                // without burnt-in annotation.
                OutputWithoutAnnotation(inputImageDocument, outputImageDocument);
            }
        }

        // Output the original ImageDocument
        private void OutputWithoutAnnotation(ImageDocument inputImageDocument, ImageDocument outputImageDocument)
        {
            if (inputImageDocument.PixelType != PixelType)
            {
                // When working in place, the input is first copied into a new document so
                // ChangePixelType reads from the copy while it writes the shared one.
                if (inputImageDocument == outputImageDocument)
                {
                    ImageDocument tempInputImageDocument = new ImageDocument();
                    tempInputImageDocument.InitializeFrom(inputImageDocument, ImageInitializeModes.All);
                    inputImageDocument = tempInputImageDocument;
                }

                ChangePixelType changePixelType = new ChangePixelType();
                changePixelType.PixelType = PixelType;
                changePixelType.Input = inputImageDocument;
                changePixelType.Output = outputImageDocument;
                RunSubFunction(changePixelType);
            }
            else
            {
                // Same type and the same document means the output already holds the result; only
                // a separate output needs a full copy.
                if (inputImageDocument != outputImageDocument)
                    outputImageDocument.InitializeFrom(inputImageDocument, ImageInitializeModes.All);
            }
        }

        /// <summary>
        /// Walks every plane of the document, refreshes measurements on cloned elements and renders
        /// one annotation sub-block per channel. Returns null when nothing was rendered or the user
        /// cancelled.
        /// </summary>
        private ImageDocument CreateAnnotationDocument(ImageDocument imageDocument)
        {
            if (imageDocument == null)
                return null;

            ImageDocument annotationDocument = new ImageDocument();

            // If the input document has no measurement storage yet, one is created, added to its
            // custom storage and initialized from it. The input document therefore gains this item
            // as a side effect.
            InteractiveMeasurementStorage interactiveMeasurementStorage = imageDocument.CustomStorage.StorageItems.Find("InteractiveMeasurementStorage") as InteractiveMeasurementStorage;
            if (interactiveMeasurementStorage == null)
            {
                interactiveMeasurementStorage = new InteractiveMeasurementStorage();
                imageDocument.CustomStorage.StorageItems.Add(interactiveMeasurementStorage);
                interactiveMeasurementStorage.InitializeFrom(imageDocument);
            }
            InteractiveMeasurementRecorder interactiveMeasurementRecorder = new InteractiveMeasurementRecorder(interactiveMeasurementStorage);
            SubsetBounds imageDocumentBounds = imageDocument.Bounds;
            ExecutionSiteHelper executionSiteHelper = new ExecutionSiteHelper(ExecuteSite);
            executionSiteHelper.Maximum = 1;
            // The progress maximum is the product of all contained dimension sizes except Channel,
            // e.g. 2 Z × 3 time points = 6 steps.
            ImageDimension[] containedImageDimensions = imageDocumentBounds.GetContainedDimensions(false, false);
            foreach (var dim in containedImageDimensions)
                if (dim != ImageDimension.C)
                    executionSiteHelper.Maximum *= imageDocumentBounds.GetSize(dim);

            // Each loop level narrows a clone of the bounds to a single index of one dimension,
            // offset from the document's start. For example, Z start 5 and i = 2 give Z start 7
            // with size 1. Dimensions that are not valid keep the bounds unchanged.
            for (int n = 0; n < imageDocumentBounds.GetSize(ImageDimension.B); n++)
            {
                SubsetBounds subsetBounds2 = imageDocumentBounds.Clone();
                if (imageDocumentBounds.GetValid(ImageDimension.B))
                {
                    subsetBounds2.SetStart(ImageDimension.B, n + imageDocumentBounds.GetStart(ImageDimension.B));
                    subsetBounds2.SetSize(ImageDimension.B, 1);
                }
                for (int i = 0; i < imageDocumentBounds.GetSize(ImageDimension.Z); i++)
                {
                    SubsetBounds subsetBounds3 = subsetBounds2.Clone();
                    if (imageDocumentBounds.GetValid(ImageDimension.Z))
                    {
                        subsetBounds3.SetStart(ImageDimension.Z, i + imageDocumentBounds.GetStart(ImageDimension.Z));
                        subsetBounds3.SetSize(ImageDimension.Z, 1);
                    }

                    for (int j = 0; j < imageDocumentBounds.GetSize(ImageDimension.T); j++)
                    {
                        SubsetBounds subsetBounds4 = subsetBounds3.Clone();
                        if (imageDocumentBounds.GetValid(ImageDimension.T))
                        {
                            subsetBounds4.SetStart(ImageDimension.T, j + imageDocumentBounds.GetStart(ImageDimension.T));
                            subsetBounds4.SetSize(ImageDimension.T, 1);
                        }
                        for (int k = 0; k < imageDocumentBounds.GetSize(ImageDimension.S); k++)
                        {
                            SubsetBounds subsetBounds5 = subsetBounds4.Clone();
                            if (imageDocumentBounds.GetValid(ImageDimension.S))
                            {
                                subsetBounds5.SetStart(ImageDimension.S, k + imageDocumentBounds.GetStart(ImageDimension.S));
                                subsetBounds5.SetSize(ImageDimension.S, 1);
                            }
                            for (int i2 = 0; i2 < imageDocumentBounds.GetSize(ImageDimension.R); i2++)
                            {
                                SubsetBounds subsetBounds6 = subsetBounds5.Clone();
                                if (imageDocumentBounds.GetValid(ImageDimension.R))
                                {
                                    subsetBounds6.SetStart(ImageDimension.R, i2 + imageDocumentBounds.GetStart(ImageDimension.R));
                                    subsetBounds6.SetSize(ImageDimension.R, 1);
                                }
                                // Layers are looked up with the accessor's own bounds, so
                                // metadata-node layers come only from nodes within this plane.
                                ImageAccessor imageAccessor = imageDocument.CreateAccessor(subsetBounds6);
                                GraphicLayerCollection layers = GetLayers(imageDocument, imageAccessor.Bounds);
                                if (layers == null)
                                    continue;
                                // Measurements and rendering act on the copies, so the document's
                                // own layer collections are not given the refreshed values.
                                GraphicLayerCollection clonedLayers = CloneLayers(layers);
                                List<GraphicElement> elements = clonedLayers.GetAllElements();
                                if (elements == null || elements.Count < 1)
                                    continue;
                                // Progress advances only for planes that have elements.
                                // Cancellation returns null, which discards any sub-blocks already
                                // rendered.
                                if (executionSiteHelper.SetProgress_CheckCancel())
                                    return null;
                                // Measurements are refreshed before drawing so the burnt-in labels
                                // show the values of this plane.
                                UpdateMesurements(imageAccessor, interactiveMeasurementRecorder, elements);
                                for (int l = 0; l < imageAccessor.Bounds.GetSize(ImageDimension.C); l++)
                                {
                                    SubsetBounds subsetBounds7 = imageAccessor.Bounds.Clone();
                                    if (imageAccessor.Bounds.GetValid(ImageDimension.C))
                                    {
                                        subsetBounds7.SetStart(ImageDimension.C, l + imageAccessor.Bounds.GetStart(ImageDimension.C));
                                        subsetBounds7.SetSize(ImageDimension.C, 1);
                                    }
                                    SubsetBounds subsetBounds8 = subsetBounds7.Clone();
                                    // The clone is passed by ref because the call may rewrite it.
                                    // The returned sub-blocks only decide whether this channel has
                                    // pixel data to annotate.
                                    ImageSubBlockCollection imageSubBlocks = imageAccessor.GetEffectiveCenterSubBlocks(ref subsetBounds8, BoundsOrigin.Region, 1.0);
                                    if (imageSubBlocks != null && imageSubBlocks.Count > 0)
                                    {
                                        // The same cloned layers are drawn again for every
                                        // channel, each time into a sub-block placed at that
                                        // channel's bounds.
                                        ImageSubBlock imageSubBlock = CreateImageSubBlockFromVisual(subsetBounds7, GetAnnotationVisual(clonedLayers));
                                        if (imageSubBlock != null)
                                            annotationDocument.SubBlocks.Add(imageSubBlock);
                                    }
                                }

                            }

                        }

                    }

                }

            }
            if (annotationDocument.SubBlocks.Count > 0)
            {
                // The annotation document's bounds are derived from the sub-blocks just added.
                annotationDocument.RecalculateBounds();
                return annotationDocument;
            }

            return null;
        }

        /// <summary>
        /// Elements with a special measurer are measured with the display setting for this
        /// accessor. Other elements with visible measurements are measured through the recorder,
        /// and the reordered results are stored on the element and written into its label text. All
        /// other elements are left as they are.
        /// </summary>
        private void UpdateMesurements(ImageAccessor imageAccessor, InteractiveMeasurementRecorder interactiveMeasurementRecorder, IList<GraphicElement> elements)
        {
            if (elements == null)
                return;
            foreach (var element in elements)
            {
                IMeasure specialMeasurer = FeatureMeasurer.GetSpecialMeasurer(element);
                if (specialMeasurer != null)
                {
                    DisplaySetting displaySetting = GetDisplaySetting(imageAccessor);
                    specialMeasurer.MeasureWithoutNotification(imageAccessor, displaySetting);
                }
                else if (element.IsMeasurementVisible && interactiveMeasurementRecorder != null)
                {
                    IList<MeasureResult> measureResults = interactiveMeasurementRecorder.MakeMeasurementWithoutElementChange(imageAccessor,
                                                                                                                     element, GraphicEditFlags.UpdateMeasurement, false);
                    IList<MeasureResult> reorderedMeasureResults = InteractiveMeasurementHelper.ReorderMeasurements(element, measureResults);
                    FeatureMeasurer.SetMeasurements(element, reorderedMeasureResults, false);
                    FeatureMeasurer.UpdateMeasurementsText(element, reorderedMeasureResults, false);
                }
            }
        }

        private DisplaySetting GetDisplaySetting(ImageAccessor imageAccessor)
        {
            DisplaySetting displaySetting = DisplaySetting;
            // The DisplaySetting property is used unchanged unless the container document is
            // multi-block.
            if (imageAccessor == null || imageAccessor.ContainerDocument == null ||
                !imageAccessor.ContainerDocument.Bounds.IsMultiBlock)
                return displaySetting;
            ImageDocument imageDocument = imageAccessor.ContainerDocument;
            Collection<ImageSubsetDefinition> imageSubsetDefinitions = imageDocument.ImageSubsetDefinitions;
            int startB = imageAccessor.Bounds.StartB;
            int startC;
            int sizeC;
            // The block's channel range comes from the subset definition at the block's start
            // index when one exists, otherwise from the bounds of that block's sub-blocks.
            if (imageSubsetDefinitions != null && startB < imageSubsetDefinitions.Count)
            {
                startC = imageSubsetDefinitions[startB].StartC;
                sizeC = imageSubsetDefinitions[startB].SizeC;
            }
            else
            {
                ImageSubBlockCollection imageSubBlocks = imageDocument.SubBlocks.GetSubset(new SubsetBounds() { StartB = imageAccessor.Bounds.StartB });
                SubsetBounds subsetBounds = imageSubBlocks.GetBounds();
                startC = subsetBounds.StartC;
                sizeC = subsetBounds.SizeC;
            }
            // A clone of the document's display setting is narrowed to the block's channels, e.g.
            // StartC 3 and SizeC 2 give SelectRange(3, 2). For multi-block documents the
            // DisplaySetting property is therefore not used.
            displaySetting = imageDocument.Metadata.DisplaySetting.Clone();
            displaySetting.SelectRange(startC, sizeC);
            return displaySetting;
        }

        /// <summary>
        /// Copies each layer's name, opacity and protection flag and clones every element in order
        /// into a new layer.
        /// </summary>
        private GraphicLayerCollection CloneLayers(GraphicLayerCollection layers)
        {
            if (layers == null)
                return null;
            GraphicLayerCollection cloned = new GraphicLayerCollection();
            foreach (var layer in layers)
            {
                GraphicLayer clonedLayer = new GraphicLayer();
                clonedLayer.Name = layer.Name;
                clonedLayer.Opacity = layer.Opacity;
                foreach (var element in layer.Elements)
                {
                    GraphicElement clonedElement = element.Clone();
                    // UniqueName and DisplayId are set explicitly so each copy carries the same
                    // identifiers as its source element.
                    clonedElement.UniqueName = element.UniqueName;
                    clonedElement.DisplayId = element.DisplayId;
                    clonedLayer.Elements.Add(clonedElement);
                }
                clonedLayer.IsProtected = layer.IsProtected;
                cloned.Add(clonedLayer);
            }
            return cloned;
        }
    }
}
