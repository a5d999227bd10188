/*
 * The name that screens show for a sample holder (the reference point calibration step's title):
 * its own name, else the display name of the template it was laid out from.
 */
namespace Zenlelio.Micro.Acquisition
{
    public partial class SampleHolder
    {
        public string GetDisplayName()
        {
            if (!string.IsNullOrEmpty(Name))
                return Name;
            return Template == null ? string.Empty : Template.DisplayName;
        }
    }
}
