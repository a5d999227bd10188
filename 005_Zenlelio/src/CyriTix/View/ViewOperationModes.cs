using Zenlelio.Micro.Reflection;

namespace CyriTix.View
{
    /// <summary>
    /// This enumerration is used to tell the interaction obejects which mode
    /// they should provide.
    /// </summary>
    public enum ViewOperationModes
    {
        /// <summary>The None mode.</summary>
        None = 0,
        /// <summary>The Select mode.</summary>
        Select = 1,
        /// <summary>The Draw mode.</summary>
        DrawAnnotations = 2,
        /// <summary>The Pan mode.</summary>
        Pan = 3,
        /// <summary>The Resize mode.</summary>
        ResizeAnnotations = 4,
        /// <summary>The Zoom mode.</summary>
        ZoomRectangle = 5,
        /// <summary>The PickPixel mode.</summary>
        PickPixelValues = 6,
        /// <summary>The SplitAnnotations mode.</summary>
        SplitAnnotations = 7,
        /// <summary>The CutAnnotations mode.</summary>
        CutAnnotations = 8,
        /// <summary>The MergeAnnotations mode.</summary>
        MergeAnnotations = 9,
        /// <summary>The Clone mode.</summary>
        Clone = 10,
        /// <summary>The EditPoints mode.</summary>
        EditPoints = 11,
        /// <summary>The MovePoints mode.</summary>
        MovePoints = 12,
        /// <summary>The Fly mode.</summary>
        Fly = 13,
        /// <summary>The Rotate mode.</summary>
        Rotate = 14,
        /// <summary>The Zoom mode.</summary>
        Zoom = 15,
        /// <summary>The Crop mode.</summary>
        Crop = 16,
        /// <summary>The StageMarks mode.</summary>
        StageMarks = 17,
        /// <summary>The Stage mode.</summary>
        Stage = 18
    }
}
