/*
 * Groups transform sets under subset keys, such as those built by GetTransformableItemKey, and
 * forwards every append, set and get call to the matching set. GetSubsetItem creates a set on
 * first use, so callers never register subsets beforehand; each new set gets the current count as
 * its index and shares this collection's execute site. Files are written as version 1.2, with one
 * Subset element per set carrying its key under Extend, while older single-set files are loaded
 * through TransformableItems. GetRotationTransforms derives a new collection from one set with the
 * translation removed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Zenlelio.Micro;
using CyriTix;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Processing.Numerics;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Processing
{
    public class TransformableItemsCollection : KeyedCollection<string, TransformableItems>, IXPersistable
    {
        public TransformableItemsCollection()
        {
        }

        public TransformableItemsCollection(IFunctionExecuteSite site)
        {
           this.ExecuteSite = site;
        }

        public IFunctionExecuteSite ExecuteSite { get; private set; }

        public View this[int subsetIndex, int viewIndex]
        {
            // Integer arguments are positions, and out-of-range values give null instead of
            // throwing.
            get { return (subsetIndex < this.Count && subsetIndex >= 0 && viewIndex < this[subsetIndex].Count && viewIndex >= 0) ? this[subsetIndex][viewIndex] : null; }
        }

        public View this[int subsetIndex, string viewKey]
        {
            // Only the subset position is checked; a view key that is absent still throws from the
            // KeyedCollection indexer.
            get { return (subsetIndex < this.Count && subsetIndex >= 0) ? this[subsetIndex][viewKey] : null; }
        }

        public View this[string subsetKey, int viewIndex]
        {
            // A missing subset key or an out-of-range view position gives null.
            get { return Contains(subsetKey) && viewIndex < this[subsetKey].Count && viewIndex >= 0 ? this[subsetKey][viewIndex] : null; }
        }

        public View this[string subsetKey, string viewKey]
        {
            get { return Contains(subsetKey) ? this[subsetKey][viewKey] : null; }
        }

        /// <summary>
        /// Get a string key from a combination of the image bounds, the subset bounds and the view dimension.
        /// </summary>
        /// <param name="imageBounds">Specify the image bounds.</param>
        /// <param name="subsetBounds">Specify the sub set bounds.</param>
        /// <param name="viewDimension">Specify the view dimension.</param>
        /// <returns>Generated key for <see cref="TransformableItems"/>.</returns>
        public static string GetTransformableItemKey(SubsetBounds imageBounds, SubsetBounds subsetBounds, ImageDimension processingDimension, ImageDimension viewDimension)
        {
            // Skips the processing and view dimensions and any dimension of size below 2. For each
            // remaining dimension it appends its name, the subset's start along it and a bar, then
            // ends with the view dimension's name. For example, one extra dimension of size 5 with
            // the subset starting at 3 adds its name followed by 3|.
            String key = String.Empty;
            foreach (ImageDimension d in imageBounds.GetContainedDimensions())
            {
                if (d == processingDimension || d == viewDimension || imageBounds.GetSize(d) < 2) continue;
                key += d.ToString() + subsetBounds.GetStart(d).ToString() + "|";
            }
            // A view dimension of -1 returns the fixed key "0" and discards whatever the loop
            // built.
            if (viewDimension == (ImageDimension)(-1)) return "0";
            key += viewDimension.ToString();
            return key;
        }

        /// <summary>
        /// Get a string key from a combination of the image bounds, the subset bounds and the view dimension with stars.
        /// </summary>
        /// <param name="imageBounds">Specify the image bounds.</param>
        /// <param name="subsetBounds">Specify the sub set bounds.</param>
        /// <param name="viewDimension">Specify the view dimension.</param>
        /// <returns>Generated key for <see cref="TransformableItems"/>.</returns>
        public static string GetTransformableItemKey(SubsetBounds imageBounds, SubsetBounds subsetBounds, ImageDimension processingDimension, ImageDimension viewDimension, List<ImageDimension> starDimensions)
        {
            // Works like the other overload, except that dimensions listed in starDimensions
            // contribute an asterisk in place of their start, so subsets that differ only along
            // them share one key; a null list behaves exactly like the other overload.
            String key = String.Empty;
            foreach (ImageDimension d in imageBounds.GetContainedDimensions())
            {
                if (d == processingDimension || d == viewDimension || imageBounds.GetSize(d) < 2) continue;
                if (starDimensions != null)
                {
                    if (starDimensions.Contains(d))
                        key += d.ToString() + "*|";
                    else
                        key += d.ToString() + subsetBounds.GetStart(d).ToString() + "|";
                }
                else
                    key += d.ToString() + subsetBounds.GetStart(d).ToString() + "|";
            }
            if (viewDimension == (ImageDimension)(-1)) return "0";
            key += viewDimension.ToString();
            return key;
        }

        public TransformableItemsCollection GetRotationTransforms(String subsetKey)
        {
            // An empty collection yields null.
            if (this.Count < 1) return null;
            this.AdjustPointThreshold(false);
            TransformableItemsCollection converted = null;
            // With a single set or no key the first set is used; otherwise GetFirstItems picks it.
            TransformableItems itemToConvert = (this.Count == 1 || string.IsNullOrEmpty(subsetKey)) ? this[0] : this.GetFirstItems(subsetKey);
            // A set with fewer than two views also yields null, so callers must handle null.
            if (itemToConvert != null && itemToConvert.Count > 1)
            {
                converted = new TransformableItemsCollection(this.ExecuteSite);
                // The converted set keeps the source set's key, so it can be looked up under the
                // same subset key.
                String key = GetKeyForItem(itemToConvert);
                foreach (View view in itemToConvert)
                {
                    Matrix m = view.Matrix.Clone();
                    // Zeroing the fourth column of the first three rows removes the translation
                    // terms of a homogeneous 3D matrix and keeps rotation and scale.
                    m[0, 3] = m[1, 3] = m[2, 3] = 0;
                    // AppendMatrix creates the set on first use and marks it three-dimensional.
                    converted.AppendMatrix(key, m);
                }
            }
            return converted;
        }

        public void Load(String fileName)
        {
            XStorage st = new XStorage();
            st.Load(fileName);
            if (st.Name != "Transformation") throw new ArgumentException("Incompatible XML");
            double version = st.OpenElement("Version").ObjectToDouble();
            // Newer files are rejected before anything is cleared.
            if (version > 1.2) throw new ArgumentException("Incompatible version");
            // A file below 1.2 holds one set. TransformableItems.Load reopens the file and applies
            // its own limit of 1.1. The result then replaces every set under the key "0", since it
            // has no explicit key, and the clearing happens only after that load succeeds.
            if (version < 1.2)
            {
                TransformableItems items = new TransformableItems(this.ExecuteSite);
                items.Load(fileName);
                this.Clear();
                this.Add(items);
            }
            else LoadFromXml(st);
        }

        public void Save(String fileName)
        {
            XStorage st = new XStorage("Transformation");
            // Always writes 1.2, so files saved here never take the single-set path on load.
            st.OpenElement("Version").SetValue("1.2");
            SaveToXml(st);
            st.Save(fileName);
        }

        /// <summary>
        /// Append translation, rotation and scaling parameters of subset items.
        /// </summary>
        /// <param name="subsetKey">The key of subset items</param>
        /// <param name="translation">The translation vector</param>
        /// <param name="rotation">The rotation angles</param>
        /// <param name="scaling">The scaling vector</param>
        /// <param name="inverse">Is inverse</param>
        public void AppendParameters(String subsetKey, Vector translation, Vector rotation, Vector scaling, bool isInverse)
        {
            // Like every forwarding method below, this goes through GetSubsetItem, so an unknown
            // key first creates an empty set; for Get and Set calls that set has no views, and the
            // index check then throws.
            this.GetSubsetItem(subsetKey).AppendParameters(translation, rotation, scaling, isInverse);
        }

        /// <summary>
        /// Set translation, rotation and scaling parameters of this transforms.
        /// </summary>
        /// <param name="subsetKey">The key of subset items</param>
        /// <param name="index">The index of this transforms</param>
        /// <param name="translation">The translation vector</param>
        /// <param name="rotation">The rotation angles</param>
        /// <param name="scaling">The scaling vector</param>
        public void SetParameters(String subsetKey, int index, Vector translation, Vector rotation, Vector scaling)
        {
            // No inverse flag is passed here, so the view stores false.
            this.GetSubsetItem(subsetKey).SetParameters(index, translation, rotation, scaling);
        }

        /// <summary>
        /// Get translation, rotation and scaling parameters of this transforms.
        /// </summary>
        /// <param name="subsetKey">The key of subset items</param>
        /// <param name="index">The index of this transforms</param>
        /// <param name="translation">The translation vector</param>
        /// <param name="rotation">The rotation angles</param>
        /// <param name="scaling">The scaling vector</param>
        /// <param name="isInverse">Is multiple inversed</param>
        public void GetParameters(String subsetKey, int index, out Vector translation, out Vector rotation, out Vector scaling, out bool isInverse)
        {
            this.GetSubsetItem(subsetKey).GetParameters(index, out translation, out rotation, out scaling, out isInverse);
        }

        /// <summary>
        /// Append landmarks into subset items.
        /// </summary>
        /// <param name="subsetKey">The key of subset items</param>
        /// <param name="referenceView">Appended view index</param>
        /// <param name="points">The fallowed points</param>
        public void AppendLandmarks(String subsetKey, int referenceView, params Vector[] points)
        {
            // The set ignores fewer than three points, but the subset is created either way.
            this.GetSubsetItem(subsetKey).AppendLandmarks(referenceView, points);
        }

        /// <summary>
        /// Set landmarks into this transforms.
        /// </summary>
        /// <param name="subsetKey">The key of subset items</param>
        /// <param name="index">The index of this transforms</param>
        /// <param name="referenceView">Appended view index</param>
        /// <param name="points">The fallowed points</param>
        public void SetLandmarks(String subsetKey, int index, int referenceView, params Vector[] points)
        {
            this.GetSubsetItem(subsetKey).SetLandmarks(index, referenceView, points);
        }

        /// <summary>
        /// Get landmarks from this transforms.
        /// </summary>
        /// <param name="subsetKey">The key of subset items</param>
        /// <param name="index">The index of this transforms</param>
        /// <param name="referenceview">Returned the referenced view index</param>
        /// <param name="points">The fallowed points</param>
        public void GetLandmarks(String subsetKey, int index, out int referenceView, out Vector[] points)
        {
            this.GetSubsetItem(subsetKey).GetLandmarks(index, out referenceView, out points);
        }

        /// <summary>
        /// Append 2D registration data into subset items.
        /// </summary>
        /// <param name="subsetKey">The key of subset items</param>
        /// <param name="matrix">The registration matrix</param>
        /// <param name="infoTranslation">The translation vector</param>
        /// <param name="infoRotation">The rotation angles</param>
        /// <param name="infoScaling">The scaling vector</param>
        /// <param name="rmse">The statistical RMSE</param>
        public void AppendRegistration(String subsetKey, Matrix matrix, Vector infoTranslation, Vector infoRotation, Vector infoScaling, double rmse)
        {
            // Registration views take their dimensionality from the length of the translation
            // vector.
            this.GetSubsetItem(subsetKey).AppendRegistration(matrix, infoTranslation, infoRotation, infoScaling, rmse);
        }

        public void AppendMatrix(String subsetKey, Matrix matrix)
        {
            // Bare matrices are stored as three-dimensional regardless of what the subset held
            // before.
            this.GetSubsetItem(subsetKey).AppendMatrix(matrix);
        }

        /// <summary>
        /// Set information of a registration into subset items.
        /// </summary>
        /// <param name="subsetKey">The key of subset items</param>
        /// <param name="index">The index of this transforms</param>
        /// <param name="translation">The translation vector</param>
        /// <param name="rotation">The rotation angles</param>
        /// <param name="scaling">The scaling vector</param>
        public void SetInfo(String subsetKey, int index, Vector translation, Vector rotation, Vector scaling, double rmse)
        {
            this.GetSubsetItem(subsetKey).SetInfo(index, translation, rotation, scaling, rmse);
        }

        /// <summary>
        /// Get information of a registration into subset items.
        /// </summary>
        /// <param name="subsetKey">The key of subset items</param>
        /// <param name="index">The index of this transforms</param>
        /// <param name="translation">The translation vector</param>
        /// <param name="rotation">The rotation angles</param>
        /// <param name="scaling">The scaling vector</param>
        public void GetInfo(String subsetKey, int index, out Vector translation, out Vector rotation, out Vector scaling, out double rmse)
        {
            this.GetSubsetItem(subsetKey).GetInfo(index, out translation, out rotation, out scaling, out rmse);
        }

        /// <summary>
        /// Set resolutions to combine different scale resolutions.
        /// </summary>
        /// <param name="subsetKey">The key of subset items</param>
        /// <param name="outputScale">The output scale</param>
        /// <param name="inputScale">The input scale</param>
        /// <param name="isoScale">The isotropic scale</param>
        public void SetResolution(String subsetKey, Vector outputScale, Vector inputScale, double isoScale)
        {
            // Each subset carries at most one resolution, replaced on every call.
            this.GetSubsetItem(subsetKey).SetResolution(outputScale, inputScale, isoScale);
        }

        /// <summary>
        /// Get resolutions to combine different scale resolutions.
        /// </summary>
        /// <param name="subsetKey">The key of subset items</param>
        /// <param name="outputScale">The output scale</param>
        /// <param name="inputScale">The input scale</param>
        /// <param name="isoScale">The isotropic scale</param>
        public void GetResolution(String subsetKey, out Vector outputScale, out Vector inputScale, out double isoScale)
        {
            // A subset without a resolution returns null scales and isoScale 0.
            this.GetSubsetItem(subsetKey).GetResolution(out outputScale, out inputScale, out isoScale);
        }

        /// <summary>
        /// Append points into subset items.
        /// </summary>
        /// <param name="subsetKey">The key of subset items</param>
        /// <param name="points">The fallowed points</param>
        public void AppendPoints(String subsetKey, params Vector[] points)
        {
            // Null, or fewer than three points, adds no view, though the subset is still created.
            this.GetSubsetItem(subsetKey).AppendPoints(points);
        }

        /// <summary>
        /// Set points into this transforms.
        /// </summary>
        /// <param name="subsetKey">The key of subset items</param>
        /// <param name="index">The index of this transforms</param>
        /// <param name="points">The fallowed points</param>
        public void SetPoints(String subsetKey, int index, params Vector[] points)
        {
            this.GetSubsetItem(subsetKey).SetPoints(index, points);
        }

        /// <summary>
        /// Get points from this transforms.
        /// </summary>
        /// <param name="subsetKey">The key of subset items</param>
        /// <param name="index">The index of this transforms</param>
        /// <param name="points">The fallowed points</param>
        public void GetPoints(String subsetKey, int index, out Vector[] points)
        {
            this.GetSubsetItem(subsetKey).GetPoints(index, out points);
        }

        public void SetPointsParameters(String subsetKey, double threshold, double tolerance, double inlierRatio)
        {
            // Applies to every view in the subset that has points, not to a single view.
            this.GetSubsetItem(subsetKey).SetPointsParameters(threshold, tolerance, inlierRatio);
        }

        /// <summary>
        /// Append a mosaicking overlap with each fused image.
        /// </summary>
        /// <param name="subsetKey">The key of the subset items for a mosaicking modality.</param>
        /// <param name="overlapRegion">The mosaicking overlaps region within the external bounds.</param>
        public void AppendMosaic(String subsetKey, String key, Overlap overlapRegion)
        {
            // A null or empty view key lets the set number the new view by position.
            this.GetSubsetItem(subsetKey).AppendMosaic(key, overlapRegion);
        }

        /// <summary>
        /// Set a mosaicking overlap with each fused image.
        /// </summary>
        /// <param name="subsetKey">The key of the subset items for a mosaicking modality.</param>
        /// <param name="overlapRegion">The mosaicking overlaps region within the external bounds.</param>
        public void SetMosaic(String subsetKey, int index, Overlap overlapRegion)
        {
            this.GetSubsetItem(subsetKey).SetMosaic(index, overlapRegion);
        }

        /// <summary>
        /// Get a mosaicking overlap with each fused image.
        /// </summary>
        /// <param name="subsetKey">The key of the subset items for a mosaicking modality.</param>
        /// <param name="overlap">The mosaicking overlaps region within the external bounds.</param>
        public void GetMosaic(String subsetKey, int index, out Overlap overlap)
        {
            this.GetSubsetItem(subsetKey).GetMosaic(index, out overlap);
        }

        /// <summary>
        /// Get a mosaicking overlap with each fused image.
        /// </summary>
        /// <param name="subsetKey">The key of the subset to query the mosaicking modality keyed buy.</param>
        /// <returns>Returned a <see cref="TransformableItems"/>.</returns>
        public TransformableItems GetMosaic(String subsetKey)
        {
            // Returns the whole set, creating an empty one when the key is unknown.
            return this.GetSubsetItem(subsetKey);
        }

        public Matrix[][] GetAllTransformMatrices(String subsetKey)
        {
            // Rows and columns follow view positions within that subset.
            return this.GetSubsetItem(subsetKey).GetAllTransformMatrices();
        }

        public Matrix GetTransformMatrix(String subsetKey, int viewIndex, int referenceViewIndex)
        {
            // Both indices are positions within the subset and must be in range, or the set
            // throws.
            return this.GetSubsetItem(subsetKey).GetTransformMatrix(viewIndex, referenceViewIndex);
        }

        public void Synchronize()
        {
            // Each set in turn synchronizes all of its views.
            foreach (TransformableItems item in this)
            {
                item.Synchronize();
            }
        }

        public TransformableItems GetSubsetItemOrNull(String key)
        {
            // Unlike GetSubsetItem, this never adds a set.
            return Contains(key) ? this[key] : null;
        }

        public void LoadFromXml(IXStorage st)
        {
            // Existing sets are dropped before parsing, so a failure part-way leaves only the sets
            // read so far.
            this.Clear();
            foreach (IXStorage element in st.GetElements())
            {
                switch (element.Name)
                {
                    // Version sits beside the Subset elements because Load passes the document
                    // root; other unknown names are ignored.
                    case "Version": break;
                    default:
                        if (element.Name.StartsWith("Subset"))
                        {
                            // Extend holds the saved key; a subset without it keeps ??? and so
                            // reports its index as its key.
                            String key = "???";
                            foreach (IXStorage sub in element.GetElements())
                            {
                                if (sub.Name == "Extend") key = sub.Value.ObjectToString();
                            }
                            int index;
                            // Subset names are one-based, and a name that does not parse gives
                            // index -1.
                            int.TryParse(element.Name.Substring("Subset".Length), out index);
                            TransformableItems items = new TransformableItems(key, index - 1, this.ExecuteSite);
                            // The Subset element is handed over whole; the set searches it for its
                            // modality tag and does not read Extend.
                            items.LoadFromXml(element);
                            // Adding registers the set's Key, so two subsets with the same key
                            // make the load throw.
                            base.Add(items);
                        } break;
                }
            }
        }

        public void SaveToXml(IXStorage st)
        {
            // Each set is written as Subset plus its index plus one; an empty set writes only its
            // Extend.
            foreach (TransformableItems item in this)
            {
                IXStorage node = st.OpenElement("Subset" + (item.Index + 1).ToString());
                // Key is written even for unkeyed sets, so after a reload their index text becomes
                // an explicit key.
                node.OpenElement("Extend").SetValue(item.Key);
                item.SaveToXml(node);
            }
        }

        public override string ToString()
        {
            // Reports the subset count and the modality of the first view of the first set, or the
            // default text when there is none.
            return this[0, 0] != null ? string.Format("{0} Subset(s) of <{1}>", this.Count, this[0, 0].Modality.ToString()) : base.ToString();
        }

        protected override string GetKeyForItem(TransformableItems item)
        {
            // Sets are registered under Key, which is the explicit key or the index as text.
            return item.Key;
        }

        private TransformableItems GetSubsetItem(String key)
        {
            if (!Contains(key))
            {
                // A new set takes the current count as its index and inherits the execute site.
                TransformableItems items = new TransformableItems(key, this.Count, this.ExecuteSite);
                base.Add(items);
            }
            return this[key];
        }
    }
}
