/*
 * Holds the overlap between tiles of a mosaic as an Overlap set once at construction. The
 * parameterless constructor uses new Overlap(0, 0).
 */
#region Using directives

using Zenlelio.Micro.Processing.Numerics;
using Zenlelio.Micro;
#endregion

namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// Represents the overlap of mosaic tiles.
    /// </summary>
    public class Mosaic : IXPersistable
    {
        /// <summary>
        /// Readonly, so the Overlap property returns the same instance for the object's whole life.
        /// </summary>
        readonly Overlap overlap;
        
        /// <summary>
        /// Initializes a new instance od the " Mosaic" class.
        /// </summary>
        public Mosaic()
        {
            overlap = new Overlap(0, 0);
        }

        /// <summary>
        /// Initializes a new instance od the " Mosaic" class.
        /// </summary>
        /// <param name="overlap"> </param>
        public Mosaic(Overlap overlap)
        {
            // Stored as given, without a copy or a null check.
            this.overlap = overlap;
        }

        /// <summary>
        /// Returns the overlap.
        /// </summary>
        public Overlap Overlap
        {
            get { return overlap; }
        }

        /// <summary>
        /// Reads the transform from XML.
        /// </summary>
        public void LoadFromXml(IXStorage st)
        {
        }

        /// <summary>
        /// Writes the transform to another ZEN document (XML serialization only).
        /// </summary>
        public void SaveToXml(IXStorage st)
        {
        }
    }
}
