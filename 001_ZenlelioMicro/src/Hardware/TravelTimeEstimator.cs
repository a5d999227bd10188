/*
 * Times hardware moves with a single Stopwatch and feeds each duration to a learned estimator.
 * Moves between named positions go to DiscreteEstimator entries, and moves over a distance go to
 * ContinualEstimator entries. Every Stop call needs an earlier matching Start call. Both kinds of
 * move share the one stopwatch, so starting either kind restarts the timing of the other.
 * Initialize loads the learned values from an XML file named after the unique name in the
 * user-preferences folder, and Uninitialize writes them back. Load and save failures are logged,
 * not thrown.
 */
using System;
using System.Linq;
using System.Diagnostics;
using Zenlelio.Micro;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Reflection;
using System.Net.Mime;
using Zenlelio.Micro.Hardware;
using System.IO;

namespace Zenlelio.Micro.Hardware
{
	#region TravelTimeEstimator

    public class TravelTimeEstimator : IXPersistable
    {
		#region Logggers
		private static readonly ILog2 Log = Log4NetWrapper.GetLogger(typeof(TravelTimeEstimator));
		#endregion

        #region Fields
        private string id;
        private string uniqueName;
        private bool isSymmetric;
        /// <summary>
        /// Single timer shared by discrete and continual measurements.
        /// </summary>
        private Stopwatch stopWatch = new Stopwatch();
        /// <summary>
        /// Starting point of the current discrete move. While it is empty, StopDiscrete records
        /// nothing.
        /// </summary>
        private string startFrom = string.Empty;
        private double startPosition = 0.0;
        private DiscreteEstimatorCollection discreteEstimators = new DiscreteEstimatorCollection();
        private ContinualEstimatorCollection continualEstimators = new ContinualEstimatorCollection();
        #endregion

        #region Life Cycle
        /// <summary>
        /// The unique name becomes the file name, so a null or empty name throws
        /// NotSupportedException. The id is stored and saved but is not used to find the file.
        /// </summary>
        public TravelTimeEstimator(string id, string uniqueName, bool isSymmetric)
        {
            if (string.IsNullOrEmpty(uniqueName))
            {
                throw new NotSupportedException();
            }

            this.id = id;
            this.uniqueName = uniqueName;
            // When symmetric, moves from A to B and from B to A share one estimate, and continual
            // distance is taken as an absolute value.
            this.IsSymmetric = isSymmetric;
        }
        
		/// <summary>
		/// The parameterless constructor leaves both names null; LoadFromXml fills in id and
		/// uniqueName.
		/// </summary>
		private TravelTimeEstimator()
		{
		}
        #endregion

        #region Public Properties
        public bool IsSymmetric
        {
            get { return this.isSymmetric; }
            set { this.isSymmetric = value; }
        }
        #endregion

        #region Public Methods
        public void Initialize()
        {
            string folderPath = ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.UserPreferences);
            string filePath = Path.Combine(folderPath, this.uniqueName + ".xml");
            // If the file is missing or cannot be read, the collections stay as they are (empty on
            // first use) and only an error is logged.
            if (File.Exists(filePath))
            {
                try
                {
                    XPersistableExtensions.LoadFromXmlFile<TravelTimeEstimator>(this, filePath);
                }
                catch (Exception ex)
                {
                    TravelTimeEstimator.Log.ErrorFormat("TravelTimeEstimator initialization failed while loading file '{0}'. Exception:'{1}'", new object[]
					{
						filePath,
						ex.Message
					});
                }
            }
            else
            {
                TravelTimeEstimator.Log.ErrorFormat("TravelTimeEstimator initialization failed. File '{0}' does not exist.", new object[]
				{
					filePath
				});
            }
        }
        
		public void Uninitialize()
        {
            string folderPath = ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.UserPreferences);
            string filePath = Path.Combine(folderPath, this.uniqueName + ".xml");
            // Saving needs the folder to exist already; this method does not create it.
            if (Directory.Exists(folderPath))
            {
                try
                {
                    XPersistableExtensions.SaveToXmlFile(this, "TravelTimeEstimator", filePath);
                }
                catch (Exception ex)
                {
                    TravelTimeEstimator.Log.ErrorFormat("TravelTimeEstimator un-initialization failed. Exception '{0}' while saving file '{1}'.", new object[]
					{
						ex.Message,
						filePath
					});
                }
            }
            else
            {
                TravelTimeEstimator.Log.ErrorFormat("TravelTimeEstimator un-initialization failed. Folder '{0}' does not exist.", new object[]
				{
					folderPath
				});
            }
        }
        
		/// <summary>
		/// Restarts the shared stopwatch from zero and discards any measurement in progress,
		/// discrete or continual.
		/// </summary>
		public void StartDiscrete(string from)
        {
            this.stopWatch.Reset();
            this.stopWatch.Start();
            this.startFrom = from;
        }
        
		public void StopDiscrete()
        {
            // With an empty target this overload always returns without recording anything.
            StopDiscrete(string.Empty, string.Empty);
        }

        public void StopDiscrete(string to)
        {
            StopDiscrete(string.Empty, to);
        }

        public void StopDiscrete(string mode, string to)
        {
            // A duration is recorded only when both ends have names and the stopwatch is still
            // running from a Start call.
            if (string.IsNullOrEmpty(this.startFrom) || string.IsNullOrEmpty(to))
            {
                return;
            }

            if (!stopWatch.IsRunning)
            {
                return;
            }

            string from = this.startFrom;
            string to2 = to;

            // The comparison ignores case, and the names are lowercased below, so "A" and "a" map
            // to the same route.
            int compareResult = string.Compare(this.startFrom, to, StringComparison.OrdinalIgnoreCase);
            if (compareResult == 0)
            {
                from = string.Empty;
                to2 = string.Empty;
            }
            if (this.IsSymmetric)
            {
                // Symmetric routes are stored with the smaller name first. Starting at "b" and
                // stopping at "a" compares greater than zero and records from "a" to "b", which is
                // the same key as a move from "a" to "b".
                if (compareResult > 0)
                {
                    from = to.ToLowerInvariant();
                    to2 = this.startFrom.ToLowerInvariant();
                }
                else
                {
                    from = this.startFrom.ToLowerInvariant();
                    to2 = to.ToLowerInvariant();
                }
            }
            else
            {
                from = this.startFrom.ToLowerInvariant();
                to2 = to.ToLowerInvariant();
            }

            // This must match DiscreteEstimatorCollection.GetKeyForItem, which joins Mode, From
            // and To in the same order.
            string key = mode + "\0" + from + "\0" + to2;
            
            if (!this.discreteEstimators.Contains(key))
            {
                this.discreteEstimators.Add(new DiscreteEstimator(mode, from, to2));
            }
            // The stopwatch is stopped before it is read, so a second Stop call finds it not
            // running and records nothing.
            this.stopWatch.Stop();
            this.discreteEstimators[key].Update(stopWatch.ElapsedMilliseconds);
        }
        
		public void StartContinual(double startPosition)
        {
            this.stopWatch.Reset();
            this.stopWatch.Start();
            this.startPosition = startPosition;
        }
        public void StopContinual()
        {
            // Stopping at the start position gives a distance of zero.
            StopContinual(string.Empty, this.startPosition);
        }

        public void StopContinual(string mode)
        {
            StopContinual(mode, this.startPosition);
        }

        public void StopContinual(string mode, double stopPosition)
        {
            if (!stopWatch.IsRunning)
            {
                return;
            }

            // Nothing is recorded while ServiceManager reports no experiment running, and in that
            // case the stopwatch keeps running.
            if (!ServiceManager.Instance.IsExperimentRunning) return;

            // Get distance;
            double distance;
            if (this.IsSymmetric)
            {
                // Example: a start of 12.5 and a stop of 2.5 give a distance of 10.
                distance = Math.Abs(this.startPosition - stopPosition);
            }
            else
            {
                // Distance timing exists only for symmetric estimators. A non-symmetric one throws
                // here on every stop made during an experiment.
                throw new NotSupportedException();
            }

            // Continual estimators are keyed by mode alone, so the default empty mode is a valid
            // key.
            if (!this.continualEstimators.Contains(mode))
            {
                this.continualEstimators.Add(new ContinualEstimator(mode));
            }

            this.stopWatch.Stop();

            this.continualEstimators[mode].Update(this.stopWatch.ElapsedMilliseconds, distance);
        }
        #endregion

        #region IXPersistable Members

        public void LoadFromXml(IXStorage st)
        {
            if (st == null)
            {
                throw new NullReferenceException();
            }

            this.id = st.GetAttributeValue("Id", string.Empty);
            this.uniqueName = st.GetAttributeValue("UniqueName", string.Empty);

            // Unknown child elements are ignored. Entries loaded here are added next to any
            // entries already present.
            foreach (IXStorage n in st.GetElements(null))
            {
                switch (n.Name)
                {
                    case "DiscreteEstimatorCollection":
                        n.LoadElementData(this.discreteEstimators);
                        break;
                    case "ContinualEstimatorCollection":
                        n.LoadElementData(this.continualEstimators);
                        break;
                }
            }
        }

        public void SaveToXml(IXStorage st)
        {
            if (st == null)
            {
                throw new NullReferenceException();
            }
            
            // The element is cleared first so it holds exactly the current id, the name and both
            // collections.
            st.RemoveNodes();
            st.SetAttributeValue("Id", this.id);
            st.SetAttributeValue("UniqueName", this.uniqueName);

            st.SaveAddElementData("DiscreteEstimatorCollection", this.discreteEstimators);
            st.SaveAddElementData("ContinualEstimatorCollection", this.continualEstimators);
        }

        #endregion
    }
    #endregion	
}
