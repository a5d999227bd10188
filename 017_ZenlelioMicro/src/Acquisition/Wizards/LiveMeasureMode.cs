namespace Zenlelio.Micro.Acquisition.Wizards
{
    /// <summary>
    /// What the slide scanner wizard steps draw on the live image after measuring the target.
    /// </summary>
    public enum LiveMeasureMode
    {
        /// <summary>Measure only; the annotations are cleared.</summary>
        Default,

        /// <summary>Draw the rotation line, the target circle and the angle.</summary>
        Rotation,

        /// <summary>Find the centre; the annotations are cleared.</summary>
        CenterWithoutAnnotations
    }
}
