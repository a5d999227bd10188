namespace Zenlelio.Micro.Processing
{
    using System.Windows;

    using CyriTix.Primitives;

    /// <summary>
    /// Summarizes all information, be it input, output or processing specific, for single blocks during processing.
    /// </summary>
    public class BlockContext
    {
        /// <summary>
        /// Constructs a block context with the input and output boxes referencing the given box.
        /// </summary>
        public BlockContext(Int32Box refBox)
        {
            // Input and output start as the same box. The bounding boxes and tile indexes stay at
            // their defaults.
            this.InputBox = refBox;
            this.OutputBox = refBox;
        }

        /// <summary>
        /// Constructs a block context as defined by the given tile, since a block is also defined by a box.
        /// </summary>
        /// <param name="tile">Any two-dimensional image serving as input for the Operation.</param>
        public BlockContext(Image3dTile tile)
        {
            // Besides the box, the tile's grid position and counts are copied. The box constructor
            // leaves these at zero.
            this.InputBox = tile.Box;
            this.OutputBox = tile.Box;

            // Set the coordinates of this tile
            this.IndexX = tile.IndexX;
            this.IndexY = tile.IndexY;
            this.IndexZ = tile.IndexZ;
            this.CountX = tile.CountX;
            this.CountY = tile.CountY;
            this.CountZ = tile.CountZ;
        }

        public Int32Box InputBoundingBox { get; set; }
        public Int32Box OutputBoundingBox { get; set; }

        public Int32Box OutputBox { get; set; }
        public Int32Box InputBox { get; set; }

        public object UserState { get; set; }

        public int IndexX { get; set; }
        public int IndexY { get; set; }
        public int IndexZ { get; set; }
        public int CountX { get; set; }
        public int CountY { get; set; }
        public int CountZ { get; set; }

        /// <summary>
        /// Exposes the information that can be shared between individual tiles in a TileContext instance.
        /// As such, it does not contain any coordinates and is limited to the lifetime of all tiles in a given block.
        /// It will be widened, though, as further parameters need to be stored in a context for operations.
        /// Converts several properties in the internal conext
        /// </summary>
        public TileContext GetTileContext()
        {
            // Index and count values are not passed on, so the tile context carries no tile
            // coordinates. The input rect goes through the constructor; the other three rects and
            // UserState go through initializers.
            return new TileContext(new Int32Rect(this.InputBox.X, this.InputBox.Y, this.InputBox.Width, this.InputBox.Height))
            {
                InputBoundingRect = new Int32Rect(this.InputBoundingBox.X, this.InputBoundingBox.Y, this.InputBoundingBox.Width, this.InputBoundingBox.Height),
                OutputBoundingRect = new Int32Rect(this.OutputBoundingBox.X, this.OutputBoundingBox.Y, this.OutputBoundingBox.Width, this.OutputBoundingBox.Height),
                OutputRect = new Int32Rect(this.OutputBox.X, this.OutputBox.Y, this.OutputBox.Width, this.OutputBox.Height),
                UserState = this.UserState
            };
        }

        /// <summary>
        /// Updates all boxes in the context with the boxes from the tile context.
        /// </summary>
        public void Merge(TileContext tileContext)
        {
            // The property returns a copy of the box, so each box is copied, edited and assigned
            // back. Editing the copy alone would leave this context unchanged.
            var ibb = this.InputBoundingBox;
            ibb.X = tileContext.InputBoundingRect.X;
            ibb.Y = tileContext.InputBoundingRect.Y;
            ibb.Width = tileContext.InputBoundingRect.Width;
            ibb.Height = tileContext.InputBoundingRect.Height;
            this.InputBoundingBox = ibb;

            var obb = this.OutputBoundingBox;
            obb.X = tileContext.OutputBoundingRect.X;
            obb.Y = tileContext.OutputBoundingRect.Y;
            obb.Width = tileContext.OutputBoundingRect.Width;
            obb.Height = tileContext.OutputBoundingRect.Height;
            this.OutputBoundingBox = obb;

            var outB = this.OutputBox;
            outB.X = tileContext.OutputRect.X;
            outB.Y = tileContext.OutputRect.Y;
            outB.Width = tileContext.OutputRect.Width;
            outB.Height = tileContext.OutputRect.Height;
            this.OutputBox = outB;

            // InputBox is overwritten as well, so all four boxes follow the tile context.
            // UserState is not merged back.
            var inB = this.InputBox;
            inB.X = tileContext.InputRect.X;
            inB.Y = tileContext.InputRect.Y;
            inB.Width = tileContext.InputRect.Width;
            inB.Height = tileContext.InputRect.Height;
            this.InputBox = inB;
        }

        /// <summary>
        /// Only holds value type information, so should be entirely copied.
        /// </summary>
        public BlockContext Clone()
        {
            // A shallow copy: a reference-type UserState is shared between the original and the
            // clone.
            return (BlockContext)this.MemberwiseClone();
        }

        public override string ToString()
        {
            return GetType().Name + ": " + InputBox + " -> " + OutputBox + "; BoundingBox: " + InputBoundingBox + "->" + OutputBoundingBox;
        }
    }
}
