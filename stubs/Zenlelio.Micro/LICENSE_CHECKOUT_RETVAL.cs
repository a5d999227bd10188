// Stand-in for the licence states of the absent native licensing layer (CommonLicensingLayer), which Licensor compares a feature's state with; 0 is the layer's success code.
namespace Zenlelio.Micro
{
    public enum LICENSE_CHECKOUT_RETVAL
    {
        /// <summary>
        /// The feature is checked out and still available.
        /// </summary>
        CKOUTFEAT_AVAILABLE = 0,
    }
}
