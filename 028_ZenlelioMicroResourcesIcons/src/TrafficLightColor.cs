namespace Zenlelio.Micro.Resources.Icons
{
    /// <summary>Available TrafficLight color views</summary>
    public enum TrafficLightColor
    {
        /// <summary>The color is green</summary>
        Green,

        /// <summary>The color is yellow</summary>
        Yellow,

        /// <summary>The color is red</summary>
        Red
    }
}
