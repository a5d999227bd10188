/*
 * Records on a function class which preview provider to use, either as a Type that is checked up
 * front to implement IPreviewProvider or as an assembly name and type name resolved on first use.
 * Get reads the attribute from a function type, and PreviewProviderType returns the resolved type,
 * loading the assembly lazily under a lock.
 */
using System;
using System.Linq;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing.Reflection
{
    /// <summary>
    /// Attribute to define the preview provider for a function.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
    public class PreviewProviderAttribute : Attribute
    {
        #region Fields

        /// <summary>
        /// Set only by the name-based constructor; null when a Type was given.
        /// </summary>
        private readonly string assemblyName;

        private readonly string typeName;

        /// <summary>
        /// Not readonly because, for the name-based form, PreviewProviderType fills it in on first
        /// read.
        /// </summary>
        private Type previewProviderType;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="PreviewProviderAttribute"/> class.
        /// </summary>
        /// <param name="previewProviderType">The preview provider.</param>
        /// <exception cref="System.ArgumentNullException">previewProvider</exception>
        /// <exception cref="System.ArgumentException">previewProvider must implement IPreviewProvider</exception>
        public PreviewProviderAttribute([NotNull] Type previewProviderType)
        {
            if (previewProviderType == null)
            {
                throw new ArgumentNullException("previewProviderType");
            }

            // A wrong type fails as soon as the attribute is instantiated through reflection, not
            // later when a provider is created.
            if (!typeof(IPreviewProvider).IsAssignableFrom(previewProviderType))
            {
                throw new ArgumentException("previewProviderType must implement IPreviewProvider", "previewProviderType");
            }

            this.previewProviderType = previewProviderType;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PreviewProviderAttribute"/> class.
        /// </summary>
        /// <param name="assemblyName">Name of the function assembly.</param>
        /// <param name="typeName">Name of the preview provider type.</param>
        /// <exception cref="System.ArgumentNullException">
        /// functionAssembly
        /// or
        /// typeName
        /// </exception>
        public PreviewProviderAttribute([NotNull] string assemblyName, [NotNull] string typeName)
        {
            // The name-based form does not check IPreviewProvider, so a type that does not
            // implement it is accepted here.
            if (assemblyName == null)
            {
                throw new ArgumentNullException("assemblyName");
            }

            if (typeName == null)
            {
                throw new ArgumentNullException("typeName");
            }

            this.assemblyName = assemblyName;
            this.typeName = typeName;
        }

        #endregion

        /// <summary>
        /// Gets the preview provider attribute from the specified function type.
        /// </summary>
        /// <param name="functionType">The function type.</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentNullException">functionType</exception>
        [CanBeNull]
        public static PreviewProviderAttribute Get([NotNull] Type functionType)
        {
            if (functionType == null)
            {
                throw new ArgumentNullException("functionType");
            }

            // Only attributes declared directly on functionType count, so a subclass does not pick
            // up its base class's provider; the result is null when none is present.
            return (from attr in functionType.GetCustomAttributes(typeof(PreviewProviderAttribute), false).Cast<PreviewProviderAttribute>()
                    select attr).FirstOrDefault();
        }

        #region Public Properties

        /// <summary>
        /// Gets the preview provider type.
        /// </summary>
        /// <exception cref="System.TypeLoadException"></exception>
        /// <exception cref="System.IO.FileNotFoundException"></exception>
        /// <exception cref="System.IO.FileLoadException"></exception>
        /// <exception cref="System.BadImageFormatException"></exception>
        [NotNull]
        public Type PreviewProviderType
        {
            get
            {
                // The unlocked test avoids locking once the type is resolved, and the second test
                // inside the lock stops two threads from both loading it.
                if (this.previewProviderType == null)
                {
                    // typeName is never null here: the Type constructor has already set
                    // previewProviderType, and the name constructor rejects a null typeName.
                    lock (this.typeName)
                    {
                        if (this.previewProviderType == null)
                        {
                            var assembly = System.Reflection.Assembly.Load(this.assemblyName);
                            // With throwOnError set to true, an unknown type name throws
                            // TypeLoadException instead of returning null, so the property never
                            // returns null.
                            this.previewProviderType = assembly.GetType(this.typeName, true);
                        }
                    }
                }

                return this.previewProviderType;
            }
        }

        #endregion
    }
}
