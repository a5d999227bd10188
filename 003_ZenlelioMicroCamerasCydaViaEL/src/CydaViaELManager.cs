/*
 * Finds the attached uc480 cameras and publishes their IDs, each reduced by one, as this manager's
 * camera list. The base class then calls CreateCameraCore to build an CydaViaELDriver for each ID.
 * Initialize must run before CameraIds holds anything, and it rebuilds the list on every call.
 */
using System;
using System.Collections.Generic;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Cameras.CydaViaEL
{
    [CameraManager]
    public class CydaViaELManager : CameraManager
    {
        /// <summary>
        /// Subtracted from each driver camera ID, so driver ID 1 becomes list entry 0.
        /// </summary>
        public const int ZenToIDSIndexOffset = 1; // corresponds to UC480_CAMERA_SELECT_MIN value

        private readonly List<int> cameraIds = new List<int>();

        #region ICameraManager

        public override string Description
        {
            get { return "CydaViaEL Manager"; }
        }

        public override string Name
        {
            get { return "CydaViaEL"; }
        }

        public override List<int> CameraIds
        {
            get { return cameraIds; }
        }

        public override bool Initialize()
        {
            cameraIds.Clear();

            try
            {
                UpdateCameraList();
            }
            catch (Exception)
            {
                // On failure the list is left empty and false is returned instead of the
                // exception.
                cameraIds.Clear();
                return false;
            }

            return true;
        }
        #endregion

        #region CameraManager Overrides
        protected override Camera CreateCameraCore(int id)
        {
            return new CydaViaELDriver(this, id); 
        }
        #endregion

        #region IDS Check methods

        private void UpdateCameraList()
        {
            uc480.Types.CameraInformation[] cameraList;
            uc480.Defines.Status status = uc480.Info.Camera.GetCameraList(out cameraList);

            // A non-success status becomes an exception so that Initialize can catch it and report
            // false.
            if (status != uc480.Defines.Status.Success)
                throw new Exception("GetCameraList returned " + status);

            foreach (uc480.Types.CameraInformation camInfo in cameraList)
                cameraIds.Add((int)camInfo.CameraID - ZenToIDSIndexOffset);
        }

        #endregion
    }
}
