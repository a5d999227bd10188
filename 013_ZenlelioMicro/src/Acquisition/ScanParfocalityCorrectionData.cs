/*
 * Reads focus offsets per objective from a template file and answers focus corrections between
 * objective positions. The constructor loads ParfocalityCorrection.xml from the program template
 * folder if it exists. It fills two lists keyed by objective position: the focus delta, and
 * whether that position is the reference. Positions not in the file count as zero offset and not
 * reference.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Zenlelio.Micro;

namespace Zenlelio.Micro.Acquisition
{
    public class ScanParfocalityCorrectionData : IXPersistable
    {
        private static readonly Zenlelio.Micro.Diagnostics.ILog2 log = Zenlelio.Micro.Diagnostics.Log4NetWrapper.GetLogger(typeof(ScanManager));

        /// <summary>
        /// Both lists are filled together in LoadFromXml, so they hold the same keys.
        /// IsReferencePosition relies on this when it checks one list and reads the other.
        /// </summary>
        private SortedList<int, double> focusDelta = new SortedList<int, double>();
        private SortedList<int, bool> reference = new SortedList<int, bool>();


        public ScanParfocalityCorrectionData()
        {
            try
            {
                string directory = Path.Combine(ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.Program),
                    ScanProfileCollection.TemplateSubFolder);

                string file = Path.Combine(directory,"ParfocalityCorrection.xml");

                if (File.Exists(file))
                {
                    this.LoadFromXmlFile(file);

                    log.DebugFormat("ScanParfocalityCorrectionData loaded successfully!");
                }
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Load ScanParfocalityCorrectionData: Exception {0}", ex.Message);
            }
        }

        public double GetFocusDeltaForPosition(int position)
        {
            if(!focusDelta.ContainsKey(position))
            {
                return 0;
            }

            return focusDelta[position];
        }

        /// <summary>
        /// Returns the change in focus when switching objectives. Example: deltas of 2.0 at
        /// position 1 and 5.5 at position 3 give 3.5 from 1 to 3 and -3.5 back. If either position
        /// is unknown, the result is 0.
        /// </summary>
        public double GetFocusDelta(int positionFrom, int positionTo)
        {
            if (focusDelta.ContainsKey(positionFrom) && focusDelta.ContainsKey(positionTo))
            {
                return focusDelta[positionTo] - focusDelta[positionFrom];
            }
            else
            { return 0; }
        }

        public bool IsReferencePosition(int position)
        {
            if(!focusDelta.ContainsKey(position))
            {
                return false;
            }

            return reference[position];
        }
        #region IPersistable Members

        void IXPersistable.LoadFromXml(IXStorage st)
        {
            foreach (IXStorage element in st.GetElements("Objective"))
            {
                int pos = element.GetElementValue("Position", 0);
                bool reference = element.GetElementValue("Reference", false);
                double delta = element.GetElementValue("Delta", 0.0);
                // A repeated Position makes SortedList.Add throw ArgumentException. A missing
                // Position reads as 0.
                this.focusDelta.Add(pos, delta);
                this.reference.Add(pos, reference);
            }
        }

        void IXPersistable.SaveToXml(IXStorage st)
        {
            throw new NotImplementedException("SaveToXml of PrescanCalibrationData");
        }

        #endregion IPersistable Members
    }
}
