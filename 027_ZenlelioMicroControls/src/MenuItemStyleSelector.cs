/*
 * Gives menu entries a style: a UIMenuItem whose Key starts with "Separator" gets the application
 * resource MenuItemSeparatorStyle if it exists; all other cases return null, keeping the default
 * style.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.UI.Configuration;

namespace Zenlelio.Micro.Controls
{
    class MenuItemStyleSelector : StyleSelector
    {
        public override Style SelectStyle(object item, DependencyObject container)
        {
            if (item is UIMenuItem)
            {
                // Prefix test that ignores case: "separator2" matches, "Sep" does not.
                if (string.Compare((item as UIMenuItem).Key, 0, "Separator", 0, "Separator".Length, true) == 0)
                {
                    if (!System.Windows.Application.Current.Resources.Contains("MenuItemSeparatorStyle"))
                        return null;
                    return System.Windows.Application.Current.Resources["MenuItemSeparatorStyle"] as Style;
                }
            }
            return null;
            }
        }    
    }
