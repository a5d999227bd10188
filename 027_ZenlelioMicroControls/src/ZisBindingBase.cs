/*
 * Both static properties return ZisApplication.Current.ObjectNamespace, read again on each access,
 * so nothing is stored here.
 */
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
        /// The object namespace of the current application.
        /// </summary>
        public static ObjectNamespace ObjectNamespace
         
        {
            get
            {
                return ZisApplication.Current.ObjectNamespace;
            }
        }

        /// <summary>
        /// Another name for ObjectNamespace: it returns the same object, taken from whatever
        /// application is current when it is read.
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
