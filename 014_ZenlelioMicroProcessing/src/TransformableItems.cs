/*
 * Keeps one subset's views as a keyed collection, each view holding one kind of transform:
 * parameters, landmarks, a registration matrix with its fit information, points, or a mosaic
 * overlap. Append methods create a view whose index is the current count, add it, and then fill
 * it; Set and Get methods find an existing view by index and delegate to it. Every append or set
 * also records its input's dimensionality in one shared field, which SaveToXml writes once for the
 * whole subset along with an optional Resolution. Loading clears the views, rebuilds them from
 * View elements and synchronizes them all.
 */
using System;
using System.Collections.ObjectModel;
using Zenlelio.Micro;
using CyriTix;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Processing.Numerics;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Processing
{
    public class TransformableItems : KeyedCollection<string, View>, IXPersistable
    {
        private bool isAccumulative;
        private Resolution resolution;
        private int numberOfDimensions;
        /// <summary>
        /// The text ??? marks a set created without a key; Key then falls back to the index.
        /// </summary>
        private string key;
        private int index;
        private SubsetBounds bounds;
        private SubsetBounds newBounds;
        private SubsetBounds oldBounds;
        private ImageSubBlock subblock;

        /// <summary>
        /// Gives index 0 and no key, so Key reports "0".
        /// </summary>
        public TransformableItems(IFunctionExecuteSite site = null)
        {
            this.key = "???";
            // New sets start accumulative; nothing in this class reads the flag.
            this.isAccumulative = true;
            this.ExecuteSite = site;
        }

        public TransformableItems(String key, int index, IFunctionExecuteSite site = null)
        {
            this.key = key;
            this.index = index;
            this.isAccumulative = true;
            this.ExecuteSite = site;
        }

        public ImageSubBlock Subblock
        {
            get { return this.subblock; }
            set
            {
                if (this.subblock != value)
                {
                    this.subblock = value;
                }
            }
        }

        /// <summary>
        /// The three bounds and the subblock are only stored here; this class never reads them.
        /// </summary>
        public SubsetBounds Bounds
        {
            get { return this.bounds; }
            set
            {
                if (this.bounds != value)
                {
                    this.bounds = value;
                }
            }
        }
        public SubsetBounds NewBounds
        {
            get { return this.newBounds; }
            set
            {
                if (this.newBounds != value)
                {
                    this.newBounds = value;
                }
            }
        }
        public SubsetBounds OldBounds
        {
            get { return this.oldBounds; }
            set
            {
                if (this.oldBounds != value)
                {
                    this.oldBounds = value;
                }
            }
        }

        /// <summary>
        /// Returns the explicit key when one was given, otherwise the index as text; the owning
        /// collection uses this value as the set's dictionary key.
        /// </summary>
        public String Key
        {
            get { return (this.key != "???") ? key : this.index.ToString(); }
        }

        public int Index
        {
            get { return this.index; }
        }

        public int NumberOfDimensions
        {
            get { return this.numberOfDimensions; }
        }

        public Resolution Resolution
        {
            get { return this.resolution; }
        }

        public bool IsAccumulative
        {
            get { return this.isAccumulative; }
            set { this.isAccumulative = value; }
        }

        /// <summary>
        /// The site is only stored here; no method of this class uses it.
        /// </summary>
        public IFunctionExecuteSite ExecuteSite { get; private set; }

        /// <summary>
        /// Accepts only a root named Transformation with a Version no higher than 1.1, then hands
        /// that root to LoadFromXml, which looks for the modality element below it.
        /// </summary>
        public void Load(String fileName)
        {
            XStorage st = new XStorage();
            st.Load(fileName);
            if (st.Name != "Transformation") throw new ArgumentException("Incompatible XML");
            double ver = st.OpenElement("Version").ObjectToDouble();
            if (ver > 1.1) throw new ArgumentException("Incompatible version");
            LoadFromXml(st);
        }

        /// <summary>
        /// Writes version 1.1, the highest that Load accepts, so a saved file always reloads
        /// through Load.
        /// </summary>
        public void Save(String fileName)
        {
            XStorage st = new XStorage("Transformation");
            st.OpenElement("Version").SetValue("1.1");
            SaveToXml(st);
            st.Save(fileName);
        }

        public View GetView(int index)
        {
            // The range check only keeps index below Count. The view is then found by its own
            // Index, not by position, so null comes back when no view carries that index, as after
            // loading views whose numbering has gaps.
            if (this.Count <= index || index < 0) throw new ArgumentException("Wrong index!");
            foreach (View item in this)
            {
                if (index == item.Index) return item;
            }
            return null;
        }

        /// <summary>
        /// Append translation, rotation and scaling parameters of this transforms.
        /// </summary>
        /// <param name="translation">The translation vector</param>
        /// <param name="rotation">The rotation angles</param>
        /// <param name="scaling">The scaling vector</param>
        /// <param name="inverse">Is inverse</param>
        public void AppendParameters(Vector translation, Vector rotation, Vector scaling, bool isInverse)
        {
            numberOfDimensions = translation.Length;
            // The new view takes the current count as its index, so appended views are numbered 0,
            // 1, 2 in order. Adding it registers its Key, and a key already present makes the add
            // throw.
            View view = new View(this, this.Count, numberOfDimensions);
            base.Add(view);
            view.SetParameters(translation, rotation, scaling, isInverse);
        }

        /// <summary>
        /// Set translation, rotation and scaling parameters of this transforms.
        /// </summary>
        /// <param name="index">The index of this transforms</param>
        /// <param name="translation">The translation vector</param>
        /// <param name="rotation">The rotation angles</param>
        /// <param name="scaling">The scaling vector</param>
        public void SetParameters(int index, Vector translation, Vector rotation, Vector scaling)
        {
            // The shared dimensionality follows the latest call, whichever view that call touched.
            this.numberOfDimensions = translation.Length;
            // Set always passes false for the inverse flag, so an inverse can only be given when
            // appending.
            this.GetView(index).SetParameters(translation, rotation, scaling, false);
        }

        /// <summary>
        /// Get translation, rotation and scaling parameters of this transforms.
        /// </summary>
        /// <param name="index">The index of this transforms</param>
        /// <param name="translation">The translation vector</param>
        /// <param name="rotation">The rotation angles</param>
        /// <param name="scaling">The scaling vector</param>
        /// <param name="isInverse">Is multiple inversed</param>
        public void GetParameters(int index, out Vector translation, out Vector rotation, out Vector scaling, out bool isInverse)
        {
            translation = rotation = scaling = null;
            // index must match some view's Index; otherwise GetView returns null and the call on
            // it fails.
            this.GetView(index).GetParameters(out translation, out rotation, out scaling, out isInverse);
        }

        /// <summary>
        /// Append landmarks into this transforms.
        /// </summary>
        /// <param name="referenceView">The index of reference view</param>
        /// <param name="points">The fallowed points</param>
        public void AppendLandmarks(int referenceView, params Vector[] points)
        {
            // Fewer than three points are ignored without error, and no view is added.
            if (points.Length > 2)
            {
                this.numberOfDimensions = points[0].Length;
                View view = new View(this, this.Count, numberOfDimensions);
                base.Add(view);
                view.SetLandmarks(referenceView, points);
            }
        }

        /// <summary>
        /// Set landmarks into this transforms.
        /// </summary>
        /// <param name="index">The index of this transforms</param>
        /// <param name="referenceView">The index of reference view</param>
        /// <param name="points">The fallowed points</param>
        public void SetLandmarks(int index, int referenceView, params Vector[] points)
        {
            // points must hold at least one vector, or reading the first one throws.
            this.numberOfDimensions = points[0].Length;
            this.GetView(index).SetLandmarks(referenceView, points);
        }

        /// <summary>
        /// Get landmarks from this transforms.
        /// </summary>
        /// <param name="index">The index of this transforms</param>
        /// <param name="referenceView">The index of reference view</param>
        /// <param name="points">The fallowed points</param>
        public void GetLandmarks(int index, out int referenceView, out Vector[] points)
        {
            points = null;
            this.GetView(index).GetLandmarks(out referenceView, out points);
        }

        public void AppendRegistration(Matrix matrix, Vector infoTranslation, Vector infoRotation, Vector infoScaling, double rmse)
        {
            this.numberOfDimensions = infoTranslation.Length;
            // The matrix goes to the view constructor, and the fitted translation, rotation,
            // scaling and RMSE are attached afterwards as information.
            View view = new View(this, this.Count, numberOfDimensions, matrix);
            base.Add(view);
            view.SetInfo(infoTranslation, infoRotation, infoScaling, rmse);
        }

        public void AppendMatrix(Matrix matrix)
        {
            // A bare matrix is always treated as three-dimensional, whatever the last call
            // recorded.
            this.numberOfDimensions = 3;
            View view = new View(this, this.Count, numberOfDimensions, matrix);
            base.Add(view);
            view.Synchronize();
        }

        public void SetInfo(int index, Vector translation, Vector rotation, Vector scaling, double rmse)
        {
            this.numberOfDimensions = translation.Length;
            this.GetView(index).SetInfo(translation, rotation, scaling, rmse);
        }

        public void GetInfo(int index, out Vector translation, out Vector rotation, out Vector scaling, out double rmse)
        {
            this.GetView(index).GetInfo(out translation, out rotation, out scaling, out rmse);
        }

        /// <summary>
        /// Append points into this transforms.
        /// </summary>
        /// <param name="points">The fallowed points</param>
        public void AppendPoints(params Vector[] points)
        {
            // Null, or fewer than three points, leaves the set untouched.
            if (points == null || points.Length < 3) return;
            this.numberOfDimensions = points[0].Length;
            View view = new View(this, this.Count, numberOfDimensions);
            base.Add(view);
            view.SetPoints(points);
        }

        /// <summary>
        /// Set points into this transforms.
        /// </summary>
        /// <param name="index">The index of this transforms</param>
        /// <param name="points">The fallowed points</param>
        public void SetPoints(int index, params Vector[] points)
        {
            this.numberOfDimensions = points[0].Length;
            this.GetView(index).SetPoints(points);
        }

        /// <summary>
        /// Get points from this transforms.
        /// </summary>
        /// <param name="index">The index of this transforms</param>
        /// <param name="points">The fallowed points</param>
        public void GetPoints(int index, out Vector[] points)
        {
            points = null;
            this.GetView(index).GetPoints(out points);
        }

        public void SetPointsParameters(double threshold, double tolerance, double inlierRatio)
        {
            foreach (View view in this)
            {
                // Only views that carry a point set are changed, and each is synchronized after
                // its three values are set.
                Points pts = view.Points;
                if (pts != null)
                {
                    pts.Threshold = threshold;
                    pts.Tolerance = tolerance;
                    pts.InlierRatio = inlierRatio;
                    view.Synchronize();
                }
            }
        }

        public void AppendMosaic(String key, Overlap overlap)
        {
            numberOfDimensions = overlap.FixedBounds.Dimensionality;
            // A null or empty key falls back to the index-based constructor, so unkeyed mosaics
            // are numbered like other views.
            View view = string.IsNullOrEmpty(key) ? new View(this, this.Count, numberOfDimensions) : new View(this, key, numberOfDimensions);
            base.Add(view);
            view.SetMosaic(overlap);
        }

        public void SetMosaic(int index, Overlap overlapRegion)
        {
            this.numberOfDimensions = overlapRegion.FixedBounds.Dimensionality;
            this.GetView(index).SetMosaic(overlapRegion);
        }

        public void GetMosaic(int index, out Overlap overlapRegion)
        {
            overlapRegion = null;
            this.GetView(index).GetMosaic(out overlapRegion);
        }

        public Matrix[][] GetAllTransformMatrices()
        {
            // Builds a Count by Count table in which row i is the view at position i and column j
            // is the matrix that view returns for reference j.
            Matrix[][] results = new Matrix[this.Count][];
            for (int i = 0; i < this.Count; i++)
            {
                View view = this[i];
                results[i] = new Matrix[this.Count];
                for (int j = 0; j < this.Count; j++)
                {
                    results[i][j] = view.GetMatrix(j);
                }
            }
            return results;
        }

        public Matrix GetTransformMatrix(int viewIndex, int referenceViewIndex)
        {
            // Both indices must lie between 0 and Count minus 1, and the lookup is by position,
            // unlike GetView.
            if (this.Count <= Math.Max(viewIndex, referenceViewIndex) || Math.Min(viewIndex, referenceViewIndex) < 0) throw new ArgumentException("Wrong index!");
            return this[viewIndex].GetMatrix(referenceViewIndex);
        }

        public void Synchronize()
        {
            foreach (View item in this)
            {
                item.Synchronize();
            }
        }

        /// <summary>
        /// Set resolutions to combine different scale resolutions.
        /// </summary>
        /// <param name="outputScale">The output scale</param>
        /// <param name="inputScale">The input scale</param>
        /// <param name="isoScale">The isotropic scale</param>
        public void SetResolution(Vector outputScale, Vector inputScale, double isoScale)
        {
            // Replaces any earlier resolution with a new one.
            this.resolution = new Resolution(outputScale, inputScale, isoScale);
        }

        /// <summary>
        /// Get resolutions to combine different scale resolutions.
        /// </summary>
        /// <param name="outputScale">The output scale</param>
        /// <param name="inputScale">The input scale</param>
        /// <param name="isoScale">The isotropic scale</param>
        public void GetResolution(out Vector outputScale, out Vector inputScale, out double isoScale)
        {
            // With no resolution set, both vectors come back null and isoScale comes back 0.
            outputScale = inputScale = null;
            isoScale = 0;
            if (this.resolution != null)
            {
                outputScale = resolution.OutputScale;
                inputScale = resolution.InputScale;
                isoScale = resolution.IsoScale;
            }
        }

        public void LoadFromXml(IXStorage st)
        {
            // The first of these tags found below st wins, in this order; a node that is itself
            // named Transform is accepted as a fallback.
            string[] elements = new string[] { "Parameter", "Landmark", "Registration", "Point", "Mosaic", "Transform" };
            IXStorage storage = null;
            foreach (string element in elements)
            {
                storage = st.GetElement(element);
                if (storage != null) break;
            }
            if (storage == null && st.Name == "Transform") storage = st;
            if (storage == null) throw new ArgumentException("Incompatible version");
            // Clearing happens only after a tag was found, so a rejected document leaves the
            // current views in place.
            this.Clear();
            foreach (IXStorage element in storage.GetElements())
            {
                switch (element.Name)
                {
                    case "Dimension":
                        // Dimension must come before the View elements, because each view is built
                        // with the dimensionality read so far; the value passes through
                        // IpMath.Clip with 3 and 2 before it is stored.
                        this.numberOfDimensions = IpMath.Clip(element.Value.ObjectToInt(), 3, 2);
                        break;
                    case "Resolution":
                        this.resolution = new Resolution();
                        this.resolution.LoadFromXml(element);
                        break;
                    default:
                        if (element.Name.StartsWith("View"))
                        {
                            int viewIndex;
                            // View names are one-based, so View1 becomes index 0; a suffix that
                            // does not parse leaves 0 and gives index -1.
                            int.TryParse(element.Name.Substring("View".Length), out viewIndex);
                            View view = new View(this, viewIndex - 1, numberOfDimensions);
                            view.LoadFromXml(element);
                            base.Add(view);
                        }
                        break;
                }
            }
            // Every view is synchronized once all of them are present.
            Synchronize();
        }

        public void SaveToXml(IXStorage st)
        {
            // An empty set writes nothing, not even its modality element.
            if (this.Count == 0) return;
            string key = "Transform";
            // The tag comes only from the first view's modality and is one of those LoadFromXml
            // searches for; any other modality falls back to Transform.
            switch (this[0].Modality)
            {
                case Modality.Parameters:
                    key = "Parameter";
                    break;
                case Modality.Landmarks:
                    key = "Landmark";
                    break;
                case Modality.Registrations:
                    key = "Registration";
                    break;
                case Modality.Points:
                    key = "Point";
                    break;
                case Modality.Mosaic:
                    key = "Mosaic";
                    break;
                default:
                    break;
            }
            IXStorage node = st.OpenElement(key);
            // Dimension is written before any view so that loading reads it first.
            node.OpenElement("Dimension").SetValue(numberOfDimensions.ToString());
            // The Resolution child also lands ahead of the views.
            if (this.Resolution != null) this.Resolution.SaveToXml(node);
            foreach (View view in this)
            {
                // Views are written one-based, which matches the minus one applied on load.
                view.SaveToXml(node.OpenElement("View" + (view.Index + 1).ToString()));
            }
        }

        public override string ToString()
        {
            // Returns the raw key field, so an unkeyed set prints ??? rather than its index.
            return string.IsNullOrEmpty(key) ? base.ToString() : key;
        }

        protected override string GetKeyForItem(View item)
        {
            // Each view is registered under its own Key, and adding a second view with the same
            // Key throws.
            return item.Key;
        }
    }
}
