using Zenlelio.Micro.Core;
using Zenlelio.Micro.App;

namespace Zenlelio.Micro.Controls
{
    /// <summary>
    /// ZisBindingBase
    /// </summary>
    public static  class ZisBindingBase
    {
        #region props
        /// <summary>
        /// Casts the current application to its context type; any other application type makes this
        /// throw.
        /// </summary>
        public static ObjectNamespace ObjectNamespace
         
        {
            get
            {
                return ZisApplication.Current.ObjectNamespace;
            }
        }

        /// <summary>
        /// Returns the same namespace as ObjectNamespace under a second name.
        /// </summary>
        public static ObjectNamespace DataContexts
        {
            get
            {
                return ZisApplication.Current.ObjectNamespace;
            }
        }
        #endregion
    }
}
