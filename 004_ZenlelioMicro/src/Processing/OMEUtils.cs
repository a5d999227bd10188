/*
 * Copies the manufacturer, model, serial number and lot number from application manufacturer
 * metadata onto an OME schema manufacturer object that the caller has already created, filling
 * only the fields that have a value.
 */
namespace Zenlelio.Micro.Processing {
    using Zenlelio.Micro.Metadata;

    /// <summary>
    /// Provides additional helpers for the OME standard.
    /// </summary>
    internal static class OMEUtils {
        /// <summary>
        /// Takes a ManufacturerMetadata and initializes a OMESchemaManufacturerSpec.
        /// </summary>
        /// <param name="manufacturerMetadata">ManufacturerMetadata.</param>
        /// <param name="omeManufacturer">An ome manufacturer.</param>
        public static void ManufacturerToOMEManufacturer(ManufacturerMetadata manufacturerMetadata, OMESchemaManufacturerSpec omeManufacturer) {
            // Each field is copied only when it is non-empty, so null or empty source values leave
            // whatever the target already holds instead of overwriting it with blanks.
            if (!string.IsNullOrEmpty(manufacturerMetadata.Manufacturer)) {
                omeManufacturer.Manufacturer = manufacturerMetadata.Manufacturer;
            }

            if (!string.IsNullOrEmpty(manufacturerMetadata.Model)) {
                omeManufacturer.Model = manufacturerMetadata.Model;
            }

            if (!string.IsNullOrEmpty(manufacturerMetadata.SerialNumber)) {
                omeManufacturer.SerialNumber = manufacturerMetadata.SerialNumber;
            }

            if (!string.IsNullOrEmpty(manufacturerMetadata.LotNumber)) {
                omeManufacturer.LotNumber = manufacturerMetadata.LotNumber;
            }
        }
    }
}
