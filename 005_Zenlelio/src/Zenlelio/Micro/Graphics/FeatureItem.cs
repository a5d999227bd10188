namespace Zenlelio.Micro.Graphics
{
    /// <summary>
    /// A measurement feature selected for a graphic element: its name, localized name, the
    /// expression of a user-defined feature, its display unit and whether it is displayed.
    /// </summary>
    public class FeatureItem
    {
        public string Name { get; set; }

        public string LocalizedName { get; set; }

        public string Expression { get; set; }

        public bool IsDisplayEnabled { get; set; }

        public bool IsUserDefined { get; set; }

        public string DisplayUnit { get; set; }

        public FeatureItem Clone()
        {
            return (FeatureItem)this.MemberwiseClone();
        }
    }
}
