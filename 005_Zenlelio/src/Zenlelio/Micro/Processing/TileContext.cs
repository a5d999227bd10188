using System;
using System.Windows;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// Each Tile Context is one part of a complement, not iterative context.
    /// </summary>
    public class TileContext
    {
        /// <summary>
        /// Creates a single-tile TileContext from the specified input rect.
        /// </summary>
        /// <param name="inputRect">Input rect which defines the context.</param>
        public TileContext(Int32Rect inputRect)
        {
            // Makes a 1 x 1 grid at index 0, with input and output starting as the same rect.
            // InputBoundingRect and OutputBoundingRect stay all-zero Int32Rect defaults until set.
            InputRect = inputRect;
            OutputRect = inputRect;
            IndexX = 0;
            IndexY = 0;
            CountX = 1;
            CountY = 1;
        }

        /// <summary>
        /// Creates a TileContext from the specified input Image2dTile.
        /// </summary>
        /// <param name="tile">Input tile which defines the context.</param>
        public TileContext(Image2dTile tile )
        {
            // Copies the tile's rect and grid position. The bounding rects are left at their
            // defaults.
            InputRect = tile.Rect;
            OutputRect = tile.Rect;
            IndexX = tile.IndexX;
            IndexY = tile.IndexY;
            CountX = tile.CountX;
            CountY = tile.CountY;
        }

        /// <summary>
        /// Bounding rect of this tile context.
        /// Used only for enlarged contout by morphology functions
        /// MUST be same or inclides original area. this can't be smaller.
        /// </summary>
        public Int32Rect InputBoundingRect
        {
            get;set;
        }
        /// <summary>
        /// Bounding rect of this tile context.
        /// Can be same or smaller than original rect.
        /// It means that ROI has no part.
        /// </summary>
        public Int32Rect OutputBoundingRect
        {
            get;set;
        }
        /// <summary>
        /// for data output, this is actually valid rect
        /// </summary>
        public Int32Rect OutputRect
        {
            get;set;
        }
        /// <summary>
        /// for data input, actually valid rect
        /// </summary>
        public Int32Rect InputRect
        {
            get;set;
        }
        /// <summary>
        /// User defined state object.
        /// </summary>
        public object UserState
        {
            get;set;
        }
        /// <summary>
        /// Tile Index X of original TileCollection
        /// </summary>
        public int IndexX
        {
            get;set;
        }
        /// <summary>
        /// Tile Index Y of original TileCollection
        /// </summary>
        public int IndexY
        {
            get;set;
        }
        /// <summary>
        /// Tile Count X of original TileCollection
        /// </summary>
        public int CountX
        {
            get;set;
        }
        /// <summary>
        /// Tile Count Y of original TileCollection
        /// </summary>
        public int CountY
        {
            get;set;
        }

        /// <summary>
        /// returns to cloned context
        /// </summary>
        /// <returns></returns>
        public TileContext Clone()
        {
            // Shallow copy: rects are copied by value, but UserState refers to the same object in
            // both contexts.
            return (TileContext)this.MemberwiseClone();
        }
    }
}
