/*
 * Wraps a whole microscope as one proposal that rules can inspect without any specific light-path
 * node. It numbers itself from a static counter and forwards device queries to the microscope,
 * answering false or null when there is no microscope.
 */
using System;

using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Devices;

namespace Zenlelio.Micro.SmartSetup
{
    public class GeneralProposal : Proposal
    {
        /// <summary>
        /// Shared by all GeneralProposal instances and separate from NodeProposal's counter; ids
        /// start at 1 and grow by one per construction, so they are unique only within this class.
        /// </summary>
        private static int maxId;

        private Microscope microscope;

        /// <summary>
        /// Initializes a new instance of the GeneralProposal class.
        /// </summary>
        public GeneralProposal(Microscope microscope)
        {
            this.Id = maxId = maxId + 1;

            this.microscope = microscope;
        }

        public override string ToString()
        {
            return String.Format(
                "SmartSetup General Proposal"
                );
        }

        public bool HasDevice(string componentId)
        {
            if (this.microscope == null)
            {
                return false;
            }

            return this.microscope.HasDevice(componentId);
        }

        public bool HasDevice(Type deviceType)
        {
            if (this.microscope == null)
            {
                return false;
            }

            return this.microscope.HasDevice(deviceType);
        }

        public LightPathDevice GetDevice(string componentId)
        {
            if (this.microscope == null)
            {
                return null;
            }

            // The as cast yields null whenever the device found is not a LightPathDevice.
            return this.microscope.GetDeviceByLocation(componentId) as LightPathDevice;
        }

        public LightPathDevice GetDevice(Type deviceType)
        {
            if (this.microscope == null)
            {
                return null;
            }

            return this.microscope.GetDeviceByType(deviceType) as LightPathDevice;
        }
    }
}
