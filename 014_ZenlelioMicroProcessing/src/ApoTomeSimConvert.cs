/*
 * Configures the ApoTome conversion's settings and turns one Filter choice into the grating-filter
 * values that the base processing reads. The constructor rebuilds the ProcessingMode and
 * Normalization choice lists and adds a Filter choice. It also loads three resource lists (key,
 * size and components) that are read by a shared index. UpdateMetadata hides Filter when raw data
 * is requested. Before execution, PreExecuteOverride finds the chosen filter among the keys and
 * copies its size and components. It then runs the base pre-execution and logs a warning when a
 * preserved ROI exterior cannot cover the whole output.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Zenlelio.Micro.Processing.Primitives;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing
{
    [FunctionAttribute("ApoTomeSimConvert", Description = "This function processes ApoTome raw data into sectioned and widefield images.")]
    [ImageProcessingAttribute(AffectedImageParts.ImageMetadata | AffectedImageParts.ImageStructure | AffectedImageParts.ImageBounds, CanProcessMultiBlockImages = true)]
    public class ApoTomeSimConvert : ApoTomeProcessing
    {
        public ApoTomeSimConvert()
        {
            // The inherited ProcessingMode entry is removed and added again so that only
            // Sectioned, Widefield and RawData are offered, with Sectioned as the default.
            Metadata.Remove("ProcessingMode");
            var valueData = new MetadataListItemCollection(
                ApoTomeProcessingMode.Sectioned, "@ApoTomeProcessingMode_Sectioned|Sectioned",
                ApoTomeProcessingMode.Widefield, "@ApoTomeProcessingMode_Widefield|Widefield",
                ApoTomeProcessingMode.RawData, "@ApoTomeProcessingMode_RawData|RawData");
            Metadata["ProcessingMode"] = new FunctionPropertyMetadata("ProcessingMode", valueData, ApoTomeProcessingMode.Sectioned, ShowAllMode.ShowNever);
            Metadata["SectionedOrder"].ShowAll = ShowAllMode.ShowAlways;

            Metadata["SABCEpsilon"].ShowAll = ShowAllMode.ShowAlways;
            Metadata["SaturationThreshold"].ShowAll = ShowAllMode.ShowAlways;

            // Filter stands in for editing UseGratingFilter, FilterSize and FilterComponents
            // directly; PreExecuteOverride maps it onto those three properties.
            Metadata.Add(new FunctionPropertyMetadata("Filter", MetadataListItemCollection.ForEnum(typeof(ApoTomeFilter), "ApoTomeFilter"), ApoTomeFilter.Off, ShowAllMode.ShowNever));
            Metadata["UseGratingFilter"].ShowAll = ShowAllMode.ShowAlways;
            Metadata["FilterComponents"].ShowAll = ShowAllMode.ShowAlways;
            Metadata["FilterSize"].ShowAll = ShowAllMode.ShowAlways;

            // Normalization is narrowed in the same way to Clip and Auto, defaulting to Clip.
            Metadata.Remove("Normalization");
            valueData = new MetadataListItemCollection(
                NormalizeMode.Clip, "@Normalization_Clip|Clip",
                NormalizeMode.Auto, "@Normalization_Auto|Auto");
            Metadata.Add(new FunctionPropertyMetadata("Normalization", valueData, NormalizeMode.Clip, ShowAllMode.ShowNever));

            // The properties are seeded from the metadata defaults, so an unconfigured instance
            // matches what the settings show.
            this.Normalization = Metadata["Normalization"].GetDefaultValue<NormalizeMode>();
            this.Filter = Metadata["Filter"].GetDefaultValue<ApoTomeFilter>();

            // The three lists are treated as parallel: entry i of the size and components lists
            // belongs to key i, so the resource must keep them in the same order and of equal
            // length.
            this.filterKeyItems = DeconvolutionApplication.LoadMetaDataFromStringResource("ApoTomeFilter", "Key", "0");
            this.filterSizeItems = DeconvolutionApplication.LoadMetaDataFromStringResource("ApoTomeFilter", "FilterSize", "0");
            this.filterComponentsItems = DeconvolutionApplication.LoadMetaDataFromStringResource("ApoTomeFilter", "FilterComponents", "0");
        }

        [FunctionPropertyAttribute]
        public ApoTomeFilter Filter { get; set; }

        public override void UpdateMetadata()
        {
            base.UpdateMetadata();

            this.Metadata["Filter"].Visibility = ProcessingMode == ApoTomeProcessingMode.RawData ? 
                System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
        }

        protected override void PreExecuteOverride()
        {
            // map filter properties
            this.UseGratingFilter = this.Filter == ApoTomeFilter.Off ? false : true;

            // This is a linear search for the key whose text equals the enum name. If no key
            // matches, FilterSize and FilterComponents keep their previous values, while
            // UseGratingFilter has already been set from Filter alone.
            for (int i = 0; i < this.filterKeyItems.Count; i++)
            {
                if (this.filterKeyItems[i].Value.ToString() == this.Filter.ToString())
                {
                    this.FilterSize = Utilities.PropertyConverter.GetDoubleFromInvariantString(this.filterSizeItems[i].Value.ToString(), 0);
                    // The components entry is read as an integer and cast straight to
                    // FourierFilterComponents, so resource values must use the enum's numeric
                    // values.
                    this.FilterComponents = (FourierFilterComponents)Utilities.PropertyConverter.GetInt32FromString(this.filterComponentsItems[i].Value.ToString(), 0);
                    break;
                }
            }

            // store this before the base class call
            RoiExterior roiExterior = this.RoiExterior;

            // The ROI warning below uses the RoiExterior value captured before this call, not
            // whatever the base leaves in the property.
            base.PreExecuteOverride();

            // issue warning if roi is smaller than image and roiExterior == Preserve 
            if (this.RoiBounds != null && roiExterior == RoiExterior.KeepValues && this.ProcessingMode != ApoTomeProcessingMode.RawData)
            {
                // The output bounds are cloned so the intersection does not change them. If the
                // ROI covers less than the whole output, only a warning is logged and execution
                // continues.
                var overlapBounds = this.Output.Bounds.Clone();
                overlapBounds.Intersect(this.RoiBounds);
                if (!overlapBounds.Matches(this.Output.Bounds))
                {
                    string txt = Localizer.Instance.GetString("RoiExteriorWarning_InvalidRoiExteriorText", "ROI exterior cannot be established.");
                    Diagnostics.LocalEventLog.Instance.Add(new Diagnostics.UserInformation(Diagnostics.UserInformationType.Warning, txt));
                }
            }
        }

        /// <summary>
        /// These fields are filled once in the constructor and are only read by PreExecuteOverride.
        /// </summary>
        MetadataListItemCollection filterKeyItems;
        MetadataListItemCollection filterSizeItems;
        MetadataListItemCollection filterComponentsItems;
    }
}
