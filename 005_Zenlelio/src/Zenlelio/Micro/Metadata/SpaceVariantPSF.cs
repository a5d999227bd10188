using System;
using System.Linq;
using System.Reflection;

using CyriTix;
using Zenlelio.Micro.Processing.Numerics;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Metadata {
    /// <summary>
    ///     A compilation of the PCA Coefficients and the subsetBounds on which they are calculated
    ///     this class is merely a helps to add a subset bound to a PCA Matrix.
    ///     It also provides functions to read/save from/to xml and hides the matrix generic to avoid unecessary references.
    /// </summary>
    public class SpaceVariantPSF:IXPersistable {
        private const string MatrixSource = "Zenlelio.Micro.Processing;Zenlelio.Micro.Processing.Numerics.Matrix";
        private IXPersistable pcaCoefficients; //User needs to manually cast this to the corresponding class for PCA
        private SubsetBounds pcaBounds;
        public SpaceVariantPSF() {
            pcaBounds = new SubsetBounds();
            // Loading needs a concrete empty matrix to fill; a missing or non-persistable type
            // gives null here.
            pcaCoefficients = Helpers.ObjectFromSource(MatrixSource) as IXPersistable;
            if (pcaCoefficients == null)
            {
              // The message shows only the assembly part of the "assembly;type" source string.
              throw new Exception("Unavailable assembly: " + MatrixSource.Split(';')[0]);
            }
    }

        public SpaceVariantPSF(object matrix, SubsetBounds bounds) {
            // Bounds may be null; saving and loading then skip the bounds part.
            pcaBounds = bounds;
            //object is required because of limitations w/ PCAmatrix and Matrix generic. 
            // caller will call this constructor with a matrix instance
            pcaCoefficients = matrix as IXPersistable;
        }

        public IXPersistable PcaCoefficients => pcaCoefficients;

        public SubsetBounds PcaBounds => pcaBounds;

        #region IXPersistable Members

        public void LoadFromXml(IXStorage st) {
            // Bounds are read before the matrix, matching the order SaveToXml writes them.
            if (pcaBounds != null) {
                pcaBounds.LoadFromXml(st);
            }
            if (pcaCoefficients != null) {
                // Calls LoadFromXml through reflection on the runtime type, so a type-specific
                // implementation is the one invoked.
                MethodInfo mi = pcaCoefficients.GetType().GetMethod("LoadFromXml");
                mi.Invoke(pcaCoefficients, new object[] {st});
            }
        }

        public void SaveToXml(IXStorage st) {
            if (pcaBounds != null) {
                pcaBounds.SaveToXml(st);
            }
            if (pcaCoefficients != null) {
                MethodInfo mi = pcaCoefficients.GetType().GetMethod("SaveToXml");
                mi.Invoke(pcaCoefficients, new object[] {st});
            }
        }

        #endregion
    }
}
