/*
 * Holds the lookup from camera model to description file name. It is filled from
 * ModelDescriptionMapping entries in persisted XML storage, and the description manager queries
 * it. Each load replaces all earlier entries, and saving throws NotSupportedException, so the
 * mapping only ever holds what was read from storage.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Zenlelio.Micro;
using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.LM.AcquisitionEngine
{
    /// <summary>
    /// Contains the map from camera model to description file
    /// </summary>
    public class CameraLowLevelProtocolDescriptionMapping : IXPersistable
    {
        /// <summary>
        /// Gets the default file name of the description mapping file.
        /// </summary>
        public const string Filename = "CameraDescriptionMapping.xml";

        /// <summary>
        /// Contains the map from camera model to description file
        /// </summary>
        private Dictionary<string, string> mapping = new Dictionary<string, string>();

        /// <summary>
        /// Gets the list of camera models with associated description file
        /// </summary>
        public List<string> AvailableDescriptions
        {
            get
            {
                // Copies the keys into a new list, so callers can change the list without
                // affecting the mapping.
                Dictionary<string, string>.KeyCollection descriptions = mapping.Keys;

                List<string> descriptionsList = new List<string>();

                foreach (string key in descriptions)
                {
                    descriptionsList.Add(key);
                }

                return descriptionsList;
            }
        }

        /// <summary>
        /// Gets the description file name for the specified camera model
        /// </summary>
        public string GetFilename(string cameraModel)
        {
            // Keys are compared case-sensitively by the default comparer; a model that is absent
            // gives null, which the manager reports as having no description, and a null model
            // makes ContainsKey throw ArgumentNullException.
            if (mapping.ContainsKey(cameraModel))
            {
                return mapping[cameraModel];
            }
            else
            {
                return null;
            }
        }

        #region IXPersistable Members

        /// <summary>
        /// Loads this mapping from XML.
        /// </summary>
        void IXPersistable.LoadFromXml(IXStorage st)
        {
            IXStorage rootElement = null;

            // Clearing first means that a reload replaces the entries instead of merging them.
            mapping.Clear();

            rootElement = st.GetElement("ModelDescriptionMappings");

            // A missing root element leaves the mapping empty without raising an error.
            if (rootElement != null)
            {
                foreach (IXStorage mapEntryElement in rootElement.GetElements("ModelDescriptionMapping"))
                {
                    // Entries whose Model or Description is blank or only whitespace are skipped;
                    // both values are trimmed before they are stored, so Model " X " is stored
                    // under "X".
                    if (!string.IsNullOrEmpty(mapEntryElement.GetAttributeValue("Model", string.Empty).Trim()) &&
                        !string.IsNullOrEmpty(mapEntryElement.GetAttributeValue("Description", string.Empty).Trim()))
                    {
                        // A second entry with the same trimmed Model makes Add throw
                        // ArgumentException, which ends the whole load.
                        mapping.Add(mapEntryElement.GetAttributeValue("Model", string.Empty).Trim(), mapEntryElement.GetAttributeValue("Description", string.Empty).Trim());
                    }
                }
            }
        }

        /// <summary>
        /// Saving this mapping is not supported.
        /// </summary>
        void IXPersistable.SaveToXml(IXStorage st)
        {
            throw new NotSupportedException("CameraLowLevelProtocolDescriptionMapping is created by programmers, not by user. Therefore, a method to save this Mapping will not be implemented.");
        }

        #endregion
    }
}
