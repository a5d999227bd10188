namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// Schema based content of the first level of FocusActionEvent nodes in the UserActivity.xml data file of the cdocstruct.
    /// </summary>
    public class FocusActionEventMetadata : MetadataStore
    {
        /// <summary>
        /// Plain fields, not the base value store, hold these values, so AddClonedItems,
        /// LoadSingleElement and SaveToXmlCore must each list every one of them.
        /// </summary>
        private FocusActionEventMetadata.FocusActionType action;
        private FocusActionEventMetadata.FocusActionResult result;
        /// <summary>
        /// Nullable fields mean "not present"; a null value is never written to XML.
        /// </summary>
        private FocusActionEventMetadata.FocusActionResult? primaryActionResult;
        private double? startPosition;
        private double? resultPosition;
        private double? deviation;
        private double? quality;
        private double? primaryActionQuality;
        private string hint;
        private double? x;
        private double? y;
        private long? regionId;
        private string regionName;

        /// <summary>
        /// Gets or sets the type of the focusing action.
        /// It specifies what kind of focusing and stabilization should be executed or is performed currently.
        /// </summary>
        /// <seealso cref="ShortInformation"/>
        public FocusActionEventMetadata.FocusActionType Action
        {
            get { return action; }
            set { action = value; }
        }

        /// <summary>
        /// Gets or sets the result of the focusing action.
        /// </summary>
        /// <seealso cref="ShortInformation"/>
        public FocusActionEventMetadata.FocusActionResult Result
        {
            get { return result; }
            set { result = value; }
        }

        /// <summary>
        /// Gets or sets an optional result of a primary action, if the focusing action includes an additional one.
        /// This information is currently only available for software autofocus, which can use also use hardware autofocus as primary.
        /// </summary>
        /// <seealso cref="DetailedInformation"/>
        public FocusActionEventMetadata.FocusActionResult? PrimaryActionResult
        {
            get { return primaryActionResult; }
            set { primaryActionResult = value; }
        }

        /// <summary>
        /// Gets or sets the position where the execution of the focusing action has been started.
        /// This information is currently only available optionally in Focus Stabilization mode.
        /// </summary>
        /// <seealso cref="DetailedInformation"/>
        public double? StartPosition
        {
            get { return startPosition; }
            set { startPosition = value; }
        }

        /// <summary>
        /// Gets or sets the final position after the execution of the focusing action.
        /// </summary>
        /// <seealso cref="ShortInformation"/>
        public double? ResultPosition
        {
            get { return resultPosition; }
            set { resultPosition = value; }
        }

        /// <summary>
        /// Gets or sets an uncertainty in µm for the final result position.
        /// It is a measure of accuracy or reproducibility of the Zenlelio autofocusing algorithms.
        /// This information is currently only available for software autofocus.
        /// </summary>
        /// <seealso cref="DetailedInformation"/>
        public double? Deviation
        {
            get { return deviation; }
            set { deviation = value; }
        }

        /// <summary>
        /// Gets or sets a focus quality factor for the final result position.
        /// 1.0 means optimal focus quality with maximum sharpness, 0.0 means blank without any contrast at all.
        /// </summary>
        /// <seealso cref="DetailedInformation"/>
        public double? Quality
        {
            get { return quality; }
            set { quality = value; }
        }

        /// <summary>
        /// Gets or sets an optional focus quality factor for the final result position, which was determined by a used primary action.
        /// This information is currently only available for software autofocus, which can use also use hardware autofocus as primary.
        /// </summary>
        /// <seealso cref="DetailedInformation"/>
        public double? PrimaryActionQuality
        {
            get { return primaryActionQuality; }
            set { primaryActionQuality = value; }
        }

        /// <summary>
        /// Gets or sets an additional information about the result with a user-friendly text for the user.
        /// </summary>
        /// <seealso cref="DetailedInformation"/>
        public string Hint
        {
            get { return hint; }
            set { hint = value; }
        }

        /// <summary>
        /// Gets or sets the (last) XY stage position in µm when the focusing action has been executed.
        /// </summary>
        /// <seealso cref="DetailedInformation"/>
        /// <seealso cref="XYPosition"/>
        public double? X
        {
            get { return x; }
            set { x = value; }
        }

        /// <summary>
        /// Gets or sets the (last) XY stage position in µm when the focusing action has been executed.
        /// </summary>
        /// <seealso cref="DetailedInformation"/>
        /// <seealso cref="XYPosition"/>
        public double? Y
        {
            get { return y; }
            set { y = value; }
        }

        /// <summary>
        /// Gets or sets an optional id of a scanning region where the focusing action is currently executed.
        /// </summary>
        /// <seealso cref="DetailedInformation"/>
        /// <seealso cref="RegionName"/>
        public long? RegionId
        {
            get { return regionId; }
            set { regionId = value; }
        }

        /// <summary>
        /// Gets or sets an optional name of a scanning region where the focusing action is currently executed.
        /// </summary>
        /// <seealso cref="DetailedInformation"/>
        /// <seealso cref="RegionId"/>
        public string RegionName
        {
            get { return regionName; }
            set { regionName = value; }
        }

        /// <summary>
        /// Gets a summarized string for the last XY stage position, formatted for end users.
        /// </summary>
        /// <seealso cref="X"/>
        /// <seealso cref="Y"/>
        public string XYPosition
        {
            get
            {
                if (x.HasValue && y.HasValue)
                {
                    // Invariant culture always uses a dot as the decimal separator, for example
                    // x=12.5, y=-3 gives "12.5, -3 µm".
                    return string.Format(
                        System.Globalization.CultureInfo.InvariantCulture,
                        "{0}, {1} µm",
                        x,
                        y);
                }
                else
                {
                    // Both coordinates must be present; a lone X or Y gives an empty string.
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Gets a summarized user-friendly string of the most important settings.
        /// </summary>
        /// <seealso cref="DetailedInformation"/>
        public string ShortInformation
        {
            get
            {
                System.Text.StringBuilder builder = new System.Text.StringBuilder();
                // Enum values are appended by name, for example "SoftwareAutofocusRun: ".
                builder.Append(action);
                builder.Append(": ");
                // Only Failure is spelled out, so Success, SuccessWithLowQuality and Unknown all
                // look the same here. With the ": " before it the text reads "Action:  Failure"
                // with two spaces.
                if (result == FocusActionResult.Failure)
                {
                    builder.Append(" ");
                    builder.Append(result);
                }

                if (resultPosition.HasValue)
                {
                    builder.Append(" ");
                    // A nullable double is appended in the current culture, unlike XYPosition, so
                    // the decimal separator can differ between them.
                    builder.Append(resultPosition);
                    builder.Append(" µm");
                }

                return builder.ToString();
            }
        }

        /// <summary>
        /// Gets a detailed user-friendly string multiline of all loaded settings.
        /// </summary>
        /// <seealso cref="ShortInformation"/>
        public string DetailedInformation
        {
            get
            {
                System.Text.StringBuilder builder = new System.Text.StringBuilder();
                builder.Append(action);
                builder.AppendLine();
                builder.Append("Result: ");
                builder.Append(result);
                // A successful primary result is left out to keep the text short; a null one is
                // also skipped.
                if (primaryActionResult.HasValue && primaryActionResult != FocusActionResult.Success)
                {
                    builder.Append(", Primary Action Result: ");
                    builder.Append(primaryActionResult);
                }

                if (resultPosition.HasValue)
                {
                    builder.Append(", Position: ");
                    builder.Append(resultPosition);
                    builder.Append(" µm");
                }

                if (quality.HasValue)
                {
                    builder.Append(", Quality: ");
                    builder.Append(quality);
                }

                if (deviation.HasValue)
                {
                    builder.Append(", Deviation: ");
                    builder.Append(deviation);
                    builder.Append(" µm");
                }

                if (startPosition.HasValue)
                {
                    builder.Append(", Start: ");
                    builder.Append(startPosition);
                    builder.Append(" µm");
                }

                // X and Y are shown only as a pair, which matches XYPosition.
                if (x.HasValue && y.HasValue)
                {
                    builder.Append(", X: ");
                    builder.Append(x);
                    builder.Append(" µm, Y: ");
                    builder.Append(y);
                    builder.Append(" µm");
                }

                if (!string.IsNullOrEmpty(regionName))
                {
                    builder.Append(", Region: ");
                    builder.Append(regionName);
                }

                if (!string.IsNullOrEmpty(hint))
                {
                    // The hint goes on its own line after the one-line summary.
                    builder.AppendLine();
                    builder.Append("Hint: ");
                    builder.Append(hint);
                }

                return builder.ToString();
            }
        }

        /// <summary>
        /// Creates a deep clone of this instance.
        /// </summary>
        /// <returns>The deep clone.</returns>
        public FocusActionEventMetadata Clone()
        {
            FocusActionEventMetadata clone = new FocusActionEventMetadata();
            this.AddClonedItems(clone);
            return clone;
        }

        /// <summary>
        /// Adds the cloned references to the given clone
        /// </summary>
        /// <param name="store">The clone.</param>
        protected override void AddClonedItems(MetadataStore store)
        {
            // The base call copies the stored values; every field must also be copied below or the
            // clone loses it.
            base.AddClonedItems(store);

            FocusActionEventMetadata clone = store as FocusActionEventMetadata;
            if (clone != null)
            {
                clone.action = action;
                clone.result = result;
                // Nullable values and strings are assigned directly; they need no deep copy
                // because they cannot be changed in place.
                clone.primaryActionResult = primaryActionResult;
                clone.startPosition = startPosition;
                clone.resultPosition = resultPosition;
                clone.deviation = deviation;
                clone.quality = quality;
                clone.primaryActionQuality = primaryActionQuality;
                clone.hint = hint;
                clone.x = x;
                clone.y = y;
                clone.regionId = regionId;
                clone.regionName = regionName;
            }
        }

        /// <summary>
        /// Loads a single element of the cdocstruct, which is not part of the general metadata (like microscope or objective).
        /// </summary>
        /// <param name="st1">The IXStorage</param>
        /// <returns>
        /// True if an element has been found and successfully loaded, false otherwise.
        /// </returns>
        protected override bool LoadSingleElement(IXStorage st1)
        {
            // Base elements are checked first; the cases below handle only the event-specific
            // elements.
            if (base.LoadSingleElement(st1))
            {
                return true;
            }
            bool found = true;
            switch (st1.Name)
            {
                //cmp. UserActivity.xsd. The namespace has to be respected, else the following case will never hit!
                case "Action":
                    // An unreadable or unknown action falls back to Unspecified instead of
                    // failing.
                    this.action = st1.GetConvertedValue<FocusActionType>(FocusActionType.Unspecified);
                    break;
                case "Result":
                    this.result = st1.GetConvertedValue<FocusActionResult>(FocusActionResult.Unknown);
                    break;
                case "PrimaryActionResult":
                    // A present but unreadable element becomes Unknown, not null, so HasValue is
                    // true once the element exists.
                    this.primaryActionResult = st1.GetConvertedValue<FocusActionResult>(FocusActionResult.Unknown);
                    break;
                case "StartPosition":
                    // An element that is present always makes the value non-null; an unparsable
                    // value becomes 0, not null.
                    this.startPosition = st1.GetValue(0d);
                    break;
                case "ResultPosition":
                    this.resultPosition = st1.GetValue(0d);
                    break;
                case "Deviation":
                    this.deviation = st1.GetValue(0d);
                    break;
                case "Quality":
                    this.quality = st1.GetValue(0d);
                    break;
                case "PrimaryActionQuality":
                    this.primaryActionQuality = st1.GetValue(0d);
                    break;
                case "Hint":
                    this.hint = st1.Value;
                    break;
                case "X":
                    this.x = st1.GetValue(0d);
                    break;
                case "Y":
                    this.y = st1.GetValue(0d);
                    break;
                case "RegionId":
                    // The 0L fallback gives a region id of 0 for an unparsable value.
                    this.regionId = st1.GetValue(0L);
                    break;
                case "RegionName":
                    this.regionName = st1.Value;
                    break;
                default:
                    found = false;
                    break;
            }
            return found;
        }

        /// <summary>
        /// Saves the settings to XML.
        /// Called by <see cref="MetadataStore.SaveToXml"/> after <see cref="MetadataStore.SaveToXml"/> has ensured
        /// valid the state of this instance.
        /// Subclasses can override this method to implement the actual saving, but must call the base class implementation!
        /// </summary>
        /// <param name="st">The <see cref="IXStorage"/> to save to.</param>
        protected override void SaveToXmlCore(IXStorage st)
        {
            // The base call must come first, as the summary requires, so the base values are
            // written before the event fields.
            base.SaveToXmlCore(st);

            // Action and Result are always written, even when they are Unspecified or Unknown.
            st.SetConvertedElementValue("Action", this.action);
            st.SetConvertedElementValue("Result", this.result);
            if (primaryActionResult.HasValue)
            {
                st.SetConvertedElementValue("PrimaryActionResult", primaryActionResult.Value);
            }
            if (startPosition.HasValue)
            {
                // Positions are written with 3 as the format argument, for example a value of
                // 12.34567.
                st.SetFormattedElementValue("StartPosition", startPosition.Value, 3);
            }

            if (resultPosition.HasValue)
            {
                st.SetFormattedElementValue("ResultPosition", resultPosition.Value, 3);
            }
            if (deviation.HasValue)
            {
                st.SetFormattedElementValue("Deviation", deviation.Value, 3);
            }
            if (quality.HasValue)
            {
                st.SetFormattedElementValue("Quality", quality.Value, 3);
            }
            if (primaryActionQuality.HasValue)
            {
                st.SetFormattedElementValue("PrimaryActionQuality", primaryActionQuality.Value, 3);
            }
            // An empty hint is not written, so loading it back gives null, not an empty string.
            if (!string.IsNullOrEmpty(hint))
            {
                st.SetElementValue("Hint", hint);
            }
            if (x.HasValue)
            {
                st.SetFormattedElementValue("X", x.Value, 3);
            }
            if (y.HasValue)
            {
                st.SetFormattedElementValue("Y", y.Value, 3);
            }
            if (regionId.HasValue)
            {
                // Region ids are written unformatted because they are whole numbers.
                st.SetElementValue("RegionId", regionId.Value);
            }
            if (!string.IsNullOrEmpty(regionName))
            {
                st.SetElementValue("RegionName", regionName);
            }
        }

        /// <summary>
        /// Gets the path in the XML schema of this store.
        /// </summary>
        protected override string[] GetSchemaPath()
        {
            return new string[] { "FocusActionEvent"};
        }

        /// <summary>
        /// Defines all available result states of a focus action.
        /// </summary>
        public enum FocusActionResult
        {
            /// <summary>
            /// Unknown action result.
            /// </summary>
            Unknown,
            /// <summary>
            /// The action has been executed successfully without a problem.
            /// </summary>
            Success,
            /// <summary>
            /// The action has been executed successfully but the focus quality seems to be too low
            /// compared with the signal quality.
            /// </summary>
            SuccessWithLowQuality,
            /// <summary>
            /// The action execution has failed and the focus drive is probably at a default position.
            /// </summary>
            Failure
        }

        /// <summary>
        /// Defines all available types of focus actions.
        /// </summary>
        public enum FocusActionType
        {
            /// <summary>
            /// Unspecified action type.
            /// </summary>
            Unspecified,
            /// <summary>
            /// Full Software Autofocus.
            /// </summary>
            SoftwareAutofocusRun,
            /// <summary>
            /// Dry Lab Autofocus with an existing objective and hardware features.
            /// </summary>
            HardwareAutofocusRun,
            /// <summary>
            /// The current objective supports a Zenlelio hardware autofocus but it cannot be used for a specific reason.
            /// This is only an indicator that there exists a XYZ objective subtype on the microscope, but for some reason it cannot be used.
            /// </summary>
            HardwareSupportedBySoftwareAutofocusRun,
            /// <summary>
            /// Initial run of the definite focus control (when Focus Stabilization tab is selected).
            /// </summary>
            DefiniteFocusInitialize,
            /// <summary>
            /// Stabilize of definite focus control run (when Focus Stabilization tab is selected manually or automatically before Capture).
            /// </summary>
            DefiniteFocusStabilize,
            /// <summary>
            /// Periodically stabilization of the definite focus control run (Focus Stabilization tab is selected and Periodically executed together with a scan).
            /// </summary>
            DefiniteFocusStabilizePeriodically,
            AutofocusT2
        }
    }
}
