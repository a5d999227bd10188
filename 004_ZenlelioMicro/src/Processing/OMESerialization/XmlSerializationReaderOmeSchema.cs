/*
 * Prepares the string atoms that a schema-specific XmlSerializationReader compares against while
 * it walks a metadata document. InitIDs adds the schema's element names, attribute names and
 * namespace URIs to the NameTable of the current Reader, and keeps each returned instance in a
 * private field. InitCallbacks registers nothing. The base reader runs both set-up methods before
 * reading starts, so the fields are filled before any name test. The XmlReader hands out names
 * from the same table, so a field and a matching name from the input are one object, and name
 * checks can use reference equality.
 */
namespace Zenlelio.Micro.Processing.OMESerialization {
    using System;
    using System.Collections;
    using System.Xml;
    using System.Xml.Serialization;
    
    
    internal partial class XmlSerializationReaderOmeSchema : System.Xml.Serialization.XmlSerializationReader {
        
        private System.Collections.Hashtable _ExperimentTypeValues;

        private System.Collections.Hashtable _ExperimentTypeValues1;

        private System.Collections.Hashtable _MicrobeamManipulationTypeValues;

        private System.Collections.Hashtable _MicrobeamManipulationTypeValues1;

        /// <summary>
        /// Every idN_ field starts null and gets its value only in InitIDs. A name test that ran
        /// before InitIDs would compare against null and match nothing.
        /// </summary>
        private string id1_OME;

        /// <summary>
        /// The stored instance is only meaningful for the XmlReader whose NameTable produced it. A
        /// reader with a different table returns a different object for the same text, and a
        /// reference comparison against this field would then fail even though the characters are
        /// equal.
        /// </summary>
        private string id10_ManufacturerSpec;

        private string id100_TimestampAnnotation;

        private string id101_XMLAnnotation;

        private string id102_XMLAnnotationValue;

        private string id103_ROI;

        private string id104_ROIUnion;

        private string id105_Shape;

        private string id106_Ellipse;

        private string id107_Line;

        private string id108_Mask;

        private string id109_Path;

        private string id11_Settings;

        private string id110_Point;

        private string id111_Polyline;

        private string id112_Rectangle;

        private string id113_Text;

        private string id114_ShapeFillRule;

        private string id115_ShapeLineCap;

        private string id116_Marker;

        private string id117_ShapeFontFamily;

        private string id118_ShapeFontStyle;

        private string id119_ChannelRef;

        private string id12_FilterRef;

        private string id120_ProfileSet;

        /// <summary>
        /// Holds a namespace URI rather than a local name. It sits in the same table as the element
        /// and attribute names, so one table serves both kinds of comparison.
        /// </summary>
        private string id121_Item;

        private string id122_ProfileSetImageProfile;

        private string id123_ProfileSource;

        private string id124_ProfileSetChannelProfile;

        /// <summary>
        /// Distinct from id137_origin. Name tables compare text case-sensitively, so Origin and
        /// origin are two atoms, and an input name matches only the one with the same casing.
        /// </summary>
        private string id125_Origin;

        private string id126_Name;

        private string id127_Description;

        private string id128_OTFRef;

        /// <summary>
        /// A name used by many elements still has one atom. The table keeps a single instance per
        /// distinct text, so every ID test can use this one field.
        /// </summary>
        private string id129_ID;

        private string id13_GroupRef;

        private string id130_Offset;

        private string id131_Gain;

        private string id132_Voltage;

        private string id133_ReadOutRate;

        private string id134_Binning;

        private string id135_Attenuation;

        private string id136_Wavelength;

        /// <summary>
        /// Lower-case twin of id125_Origin. Each field matches only its exact casing, so using the
        /// wrong one of the pair makes the test miss silently.
        /// </summary>
        private string id137_origin;

        private string id138_CorrectionCollar;

        private string id139_Medium;

        private string id14_Dataset;

        private string id140_RefractiveIndex;

        private string id141_ImageProfile;

        private string id142_ChannelProfile;

        /// <summary>
        /// X, Y and Z are atoms separate from X1, Y1, X2 and Y2. The table matches whole strings,
        /// never prefixes, so a test against X never matches an input X1.
        /// </summary>
        private string id143_X;

        private string id144_Y;

        private string id145_Value;

        private string id146_Width;

        private string id147_Height;

        private string id148_Points;

        private string id149_Closed;

        private string id15_ProjectRef;

        private string id150_Definition;

        private string id151_Compression;

        private string id152_BigEndian;

        private string id153_Length;

        private string id154_X1;

        private string id155_Y1;

        private string id156_X2;

        private string id157_Y2;

        private string id158_RadiusX;

        private string id159_RadiusY;

        private string id16_Experiment;

        private string id160_Fill;

        private string id161_FillRule;

        private string id162_Stroke;

        private string id163_StrokeWidth;

        private string id164_StrokeDashArray;

        private string id165_LineCap;

        private string id166_MarkerStart;

        private string id167_MarkerEnd;

        private string id168_Label;

        private string id169_FontFamily;

        private string id17_MicrobeamManipulation;

        private string id170_FontSize;

        private string id171_FontStyle;

        /// <summary>
        /// TheZ, TheT and TheC differ only in their last letter, and each is its own atom. Swapping
        /// which field a test uses changes which name matches, and the compiler does not catch it.
        /// </summary>
        private string id172_TheZ;

        private string id173_TheT;

        private string id174_TheC;

        private string id175_Transform;

        private string id176_Namespace;

        private string id177_Union;

        private string id178_FileName;

        private string id179_Size;

        private string id18_ROIRef;

        private string id180_MIMEType;

        private string id181_href;

        private string id182_SHA1;

        private string id183_DeltaT;

        private string id184_ExposureTime;

        private string id185_PositionX;

        private string id186_PositionY;

        private string id187_PositionZ;

        private string id188_HashSHA1;

        private string id189_IFD;

        /// <summary>
        /// Holds the ROI namespace URI, added to the same table as the local names.
        /// </summary>
        private string id19_Item;

        private string id190_FirstZ;

        private string id191_FirstT;

        private string id192_FirstC;

        private string id193_PlaneCount;

        /// <summary>
        /// UUID here and TiffDataUUID further down are unrelated atoms. A test against one never
        /// accepts the other, even though one text contains the other.
        /// </summary>
        private string id194_UUID;

        private string id195_ExcitationFilterRef;

        private string id196_EmissionFilterRef;

        private string id197_SamplesPerPixel;

        private string id198_IlluminationType;

        private string id199_PinholeSize;

        /// <summary>
        /// Holds the main OME namespace URI. Because it comes from the reader's own table, a
        /// reference comparison with the reader's namespace of the current node succeeds for that
        /// exact URI text.
        /// </summary>
        private string id2_Item;

        private string id20_LightSourceSettings;

        private string id200_AcquisitionMode;

        private string id201_ContrastMethod;

        private string id202_ExcitationWavelength;

        private string id203_EmissionWavelength;

        private string id204_Fluor;

        private string id205_NDFilter;

        private string id206_PockelCellSetting;

        private string id207_Color;

        private string id208_DimensionOrder;

        private string id209_Type;

        private string id21_MicrobeamManipulationType;

        private string id210_SizeX;

        private string id211_SizeY;

        private string id212_SizeZ;

        private string id213_SizeC;

        private string id214_SizeT;

        private string id215_PhysicalSizeX;

        private string id216_PhysicalSizeY;

        private string id217_PhysicalSizeZ;

        private string id218_TimeIncrement;

        private string id219_MetadataOnly;

        private string id22_ExperimentType;

        private string id220_NamingConvention;

        /// <summary>
        /// Registered like any other name. The table accepts any text, so this atom exists whether
        /// or not an input document ever contains the name.
        /// </summary>
        private string id221_ArrayOfChoice1;

        private string id222_Manufacturer;

        private string id223_Model;

        private string id224_SerialNumber;

        private string id225_LotNumber;

        private string id226_Z;

        private string id227_Temperature;

        private string id228_AirPressure;

        private string id229_Humidity;

        private string id23_Plate;

        private string id230_CO2Percent;

        private string id231_AcquiredDate;

        private string id232_OpticalAxisAveraged;

        private string id233_CutIn;

        private string id234_CutOut;

        private string id235_CutInTolerance;

        private string id236_CutOutTolerance;

        private string id237_Transmittance;

        private string id238_FilterWheel;

        private string id239_Correction;

        /// <summary>
        /// Holds the SPW namespace URI. It is registered alongside the names so that reference
        /// comparison works for it as well.
        /// </summary>
        private string id24_Item;

        private string id240_Immersion;

        private string id241_LensNA;

        private string id242_NominalMagnification;

        private string id243_CalibratedMagnification;

        private string id244_WorkingDistance;

        private string id245_Iris;

        private string id246_Zoom;

        private string id247_AmplificationGain;

        private string id248_LaserMedium;

        private string id249_FrequencyMultiplication;

        private string id25_PlateScreenRef;

        private string id250_Tuneable;

        private string id251_Pulse;

        private string id252_PockelCell;

        private string id253_RepetitionRate;

        private string id254_Power;

        private string id255_LightEmittingDiode;

        private string id256_DisplayName;

        private string id257_FirstName;

        private string id258_MiddleName;

        private string id259_LastName;

        private string id26_Well;

        private string id260_Email;

        private string id261_Institution;

        private string id262_UserName;

        private string id263_ReagentIdentifier;

        private string id264_ProtocolIdentifier;

        private string id265_ProtocolDescription;

        private string id266_ReagentSetDescription;

        private string id267_ReagentSetIdentifier;

        private string id268_PlateRef;

        private string id269_EndTime;

        private string id27_WellSample;

        private string id270_StartTime;

        private string id271_MaximumFieldCount;

        private string id272_Timepoint;

        private string id273_Index;

        private string id274_Column;

        private string id275_Row;

        private string id276_ExternalDescription;

        private string id277_ExternalIdentifier;

        private string id278_Status;

        private string id279_ColumnNamingConvention;

        private string id28_ImageRef;

        private string id280_RowNamingConvention;

        private string id281_WellOriginX;

        private string id282_WellOriginY;

        private string id283_Rows;

        private string id284_Columns;

        private string id285_ScreenRef;

        /// <summary>
        /// StructuredAnnotations and the shorter Annotation in id7_Annotation are independent
        /// atoms. They never match the same input name.
        /// </summary>
        private string id286_StructuredAnnotations;

        private string id29_ReagentRef;

        private string id3_Project;

        private string id30_PlateAcquisition;

        private string id31_WellSampleRef;

        private string id32_Screen;

        private string id33_Reagent;

        private string id34_Experimenter;

        private string id35_Group;

        private string id36_Leader;

        private string id37_Contact;

        private string id38_Instrument;

        private string id39_Microscope;

        private string id4_ExperimenterRef;

        private string id40_MicroscopeType;

        private string id41_LightSource;

        private string id42_Arc;

        private string id43_ArcType;

        private string id44_Filament;

        private string id45_FilamentType;

        private string id46_Laser;

        private string id47_Pump;

        private string id48_LaserType;

        private string id49_LaserLaserMedium;

        private string id5_Reference;

        private string id50_LaserPulse;

        private string id51_Detector;

        private string id52_DetectorType;

        private string id53_Objective;

        private string id54_ObjectiveCorrection;

        private string id55_ObjectiveImmersion;

        private string id56_FilterSet;

        private string id57_DichroicRef;

        private string id58_Filter;

        private string id59_TransmittanceRange;

        private string id6_Item;

        private string id60_FilterType;

        private string id61_Dichroic;

        private string id62_OTF;

        private string id63_ObjectiveSettings;

        private string id64_ObjectiveSettingsMedium;

        private string id65_FilterSetRef;

        private string id66_BinaryFile;

        /// <summary>
        /// Holds the BinaryFile namespace URI from the same table as all the other atoms.
        /// </summary>
        private string id67_Item;

        private string id68_BinData;

        private string id69_BinDataCompression;

        private string id7_Annotation;

        private string id70_External;

        private string id71_ExternalCompression;

        private string id72_PixelType;

        private string id73_Image;

        private string id74_ExperimentRef;

        private string id75_DatasetRef;

        private string id76_InstrumentRef;

        private string id77_ImagingEnvironment;

        private string id78_StageLabel;

        private string id79_Pixels;

        private string id8_AnnotationRef;

        private string id80_Channel;

        private string id81_DetectorSettings;

        private string id82_DetectorSettingsBinning;

        private string id83_LightPath;

        private string id84_ChannelIlluminationType;

        private string id85_ChannelAcquisitionMode;

        private string id86_ChannelContrastMethod;

        private string id87_TiffData;

        private string id88_TiffDataUUID;

        private string id89_Plane;

        /// <summary>
        /// Holds the SA namespace URI. It is kept as an atom for the same reference-comparison
        /// reason as the other URIs.
        /// </summary>
        private string id9_Item;

        private string id90_PixelsDimensionOrder;

        private string id91_MicrobeamManipulationRef;

        private string id92_BooleanAnnotation;

        private string id93_CommentAnnotation;

        private string id94_DoubleAnnotation;

        private string id95_FileAnnotation;

        private string id96_ListAnnotation;

        private string id97_LongAnnotation;

        private string id98_TagAnnotation;

        private string id99_TermAnnotation;

        /// <summary>
        /// Overrides an abstract member of XmlSerializationReader. The empty body registers no read
        /// callbacks through AddReadCallback, so no type-name lookups are set up through that
        /// mechanism.
        /// </summary>
        protected override void InitCallbacks() {
        }

        /// <summary>
        /// Runs once per reader during the base class's set-up, before any reading. Each Add either
        /// inserts the text into Reader.NameTable or finds the copy already there, and returns the
        /// table's single instance. That instance is stored in the matching field. For example,
        /// when the input contains a Pixels element, the reader's local name is the same object as
        /// id79_Pixels, so a reference check succeeds. A "Pixels" string built elsewhere with equal
        /// characters but outside the table would fail that check.
        /// </summary>
        protected override void InitIDs() {
            // The order of these calls has no effect. Add returns the same instance for equal text
            // whichever call comes first, and entries already in the table are found rather than
            // duplicated. Lines can therefore be reordered or grouped freely, and running InitIDs
            // again on the same table stores identical objects.
            this.id29_ReagentRef = Reader.NameTable.Add(@"ReagentRef");
            this.id182_SHA1 = Reader.NameTable.Add(@"SHA1");
            this.id52_DetectorType = Reader.NameTable.Add(@"DetectorType");
            this.id35_Group = Reader.NameTable.Add(@"Group");
            this.id21_MicrobeamManipulationType = Reader.NameTable.Add(@"MicrobeamManipulationType");
            this.id172_TheZ = Reader.NameTable.Add(@"TheZ");
            this.id105_Shape = Reader.NameTable.Add(@"Shape");
            // A namespace URI goes into the table just like a local name. The reader's namespace
            // strings come from the same table, so they can be compared by reference too.
            this.id24_Item = Reader.NameTable.Add(@"http://www.openmicroscopy.org/Schemas/SPW/2010-06");
            this.id107_Line = Reader.NameTable.Add(@"Line");
            // Root element name of the document. Like the rest, it is atomized here before any
            // element is read.
            this.id1_OME = Reader.NameTable.Add(@"OME");
            this.id187_PositionZ = Reader.NameTable.Add(@"PositionZ");
            this.id68_BinData = Reader.NameTable.Add(@"BinData");
            this.id166_MarkerStart = Reader.NameTable.Add(@"MarkerStart");
            this.id175_Transform = Reader.NameTable.Add(@"Transform");
            this.id152_BigEndian = Reader.NameTable.Add(@"BigEndian");
            this.id112_Rectangle = Reader.NameTable.Add(@"Rectangle");
            this.id239_Correction = Reader.NameTable.Add(@"Correction");
            this.id22_ExperimentType = Reader.NameTable.Add(@"ExperimentType");
            this.id200_AcquisitionMode = Reader.NameTable.Add(@"AcquisitionMode");
            this.id106_Ellipse = Reader.NameTable.Add(@"Ellipse");
            this.id174_TheC = Reader.NameTable.Add(@"TheC");
            this.id242_NominalMagnification = Reader.NameTable.Add(@"NominalMagnification");
            this.id208_DimensionOrder = Reader.NameTable.Add(@"DimensionOrder");
            this.id64_ObjectiveSettingsMedium = Reader.NameTable.Add(@"ObjectiveSettingsMedium");
            this.id30_PlateAcquisition = Reader.NameTable.Add(@"PlateAcquisition");
            this.id223_Model = Reader.NameTable.Add(@"Model");
            this.id141_ImageProfile = Reader.NameTable.Add(@"ImageProfile");
            this.id51_Detector = Reader.NameTable.Add(@"Detector");
            this.id211_SizeY = Reader.NameTable.Add(@"SizeY");
            this.id212_SizeZ = Reader.NameTable.Add(@"SizeZ");
            this.id154_X1 = Reader.NameTable.Add(@"X1");
            this.id199_PinholeSize = Reader.NameTable.Add(@"PinholeSize");
            this.id17_MicrobeamManipulation = Reader.NameTable.Add(@"MicrobeamManipulation");
            this.id259_LastName = Reader.NameTable.Add(@"LastName");
            this.id238_FilterWheel = Reader.NameTable.Add(@"FilterWheel");
            this.id213_SizeC = Reader.NameTable.Add(@"SizeC");
            this.id227_Temperature = Reader.NameTable.Add(@"Temperature");
            this.id11_Settings = Reader.NameTable.Add(@"Settings");
            this.id15_ProjectRef = Reader.NameTable.Add(@"ProjectRef");
            this.id265_ProtocolDescription = Reader.NameTable.Add(@"ProtocolDescription");
            this.id134_Binning = Reader.NameTable.Add(@"Binning");
            this.id234_CutOut = Reader.NameTable.Add(@"CutOut");
            this.id178_FileName = Reader.NameTable.Add(@"FileName");
            // Second namespace URI. Each of these URI fields must hold the full text exactly,
            // because atomization matches whole strings.
            this.id19_Item = Reader.NameTable.Add(@"http://www.openmicroscopy.org/Schemas/ROI/2010-06");
            this.id264_ProtocolIdentifier = Reader.NameTable.Add(@"ProtocolIdentifier");
            this.id153_Length = Reader.NameTable.Add(@"Length");
            // Capitalized form. The lower-case origin is added separately further down, and both
            // atoms coexist in the table.
            this.id125_Origin = Reader.NameTable.Add(@"Origin");
            this.id232_OpticalAxisAveraged = Reader.NameTable.Add(@"OpticalAxisAveraged");
            this.id236_CutOutTolerance = Reader.NameTable.Add(@"CutOutTolerance");
            this.id173_TheT = Reader.NameTable.Add(@"TheT");
            this.id201_ContrastMethod = Reader.NameTable.Add(@"ContrastMethod");
            this.id57_DichroicRef = Reader.NameTable.Add(@"DichroicRef");
            this.id100_TimestampAnnotation = Reader.NameTable.Add(@"TimestampAnnotation");
            this.id85_ChannelAcquisitionMode = Reader.NameTable.Add(@"ChannelAcquisitionMode");
            this.id185_PositionX = Reader.NameTable.Add(@"PositionX");
            this.id146_Width = Reader.NameTable.Add(@"Width");
            this.id179_Size = Reader.NameTable.Add(@"Size");
            this.id221_ArrayOfChoice1 = Reader.NameTable.Add(@"ArrayOfChoice1");
            this.id243_CalibratedMagnification = Reader.NameTable.Add(@"CalibratedMagnification");
            this.id36_Leader = Reader.NameTable.Add(@"Leader");
            this.id144_Y = Reader.NameTable.Add(@"Y");
            this.id20_LightSourceSettings = Reader.NameTable.Add(@"LightSourceSettings");
            this.id195_ExcitationFilterRef = Reader.NameTable.Add(@"ExcitationFilterRef");
            this.id216_PhysicalSizeY = Reader.NameTable.Add(@"PhysicalSizeY");
            this.id215_PhysicalSizeX = Reader.NameTable.Add(@"PhysicalSizeX");
            this.id113_Text = Reader.NameTable.Add(@"Text");
            this.id266_ReagentSetDescription = Reader.NameTable.Add(@"ReagentSetDescription");
            this.id263_ReagentIdentifier = Reader.NameTable.Add(@"ReagentIdentifier");
            this.id76_InstrumentRef = Reader.NameTable.Add(@"InstrumentRef");
            this.id121_Item = Reader.NameTable.Add(@"http://www.openmicroscopy.org/Schemas/OMERO/2010-06");
            this.id98_TagAnnotation = Reader.NameTable.Add(@"TagAnnotation");
            this.id158_RadiusX = Reader.NameTable.Add(@"RadiusX");
            this.id196_EmissionFilterRef = Reader.NameTable.Add(@"EmissionFilterRef");
            this.id257_FirstName = Reader.NameTable.Add(@"FirstName");
            this.id80_Channel = Reader.NameTable.Add(@"Channel");
            this.id197_SamplesPerPixel = Reader.NameTable.Add(@"SamplesPerPixel");
            this.id148_Points = Reader.NameTable.Add(@"Points");
            this.id138_CorrectionCollar = Reader.NameTable.Add(@"CorrectionCollar");
            this.id225_LotNumber = Reader.NameTable.Add(@"LotNumber");
            this.id281_WellOriginX = Reader.NameTable.Add(@"WellOriginX");
            this.id25_PlateScreenRef = Reader.NameTable.Add(@"PlateScreenRef");
            this.id26_Well = Reader.NameTable.Add(@"Well");
            this.id248_LaserMedium = Reader.NameTable.Add(@"LaserMedium");
            this.id103_ROI = Reader.NameTable.Add(@"ROI");
            this.id95_FileAnnotation = Reader.NameTable.Add(@"FileAnnotation");
            this.id92_BooleanAnnotation = Reader.NameTable.Add(@"BooleanAnnotation");
            this.id62_OTF = Reader.NameTable.Add(@"OTF");
            this.id251_Pulse = Reader.NameTable.Add(@"Pulse");
            this.id230_CO2Percent = Reader.NameTable.Add(@"CO2Percent");
            this.id41_LightSource = Reader.NameTable.Add(@"LightSource");
            this.id7_Annotation = Reader.NameTable.Add(@"Annotation");
            this.id268_PlateRef = Reader.NameTable.Add(@"PlateRef");
            this.id191_FirstT = Reader.NameTable.Add(@"FirstT");
            this.id114_ShapeFillRule = Reader.NameTable.Add(@"ShapeFillRule");
            this.id118_ShapeFontStyle = Reader.NameTable.Add(@"ShapeFontStyle");
            this.id256_DisplayName = Reader.NameTable.Add(@"DisplayName");
            this.id130_Offset = Reader.NameTable.Add(@"Offset");
            this.id241_LensNA = Reader.NameTable.Add(@"LensNA");
            this.id219_MetadataOnly = Reader.NameTable.Add(@"MetadataOnly");
            this.id55_ObjectiveImmersion = Reader.NameTable.Add(@"ObjectiveImmersion");
            this.id128_OTFRef = Reader.NameTable.Add(@"OTFRef");
            this.id94_DoubleAnnotation = Reader.NameTable.Add(@"DoubleAnnotation");
            this.id133_ReadOutRate = Reader.NameTable.Add(@"ReadOutRate");
            this.id43_ArcType = Reader.NameTable.Add(@"ArcType");
            this.id269_EndTime = Reader.NameTable.Add(@"EndTime");
            this.id84_ChannelIlluminationType = Reader.NameTable.Add(@"ChannelIlluminationType");
            this.id149_Closed = Reader.NameTable.Add(@"Closed");
            this.id275_Row = Reader.NameTable.Add(@"Row");
            this.id12_FilterRef = Reader.NameTable.Add(@"FilterRef");
            this.id145_Value = Reader.NameTable.Add(@"Value");
            this.id285_ScreenRef = Reader.NameTable.Add(@"ScreenRef");
            this.id198_IlluminationType = Reader.NameTable.Add(@"IlluminationType");
            this.id255_LightEmittingDiode = Reader.NameTable.Add(@"LightEmittingDiode");
            this.id246_Zoom = Reader.NameTable.Add(@"Zoom");
            this.id89_Plane = Reader.NameTable.Add(@"Plane");
            this.id249_FrequencyMultiplication = Reader.NameTable.Add(@"FrequencyMultiplication");
            this.id240_Immersion = Reader.NameTable.Add(@"Immersion");
            this.id283_Rows = Reader.NameTable.Add(@"Rows");
            this.id74_ExperimentRef = Reader.NameTable.Add(@"ExperimentRef");
            this.id150_Definition = Reader.NameTable.Add(@"Definition");
            // Main namespace URI. If its text differed by even one character from the input's
            // namespace, the reader would return a different atom and no comparison against this
            // field would succeed.
            this.id2_Item = Reader.NameTable.Add(@"http://www.openmicroscopy.org/Schemas/OME/2010-06");
            this.id116_Marker = Reader.NameTable.Add(@"Marker");
            this.id110_Point = Reader.NameTable.Add(@"Point");
            this.id237_Transmittance = Reader.NameTable.Add(@"Transmittance");
            this.id231_AcquiredDate = Reader.NameTable.Add(@"AcquiredDate");
            this.id108_Mask = Reader.NameTable.Add(@"Mask");
            this.id132_Voltage = Reader.NameTable.Add(@"Voltage");
            this.id70_External = Reader.NameTable.Add(@"External");
            this.id46_Laser = Reader.NameTable.Add(@"Laser");
            this.id169_FontFamily = Reader.NameTable.Add(@"FontFamily");
            this.id206_PockelCellSetting = Reader.NameTable.Add(@"PockelCellSetting");
            this.id87_TiffData = Reader.NameTable.Add(@"TiffData");
            this.id139_Medium = Reader.NameTable.Add(@"Medium");
            this.id42_Arc = Reader.NameTable.Add(@"Arc");
            // Lower-case origin, kept apart from Origin above. Merging the two fields would make
            // one casing stop matching.
            this.id137_origin = Reader.NameTable.Add(@"origin");
            this.id167_MarkerEnd = Reader.NameTable.Add(@"MarkerEnd");
            this.id218_TimeIncrement = Reader.NameTable.Add(@"TimeIncrement");
            this.id258_MiddleName = Reader.NameTable.Add(@"MiddleName");
            this.id104_ROIUnion = Reader.NameTable.Add(@"ROIUnion");
            this.id14_Dataset = Reader.NameTable.Add(@"Dataset");
            this.id72_PixelType = Reader.NameTable.Add(@"PixelType");
            this.id276_ExternalDescription = Reader.NameTable.Add(@"ExternalDescription");
            this.id189_IFD = Reader.NameTable.Add(@"IFD");
            this.id205_NDFilter = Reader.NameTable.Add(@"NDFilter");
            this.id49_LaserLaserMedium = Reader.NameTable.Add(@"LaserLaserMedium");
            this.id159_RadiusY = Reader.NameTable.Add(@"RadiusY");
            this.id8_AnnotationRef = Reader.NameTable.Add(@"AnnotationRef");
            this.id96_ListAnnotation = Reader.NameTable.Add(@"ListAnnotation");
            this.id245_Iris = Reader.NameTable.Add(@"Iris");
            this.id171_FontStyle = Reader.NameTable.Add(@"FontStyle");
            this.id280_RowNamingConvention = Reader.NameTable.Add(@"RowNamingConvention");
            this.id193_PlaneCount = Reader.NameTable.Add(@"PlaneCount");
            this.id229_Humidity = Reader.NameTable.Add(@"Humidity");
            // Many elements carry this name, but a single atom covers them all, so one field is
            // enough.
            this.id129_ID = Reader.NameTable.Add(@"ID");
            this.id277_ExternalIdentifier = Reader.NameTable.Add(@"ExternalIdentifier");
            this.id161_FillRule = Reader.NameTable.Add(@"FillRule");
            this.id60_FilterType = Reader.NameTable.Add(@"FilterType");
            this.id71_ExternalCompression = Reader.NameTable.Add(@"ExternalCompression");
            this.id83_LightPath = Reader.NameTable.Add(@"LightPath");
            this.id274_Column = Reader.NameTable.Add(@"Column");
            this.id127_Description = Reader.NameTable.Add(@"Description");
            this.id202_ExcitationWavelength = Reader.NameTable.Add(@"ExcitationWavelength");
            this.id75_DatasetRef = Reader.NameTable.Add(@"DatasetRef");
            this.id271_MaximumFieldCount = Reader.NameTable.Add(@"MaximumFieldCount");
            this.id9_Item = Reader.NameTable.Add(@"http://www.openmicroscopy.org/Schemas/SA/2010-06");
            this.id164_StrokeDashArray = Reader.NameTable.Add(@"StrokeDashArray");
            this.id252_PockelCell = Reader.NameTable.Add(@"PockelCell");
            this.id168_Label = Reader.NameTable.Add(@"Label");
            this.id34_Experimenter = Reader.NameTable.Add(@"Experimenter");
            this.id59_TransmittanceRange = Reader.NameTable.Add(@"TransmittanceRange");
            this.id50_LaserPulse = Reader.NameTable.Add(@"LaserPulse");
            this.id180_MIMEType = Reader.NameTable.Add(@"MIMEType");
            this.id261_Institution = Reader.NameTable.Add(@"Institution");
            this.id254_Power = Reader.NameTable.Add(@"Power");
            this.id147_Height = Reader.NameTable.Add(@"Height");
            this.id194_UUID = Reader.NameTable.Add(@"UUID");
            this.id5_Reference = Reader.NameTable.Add(@"Reference");
            this.id177_Union = Reader.NameTable.Add(@"Union");
            this.id47_Pump = Reader.NameTable.Add(@"Pump");
            this.id6_Item = Reader.NameTable.Add(@"");
            this.id48_LaserType = Reader.NameTable.Add(@"LaserType");
            this.id117_ShapeFontFamily = Reader.NameTable.Add(@"ShapeFontFamily");
            this.id160_Fill = Reader.NameTable.Add(@"Fill");
            this.id278_Status = Reader.NameTable.Add(@"Status");
            this.id45_FilamentType = Reader.NameTable.Add(@"FilamentType");
            this.id151_Compression = Reader.NameTable.Add(@"Compression");
            this.id28_ImageRef = Reader.NameTable.Add(@"ImageRef");
            this.id78_StageLabel = Reader.NameTable.Add(@"StageLabel");
            this.id217_PhysicalSizeZ = Reader.NameTable.Add(@"PhysicalSizeZ");
            this.id207_Color = Reader.NameTable.Add(@"Color");
            this.id27_WellSample = Reader.NameTable.Add(@"WellSample");
            this.id56_FilterSet = Reader.NameTable.Add(@"FilterSet");
            this.id142_ChannelProfile = Reader.NameTable.Add(@"ChannelProfile");
            this.id37_Contact = Reader.NameTable.Add(@"Contact");
            this.id10_ManufacturerSpec = Reader.NameTable.Add(@"ManufacturerSpec");
            this.id247_AmplificationGain = Reader.NameTable.Add(@"AmplificationGain");
            this.id260_Email = Reader.NameTable.Add(@"Email");
            this.id253_RepetitionRate = Reader.NameTable.Add(@"RepetitionRate");
            this.id86_ChannelContrastMethod = Reader.NameTable.Add(@"ChannelContrastMethod");
            this.id4_ExperimenterRef = Reader.NameTable.Add(@"ExperimenterRef");
            this.id220_NamingConvention = Reader.NameTable.Add(@"NamingConvention");
            this.id184_ExposureTime = Reader.NameTable.Add(@"ExposureTime");
            this.id126_Name = Reader.NameTable.Add(@"Name");
            this.id244_WorkingDistance = Reader.NameTable.Add(@"WorkingDistance");
            this.id273_Index = Reader.NameTable.Add(@"Index");
            this.id279_ColumnNamingConvention = Reader.NameTable.Add(@"ColumnNamingConvention");
            this.id99_TermAnnotation = Reader.NameTable.Add(@"TermAnnotation");
            this.id140_RefractiveIndex = Reader.NameTable.Add(@"RefractiveIndex");
            this.id101_XMLAnnotation = Reader.NameTable.Add(@"XMLAnnotation");
            this.id54_ObjectiveCorrection = Reader.NameTable.Add(@"ObjectiveCorrection");
            this.id122_ProfileSetImageProfile = Reader.NameTable.Add(@"ProfileSetImageProfile");
            this.id65_FilterSetRef = Reader.NameTable.Add(@"FilterSetRef");
            this.id23_Plate = Reader.NameTable.Add(@"Plate");
            this.id69_BinDataCompression = Reader.NameTable.Add(@"BinDataCompression");
            this.id165_LineCap = Reader.NameTable.Add(@"LineCap");
            this.id40_MicroscopeType = Reader.NameTable.Add(@"MicroscopeType");
            this.id79_Pixels = Reader.NameTable.Add(@"Pixels");
            this.id209_Type = Reader.NameTable.Add(@"Type");
            this.id228_AirPressure = Reader.NameTable.Add(@"AirPressure");
            this.id81_DetectorSettings = Reader.NameTable.Add(@"DetectorSettings");
            this.id90_PixelsDimensionOrder = Reader.NameTable.Add(@"PixelsDimensionOrder");
            this.id155_Y1 = Reader.NameTable.Add(@"Y1");
            this.id262_UserName = Reader.NameTable.Add(@"UserName");
            this.id77_ImagingEnvironment = Reader.NameTable.Add(@"ImagingEnvironment");
            this.id188_HashSHA1 = Reader.NameTable.Add(@"HashSHA1");
            this.id66_BinaryFile = Reader.NameTable.Add(@"BinaryFile");
            this.id267_ReagentSetIdentifier = Reader.NameTable.Add(@"ReagentSetIdentifier");
            this.id222_Manufacturer = Reader.NameTable.Add(@"Manufacturer");
            this.id136_Wavelength = Reader.NameTable.Add(@"Wavelength");
            this.id13_GroupRef = Reader.NameTable.Add(@"GroupRef");
            this.id61_Dichroic = Reader.NameTable.Add(@"Dichroic");
            this.id16_Experiment = Reader.NameTable.Add(@"Experiment");
            // Lower-case href. An input name with any other casing yields a different atom and
            // does not match this field.
            this.id181_href = Reader.NameTable.Add(@"href");
            this.id38_Instrument = Reader.NameTable.Add(@"Instrument");
            this.id67_Item = Reader.NameTable.Add(@"http://www.openmicroscopy.org/Schemas/BinaryFile/2010-06");
            this.id143_X = Reader.NameTable.Add(@"X");
            this.id3_Project = Reader.NameTable.Add(@"Project");
            this.id157_Y2 = Reader.NameTable.Add(@"Y2");
            this.id224_SerialNumber = Reader.NameTable.Add(@"SerialNumber");
            this.id91_MicrobeamManipulationRef = Reader.NameTable.Add(@"MicrobeamManipulationRef");
            this.id82_DetectorSettingsBinning = Reader.NameTable.Add(@"DetectorSettingsBinning");
            this.id102_XMLAnnotationValue = Reader.NameTable.Add(@"XMLAnnotationValue");
            this.id176_Namespace = Reader.NameTable.Add(@"Namespace");
            this.id119_ChannelRef = Reader.NameTable.Add(@"ChannelRef");
            this.id204_Fluor = Reader.NameTable.Add(@"Fluor");
            this.id284_Columns = Reader.NameTable.Add(@"Columns");
            this.id250_Tuneable = Reader.NameTable.Add(@"Tuneable");
            this.id18_ROIRef = Reader.NameTable.Add(@"ROIRef");
            this.id109_Path = Reader.NameTable.Add(@"Path");
            this.id53_Objective = Reader.NameTable.Add(@"Objective");
            this.id192_FirstC = Reader.NameTable.Add(@"FirstC");
            this.id186_PositionY = Reader.NameTable.Add(@"PositionY");
            this.id272_Timepoint = Reader.NameTable.Add(@"Timepoint");
            this.id162_Stroke = Reader.NameTable.Add(@"Stroke");
            this.id235_CutInTolerance = Reader.NameTable.Add(@"CutInTolerance");
            this.id88_TiffDataUUID = Reader.NameTable.Add(@"TiffDataUUID");
            this.id233_CutIn = Reader.NameTable.Add(@"CutIn");
            this.id214_SizeT = Reader.NameTable.Add(@"SizeT");
            this.id33_Reagent = Reader.NameTable.Add(@"Reagent");
            this.id226_Z = Reader.NameTable.Add(@"Z");
            this.id282_WellOriginY = Reader.NameTable.Add(@"WellOriginY");
            this.id156_X2 = Reader.NameTable.Add(@"X2");
            this.id123_ProfileSource = Reader.NameTable.Add(@"ProfileSource");
            this.id124_ProfileSetChannelProfile = Reader.NameTable.Add(@"ProfileSetChannelProfile");
            this.id203_EmissionWavelength = Reader.NameTable.Add(@"EmissionWavelength");
            this.id190_FirstZ = Reader.NameTable.Add(@"FirstZ");
            this.id170_FontSize = Reader.NameTable.Add(@"FontSize");
            this.id31_WellSampleRef = Reader.NameTable.Add(@"WellSampleRef");
            this.id63_ObjectiveSettings = Reader.NameTable.Add(@"ObjectiveSettings");
            this.id210_SizeX = Reader.NameTable.Add(@"SizeX");
            this.id97_LongAnnotation = Reader.NameTable.Add(@"LongAnnotation");
            this.id44_Filament = Reader.NameTable.Add(@"Filament");
            this.id32_Screen = Reader.NameTable.Add(@"Screen");
            this.id111_Polyline = Reader.NameTable.Add(@"Polyline");
            this.id163_StrokeWidth = Reader.NameTable.Add(@"StrokeWidth");
            // Added as a separate atom from Annotation above. Longer names never match shorter
            // ones through the table.
            this.id286_StructuredAnnotations = Reader.NameTable.Add(@"StructuredAnnotations");
            this.id135_Attenuation = Reader.NameTable.Add(@"Attenuation");
            this.id115_ShapeLineCap = Reader.NameTable.Add(@"ShapeLineCap");
            this.id58_Filter = Reader.NameTable.Add(@"Filter");
            this.id270_StartTime = Reader.NameTable.Add(@"StartTime");
            this.id183_DeltaT = Reader.NameTable.Add(@"DeltaT");
            this.id73_Image = Reader.NameTable.Add(@"Image");
            this.id39_Microscope = Reader.NameTable.Add(@"Microscope");
            this.id120_ProfileSet = Reader.NameTable.Add(@"ProfileSet");
            this.id93_CommentAnnotation = Reader.NameTable.Add(@"CommentAnnotation");
            // Adding a schema name takes a new field plus one Add line here. A field left without
            // an Add stays null and never matches any input name.
            this.id131_Gain = Reader.NameTable.Add(@"Gain");
        }
    }
}
