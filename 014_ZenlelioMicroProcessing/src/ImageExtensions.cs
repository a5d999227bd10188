/*
 * Extension methods that remove or fetch PSF attachments on an image document. An attachment
 * counts as a PSF when its name starts with "PSF", and its channel comes from the single digit at
 * the fifth character. The attachment list has no per-item removal here, so both clear methods
 * collect the attachments to keep, clear the list, and add the kept ones back. They also null
 * AttachedPsfName on the matching channel metadata.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyriTix;

namespace Zenlelio.Micro.Processing
{
    public static partial class ImageExtensions
    {
        public static void ClearPsfAttachments(this ImageDocument thisImage)
        {
            // There is no appropriate way to clear image attachments, so we have to copy all non PSF Attachments
            List<BinaryData> attachments = new List<BinaryData>();
            var processing = thisImage.Metadata.Information.Processing;

            // for each Attachment
            for (int i = 0; i < thisImage.Attachments.Count; i++)
            {
                BinaryData a = thisImage.Attachments[i];
                if (a.Name.StartsWith("PSF"))
                {
                    // Get channel number ... PSF02 ... for channel 1 -> index 0.
                    if (processing.HasPSF)
                    {
                        int channelNumber = -1;
                        // Only one character is parsed, so channel numbers go from 1 to 9. A name
                        // whose fifth character is '3' gives 3, then index 2. A failed parse
                        // leaves 0, which becomes −1.
                        int.TryParse(a.Name[4].ToString(), out channelNumber);
                        channelNumber--;

                        // Both bounds are checked before indexing into the channel list.
                        if (channelNumber >= 0 && channelNumber < processing.PSF.Channels.Count)
                        {
                            processing.PSF.Channels[channelNumber].AttachedPsfName = null;
                        }
                    }
                }
                else
                {
                    // Add non PSF attachments to list
                    attachments.Add(a);
                }
            }

            // Clear all attachments
            thisImage.Attachments.Clear();

            // Recover non PSF attachments    
            attachments.ForEach(x => { thisImage.Attachments.Add(x); });
        }

        /// <summary>
        /// Only the PSF attachments whose index equals channelIndex are dropped, and only that
        /// channel's AttachedPsfName is cleared. All other attachments are re-added in their
        /// original order.
        /// </summary>
        public static void ClearPsfAttachment(this ImageDocument thisImage, int channelIndex)
        {
            // There is no appropriate way to clear image attachments, so we have to copy all non PSF Attachments
            List<BinaryData> attachments = new List<BinaryData>();
            var processing = thisImage.Metadata.Information.Processing;

            // for each Attachment
            for (int i = 0; i < thisImage.Attachments.Count; i++)
            {
                BinaryData a  = thisImage.Attachments[i];
                if (a.Name.StartsWith("PSF"))
                {
                    // Get channel number ... PSF02 ... for channel 1 -> index 0.
                    int channelNumber = -1;
                    int.TryParse(a.Name[4].ToString(), out channelNumber);
                    channelNumber--;

                    // Keep PSF attachments of other channels
                    if (channelNumber != channelIndex)
                    {
                        attachments.Add(a);
                        continue;
                    }

                    // Unlike ClearPsfAttachments, the HasPSF check here comes after the channel
                    // match, so PSF attachments of other channels are kept even when no PSF
                    // metadata exists.
                    if (processing.HasPSF && channelNumber < processing.PSF.Channels.Count)
                    {
                        processing.PSF.Channels[channelNumber].AttachedPsfName = null;
                    }
                }
                else
                {
                    // Add non PSF attachments to list
                    attachments.Add(a);
                }
            }

            // Clear all attachments
            thisImage.Attachments.Clear();

            // Recover non PSF attachments    
            attachments.ForEach(x => { thisImage.Attachments.Add(x); });
        }
        
        /// <summary>
        /// Indices 0–8 match the single-digit channel numbers 1–9. Other values return null without
        /// scanning.
        /// </summary>
        public static IImage GetPsfAttachment(this ImageDocument thisImage, int channelIndex)
        {
            // range check
            if (channelIndex < 0 || channelIndex > 8) return null;

            foreach (var a in thisImage.Attachments)
            {
                if (a.Name.StartsWith("PSF"))
                {
                    // Get channel number ... PSF02 ... for channel 1 -> index 0.
                    int channelNumber = -1;
                    int.TryParse(a.Name[4].ToString(), out channelNumber);

                    if(channelNumber == channelIndex + 1)
                    {
                        // The first six characters of the name are dropped, and a trailing
                        // ".czi" extension, if present, is removed.
                        string psfName = a.Name.Remove(0, 6);
                        var image = a.GetImageDocument(psfName.EndsWith(".czi", StringComparison.Ordinal) ? psfName.Substring(0, psfName.Length - 4) : psfName);

						// The returned image keeps the name with its extension intact. Null is
						// returned when no attachment matches.
						image.Name = psfName;
						return image;
                    }
                }
            }

            return null;
        }
    }
}
