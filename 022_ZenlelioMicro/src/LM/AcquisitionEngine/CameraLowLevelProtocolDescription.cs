/*
 * Reads camera trigger descriptions from an XML file, links each to a template file, and uses them
 * in two ways: to decide whether a planned acquisition parameter sequence suits hardware-triggered
 * acquisition, and to build protocol XML from a named template. Initialize stores the file name
 * and loads every child element into a TriggerDescriptionWithHardware, logging and skipping bad
 * elements. It then initializes each description against the templates folder and trigger port
 * group. Callers pick descriptions by type through the Fast, Compromise and Fallback lists, then
 * call Validate with the parameter entries and GetTemplate, which fills the condition and value
 * lists passed to the template provider. ParameterValidator splits the entries into periodic and
 * static parts for Validate, and ResetCameraTriggerPorts puts the camera trigger-in line back to
 * the level its edge starts from.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Zenlelio.Micro.Components.RTServer;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Hardware;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.LM.AcquisitionEngine
{
    public class CameraLowLevelProtocolDescription : LastErrorSupport, IXPersistable
    {
        #region private members

        private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(CameraLowLevelProtocolDescription));

        /// <summary>
        /// Filled by LoadFromXml. Entries are appended and never removed here, so loading twice on
        /// the same instance adds a second copy of each description, and the type lists below see
        /// every description in the order it was added.
        /// </summary>
        private readonly List<TriggerDescriptionWithHardware> triggerDescriptionsList = new List<TriggerDescriptionWithHardware>();
        /// <summary>
        /// Kept so LoadFromXml can hand it to each description it creates, which uses it in its
        /// messages; Initialize must set it before loading.
        /// </summary>
        private string fileName = string.Empty;

        #endregion private members

        #region public properties

        public TriggerDescriptionWithHardware HardwareTriggered
        {
            get { throw new NotSupportedException(); }
        }

        public TriggerDescriptionWithHardware SoftwareTriggered
        {
            get { throw new NotSupportedException(); }
        }

        /// <summary>
        /// FindAll builds a new list on every call, so changing the returned list does not touch
        /// triggerDescriptionsList, while the description objects inside are shared.
        /// </summary>
        public List<TriggerDescriptionWithHardware> FastDescriptionList
        {
            get { return triggerDescriptionsList.FindAll(description => description.TypeOfDescription == TriggerDescriptionWithHardware.DescriptionType.Fast); }
        }

        public List<TriggerDescriptionWithHardware> CompromiseDescriptionList
        {
            get { return triggerDescriptionsList.FindAll(description => description.TypeOfDescription == TriggerDescriptionWithHardware.DescriptionType.Compromise); }
        }

        public List<TriggerDescriptionWithHardware> FallbackDescriptionList
        {
            get { return triggerDescriptionsList.FindAll(description => description.TypeOfDescription == TriggerDescriptionWithHardware.DescriptionType.Fallback); }
        }

        #endregion public properties

        #region public methods

        /// <summary>
        /// Returns true only when loading succeeds and every loaded description finds its template;
        /// a file with no child elements returns true with an empty list. The loop carries on after
        /// a failure so every description is initialized, and LastError ends up holding the message
        /// of the last one that failed. Any exception that escapes loading or initialization is
        /// caught, logged, stored in LastError and turned into false.
        /// </summary>
        public bool Initialize(string descriptionFile, string templatesFolder, string triggerPortGroup)
        {
            bool result = true;
            // Set before loading because LoadFromXml passes this name to each new description.
            this.fileName = descriptionFile;
            // Cleared first so a LastError read after this call never comes from an earlier call.
            ResetLastError();

            try
            {
                ((IXPersistable)this).LoadFromXmlFile(fileName);
                
                // Each description builds its TemplateProvider from templatesFolder plus its own
                // TemplateFilename. A failure only makes the result false; the description stays
                // in the list and keeps its failure text for Validate.
                foreach (TriggerDescriptionWithHardware description in triggerDescriptionsList)
                {
                    if (!description.Initialize(templatesFolder, triggerPortGroup))
                    {
                        this.LastError = description.LastError;
                        result = false;
                    }
                }
            }
            catch (Exception ex)
            {
                this.LastError = ex.Message;
                log.Error(this.LastError);
                return false;
            }

            return result;
        }

        #endregion public methods

        #region IXPersistable implementation

        void IXPersistable.LoadFromXml(IXStorage st)
        {
            // The name of each child element later becomes that description's RootElementName.
            IXStorage[] triggerDescriptions = st.GetElements(null); // Get all entries inside the XML root element

            foreach (IXStorage element in triggerDescriptions)
            {
                // A fresh object per element, so one element's settings never leak into the next
                // description.
                TriggerDescriptionWithHardware triggerDescription = new TriggerDescriptionWithHardware(fileName);

                // A failing element is logged and skipped, so the other descriptions still load.
                // This covers the TypeLoadException thrown for a missing TemplateName or
                // DescriptionType and the ArgumentException from Dictionary.Add on a repeated
                // Parameter name. Only descriptions that load completely are added.
                try
                {
                    triggerDescription.LoadFromXml(element);

                    triggerDescriptionsList.Add(triggerDescription);
                }
                catch (Exception e)
                {
                    log.Error(
                        "Exception occurred while loading '" + element.Name + "' from camera description file '" + fileName + "'. Exception: " + e.Message);
                }
            }
        }

        void IXPersistable.SaveToXml(IXStorage st)
        {
            throw new System.NotImplementedException();
        }

        #endregion IXPersistable implementation

        #region private classes

        /// <summary>
        /// Base for a trigger description. It holds the template provider, the required parameter
        /// values and the period and exposure limits read from XML, checks them in Validate, and
        /// leaves building the protocol XML to GetTemplate in the subclass.
        /// </summary>
        public abstract class TriggerDescription : LastErrorSupport, IXPersistable
        {
            #region private members

            private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(TriggerDescription));

            /// <summary>
            /// Stays "Unknown" until the subclass loader sets it from the element name; it appears
            /// only in messages.
            /// </summary>
            private string rootElementName = "Unknown";
            private string fileName = string.Empty;
            /// <summary>
            /// Holds the message from the last failed Initialize, so Validate can return it while
            /// Templates is null.
            /// </summary>
            private string initializationError = string.Empty;

            #endregion private members

            #region public methods

            public abstract bool GetTemplate(List<Tuple<string, string>> providedValues, List<string> templateConditions,
                out string xmlResult, LowLevelProtocolComponentInformation information);

            #endregion public methods

            #region constructor

            /// <summary>
            /// These are the defaults used when the XML omits an element. MaxExposureTime -1 turns
            /// off the exposure check in Validate, which runs only for values above 0. MinPeriod 1
            /// demands at least one periodic entry. MaxPeriod -1 removes the upper limit, because
            /// that check runs only when MaxPeriod is 0 or more.
            /// </summary>
            public TriggerDescription(string fileName)
            {
                this.OverrideParameters = new Dictionary<string, string>();
                this.RequiredParameterValues = new Dictionary<string, string>();
                this.MaxExposureTime = -1;
                this.MinPeriod = 1;
                this.MaxPeriod = -1;
                this.TemplateFilename = string.Empty;
                this.TemplateName = string.Empty;
                this.fileName = fileName;
            }

            #endregion constructor

            #region public properties

            public string FileName
            {
                get { return fileName; }
            }

            public string InitializationError
            {
                get { return initializationError; }
                protected set { initializationError = value; }
            }

            public string RootElementName
            {
                get { return rootElementName; }
                protected set { rootElementName = value; }
            }

            public Dictionary<string, string> OverrideParameters
            {
                get;
                private set;
            }

            /// <summary>
            /// Each parameter named here must carry this value, ignoring case, wherever it appears
            /// in the entries, or Validate fails.
            /// </summary>
            public Dictionary<string, string> RequiredParameterValues
            {
                get;
                private set;
            }

            public double MaxExposureTime
            {
                get;
                protected set;
            }

            public int MinPeriod
            {
                get;
                protected set;
            }

            public int MaxPeriod
            {
                get;
                protected set;
            }

            public string TemplateFilename
            {
                get;
                protected set;
            }

            public string TemplateName
            {
                get;
                protected set;
            }

            /// <summary>
            /// Null until Initialize creates it, and set back to null when the template file fails
            /// to initialize; Validate treats null as not initialized.
            /// </summary>
            public TemplateProvider Templates
            {
                get;
                protected set;
            }
            #endregion public properties

            #region public methods

            /// <summary>
            /// Builds the TemplateProvider from templatesFolder and TemplateFilename and checks
            /// that the file holds a template named TemplateName. For example, folder "Templates"
            /// and file "Cam.xml" give "Templates\Cam.xml". On any failure the message goes to both
            /// LastError and InitializationError. triggerPortGroup is not used here; the subclass
            /// stores it.
            /// </summary>
            public virtual bool Initialize(string templatesFolder, string triggerPortGroup)
            {
                ResetLastError();

                try
                {
                    Templates = new TemplateProvider(Path.Combine(templatesFolder, TemplateFilename));

                    string result;
                    if (Templates.Initialize(out result))
                    {
                        List<string> templateNames = Templates.TemplateNames;
                        // List.Contains compares strings by ordinal, case-sensitive equality, so a
                        // template name that differs only in case counts as missing.
                        if (!templateNames.Contains(TemplateName))
                        {
                            this.LastError =
                                string.Format(
                                    "Error in file '{0}'. Template file '{1}' does not contain a template '{2}'.",
                                    Path.GetFileName(fileName), Path.GetFileName(TemplateFilename), TemplateName);
                            this.InitializationError = this.LastError;
                            log.Error("Initialize(): " + this.LastError);
                            return false;
                        }
                    }
                    else
                    {
                        this.LastError = result;
                        this.InitializationError = this.LastError;
                        log.Error("Initialize(): " + this.LastError);
                        // Dropping the provider makes the final Templates != null check return
                        // false, and makes Validate report InitializationError.
                        Templates = null;
                    }
                }
                catch (Exception e)
                {
                    this.LastError = e.Message;
                    this.InitializationError = this.LastError;
                    log.Error("Initialize(): " + this.LastError);
                    return false;
                }
                return Templates != null;
            }

            /// <summary>
            /// Fails first when Initialize left no templates, returning the stored initialization
            /// message. Then every value found for each required parameter must equal the required
            /// value, ignoring case. Parameters absent from the entries, and a null entry list,
            /// pass this check. Example: required Binning=1x1 with found values "1X1" and "2x2"
            /// fails on "2x2".
            /// </summary>
            public virtual bool Validate(LowLevelProtocolParameterEntryList parameterEntries, out string result)
            {
                log.Debug(ToString() + "Validate()");
                
                if (Templates == null)
                {
                    result = InitializationError;
                    return false;
                }

                // check optional required parameter values
                if (parameterEntries != null)
                {
                    foreach (KeyValuePair<string, string> kvp in RequiredParameterValues)
                    {
                        List<string> values;

                        if (parameterEntries.GetParameterValues(kvp.Key, out values))
                        {
                            foreach (string value in values)
                            {
                                if (string.Compare(kvp.Value, value, true) != 0)
                                {
                                    result = string.Format("Parameter \"{0}\" must have value \"{1}\" but it has value \"{2}\".",
                                        kvp.Key, kvp.Value, value);
                                    
                                    log.Warn("Validate(): " + result);
                                    return false;
                                }
                            }
                        }
                    }
                }

                // Assigned on success too, because an out parameter must be set on every path that
                // returns.
                result = "Full success";
                return true;
            }

            #endregion public methods

            #region IXPersistable implementation

            /// <summary>
            /// Delegates to the virtual LoadFromXmlCore so the subclass can read its own elements
            /// after the shared ones.
            /// </summary>
            public void LoadFromXml(IXStorage st)
            {
                LoadFromXmlCore(st);
            }

            public void SaveToXml(IXStorage st)
            {
                throw new System.NotImplementedException();
            }

            #endregion IXPersistable implementation

            #region protected methods

            /// <summary>
            /// Reads the shared settings from one description element. Most elements are optional:
            /// when missing they keep their current value and only an Info line is logged. A
            /// missing TemplateName throws and ends the load of that description. Both dictionaries
            /// are cleared first, so reloading replaces entries instead of merging them.
            /// </summary>
            public virtual void LoadFromXmlCore(IXStorage st)
            {
                IXStorage element = null;

                OverrideParameters.Clear();
                element = st.GetElement("OverrideParameters");
                if (element != null)
                {
                    foreach (var child in element.GetElements("Parameter"))
                    {
                        // An empty default is passed for a missing Name or Value attribute, and
                        // Dictionary.Add throws when a Name repeats within the element.
                        OverrideParameters.Add(child.GetAttributeValue("Name", string.Empty), child.GetAttributeValue("Value", string.Empty));
                    }
                }
                else
                {
                    log.Info("Missing 'OverrideParameters' in element '" + this.RootElementName + "' in description file '" + fileName + "'.");
                }

                RequiredParameterValues.Clear();
                element = st.GetElement("RequiredParameterValues");
                if (element != null)
                {
                    foreach (var child in element.GetElements("Parameter"))
                    {
                        RequiredParameterValues.Add(child.GetAttributeValue("Name", string.Empty), child.GetAttributeValue("Value", string.Empty));
                    }
                }
                else
                {
                    log.Info("Missing 'RequiredParameterValues' in element '" + this.RootElementName + "' in description file '" + fileName + "'.");
                }

                element = st.GetElement("MaxExposureTime");
                if (element != null)
                {
                    // 0.0 is passed as the fallback value. Any limit of 0 or below leaves the
                    // exposure check off in Validate.
                    this.MaxExposureTime = PropertyConverter.GetDoubleFromInvariantString(element.Value, 0.0);
                }
                else
                {
                    log.Info("Missing 'MaxExposureTime' in element '" + this.RootElementName + "' in description file '" + fileName + "'.");
                }

                element = st.GetElement("MinPeriod");
                if (element != null)
                {
                    // With 0 as the fallback, a MinPeriod of 0 lets Validate accept an entry list
                    // with no periodic entries.
                    this.MinPeriod = PropertyConverter.GetInt32FromString(element.Value, 0);
                }
                else
                {
                    log.Info("Missing 'MinPeriod' in element '" + this.RootElementName + "' in description file '" + fileName + "'.");
                }

                element = st.GetElement("MaxPeriod");
                if (element != null)
                {
                    // A value of 0 allows no periodic entries at all, because the upper check runs
                    // for any MaxPeriod of 0 or more; only a negative value removes the limit.
                    this.MaxPeriod = PropertyConverter.GetInt32FromString(element.Value, 0);
                }
                else
                {
                    log.Info("Missing 'MaxPeriod' in element '" + this.RootElementName + "' in description file '" + fileName + "'.");
                }

                element = st.GetElement("TemplateFilename");
                if (element != null)
                {
                    // Trimmed so whitespace around the name in the XML text does not end up in the
                    // path built by Initialize.
                    TemplateFilename = element.Value.Trim();
                }
                else
                {
                    log.Info("Missing 'TemplateFilename' in element '" + this.RootElementName + "' in description file '" + fileName + "'.");
                }

                element = st.GetElement("TemplateName");
                if (element != null)
                {
                    this.TemplateName = element.Value.Trim();
                }
                else
                {
                    log.Error("Missing 'TemplateName' in element '" + this.RootElementName + "' in description file '" + fileName + "'.");
                    string errorMessage = "Missing entry 'TemplateName' in CameraLowLevelProtocolDescription '" +
                                          "" + "' stored in element '" + this.RootElementName +
                                          "' in description file '" + this.FileName + "'.";
                    // This throw makes TemplateName the one required element here. LoadFromXml
                    // catches it and drops the whole description.
                    throw new System.TypeLoadException(errorMessage);
                }
            }
            #endregion protected methods
        }

        /// <summary>
        /// Trigger description with camera port wiring. It turns its signal settings into template
        /// conditions and port values, checks that a parameter sequence fits its periodic/static
        /// split and limits, and drives the camera trigger-in port.
        /// </summary>
        public class TriggerDescriptionWithHardware : TriggerDescription
        {
            #region private members
            /// <summary>
            /// Used by the constructor, and passed as the fallback when reading
            /// TriggerReadySignalTimeout.
            /// </summary>
            private const int TriggerReadySignalInitialTimeoutDefault = 2000; 
            
            private static readonly ILog2 log =
                Log4NetWrapper.GetLogger(typeof(TriggerDescriptionWithHardware));

            /// <summary>
            /// Template key prefix for each camera port. GetTemplate adds the port's hardware key
            /// under this name, and AddTriggerSignalValues appends ".On" and ".Off" to it. Both
            /// port loops walk this map, so a new CameraPortType needs an entry here before it is
            /// checked or wired.
            /// </summary>
            private Dictionary<CameraPortType, string> templatePortTypeKeys = new Dictionary<TriggerDescriptionWithHardware.CameraPortType, string>()
            {
              { TriggerDescriptionWithHardware.CameraPortType.CameraTriggerIn, "Camera.TriggerIn" },
              { TriggerDescriptionWithHardware.CameraPortType.CameraTriggerOut1, "Camera.TriggerOut1" },
              { TriggerDescriptionWithHardware.CameraPortType.CameraTriggerOut2, "Camera.TriggerOut2" }
            };
            
            #endregion private members

            #region public types

            /// <summary>
            /// Chooses which list a description appears in and which ExperimentTriggerMode it
            /// supports; it is read from the required DescriptionType element.
            /// </summary>
            public enum DescriptionType
            {
                Fast,
                Compromise,
                Fallback
            }

            /// <summary>
            /// NotSupported means the signal is absent and SoftwareTrigger means it is handled
            /// without a port. Only the two edge values occupy a hardware port, as IsHardwareSignal
            /// and IsTriggerPortUsed show.
            /// </summary>
            public enum SignalType
            {
                NotSupported,
                SoftwareTrigger,
                RisingEdge,
                FallingEdge
            }

            /// <summary>
            /// The three camera lines a description may use. templatePortTypeKeys gives each its
            /// template key and GetTriggerPortKey its hardware port name.
            /// </summary>
            public enum CameraPortType
            {
                CameraTriggerIn,
                CameraTriggerOut1,
                CameraTriggerOut2
            }

            public enum ImageDeliveredEventType
            {
                NotSupported,
                ImageDeliveredEvent,
                ImageStoredEvent
            }

            #endregion public types

            #region constructor

            public TriggerDescriptionWithHardware(string fileName) : base(fileName)
            {
                TriggerInSignalType = SignalType.NotSupported;
                TriggerInHoldTime = 0.0;
                ExposureSignal = SignalType.NotSupported;
                TriggerReadySignal = SignalType.NotSupported;
                TriggerReadySignalInitialTimeout = TriggerReadySignalInitialTimeoutDefault;
                WaitImageCaptureEvent = ImageDeliveredEventType.NotSupported;
                TransferSignal = SignalType.NotSupported;
                TransferSignalGapAfter = 0.0;
                TransferSignalGapBefore = 0.0;
                PeriodicParameterNames = new List<string>();
                StaticParameterNames = new List<string>();
                IgnoreParameterNames = new List<string>();
            }

            #endregion constructor

            #region public properties

            public DescriptionType TypeOfDescription
            {
                get;
                private set;
            }

            public string DescriptionName
            {
                get;
                private set;
            }

            public List<string> PeriodicParameterNames
            {
                get;
                private set;
            }

            public List<string> StaticParameterNames
            {
                get;
                private set;
            }

            public List<string> IgnoreParameterNames
            {
                get;
                private set;
            }

            /// <summary>
            /// Set by Initialize only after the templates load; GetTriggerPortKey accepts only the
            /// two group names it switches on.
            /// </summary>
            public string TriggerPortGroup
            {
                get;
                set;
            }

            public bool IsTriggerPortGroupConfigured
            {
                // Case-sensitive comparison with "none". Any other value, including null before
                // Initialize has stored a group, counts as configured, and GetTriggerPortKey then
                // fails on it.
                get { return !(string.Compare(this.TriggerPortGroup, "none") == 0); }
            }

            public SignalType TriggerInSignalType
            {
                get;
                private set;
            }

            public double TriggerInHoldTime
            {
                get;
                private set;
            }

            public SignalType ExposureSignal
            {
                get;
                private set;
            }

            public SignalType TransferSignal
            {
                get;
                private set;
            }

            public double TransferSignalGapBefore
            {
                get;
                private set;
            }

            public double TransferSignalGapAfter
            {
                get;
                private set;
            }

            public SignalType TriggerReadySignal
            {
                get;
                private set;
            }

            public int TriggerReadySignalInitialTimeout
            {
                get;
                private set;
            }

            public ImageDeliveredEventType WaitImageCaptureEvent
            {
                get;
                private set;
            }

            #endregion public properties

            #region static methods

            public static bool IsHardwareSignal(SignalType signalType)
            {
                return (signalType == SignalType.FallingEdge || signalType == SignalType.RisingEdge);
            }

            #endregion

            #region public methods

            /// <summary>
            /// Fast descriptions serve hardware sieving and Compromise descriptions serve software
            /// sieving. Fallback descriptions, and every other mode, return false.
            /// </summary>
            public bool IsExperimentTriggerModeSupported(ExperimentTriggerMode experimentTriggerMode)
            {
                switch (experimentTriggerMode)
                {
                    case ExperimentTriggerMode.AcquisitionHardwareSieve:
                        return (this.TypeOfDescription == TriggerDescriptionWithHardware.DescriptionType.Fast);

                    case ExperimentTriggerMode.AcquisitionSoftwareSieve:
                        return (this.TypeOfDescription == TriggerDescriptionWithHardware.DescriptionType.Compromise);

                    default:
                        return false;
                }
            }

            /// <summary>
            /// Stores the port group only after the base has loaded the templates, so a description
            /// that failed keeps its previous TriggerPortGroup.
            /// </summary>
            public override bool Initialize(string templatesFolder, string triggerPortGroup)
            {
                if (!base.Initialize(templatesFolder, triggerPortGroup))
                {
                    return false;
                }
                
                this.TriggerPortGroup = triggerPortGroup;
                return true;
            }

            /// <summary>
            /// Turns this into a description with no hardware signals that uses the "Fallback"
            /// template of "CameraGenericTemplate". Templates is not rebuilt here, so Initialize
            /// must run afterwards to load and check the new template file.
            /// RequiredParameterValues, the period limits and MaxExposureTime keep their current
            /// values.
            /// </summary>
            public virtual bool SetToDefaultFallback()
            {
                TypeOfDescription = DescriptionType.Fallback;
                DescriptionName = "Default Fallback";
                ExposureSignal = SignalType.NotSupported;
                TransferSignal = SignalType.NotSupported;
                TriggerInSignalType = SignalType.NotSupported;
                TriggerReadySignal = SignalType.NotSupported;
                WaitImageCaptureEvent = ImageDeliveredEventType.NotSupported;
                OverrideParameters.Clear();
                PeriodicParameterNames.Clear();
                StaticParameterNames.Clear();
                IgnoreParameterNames.Clear();

                TemplateFilename = "CameraGenericTemplate";
                TemplateName = "Fallback";

                return true;
            }

            /// <summary>
            /// Turns the signal settings into template condition names and port values, appends
            /// both to the caller's lists, then asks the template provider to expand TemplateName
            /// into xmlResult. Returns false, with xmlResult empty, for a software exposure or
            /// transfer signal or an unresolved port key. When trigger-in is not a hardware edge,
            /// the call also changes ExposureSignal, TransferSignal and TriggerReadySignal on this
            /// object, and later IsTriggerPortUsed and Validate calls see the changed values.
            /// </summary>
            public override bool GetTemplate(List<Tuple<string, string>> providedValues, List<string> templateConditions,
                out string xmlResult, LowLevelProtocolComponentInformation information)
            {
                double exposureTime = 0;

                this.ResetLastError();

                xmlResult = string.Empty;
                // Only the first ExposureTime value counts. Without one, exposureTime stays 0,
                // which later selects NotUsingExposureSignalStart.
                foreach (Tuple<string, string> value in providedValues)
                {
                    if (value.Item1 == "ExposureTime")
                    {
                        exposureTime = PropertyConverter.GetDoubleFromInvariantString(value.Item2, 0.0);
                        break;
                    }
                }

                // NotSupported is handled exactly like SoftwareTrigger. With a software
                // trigger-in, hardware-edge outputs are switched off, and TriggerReadySignal drops
                // to SoftwareTrigger, so afterwards IsTriggerPortUsed returns false for every
                // port.
                switch (this.TriggerInSignalType)
                {
                    case SignalType.NotSupported:
                        log.Warn("Using 'SoftwareTrigger' instead of 'NotSuppored' for TriggerInSignalType!");
                        goto case SignalType.SoftwareTrigger;

                    case SignalType.SoftwareTrigger:
                        templateConditions.Add("UsingTriggerInCallback");

                        if (IsHardwareSignal(ExposureSignal))
                        {
                            log.Warn("\"TriggerInSignalType\" is \"" + TriggerInSignalType + "\" => Reset \"ExposureSignal\" from \"" + ExposureSignal + "\" to \"" + SignalType.NotSupported + "\"!");
                            ExposureSignal = SignalType.NotSupported;
                        }

                        if (IsHardwareSignal(TransferSignal))
                        {
                            log.Warn("\"TriggerInSignalType\" is \"" + TriggerInSignalType + "\" Reset \"TransferSignal\" from \"" + TransferSignal + "\" to \"" +
                                SignalType.NotSupported + "\"!");
                            TransferSignal = SignalType.NotSupported;
                        }

                        if (IsHardwareSignal(TriggerReadySignal))
                        {
                            log.Warn("\"TriggerInSignalType\" is \"" + TriggerInSignalType + "\" Reset TriggerReadySignal from \"" + TriggerReadySignal + "\" to \"" +
                                SignalType.SoftwareTrigger + "\"!");
                            TriggerReadySignal = SignalType.SoftwareTrigger;
                        }
                        break;

                    // RisingEdge or FallingEdge drives the camera trigger-in port. For example,
                    // RisingEdge adds ("Camera.TriggerIn.On", "true") and ("Camera.TriggerIn.Off",
                    // "false").
                    default:
                        templateConditions.Add("UsingTriggerInPort");
                        AddTriggerSignalValues(TriggerInSignalType, CameraPortType.CameraTriggerIn, ref providedValues);
                        break;
                }

                switch (ExposureSignal)
                {
                    case SignalType.NotSupported:
                        templateConditions.Add("NotUsingExposureSignalStart");
                        templateConditions.Add("NotUsingExposureSignalEnd");
                        break;

                    case SignalType.SoftwareTrigger:
                        log.Error("this.ExposureSignal == SignalType.SoftwareTrigger currently not supported.");
                        return false;

                    default:
                        // The exposure start is signalled only for an exposure of 10.0 or more;
                        // the end signal is used either way. Example: ExposureTime "25" adds
                        // UseExposureSignalStart, while "5" or a missing value adds
                        // NotUsingExposureSignalStart.
                        if (exposureTime >= 10.0)
                        {
                            templateConditions.Add("UseExposureSignalStart");
                        }
                        else
                        {
                            templateConditions.Add("NotUsingExposureSignalStart");
                        }
                        templateConditions.Add("UseExposureSignalEnd");
                        AddTriggerSignalValues(ExposureSignal, CameraPortType.CameraTriggerOut1, ref providedValues);
                        break;
                }

                // Camera port TriggerOut2 is shared. A hardware TransferSignal takes it, and this
                // switch then ignores TriggerReadySignal. Only without a transfer signal does
                // TriggerReadySignal choose between the port (UseTriggerReadySignal) and the
                // image-ready event.
                switch (TransferSignal)
                {
                    case SignalType.NotSupported:
                        switch (TriggerReadySignal)
                        {
                            case SignalType.NotSupported:
                                log.Warn("Using 'SoftwareTrigger' instead of 'NotSuppored' for TriggerReadySignal!");
                                goto case SignalType.SoftwareTrigger;

                            case SignalType.SoftwareTrigger:
                                templateConditions.Add("UseImageReadyEvent");
                                break;

                            default:
                                templateConditions.Add("UseTriggerReadySignal");
                                AddTriggerSignalValues(TriggerReadySignal, CameraPortType.CameraTriggerOut2, ref providedValues);
                                break;
                        }
                        break;

                    case SignalType.SoftwareTrigger:
                        log.Error("this.TransferSignal == SignalType.SoftwareTrigger currently not supported.");
                        return false;

                    default:
                        templateConditions.Add("UseTransferSignal");
                        AddTriggerSignalValues(TransferSignal, CameraPortType.CameraTriggerOut2, ref providedValues);

                        // Each gap value and its condition are passed only when the gap is
                        // positive; the default 0.0 leaves both out of the template.
                        if (TransferSignalGapBefore > 0.0)
                        {
                            templateConditions.Add("UseTransferSignalGapBefore");
                            providedValues.Add(new Tuple<string, string>("TransferSignalGapBefore",
                                PropertyConverter.GetInvariantStringFromDouble(TransferSignalGapBefore, 1)));
                        }

                        if (TransferSignalGapAfter > 0.0)
                        {
                            templateConditions.Add("UseTransferSignalGapAfter");
                            providedValues.Add(new Tuple<string, string>("TransferSignalGapAfter",
                                PropertyConverter.GetInvariantStringFromDouble(TransferSignalGapAfter, 1)));
                        }

                        break;
                }

                // ImageStoredEvent is handled as ImageDeliveredEvent. The NotSupported case jumps
                // to the delivered-event path when TriggerReadySignal and TransferSignal are both
                // NotSupported, which then adds UseImageReadyEvent.
                switch (WaitImageCaptureEvent)
                {
                    case ImageDeliveredEventType.ImageStoredEvent:
                        log.Warn("'ImageStoredEvent' is currently not supported. " +
                            "Using 'ImageDeliveredEvent' instead of 'ImageStoredEvent' for WaitImageCaptureEvent!");
                        goto case ImageDeliveredEventType.ImageDeliveredEvent;

                    case ImageDeliveredEventType.ImageDeliveredEvent:
                        if (TriggerReadySignal == SignalType.SoftwareTrigger)
                        {
                            log.Warn("'ImageDeliveredEvent' is not supported if 'TriggerReadySignal' is set to 'SoftwareTrigger'! " +
                                "Ignoring 'ImageDeliveredEvent'.");
                        }
                        else
                        {
                            templateConditions.Add("UseImageReadyEvent");
                        }
                        break;

                    default:
                        if (TriggerReadySignal == SignalType.NotSupported && TransferSignal == SignalType.NotSupported)
                        {
                            log.Warn("One of the signals 'TriggerReadySignal', 'TransferSignal' or 'WaitImageCaptureEvent' must be set. " +
                                "Using 'ImageDeliveredEvent' as 'WaitImageCaptureEvent'!");
                            goto case ImageDeliveredEventType.ImageDeliveredEvent;
                        }
                        break;
                }

                // For each port in use, adds the hardware key under the port's template key.
                // Example: group "SVB1_Camera2Ports" with a hardware ExposureSignal adds
                // ("Camera.TriggerOut1", "Camera 2 Trigger In 1"). Without a configured group, the
                // placeholder "port not configured" is passed and only an error is logged. With an
                // unknown group name, the call ends with false and the LastError set by
                // GetTriggerPortKey.
                foreach (KeyValuePair<CameraPortType, string> kvp in this.templatePortTypeKeys)
                {
                    if (IsTriggerPortUsed(kvp.Key))
                    {
                        string key = "port not configured";

                        if (IsTriggerPortGroupConfigured)
                        {
                            key = this.GetTriggerPortKey(kvp.Key);
                            if (string.IsNullOrEmpty(key))
                            {
                                log.Error("GetTemplate(): " + this.LastError);
                                return false;
                            }
                        }
                        else
                        {
                            log.Error("GetTemplate(): trigger port '" + kvp.Key + "' is not configured in MTB!");
                        }

                        providedValues.Add(new Tuple<string, string>(kvp.Value, key));
                    }
                }

                log.Debug("GetTemplate(): Using template:");
                log.DebugFormat("GetTemplate():  Description FileName: '" + this.FileName + "'");
                log.DebugFormat("GetTemplate():  TemplateFilename: '" + this.TemplateFilename + "'");
                log.DebugFormat("GetTemplate():  TemplateName: '" + this.TemplateName + "'");
                log.DebugFormat("GetTemplate():  TemplateDescription: '" + this.DescriptionName + "'");
                // Joins the conditions for the debug log only; conditions A and B give "A;B;".
                string stringOfTemplateConditions = string.Empty;
                foreach (string condition in templateConditions)
                {
                    stringOfTemplateConditions += condition + ";";
                }
                log.DebugFormat("GetTemplate():  templateConditions: '" + stringOfTemplateConditions + "'");
                // Relies on Templates having been created by Initialize, so Initialize must be
                // called before this.
                if (this.Templates.GetTemplate(TemplateName, providedValues, templateConditions, out xmlResult))
                {
                    return true;
                }
                else
                {
                    this.LastError = "Error occurred while template generation.";
                    return false;
                }
            }

            /// <summary>
            /// Runs the checks in a fixed order and stops at the first failure, putting the reason
            /// in result. The order is: base checks (templates, required values), every needed
            /// camera port, the periodic/static split of the parameters, the MinPeriod/MaxPeriod
            /// range, and the MaxExposureTime limit. On success result keeps the base method's
            /// text.
            /// </summary>
            public override bool Validate(LowLevelProtocolParameterEntryList parameterEntries, out string result)
            {
                log.Debug(ToString() + "Validate()");
                
                if (!base.Validate(parameterEntries, out result))
                {
                    return false;
                }
                
                // Uses the signal settings as loaded, or as changed by an earlier GetTemplate
                // call.
                foreach (KeyValuePair<CameraPortType, string> kvp in this.templatePortTypeKeys)
                {
                    if (IsTriggerPortUsed(kvp.Key))
                    {
                        if (!IsTriggerPortGroupConfigured)
                        {
                            result = "No trigger ports are configurated in MTB.";
                            log.Error("Validate(): " + result + "'!");
                            return false;
                        }

                        if (string.IsNullOrEmpty(this.GetTriggerPortKey(kvp.Key)))
                        {
                            result = string.Format("Failed to get trigger port key '" + kvp.Key + "'");
                            log.Error("Validate(): " + result + "'!");
                            return false;
                        }
                    }
                }

                // Initialize fails on a null entry list, or when the description names both or
                // neither of the periodic and static parameters. So the checks below, including
                // the exposure loop, always see a non-null parameterEntries.
                ParameterValidator validator = new ParameterValidator();
                if (!validator.Initialize(parameterEntries, PeriodicParameterNames, StaticParameterNames, IgnoreParameterNames))
                {
                    result = string.Format("Description file '{0}' is invalid.", FileName);
                    log.Error("Validate(): Initialization of parameter validator failed because '" + result + "'!");
                    return false;
                }

                // check if any parameter intended as static is periodic
                if (validator.StaticParameterEntries.Count > 1)
                {
                    // more then 1 set => and invalid combination has been found
                    if (validator.InvalidFoundPeriodicParameterNames.Count == 0)
                    {
                        // Reached when more than one static entry remains but no periodic name was
                        // flagged, so no single parameter can be named.
                        result = "The setup holds a parameter, which is not allowed to vary during acquisition.";
                    }
                    else if (validator.InvalidFoundPeriodicParameterNames.Count == 1)
                    {
                        result = string.Format("Parameter '{0}' is not allowed to vary during acquisition.", validator.InvalidFoundPeriodicParameterNames[0]);
                    }
                    else
                    {
                        // Joins two or more names with ", "; Gain and Binning give "Gain,
                        // Binning".
                        string invalidParameters = validator.InvalidFoundPeriodicParameterNames[0];
                        for (int i = 1; i < validator.InvalidFoundPeriodicParameterNames.Count; ++i)
                        {
                            invalidParameters += ", " + validator.InvalidFoundPeriodicParameterNames[i];
                        }
                        result = string.Format("Parameters '{0}' are not allowed to vary during acquisition.",invalidParameters);
                    }
                    log.Warn("Validate(): " + result);
                    return false;
                }

                // check low end of periodic setup
                if (validator.PeriodicParameterEntries.Count < this.MinPeriod)
                {
                    // Example: MinPeriod 2 with one periodic entry fails here. The default
                    // MinPeriod 1 rejects only an empty periodic list.
                    result = "The setup uses a parameter sequence with '" + validator.PeriodicParameterEntries.Count +
                             "' parameter value changes and there must be at least '" + this.MinPeriod + "'.";
                    log.Warn("Validate(): " + result);
                    return false;
                }
                
                // check upper end of periodic setup
                if (this.MaxPeriod >= 0 && validator.PeriodicParameterEntries.Count > this.MaxPeriod)
                {
                    // Example: MaxPeriod 4 with 6 periodic entries fails, while MaxPeriod -1 never
                    // reaches this point. The entries are then logged at Info level, showing which
                    // groups, collections and values made up the sequence.
                    result = "The setup uses a parameter sequence with '" + validator.PeriodicParameterEntries.Count +
                             "' parameter value changes and there are only '" + this.MaxPeriod + "' allowed.";
                    log.Info("Validate(): File: \"" + FileName + "; Description: \"" + DescriptionName + "\"; Result: \"" + result + "\".");
                    foreach (var entry in validator.PeriodicParameterEntries)
                    {
                        log.Info("Validate():   ParameterGroup: " + entry.ParameterGroup.Name);
                        foreach (ParameterCollection coll in entry.ParameterGroup)
                        {
                            log.Info("Validate():      ParameterCollection: " + coll.Name);
                            foreach (Parameter par in coll)
                            {
                                log.Info("Validate():         Parameter: \"" + par.Name + "\"; IsActivated: \"" + par.IsActivated.ToString() +  "; Value: \"" + par.Value + "\".");
                            }
                        }
                    }
                    return false;
                }

                // check low level protocol restrictions
                if (this.MaxExposureTime > 0)
                {
                    // Starts at -1, so if no entry gives a positive ExposureTime the limit is not
                    // applied. The largest value across all entries is compared, read from the
                    // first collection of each entry only; entries with an empty group are
                    // skipped.
                    double exposureTime = -1;
                    foreach (LowLevelProtocolParameterEntry coll in parameterEntries)
                    {
                        if (coll.ParameterGroup.Count <= 0)
                        {
                            continue;
                        }

                        if (coll.ParameterGroup[0].Find("ExposureTime") != null)
                        {
                            double l_exposureTime = PropertyConverter.GetDoubleFromInvariantString(coll.ParameterGroup[0]["ExposureTime"].Value, -1.0);
                            exposureTime = Math.Max(l_exposureTime, exposureTime);
                        }
                    }
                    // The 1e-6 tolerance lets a value that equals the limit up to rounding pass:
                    // with MaxExposureTime 20, 20.0000005 passes and 20.01 fails.
                    if (exposureTime > 0 && exposureTime > MaxExposureTime + 1e-6)
                    {
                        result = "The setup uses an exposure time (" + exposureTime +
                                 "ms), which exceeds the maximum allowed exposure time (" + MaxExposureTime +
                                 "ms) for hardware assisted fast acquisition.";
                        log.Warn("Validate(): " + result);
                        return false;
                    }
                }
                
                return true;
            }

            /// <summary>
            /// Returns true when there is nothing to reset (NotSupported) and false for a software
            /// trigger-in. For an edge type it sets the trigger-in port to the level the edge
            /// starts from: false before a RisingEdge, true before a FallingEdge. Returns false
            /// when the port group gives no key or no output port is found for that key.
            /// </summary>
            public bool ResetCameraTriggerPorts()
            {
                switch (TriggerInSignalType)
                {
                    case SignalType.NotSupported:
                        return true;

                    case SignalType.SoftwareTrigger:
                        return false;

                    default:
                        string key = GetTriggerPortKey(CameraPortType.CameraTriggerIn);

                        if (!string.IsNullOrEmpty(key))
                        {
                            // Reached only when a key exists, so the port manager is not
                            // initialized for an unsupported group.
                            IOPortManager.Instance.AutoInitialize();

                            IDigitalOutPort port =
                                IOPortManager.Instance.GetDigitalOutPort(GetTriggerPortKey(CameraPortType.CameraTriggerIn));
                            if (port != null)
                            {
                                port.Value = !(TriggerInSignalType == SignalType.RisingEdge);
                                return true;
                            }
                        }
                        break;
                }

                return false;
            }

            /// <summary>
            /// Builds the hardware port name from the group and the port type. "SVB1_Camera1Ports"
            /// gives camera number 1 and "SVB1_Camera2Ports" gives 2; any other group, including
            /// "none" or null, sets LastError and returns null. The direction is crossed: the
            /// camera's trigger input uses the "Trigger Out" port and its outputs use "Trigger In
            /// 1" and "Trigger In 2". For example, group 1 with CameraTriggerOut2 gives "Camera 1
            /// Trigger In 2".
            /// </summary>
            public string GetTriggerPortKey(CameraPortType portType)
            {
                string cameraTypeInName = null;
                switch (this.TriggerPortGroup)
                {
                    case "SVB1_Camera1Ports":
                        cameraTypeInName = "1";
                        break;
                    case "SVB1_Camera2Ports":
                        cameraTypeInName = "2";
                        break;
                    default:
                        this.LastError = "Unsupported trigger port group: '" + this.TriggerPortGroup + "'.";
                        log.Error("GetTriggerPortKey(): " + this.LastError);
                        return null;
                }

                switch (portType)
                {
                    case CameraPortType.CameraTriggerIn:
                        return "Camera " + cameraTypeInName + " Trigger Out";
                    case CameraPortType.CameraTriggerOut1:
                        return "Camera " + cameraTypeInName + " Trigger In 1";
                    case CameraPortType.CameraTriggerOut2:
                        return "Camera "+ cameraTypeInName + " Trigger In 2";
                    default:
                        this.LastError = "Unsupported trigger type: '" + portType.ToString() + "'.";
                        log.Error("GetTriggerPortKey(): " + this.LastError);
                        return null;
                }
            }

            /// <summary>
            /// A port counts as used only for RisingEdge or FallingEdge. CameraTriggerOut2 is
            /// shared, so it is used when either TransferSignal or TriggerReadySignal is a hardware
            /// edge.
            /// </summary>
            public bool IsTriggerPortUsed(CameraPortType portType)
            {
                switch (portType)
                {
                    case CameraPortType.CameraTriggerIn:
                        return (TriggerInSignalType != SignalType.NotSupported &&
                            TriggerInSignalType != SignalType.SoftwareTrigger);

                    case CameraPortType.CameraTriggerOut1:
                        return (ExposureSignal != SignalType.NotSupported &&
                                ExposureSignal != SignalType.SoftwareTrigger);

                    case CameraPortType.CameraTriggerOut2:
                        return ((TransferSignal != SignalType.NotSupported && TransferSignal != SignalType.SoftwareTrigger) ||
                            (TriggerReadySignal != SignalType.NotSupported && TriggerReadySignal != SignalType.SoftwareTrigger));

                    default:
                        return false;
                }
            }

            #endregion public methods

            #region protected methods

            /// <summary>
            /// Runs the base reader first, so a missing TemplateName throws before any of these
            /// elements are read. DescriptionType is required and throws TypeLoadException when
            /// absent. The other elements are optional and keep their current values when missing,
            /// except WaitImageCaptureEvent, which is set to NotSupported.
            /// </summary>
            public override void LoadFromXmlCore(IXStorage st)
            {
                base.LoadFromXmlCore(st);
                // The element name also serves as the fallback description name and appears in
                // later messages.
                RootElementName = st.Name; 

                IXStorage element = st.GetElement("DescriptionName");
                if (element != null)
                {
                    // st.Name is passed as the value to use instead of an empty DescriptionName.
                    DescriptionName = PropertyConverter.GetStringFromNonEmptyString(element.Value, st.Name);
                }
                else
                {
                    log.Warn("Missing 'DescriptionName' in element '" + this.RootElementName + "' in description file '" + FileName + "'.");
                    DescriptionName = st.Name; 
                }

                element = st.GetElement("DescriptionType");
                if (element != null)
                {
                    // Compromise is passed as the fallback type for this conversion.
                    TypeOfDescription = PropertyConverter.GetEnumFromString(element.Value, DescriptionType.Compromise);
                }
                else
                {
                    string errorMessage = "Missing entry 'DescriptionType' in CameraLowLevelProtocolDescription '" + DescriptionName + "' stored in element '" + this.RootElementName +
                        "' in description file '" + this.FileName + "'.";
                    throw new TypeLoadException(errorMessage);
                }

                element = st.GetElement("PeriodicParameterNames");
                PeriodicParameterNames.Clear();
                if (element != null)
                {
                    // An empty separator array makes String.Split break on any whitespace, so
                    // names may be separated by spaces, tabs or line breaks. Runs of whitespace
                    // produce empty pieces, which the check below drops. Example: "Z
                    // ExposureTime\n" gives Z and ExposureTime.
                    string[] values = element.Value.Split(new char[0]);

                    foreach (var value in values)
                    {
                        if (!string.IsNullOrEmpty(value.Trim()))
                        {
                            PeriodicParameterNames.Add(value.Trim());
                        }
                    }
                }
                else
                {
                    log.Info("Missing 'PeriodicParameterNames' in element '" + this.RootElementName + "' in description file '" + FileName + "'.");
                }

                StaticParameterNames.Clear();
                element = st.GetElement("StaticParameterNames");
                if (element != null)
                {
                    // Same whitespace splitting as for the periodic names.
                    string[] values = element.Value.Split(new char[0]);

                    foreach (var value in values)
                    {
                        if (!string.IsNullOrEmpty(value.Trim()))
                        {
                            StaticParameterNames.Add(value.Trim());
                        }
                    }
                }
                else
                {
                    log.Info("Missing 'StaticParameterNames' in element '" + this.RootElementName + "' in description file '" + FileName + "'.");
                }

                IgnoreParameterNames.Clear();
                element = st.GetElement("IgnoreParameterNames");
                if (element != null)
                {
                    string[] values = element.Value.Split(new char[0]);

                    foreach (var value in values)
                    {
                        if (!string.IsNullOrEmpty(value.Trim()))
                        {
                            IgnoreParameterNames.Add(value.Trim());
                        }
                    }
                }
                else
                {
                    log.Info("Missing 'IgnoreParameterNames' in element '" + this.RootElementName + "' in description file '" + FileName + "'.");
                }

                element = st.GetElement("TriggerInHoldTime");
                if (element != null)
                {
                    TriggerInHoldTime = PropertyConverter.GetDoubleFromInvariantString(element.Value, 0.0);
                }
                else
                {
                    log.Info("Missing 'TriggerInHoldTime' in element '" + "Hardware" + this.RootElementName + "Triggered" +
                        "' in description file '" + FileName + "'.");
                }

                element = st.GetElement("TriggerInSignalType");
                if (element != null)
                {
                    TriggerInSignalType = PropertyConverter.GetEnumFromString(element.Value, SignalType.NotSupported);
                }
                else
                {
                    log.Info("Missing 'TriggerInSignalType' in element '" + this.RootElementName + "' in description file '" + FileName + "'.");
                }

                element = st.GetElement("ExposureSignal");
                if (element != null)
                {
                    ExposureSignal = PropertyConverter.GetEnumFromString(element.Value, SignalType.NotSupported);
                }
                else
                {
                    log.Info("Missing 'ExposureSignal' in element '" + this.RootElementName + "' in description file '" + FileName + "'.");
                }

                element = st.GetElement("TransferSignal");
                if (element != null)
                {
                    TransferSignal = PropertyConverter.GetEnumFromString(element.Value, SignalType.NotSupported);
                }
                else
                {
                    log.Info("Missing 'TransferSignal' in element '" + this.RootElementName + "' in description file '" + FileName + "'.");
                }

                element = st.GetElement("TransferSignalGapBefore");
                if (element != null)
                {
                    TransferSignalGapBefore = PropertyConverter.GetDoubleFromInvariantString(element.Value, 0.0);
                }
                else
                {
                    log.Info("Missing 'TransferSignalGapBefore' in element '" + this.RootElementName + "' in description file '" + FileName + "'.");
                }

                element = st.GetElement("TransferSignalGapAfter");
                if (element != null)
                {
                    TransferSignalGapAfter = PropertyConverter.GetDoubleFromInvariantString(element.Value, 0.0);
                }
                else
                {
                    log.Info("Missing 'TransferSignalGapAfter' in element '" + this.RootElementName + "' in description file '" + FileName + "'.");
                }

                element = st.GetElement("TriggerReadySignal");
                if (element != null)
                {
                    TriggerReadySignal = PropertyConverter.GetEnumFromString(element.Value, SignalType.NotSupported);
                }
                else
                {
                    log.Info("Missing 'TriggerReadySignal' in element '" + this.RootElementName + "' in description file '" + FileName + "'.");
                }

                // The XML element is named TriggerReadySignalTimeout. When it is missing, the
                // constructor default stays, with no log entry.
                element = st.GetElement("TriggerReadySignalTimeout");
                if (element != null)
                {
                    TriggerReadySignalInitialTimeout = PropertyConverter.GetInt32FromString(
                        element.Value, TriggerReadySignalInitialTimeoutDefault);
                }

                element = st.GetElement("WaitImageCaptureEvent");
                if (element != null)
                {
                    WaitImageCaptureEvent = PropertyConverter.GetEnumFromString(element.Value, ImageDeliveredEventType.NotSupported);
                }
                else
                {
                    log.Info("Missing 'WaitImageCaptureEvent' in element '" + this.RootElementName + "' in description file '" + FileName + "'. Using 'NotSupported'");
                    // Set explicitly, so reloading without this element clears a value left from
                    // an earlier load.
                    WaitImageCaptureEvent = ImageDeliveredEventType.NotSupported;
                }
            }

            #endregion protected methods

            #region private methods

            /// <summary>
            /// Appends the .On/.Off level pair for an edge signal: RisingEdge gives On=true and
            /// Off=false, FallingEdge the reverse. Other signal types add nothing, and a port
            /// missing from templatePortTypeKeys is logged and skipped.
            /// </summary>
            private void AddTriggerSignalValues(SignalType signalType, CameraPortType portType, ref List<Tuple<string, string>> values)
            {
                string portTypeKey;
                if (!this.templatePortTypeKeys.TryGetValue(portType, out portTypeKey))
                {
                    log.Error("invalid port '" + portType.ToString() + "'.");
                    return;
                }
                switch (signalType)
                {
                    case SignalType.RisingEdge:
                        values.Add(new Tuple<string, string>(portTypeKey + ".On", "true"));
                        values.Add(new Tuple<string, string>(portTypeKey + ".Off", "false"));
                        break;

                    case SignalType.FallingEdge:
                        values.Add(new Tuple<string, string>(portTypeKey + ".On", "false"));
                        values.Add(new Tuple<string, string>(portTypeKey + ".Off", "true"));
                        break;
                }
            }

            #endregion private methods
        }

        /// <summary>
        /// Splits parameter entries into a periodic part and a static part by name, using either
        /// the description's periodic names or its static names. It also collects periodic names
        /// the description does not allow. Read the results through the properties only after
        /// Initialize returns true.
        /// </summary>
        private class ParameterValidator
        {
            private List<string> foundPeriodicParameterNames;
            private List<string> foundStaticParameterNames;
            private List<string> invalidFoundPeriodicParameterNames;
            private LowLevelProtocolParameterEntryList periodicParameterEntries = new LowLevelProtocolParameterEntryList();
            private LowLevelProtocolParameterEntryList staticParameterEntries = new LowLevelProtocolParameterEntryList();

            #region constructor

            public ParameterValidator()
            {
                Reset();
            }

            #endregion constructor

            #region public properties

            /// <summary>
            /// Lazy getter: after Reset sets the field to null, the first read creates an empty
            /// list, so callers never get null from it.
            /// </summary>
            public List<string> FoundPeriodicParameterNames
            {
                get
                {
                    if (this.foundPeriodicParameterNames == null)
                    {
                        this.foundPeriodicParameterNames = new List<string>();
                    }
                    return this.foundPeriodicParameterNames;
                }
                private set { this.foundPeriodicParameterNames = value; }
            }

            public List<string> FoundStaticParameterNames
            {
                get
                {
                    if (this.foundStaticParameterNames == null)
                    {
                        this.foundStaticParameterNames = new List<string>();
                    }
                    return this.foundStaticParameterNames;
                }
                private set { this.foundStaticParameterNames = value; }
            }

            public List<string> InvalidFoundPeriodicParameterNames
            {
                get
                {
                    if (invalidFoundPeriodicParameterNames == null)
                    {
                        invalidFoundPeriodicParameterNames = new List<string>();
                    }
                    return invalidFoundPeriodicParameterNames;
                }
                private set { invalidFoundPeriodicParameterNames = value; }
            }

            public LowLevelProtocolParameterEntryList PeriodicParameterEntries
            {
                get
                {
                    if (this.periodicParameterEntries == null)
                    {
                        this.periodicParameterEntries = new LowLevelProtocolParameterEntryList();
                    }
                    return this.periodicParameterEntries;
                }
                private set { this.periodicParameterEntries = value; }
            }

            public LowLevelProtocolParameterEntryList StaticParameterEntries
            {
                get
                {
                    if (this.staticParameterEntries == null)
                    {
                        this.staticParameterEntries = new LowLevelProtocolParameterEntryList();
                    }
                    return this.staticParameterEntries;
                }
                private set { this.staticParameterEntries = value; }
            }

            #endregion public properties

            #region public methods

            /// <summary>
            /// Rules: parameterEntries must not be null, and exactly one of periodicParameterNames
            /// and staticParameterNames must be non-empty. A periodic list works as an allow list:
            /// other names found periodic are invalid, and unlisted names go to the static part. A
            /// static list works as a deny list: listed names found periodic are invalid, and all
            /// other names go to the periodic part. Ignored names are left out of both parts.
            /// </summary>
            public bool Initialize(LowLevelProtocolParameterEntryList parameterEntries,
                List<string> periodicParameterNames, List<string> staticParameterNames, List<string> ignoreParameterNames)
            {
                // Reset first, so a reused validator starts empty, including when it returns
                // false.
                Reset();

                if (parameterEntries == null)
                {
                    log.Error("parameterEntries must not be null!");
                    return false;
                }

                bool hasPeriodicParameterNames = (periodicParameterNames != null && periodicParameterNames.Count > 0);
                bool hasStaticParameterNames = (staticParameterNames != null && staticParameterNames.Count > 0);
                bool hasIgnoreParameterNames = (ignoreParameterNames != null && ignoreParameterNames.Count > 0);

                if (!hasPeriodicParameterNames && !hasStaticParameterNames)
                {
                    log.Error("Empty list of periodic parameters AND empty list of static parameters! No validation possible.");
                    return false;
                }
                else if (hasPeriodicParameterNames)
                {
                    if (hasStaticParameterNames)
                    {
                        log.Error("Filled list of periodic parameters AND Filled list of static parameters! No validation possible.");
                        return false;
                    }
                }

                // split into periodic and static by position
                parameterEntries.ExtractPeriodicalParameters(out foundPeriodicParameterNames, out foundStaticParameterNames);

                // remove ignored parameters from filterable found parameters
                if (hasIgnoreParameterNames)
                {
                    this.FoundPeriodicParameterNames.RemoveAll(item => ignoreParameterNames.Contains(item));
                    this.FoundStaticParameterNames.RemoveAll(item => ignoreParameterNames.Contains(item));
                }

                // split into periodic and static by name
                if (hasPeriodicParameterNames)
                {
                    // Example with periodic names [Z]: found periodic names Z and Gain make Gain
                    // invalid.
                    foreach (string name in FoundPeriodicParameterNames)
                    {
                        if (!periodicParameterNames.Contains(name))
                        {
                            this.InvalidFoundPeriodicParameterNames.Add(name);
                        }
                    }
                }
                else
                {
                    // Example with static names [Gain]: found periodic names Z and Gain make Gain
                    // invalid, while an unlisted name such as Channel is accepted.
                    foreach (string name in FoundPeriodicParameterNames)
                    {
                        if (staticParameterNames.Contains(name))
                        {
                            this.InvalidFoundPeriodicParameterNames.Add(name);
                        }
                    }
                }

                // populate periodic and static lists by parameter names
                foreach (LowLevelProtocolParameterEntry entry in parameterEntries)
                {
                    // Each collection of each entry becomes one periodic entry and one static
                    // entry, both with the entry's State, so both lists have the same count before
                    // preparation. Example with periodic names [Z] and ignored names [Shutter]:
                    // the collection {Z, ExposureTime, Shutter} yields periodic {Z} and static
                    // {ExposureTime}.
                    foreach (ParameterCollection collection in entry.ParameterGroup)
                    {
                        ParameterCollection paramCollPeriodic = new ParameterCollection();
                        ParameterCollection paramCollStatic = new ParameterCollection();
                        if (hasPeriodicParameterNames)
                        {
                            foreach (Parameter parameter in collection)
                            {
                                // ignore ignored parameters
                                if (hasIgnoreParameterNames && ignoreParameterNames.Contains(parameter.Name))
                                {
                                    continue;
                                }

                                if (periodicParameterNames.Contains(parameter.Name))
                                {
                                    paramCollPeriodic.Add(parameter);
                                }
                                else
                                {
                                    paramCollStatic.Add(parameter);
                                }
                            }
                        }
                        else
                        {
                            foreach (Parameter parameter in collection)
                            {
                                // ignore ignored parameters
                                if (hasIgnoreParameterNames && ignoreParameterNames.Contains(parameter.Name))
                                {
                                    continue;
                                }

                                if (!staticParameterNames.Contains(parameter.Name))
                                {
                                    paramCollPeriodic.Add(parameter);
                                }
                                else
                                {
                                    paramCollStatic.Add(parameter);
                                }
                            }
                        }

                        this.PeriodicParameterEntries.Add(new LowLevelProtocolParameterEntry(new ParameterCollectionGroup(paramCollPeriodic), entry.State));
                        this.StaticParameterEntries.Add(new LowLevelProtocolParameterEntry(new ParameterCollectionGroup(paramCollStatic), entry.State));
                    }
                }

                // Both lists are prepared before Validate counts their entries against MinPeriod,
                // MaxPeriod and the static limit of one.
                this.PeriodicParameterEntries.PrepareParametersForLowLevelProtocol(false);
                this.StaticParameterEntries.PrepareParametersForLowLevelProtocol(false);

                
                return true;
            }

            #endregion public methods

            #region private methods

            /// <summary>
            /// Sets every backing field to null through the private setters; the getters then hand
            /// out fresh empty lists on the next read.
            /// </summary>
            private void Reset()
            {
                FoundPeriodicParameterNames = null;
                FoundStaticParameterNames = null;
                InvalidFoundPeriodicParameterNames = null;
                this.StaticParameterEntries = null;
                this.PeriodicParameterEntries = null;
            }

            #endregion private methods
        }

        #endregion private classes
    }
}
