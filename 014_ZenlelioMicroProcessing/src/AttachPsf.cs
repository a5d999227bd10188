/*
 * Attaches point-spread-function data from a file to the input image document, either per matching
 * channel or as a whole set of PSF attachments. The Input and PsfFile setters raise dirty flags,
 * and UpdateMetadata consumes them to rebuild the Channel choice list and show or hide it.
 * CheckConsistency opens the file into a temporary document and dry-runs the PSF provider,
 * collecting every problem as an issue instead of throwing. At run time PreExecuteOverride checks
 * Input and PsfFile, then ExecuteCore reopens the file and attaches the data. StrictPsfProvider
 * turns mismatches into exceptions whose message AdaptMessage rewrites to name the file, channel
 * and document.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Collections.Generic;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Localization;
using Zenlelio.Micro.Document;
using CyriTix;
using CyriTix.View;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Processing.BatchProcessing;
using Zenlelio.Micro.Processing.Components;
using Zenlelio.Micro.Processing.Reflection;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Processing
{
    [Function("AttachPsf")]
    [ImageProcessing(1, 0, AffectedImageParts.ImageMetadata)]
    public class AttachPsf : FunctionBase, IBatchableFunction, IXPersistable, IDynamicMetadata
    {
        private FileInfo psfFile;
        /// <summary>
        /// Set by the PsfFile setter and cleared by UpdateMetadata. FileInfo does not override
        /// equality operators, so any new FileInfo counts as a change, even one for the same path.
        /// </summary>
        private bool psfFileChanged;
        /// <summary>
        /// Set by the Input setter and cleared by UpdateMetadata, which then rebuilds the channel
        /// list.
        /// </summary>
        private bool inputChanged;
        private ImageDocument input;

        public AttachPsf ()
        {
            // Starts as an empty list; UpdateMetadata fills it with the input's channel names.
            Metadata.Add (new FunctionPropertyMetadata ("Channel", new MetadataListItemCollection ()));
            Metadata.Add (new FunctionPropertyMetadata ("PsfFile", new FileMetadata (SpecialFolder.ProgramData) { FileFilter = "*.czi|*.czi" }));
        }

        [FunctionProperty (FunctionPropertyCategories.PrimaryInputImage)]
        [CanBeNull]
        public ImageDocument Input
        {
            get { return input; }
            set
            {
                // Only a different value raises the flag, so assigning the same document again
                // causes no list rebuild.
                if (value != input)
                {
                    input = value;
                    inputChanged = true;
                }
            }
        }

        [FunctionProperty (FunctionPropertyCategories.Parameter, 2)]
        [CanBeNull]
        public string Channel { get; set; }

        [FunctionProperty (FunctionPropertyCategories.Parameter, 3)]
        [CanBeNull]
        public FileInfo PsfFile
        {
            get { return psfFile; }
            set
            {
                if (psfFile != value)
                {
                    psfFileChanged = true;
                    psfFile = value;
                }
            }
        }

        IBatchInfoBlock IBatchableFunction.BatchContext { get; set; }

        IConsistencyInfo IBatchableFunction.ConsistencyInfo { get; set; }

        [NotNull]
        IConsistencyInfo IBatchableFunction.CheckConsistency ()
        {
            var input = Input;
            var channelName = Channel;
            var psfFile = PsfFile;

            var ci = new ConsistencyInfoGeneral ();

            // Only a file whose subtype is PSF sets this; the NoSuchChannel check below runs only
            // in that case.
            bool isValidPsf = false;

            if (channelName == null)
            {
                ci.Issues.Add (new Issue (ProcessingExceptionHelper.MissingParameter (Name, "Channel").Message));
            }

            if (psfFile == null)
            {
                ci.Issues.Add (new Issue (ProcessingExceptionHelper.MissingParameter (Name, "PsfFile").Message));
            }
            else
            {
                // The temporary document is always disposed in finally, even when Open or the
                // provider throws.
                var tempDocument = new ImageDocument ();

                try
                {
                    tempDocument.Open (psfFile.FullName);
                    isValidPsf = tempDocument.DocumentSubType == "PSF";

                    if (isValidPsf)
                    {
                        // A multi-channel PSF is reported and the per-channel dry run is skipped.
                        if (tempDocument.Bounds.SizeC > 1)
                        {
                            ci.Issues.Add (new Issue (Errors.MultiChannelPsfFilesAreCurrentlyNotSupported ()));
                        }
                        else if (input != null && channelName != null)
                        {
                            // SetPsf is called here only for validation; the provider is discarded
                            // and nothing is attached. Mismatches throw through StrictPsfProvider
                            // and land in the catch below.
                            var strictPsfProvider = CreatePsfProvider ();

                            foreach (int channelIndex in GetChannelIndices (input))
                            {
                                strictPsfProvider.SetPsf (channelIndex, tempDocument);
                            }
                        }
                    }
                    else if (!tempDocument.Attachments.Any (a => a != null && a.Name.StartsWith ("PSF", StringComparison.Ordinal)))
                    {
                        ci.Issues.Add (new Issue (Errors.NoPsfDataFoundInFile (psfFile)));
                    }
                }
                catch (Exception e)
                {
                    // AdaptMessage turns the generic mismatch text into one naming file, channel
                    // and input; other messages pass unchanged.
                    ci.Issues.Add (new Issue (AdaptMessage (e.Message)));
                }
                finally
                {
                    tempDocument.Dispose ();
                }
            }

            if (input == null)
            {
                ci.Issues.Add (new Issue (ProcessingExceptionHelper.MissingInput (Name).Message));
            }
            else if (isValidPsf && input.Metadata.DisplaySetting.Channels.All (ch => ch.Name != channelName))
            {
                ci.Issues.Add (new Issue (Errors.NoSuchChannel (channelName, input)));
            }

            return ci;
        }

        bool IBatchableFunction.MergeAndApplyParameters (IXStorage parameters)
        {
            this.LoadFromXml (parameters);
            // Always reports success after loading, whatever the stored values were.
            return true;
        }

        void IXPersistable.LoadFromXml (IXStorage st)
        {
            if (st == null)
            {
                throw new ArgumentNullException ("st");
            }
            // When the element is absent, the current Channel is passed as the default and kept.
            Channel = st.GetElementValue ("Channel", Channel);
            var psf = st.GetElementValue ("PsfFile", null);

            // A missing or empty path leaves PsfFile unchanged. Otherwise a new FileInfo is always
            // assigned, which sets psfFileChanged.
            if (!String.IsNullOrEmpty (psf))
            {
                PsfFile = new FileInfo (psf);
            }
        }

        void IXPersistable.SaveToXml (IXStorage st)
        {
            if (st == null)
            {
                throw new ArgumentNullException ("st");
            }
            st.SetElementValue ("Channel", Channel);

            // A null file writes no element, so a later load keeps whatever file is set then.
            if (PsfFile != null)
            {
                st.SetElementValue ("PsfFile", PsfFile.FullName);
            }
        }

        void IDynamicMetadata.UpdateMetadata ()
        {
            if (psfFileChanged)
            {
                psfFileChanged = false;
                // isEmpty ends true when there is no file, the file does not exist or fails to
                // open, or the file is a standalone PSF. The Channel parameter is hidden only for
                // an opened non-PSF file, whose attachments are applied without a channel.
                var isEmpty = PsfFile == null || !PsfFile.Exists;

                if (!isEmpty)
                {
                    using (var psfDoc = new ImageDocument ())
                    {
                        try
                        {
                            psfDoc.Open (PsfFile.FullName);
                            isEmpty = psfDoc.DocumentSubType == "PSF";
                        }
                        catch
                        {
                            isEmpty = true;
                        }
                    }
                }

                Metadata["Channel"].Visibility = isEmpty ? Visibility.Visible : Visibility.Collapsed;
            }

            if (inputChanged)
            {
                inputChanged = false;

                var channelMetaData = Metadata.GetValueMetadata<MetadataListItemCollection> ("Channel");

                // The list is rebuilt from scratch; with a null input it stays empty and Channel
                // keeps its value.
                channelMetaData.Clear ();

                var input = Input;

                if (input != null)
                {
                    var channelNames = input.Metadata.DisplaySetting.Channels
                        .Select (ch => ch.Name)
                        .WhereNotNull ();

                    bool channelNamesContainsCurrentValue = false;

                    // Distinct keeps a name that several channels share to one list entry.
                    foreach (string channelName in channelNames.Distinct ())
                    {
                        if (channelName == Channel)
                            channelNamesContainsCurrentValue = true;
                        channelMetaData.Add (new MetadataListItem (channelName, channelName));
                    }
                    // Keeps Channel valid. For example, with channels "DAPI" and "GFP" and Channel
                    // "Cy5", Channel becomes "DAPI". This assignment raises no flag.
                    if (!channelNamesContainsCurrentValue && channelMetaData.Count > 0)
                        Channel = channelNames.First ();
                }
            }
        }

        /// <summary>
        /// Localized message texts, each with an English fallback for when the key has no
        /// translation.
        /// </summary>
        private static class Errors
        {
            [NotNull]
            public static string MultiChannelPsfFilesAreCurrentlyNotSupported ()
            {
                return Localizer.Instance.GetString ("AttachPsf_MultichannelPSFNotSupported", "Multi-channel standalone PSF files are currently not supported.");
            }

            [NotNull]
            public static string NoPsfDataFoundInFile (FileInfo fileInfo)
            {
                return Localizer.Instance.GetStringFormat ("AttachPsf_NoPsfDataFoundInFile", "No PSF Data found in file {0}.", fileInfo.FullName);
            }

            [NotNull]
            public static string NoSuchChannel (string channel, ImageDocument input)
            {
                return Localizer.Instance.GetStringFormat ("AttachPsf_NoSuchChannel", "Document {0} has no channel {1}.", input.Name, channel);
            }

            /// <summary>
            /// StrictPsfProvider throws this exact text, and AdaptMessage compares against it, so
            /// both must keep using this one method.
            /// </summary>
            [NotNull]
            public static string PsfMismatch ()
            {
                return Localizer.Instance.GetString ("AttachPsf_PSFMismatch", "PSF is not suitable for the specified channel.");
            }

            [NotNull]
            public static string PsfMismatch (FileInfo psf, string channel, ImageDocument document)
            {
                return Localizer.Instance.GetStringFormat ("AttachPsf_PSFMismatch2", "PSF {0} is not suitable for channel {1} of {2}.", psf.FullName, channel, document.Name);
            }
        }

        /// <summary>
        /// Relies on PreExecuteOverride having ensured that Input and PsfFile are non-null.
        /// </summary>
        protected override void ExecuteCore ()
        {
            var inputDocument = Input;

            using (var rawPsfDocument = new ImageDocument ())
            {
                rawPsfDocument.Open (PsfFile.FullName);

                var strictPsfProvider = CreatePsfProvider ();

                if (rawPsfDocument.DocumentSubType == "PSF")
                {
                    if (rawPsfDocument.Bounds.SizeC > 1)
                    {
                        throw new ImageProcessingParameterException ("PsfFile", Name, Errors.MultiChannelPsfFilesAreCurrentlyNotSupported (), null);
                    }

                    // A null Channel skips this check, but GetChannelIndices then throws a
                    // missing-parameter exception.
                    if (Channel != null && inputDocument.Metadata.DisplaySetting.Channels.All (ch => ch.Name != Channel))
                    {
                        throw new ImageProcessingParameterException ("Channel", Name, Errors.NoSuchChannel (Channel, inputDocument), null);
                    }

                    // Several display channels can share the name, and each matching index gets
                    // the same PSF.
                    foreach (var channelIndex in GetChannelIndices (inputDocument))
                    {
                        try
                        {
                            strictPsfProvider.SetPsf (channelIndex, rawPsfDocument);
                        }
                        catch (ImageProcessingException e)
                        {
                            // Rewrapped under this function's name, with the mismatch text adapted
                            // to name file, channel and document.
                            throw new ImageProcessingException (Name, AdaptMessage (e.Message), e);
                        }

                        // The channel's existing PSF attachment is removed before the new one is
                        // attached.
                        strictPsfProvider.RemovePsfChannelAttachment (inputDocument, channelIndex);
                        strictPsfProvider.AttachPsfTo (inputDocument, channelIndex);
                    }
                }
                else
                {
                    // Null attachments are skipped before their names are read.
                    if (!rawPsfDocument.Attachments.Any (a => a != null && a.Name.StartsWith ("PSF", StringComparison.Ordinal)))
                    {
                        throw new ImageProcessingParameterException ("PsfFile", Name, Errors.NoPsfDataFoundInFile (PsfFile), null);
                    }

                    strictPsfProvider.LoadPsfFrom (rawPsfDocument);
                    strictPsfProvider.AttachPsfTo (inputDocument, true);
                }
            }
        }

        /// <summary>
        /// This wrapper is not an iterator, so a null Channel throws at the call rather than on
        /// first enumeration.
        /// </summary>
        [NotNull]
        private IEnumerable<int> GetChannelIndices ([NotNull] ImageDocument inputDocument)
        {
            string channel = Channel;

            if (channel == null)
            {
                throw ProcessingExceptionHelper.MissingParameter (Name, "Channel");
            }

            return GetChannelIndices (inputDocument, channel);
        }

        /// <summary>
        /// Lazy iterator that matches names case-insensitively and adds Bounds.StartC to turn a
        /// display-setting position into a channel index. For example, with StartC 2, channels
        /// "DAPI" and "GFP", and name "gfp", it yields 3.
        /// </summary>
        [NotNull]
        private static IEnumerable<int> GetChannelIndices ([NotNull] ImageDocument inputDocument, [NotNull] string channelName)
        {
            var minChannelIndex = inputDocument.Bounds.StartC;
            var channelSettings = inputDocument.Metadata.DisplaySetting.Channels;

            for (int i = 0; i < channelSettings.Count; i++)
            {
                ChannelSetting channelSetting = channelSettings[i];

                // Null settings and settings whose Name is null are skipped.
                if (channelSetting != null && channelSetting.Name != null && channelSetting.Name.Equals (channelName, StringComparison.OrdinalIgnoreCase))
                {
                    yield return i + minChannelIndex;
                }
            }
        }

        /// <summary>
        /// Only Input and PsfFile are checked here; the channel and the file contents are checked
        /// in ExecuteCore.
        /// </summary>
        protected override void PreExecuteOverride ()
        {
            if (Input == null)
            {
                throw ProcessingExceptionHelper.MissingInput (Name);
            }

            var psfFile = PsfFile;

            if (psfFile == null)
            {
                throw ProcessingExceptionHelper.MissingParameter (Name, "PsfFile");
            }
        }

        [NotNull]
        private StrictPsfProvider CreatePsfProvider ()
        {
            // Gives the provider this function's Input and Name, so the exceptions it raises name
            // this function.
            return new StrictPsfProvider { Input = Input, Name = Name };
        }

        private string AdaptMessage (string message)
        {
            // An exact string comparison against the localized mismatch text.
            if (message == Errors.PsfMismatch ())
            {
                return Errors.PsfMismatch (PsfFile, Channel, Input);
            }
            return message;
        }

        /// <summary>
        /// Overrides ReportMismatch to throw the generic mismatch text. Callers catch it and pass
        /// it through AdaptMessage, so any mismatch aborts the check or the run.
        /// </summary>
        private sealed class StrictPsfProvider : PSFProvider
        {
            protected override void ReportMismatch ()
            {
                throw new ImageProcessingException (Name, Errors.PsfMismatch ());
            }
        }
    }
}
