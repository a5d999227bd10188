/*
 * Fills the OME ObjectiveSettings node from the image's objective settings metadata and links it to
 * the objective by its OME ID. Values the metadata lacks (NaN, an empty or unknown medium) are left
 * unspecified, so the serializer omits them.
 */
namespace Zenlelio.Micro.Processing
{
    using System;

    internal partial class OMESchemaObjectiveSettings
    {
        public void SetFromMetadata(Zenlelio.Micro.Metadata.InstrumentObjectiveSettingsMetadata objectiveSettingsMetadata, string id)
        {
            this.ID = id;

            if (!double.IsNaN(objectiveSettingsMetadata.CorrectionCollar))
            {
                this.CorrectionCollar = (float)objectiveSettingsMetadata.CorrectionCollar;
                this.CorrectionCollarSpecified = true;
            }

            ObjectiveSettingsMedium medium;
            if (!string.IsNullOrEmpty(objectiveSettingsMetadata.Medium) && Enum.TryParse(objectiveSettingsMetadata.Medium, true, out medium))
            {
                this.Medium = medium;
                this.MediumSpecified = true;
            }

            if (!double.IsNaN(objectiveSettingsMetadata.RefractiveIndex))
            {
                this.RefractiveIndex = (float)objectiveSettingsMetadata.RefractiveIndex;
                this.RefractiveIndexSpecified = true;
            }
        }
    }
}
