/*
 * Replaces the base geometric container with the light-microscopy one that adds channel and
 * z-stack alignment.
 */
using CyriTix;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Scripting.Enumerations;

namespace Zenlelio.Micro.Scripting.Core
{
    /// <summary>
    /// Container class for transformations.
    /// </summary>
    public class TransformationLM : Transformation
    {
        #region GeometricT
        /// <summary>
        /// Static, so every instance shares one geometric container, created on the first read of
        /// Geometric and reused afterwards.
        /// </summary>
        private static TransformationGeometricLM geometric;

        /// <summary>
        /// Container Class for Geometric transformations.
        /// </summary>
        public new TransformationGeometricLM Geometric
        {
            get
            {
                if (geometric == null) geometric = new TransformationGeometricLM();
                return geometric;
            }
        }
        #endregion GeometricT
    }
}
