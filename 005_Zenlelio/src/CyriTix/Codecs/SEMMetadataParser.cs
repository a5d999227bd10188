/*
 * Turns the text value of a SEM TIF tag into image metadata. WriteMetadataFromTif is the entry
 * point: ParseTifHeaderNames and ParseTifHeader split the raw text into key/value pairs, then use
 * the lazily loaded XML parameter list to choose which keys to keep for the SEM system named in
 * the text. ApplySEMData writes the chosen parameters into the "SEM:1" appliance, the acquisition
 * date/time and the detector, and returns the pixel size in µm. Only when a working distance
 * parses as a number does ApplySEMFindData also set the scaling and the stage position and working
 * distance of the first sub block.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.Metadata;
using System.Xml.Serialization;

namespace CyriTix.Codecs
{
    /// <summary>
    /// All members are static and share only the cached parameter list, so the class needs no
    /// instance and holds no state between calls apart from that list.
    /// </summary>
    internal sealed class SEMMetadataParser
    {
        #region Consts for SEM TIF

        /// <summary>
        /// used for the tag.
        /// </summary>
        public const string TagID = @"/ifd/{ushort=34118}";
        /// <summary>
        /// The key names below are matched against the key list from the XML resource, not against
        /// the raw "AP_" names in the tag text.
        /// </summary>
        private const string TagNamePixelsize = @"PixelSize";

        private const string TagNameSEMDate = @"Date";
        private const string TagNameSEMTime = @"Time";

        /// <summary>
        /// The raw tag text names its lines with these "AP_" prefixed keys. ParseTifHeader looks
        /// them up directly in its dictionary.
        /// </summary>
        private const string Date = @"AP_DATE";
        private const string Time = @"AP_TIME";
        private const string PixelSize = @"AP_IMAGE_PIXEL_SIZE";

        private const string StageXLowLimit = @"AP_STAGE_LOW_X";
        private const string StageXHighLimit = @"AP_STAGE_HIGH_X";
        private const string StageYLowLimit = @"AP_STAGE_LOW_Y";
        private const string StageYHighLimit = @"AP_STAGE_HIGH_Y";
        private const string StageXposition = @"AP_STAGE_AT_X";
        private const string StageYposition = @"AP_STAGE_AT_Y";

        /// <summary>
        /// The value stored under this key selects the SEM system whose id and name lists are read
        /// from the XML resource. If it is missing, an empty system name is used.
        /// </summary>
        private const string SemType = @"DP_SEM";

        #endregion

        #region Fields
        /// <summary>
        /// Loaded on the first read of Parameterlist and then reused for every later call in the
        /// process.
        /// </summary>
        private static ParameterListXML parameterlist;
        #endregion

        #region Properties
        public static ParameterListXML Parameterlist
        {
            get
            {
                // The embedded XML resource is read only once. The load message is discarded, so a
                // faulty resource only shows later as failed key, id or name list lookups.
                if (SEMMetadataParser.parameterlist == null)
                {
                    SEMMetadataParser.parameterlist = new ParameterListXML();
                    using (Stream stream = Assembly.GetAssembly(typeof(SEMMetadataParser)).GetManifestResourceStream("CyriTix.Codecs._SEMTIF.SEMBase.xml"))
                    {
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            string unused;
                            SEMMetadataParser.parameterlist.Load(reader, out unused);
                        }
                    }
                }
                return SEMMetadataParser.parameterlist;
            }
        }
        #endregion

        #region Public static functions
        /// <summary>
        /// Write all parameters from the SEM TIF tag value as metadata.
        /// </summary>
        public static void WriteMetadataFromTif( string tifTagValue, ImageDocument imageDocument
                                               , Zenlelio.Micro.Metadata.ImageMetadataStore metadata )
        {
            // A null store or empty tag text leaves the metadata untouched. A parse failure below
            // also returns without any error being reported to the caller.
            if (metadata == null || string.IsNullOrEmpty(tifTagValue))
            {
                return;
            }

            string parsingErrormsg = string.Empty;
            string[] parseKeys, parseValues;
            string parsePixelsize = string.Empty;
            string[] parseStagexy;
            string[] parseXLimits, parseYLimits;

            if (!ParseTifHeaderNames(tifTagValue, out parseKeys, out parseValues, out parsePixelsize, out parseStagexy, out parseXLimits, out parseYLimits, out parsingErrormsg))
            {
                return;
            }

            double pixelsizeµm = double.NaN;
            ApplySEMData(metadata, parseKeys, parseValues, out pixelsizeµm);

            double xPosition = 0.0;
            double yPosition = 0.0;
            // Only the first space-separated token is parsed, with 0.0 as the default. A missing
            // stage entry gives null, which becomes an empty string and so 0.0. For example,
            // "0.0125 m" yields 0.0125 as it stands, because the unit is not converted here.
            string[] tempvalues = (parseStagexy[0] ?? string.Empty).Split(' ');
            xPosition = PropertyConverter.GetDoubleFromInvariantString(tempvalues[0], 0.0);

            tempvalues = (parseStagexy[1] ?? string.Empty).Split(' ');
            yPosition = PropertyConverter.GetDoubleFromInvariantString(tempvalues[0], 0.0);

            // Matches the first key that contains "WorkingDistance" anywhere in its name, not only
            // an exact match.
            int foundIndex = Array.FindIndex(parseKeys, delegate (string element) { return element.Contains(@"WorkingDistance"); });

            double workingDistanceInM = 0.0d;
            if( foundIndex >= 0 )
            { 
                tempvalues = parseValues[foundIndex].Split(' ');
                workingDistanceInM = PropertyConverter.GetDoubleFromInvariantString(tempvalues[0], double.NaN);

                // Scaling and stage positions are written only when a numeric working distance
                // exists. Without one, ApplySEMFindData is never called, even if the pixel size
                // and stage values are known.
                if (!double.IsNaN(workingDistanceInM))
                {
                    ApplySEMFindData(imageDocument, metadata, xPosition, yPosition, pixelsizeµm, workingDistanceInM);
                }
            }

        }

        private static void ApplySEMData( Zenlelio.Micro.Metadata.ImageMetadataStore metadata
                                        , string[] keys, string[] values
                                        , out double pixelsizeµm )
        {
            // keys drives the loop, and values is indexed by the same position, so the two arrays
            // are treated as parallel. pixelsizeµm stays NaN unless a parseable PixelSize entry is
            // found.
            int length = keys.GetLength(0);
            pixelsizeµm = double.NaN;

            if (length <= 0)
            {
                return;
            }

            // Makes sure the ShuttleAndFind and SEM appliances both exist with their data objects
            // before any parameter is written.
            string whichmeta = "ShuttleAndFind:1";
            Zenlelio.Micro.Metadata.Appliance metaApp = metadata.Appliances.Open(whichmeta);
            Zenlelio.Micro.Metadata.ApplianceData appData = metaApp.Data;
            if (!appData.HasShuttleAndFindData)
            {
                appData.ShuttleAndFindData = new Zenlelio.Micro.Metadata.AppliancesShuttleAndFindMetadata();
            }

            Zenlelio.Micro.Metadata.Appliance metaCam = metadata.Appliances.Open("SEM:1");

            if (!metaCam.Data.HasSEMData)
            {
                metaCam.Data.SEMData = new Zenlelio.Micro.Metadata.AppliancesSEMMetadata();
            }

            Zenlelio.Micro.Metadata.AppliancesSEMMetadata semdata = metaCam.Data.SEMData;

            string semDate = string.Empty;
            string semTime = string.Empty;
            int idx = 0;
            string actKeyName = string.Empty;
            string actValue = string.Empty;

            for (idx = 0; idx < length; idx++)
            {
                if ((keys[idx] != null) && (values[idx] != null))
                {
                    actKeyName = keys[idx];
                    // Any '=' characters are removed and the value is trimmed for ordinary
                    // parameters. The pixel size branch below parses the untouched raw value
                    // instead.
                    actValue = values[idx].Replace("=", string.Empty).Trim();

                    if (actKeyName.Equals(TagNamePixelsize))
                    {
                        string temp = values[idx];
                        string[] split = temp.Split(' ');

                        // The pixel size value is expected as "number unit", for example "2.5 nm",
                        // which becomes 0.0025 µm. Both TryParse and the actual conversion parse
                        // with the invariant culture.
                        if (!double.TryParse(split[0], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out pixelsizeµm))
                        {
                            pixelsizeµm = double.NaN;
                        }
                        else
                        {
                            // The unit token is the second space-separated part. For example, "2.5
                            // nm" gives split[0] "2.5" and split[1] "nm", which converts to 0.0025
                            // µm.
                            pixelsizeµm = ConvertToµm(split[0], split[1]);
                        }
                        actValue = PropertyConverter.GetInvariantStringFromDouble(pixelsizeµm);
                    }
                    else
                    {
                        // Date and time are kept aside for the acquisition timestamp and still
                        // passed on to SetSEMParameter, which ignores them.
                        if (actKeyName.Equals(TagNameSEMDate))
                        {
                            semDate = actValue;
                        }
                        else if (actKeyName.Equals(TagNameSEMTime))
                        {
                            semTime = actValue;
                        }

                        SetSEMParameter(metadata, semdata, actKeyName, actValue);
                    }
                }
            }

            // The SEM data object built under "SEM:1" is also assigned to the ShuttleAndFind
            // appliance data.
            appData.SEMData = semdata;

            // semDate and semTime are still empty strings here if the tag text had no Date or Time
            // entry.
            MetadataUtility.SetImageAcquisitionDateAndTime(metadata, semDate, semTime);
        }

        private static void ApplySEMFindData( ImageDocument imageDocument
                                            , Zenlelio.Micro.Metadata.ImageMetadataStore metadata
                                            , double stageX
                                            , double stageY
                                            , double pixelsize
                                            , double workingDistanceMeter)
        {
            string whichmeta = "ShuttleAndFind:1";
            Zenlelio.Micro.Metadata.Appliance metaApp = metadata.Appliances.Open(whichmeta);
            Zenlelio.Micro.Metadata.ApplianceData appData = metaApp.Data;
            if (!appData.HasShuttleAndFindData)
            {
                appData.ShuttleAndFindData = new Zenlelio.Micro.Metadata.AppliancesShuttleAndFindMetadata();
            }

            // Existing scaling is never overwritten. When there is none, X and Y both get the same
            // pixel size, and the camera pixel distance is set to that size in both directions.
            if( ! metadata.HasScaling ) 
            { 
                if (!double.IsNaN(pixelsize))
                {
                    Zenlelio.Micro.DistanceUnitItem pixelsizeDistance = Zenlelio.Micro.DistanceUnitItem.FromMicrometers(pixelsize);

                    metadata.Scaling[ImageDimension.X] = pixelsizeDistance;
                    metadata.Scaling[ImageDimension.Y] = pixelsizeDistance;
                    metadata.Scaling.CameraPixelDistance = new System.Windows.Size(pixelsize, pixelsize);
                }
            }

            if( imageDocument == null ) 
            {
                return;
            }

            // Stage values go only to the first sub block. A document with no sub blocks keeps
            // just the scaling written above.
            if( imageDocument.SubBlocks.Count <= 0 )
            {
                return;
            }
            
            imageDocument.SubBlocks[0].Metadata.StageXPosition = stageX;
            imageDocument.SubBlocks[0].Metadata.StageYPosition = stageY;
            // The stored value is the input scaled by one million, for example 0.0085 becomes
            // 8500.
            imageDocument.SubBlocks[0].Metadata.WorkingDistance = workingDistanceMeter * 1.0e+6;
        }

        private static void SetSEMParameter(
            Zenlelio.Micro.Metadata.ImageMetadataStore imageMetadata, 
            Zenlelio.Micro.Metadata.AppliancesSEMMetadata semData, string key, string value)
        {
            // The key is trimmed before matching, but matching stays case-sensitive, both in the
            // switch and in the reflection lookup below.
            key = key.Trim();

            switch (key)
            {
                case @"Detector":
                    {
                        // Always uses the single detector "Detector:1". It creates channel 0 if
                        // needed so that the first channel's detector reference can point at that
                        // detector's Id.
                        InstrumentDetectorMetadata detector = imageMetadata.Information.Instrument.Detectors.Open("Detector:1");
                        detector.Name = value;

                        if (imageMetadata.Information.Image.Dimensions.Channels.Count < 1)
                        {
                            imageMetadata.Information.Image.Dimensions.Channels.SetSize(1);
                        }

                        DimensionChannelMetadata channel = imageMetadata.Information.Image.Dimensions.Channels[0];
                        channel.DetectorSettings.DetectorRef.Id = detector.Id;

                        break;
                    }
                case @"UserDisplayName":
                    {
                        imageMetadata.Information.User.DisplayName = value;

                        break;
                    }
                case TagNameSEMDate:
                case TagNameSEMTime:
                    break;
                case @"WorkingDistance":
                case TagNamePixelsize:
                case @"StageXPosition":
                case @"StageYPosition":
                    // parameters are already processed; no need to organize them again
                    break;
                // Any other key is looked up as a public property of exactly that name, first on
                // the SEM parameters and then on their System block. The string value is assigned
                // as it is. A key that matches neither is silently dropped.
                default:
                    {
                        // set this parameter. If it is not defined it will be ignored 
                        
                        PropertyInfo prop = semData.Parameters.GetType().GetProperty(key);

                        if (prop != null)
                        {
                            // found property in imageparameters
                            prop.SetValue(semData.Parameters, value, null);
                        }
                        else
                        {
                            // try: system parameters
                            prop = semData.Parameters.System.GetType().GetProperty(key);

                            if (prop != null)
                            {
                                // found property in system parameters
                                prop.SetValue(semData.Parameters.System, value, null);
                            }
                        }

                        break;
                    }
            }
        }

        //
        // converts to µm 
        //

        private static double ConvertToµm(object parsevalue, string parameterUnit)
        {
            double dblVal = -1;

            if (parsevalue.GetType() == typeof(double))
            {
                dblVal = (double)parsevalue;
            }
            else if (parsevalue.GetType() == typeof(string))
            {
                dblVal = PropertyConverter.GetDoubleFromInvariantString((string)parsevalue, double.NaN);
            }
            else
            {
                return (0);
            }

            if (double.IsNaN(dblVal))
            {
                return (1);
            }

            // The unit is lower-cased and trimmed, so "NM" and " nm" behave the same. For example,
            // "3" with "mm" gives 3000 µm, and "500" with "pm" gives 0.0005 µm. Unknown units such
            // as "um" or "µm" leave the value unchanged.
            string unit = parameterUnit.ToLower().Trim();

            switch (unit)
            {
                case "m":
                    dblVal *= 1000 * 1000;
                    break;

                case "cm":
                    dblVal *= 10 * 1000;
                    break;

                case "mm":
                    dblVal *= 1000;
                    break;

                case "nm":
                    dblVal /= 1000;
                    break;

                case "pm":
                    dblVal /= 1000000;
                    break;

                default: break; // same as µm
            }

            return (dblVal);
        }

        #endregion

        #region parsing function for SEM data and locations
        /// <summary>
        /// Returns the values from ParseTifHeader paired with a key list from the XML resource.
        /// That key list is chosen by the value found at the position whose id is 22026, or by an
        /// empty name when no such id exists.
        /// </summary>
        private static bool ParseTifHeaderNames(  string parseString
                                                , out string[] keys
                                                , out string[] values
                                                , out string pixelsize, out string[] stagexy
                                                , out string[] stageXLimits, out string[] stageYLimits
                                                , out string errormsg ) 
        {
            errormsg = string.Empty;

            // init
            keys = null;
            values = null;
            pixelsize = string.Empty;
            stagexy = new string[2];
            stageXLimits = new string[2];
            stageYLimits = new string[2];

            // get SEM parameter and values
            int[] imageTagList;

            // values is produced here in the order of the system's name list. The keys returned to
            // the caller come from GetKeyList below, not from that name list.
            if( ! ParseTifHeader(parseString, out imageTagList, out values, out pixelsize, out stagexy, out stageXLimits, out stageYLimits, out errormsg) )
            {
                return( false );
            }

            // get name list
            string actualName = string.Empty;               
            // get tagname from imageTagList by index
            int index = Array.FindIndex(imageTagList, delegate (int value) { return value.Equals(22026); });
            if (index >= 0)
            {
                actualName = values[index];
                if (actualName == null)
                {
                    actualName = string.Empty;
                }
            }

            if (!Parameterlist.GetKeyList(out keys, actualName))
            {
                return (false);
            }

            return (true);
        }

        /// <summary>
        /// Builds a dictionary from raw tag key to value, looks up the system's name list, and
        /// fills values in that order. It also extracts the pixel size, stage position and stage
        /// limit entries. It returns false with errormsg set when the text cannot be split into
        /// pairs or the lists cannot be read.
        /// </summary>
        private static bool ParseTifHeader( string parseString
                                          , out int[] imageTagList
                                          , out string[] values
                                          , out string pixelsize, out string[] stagexy
                                          , out string[] stageXLimits, out string[] stageYLimits
                                          , out string errormsg ) 
        {
            errormsg = string.Empty;

            // init
            imageTagList = null;
            values = null;
            pixelsize = string.Empty;
            stagexy = new string[2];
            stageXLimits = new string[2];
            stageYLimits = new string[2];

            Dictionary<string, string> dictTagConvertSEM = new Dictionary<string, string>();      // convert table: tifheader to SEM list
            
            //>>> parse

            // convert to dictionary->(tagname=value)
            int png_nr = parseString.IndexOf("DP_");
            int sem_nr = parseString.IndexOf("AP_");
            int start_nr;
            
            // Parsing starts at whichever of "DP_" or "AP_" occurs first, so any bytes before the
            // first key are dropped. If neither occurs, the whole string is kept.
            if (png_nr >= 0 && (sem_nr < 0 || png_nr < sem_nr)) 
            { 
                start_nr = png_nr;
            }
            else 
            { 
                start_nr = sem_nr; 
            }

            if (start_nr < 0)
            {
                start_nr = 0;
            }
            
            parseString = parseString.Remove(0, start_nr);
            // Each CRLF becomes '§' so that one Split yields alternating key and value lines. Text
            // with only LF line endings therefore stays one piece and yields no pairs.
            parseString = parseString.Replace("\r\n", @"§");

            // Split the values into key and value.
            string[] works = parseString.Split('§');
            int n;
            string[] subs;
            
            try
            {
                // Lines are consumed in pairs, key then value. A trailing key without a value line
                // is ignored, and a value line with neither '=' nor ':' is skipped.
                for (n = 0; n < works.Length; n += 2)
                {
                    if (n + 1 >= works.Length)
                    {
                        break;
                    }

                    if (works[n + 1].Contains("=") || works[n + 1].Contains(":"))
                    {
                        subs = works[n + 1].Split('=');

                        //datetime workaround
                        if (works[n] == Date ||
                            works[n] == Time)
                        {
                            // Date and time values are taken from after the first ':' instead of
                            // splitting on '='. For example, "Time :10:15:30" becomes "10:15:30".
                            // A value without a colon, or with the colon at position 0, is
                            // skipped.
                            int pos = works[n + 1].IndexOf(":");
                            if (pos <= 0) {
                                continue;
                            }
                            subs = new string[2];
                            subs[1] = works[n + 1].Substring(pos + 1).Trim();
                        }


                        // Values that contain more than one '=' split into more than two parts and
                        // are dropped.
                        if (subs.Length == 2)
                        {

                            // Dictionary.Add throws on a repeated key. The catch below then turns
                            // this into a false result with an error message, so one duplicate key
                            // aborts the whole parse.
                            dictTagConvertSEM.Add(works[n], subs[1].Trim());
                        }
                    }
                }
            }
            catch (Exception e)
            {
                errormsg = @"Error getting SEM Parameters from string: " + e.Message;
                return (false);
            }


            // Based on the TIF tag DP_SEM get the SEM ID list.
            string[] keys;
            string semTyp = string.Empty;
            if( dictTagConvertSEM.ContainsKey(SemType) )
            {
                semTyp = dictTagConvertSEM[SemType];
            }

            bool bok = false;
            bok = GetSEMParameterLists(out imageTagList, out keys, semTyp, out errormsg);          // get list of param keys and ids
            if (!bok)
            {
                return (false);
            }


            // Entries stay null for names that do not appear in the tag text. ApplySEMData skips
            // those pairs.
            values = new string[keys.Length];
            
            // get all values by using a table.
            int k;
            for (k = 0; k < keys.Length; k++)
            {
                if (dictTagConvertSEM.ContainsKey(keys[k]))
                {
                    values[k] = dictTagConvertSEM[keys[k]];
                }
            }

            // These optional entries leave their outputs empty or null when absent. Callers must
            // handle missing stage positions.
            if( dictTagConvertSEM.ContainsKey(PixelSize) )
            {
                pixelsize = dictTagConvertSEM[PixelSize];
            }
            
            if( dictTagConvertSEM.ContainsKey(StageXposition) )
            {
                stagexy[0] = dictTagConvertSEM[StageXposition];
            }

            if( dictTagConvertSEM.ContainsKey(StageYposition) )
            {
                stagexy[1] = dictTagConvertSEM[StageYposition];
            }

            if( dictTagConvertSEM.ContainsKey(StageXLowLimit) )
            {
                stageXLimits[0] = dictTagConvertSEM[StageXLowLimit];
            }
            
            if( dictTagConvertSEM.ContainsKey(StageXHighLimit) )
            {
                stageXLimits[1] = dictTagConvertSEM[StageXHighLimit];
            }

            if( dictTagConvertSEM.ContainsKey(StageYLowLimit) )
            {
                stageYLimits[0] = dictTagConvertSEM[StageYLowLimit];
            }
            
            if( dictTagConvertSEM.ContainsKey(StageYHighLimit) )
            {
                stageYLimits[1] = dictTagConvertSEM[StageYHighLimit];
            }

            return( true );
        }

        /// <summary>
        /// reads the parameter lists for the id list and from resource file.
        /// </summary>
        /// <returns>true if successful; false otherwise.<seealso cref="errormsg"/></returns>
        private static bool GetSEMParameterLists( out int[] idList, out string[] nameList
                                                , string systemName
                                                , out string errormsg )
        {
            bool bok = false;

            errormsg = string.Empty;
            idList = null;
            nameList = null;

            // get ids for SEM (can reference metafile). 
            bok = Parameterlist.GetIDList(out idList, systemName);

            if (!bok)
            {
                errormsg = "error getting parameter idtag list from xml file";
                return (false);
            }

            // get name list for SEM (settings of dim of array by reading from resource file).
            bok = Parameterlist.GetNameList(out nameList, systemName);
            
            if (!bok)
            {
                errormsg = "error getting parameter namelist from xml file";
                return (false);
            }

            return (true);
        }

        #endregion

    }
}
