/*
 * The part of the application's start and end that needs no window (App runs it around its main
 * window): it sets the process's service container (the plug-in registry reads the program folder
 * through it) with the document area as the open documents service, creates the ApplicationContext,
 * enables the first edition (ApplicationType plug-in of the registry, in the order of their keys)
 * whose licence offers it and initializes it (the edition switches the device manager on or off),
 * creates the application modules (IApplicationModule plug-ins; one whose classes can't be loaded is
 * logged and left out) and runs their step before the user interface, initializes each application
 * extension at the start (likewise), sets up the left tool area with the tabs the edition brings,
 * initializes the extensions again for the user interface and then the ApplicationContext. Once the
 * main window shows, the edition finishes its set-up and the modules run their step with the user
 * interface. On exit the context closes, the modules close their user interface part, the extensions
 * and the edition are uninitialized, then the modules run their last step.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.UI.Configuration;

namespace Zenlelio.Micro.Application
{
    public class ApplicationStartup
    {
        /// <summary>
        /// Made when used: a logger reads the options, whose services must come from the container that
        /// Start sets (a proxy made before keeps the fallback's folders).
        /// </summary>
        private static ILog2 Log
        {
            get { return Log4NetWrapper.GetLogger(typeof(ApplicationStartup)); }
        }

        private readonly List<ApplicationExtension> extensions = new List<ApplicationExtension>();

        private readonly List<IApplicationModule> modules = new List<IApplicationModule>();

        /// <summary>
        /// Gets the application object that Start created.
        /// </summary>
        public ApplicationContext Context { get; private set; }

        /// <summary>
        /// Gets the edition that Start enabled; null before.
        /// </summary>
        public ApplicationType Edition { get; private set; }

        /// <summary>
        /// Gets the extensions that Start created, in the order they were initialized.
        /// </summary>
        public IList<ApplicationExtension> Extensions
        {
            get { return this.extensions.AsReadOnly(); }
        }

        /// <summary>
        /// Gets the application modules that Start created, in the order their hooks run.
        /// </summary>
        public IList<IApplicationModule> Modules
        {
            get { return this.modules.AsReadOnly(); }
        }

        /// <summary>
        /// The editions (ApplicationType plug-ins of the library) that the licence offers, in the
        /// order of their plug-in keys.
        /// </summary>
        public static IList<ApplicationType> GetAvailableEditions()
        {
            SortedList<string, Type> plugIns = new SortedList<string, Type>(StringComparer.Ordinal);
            foreach (TypeInformation plugIn in PlugInTypes(typeof(ApplicationType)))
            {
                plugIns.Add(plugIn.Attribute.Key, plugIn.Type);
            }

            List<ApplicationType> editions = new List<ApplicationType>();
            foreach (Type type in plugIns.Values)
            {
                ApplicationType edition = (ApplicationType)Activator.CreateInstance(type);
                if (edition.IsAvailable)
                {
                    editions.Add(edition);
                }
            }

            return editions;
        }

        /// <summary>
        /// Sets the service container and the open documents service, creates the application object,
        /// enables and initializes the edition, creates the modules and runs their step before the user
        /// interface, initializes the extensions for the start and for the user interface, then the
        /// application object.
        /// </summary>
        public void Start(object application)
        {
            // As the ZEN service and ZenBrowser do: the library's services and its plug-in registry
            // (program folder, editions, modules, codecs) come from the process's container.
            ApplicationServiceProvider.InjectApplicationServiceProvider(new ApplicationServiceContainer());
            ApplicationServiceProvider.Instance.RegisterService(typeof(Zenlelio.Micro.Interfaces.IOpenDocumentsService), DocumentContainerArea.Instance);
            this.Context = new ApplicationContext();

            this.Edition = GetAvailableEditions().FirstOrDefault();
            if (this.Edition == null)
            {
                throw new InvalidOperationException("No edition of the application is licensed.");
            }

            ApplicationTypeManager.Instance.EnabledApplication = this.Edition;
            this.Edition.Initialize();

            foreach (TypeInformation plugIn in PlugInTypes(typeof(IApplicationModule)))
            {
                IApplicationModule module;
                try
                {
                    module = (IApplicationModule)plugIn.CreateInstance();
                }
                catch (Exception e) when (e is TypeLoadException || e.InnerException is TypeLoadException)
                {
                    // A module whose classes name an absent assembly's types is left out.
                    Log.ErrorFormat("Start(): the application module {0} can't be created: {1}", plugIn.TypeName, (e.InnerException ?? e).Message);
                    continue;
                }

                module.InitializeBeforeUI();
                this.modules.Add(module);
            }

            foreach (Type type in GetExtensionTypes())
            {
                ApplicationExtension extension;
                try
                {
                    extension = (ApplicationExtension)Activator.CreateInstance(type);
                }
                catch (TargetInvocationException e) when (e.InnerException is TypeLoadException)
                {
                    // An extension whose classes name an absent assembly's types is left out.
                    Log.ErrorFormat("Start(): the extension {0} can't be created: {1}", type.FullName, e.InnerException.Message);
                    continue;
                }

                extension.Initialize(application, ExtensionInitializeMode.ApplicationStart, null);
                this.extensions.Add(extension);
            }

            UIToolArea leftToolArea = ConfigurationManager.Instance.UIConfiguration.LeftToolArea;
            foreach (string tabName in this.Edition.AvailableLeftToolAreaTabs)
            {
                if (!leftToolArea.Items.Contains(tabName))
                {
                    leftToolArea.Items.Add(new UIToolAreaTabItem(tabName));
                }
            }

            foreach (ApplicationExtension extension in this.extensions)
            {
                extension.Initialize(application, ExtensionInitializeMode.InitializeUI, null);
            }

            this.Context.Initialize();
        }

        /// <summary>
        /// Lets the edition finish its set-up and the modules initialize with the user interface, once
        /// the main window shows it.
        /// </summary>
        public void FinishInitialization()
        {
            this.Edition.FinishInitialization();
            foreach (IApplicationModule module in this.modules)
            {
                module.InitializeWithUI();
            }
        }

        /// <summary>
        /// Closes the application object unless a listener keeps it open; then the modules close
        /// their user interface part, the extensions (last first) and the edition are uninitialized,
        /// and the modules run their step after the user interface. Returns whether the application closes.
        /// </summary>
        public bool Exit()
        {
            if (this.Context == null || !this.Context.Exit())
            {
                return false;
            }

            for (int i = this.modules.Count - 1; i >= 0; i--)
            {
                this.modules[i].UnitializeWithUI();
            }

            for (int i = this.extensions.Count - 1; i >= 0; i--)
            {
                this.extensions[i].Uninitialize(ExtensionUninitializeMode.ApplicationShutdown);
            }

            this.extensions.Clear();
            this.Edition.Uninitialize();
            ApplicationTypeManager.Instance.EnabledApplication = null;
            for (int i = this.modules.Count - 1; i >= 0; i--)
            {
                this.modules[i].UnitializeAfterUI();
            }

            this.modules.Clear();
            return true;
        }

        /// <summary>
        /// The plug-ins of the contract that the library's registry lists (none where it lists none).
        /// </summary>
        private static IEnumerable<TypeInformation> PlugInTypes(Type contractType)
        {
            TypesCollection types = AssemblyAttributeReflector.Instance.GetTypesForPlugIn(contractType);
            return types == null ? Enumerable.Empty<TypeInformation>() : types.Values;
        }

        /// <summary>
        /// The application extensions of the library: every public class derived from
        /// ApplicationExtension that can be created, in the order of their names.
        /// </summary>
        private static IEnumerable<Type> GetExtensionTypes()
        {
            return GetLibraryTypes(typeof(ApplicationExtension))
                .Where(type => type.IsPublic && !type.IsAbstract && type.GetConstructor(Type.EmptyTypes) != null)
                .OrderBy(type => type.FullName, StringComparer.Ordinal);
        }

        /// <summary>
        /// The classes of the library derived from baseType (found along their base classes, which
        /// loads no other type); a type whose base classes can't be loaded is none of them.
        /// </summary>
        private static IEnumerable<Type> GetLibraryTypes(Type baseType)
        {
            Type[] types;
            try
            {
                types = typeof(ApplicationStartup).Assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                types = e.Types;
            }

            List<Type> result = new List<Type>();
            foreach (Type type in types)
            {
                try
                {
                    for (Type baseClass = type == null ? null : type.BaseType; baseClass != null; baseClass = baseClass.BaseType)
                    {
                        if (baseClass == baseType)
                        {
                            result.Add(type);
                            break;
                        }
                    }
                }
                catch (TypeLoadException)
                {
                }
                catch (FileNotFoundException)
                {
                }
            }

            return result;
        }
    }
}
