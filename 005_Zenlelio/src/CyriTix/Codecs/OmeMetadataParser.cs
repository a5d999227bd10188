using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace CyriTix.Codecs
{
    /// <summary>
    /// The image parser for ome metadata.
    /// </summary>
    internal class OmeMetadataParser
    {
        /// <summary>
        /// Every lookup goes through the root element's namespace, so one parser reads any schema
        /// version whose element names match; the document is never modified after construction.
        /// </summary>
        private readonly XDocument document;

        /// <summary>
        /// Initializes a new instance of the <see cref="OmeMetadataParser"/> class.
        /// </summary>
        /// <param name="doc">The document.</param>
        public OmeMetadataParser(XDocument doc)
        {
            document = doc;
        }

        /// <summary>
        /// Gets DefaultNamespaceName.
        /// </summary>
        private string DefaultNamespaceName
        {
            get
            {
                // Throws if the document has no root element; every method that builds a qualified
                // name depends on this.
                return document.Root.Name.NamespaceName;
            }
        }

        /// <summary>
        /// Factory method.
        /// </summary>
        /// <param name="data">The byte data.</param>
        /// <returns>The <see cref="OmeMetadataParser"/>.</returns>
        public static OmeMetadataParser Create(byte[] data)
        {
            // The whole byte array is parsed at once; malformed XML throws XmlException here
            // instead of returning a parser, and null data throws before parsing.
            var stream = new MemoryStream(data);
            var reader = XmlReader.Create(stream);
            var doc = XDocument.Load(reader);
            return new OmeMetadataParser(doc);
        }

        /// <summary>
        /// Calculate number of channels.
        /// </summary>
        /// <param name="isRgb">
        /// The is rgb.
        /// </param>
        /// <returns>
        /// The <see cref="int"/>.
        /// </returns>
        public static int CalcNumberOfChannels(List<bool> isRgb)
        {
            // An RGB channel counts as three samples and any other as one, so [true, false] gives
            // 3 + 1 = 4; an empty list gives 0.
            return isRgb.Sum(b => b ? 3 : 1);
        }

        /// <summary>
        /// Gets the image description (metadata in XML format).
        /// </summary>
        /// <returns>The <see cref="string"/>.</returns>
        public string GetDescripton()
        {
            var imageElement = GetImageElement();
            if (imageElement == null)
            {
                return null;
            }

            // The explicit string cast yields null rather than throwing when the Description
            // element is absent.
            var result = (string)imageElement.Element(PrependDefaultNamespace("Description"));

            return result;
        }

        /// <summary>
        /// Get the ref for the OMEInstrument
        /// </summary>
        /// <returns>The <see cref="string"/>.</returns>
        public string GetInstrumentRef()
        {
            var imageElement = GetImageElement();
            if (imageElement == null)
            {
                return null;
            }

            string result = null;
            var refEl = imageElement.Element(PrependDefaultNamespace("InstrumentRef"));

            if (refEl != null && refEl.HasAttributes)
            {
                // Only the ID attribute is read; a reference element without one gives null, the
                // same as a missing reference.
                var idAtt = refEl.Attributes("ID").FirstOrDefault();
                if (idAtt != null)
                {
                    result = idAtt.Value;
                }
            }

            return result;
        }

        /// <summary>
        /// Get a value for an attribute from a ObjectiveSettings element.
        /// </summary>
        /// <param name="attributeName">
        /// The attribute name.
        /// </param>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        public string GetObjectiveSettingsAttribute(string attributeName)
        {
            var imageElement = GetImageElement();
            if (imageElement == null)
            {
                return null;
            }

            var element = imageElement.Element(PrependDefaultNamespace("ObjectiveSettings"));
            if (element != null)
            {
                // Only the first ObjectiveSettings element of the image is consulted; any later
                // ones are ignored.
                var safeZStack = element.Attributes(attributeName).FirstOrDefault();
                if (safeZStack != null)
                {
                    return safeZStack.Value;
                }
            }

            return null;
        }

        /// <summary>
        /// Get a value for an attribute from an instrument's microscope element.
        /// </summary>
        /// <param name="instrumentId">
        /// The instrument id.
        /// </param>
        /// <param name="attributeName">
        /// The attribute name.
        /// </param>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        public string GetFromInstrumentsMicroscope(string instrumentId, string attributeName)
        {
            var instrument = GetInstrumentElement(instrumentId);
            if (instrument == null)
            {
                return null;
            }

            // Only the first Microscope element of the instrument is read.
            var microscope = instrument.Elements(PrependDefaultNamespace("Microscope")).FirstOrDefault();
            if (microscope != null)
            {
                var attr = microscope.Attributes(attributeName).FirstOrDefault();
                if (attr != null)
                {
                    return attr.Value;
                }
            }

            return null;
        }

        /// <summary>
        /// Get detector IDs from instrument element
        /// </summary>
        /// <param name="instrumentId">
        /// The instrument id.
        /// </param>
        /// <returns>
        /// The <see cref="IEnumerable"/> of string
        /// </returns>
        public IEnumerable<string> EnumerateInstrumentDetectorIds(string instrumentId)
        {
            var instrument = this.GetInstrumentElement(instrumentId);
            if (instrument == null)
            {
                return new List<string>();
            }

            IEnumerable<XElement> detectors = instrument.Elements(this.PrependDefaultNamespace("Detector"));
            // Detectors with a missing or empty ID are skipped; the query is deferred and runs
            // again on each enumeration.
            IEnumerable<string> result =
                detectors.Where(detector => detector.Attributes("ID").Any() &&
                           !string.IsNullOrEmpty(detector.Attribute("ID").Value)).Select(detector => detector.Attribute("ID").Value);
            return result;
        }

        /// <summary>
        /// Get a value for an attribute from an instrument's detector element.
        /// </summary>
        /// <param name="instrumentId">
        /// The instrument id.
        /// </param>
        /// <param name="objectiveId">
        /// The objective Id.
        /// </param>
        /// <param name="attributeName">
        /// The attribute name.
        /// </param>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        public string GetFromInstrumentsDetector(string instrumentId, string objectiveId, string attributeName)
        {
            var instrument = GetInstrumentElement(instrumentId);
            if (instrument == null)
            {
                return null;
            }

            var detectors = instrument.Elements(PrependDefaultNamespace("Detector"));
            // Despite the objectiveId name, this matches a Detector element by ordinal,
            // case-sensitive comparison of its ID; the first match wins.
            var objective = detectors.Where(d => d.Attributes("ID").Any() && string.CompareOrdinal(d.Attribute("ID").Value, objectiveId) == 0);
            var node = objective.FirstOrDefault();

            if (node != null)
            {
                var attr = node.Attributes(attributeName).FirstOrDefault();
                if (attr != null)
                {
                    return attr.Value;
                }
            }

            return null;
        }

        /// <summary>
        /// Get a value for an attribute from an instrument's objective element.
        /// </summary>
        /// <param name="instrumentId">
        /// The instrument id.
        /// </param>
        /// <param name="objectiveId">
        /// The objective Id.
        /// </param>
        /// <param name="attributeName">
        /// The attribute name.
        /// </param>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        public string GetFromInstrumentsObjective(string instrumentId, string objectiveId, string attributeName)
        {
            var instrument = GetInstrumentElement(instrumentId);
            if (instrument == null)
            {
                return null;
            }

            var objectives = instrument.Elements(PrependDefaultNamespace("Objective"));
            // IDs are compared ordinally, so they must match exactly, case included; duplicate IDs
            // resolve to the first element in document order.
            var objective = objectives.Where(o => o.Attributes("ID").Any() && string.CompareOrdinal(o.Attribute("ID").Value, objectiveId) == 0);
            var node = objective.FirstOrDefault();

            if (node != null)
            {
                var attr = node.Attributes(attributeName).FirstOrDefault();
                if (attr != null)
                {
                    return attr.Value;
                }
            }

            return null;
        }

        /// <summary>
        /// Get the acquired date (date and time images was acquired).
        /// </summary>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        public DateTime? GetAcquiredDate()
        {
            var imageElement = GetImageElement();
            if (imageElement == null)
            {
                return null;
            }

            var value = (string)imageElement.Element(PrependDefaultNamespace("AcquiredDate"));
            if (value == null)
            {
                return null;
            }

            try
            {
                // RoundtripKind keeps the offset or UTC marker from the text, so
                // "2010-01-01T10:00:00Z" yields a UTC DateTime and a value without a zone yields
                // Unspecified.
                var date = XmlConvert.ToDateTime(value, XmlDateTimeSerializationMode.RoundtripKind);
                return date;
            }
            catch (FormatException)
            {
                // We have experienced a case where the acquisition date did not align with the specification
                // with the result that the acquisition date could not be read. Since it is not a problem for the
                // image to be read it is better to provide at least the image with no acquisition date than
                // to give up loading it altogether.
                return null;
            }
        }

        /// <summary>
        /// Get OmePixels item from MetaData.
        /// </summary>
        /// <returns>
        /// The <see cref="OmePixels"/>.
        /// </returns>
        public OmePixels GetPixels()
        {
            var imageElement = GetImageElement();
            if (imageElement == null)
            {
                return null;
            }

            var pixelsElement = imageElement.Element(PrependDefaultNamespace("Pixels"));
            if (pixelsElement != null)
            {
                return GetPixelsFromXElement(pixelsElement);
            }

            return null;
        }

        /// <summary>
        /// Get OmePixelsEx item from MetaData.
        /// </summary>
        /// <returns>
        /// The <see cref="OmePixelsEx"/>.
        /// </returns>
        public OmePixelsEx GetPixelsEx()
        {
            var pixels = GetPixels();
            if (pixels == null)
            {
                return null;
            }

            // Extended pixel data carrying per-channel RGB flags is built only when every channel
            // declares SamplesPerPixel of 1 or 3 and the resulting sample count equals SizeC;
            // otherwise the plain pixel information is wrapped.
            var isRgb = this.GetIsChannelRgb();
            if (isRgb == null)
            {
                return new OmePixelsEx(pixels);
            }

            var calcNumOfChannels = CalcNumberOfChannels(isRgb);
            // With two RGB channels and one gray channel the count is 3 + 3 + 1 = 7, so SizeC must
            // be 7 for the flags to be kept.
            if (calcNumOfChannels != pixels.SizeC)
            {
                return new OmePixelsEx(pixels);
            }
            
            OmePixelsEx result = new OmePixelsEx(pixels, isRgb);

            return result;
        }

        /// <summary>
        /// Get OmeChannel item from MetaData.
        /// </summary>
        /// <param name="channelNo">
        /// The channel no.
        /// </param>
        /// <returns>
        /// The <see cref="OmeChannel"/>.
        /// </returns>
        public OmeChannel GetChannel(int channelNo)
        {
            // Each field is set only when the attribute parses and passes its range check, so an
            // absent or invalid value leaves the default and its Specified flag false.
            OmeChannel result = new OmeChannel();

            var color = this.GetItemFromChannelAsInt(channelNo, "Color");
            if (color.HasValue)
            {
                result.Color = color.Value;
                result.ColorSpecified = true;
            }

            var fluor = this.GetItemFromChannel(channelNo, "Fluor");
            if (!string.IsNullOrEmpty(fluor))
            {
                result.Fluor = fluor;
            }

            var name = this.GetItemFromChannel(channelNo, "Name");
            if (!string.IsNullOrEmpty(name))
            {
                result.Name = name;
            }

            var pinholeSize = this.GetItemFromChannelAsFloat(channelNo, "PinholeSize");
            // Zero is accepted, but negative, NaN and positive infinity are rejected.
            if (pinholeSize.HasValue && pinholeSize.Value >= 0 && !(float.IsNaN(pinholeSize.Value)) && !(float.IsPositiveInfinity(pinholeSize.Value)))
            {
                result.PinholeSize = pinholeSize.Value;
                result.PinholeSizeSpecified = true;
            }

            var excitationWavelength = this.GetItemFromChannelAsInt(channelNo, "ExcitationWavelength");
            // Wavelengths must be strictly positive; zero and negative values are treated as
            // absent.
            if (excitationWavelength.HasValue && excitationWavelength > 0)
            {
                result.ExcitationWavelength = excitationWavelength.Value;
            }

            var emissionWavelength = this.GetItemFromChannelAsInt(channelNo, "EmissionWavelength");
            if (emissionWavelength.HasValue && emissionWavelength > 0)
            {
                result.EmissionWavelength = emissionWavelength;
            }

            var acqMode = this.GetItemFromChannel(channelNo, "AcquisitionMode");
            OmeChannelAcquisitionMode acqModeValue;
            // Enum.TryParse here is case-sensitive and also accepts numeric strings, so "2" parses
            // even though it is not a member name.
            if (!string.IsNullOrEmpty(acqMode) && Enum.TryParse(acqMode, out acqModeValue))
            {
                result.AcquisitionMode = acqModeValue;
            }

            var illType = this.GetItemFromChannel(channelNo, "IlluminationType");
            OmeChannelIlluminationType illTypeValue;
            if (!string.IsNullOrEmpty(illType) && Enum.TryParse(illType, out illTypeValue))
            {
                result.IlluminationType = illTypeValue;
            }

            var ctrMethod = this.GetItemFromChannel(channelNo, "ContrastMethod");
            OmeChannelContrastMethod ctrMethodValue;
            if (!string.IsNullOrEmpty(ctrMethod) && Enum.TryParse(ctrMethod, out ctrMethodValue))
            {
                result.ContrastMethod = ctrMethodValue;
            }

            result.DetectorSettings = this.GetDetectorSettings(channelNo);
            result.LightSourceSettings = this.GetLightSourceSettings(channelNo);

            return result;
        }

        /// <summary>
        /// Gets OmeSchemaVersion.
        /// </summary>
        /// <returns>
        /// The <see cref="OmeSchemaVersion"/>.
        /// </returns>
        public OmeSchemaVersion GetSchemaVersion()
        {
            // The schema version is inferred only from the root namespace, compared exactly; any
            // other namespace, including a trailing slash or different case, is treated as
            // unknown.
            switch (this.DefaultNamespaceName)
            {
                case "http://www.openmicroscopy.org/Schemas/OME/2011-06":
                    return OmeSchemaVersion.Schema201106;
                case "http://www.openmicroscopy.org/Schemas/OME/2010-06":
                    return OmeSchemaVersion.Schema201006;
                case "http://www.openmicroscopy.org/Schemas/OME/2008-09":
                    return OmeSchemaVersion.Schema200809;
                default:
                    return OmeSchemaVersion.SchemaUnknown;
            }
        }

        /// <summary>
        /// Get attribute as a float value.
        /// </summary>
        /// <param name="element">
        /// The element.
        /// </param>
        /// <param name="attributeName">
        /// The attribute name.
        /// </param>
        /// <returns>
        /// The <see cref="float?"/>.
        /// </returns>
        private static float? GetAttributeAsFloat(XElement element, string attributeName)
        {
            var valueAsString = (string)element.Attribute(attributeName);
            float f;
            // float.TryParse uses the invariant culture, so a decimal point parses the same on
            // machines that use a comma separator.
            if (!string.IsNullOrEmpty(valueAsString) && float.TryParse(valueAsString, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out f))
            {
                return f;
            }

            return null;
        }

        /// <summary>
        /// Get attribute from channel element.
        /// </summary>
        /// <param name="channel">
        /// The channel.
        /// </param>
        /// <param name="itemName">
        /// The item name.
        /// </param>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        private static string GetAttributeFromChannel(XElement channel, string itemName)
        {
            var value = (string)channel.Attribute(itemName);

            return value;
        }

        /// <summary>
        /// Prepend default namespace.
        /// </summary>
        /// <param name="name">
        /// The name.
        /// </param>
        /// <returns>
        /// The <see cref="XName"/>.
        /// </returns>
        private XName PrependDefaultNamespace(string name)
        {
            // Uses the namespace of the root element, which is empty for a document without a
            // default namespace.
            return this.document.Root.Name.Namespace + name;
        }

        /// <summary>
        /// Get is channel (sample) rgb.
        /// </summary>
        /// <returns>
        /// The <see cref="List"/>.
        /// </returns>
        private List<bool> GetIsChannelRgb()
        {
            var result = new List<bool>();

            var no = 0;
            // Walks channels in document order until one lacks a parseable SamplesPerPixel; each
            // step rescans the channel list, so the cost grows quadratically with the number of
            // channels.
            while (true)
            {
                var numberOfSamples = this.GetItemFromChannelAsInt(no, "SamplesPerPixel");
                if (!numberOfSamples.HasValue)
                {
                    break;
                }

                if (numberOfSamples == 1)
                {
                    result.Add(false);
                }
                else if (numberOfSamples == 3)
                {
                    result.Add(true);
                }
                else
                {
                    // Any sample count other than 1 or 3 discards the whole list, so a single
                    // unusual channel disables RGB handling for all of them.
                    return null;
                }

                no++;
            }

            // No channel with SamplesPerPixel gives null rather than an empty list, so callers can
            // treat both cases the same way.
            if (result.Count <= 0)
            {
                return null;
            }

            return result;
        }

        /// <summary>
        /// Get item from channel as Int32.
        /// </summary>
        /// <param name="channelNo">
        /// The channel no.
        /// </param>
        /// <param name="itemName">
        /// The item name.
        /// </param>
        /// <returns>
        /// The <see cref="int?"/>.
        /// </returns>
        private int? GetItemFromChannelAsInt(int channelNo, string itemName)
        {
            var value = this.GetItemFromChannel(channelNo, itemName);
            // Whitespace-only values count as absent before parsing; Int32.TryParse rejects
            // decimals such as "3.0" and values beyond the int range.
            if (String.IsNullOrWhiteSpace(value))
            {
                return null;
            }

            int result;
            if (Int32.TryParse(value, out result))
            {
                return result;
            }

            return null;
        }

        /// <summary>
        /// Get item from channel as Single.
        /// </summary>
        /// <param name="channelNo">
        /// The channel no.
        /// </param>
        /// <param name="itemName">
        /// The item name.
        /// </param>
        /// <returns>
        /// The <see cref="float?"/>.
        /// </returns>
        private float? GetItemFromChannelAsFloat(int channelNo, string itemName)
        {
            var value = this.GetItemFromChannel(channelNo, itemName);
            if (String.IsNullOrWhiteSpace(value))
            {
                return null;
            }

            float result;
            if (float.TryParse(value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out result))
            {
                return result;
            }

            return null;
        }

        /// <summary>
        /// Get item from channel element.
        /// </summary>
        /// <param name="channelNo">
        /// The channel no.
        /// </param>
        /// <param name="itemName">
        /// The item name.
        /// </param>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        private string GetItemFromChannel(int channelNo, string itemName)
        {
            var channel = this.GetChannelNode(channelNo);
            if (channel == null)
            {
                return null;
            }

            return GetAttributeFromChannel(channel, itemName);
        }

        /// <summary>
        /// Get image element.
        /// </summary>
        /// <returns>
        /// The <see cref="XElement"/>.
        /// </returns>
        private XElement GetImageElement()
        {
            // Only the first Image element is read, so files with several images expose metadata
            // for the first one only.
            var root = document.Element(PrependDefaultNamespace("OME"));

            if (root != null)
            {
                var element = root.Element(PrependDefaultNamespace("Image"));

                return element;
            }

            return null;
        }

        /// <summary>
        /// Get instrument element.
        /// </summary>
        /// <param name="instrumentId">
        /// The instrument id.
        /// </param>
        /// <returns>
        /// The <see cref="XElement"/>.
        /// </returns>
        private XElement GetInstrumentElement(string instrumentId)
        {
            var ome = this.document.Element(this.PrependDefaultNamespace("OME"));

            if (ome != null)
            {
                var instruments = ome.Elements(this.PrependDefaultNamespace("Instrument"));
                var matchingInstruments =
                    instruments.Where(instrument => instrument.Attributes("ID").Any() && string.CompareOrdinal(instrument.Attribute("ID").Value, instrumentId) == 0);
                return matchingInstruments.FirstOrDefault();
            }

            return null;
        }

        /// <summary>
        /// Get channel XElement.
        /// </summary>
        /// <param name="channelNo">
        /// The channel no.
        /// </param>
        /// <returns>
        /// The <see cref="XElement"/>.
        /// </returns>
        private XElement GetChannelNode(int channelNo)
        {
            var imageElement = GetImageElement();
            if (imageElement == null)
            {
                return null;
            }

            var pixels = imageElement.Element(PrependDefaultNamespace("Pixels"));
            if (pixels == null)
            {
                return null;
            }

            var channels = pixels.Descendants(PrependDefaultNamespace("Channel"));
            // Channels are indexed from zero in document order across all descendant levels of
            // Pixels; a negative index behaves as 0, and an index past the end gives null.
            return channels.Skip(channelNo).Take(1).FirstOrDefault();
        }

        /// <summary>
        /// Get a light source setting item from MetaData.
        /// </summary>
        /// <param name="channelNo">
        /// The channel no.
        /// </param>
        /// <returns>
        /// The <see cref="OmeLightSourceSettings"/>.
        /// </returns>
        private OmeLightSourceSettings GetLightSourceSettings(int channelNo)
        {
            var lightSourcesNode = this.GetLightSourceSettingsNode(channelNo);
            if (lightSourcesNode == null)
            {
                return null;
            }

            var result = new OmeLightSourceSettings();

            var id = (string)lightSourcesNode.Attribute("ID");
            if (!string.IsNullOrEmpty(id))
            {
                result.ID = id;
            }

            var attenuation = GetAttributeAsFloat(lightSourcesNode, "Attenuation");
            // Attenuation is accepted only as a fraction within 0 to 1, both ends included.
            if (attenuation.HasValue && attenuation.Value >= 0.0f && attenuation.Value <= 1.0f)
            {
                result.Attenuation = attenuation.Value;
                result.AttenuationSpecified = true;
            }

            var wavelength = GetAttributeAsFloat(lightSourcesNode, "Wavelength");
            // The upper bound keeps the float within int range before conversion; Convert.ToInt32
            // rounds to the nearest integer, halves to even, so 487.5 becomes 488.
            if (wavelength.HasValue && wavelength.Value > 0.0f && wavelength.Value <= Int32.MaxValue)
            {
                result.Wavelength = Convert.ToInt32(wavelength.Value);
                result.WavelengthSpecified = true;
            }

            return result;
        }

        /// <summary>
        /// Get a detector setting item from MetaData.
        /// </summary>
        /// <param name="channelNo">
        /// The channel no.
        /// </param>
        /// <returns>
        /// The <see cref="OmeDetectorSettings"/>.
        /// </returns>
        private OmeDetectorSettings GetDetectorSettings(int channelNo)
        {
            var detectorSettingsNode = this.GetDetectorSettingsNode(channelNo);
            if (detectorSettingsNode == null)
            {
                return null;
            }

            var result = new OmeDetectorSettings();

            // ID
            var id = (string)detectorSettingsNode.Attribute("ID");
            if (!string.IsNullOrEmpty(id))
            {
                result.ID = id;
            }

            // Binning
            var binning = (string)detectorSettingsNode.Attribute("Binning");
            if (!string.IsNullOrEmpty(binning))
            {
                // Matching is exact and case-sensitive; an unrecognized binning string leaves
                // BinningSpecified false.
                switch (binning)
                {
                    case "1x1":
                        result.Binning = OMEDetectorSettingsBinning.Item1x1;
                        result.BinningSpecified = true;
                        break;
                    case "2x2":
                        result.Binning = OMEDetectorSettingsBinning.Item2x2;
                        result.BinningSpecified = true;
                        break;
                    case "4x4":
                        result.Binning = OMEDetectorSettingsBinning.Item4x4;
                        result.BinningSpecified = true;
                        break;
                    case "8x8":
                        result.Binning = OMEDetectorSettingsBinning.Item8x8;
                        result.BinningSpecified = true;
                        break;
                    case "Other":
                        result.Binning = OMEDetectorSettingsBinning.Other;
                        result.BinningSpecified = true;
                        break;
                }
            }

            // Offset
            var offset = GetAttributeAsFloat(detectorSettingsNode, "Offset");
            if (offset.HasValue)
            {
                result.Offset = offset.Value;
                result.OffsetSpecified = true;
            }

            // Gain
            var gain = GetAttributeAsFloat(detectorSettingsNode, "Gain");
            if (gain.HasValue)
            {
                result.Gain = gain.Value;
                result.GainSpecified = true;
            }

            // Voltage
            var voltage = GetAttributeAsFloat(detectorSettingsNode, "Voltage");
            if (voltage.HasValue)
            {
                result.Voltage = voltage.Value;
                result.VoltageSpecified = true;
            }

            // ReadOutRate
            var readOutRate = GetAttributeAsFloat(detectorSettingsNode, "ReadOutRate");
            if (readOutRate.HasValue)
            {
                result.ReadOutRate = readOutRate.Value;
                result.ReadOutRateSpecified = true;
            }

            return result;
        }

        /// <summary>
        /// Get a XElement for channel's detector settings.
        /// </summary>
        /// <param name="channelNo">
        /// The channel no.
        /// </param>
        /// <returns>
        /// The <see cref="XElement"/>.
        /// </returns>
        private XElement GetDetectorSettingsNode(int channelNo)
        {
            var channel = GetChannelNode(channelNo);
            if (channel == null)
            {
                return null;
            }

            var detectorSettings = channel.Element(PrependDefaultNamespace("DetectorSettings"));
            if (detectorSettings == null)
            {
                return null;
            }

            return detectorSettings;
        }

        /// <summary>
        /// Get a XElement for channel's light source settings.
        /// </summary>
        /// <param name="channelNo">
        /// The channel no.
        /// </param>
        /// <returns>
        /// The <see cref="XElement"/>.
        /// </returns>
        private XElement GetLightSourceSettingsNode(int channelNo)
        {
            var channel = GetChannelNode(channelNo);
            if (channel == null)
            {
                return null;
            }

            var lightSource = channel.Element(PrependDefaultNamespace("LightSourceSettings"));
            if (lightSource == null)
            {
                return null;
            }

            return lightSource;
        }

        /// <summary>
        /// Get OmePixels item from XElement.
        /// </summary>
        /// <param name="pixels">
        /// The pixels.
        /// </param>
        /// <returns>
        /// </returns>
        private OmePixels GetPixelsFromXElement(XElement pixels)
        {
            var result = new OmePixels();

            result.ID = (string)pixels.Attribute("ID");

            var dimOrder = (string)pixels.Attribute("DimensionOrder");
            // An unrecognized or missing dimension order leaves the property at its default value.
            switch (dimOrder)
            {
                case "XYZCT":
                    result.DimensionOrder = OmePixelsDimensionOrder.XYZCT;
                    break;
                case "XYZTC":
                    result.DimensionOrder = OmePixelsDimensionOrder.XYZTC;
                    break;
                case "XYCTZ":
                    result.DimensionOrder = OmePixelsDimensionOrder.XYCTZ;
                    break;
                case "XYCZT":
                    result.DimensionOrder = OmePixelsDimensionOrder.XYCZT;
                    break;
                case "XYTCZ":
                    result.DimensionOrder = OmePixelsDimensionOrder.XYTCZ;
                    break;
                case "XYTZC":
                    result.DimensionOrder = OmePixelsDimensionOrder.XYTZC;
                    break;
            }

            // These explicit casts return null when an attribute is absent but throw
            // FormatException when it is present and not an integer.
            result.SizeX = (int?)pixels.Attribute("SizeX");
            result.SizeY = (int?)pixels.Attribute("SizeY");
            result.SizeZ = (int?)pixels.Attribute("SizeZ");
            result.SizeT = (int?)pixels.Attribute("SizeT");
            result.SizeC = (int?)pixels.Attribute("SizeC");

            // Get Channel/Pixel type
            foreach (var name in this.GetAttributeNamesToCheckForPixelType())
            {
                var typeValue = (string)pixels.Attribute(name);
                if (!string.IsNullOrWhiteSpace(typeValue))
                {
                    OmePixelType type;
                    // The value is lowercased before parsing, so the enum members must be
                    // lowercase names; for example "UInt16" matches only as "uint16".
                    if (Enum.TryParse(typeValue.ToLowerInvariant(), out type))
                    {
                        result.Type = type;

                        break;
                    }
                }
            }

            // The float? cast throws on malformed text; a missing size becomes NaN, which marks
            // the value as unknown.
            var pixelSizeX = (float?)pixels.Attribute("PhysicalSizeX");
            result.PhysicalSizeX = (float)(pixelSizeX != null ? (float)pixelSizeX : Double.NaN);

            var pixelSizeY = (float?)pixels.Attribute("PhysicalSizeY");
            result.PhysicalSizeY = (float)(pixelSizeY != null ? (float)pixelSizeY : Double.NaN);

            var pixelSizeZ = (float?)pixels.Attribute("PhysicalSizeZ");
            result.PhysicalSizeZ = (float)(pixelSizeZ != null ? (float)pixelSizeZ : Double.NaN);

            var timeIncrement = (float?)pixels.Attribute("TimeIncrement");
            result.TimeIncrement = (float)(timeIncrement != null ? (float)timeIncrement : Double.NaN);

            return result;
        }

        /// <summary>
        /// Get pixel type attribtue names to check.
        /// </summary>
        /// <returns>
        /// The attribute names.
        /// </returns>
        private IEnumerable<string> GetAttributeNamesToCheckForPixelType()
        {
            switch (this.GetSchemaVersion())
            {
                case OmeSchemaVersion.Schema200809:
                    {
                        return new List<string> { "PixelType" };
                    }

                case OmeSchemaVersion.Schema201106:
                case OmeSchemaVersion.Schema201006:
                    {
                        return new List<string> { "Type" };
                    }

                default:
                    {
                        // For an unknown schema both attribute names are tried in order, and the
                        // first one that parses wins.
                        return new List<string> { "PixelType", "Type" };
                    }
            }
        }
    }
}
