namespace Zenlelio.Micro.Resources.Icons
{

    

    /// <summary>Available ClippingPlanePresentation modes</summary>
    public enum ClippingPlanePresentationMode
    {

        /// <summary>Standard mode on</summary>
        Standard,

        /// <summary>Binary mode on</summary>
        Binary,

        /// <summary>Transparent presentation mode on</summary>
        Transparent,

        /// <summary>Transparent Black presentation mode on</summary>
        TransparentBlack,
    }
}
