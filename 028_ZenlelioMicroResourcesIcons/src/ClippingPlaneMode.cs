namespace Zenlelio.Micro.Resources.Icons
{
    /// <summary>Available ClippingPlane positions</summary>
    public enum ClippingPlaneMode
    {

        /// <summary>The position is 1</summary>
        Position1,

        /// <summary>The position is 2</summary>
        Position2,

        /// <summary>The position is 3</summary>
        Position3,

        /// <summary>The position is 4</summary>
        Position4
    }
}
