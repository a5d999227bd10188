/*
 * Gives scripts one entry point that builds objects by type name through reflection, creates
 * images and hands out a shared colour set. Failures end in null instead of an exception.
 */
namespace Zenlelio.Micro.Scripting {
	using System;
	using System.Runtime.InteropServices;
	using System.Dynamic;
    using System.Reflection;
    using Zenlelio.Micro.Scripting.Core;

    public class ZenObjectFactory : StandardOleMarshalObject {
        private ZenColorsFactory colorFactory;

        #region create instance
        public StandardOleMarshalObject Create(string fullName) {
            return this.Create("Zenlelio.Micro.Scripting", fullName);
        }

        public StandardOleMarshalObject Create(string assemblyName, string fullName) {
			try {
                // Assembly.Load throws for an unknown name, so that case reaches the catch below
                // rather than the null check.
                System.Reflection.Assembly assembly = System.Reflection.Assembly.Load(assemblyName);
                if (assembly == null) return null;
                Type type = assembly.GetType(fullName);
                if (type == null) return null;

                // NonPublic lets a type whose parameterless constructor is not public still be
                // built. A type with no parameterless constructor throws, gets logged and yields
                // null.
                var value = Activator.CreateInstance(type, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.CreateInstance, null, null, null);
                // An object of any other type is dropped and null is returned, so callers cannot
                // tell this case from a missing type.
                if (value is StandardOleMarshalObject) return value as StandardOleMarshalObject;

			} catch (Exception ex) {
                Zenlelio.Micro.Diagnostics.LocalEventLog.Instance.Add(Zenlelio.Micro.Diagnostics.LocalEventType.Error, ex);
			}
            return null;
        }

        /// <summary>
        /// Create Image Object
        /// </summary>
        public ZenImage CreateZenImage() {
            return new ZenImage();
        }
        #endregion

        // Color
        public ZenColorsFactory Colors { 
            get { 
                // The instance is created on first read and then reused for every later read.
                if (colorFactory == null) { colorFactory = new ZenColorsFactory(); }
                return colorFactory;
            }
        }
    }
}
