/*
 * The two steps of PSFProvider that pair imported PSFs with the channels: GetMatchingChannelIndex
 * picks the channel of an imported PSF document that suits a channel of the image (the one with
 * the nearest detection wavelength, its own index on a tie), and ConsolidateAndSetAllPsfs brings
 * every PSF of a run to one orientation (polar, or Cartesian when an imported PSF is Cartesian):
 * imported PSFs of the other orientation are converted with PSFConverter and linked again, and
 * the theoretically computed channels of the output are kept in theoreticalSubblocks (converted
 * as well when the run is Cartesian), since ExecuteCore rebuilds the output from both.
 */
using System;

using CyriTix;

namespace Zenlelio.Micro.Processing
{
    public partial class PSFProvider
    {
        /// <summary>
        /// Channel of the PSF document that matches channel channelIndex; -1 when the document
        /// holds no PSF channel.
        /// </summary>
        private int GetMatchingChannelIndex(IImage psf, int channelIndex)
        {
            ImageDocument psfDocument = psf as ImageDocument;
            if (psfDocument == null)
                return -1;

            TheoreticalPSF psfParameter = new TheoreticalPSF(psfDocument);
            int count = Math.Min(psfParameter.ChannelParameters.Count, Math.Max(1, psfDocument.Bounds.SizeC));
            if (count == 0)
                return -1;

            double wavelength = this.PsfParameter.ChannelParameters[channelIndex].DetectionWavelength;
            int best = channelIndex < count ? channelIndex : 0;
            double bestDistance = Math.Abs(psfParameter.ChannelParameters[best].DetectionWavelength - wavelength);
            for (int i = 0; i < count; ++i)
            {
                double distance = Math.Abs(psfParameter.ChannelParameters[i].DetectionWavelength - wavelength);
                if (distance < bestDistance)
                {
                    best = i;
                    bestDistance = distance;
                }
            }

            return best;
        }

        /// <summary>
        /// Converts the imported PSFs and the theoretical channels of the output to the orientation
        /// of effectivePsfType (polar unless it is _2DCartesian).
        /// </summary>
        private void ConsolidateAndSetAllPsfs(PsfTypes effectivePsfType)
        {
            bool polar = effectivePsfType != PsfTypes._2DCartesian;

            foreach (PSFChannelParameter p in PsfParameter.ChannelParameters)
            {
                if (p.CurrentlyUsingExternalPsf)
                {
                    ImageDocument converted = ConvertOrientation(p.ExternalPsfChannel, polar);
                    if (converted != p.ExternalPsfChannel)
                        p.SetExternalPsf(converted, 0);
                }
            }

            theoreticalSubblocks.Clear();
            ImageDocument outputDoc = Output as ImageDocument;
            if (outputDoc == null || !PsfParameter.HasMultipleSources)
                return;

            ImageDocument theoretical = ConvertOrientation(outputDoc, polar);
            foreach (ImageSubBlock subBlock in theoretical.SubBlocks)
            {
                int c = subBlock.Bounds.StartC;
                if (c >= 0 && c < PsfParameter.ChannelParameters.Count && !PsfParameter.ChannelParameters[c].CurrentlyUsingExternalPsf)
                {
                    ImageSubBlock copy = new ImageSubBlock();
                    copy.InitializeFrom(subBlock, ImageSubBlockInitializeModes.All);
                    theoreticalSubblocks.Add(copy);
                }
            }
        }

        /// <summary>
        /// The PSF document itself when it already has the orientation, else its conversion.
        /// </summary>
        private static ImageDocument ConvertOrientation(ImageDocument psf, bool polar)
        {
            var psfMeta = psf.Metadata.Information.Processing.PSF;
            if (!psfMeta.HasType || PSFTypeHelper.IsPolar(psfMeta.Type.Value) == polar)
                return psf;

            PsfTypes type = psfMeta.Type.Value;
            ImageDocument converted = new ImageDocument();
            PSFConverter.ConvertPSF(psf, converted, polar ? type | PsfTypes.Polar : type & ~PsfTypes.Polar);
            converted.DocumentSubType = psf.DocumentSubType;
            return converted;
        }
    }
}
