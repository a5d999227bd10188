/*
 * Supplies a point spread function for each channel of a deconvolution pipeline by extending the
 * theoretical PSF generator: each channel either computes its PSF or takes one from an imported
 * PSF document held in input slots 1 to 8, where slot n feeds channel n-1. Two cached copies of
 * the parameters are kept. orgPsfParameter holds the initial theoretical settings used as a
 * fallback. rawPsfParameter receives settings and extracted channel images from imported PSFs, and
 * both are rebuilt in OnInputChanged and read by UpdateChannel, SetPsfSource and
 * SetExternalPsfChannel. Imported PSFs are stored in an image document as attachments named
 * "PSF-<slot>-<name>" and restored by LoadPsfFrom. At execution, PreExecuteOverride settles each
 * channel's source, the base class computes the non-external channels, and ExecuteCore rebuilds
 * the output from the imported subblocks plus stored theoretical ones.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Xml.Linq;

using Zenlelio.Micro.Diagnostics;
using CyriTix;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Processing.Components;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;


namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// IDynamicMetadata is served by UpdateMetadata, which shows or hides the eight PSF slot
    /// entries registered in the constructor.
    /// </summary>
    [FunctionAttribute("PSFProvider", "Provides a PSF from different sources.")]
    public partial class PSFProvider : PSFGenerator, IDynamicMetadata
    {
        /// <summary>
        /// Upper bound on PSF slots, matching the Psf1 to Psf8 properties and metadata entries;
        /// channels beyond it get no slot.
        /// </summary>
        private const int MaxPsfInputChannels = 8;
        /// <summary>
        /// Snapshot of the initial theoretical parameters, taken in OnInputChanged or lazily in
        /// SetExternalPsfChannel; used to restore a channel when an imported PSF is dropped or
        /// doesn't match.
        /// </summary>
        private PSFParameter orgPsfParameter;
        /// <summary>
        /// Working copy that receives settings and extracted channel images from imported PSFs;
        /// FindOptimalPsfType and SetPsfSource read it, and SetExternalPsfChannel creates it if
        /// OnInputChanged has not run yet.
        /// </summary>
        private PSFParameter rawPsfParameter;
        /// <summary>
        /// Subblocks appended to the output after the imported ones in ExecuteCore and cleared
        /// there afterwards, so each run starts with an empty collection.
        /// </summary>
        private ImageSubBlockCollection theoreticalSubblocks = new ImageSubBlockCollection();
        /// <summary>
        /// Set while LoadPsfFrom applies a loaded PSF, so that a nested LoadPsfFrom call returns
        /// without doing anything.
        /// </summary>
        private bool lockRecursion = false;

        /// <summary>
        /// Registers the switch entry and one hidden entry per slot; UpdateMetadata later makes a
        /// slot entry visible when its channel uses an external PSF.
        /// </summary>
        public PSFProvider()
        {
            Metadata.Add(new ImageProcessingFunctionPropertyMetadata("UseExternalPsf"));

            string psfChannelString = Localizer.Instance.GetString("PSFProvider_PsfChannel", "Psf Channel {0}");
            for (int i = 0; i < MaxPsfInputChannels; i++)
            {
                // Entry names "Psf1" to "Psf8" must equal the property names below, because
                // UpdateMetadata looks them up by this string; the displayed text carries the same
                // 1-based number.
                string currentPsfMeta = "Psf" + (i + 1);
                Metadata.Add(new FunctionPropertyMetadata(currentPsfMeta));
                Metadata[currentPsfMeta].Visibility = System.Windows.Visibility.Collapsed;
                Metadata[currentPsfMeta].Text = String.Format(psfChannelString, i + 1);
            }
        }

        /// <summary>
        /// Each PsfN property reads and writes input slot N, and OnPsfChanged(N) then checks the
        /// image and matches it to channel N-1, so the slot can already be empty again when the
        /// setter returns.
        /// </summary>
        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        public IImage Psf1
        {
            get { return InputImages.GetItemSafe(1); }
            set
            {
                InputImages.SetItemSafe(1, value);
                OnPsfChanged(1);
            }
        }

        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        public IImage Psf2
        {
            get { return InputImages.GetItemSafe(2); }
            set
            {
                InputImages.SetItemSafe(2, value);
                OnPsfChanged(2);
            }
        }

        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        public IImage Psf3
        {
            get { return InputImages.GetItemSafe(3); }
            set
            {
                InputImages.SetItemSafe(3, value);
                OnPsfChanged(3);
            }
        }

        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        public IImage Psf4
        {
            get { return InputImages.GetItemSafe(4); }
            set
            {
                InputImages.SetItemSafe(4, value);
                OnPsfChanged(4);
            }
        }

        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        public IImage Psf5
        {
            get { return InputImages.GetItemSafe(5); }
            set
            {
                InputImages.SetItemSafe(5, value);
                OnPsfChanged(5);
            }
        }

        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        public IImage Psf6
        {
            get { return InputImages.GetItemSafe(6); }
            set
            {
                InputImages.SetItemSafe(6, value);
                OnPsfChanged(6);
            }
        }

        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        public IImage Psf7
        {
            get { return InputImages.GetItemSafe(7); }
            set
            {
                InputImages.SetItemSafe(7, value);
                OnPsfChanged(7);
            }
        }

        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        public IImage Psf8
        {
            get { return InputImages.GetItemSafe(8); }
            set
            {
                InputImages.SetItemSafe(8, value);
                OnPsfChanged(8);
            }
        }

        /// <summary>
        /// When the parameter's channel count differs from MultiChannelCount the getter reports
        /// false. With MultiChannelParameterIndex negative it is true if any channel uses an
        /// external PSF, e.g. flags false, true, false give true; otherwise it reflects only the
        /// selected channel. The setter writes all channels or just the selected one by the same
        /// rule.
        /// </summary>
        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        public bool UseExternalPsf
        {
            get
            {
                if (this.PsfParameter.ChannelParameters.Count != this.MultiChannelCount)
                    return false;

                bool externalPsf = false;
                if (this.MultiChannelParameterIndex < 0)
                {
                    foreach (var par in this.PsfParameter.ChannelParameters)
                    {
                        externalPsf |= par.UseExternalPsf;
                    }
                }
                else
                {
                    externalPsf = this.PsfParameter.ChannelParameters[this.MultiChannelParameterIndex].UseExternalPsf;
                }
                return externalPsf;
            }
            set
            {
                if (this.MultiChannelParameterIndex < 0)
                {
                    foreach (var par in this.PsfParameter.ChannelParameters)
                    {
                        par.UseExternalPsf = value;
                    }
                }
                else
                {
                    PsfParameter.ChannelParameters[MultiChannelParameterIndex].UseExternalPsf = value;
                }
            }
        }

        /// <summary>
        /// Slot N is shown only when channel N-1 exists both in the input (SizeC) and in the
        /// parameters and uses an external PSF. Example: SizeC 3 with 4 channel parameters can show
        /// Psf1 to Psf3 and always collapses Psf4 to Psf8.
        /// </summary>
        public void UpdateMetadata()
        {
            int visiblePsfInputChannels = Input != null ? Input.Bounds.SizeC : PsfParameter.ChannelParameters.Count;

            visiblePsfInputChannels = Math.Min(visiblePsfInputChannels, PsfParameter.ChannelParameters.Count);

            // Reachable only with more than eight channel parameters, since the count was already
            // capped at the parameter count; it is then capped at eight and a warning logged.
            if (visiblePsfInputChannels > MaxPsfInputChannels)
            {
                visiblePsfInputChannels = Math.Min(visiblePsfInputChannels, MaxPsfInputChannels);
                string tooManyChannelsString = Localizer.Instance.GetString("PSFProvider_TooManyChannels", "Only up to {0} PSF channels are supported.");
                tooManyChannelsString = String.Format(tooManyChannelsString, MaxPsfInputChannels);
                LocalEventLog.Instance.Add(new UserInformation(UserInformationType.Warning, tooManyChannelsString));
            }

            for (int i = 0; i < visiblePsfInputChannels; i++)
            {
                string currentPsfMeta = "Psf" + (i + 1);
                bool useExternalPsf = this.PsfParameter.ChannelParameters[i].UseExternalPsf;
                Metadata[currentPsfMeta].Visibility = useExternalPsf ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            }
            for (int i = visiblePsfInputChannels; i < MaxPsfInputChannels; i++)
            {
                string currentPsfMeta = "Psf" + (i + 1);
                Metadata[currentPsfMeta].Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Stores every ImageDocument found in slots 1 upward as a binary attachment named
        /// "PSF-&lt;slot&gt;-&lt;name&gt;", skipping names the document already has, and records
        /// the plain name on channel slot-1. Existing PSF attachments are cleared first only on
        /// request.
        /// </summary>
        public void AttachPsfTo([NotNull] ImageDocument document, bool clearPsfAttachments = false)
        {
            if (clearPsfAttachments)
            {
                document.ClearPsfAttachments();
            }

            for (int i = 1; i < this.InputImages.Count; ++i)
            {
                ImageDocument input = this.InputImages.GetItemSafe(i) as ImageDocument;

                if (input != null)
                {
                    string attachmentName = "PSF-" + i + "-" + input.Name;

                    if (input != null && document.Attachments.Find(attachmentName) == null)
                    {
                        BinaryData psfAttachment = new BinaryData();
                        psfAttachment.SetData(input);
                        psfAttachment.Name = attachmentName;

                        if (document.Attachments.Find(psfAttachment.Name) == null)
                            document.Attachments.Add(psfAttachment);
                    }

                    // Slot i feeds channel i-1; a slot beyond the channel parameter list still
                    // gets an attachment but no recorded name.
                    int channelIndex = i - 1;
                    if (channelIndex < this.PsfParameter.ChannelParameters.Count)
                    {
                        // Example: "PSF-2-bead.czi" without its first six characters gives
                        // "bead.czi"; the fixed prefix length holds for single-digit slot numbers.
                        this.PsfParameter.ChannelParameters[channelIndex].AttachedPsfName = attachmentName.Remove(0, 6);// 6 is length(PSF-#-)
                    }
                }
            }
        }

        /// <summary>
        /// Same steps as the other overload, but only for the slot feeding channelIndex (slot
        /// channelIndex+1), and existing PSF attachments are never cleared.
        /// </summary>
        public void AttachPsfTo([NotNull] ImageDocument document, int channelIndex)
        {
            for (int i = 1; i < this.InputImages.Count; ++i)
            {
                int currentPsfChannel = i - 1;
                ImageDocument input = this.InputImages.GetItemSafe(i) as ImageDocument;

                if (input != null && currentPsfChannel == channelIndex)
                {
                    string attachmentName = "PSF-" + i + "-" + input.Name;

                    if (input != null && document.Attachments.Find(attachmentName) == null)
                    {
                        BinaryData psfAttachment = new BinaryData();
                        psfAttachment.SetData(input);
                        psfAttachment.Name = attachmentName;

                        if (document.Attachments.Find(psfAttachment.Name) == null)
                            document.Attachments.Add(psfAttachment);
                    }

                    
                    if (currentPsfChannel < this.PsfParameter.ChannelParameters.Count)
                    {
                        this.PsfParameter.ChannelParameters[currentPsfChannel].AttachedPsfName = attachmentName.Remove(0, 6);// 6 is length(PSF-#-)
                    }
                }
            }
        }

        /// <summary>
        /// Reverses AttachPsfTo: for each attachment whose name starts with "PSF", the character at
        /// position 4 gives the slot; a non-digit there parses to 0 and the attachment is skipped.
        /// </summary>
        public void LoadPsfFrom([NotNull] ImageDocument document)
        {
            if (lockRecursion)
            {
                return;
            }

            foreach (BinaryData attatchment in document.Attachments)
            {
                if (attatchment.Name.StartsWith("PSF"))
                {
                    int destinationIndex;
                    int.TryParse(attatchment.Name[4].ToString(), out destinationIndex);
                    if (destinationIndex > 0)
                    {
                        // Stripping the "PSF-n-" prefix gives the name set on the loaded document
                        // and compared with the slot's current document.
                        string psfName = attatchment.Name.Remove(0, 6);

                        BinaryData aPrefixedPsfBinaryData = attatchment;
                        ImageDocument psfImageDocument = aPrefixedPsfBinaryData.GetImageDocument(psfName.EndsWith(".czi", StringComparison.Ordinal) ? psfName.Substring(0, psfName.Length - 4) : psfName);
                        psfImageDocument.Name = psfName;
                        ImageDocument currentPsf = InputImages.GetItemSafe(destinationIndex) as ImageDocument;
                        
                        //Load only if name differs
                        if (currentPsf == null
                            || currentPsf.Name != psfImageDocument.Name)
                        {
                            // A slot is replaced only when empty or holding a differently named
                            // document, so loading the same attachments again leaves existing PSFs
                            // and their matching untouched.
                            InputImages.SetItemSafe(destinationIndex, psfImageDocument);
                            // The lock spans OnPsfChanged and the name update; any LoadPsfFrom
                            // call reached from that path returns at once.
                            lockRecursion = true;
                            OnPsfChanged(destinationIndex);
                            int channelIndex = destinationIndex - 1;
                            if (channelIndex < this.PsfParameter.ChannelParameters.Count)
                            {
                                this.PsfParameter.ChannelParameters[channelIndex].AttachedPsfName = psfImageDocument.Name;
                            }
                            lockRecursion = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clears all PSF attachments of the image, then InternalStateReset empties the slots and
        /// caches, and every channel loses its attached name.
        /// </summary>
        public void RemovePsfAttachments([NotNull] ImageDocument image)
        {
            image.ClearPsfAttachments();
            InternalStateReset();
            PsfParameter.ChannelParameters.ForEach(x => x.AttachedPsfName = null);
        }

        /// <summary>
        /// The same index is passed to ClearPsfAttachment and used as the channel parameter index.
        /// </summary>
        public void RemovePsfChannelAttachment([NotNull] ImageDocument image, int index)
        {
            image.ClearPsfAttachment(index);
            PsfParameter.ChannelParameters[index].AttachedPsfName = null;
        }

        /// <summary>
        /// Channel index to slot: channel 0 is slot 1.
        /// </summary>
        public bool HasExternalPsfChannel(int index)
        {
            return InputImages.GetItemSafe(index + 1) != null;
        }

        /// <summary>
        /// Returns the literal "None" for an empty slot, otherwise the name of the slot's document.
        /// </summary>
        public string GetExternalPsfChannelName(int index)
        {
            if (!HasExternalPsfChannel(index))
                return "None";
            return (InputImages.GetItemSafe(index + 1) as ImageDocument).Name;
        }

        /// <summary>
        /// Used on a single-channel clone: both caches become one-channel copies of other's
        /// channel, and other's slot channelIndex+1 lands in slot 1, the slot that feeds channel 0.
        /// A null cache on other gives a null cache here.
        /// </summary>
        public void UpdatePsfParameterChannel(PSFProvider other, int channelIndex)
        {
            this.orgPsfParameter = GetPSFParameterChannelClone(other.orgPsfParameter, channelIndex);
            this.rawPsfParameter = GetPSFParameterChannelClone(other.rawPsfParameter, channelIndex);
            this.InputImages.SetItemSafe(1, other.InputImages.GetItemSafe(channelIndex+1));
        }

        /// <summary>
        /// Refreshes the live channel from a cache: from rawPsfParameter when the channel uses an
        /// external PSF, from orgPsfParameter otherwise; nothing is copied when that cache is null.
        /// </summary>
        public void UpdateChannel(int channelIndex)
        {
            bool useExternal = PsfParameter.ChannelParameters[channelIndex].UseExternalPsf;
            PSFChannelParameter chPar = PsfParameter.ChannelParameters[channelIndex];
            if (useExternal)
            {
                if (rawPsfParameter != null)
                {
                    PSFChannelParameter rawChannelPar = rawPsfParameter.ChannelParameters[channelIndex];
                    rawChannelPar.CopyPropertiesTo(chPar);
                }
            }
            else
            {
                if (this.orgPsfParameter != null)
                {
                    PSFChannelParameter orgChannelPar = orgPsfParameter.ChannelParameters[channelIndex];
                    // An external source in the fallback snapshot is rewritten to Theoretical
                    // before copying, so a channel switched away from external does not keep an
                    // external source; the snapshot itself is changed too.
                    if (orgChannelPar.Source == PsfSource.ExternalSinglePsf || orgChannelPar.Source == PsfSource.ExternalMultiPsf)
                        orgChannelPar.Source = PsfSource.Theoretical;
                    orgChannelPar.CopyPropertiesTo(chPar);
                }
            }
        }

        /// <summary>
        /// The switch goes off first (all channels or the selected one, as in the UseExternalPsf
        /// setter), then both caches are dropped, every channel's external PSF is detached, and
        /// slots 1 upward are emptied while slot 0 is left as it is.
        /// </summary>
        public void InternalStateReset()
        {
            UseExternalPsf = false;
            this.orgPsfParameter = null;
            this.rawPsfParameter = null;
            this.PsfParameter.ChannelParameters.ForEach(x => x.SetExternalPsf(null, -1));

            for (int i = 1; i < InputImages.Count; ++i)
                InputImages[i] = null;
        }

        /// <summary>
        /// Takes a 0-based channel index, unlike the PsfN properties, which are addressed by slot
        /// number.
        /// </summary>
        public void SetPsf(int channelIndex, IImage value)
        {
            int index = channelIndex + 1;
            this.InputImages.SetItemSafe(index, value);
            OnPsfChanged(index);
        }

        #region Overrides

        /// <summary>
        /// Builds a one-channel provider whose live parameters and caches hold only the chosen
        /// channel and whose slot 1 gets that channel's imported PSF. Returns null when the
        /// parameter list does not contain channelIndex.
        /// </summary>
        public override object CloneChannel(int channelIndex)
        {
            if (PsfParameter.ChannelParameters.Contains(channelIndex))
            {
                PSFProvider clone = new PSFProvider();
                clone.PsfParameter = GetPSFParameterChannelClone(PsfParameter, channelIndex);

                clone.UpdatePsfParameterChannel(this, channelIndex);
                return clone;
            }
            return null;
        }

        /// <summary>
        /// Without a reference image each channel's switch is written into the per-channel values
        /// before the base class collects them.
        /// </summary>
        protected override string[] GetParameterValues()
        {
            if (!HasReferenceImage)
            {
                foreach (PSFChannelParameter par in PsfParameter.ChannelParameters)
                {
                    SetChannelParameterValue("UseExternalPsf", par.UseExternalPsf, par.ChannelIndex); //To display switch states in report
                }
            }
            return base.GetParameterValues();
        }
        #endregion

        #region Protected Overrides

        /// <summary>
        /// After the base class handles the new input, external PSFs are detached from all
        /// channels, orgPsfParameter is reset to the initial clone and rawPsfParameter to a copy of
        /// the current parameters, which must be a TheoreticalPSF for the cast to succeed. Metadata
        /// is then refreshed for the new channel count.
        /// </summary>
        protected override void OnInputChanged()
        {
            base.OnInputChanged();

            PsfParameter.ChannelParameters.ForEach(x => x.SetExternalPsf(null, -1)); //We want the PSF channels after input image changes
            this.orgPsfParameter = PsfParameter.GetInitalPSFParameterClone();
            this.rawPsfParameter = ((TheoreticalPSF)this.PsfParameter).Clone();
            UpdateMetadata();
        }

        /// <summary>
        /// MultiChannelParameterIndex is set to -1 before UseExternalPsf is read, so the getter
        /// combines all channels and any channel using an external PSF turns external handling on
        /// for the run.
        /// </summary>
        protected override void PreExecuteOverride()
        {
            MultiChannelParameterIndex = -1;

            SetPsfSource(UseExternalPsf);
            base.PreExecuteOverride();
        }

        /// <summary>
        /// Marking the output "PSF" lets it be fed back into a PsfN slot, since OnPsfChanged treats
        /// a document of any other subtype as a mismatch.
        /// </summary>
        protected override void InitializeOutputImageOverride(object referenceImage, object outputImage)
        {
            base.InitializeOutputImageOverride(referenceImage, outputImage);

            ImageDocument outDoc = outputImage as ImageDocument;

            if (outDoc != null)
            {
                outDoc.DocumentSubType = "PSF";
            }
        }

        /// <summary>
        /// A purely theoretical or calculated source is computed entirely by the base class. With
        /// mixed sources the base class runs first to compute the non-external channels, because
        /// ExecuteImageAccessor2dArray skips channels that use an external PSF.
        /// </summary>
        protected override void ExecuteCore()
        {
            if (PsfParameter.Source == PsfSource.Theoretical || PsfParameter.Source == PsfSource.Calculated)
            {
                base.ExecuteCore();
                return;
            }
            else if (PsfParameter.HasMultipleSources)
            {
                base.ExecuteCore();
            }

            PsfTypes effectivePsfType;
            // The PSF type is chosen from the imported PSFs before all PSFs are consolidated to
            // it.
            effectivePsfType = FindOptimalPsfType();

            ConsolidateAndSetAllPsfs(effectivePsfType);

            //Now copy all external PSF subblocks to the output (= calculation of each PSF channel is based on the assignment between metadata index and bitmap index)
            ImageDocument outputDoc = Output as ImageDocument;
            // The output subblocks are rebuilt from scratch: imported channels first, then the
            // stored theoretical subblocks.
            outputDoc.SubBlocks.Clear();
            // When several channels use imported PSFs, the scaling of the last one in this loop
            // ends up on the output.
            foreach (PSFChannelParameter p in PsfParameter.ChannelParameters)
            {
                if (p.CurrentlyUsingExternalPsf)
                {
                    foreach (ImageSubBlock subBlock in p.ExternalPsfChannel.SubBlocks)
                    {
                        ImageSubBlock newSub = new ImageSubBlock();
                        // Each imported subblock is shallow-cloned and relabelled to one channel
                        // at the live channel's index, e.g. an extracted PSF at C=0 used for
                        // channel 2 gets StartC 2 and SizeC 1.
                        ImageSubBlock oldSubBlock = subBlock.ShallowClone();
                        oldSubBlock.Bounds.SizeC = 1;
                        oldSubBlock.Bounds.StartC = p.ChannelIndex;
                        newSub.InitializeFrom(oldSubBlock, ImageSubBlockInitializeModes.All);
                        outputDoc.SubBlocks.Add(newSub);
                    }

                    //Take over the scaling of the external PSF
                    outputDoc.Metadata.Scaling = p.ExternalPsfChannel.Metadata.Scaling.Clone();
                }
            }

            //Copy the other possible subblocks from the theoretical PSF calculation
            if (theoreticalSubblocks.Count > 0)
            {
                // Each stored subblock is copied into a new subblock, and the collection is
                // emptied after the loop.
                foreach (ImageSubBlock subBlock in theoreticalSubblocks)
                {
                    ImageSubBlock newSub = new ImageSubBlock();
                    newSub.InitializeFrom(subBlock, ImageSubBlockInitializeModes.All);
                    outputDoc.SubBlocks.Add(newSub);
                }
                theoreticalSubblocks.Clear();
            }
        }

        /// <summary>
        /// StartC of the first output accessor selects the channel; a channel backed by an imported
        /// PSF is left uncomputed here because ExecuteCore copies its subblocks in directly.
        /// </summary>
        protected override void ExecuteImageAccessor2dArray(ImageAccessor[] inputImageAccessorArray, ImageAccessor[] outputImageAccessorArray)
        {
            int c = outputImageAccessorArray[0].Bounds.StartC;
            bool useExternalPsf = PsfParameter.ChannelParameters[c].CurrentlyUsingExternalPsf;

            if (useExternalPsf)
            {
                return;
            }
            else
            {
                base.ExecuteImageAccessor2dArray(inputImageAccessorArray, outputImageAccessorArray);
            }
        }

        #endregion

        #region private methods
        /// <summary>
        /// Clones the whole TheoreticalPSF, clones the chosen channel with the copy as its owner,
        /// keeps only that channel and calls ResetIndizes on the result. Any other parameter type,
        /// or null, gives null.
        /// </summary>
        private PSFParameter GetPSFParameterChannelClone(PSFParameter par, int channelIndex)
        {
            TheoreticalPSF tPsf = par as TheoreticalPSF;
            if (tPsf != null)
            {
                TheoreticalPSF dupPsf = tPsf.Clone();
                PSFChannelParameter dupCh = par.ChannelParameters[channelIndex].Clone(dupPsf);
                dupPsf.ChannelParameters.Clear();
                dupPsf.ChannelParameters.Add(dupCh);
                dupPsf.ResetIndizes();
                return dupPsf;
            }
            else
                return null;
        }

        /// <summary>
        /// The slot index is 1-based and the channel is index-1; an empty slot leaves everything
        /// unchanged.
        /// </summary>
        private void OnPsfChanged(int index, bool multiChannelPsf = false)
        {
            IImage psf = this.InputImages.GetItemSafe(index);

            if (psf != null)
            {
                int channelIndex = index - 1;

                // A document whose subtype isn't "PSF" is handled as a mismatch: the channel falls
                // back to its theoretical settings, a warning is logged and the slot is emptied.
                if ((psf as ImageDocument).DocumentSubType != "PSF")
                {
                    SetExternalPsfChannel(psf, channelIndex, -1);
                    this.InputImages.SetItemSafe(index, null);
                    return;
                }

                //Find PSF with best matching number of channels and z stacks
                if (multiChannelPsf)
                {
                    // In multi-channel mode one imported document serves every channel listed in
                    // orgPsfParameter, each matched to its own best channel of that document.
                    foreach (PSFChannelParameter p in orgPsfParameter.ChannelParameters)
                    {
                        int bestPsfMatch = GetMatchingChannelIndex(psf, p.ChannelIndex);
                        SetExternalPsfChannel(psf, p.ChannelIndex, bestPsfMatch);
                    }
                }
                else
                {
                    // In single mode only channel index-1 is matched; a negative result has
                    // already reverted the channel inside SetExternalPsfChannel, so only the slot
                    // remains to be cleared.
                    int bestPsfMatch = GetMatchingChannelIndex(psf, channelIndex);
                    SetExternalPsfChannel(psf, channelIndex, bestPsfMatch);
                    if (bestPsfMatch < 0) //=No match found
                        this.InputImages.SetItemSafe(index, null);
                }
            }
        }

        /// <summary>
        /// The first channel using an imported PSF whose metadata type is not polar makes the
        /// result 2D Cartesian; otherwise, including when no channel is external, the result is 3D
        /// polar. Example: imports of types polar then Cartesian give _2DCartesian.
        /// </summary>
        private PsfTypes FindOptimalPsfType()
        {
            foreach (var p in this.rawPsfParameter.ChannelParameters)
            {
                if (p.CurrentlyUsingExternalPsf)
                {
                    PsfTypes psfType = p.ExternalPsfChannel.Metadata.Information.Processing.PSF.Type.Value;
                    if (!PSFTypeHelper.IsPolar(psfType))
                        return PsfTypes._2DCartesian;
                }
            }
            return PsfTypes._3DPolar;
        }

        /// <summary>
        /// With external on, the PSF slots are re-matched through OnPsfChanged, then each live
        /// channel takes its source from rawPsfParameter while the raw copy takes the live
        /// UseExternalPsf flag. With it off, external PSFs are detached and sources restored from
        /// orgPsfParameter, except where that snapshot holds an external source. A null cache stops
        /// the method before sources are copied.
        /// </summary>
        private void SetPsfSource(bool useExternal, bool multiChannelPsf = false)
        {
            if (useExternal)
            {
                for (int i = 1; i <= MaxPsfInputChannels; ++i)
                {
                    OnPsfChanged(i, multiChannelPsf);
                }

                if (this.rawPsfParameter == null)
                    return;

                foreach (PSFChannelParameter p in PsfParameter.ChannelParameters)
                {
                    p.Source = this.rawPsfParameter.ChannelParameters[p.ChannelIndex].Source;
                    this.rawPsfParameter.ChannelParameters[p.ChannelIndex].UseExternalPsf = p.UseExternalPsf;
                }
            }
            else
            {
                if (this.orgPsfParameter == null)
                    return;

                foreach (PSFChannelParameter p in PsfParameter.ChannelParameters)
                {
                    p.SetExternalPsf(null, -1);
                    PsfSource currentSource = this.orgPsfParameter.ChannelParameters[p.ChannelIndex].Source;
                    if (currentSource != PsfSource.ExternalSinglePsf && currentSource != PsfSource.ExternalMultiPsf)
                    {
                        p.Source = this.orgPsfParameter.ChannelParameters[p.ChannelIndex].Source;
                    }
                }
            }
        }

        /// <summary>
        /// Updates raw channel localIndex from channel externalIndex of an imported PSF, or, with a
        /// negative externalIndex, reverts it to the fallback snapshot.
        /// </summary>
        private void SetExternalPsfChannel(IImage psf, int localIndex, int externalIndex)
        {
            if (this.rawPsfParameter == null)
                this.rawPsfParameter = ((TheoreticalPSF)this.PsfParameter).Clone();

            PSFChannelParameter channelPar = this.rawPsfParameter.ChannelParameters[localIndex];
            // Events of the raw channel are frozen and not replayed, so the property writes below
            // raise nothing there; one notification on the live channel follows at the end.
            channelPar.RememberMissedEventsWhileFrozen = false;
            channelPar.FreezeEvents(true);
            if (externalIndex >= 0)
            {
                // The imported document's own metadata is read as TheoreticalPSF parameters, and
                // the matched channel's settings are copied over the raw channel.
                TheoreticalPSF psfDocPar = new TheoreticalPSF(psf as ImageDocument);
                psfDocPar.ChannelParameters[externalIndex].CopyViaXml(channelPar);

                // The extracted image holds a single channel, hence position 0.
                channelPar.SetExternalPsf(ExtractChannel(psf, externalIndex) as ImageDocument, 0);
                channelPar.UseExternalPsf = this.PsfParameter.ChannelParameters[localIndex].UseExternalPsf;
            }
            else
            {
                // orgPsfParameter is created here when OnInputChanged has not run yet.
                if (this.orgPsfParameter == null)
                    this.orgPsfParameter = this.PsfParameter.GetInitalPSFParameterClone(); //Fallback, if no theoretical PSF set was performed before

                //if no match found then use theoretical, so let it be byth theoretical or external single
                this.orgPsfParameter.ChannelParameters[localIndex].CopyViaXml(channelPar);
                channelPar.SetExternalPsf(null, -1);
                channelPar.Source = this.orgPsfParameter.ChannelParameters[localIndex].Source;
                // The live switch is turned off so UseExternalPsf reads false for this channel
                // after the fallback.
                this.PsfParameter.ChannelParameters[localIndex].UseExternalPsf = false;
                ReportMismatch();
            }
            channelPar.FreezeEvents(false);
            // Raised on the live channel in both branches, so listeners of its UseExternalPsf
            // property refresh after the raw channel changed silently.
            this.PsfParameter.ChannelParameters[localIndex].RaisePropertyChanged("UseExternalPsf");
        }

        /// <summary>
        /// Virtual so a derived class can change how a mismatch is reported; this implementation
        /// logs a localized warning.
        /// </summary>
        protected virtual void ReportMismatch()
        {
            LocalEventLog.Instance.Add(new UserInformation(UserInformationType.Warning, Localizer.Instance.GetString("PSFProvider_Mismatch", "PSF mismatch, using theoretical PSF instead")));
        }

        /// <summary>
        /// Copies one channel of the image into a new document by running CreateSubsetFlat, hidden
        /// from the job manager.
        /// </summary>
        private IImage ExtractChannel(IImage image, int index)
        {
            // Extracts the specified channel from this container.
            SubsetBounds bounds = new SubsetBounds() { StartC = index, SizeC = 1 };
            ImageDimension[] containedDimensions = bounds.GetContainedDimensions(true);

            CreateSubsetFlat extractFunc = new CreateSubsetFlat() { IsJobmanagerVisible = false };
            extractFunc.SubsetString = String.Empty;
            // Each dimension the bounds contain gets a 1-based inclusive range: channel index 2
            // gives start 2+1 = 3 and end 2+1 = 3, so the range reads (3-3).
            foreach (ImageDimension dimension in containedDimensions)
                extractFunc.SubsetString += $"{dimension}({bounds.GetStart(dimension) + 1}-{bounds.GetStart(dimension) + bounds.GetSize(dimension)})";

            ImageDocument output = new ImageDocument();
            extractFunc.Input = image;
            extractFunc.Output = output;

            extractFunc.Execute();
            // A recorded error is passed to ProcessingExceptionHelper.ThrowIfFaulted before the
            // output is returned.
            if (extractFunc.LastError != null)
                ProcessingExceptionHelper.ThrowIfFaulted(this, extractFunc);

            return extractFunc.Output;


        }
        #endregion
    }

}
