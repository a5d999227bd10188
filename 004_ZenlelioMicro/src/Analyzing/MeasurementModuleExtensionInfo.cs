/*
 * Holds the name, assembly name and intensity flag of a measurement module extension, with no
 * behavior beyond storing them.
 */
namespace Zenlelio.Micro.Analyzing
{
    internal class MeasurementModuleExtensionInfo
    {
        #region Fields

        private string name;
        private string assemblyName;
        private bool isIntensity;

        #endregion Fields

        #region Constructors

        public MeasurementModuleExtensionInfo()
        {
        }

        /// <summary>
        /// Assigns through the properties, so this gives the same result as the parameterless
        /// constructor followed by the three setters.
        /// </summary>
        public MeasurementModuleExtensionInfo(string name, string assemblyName, bool isIntensity)
        {
            Name = name;
            AssemblyName = assemblyName;
            IsIntensity = isIntensity;
        }

        #endregion Constructors

        #region Properties

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public string AssemblyName
        {
            get { return assemblyName; }
            set { assemblyName = value; }
        }

        public bool IsIntensity
        {
            get { return isIntensity; }
            set { isIntensity = value; }
        }

        #endregion Properties

    }
}
