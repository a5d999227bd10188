/*
 * Declares StatusBarPCUseViewModel with only an empty parameterless constructor and no fields or
 * properties.
 */
using System.Windows.Controls;
using System.Windows;

using Zenlelio.Micro.Interface;
using Zenlelio.Micro.Base;

using System.Management;


namespace Zenlelio.Micro.ViewModels
{
    public class StatusBarPCUseViewModel
    {
        #region Constructors
        public StatusBarPCUseViewModel()
        {
           
        }
        #endregion
    }
}
