/*
 * Provides the single object that macros and outside COM clients use to reach the application. Its
 * properties hand out the windows, processing, acquisition, device, analysis, measurement and
 * object-factory facades, each created on first read and then reused, while Application is taken
 * from the core wrapper. As an application module, it announces its script names to the editor's
 * IntelliSense when the user interface starts and makes itself the static instance. When the macro
 * environment is licensed, it also registers in the running object table so other processes can
 * obtain it, and shutdown revokes that registration with the cookie stored at registration time.
 * Deriving from StandardOleMarshalObject makes COM calls from other apartments go through the
 * standard marshaler to the thread that created the object.
 */
namespace Zenlelio.Micro.Scripting
{
    using System;
    using System.ComponentModel;
    using System.Reflection;
    using System.Runtime.InteropServices;

    using Zenlelio.Micro;
    using Zenlelio.Micro.Win32;

    using Zenlelio.Micro.Reflection;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using Zenlelio.Micro.Scripting.Core;
    using Zenlelio.Micro.Controls;

    using System.Runtime.InteropServices.ComTypes;

    /// <summary>
    /// ZenWrapperLM base class.
    /// </summary>
    [PlugIn(typeof(IApplicationModule))]
    public sealed class ZenWrapperLM : StandardOleMarshalObject, IApplicationModule
    {
        /// <summary>
        /// Set either by the first read of Instance or by InitializeWithUI, which overwrites it
        /// with the module the host created; only the object assigned there is the one registered
        /// for COM.
        /// </summary>
        private static ZenWrapperLM instance = null;

        private ZenWindows windows;
        private ZenProcessingLM processing;
        private ZenAcquisitionLM acquisition;
        private ZenDevicesLM devices;
        private ZenCommand command;
        private AnalyzerWrapper analyzing;
        private ZenMeasurement measurement;
        private ZenObjectFactory objectFactory;

        /// <summary>
        /// Cookie filled in by RegisterActiveObject and needed by RevokeActiveObject to remove
        /// exactly this registration; it means nothing while registeredSuccessfully is false.
        /// </summary>
        private int mdwRegister = 0;
        private bool registeredSuccessfully = false;

        /// <summary>
        /// ZenWrapperLM constructor.
        /// </summary>
        public ZenWrapperLM()
            : base()
        {
        }



        /// <summary>
        /// ZenWrapperLM destructor.
        /// </summary>
        ~ZenWrapperLM()
        {
        }

        /// <summary>
        /// Provides access to ZenWrapperLM instance.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static ZenWrapperLM Instance
        {
            get
            {
                // Creates a fresh wrapper when none exists yet; a reference obtained this way
                // before InitializeWithUI runs is a different object from the one that later
                // replaces it in the field and gets registered.
                if (instance == null)
                {
                    instance = new ZenWrapperLM();
                }

                return instance;
            }
        }

        /// <summary>
        /// Provides access to ZenWindows.
        /// </summary>
        public ZenWindows Windows
        {
            get
            {
                // Like the other facade getters below, the object is built on the first read and
                // the same one is returned afterwards, so any state a facade keeps persists across
                // macro calls on this wrapper.
                if (windows == null)
                {
                    windows = new ZenWindows();
                }

                return windows;
            }
        }

        /// <summary>
        /// Provides access to ZenApplication.
        /// </summary>
        public ZenApplication Application
        {
            get
            {
                // Not cached here: every read goes to the core wrapper, so this reflects whatever
                // application object the core holds at that moment.
                return ZenWrapperCore.Instance.Application;
            }
        }

        /// <summary>
        /// Provides access to ZenProcessingLM.
        /// </summary>
        public ZenProcessingLM Processing
        {
            get
            {
                if (processing == null)
                {
                    processing = new ZenProcessingLM();
                }

                return processing;
            }
        }

        /// <summary>
        /// Provides access to AnalyzerWrapper.
        /// </summary>
        public AnalyzerWrapper Analyzing
        {
            get
            {
                if (analyzing == null)
                {
                    analyzing = new AnalyzerWrapper();
                }

                return analyzing;
            }
        }

        /// <summary>
        /// Provides access to ZenMeasurement.
        /// </summary>
        public ZenMeasurement Measurement
        {
            get
            {
                if (measurement == null)
                {
                    measurement = new ZenMeasurement();
                }

                return measurement;
            }
        }

        /// <summary>
        /// Provides access to ZenAcquisitionLM.
        /// </summary>
        public ZenAcquisitionLM Acquisition
        {
            get
            {
                if (acquisition == null)
                {
                    acquisition = new ZenAcquisitionLM();
                }

                return acquisition;
            }
        }

        /// <summary>
        /// Provides access to ZenDevicesLM.
        /// </summary>
        public ZenDevicesLM Devices
        {
            get
            {
                if (devices == null)
                {
                    devices = new ZenDevicesLM();
                }

                return devices;
            }
        }

        /// <summary>
        /// Provides access to ObjectFactory.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public ZenObjectFactory ObjectFactory
        {
            get
            {
                if (objectFactory == null)
                {
                    objectFactory = new ZenObjectFactory();
                }

                return objectFactory;
            }
        }

        #region IApplicationModule Members


        /// <summary>
        /// No work is done at this stage; the module does all its setup in InitializeWithUI.
        /// </summary>
        void IApplicationModule.InitializeBeforeUI()
        {
        }

        /// <summary>
        /// Order matters here: the IntelliSense names are added first, then the static instance is
        /// replaced by this module before being handed to RegisterActiveObject, so Instance and the
        /// registered object are the same.
        /// </summary>
        void IApplicationModule.InitializeWithUI()
        {
            // Two assembly names are needed because the names below resolve in different
            // assemblies: Zen, ZenCameraSetting and ZenImage are looked up in this assembly, and
            // the rest in the assembly of the core wrapper.
            var assemblyName = GetType().Assembly.FullName;
            var iapiAssemblyName = ZenWrapperCore.Instance.GetType().Assembly.FullName;
            
            // Add special objects for the api intellisens
            Zenlelio.Micro.ScriptEditor.Scripting.CodeParser.SpecialIntellisenseModule.AddSpecialIntellisenseObject("Zen", MemberTypes.Property, assemblyName);
            Zenlelio.Micro.ScriptEditor.Scripting.CodeParser.SpecialIntellisenseModule.AddSpecialIntellisenseObject("ZenCameraSetting", MemberTypes.Constructor, assemblyName);
            Zenlelio.Micro.ScriptEditor.Scripting.CodeParser.SpecialIntellisenseModule.AddSpecialIntellisenseObject("ZenExperiment", MemberTypes.Constructor, iapiAssemblyName);
            Zenlelio.Micro.ScriptEditor.Scripting.CodeParser.SpecialIntellisenseModule.AddSpecialIntellisenseObject("ZenFeatureSubset", MemberTypes.Constructor, iapiAssemblyName);
            Zenlelio.Micro.ScriptEditor.Scripting.CodeParser.SpecialIntellisenseModule.AddSpecialIntellisenseObject("ZenFeatureSet", MemberTypes.Constructor, iapiAssemblyName);
            Zenlelio.Micro.ScriptEditor.Scripting.CodeParser.SpecialIntellisenseModule.AddSpecialIntellisenseObject("ZenGraphics", MemberTypes.Constructor, iapiAssemblyName);
            Zenlelio.Micro.ScriptEditor.Scripting.CodeParser.SpecialIntellisenseModule.AddSpecialIntellisenseObject("ZenHardwareSetting", MemberTypes.Constructor, iapiAssemblyName);
            // The only entry with two names: this overload takes ZenImageLM alongside the script
            // name ZenImage and resolves against this assembly rather than the core one.
            Zenlelio.Micro.ScriptEditor.Scripting.CodeParser.SpecialIntellisenseModule.AddSpecialIntellisenseObject("ZenImage", "ZenImageLM", MemberTypes.Constructor, assemblyName);
            Zenlelio.Micro.ScriptEditor.Scripting.CodeParser.SpecialIntellisenseModule.AddSpecialIntellisenseObject("ZenImageAnalysisSetting", MemberTypes.Constructor, iapiAssemblyName);
            Zenlelio.Micro.ScriptEditor.Scripting.CodeParser.SpecialIntellisenseModule.AddSpecialIntellisenseObject("ZenMeasurementSequenceSetting", MemberTypes.Constructor, iapiAssemblyName);
            Zenlelio.Micro.ScriptEditor.Scripting.CodeParser.SpecialIntellisenseModule.AddSpecialIntellisenseObject("ZenTable", MemberTypes.Constructor, iapiAssemblyName);
            Zenlelio.Micro.ScriptEditor.Scripting.CodeParser.SpecialIntellisenseModule.AddSpecialIntellisenseObject("ZenWindow", MemberTypes.Constructor, iapiAssemblyName);
            Zenlelio.Micro.ScriptEditor.Scripting.CodeParser.SpecialIntellisenseModule.AddSpecialIntellisenseObject("ZenDisplaySetting", MemberTypes.Constructor, iapiAssemblyName);

            /*
             * Zen has to be registered in the running object table (ROT) to enable support of macrorecorder and macro (scripting)
             * feature of Zen. To fully support everything the LM assembly takes place also in a special registration. 
             * So registration of ZenWrapperIAPI is not assigned to ZenWrapperLM. So iapi is not registered, cause of api extension feature.
             * 
             * Exceptions will cause invalid macros and invalid macro recording (if the exception appears in recorder service).
             * 
             * The registered instance for macrorecorder and macro will be the lm instance. The lm instance is only single (not more than one!!).
             * 
             * The instance will be generated. Because by assembly load zen is not initialized yet. After gen the instance will be registered.
             * So zen can be accessed by macro via this registration (in core the member 'instance' will be returend later in 'Zen' property)
             * If someone use the getter in 'RunApplication' (RunApplication must use dispInvoke, and hence the registration, don't forget this so it will cause invalid proxy error)
             * he will get the lm instance registered. From now on only instance must be used. Dispatching by dispinvoke is an different system to
             * access instance! Don't mix this up!
             * 
             */
            instance = this;

            // Register capability is needed for Macro (9106) and RecordMacro (9107) for running the macro. This registration is not available in main window UI.
            if (Zenlelio.Micro.ZENLicensor.Instance.IsEnabledMacroEnvironment)
            {
                /* Hier wird ein der Eindeutigkeit dienender 128-Bit Wert, die sogenannte Globally unique Identifier, kurz GUID errechnet, dieser wird immer über den Typ errechnet. 
                 * Hier wird der Typ des Empfängers errechnet. d.h. der Empfänger (in unserem Fall ist das Zen) hat einen einzigartigenen Registrierungswert, 
            	 * und dieser ist der dann der Schlüssel, dass im Weiteren die Kommunikation aufbaut.
                 */
                Guid uneindeutigeSchluesselZenWrapperLM = Marshal.GenerateGuidForType(typeof(ZenWrapperLM));
    	
                // Sollen nun Objekte für andere Anwendungen 'sichtbar' gemacht werden, werden sie im Zen Beispiel mittels der Funktion RegisterActiveObject registriert:
                int hr = NativeMethods.RegisterActiveObject(ZenWrapperLM.instance, ref uneindeutigeSchluesselZenWrapperLM, 0, ref mdwRegister);
                // Marshal.GenerateGuidForType returns the type's GuidAttribute value if one is
                // present and otherwise computes a GUID deterministically from the type, so the
                // key is the same on every run. The flag value 0 requests a strong registration,
                // and an HRESULT of 0 (S_OK) is the only result treated as success.
                if (hr == 0)
                {
                    // Recorded so that UnitializeWithUI revokes only a registration that actually
                    // exists; on failure, or when the macro environment is not enabled, no entry
                    // is made and nothing is revoked later.
                    registeredSuccessfully = true;
                }
            }
        }

        /// <summary>
        /// Only the module that is the current static instance revokes, because only that object
        /// can have been registered; another ZenWrapperLM created earlier through Instance has
        /// nothing to remove.
        /// </summary>
        void IApplicationModule.UnitializeWithUI()
        {
            /* 
             * Revoking the registration needs only the registration who is used.
             * Assume Zen is the GUID manager or object manager and the registration who was established is registered with GUID and instance a key value pair.
             * Than revoking having to break the connection to a specific object and ist GUID in the registry. For that we us the key value mdwRegister.
             * After revoking the given key value will be invalidated.
             * Another approach must be taken using GUID and the passed object, perhaps for multi-registration task of the revoking system.
             */
            if (this == instance)
            {
                // The cookie alone identifies the entry to remove, and the second argument is
                // reserved and passed as zero; instance and the cookie are left unchanged
                // afterwards.
                if (registeredSuccessfully)
                    NativeMethods.RevokeActiveObject(mdwRegister, System.IntPtr.Zero);
            }
        }

        /// <summary>
        /// Nothing is left to release at this stage, since the running object table entry was
        /// already revoked in UnitializeWithUI.
        /// </summary>
        void IApplicationModule.UnitializeAfterUI()
        {
        }

        #endregion
    }
}
