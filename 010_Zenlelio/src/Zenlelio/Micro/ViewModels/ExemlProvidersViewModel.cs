/*
 * List editor for provider strings; each new entry gets a name not yet in the list.
 */
using System;
using System.Collections;
using System.Windows;
using Microsoft.Win32;
using System.Linq;
using Purl.Net.Exeml;

namespace Zenlelio.Micro.ViewModels {
   public class ExemlProvidersViewModel : ExemlListViewModel {
      public ExemlProvidersViewModel(IList list)
         : base(list) {
      }

      public ExemlProvidersViewModel()
         : this(null) {
      }

      protected override object NewItem() {
         string newvalue = "provider";
         // Tries "provider" first, then numbers from the current index plus two. With nothing
         // selected the index is -1, which gives "provider1", then "provider2".
         int i = GetCurrentIndex() + 2;
         while (Items.Contains(newvalue)) {
            newvalue = "provider" + i;
            i++;
         }
         return newvalue;
      }
   }
}
