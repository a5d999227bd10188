using System;
using System.Collections.Generic;

namespace Zenlelio.Micro
{
	/// <summary>
	/// Interface provides methods for software licenses.
	/// </summary>
	internal interface ILicensingLayer
	{
		/// <summary>
		/// Consume a feature.
		/// </summary>
		/// <param name="feature"><see cref="ZENLicenseID"/></param>
		/// <param name="version">Version of the license.</param>
		/// <returns>True if license was found. False if not found.</returns>
		bool Consume(string feature, string version);

		/// <summary>
		/// Release a license.
		/// </summary>
		/// <param name="feature"></param>
		void Release(string feature);

		/// <summary>
		/// Gets a list of all licenses that are available.
		/// </summary>
		List<LicensingLayerFeature> AvailableFeatures { get;  }

        /// <summary>
        /// List of all currently consumed features.
        /// </summary>
        List<LicensingLayerFeature> ConsumedFeatures { get; }

        /// <summary>
        /// Enable debug log.
        /// </summary>
        /// <param name="path">Log file path.</param>
        /// <param name="fileName">Log file name.</param>
        void EnableDebugLog(string path, string fileName);
    }
}
