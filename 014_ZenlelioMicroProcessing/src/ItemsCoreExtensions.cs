/*
 * Extension methods that move bead point lists to and from XML files, filter and copy them, and
 * manage a TransformableItemsCollection of registration results. ExtendRegistrationItems
 * recursively walks every single-index subset of the given bounds. It stores a registration block
 * under each subset's key through AppendRegistrationBlock, using FindNextItem to find a stored
 * block when none is at hand. IsValid underlies CheckShear and AdjustPointThreshold. Threshold
 * adjustment lowers each failing points view's bead threshold step by step. CheckShear tests valid
 * 3D point transforms for axis angles and lengths far from a pure rotation.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Zenlelio.Micro.Diagnostics;
using CyriTix;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Processing.Numerics;

namespace Zenlelio.Micro.Processing
{
    //---------------------------------------------------------------------------
    /// <summary>
    /// ItemCoreExtensions
    /// </summary>
    /// <remarks>
    /// All items that are defined in the ItemsCore assembly and need an XML 
    /// read/write methods.
    /// </remarks>
    public static class ItemsCoreExtensions
    {
        #region IXPersist

        /// <summary>
        /// LoadFromXmlFile
        /// </summary>
        /// <param name="listOfVectorArrays"></param>
        /// <param name="fileName"></param>
        public static void LoadFromXmlFile(this List<Vector[]> listOfVectorArrays, string fileName)
        {
            // A missing file leaves the list untouched, without clearing it or reporting an error.
            if (File.Exists(fileName))
            {
                // Existing arrays are dropped, so afterwards the list holds only what the file
                // contains.
                listOfVectorArrays.Clear();

                XDocument xdoc = XDocument.Load(fileName);

                // Reads the layout written by SaveToXmlFile: each child of the root becomes one
                // array and each grandchild one Vector, in document order. Element names are not
                // checked.
                foreach (XElement el in xdoc.Elements())
                {
                    XStorage xSt = new XStorage(el);
                    foreach (IXStorage stElement in xSt.GetElements())
                    {
                        var vectorStorage = stElement.GetElements();
                        var vectorList = new List<Vector>();
                        foreach (var element in vectorStorage)
                        {
                            Vector vector = new Vector();
                            vector.LoadFromXml(element);
                            vectorList.Add(vector);
                        }
                        listOfVectorArrays.Add(vectorList.ToArray());
                    }
                    // An XML document has a single root element, so the loop body runs at most
                    // once.
                    return;
                }
            }
        }


        /// <summary>
        /// SaveToXmlFile
        /// </summary>
        /// <param name="listOfVectorArrays"></param>
        /// <param name="fileName"></param>
        public static void SaveToXmlFile(this List<Vector[]> listOfVectorArrays, string fileName)
        {
            // Arrays are named D0, D1, ... and their vectors V0, V1, ..., so the file keeps both
            // orders. An empty list writes a root with no children.
            int index = 0;
            var rootStorage = new XStorage("Root");
            foreach (var vectorArray in listOfVectorArrays)
            {
                int vectorIndex = 0;
                var storage = rootStorage.AddElement("D" + (index++).ToString());
                foreach (var vector in vectorArray)
                {
                    var vectorStorage = storage.AddElement("V" + (vectorIndex++).ToString());
                    vector.SaveToXml(vectorStorage);
                }
            }
            var xdoc = new XDocument(rootStorage.StorageElement as XElement);
            // XDocument.Save replaces an existing file of the same name.
            xdoc.Save(fileName);
        }


        /// <summary>
        /// Threshold all Beads based on intensity or coordinate.
        /// </summary>
        /// <param name="thisLocationArray"></param>
        /// <param name="threshold"></param>
        /// <param name="removeIntensities"></param>
        /// <param name="intensityComponentIndex"></param>
        /// <returns></returns>
        public static List<Vector> Threshold(this Vector[] thisLocationArray, double threshold = double.MinValue, bool removeIntensities = false, int intensityComponentIndex = 3)
        {
            // Comparisons are strict, so a component equal to the threshold is dropped, and so is
            // a NaN component. With the default of double.MinValue, only vectors whose component
            // is exactly double.MinValue or NaN are dropped.
            var res = new List<Vector>();
            if (removeIntensities)
            {
                // Only indices 2 and 3 can be stripped: 2 keeps x and y, and 3 keeps x, y and z.
                // Example: with threshold 100, (1, 2, 3, 150) becomes (1, 2, 3) and (1, 2, 3, 80)
                // is dropped.
                switch (intensityComponentIndex)
                {
                    case 2:
                        Array.ForEach(thisLocationArray, (x) =>
                        {
                            if (x[2] > threshold)
                                res.Add(new Vector(x[0], x[1]));
                        });
                        break;

                    case 3:
                        Array.ForEach(thisLocationArray, (x) =>
                        {
                            if (x[3] > threshold)
                                res.Add(new Vector(x[0], x[1], x[2]));
                        });
                        break;

                    default:
                        throw new ArgumentException("Unexpected component index");
                }
            }
            else
            {
                // Without stripping, the original Vector instances are added rather than new ones,
                // and any component index can be used.
                Array.ForEach(thisLocationArray, (x) =>
                {
                    if (x[intensityComponentIndex] > threshold)
                        res.Add(x);
                }
                );
            }

            return res;
        }

        /// <summary>
        /// GetMaximumOfComponent
        /// </summary>
        /// <param name="thisArray"></param>
        /// <param name="componentIndex"></param>
        /// <returns></returns>
        public static double GetMaximumOfComponent(this Vector[] thisArray, int componentIndex)
        {
            // An empty array returns double.MinValue. A NaN component makes the result NaN, since
            // Math.Max returns NaN when either argument is NaN.
            double maxValue = double.MinValue;
            Array.ForEach(thisArray, (x) => maxValue = Math.Max(maxValue, x[componentIndex]));
            return maxValue;
        }

        /// <summary>
        /// Clone
        /// </summary>
        /// <param name="listOfVectorArrays"></param>
        /// <returns></returns>
        public static List<Vector[]> Clone(this List<Vector[]> listOfVectorArrays)
        {
            // The list and each array are new and are filled with Vector.Clone results. Adding or
            // replacing elements in the copy therefore leaves the source list unchanged.
            List<Vector[]> clone = new List<Vector[]>();
            foreach (var vectorArray in listOfVectorArrays)
            {
                var arrayClone = new List<Vector>();
                Array.ForEach(vectorArray, x => arrayClone.Add(x.Clone()));
                clone.Add(arrayClone.ToArray());
            }
            return clone;
        }

        #endregion

        #region TransformableItems
        /// <summary>
        /// AddMvmPsfInformationTo
        /// </summary>
        /// <param name="thisCollection"></param>
        /// <param name="image"></param>
        /// <param name="reduceToRegistrationModality"></param>
        public static void AddMvmPsfInformationTo(this TransformableItemsCollection thisCollection, IImage image, bool reduceToRegistrationModality = false)
        {
            // Does nothing for images that are not an ImageDocument.
            var doc = image as ImageDocument;
            if (doc != null)
            {
                var pm = doc.Metadata.Information.Processing;

                // Multiview parameters are written only when absent; if they already exist, the
                // collection is not used for them.
                if (pm.HasMVM == false)
                {
                    // This clears the info of every non-registration view in the caller's own
                    // collection before it is written, and the change remains afterwards.
                    if (reduceToRegistrationModality)
                    {
                        foreach (var item in thisCollection)
                        {
                            foreach (var view in item)
                            {
                                if (view.Modality != Modality.Registrations)
                                {
                                    view.SetInfo(null, null, null, double.NaN);
                                }
                            }
                        }
                    }

                    pm.MVM.SetMultiviewParameter(thisCollection);
                }

                // PSF data is initialised from acquisition data when absent; otherwise it is only
                // updated with the multiview parameters.
                if (pm.HasPSF == false)
                    pm.PSF.InitializeFromAcquisitionData(doc, false);
                else
                    pm.PSF.SetMultiviewParameters(doc);
            }
        }

        /// <summary>
        /// AppendRegistrationBlock
        /// </summary>
        /// <param name="thisCollection"></param>
        /// <param name="registrationBlock"></param>
        /// <param name="imageBounds"></param>
        /// <param name="subsetBounds"></param>
        /// <param name="viewDimension"></param>
        /// <param name="processingDimension"></param>
        public static void AppendRegistrationBlock(this TransformableItemsCollection thisCollection, TransformableItems registrationBlock, SubsetBounds imageBounds, SubsetBounds subsetBounds, ImageDimension viewDimension, ImageDimension processingDimension)
        {
            // Key order is covering bounds, subset bounds, processing dimension, view dimension.
            // The same order is used wherever keys are built in this class.
            var key = TransformableItemsCollection.GetTransformableItemKey(imageBounds, subsetBounds, processingDimension, viewDimension);
            // An existing key is never overwritten, so the first block stored for a subset wins
            // and later calls for it do nothing.
            if (!thisCollection.Contains(key))
            {

                if (registrationBlock != null)
                {
                    foreach (View view in registrationBlock)
                    {
                        // Registration views copy the matrix and fit results. Points views set the
                        // resolution before their points are appended. Views of any other modality
                        // are skipped.
                        switch (view.Modality)
                        {
                            case Modality.Registrations:
                                thisCollection.AppendRegistration(key, view.Matrix, view.RegistrationInfo.Translation, view.RegistrationInfo.Rotation, view.RegistrationInfo.Scaling, view.RegistrationInfo.Rmse);
                                break;

                            case Modality.Points:
                                thisCollection.SetResolution(key, view.Resolution.OutputScale, view.Resolution.InputScale, view.Resolution.IsoScale);
                                thisCollection.AppendPoints(key, view.Points.Values);
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// ExtendRegistrationItems
        /// </summary>
        /// <param name="thisCollection"></param>
        /// <param name="bounds"></param>
        /// <param name="viewDimension"></param>
        /// <param name="processingDimension"></param>
        /// <param name="appendBlock"></param>
        /// <param name="coveringBounds"></param>
        /// <param name="dimensionIndex"></param>
        public static void ExtendRegistrationItems(this TransformableItemsCollection thisCollection, SubsetBounds bounds, ImageDimension viewDimension, ImageDimension processingDimension, TransformableItems appendBlock = null, SubsetBounds coveringBounds = null, int dimensionIndex = 0)
        {
            // The top-level call fixes the covering bounds and recursion passes them down, so all
            // keys made in one run share the same covering part.
            if (coveringBounds == null)
            {
                coveringBounds = bounds;
            }
            // Recursion ends once every contained dimension has been narrowed to one index. The
            // block is then stored under the fully narrowed bounds.
            var containedDimensions = bounds.GetContainedDimensions(false);
            if (dimensionIndex >= containedDimensions.Length)
            {
                AppendRegistrationBlock(thisCollection, appendBlock, coveringBounds, bounds, viewDimension, processingDimension);
                return;
            }

            // When no block is given, the item keyed by the view dimension's name is taken out of
            // the collection. Its content is then re-added under each per-subset key.
            if (appendBlock == null)
            {
                // just to be sure, in order to extend the complete registration block with new dimensions. Remove old item...
                appendBlock = thisCollection.GetSubsetItemOrNull(viewDimension.ToString());

                if (appendBlock != null)
                {
                    thisCollection.Remove(appendBlock);
                }
            }

            // Each index in this dimension's range gets its own bounds with size 1 there. Example:
            // a range starting at 2 with size 3 gives subsets at 2, 3 and 4, each recursed into
            // for the next dimension.
            var dimension = containedDimensions[dimensionIndex];
            var subRange = bounds.GetRange(containedDimensions[dimensionIndex]);
            for (int sub = subRange.Start; sub < (subRange.Start + subRange.Size); sub++)
            {
                var subBounds = bounds.Clone();
                subBounds.SetStart(subRange.Dimension, sub);
                subBounds.SetSize(subRange.Dimension, 1);
                // Only dimensions other than the processing and view dimensions pick a block. An
                // item already stored for the subset replaces the current one, and the chosen
                // block carries over to later indices in this loop.
                if (dimension != processingDimension && dimension != viewDimension)
                {
                    var key = TransformableItemsCollection.GetTransformableItemKey(coveringBounds, subBounds, processingDimension, viewDimension);
                    if (thisCollection.Contains(key))
                        appendBlock = thisCollection[key];

                    // If still nothing is found, FindNextItem searches the current bounds,
                    // starting at this dimension, for any stored item to use.
                    if (appendBlock == null)
                    {
                        // try again to find a target...
                        appendBlock = thisCollection.FindNextItem(bounds, viewDimension, processingDimension, coveringBounds, dimensionIndex);
                    }
                }

                thisCollection.ExtendRegistrationItems(subBounds, viewDimension, processingDimension, appendBlock, coveringBounds, dimensionIndex + 1);
            }
        }

        /// <summary>
        /// Check for Shear
        /// </summary>
        /// <param name="thisCollection"></param>
        /// <param name="maxShearAngle"></param>
        /// <param name="maxDeltaUnity"></param>
        /// <returns></returns>
        /// <remarks>
        /// Shift and Rotation is ignored when checking if the registration data is valid.
        /// </remarks>
        public static bool CheckShear(this TransformableItemsCollection thisCollection, double maxShearAngle = 3.0, double maxDeltaUnity = 0.1)
        {
            // Returns false at once when any checked transform is invalid, so true means a valid
            // set with too much shear or scaling. True is returned at the first offending view.
            if (thisCollection.IsValid())
            {
                // for all items to be linked
                foreach (var item in thisCollection)
                {
                    if (item.NumberOfDimensions == 3) // Only check 3D
                    {
                        // Create a list of vectors pointing at columns of M
                        foreach (var view in item)
                        {
                            // Only points views with a valid transform are tested; registration
                            // views are not.
                            if (view.TransformValid && view.Modality == Modality.Points)
                            {
                                // Use zeroT to ignore any translations or rotations and calculate images
                                // of base vectors, rotatry matrix M that is stored with the view does not
                                // always have the shape we desire. It has to be decomposed in shear, scaling
                                // and rotation and the then reconstructed for the validity checks.

                                // Pre- and post-multiply by zeroT for M, it has already been extracted from view
                                var cm = Matrix.GetZisAffineSquareMatrix(view.Matrix, 3);

                                var ccm = cm * (Matrix)new Vector(0, 0, 0, 1);       // Origin = T x (V x M x V) x (-T) = M(0,0,0,1), except for the last coordinate
                                var cd1 = cm * (Matrix)new Vector(1, 0, 0, 1) - ccm; // OriginT x M x (-T) -(OriginT x OriginM x (-T)) = Origin x (X x M x X - XI) x (-T) = M x X - X
                                var cd2 = cm * (Matrix)new Vector(0, 1, 0, 1) - ccm; // OriginT x M x (-T) -(OriginT x OriginM x (-T)) = Origin x (Y x M x Y - YI) x (-T) = M x Y - Y
                                var cd3 = cm * (Matrix)new Vector(0, 0, 1, 1) - ccm; // OriginT x M x (-T) -(OriginT x OriginM x (-T)) = Origin x (Z x M x Z - ZI) x (-T) = M x Z - Z

                                var d1 = new Vector(cd1[0, 0], cd1[1, 0], cd1[2, 0], cd1[3, 0]); // Extract M x X - X 
                                var d2 = new Vector(cd2[0, 0], cd2[1, 0], cd2[2, 0], cd2[3, 0]); // Extract M x Y - Y 
                                var d3 = new Vector(cd3[0, 0], cd3[1, 0], cd3[2, 0], cd3[3, 0]); // Extract M x Z - Z 

                                // d1, d2, and d3 are the new directions of the axis X, Y, and Z after transform. The angles
                                // between them can be calculated using the dot product and should be 90 degrees for no shear. 
                                var norm1 = d1.Norm();
                                var norm2 = d2.Norm();
                                var norm3 = d3.Norm();

                                var toAngle = 180 / Math.PI;
                                // Acos of the normalised dot product gives the axis angle in
                                // degrees. Example: a normalised dot product of 0.0523 gives about
                                // 87 degrees, a deviation of 3, which is not above the default 3
                                // and passes. A zero-length axis makes these divisions NaN, and
                                // NaN comparisons are false, so only its size check can trigger.
                                var dp12 = Math.Acos(d1.DotProduct(d2) / (norm1 * norm2)) * toAngle;
                                var dp13 = Math.Acos(d1.DotProduct(d3) / (norm1 * norm3)) * toAngle;
                                var dp23 = Math.Acos(d2.DotProduct(d3) / (norm2 * norm3)) * toAngle;

                                // The deviation from the expected shape of the transform is calculated
                                var deltaShearAngle1 = Math.Abs(Math.Abs(dp12) - 90);
                                var deltaShearAngle2 = Math.Abs(Math.Abs(dp13) - 90);
                                var deltaShearAngle3 = Math.Abs(Math.Abs(dp23) - 90);

                                // The expected changes in size from the view and the values in the reduced transform can also be calculated
                                var deltaSizeFace1 = Math.Abs(norm1 - 1);
                                var deltaSizeFace2 = Math.Abs(norm2 - 1);
                                var deltaSizeFace3 = Math.Abs(norm3 - 1);

                                if (deltaShearAngle1 > maxShearAngle ||
                                    deltaShearAngle2 > maxShearAngle ||
                                    deltaShearAngle3 > maxShearAngle ||
                                    deltaSizeFace1 > maxDeltaUnity ||
                                    deltaSizeFace2 > maxDeltaUnity ||
                                    deltaSizeFace3 > maxDeltaUnity)
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }


        /// <summary>
        /// returns true, if all transformables are valid
        /// </summary>
        /// <param name="thisCollection"></param>
        /// <param name="checkIfAnyItemIsValid"></param>
        /// <returns></returns>
        public static bool IsValid(this TransformableItemsCollection thisCollection, bool checkIfAnyItemIsValid = false)
        {
            // Views with Index 0 or below are never checked. With no views above index 0, the
            // result is true in the default mode and false in any-valid mode.
            foreach (var item in thisCollection)
            {
                foreach (var view in item)
                {
                    if (view.Index > 0)
                    {
                        if (checkIfAnyItemIsValid)
                        {
                            if (view.TransformValid)
                                return true;
                        }
                        else
                        {
                            if (!view.TransformValid)
                                return false;
                        }
                    }
                }
            }
            return !checkIfAnyItemIsValid;
        }

        /// <summary>
        /// Returns true if there are any items.
        /// </summary>
        /// <param name="thisCollection"></param>
        /// <returns></returns>
        public static bool HasItems(this TransformableItemsCollection thisCollection)
        {
            // Items with no views do not count, and the whole collection is walked even after the
            // first view is found.
            int numberOfItems = 0;
            foreach (TransformableItems transformableItems in thisCollection)
            {
                foreach (View view in transformableItems)
                {
                    numberOfItems++;
                }
            }
            return numberOfItems > 0;
        }

        /// <summary>
        /// SetPointParameters
        /// </summary>
        /// <param name="thisCollection"></param>
        /// <param name="threshold"></param>
        /// <param name="tolerance"></param>
        /// <param name="inlierRatio"></param>
        public static void SetPointParameters(this TransformableItemsCollection thisCollection, double threshold = 10, double tolerance = 0.025d, double inlierRatio = 0.8)
        {
            foreach (TransformableItems item in thisCollection)
            {
                item.SetPointsParameters(threshold, tolerance, inlierRatio);
            }
            // Called with messages off and its result dropped, so callers learn of remaining
            // invalid transforms only through IsValid.
            thisCollection.AdjustPointThreshold();
        }

        /// <summary>
        /// AdjustPointThreshold
        /// </summary>
        /// <param name="thisCollection"></param>
        /// <param name="printMessage"></param>
        /// <returns></returns>
        public static bool AdjustPointThreshold(this TransformableItemsCollection thisCollection, bool printMessage = false)
        {

            // A pending cancellation returns false before anything changes.
            if (thisCollection.ExecuteSite != null && thisCollection.ExecuteSite.CancellationPending)
            {
                return false;
            }

            // An already valid collection returns true with thresholds untouched.
            if (!thisCollection.IsValid())
            {
                const double decreaseThreshold = 0.25;

                foreach (var item in thisCollection)
                {
                    foreach (var view in item)
                    {
                        if (view.TransformValid == false && view.Modality == Modality.Points)
                        {
                            if (printMessage)
                            {

                                var info = String.Format("Insufficient number of beads for View {0}, re-evaluating with new threshold...", view.Index);
                                LocalEventLog.Instance.Add(new UserInformation(UserInformationType.Info, info));
                            }
                            // Note that the threshold must be adjusted in view, not in points!
                            view.Points.Threshold -= decreaseThreshold; // Repetitive lowering of threshold for filtering of point fits.
                            // The threshold is lowered once before the first try and by 0.25 after
                            // each failed try, and no try is made at 3 or below. Example: from 10
                            // the view is synchronized at 9.75, 9.5, ... 3.25, at most 27 times.
                            // From 3.25 or lower there is no try at all. The last lowered value
                            // remains when no try succeeds.
                            while (view.Points.Threshold > 3)
                            {
                                // TransformValid is read only after Synchronize at each new
                                // threshold.
                                view.Synchronize();

                                // Cancelling mid-loop returns false and leaves thresholds already
                                // lowered as they are.
                                if (thisCollection.ExecuteSite != null && thisCollection.ExecuteSite.CancellationPending)
                                {
                                    return false;
                                }

                                if (view.TransformValid)
                                {
                                    if (printMessage)
                                    {
                                        var index = view.Index;
                                        var nPairs = view.Points.NPairs;

                                        // The message reports the pair of views index - 1 and
                                        // index.
                                        var info = String.Format("Found {0} corresponding beads for view {1} and {2} using threshold {3}.", nPairs, index - 1, index, view.Points.Threshold);

                                        LocalEventLog.Instance.Add(new UserInformation(UserInformationType.Info, info));
                                    }
                                    break;
                                }
                                else
                                {
                                    view.Points.Threshold -= decreaseThreshold;
                                }
                            }
                        }
                    }
                }
                // The result covers all views after adjustment. Non-points views are never changed
                // here, so an invalid one keeps this false.
                return thisCollection.IsValid();
            }
            else
                return true;
        }

        /// <summary>
        /// GetValidityInfo
        /// </summary>
        /// <param name="thisCollection"></param>
        /// <returns></returns>
        public static string GetValidityInfo(this TransformableItemsCollection thisCollection)
        {
            string res = string.Empty;
            foreach (TransformableItems ti in thisCollection)
            {
                foreach (View v in ti)
                {
                    if (!v.TransformValid)
                    {
                        // A newline goes before every entry but the first, so there is no trailing
                        // newline, and the result is empty when all transforms are valid. Unlike
                        // IsValid, views with Index 0 are included.
                        if (res.Length > 1)
                            res += '\n';
                        res += string.Format("Invalid, item: {0}, view: {1}", ti.Key, v.Key);
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Find Subset-Item with a specified key.
        /// </summary>
        /// <param name="thisCollection"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public static TransformableItems GetFirstItems(this TransformableItemsCollection thisCollection, string key)
        {
            foreach (var item in thisCollection)
            {
                // Matches by substring, not equality, so the first item whose key contains the
                // text is returned. The comparison is ordinal and case sensitive, and null is
                // returned when nothing matches.
                if (item.Key.Contains(key))
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Adds the contents of a collection to the end of another managed collection.
        /// </summary>
        /// <param name="thisCollection"></param>
        /// <param name="otherCollection"></param>
        public static void Add(this TransformableItemsCollection thisCollection, TransformableItemsCollection otherCollection)
        {
            foreach (var item in otherCollection)
            {
                // Items are added as the same instances, so both collections then share them.
                thisCollection.Add(item);
            }
        }

        /// <summary>
        /// AppendRegistrationItem
        /// </summary>
        /// <param name="registrationItems"></param>
        /// <param name="coveringBounds"></param>
        /// <param name="subsetBounds"></param>
        /// <param name="registerDimension"></param>
        /// <param name="dimension3rd"></param>
        /// <param name="fit"></param>
        /// <returns></returns>
        public static string AppendRegistrationItem(this TransformableItemsCollection registrationItems, SubsetBounds coveringBounds, SubsetBounds subsetBounds, ImageDimension registerDimension, ImageDimension dimension3rd, RegistrationHelper.Fit fit)
        {
            // Arguments are placed so that dimension3rd fills the processing-dimension slot of the
            // key and registerDimension the view-dimension slot.
            var key = TransformableItemsCollection.GetTransformableItemKey(coveringBounds, subsetBounds, dimension3rd, registerDimension);

            var rotation = new Vector(fit.RotX, fit.RotY, fit.RotZ);
            // Converts radians to degrees: a fit rotation of pi/2 becomes 90.
            rotation *= 180 / Math.PI;

            var translation = new Vector(fit.Translation);
            // Scaling is the exponential of the fit's Lambda: Lambda 0 gives 1, and ln 1.1 gives
            // 1.1.
            var scaling = new Vector(Math.Exp(fit.Lambda));

            // The stored error is the square root of the match MSE, so an MSE of 4 is stored as 2.
            // Unlike AppendRegistrationBlock, nothing here checks for an existing key.
            registrationItems.AppendRegistration(key, fit.GetTransformMatrix(true), translation, rotation, scaling, Math.Sqrt(fit.MatchMSE));

            return key;
        }

        /// <summary>
        /// Depth-first search over the same narrowing as ExtendRegistrationItems. At each level,
        /// for dimensions other than the processing and view dimensions, it returns the first
        /// stored item whose key matches the narrowed subset. Otherwise it descends into that
        /// subset, and returns null when nothing is found.
        /// </summary>
        private static TransformableItems FindNextItem(this TransformableItemsCollection thisCollection, SubsetBounds bounds, ImageDimension viewDimension, ImageDimension processingDimension, SubsetBounds coveringBounds = null, int dimensionIndex = 0)
        {
            var containedDimensions = bounds.GetContainedDimensions(false);
            if (dimensionIndex >= containedDimensions.Length)
                return null;

            var dimension = containedDimensions[dimensionIndex];
            var subRange = bounds.GetRange(containedDimensions[dimensionIndex]);
            for (int sub = subRange.Start; sub < (subRange.Start + subRange.Size); sub++)
            {
                var subBounds = bounds.Clone();
                subBounds.SetStart(subRange.Dimension, sub);
                subBounds.SetSize(subRange.Dimension, 1);
                if (dimension != processingDimension && dimension != viewDimension)
                {
                    var key = TransformableItemsCollection.GetTransformableItemKey(coveringBounds, subBounds, processingDimension, viewDimension);
                    if (thisCollection.Contains(key))
                        return thisCollection[key];
                }

                var foundItems = thisCollection.FindNextItem(subBounds, viewDimension, processingDimension, coveringBounds, dimensionIndex + 1);
                if (foundItems != null)
                {
                    return foundItems;
                }
            }
            return null;
        }

        #endregion
    }
}
