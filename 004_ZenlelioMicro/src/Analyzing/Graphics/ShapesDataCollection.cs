/*
 * Maps integer keys to ShapesData sets under an optional Name, and implements IShapesData without
 * offering a walk of its own.
 */
using System;
using System.Collections.Generic;
using Zenlelio.Micro.Graphics;

namespace Zenlelio.Micro.Analyzing.Graphics
{
    /// <summary>ShapesDataCollection</summary>
    [Serializable]
    internal class ShapesDataCollection : Dictionary<int, ShapesData>, IShapesData
    {
        /// <summary>Gets or sets Name</summary>
        public string Name { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ShapesDataCollection" /> class
        /// </summary>
        public ShapesDataCollection() { }

        #region Implementation of IShapesData

        /// <summary>Gets ShapesCollection</summary>
        public IAccessElements<IShapes> ShapesCollection
        {
            // Always null, so callers must look up a ShapesData by key and walk that one instead.
            get { return null; }
        }
        #endregion
    }
}
