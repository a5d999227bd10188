namespace Zenlelio.Micro.Document
{
    using System;
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// Represents a collection of Scaling objects.
    /// </summary>
    public class ScalingCollection : DocumentCollection<Scaling>
    {
        /// <summary>
        /// The sub folder in which the scalings are stored.
        /// </summary>
        public static readonly string SubFolder = "Scalings";

        /// <summary>
        /// Initializes a new instance of the <see cref="ScalingCollection"/> class.
        /// </summary>
        public ScalingCollection()
            : base("Scaling", SubFolder)
        {
        }

        /// <summary>
        /// Clone all object of this collection.
        /// </summary>
        public ScalingCollection Clone()
        {
            // A deep copy: each scaling is cloned, so changes to the copy do not reach this
            // collection.
            ScalingCollection clone = new ScalingCollection();
            foreach (var item in this)
            {
                clone.Add(item.Clone());
            }
            return clone;
        }

        #region DocumentCollection Members

        /// <summary>
        /// Gets the file name extension for all loadable documents.
        /// </summary>
        /// <returns>
        /// An array of objects that describe the extension fo the documents and the resource identifier of a string describing the documents.
        /// </returns>
        protected override string[] GetLoadFileExtensionsCore()
        {
            return new string[] { Scaling.Extension };
        }

        /// <summary>
        /// Gets the file name extension for all saveable documents.
        /// </summary>
        /// <returns>
        /// An array of objects that describe the extension fo the documents and the resource identifier of a string describing the documents.
        /// </returns>
        protected override string[] GetSaveFileExtensionsCore()
        {
            return new string[] { Scaling.Extension };
        }

        /// <summary>
        /// Creates a new item.
        /// </summary>
        /// <returns>The newly created item.</returns>
        protected override Scaling CreateNewItemCore()
        {
            return new Scaling();
        }

        #endregion DocumentCollection Members

        /// <summary>
        /// Gets the first scaling collection item for that the given scaling is equal to the optical devices.
        /// </summary>
        /// <param name="scaling">A scaling whith a given objective, optovar, refletor and camera adapter.</param>
        /// <returns>Returns the first scaling colleciton item with this optical devices or null.</returns>
        public Scaling GetScalingEqualsHardware(Scaling scaling)
        {
            foreach (var sc in this)
            {
                // The built-in pixel scaling is never returned. Magnifications are compared
                // through their getters, so an unset value equals 1. The camera name is not
                // compared, unlike in Scaling.EqualsHardware.
                if (sc.Name != "Pixel.czsc" &&
                    sc.Objective == scaling.Objective &&
                    Math.Abs(sc.OptovarMagnification - scaling.OptovarMagnification) < double.Epsilon &&
                    Math.Abs(sc.ReflectorMagnification - scaling.ReflectorMagnification) < double.Epsilon &&
                    Math.Abs(sc.CameraAdapterMagnification - scaling.CameraAdapterMagnification) < double.Epsilon)
                {
                    return sc;
                }
            }
            return null;
        }

        /// <summary>
        /// Gets all scaling colleciton items with the given objective, reflector magnification and camera adapter magnification.
        /// </summary>
        /// <param name="scaling">A scaling with the given optical devices.</param>
        /// <returns>Returns all scaling colleciton items with this optical devices.</returns>
        public ScalingCollection GetScalingsEqualsHardware2(Scaling scaling)
        {
            ScalingCollection scalings = new ScalingCollection();
            foreach (var sc in this)
            {
                // This differs from GetScalingEqualsHardware: the optovar magnification is
                // ignored, so one result can hold scalings for several optovars. The returned
                // collection shares the same Scaling instances and does not copy them.
                if (
                    sc.Name != "Pixel.czsc" &&
                    Math.Abs(sc.CameraAdapterMagnification - scaling.CameraAdapterMagnification) < double.Epsilon &&
                    Math.Abs(sc.ReflectorMagnification - scaling.ReflectorMagnification) < double.Epsilon &&
                    sc.Objective == scaling.Objective
                    )
                {
                    scalings.Add(sc);
                }
            }
            return scalings;
        }

        /// <summary>
        /// Returns true when the scaling collection contains an scaling item for that the given scaling is equal to the optical devices.
        /// </summary>
        /// <param name="scaling">A scaling whith a given objective, optovar, refletor and camera adapter.</param>
        /// <returns>Returns true when such an item exists.</returns>
        public bool ContainsScalingEqualsOpticalDevices(Scaling scaling)
        {
            foreach (var sc in this)
            {
                // Unlike the two Get methods, this does not skip the "Pixel.czsc" scaling.
                if (
                    Math.Abs(sc.CameraAdapterMagnification - scaling.CameraAdapterMagnification) < double.Epsilon &&
                    sc.Objective == scaling.Objective &&
                    Math.Abs(sc.OptovarMagnification - scaling.OptovarMagnification) < double.Epsilon &&
                    Math.Abs(sc.ReflectorMagnification - scaling.ReflectorMagnification) < double.Epsilon
                    )
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true when the scaling collection contains an scaling item for that the given scaling is equal to the optical devices.
        /// </summary>
        /// <param name="scaling">A scaling whith a given objective, optovar, refletor and camera adapter.</param>
        /// <returns>Returns true when such an item exists.</returns>
        public bool ContainsScalingEqualsOpticalDevices2(Scaling scaling)
        {
            foreach (var sc in this)
            {
                // Device names are compared here, not magnifications; null names count as equal to
                // each other.
                if (
                    sc.CameraAdapter == scaling.CameraAdapter &&
                    sc.Optovar == scaling.Optovar &&
                    sc.Reflector == scaling.Reflector &&
                    sc.Objective == scaling.Objective
                   )
                {
                    return true;
                }
            }
            return false;
        }

    }
}
