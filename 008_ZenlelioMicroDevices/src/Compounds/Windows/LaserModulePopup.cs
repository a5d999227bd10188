/*
 * Sets up the laser module popup window: it creates the control and a LaserModuleViewModel, fills
 * in the sub view models for the shutter, filter changer, AOTF1 and AOTF2, and then attaches a new
 * LaserModule device. Each sub device is built fresh and connected, and it only gets a sub view
 * model when its configuration reports it is available. InitializeSubViewModels runs again
 * whenever the device configuration changes. If the microscope was not yet initialized when the
 * window was created, it also runs again when the initialization state changes. On later runs, an
 * existing sub view model is kept and only its Device is swapped, so controls stay bound to the
 * same instances.
 */
using System;
using System.Diagnostics.CodeAnalysis;

using System.Windows;

using Zenlelio.Micro.Devices.Compounds.Controls;
using Zenlelio.Micro.Devices.Compounds.ViewModels;
using Zenlelio.Micro.Devices.Mtb;
using Zenlelio.Micro.Devices.Mtb.ViewModels;
using Zenlelio.Micro.Devices.Windows;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;


namespace Zenlelio.Micro.Devices.Compounds.Windows
{
    [WindowAttribute ( "LaserModule", false )]
    public class LaserModulePopup : DeviceElementWindow
    {
        #region Public Methods


        /// <summary>
        /// The order matters: the sub view models are filled before ViewModel is assigned and
        /// before the device is attached, and base.InitializeWindow runs last, once both exist.
        /// </summary>
        public override void InitializeWindow ()
        {
            Control = new LaserModuleControl ();
            Control.Uid = ( "LaserModule_LaserModulePopup_WindowUid" );
            LaserModuleViewModel viewModel = new LaserModuleViewModel ();

            // Initialize Sub ViewModels ASAP, at least before attaching devices, then attach device.
            InitializeSubViewModels ( viewModel );

            ViewModel = viewModel;
            // This goes through the Attach override below, which forwards to Attach<LaserModule>.
            Attach ( new LaserModule () );

            // The handler is only subscribed when initialization is still pending. It rebuilds the
            // sub view models and then refreshes the device-dependent visuals.
            if ( !DeviceManager.Instance.IsMicroscopeInitialized )
            {
                DeviceManager.Instance.MicroscopeInitializationStateChanged += DeviceManager_MicroscopeInitializationStateChanged;
            }

            base.InitializeWindow ();
        }



        /// <summary>
        /// Forwards to the typed overload with LaserModule as the expected device type.
        /// </summary>
        public override void Attach ( object data )
        {
            Attach<LaserModule> ( data );
        }

        #endregion Public Methods

        #region Interface maker

        // This method can be called more than once!
        internal static void InitializeSubViewModels ( LaserModuleViewModel laserModuleViewModel )
        {
            // This also covers a ViewModel that is not a LaserModuleViewModel, because callers
            // pass the result of an "as" cast.
            if ( laserModuleViewModel == null )
            {
                return;
            }


            // ConnectComplete is called before Configuration.IsAvailable is read. When a device is
            // unavailable, any sub view model already set is left unchanged rather than cleared.
            LaserModuleShutter shutter = new LaserModuleShutter ();
            shutter.ConnectComplete ();
            if ( shutter.Configuration.IsAvailable )
            {
                // A new sub view model is created only on the first run. Later runs replace just
                // its Device with the freshly connected instance.
                if ( laserModuleViewModel.Shutter == null )
                {
                    LaserModuleShutterViewModel shutterViewModel = new LaserModuleShutterViewModel ();
                    shutterViewModel.Device = shutter;
                    laserModuleViewModel.Shutter = shutterViewModel;
                }
                else
                {
                    laserModuleViewModel.Shutter.Device = shutter;
                }
            }
            LaserModuleFilterChanger filterChanger = new LaserModuleFilterChanger ();
            filterChanger.ConnectComplete ();
            if ( filterChanger.Configuration.IsAvailable )
            {
                if ( laserModuleViewModel.FilterChanger == null )
                {
                    LaserModuleFilterChangerViewModel filterChangerViewModel = new LaserModuleFilterChangerViewModel ();
                    filterChangerViewModel.Device = filterChanger;
                    laserModuleViewModel.FilterChanger = filterChangerViewModel;
                }
                else
                {
                    laserModuleViewModel.FilterChanger.Device = filterChanger;
                }
            }
            AOTF1 aotf1 = new AOTF1 ();
            aotf1.ConnectComplete ();
            if ( aotf1.Configuration.IsAvailable )
            {
                if ( laserModuleViewModel.AOTF1 == null )
                {
                    AOTF1ViewModel aotf1ViewModel = new AOTF1ViewModel ();
                    aotf1ViewModel.Device = aotf1;
                    laserModuleViewModel.AOTF1 = aotf1ViewModel;
                }
                else
                {
                    laserModuleViewModel.AOTF1.Device = aotf1;
                }
                // This runs on every call, including when the AOTF1 view model is reused, so its
                // own sub view models and sub devices are rebuilt against DeviceManager.Instance
                // each time.
                laserModuleViewModel.AOTF1.InitializeSubViewModels ();
                laserModuleViewModel.AOTF1.ConnectSubDevices ( DeviceManager.Instance );
            }

            AOTF2 aotf2 = new AOTF2 ();
            aotf2.ConnectComplete ();
            if ( aotf2.Configuration.IsAvailable )
            {
                if ( laserModuleViewModel.AOTF2 == null )
                {
                    AOTF2ViewModel aotf2ViewModel = new AOTF2ViewModel ();
                    aotf2ViewModel.Device = aotf2;
                    laserModuleViewModel.AOTF2 = aotf2ViewModel;
                }
                else
                {
                    laserModuleViewModel.AOTF2.Device = aotf2;
                }
                // Rebuilds AOTF2's own sub view models and sub devices on every call, the same way
                // as for AOTF1.
                laserModuleViewModel.AOTF2.InitializeSubViewModels ();
                laserModuleViewModel.AOTF2.ConnectSubDevices ( DeviceManager.Instance );
            }
        }


        /// <summary>
        /// The sub view models are rebuilt before the base handler runs, so the base sees the
        /// updated availability.
        /// </summary>
        protected override void Device_ConfigurationChanged ( object sender, EventArgs e )
        {
            InitializeSubViewModels ( ViewModel as LaserModuleViewModel );
            base.Device_ConfigurationChanged ( sender, e );
        }


        /// <summary>
        /// The bool in e is ignored: the sub view models are rebuilt and the visuals refreshed
        /// whichever way the state changed.
        /// </summary>
        private void DeviceManager_MicroscopeInitializationStateChanged ( object sender, EventArgs<bool> e )
        {
            if ( DeviceManager.Instance.IsMicroscopeInitialized )
            {
                DeviceManager.Instance.MicroscopeInitializationStateChanged -= DeviceManager_MicroscopeInitializationStateChanged;
            }
            InitializeSubViewModels ( ViewModel as LaserModuleViewModel );
            SetDeviceDependentVisuals ();
        }


        #endregion Interface maker
    }

}
