using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using System.ServiceProcess;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Win32;

namespace Zenlelio.Micro
{
	/// <summary>
	/// Zenlelio Processing Licensor
	/// This singleton manages license information
	/// </summary>
	public static class Licensor
	{
		#region Members

		/// <summary>
		/// The license manager
		/// </summary>
		private static LicensingLayerWrapper licensingLayerWrapper;

		/// <summary>
		/// Specifies if the licensing system uses Flexera
		/// </summary>
		private static bool? isFlexeraAvailable;

		/// <summary>
		/// Cached number of available licenses
		/// </summary>
		private static int? flexeraLicenseCount;

		/// <summary>
		/// Cached host id
		/// </summary>
		private static string hostID;

		/// <summary>
		/// Determines whether licensing is enabled or disabled
		/// </summary>
		private static bool disableLicensor = false;

		/// <summary>
		/// Cached features offered by the licensing layer
		/// </summary>
		private static List<LicensingLayerFeature> availableFeatures;

		#endregion
		#region Caches

		/// <summary>
		/// Returns the HostID of the local computer. Cannot be cached locally (even not once) due to network hardware swapping!
		/// </summary>
		/// <value>
		/// The host ID.
		/// </value>
		public static string HostID
		{
			get
			{
				IsFlexeraAvailable();

				return hostID;
			}
		}

		/// <summary>
		/// Gets a value indicating whether [disable licensor].
		/// </summary>
		/// <value>
		///   <c>true</c> if [disable licensor]; otherwise, <c>false</c>.
		/// </value>
		public static bool DisableLicensor
		{
			get
			{
				return disableLicensor;
			}

			set
			{
				disableLicensor = value;
			}
		}

		/// <summary>
		/// The licensing layer can check an available license in between a license use period.
		/// So we are able to warn the consumer that the license will not be available anymore after the next restart.
		/// </summary>
		/// <returns>Returns true if an available license is no longer available.</returns>
		public static bool IsAFeatureConsumedButNoLongerAvailable()
		{
			if (consumedFeatures.Count > 0)
			{
				licensingLayerWrapper.SendHeartbeat();
                if (licensingLayerWrapper.VerifyFeatureState(consumedFeatures[0].Feature) != (int)LICENSE_CHECKOUT_RETVAL.CKOUTFEAT_AVAILABLE)
				{
					return true;
				}
			}

			return false;
		}

		#endregion
		#region IsLicensed
		/// <summary>
		/// Test whether a license is available and will deduct it from number of licenses
		/// </summary>
		/// <param name="licenseID">The license ID.</param>
		/// <param name="version"></param>
		/// <returns>if the specified license available and not yet taken by a feature</returns>
		/// <param name="expireDays">Out: Days until a license will expire in the future.</param>
		public static bool IsLicensed(string licenseID, string version, ref long expireDays)
		{
			bool isLicensed;
			if (disableLicensor == false && IsFlexeraAvailable())
			{
				isLicensed = FromFlexera(licenseID, version, ref expireDays);
			}
			else
            {
                isLicensed = false;
            }

			return isLicensed;
		}
		#endregion



        /// <summary>
        /// Empty internal caches and all states to save unmanaged ressources
        /// </summary>
        public static void Uninitialize()
        {
            if (licensingLayerWrapper != null)
            {
                licensingLayerWrapper.Uninitialize();
                licensingLayerWrapper = null;
            }

            hostID = String.Empty;
            disableLicensor = false;
            availableFeatures = null;
            consumedFeatures.Clear();
            flexeraLicenseCount = null;

            isFlexeraAvailable = null;
        }
                
        #region Lazy init
        /// <summary>
		/// Method is invoked first time for getting the HostID or the do a license check.
		/// </summary>
		private static bool IsFlexeraAvailable()
		{
			if (!isFlexeraAvailable.HasValue)
			{
                isFlexeraAvailable = false;

				// Check if CommonLicensingLayer is available and if not fire a message to the LocalEventLog
                String dllName = ((IntPtr.Size > 4) ? "CommonLicensingLayer64.dll" : "CommonLicensingLayer32.dll");
                IntPtr wrapperDll = NativeMethods.LoadLibrary(dllName);
                if (wrapperDll == IntPtr.Zero)
                {
                    LocalEventLog.Instance.Add(LocalEventType.Warning, String.Format("Licensor: {0} not found", dllName));

                    return isFlexeraAvailable.Value;
                }

                // Check if libFNP is available and if not fire a message to the LocalEventLog
                String lpFPNdllName = (IntPtr.Size > 4) ? "CommonLicensingLayer64_libFNP.dll" : "CommonLicensingLayer32_libFNP.dll";
                IntPtr FPNdll = NativeMethods.LoadLibrary(lpFPNdllName);
                if (FPNdll == IntPtr.Zero)
                {
                    LocalEventLog.Instance.Add(LocalEventType.Warning, String.Format("Licensor: {0} not found", lpFPNdllName));

                    return isFlexeraAvailable.Value;
                }

				// Must use the 64 view to ensure we are setting the 64 bit global var
				RegistryKey localMachine64Reg = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
				if (localMachine64Reg == null)
				{
					return isFlexeraAvailable.Value;
				}

				// Construct the environment variable that needs to be set: The search path for the license file
				String envVarName = "ZENLELIO_LICENSE_FILE";

				// First we check if someone else has already defined the Zenlelio license location within the registry (i.e. person who created image)
				// If we lookup "HKLM\SOFTWARE\FLEXlm License Manager" and it exists get the value from "ZENLELIO_LICENSE_FILE"
				Object licRegValue = null;
				RegistryKey flexLMKey = localMachine64Reg.OpenSubKey("SOFTWARE\\FLEXlm License Manager");
				if (flexLMKey != null)
				{ 
					licRegValue = flexLMKey.GetValue(envVarName);
				}

				// Well, let us construct our license folder path
				if (licRegValue == null)
				{
					licRegValue = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Zenlelio\\License");
				}

				// Currently I don't know if "HKEY_LOCAL_MACHINE" is fixed but I sincerely hope continuing using the
				// default key HKEY_CURRENT_USER would cause unexpected results!
				RegistryKey currUser64Key = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64);
				if (currUser64Key.OpenSubKey("SOFTWARE\\FLEXlm License Manager") != null)
				{
					// Delete all old keys including sub keys
					currUser64Key.DeleteSubKeyTree("SOFTWARE\\FLEXlm License Manager");
				}

				// Create new and empty FLEXlm Tree
				RegistryKey flexLMTree = currUser64Key.CreateSubKey("SOFTWARE\\FLEXlm License Manager");
				if (flexLMTree == null)
				{
					return isFlexeraAvailable.Value;
				}

				// Add part of our license environment variable to FLEXlm Structure
				// What a crappy way! It seems not to be possible to change the real environment variable (within the current XP Session) using the methods basically provided by .Net
				// This is much more stable than adding it to all environment variables and therefore waiting for a restart of explorer.exe (or even a complete system reboot, which is absolutely not possible)
				flexLMTree.SetValue(envVarName, licRegValue, RegistryValueKind.String);


				// Finally we try to get the Service running, so it can respond to queries
				// but only if it is installed
                String licensingServiceName = (IntPtr.Size > 4) ? "FLEXnet Licensing Service 64" : "FLEXnet Licensing Service";
				bool bFoundService = false;
				var services = ServiceController.GetServices();
				foreach (var service in services)
				{
					if (service.ServiceName == licensingServiceName)
					{
						bFoundService = true;
						break;
					}
				}
				if (!bFoundService)
				{				
					// Licensing service is not installed, fire a message to the LocalEventLog
					LocalEventLog.Instance.Add(LocalEventType.Warning, "Licensor: FLEXlm Licensing Service not found! Maybe it is not installed.");
					return isFlexeraAvailable.Value;		
				}

                licensingLayerWrapper = new LicensingLayerWrapper();
				isFlexeraAvailable = licensingLayerWrapper.Initialize();
				hostID = licensingLayerWrapper.HostID;
            }

			return isFlexeraAvailable.Value;
		}
        #endregion

        #region Flexera	
        /// <summary>
		/// Tries the get license from flexera.
		/// </summary>
		/// <param name="licenseID">The license ID.</param>
		/// <param name="version"></param>
		/// <returns>if license available FALSE otherwise</returns>
		/// <param name="expireDays">Out: Days until a license will expire in the future.</param>
		private static bool FromFlexera(string licenseID, string version, ref long expireDays)
		{
			if (!flexeraLicenseCount.HasValue)
			{
                flexeraLicenseCount = licensingLayerWrapper.AvailableFeatureCount;
			}

			if (flexeraLicenseCount <= 0)
			{
				// No more licenses available
				return false;
			}

			// If we have already got a license for the requested license ID, license string is _valid by default_!
			foreach (var consumedFeature in consumedFeatures)
			{
				if (consumedFeature.Feature == licenseID && consumedFeature.Version == version)
				{
					expireDays = consumedFeature.ExpireDays;
					return true;
				}
			}

            if (availableFeatures == null)
            {
                availableFeatures = licensingLayerWrapper.AvailableFeatures;
                if (availableFeatures == null || availableFeatures.Count < 1)
                {
                    flexeraLicenseCount = 0;
                    return false;
                }
            }
						
            LicensingLayerFeature lf = null;
            foreach (var feature in availableFeatures)
            {
                if (feature.Feature == licenseID)
                {
                    foreach (var ver in feature.Versions)
                    {
                        if (ver == version)
                        {
                            lf = feature;
                            break;  // found
                        }
                    }
                    break;
                }
            }

            if (lf == null)
            {
                return false;   // no matching feature found!
            }

            bool valid = licensingLayerWrapper.ConsumeKeys(licenseID, version, ref expireDays);
            if (valid)
            {
                // Copy over the consumed feature
                lf.Version = version;
                lf.ExpireDays = expireDays;
                consumedFeatures.Add(lf);
            }

            return valid;
		}
		#endregion

        private static List<LicensingLayerFeature> consumedFeatures = new List<LicensingLayerFeature>();
	}
}
