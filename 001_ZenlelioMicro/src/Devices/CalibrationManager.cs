/*
 * Keeps the calibration data of the microscope, one category per calibration document type. The
 * categories are the subfolders of the calibration folder (user documents, "Calibrations"); each
 * category's documents are the XML files in its folder. The interaction manager asks every
 * category which component properties its calibrations depend on, so that a change of one of them
 * makes the dependent components update.
 */
using System.Collections.Generic;
using System.IO;
using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.Devices
{
    public class CalibrationManager
    {
        public const string SubFolder = "Calibrations";

        private static readonly ILog2 Log = Log4NetWrapper.GetLogger(typeof(CalibrationManager));

        private static CalibrationManager instance;

        private static readonly object InstanceLock = new object();

        private readonly Dictionary<string, CalibrationDocumentCollection> categories = new Dictionary<string, CalibrationDocumentCollection>();

        private readonly List<CalibrationBase> sessionCalibrations = new List<CalibrationBase>();

        private CalibrationManager(string folder)
        {
            this.Folder = folder;
            this.Refresh();
        }

        public static CalibrationManager Instance
        {
            get
            {
                lock (InstanceLock)
                {
                    if (instance == null)
                    {
                        instance = new CalibrationManager(Path.Combine(ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.UserDocuments), SubFolder));
                    }

                    return instance;
                }
            }
        }

        /// <summary>
        /// The folder that holds one subfolder per category.
        /// </summary>
        public string Folder { get; private set; }

        /// <summary>
        /// The categories by name (the document type of their calibrations).
        /// </summary>
        public Dictionary<string, CalibrationDocumentCollection> Categories
        {
            get
            {
                this.Refresh();
                return this.categories;
            }
        }

        /// <summary>
        /// Tells the service that calibrations were added or deleted, so that the components that
        /// depend on them update.
        /// </summary>
        /// <summary>
        /// The calibrations of the document class T (its CalibrationDocument type), each opened as a T by Update.
        /// </summary>
        public CalibrationDocumentCollection GetDocumentCollection<T>()
            where T : CalibrationBase, new()
        {
            var attribute = (Zenlelio.Micro.Reflection.CalibrationDocumentAttribute)System.Attribute.GetCustomAttribute(typeof(T), typeof(Zenlelio.Micro.Reflection.CalibrationDocumentAttribute));
            string documentType = attribute != null ? attribute.DocumentType : typeof(T).Name;
            CalibrationDocumentCollection collection;
            if (!this.Categories.TryGetValue(documentType, out collection))
            {
                collection = new CalibrationDocumentCollection(documentType, Path.Combine(this.Folder, documentType));
                this.categories.Add(documentType, collection);
            }

            collection.DocumentFactory = file =>
            {
                T document = new T();
                document.Open(file, true, false);
                return document;
            };
            return collection;
        }

        public void SendCalibrationChangedServiceRequest()
        {
            DeviceManager.Instance.EnqueueServiceRequest(new ServiceRequest("CalibrationChanged"));
        }

        /// <summary>
        /// Stores a new calibration in the folder of its category and lists it there.
        /// </summary>
        public bool AddCalibration(CalibrationBase calibration)
        {
            return this.AddCalibration(calibration, true);
        }

        /// <summary>
        /// Adds a new calibration to its category; with <paramref name="save"/> it is stored as a
        /// new file in the category's folder, else it is kept for this session only.
        /// </summary>
        public bool AddCalibration(CalibrationBase calibration, bool save)
        {
            if (calibration == null)
            {
                return false;
            }

            CalibrationDocumentCollection category = this.GetCategory(calibration.DocumentType);
            if (save)
            {
                Directory.CreateDirectory(category.Folder);
                string fileName;
                int index = 0;
                do
                {
                    fileName = Path.Combine(category.Folder, string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}_{1:yyyyMMdd_HHmmss}_{2}.xml", calibration.DocumentType, System.DateTime.Now, index++));
                }
                while (File.Exists(fileName));

                calibration.Save(fileName, false);
            }
            else
            {
                lock (this.sessionCalibrations)
                {
                    this.sessionCalibrations.Add(calibration);
                }
            }

            Log.DebugFormat("AddCalibration(): '{0}' added to category '{1}'.", calibration.FileName, category.DocumentType);
            return true;
        }

        /// <summary>
        /// The calibration of type <typeparamref name="T"/> that was made in the state the devices
        /// are in now (their actual parameters); null when there is none.
        /// </summary>
        public T GetCalibrationFor<T>() where T : CalibrationBase, new()
        {
            return this.GetCalibrationFor<T>(DeviceManager.Instance.GetActualParameterGroup());
        }

        /// <summary>
        /// The calibration of type <typeparamref name="T"/> whose recorded component properties
        /// all have the values that <paramref name="parameters"/> holds for them; null when there
        /// is none. The newest file wins when several match; calibrations kept for the session only
        /// come after the stored ones.
        /// </summary>
        public T GetCalibrationFor<T>(ParameterCollectionGroup parameters) where T : CalibrationBase, new()
        {
            return this.GetCalibrationFor<T>(parameters, false, true);
        }

        /// <summary>
        /// The newest calibration of type <typeparamref name="T"/> that matches, as
        /// <see cref="GetCalibrationsFor{T}"/> finds them (no property ignored); null when there is none.
        /// </summary>
        public T GetCalibrationFor<T>(ParameterCollectionGroup parameters, bool givenParametersOnly, bool includeSessionCalibrations, string componentIdPosition = null, string deviceName = null, System.Func<T, bool> filter = null)
            where T : CalibrationBase, new()
        {
            foreach (T calibration in this.GetCalibrationsFor<T>(parameters, null, givenParametersOnly, includeSessionCalibrations, componentIdPosition, deviceName, filter))
            {
                return calibration;
            }

            return null;
        }

        /// <summary>
        /// The calibrations of type <typeparamref name="T"/> made in the state that <paramref name="parameters"/>
        /// holds, newest file first. The recorded properties named in <paramref name="ignoredKeys"/>
        /// ("componentId:property") may have any value (a caller picks among them, e.g. by frame and binning);
        /// with <paramref name="givenParametersOnly"/> a recorded property that the group lacks is not compared.
        /// A non-null component position or device name must be the calibration's; calibrations kept for the
        /// session only come after the stored ones when <paramref name="includeSessionCalibrations"/> is set.
        /// </summary>
        public IEnumerable<T> GetCalibrationsFor<T>(ParameterCollectionGroup parameters, IList<string> ignoredKeys, bool givenParametersOnly, bool includeSessionCalibrations, string componentIdPosition, string deviceName, System.Func<T, bool> filter)
            where T : CalibrationBase, new()
        {
            var found = new List<T>();
            CalibrationDocumentCollection category = this.GetCategory(new T().DocumentType);
            if (Directory.Exists(category.Folder))
            {
                foreach (string file in Directory.GetFiles(category.Folder, "*.xml"))
                {
                    T calibration = new T();
                    try
                    {
                        calibration.Open(file, true, false);
                    }
                    catch (System.Exception ex)
                    {
                        Log.WarnFormat("GetCalibrationsFor(): can't read calibration '{0}': {1}", file, ex.Message);
                        continue;
                    }

                    found.Add(calibration);
                }
            }

            found.Sort((a, b) => string.CompareOrdinal(b.FileName, a.FileName));
            if (includeSessionCalibrations)
            {
                lock (this.sessionCalibrations)
                {
                    for (int i = this.sessionCalibrations.Count - 1; i >= 0; i--)
                    {
                        T calibration = this.sessionCalibrations[i] as T;
                        if (calibration != null)
                        {
                            found.Add(calibration);
                        }
                    }
                }
            }

            return found.FindAll(calibration =>
                (componentIdPosition == null || calibration.ComponentIdPosition == componentIdPosition)
                && (deviceName == null || calibration.DeviceName == deviceName)
                && IsMadeIn(calibration, parameters, ignoredKeys, givenParametersOnly)
                && (filter == null || filter(calibration)));
        }

        private static bool IsMadeIn(CalibrationBase calibration, ParameterCollectionGroup parameters)
        {
            return IsMadeIn(calibration, parameters, null, false);
        }

        private static bool IsMadeIn(CalibrationBase calibration, ParameterCollectionGroup parameters, IList<string> ignoredKeys, bool givenParametersOnly)
        {
            foreach (string componentIdAndProperty in calibration.ComponentIdAndPropertyList)
            {
                if (ignoredKeys != null && ignoredKeys.Contains(componentIdAndProperty))
                {
                    continue;
                }

                int separator = componentIdAndProperty.IndexOf(':');
                Parameter parameter = separator < 0 || parameters == null
                    ? null
                    : parameters.Find(ComponentId.FromString(componentIdAndProperty.Substring(0, separator)), componentIdAndProperty.Substring(separator + 1));
                if (parameter == null && givenParametersOnly)
                {
                    continue;
                }

                if (!string.Equals(calibration.GetComponentIdAndPropertyValue(componentIdAndProperty), parameter != null ? parameter.Value : null, System.StringComparison.Ordinal))
                {
                    return false;
                }
            }

            return true;
        }

        private CalibrationDocumentCollection GetCategory(string documentType)
        {
            CalibrationDocumentCollection category;
            if (!this.Categories.TryGetValue(documentType, out category))
            {
                category = new CalibrationDocumentCollection(documentType, Path.Combine(this.Folder, documentType));
                this.categories.Add(documentType, category);
            }

            return category;
        }

        /// <summary>
        /// Adds a category for every subfolder of <see cref="Folder"/> that has none yet.
        /// </summary>
        private void Refresh()
        {
            if (!Directory.Exists(this.Folder))
            {
                return;
            }

            foreach (string directory in Directory.GetDirectories(this.Folder))
            {
                string documentType = Path.GetFileName(directory);
                if (!this.categories.ContainsKey(documentType))
                {
                    Log.DebugFormat("Refresh(): found calibration category '{0}'.", documentType);
                    this.categories.Add(documentType, new CalibrationDocumentCollection(documentType, directory));
                }
            }
        }
    }
}
