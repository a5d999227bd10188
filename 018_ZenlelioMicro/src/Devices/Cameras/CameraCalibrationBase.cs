/*
 * Removes outdated camera driver names from calibration documents as they are loaded. After the
 * base class reads its storage, the device name goes through one static rewrite step. That step
 * picks a single replacement rule from the first marker substring it finds, applies it with string
 * replacement and logs the conversion. The public constructors forward the document type to the
 * base and then pass the component/property list, position id and device name to Initialize. The
 * protected constructor only forwards the document type and never calls Initialize.
 */
namespace Zenlelio.Micro.Devices.Cameras
{
    using Diagnostics;
    using Imaging;
    using System.Collections.Generic;

    /// <summary>
    /// <para>Kind of a cmponent device property wrapper.</para>
    /// <para>Use a list of peripheral device properties that are always coinciding with camera orientation (e.g. PowerMax.Rotation)</para>
    /// <para>Initialize this list the very first time.</para>
    /// <para>Used for image rotation force calculations.</para>
    /// </summary>
    public class CameraCalibrationBase : CalibrationBase
    {
        /// <summary>
        /// Passes null for both the position id and the device name, so Initialize receives only
        /// the component/property list.
        /// </summary>
        public CameraCalibrationBase(string documentType, IList<string> componentIdAndPropertyList)
            : this(documentType, componentIdAndPropertyList, null, null)
        {
        }

        public CameraCalibrationBase(string documentType, IList<string> componentIdAndPropertyList, string componentIdPosition, string deviceName)
            : base(documentType)
        {
            this.Initialize(componentIdAndPropertyList, componentIdPosition, deviceName);
        }

        protected CameraCalibrationBase(string documentType)
            : base(documentType)
        {
        }

        /// <summary>
        /// Helper method to remove old camera device driver names from IDocumentStyles (see bug 32878)
        /// </summary>
        public static string ReplaceOldCameraName(string oldString)
        {
            // A null name comes back as null, so LoadFromXml can pass an empty DeviceName through
            // without the Contains calls below throwing.
            if (oldString == null)
            {
                return null;
            }

            // The markers are tested in this fixed order and only the first one found is acted on.
            // A name containing two markers gets only the earlier rule, and a name matching none
            // is returned unchanged with nothing logged.
            if (oldString.Contains("AndorIxon"))
            {
                return ReplaceAndorName(oldString);
            }
            
            if (oldString.Contains("CydaVia"))
            {
                return ReplaceCydaViaName(oldString);                
            }

            if (oldString.Contains("Hamamatsu"))
            {
                return ReplaceHamamatsuName(oldString);                
            }

            if (oldString.Contains("Matrox MIL"))
            {
                return ReplaceMatroxName(oldString);
            }

            return oldString;
        }

        #region Protected Methods

        /// <summary>
        /// Reads data from my container.
        /// </summary>
        /// <param name="storage">storage</param>
        protected override void LoadFromXml(IXStorage storage)
        {
            // The rename runs after the base load, so it acts on whatever DeviceName holds once
            // the base has read the storage.
            base.LoadFromXml(storage);
            
            // removes the old camera device names (bug 32878)
            this.DeviceName = ReplaceOldCameraName(this.DeviceName);
        }
        #endregion

        #region Private methods
        private static string ReplaceMatroxName(string oldName)
        {
            // String.Replace swaps every occurrence of the marker. The caller already checked
            // Contains with the same text, so the name always changes here and the log line always
            // reports a real conversion.
            string newName = oldName.Replace("Matrox MIL", "MILCam");
            
            log.InfoFormat("Converted camera name from {0} to {1}", oldName, newName);
            
            return newName;
        }

        private static string ReplaceAndorName(string oldName)
        {
            string newName = oldName.Replace("AndorIxon", "AndorCamIxon");
            
            log.InfoFormat("Converted camera name from {0} to {1}", oldName, newName);
            return newName;
        }

        private static string ReplaceCydaViaName(string oldName)
        {
            string newName = oldName;
            // Only the first matching model branch runs. Each Replace pattern is longer than its
            // Contains test, so a name that has the model code but not the full prefixed pattern
            // passes through unchanged, which is why the comparison below gates the log.
            if (oldName.Contains("MR3"))
            {
                newName = oldName.Replace("CydaViaMR3", "CydaViaMRm3");
            }
            else if (oldName.Contains("MR5"))
            {
                newName = oldName.Replace("CydaViaMR5", "CydaViaMRc5");
            }
            else if (oldName.Contains("HR3"))
            {
                newName = oldName.Replace("CydaViaHR3", "CydaViaHRm3");
            }
            else if (oldName.Contains("HS") && !oldName.Contains("HSm") && !oldName.Contains("HSc"))
            {
                // This branch is skipped when the name already carries the HSm or HSc form.
                // Otherwise an already converted name would gain a second suffix letter: a name
                // ending in HSm would become HSmm.
                newName = oldName.Replace("CydaViaHS", "CydaViaHSm");
            }

            // The log is written only if one of the rules actually altered the string.
            if (newName != oldName)
            {
                log.InfoFormat("Converted camera name from {0} to {1}", oldName, newName);
            }

            return newName;
        }

        private static string ReplaceHamamatsuName(string oldName)
        {
            // The pattern includes the trailing space, so the space is removed together with the
            // marker. A name where the marker is not followed by a space passed the caller's
            // Contains test but comes back unchanged, and is still logged as converted.
            string newName = oldName.Replace("Hamamatsu ", "HDCam");
            
            log.InfoFormat("Converted camera name from {0} to {1}", oldName, newName);
            
            return newName;
        }
        #endregion

        #region Fields
        /// <summary>
        /// A single static logger is shared by all the rename helpers.
        /// </summary>
        private static ILog2 log = Log4NetWrapper.GetLogger(typeof(CameraCalibrationBase));
        #endregion
    }
}
