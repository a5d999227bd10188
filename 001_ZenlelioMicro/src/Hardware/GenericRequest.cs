/*
 * Dispatches service requests by the original request's Id. A few names are handled directly
 * through the service, hardware and interaction managers; any other id goes to every registered
 * experiment controller. Initialization also sets the UI culture from the requested language,
 * publishes a microscope state built from the hardware manager's outcome, and then passes the
 * request on to the controllers as well.
 */
using System;
using System.Collections.Concurrent;
using System.Globalization;

using Zenlelio.Micro.AcquisitionEngine;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Devices;

namespace Zenlelio.Micro.Hardware
{
	public class GenericRequest : RequestBase
	{
		internal GenericRequest(ConcurrentBag<IExperimentController> controllers, ServiceRequest originalRequest)
			: base(originalRequest)
		{
			this.controllers = controllers;
		}

		public override bool PerformCore()
		{
			switch (this.OriginalRequest.Id)
			{
				case "InitializeService":
					// LanguageId must be a culture name CultureInfo accepts; otherwise
					// construction throws before hardware initialization starts.
					InitializeServiceData initData = this.GetData<InitializeServiceData>();
                    // Sync gui culture with Hardware culture
                    Localizer.CurrentUICulture = new CultureInfo(initData.LanguageId);

                    ServiceManager.Instance.InitializeHardware(initData);

                    // Take hardware version for gui window.
                    string version = HardwareManager.Instance.Version;
                    // Ready with version information only when the hardware is initialized and no
                    // error text is set; in every other case the state carries the error text as
                    // it stands.
                    string error = HardwareManager.Instance.Error;

                    // Take microscope service state for gui.
                    ServiceRequestState serviceState = HardwareManager.Instance.IsInitialized ? 
                        string.IsNullOrEmpty(error)
                            ? new ServiceRequestState("Microscope", ServiceRequestStateType.Ready, new ServiceInformationData("0.0.0", version))
                            : new ServiceRequestState("Microscope", error)
                            : new ServiceRequestState("Microscope", error);

                    // Publish microscope service state which may imply version.
                    ServiceManager.Instance.TakeServiceRequestStateAsync(this, serviceState);

					// Controllers are called after the state has been queued, whether or not
					// initialization succeeded.
					foreach (IExperimentController controller in this.controllers)
					{
						IExperimentController expControler = controller;
						expControler.PerformRequest(this);
					}
					break;
				case "UninitializeService":
					ServiceManager.Instance.UninitializeHardware();
					break;
				case "GetHardwareSetting":
					HardwareManager.Instance.UpdateClientWithFullHardwareSetting(this);
					break;
				case "GetMicroscopeConfiguration":
					HardwareManager.Instance.UpdateClientWithMicroscopeConfiguration(this);
					break;
				case "GetDevicesConfigurations":
					HardwareManager.Instance.UpdateClientWithDevicesConfiguration(this);
					break;
				case "CalibrationChanged":
					InteractionManager.Instance.CalibrationDataChanged();
					break;
				default:
                    // Unknown ids are not rejected: every controller receives the request and
                    // decides whether it applies. A ConcurrentBag has no defined enumeration
                    // order, so controllers cannot rely on being called in any order.
                    foreach (IExperimentController controller in this.controllers)
                    {
                        IExperimentController expControler = controller;
                        expControler.PerformRequest(this);
                    }
                    break;
			}

			return true;
		}

		private readonly ConcurrentBag<IExperimentController> controllers;
	}
}
