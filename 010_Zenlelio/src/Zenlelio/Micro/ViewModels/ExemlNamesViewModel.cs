/*
 * List editor for names that decides only how a new name is made.
 */
using System;
using System.Collections;
using System.Windows;
using Microsoft.Win32;
using System.Linq;
using Purl.Net.Exeml;

namespace Zenlelio.Micro.ViewModels {
   public class ExemlNamesViewModel : ExemlListViewModel {
      public ExemlNamesViewModel(IList list)
         : base(list) {
      }

      public ExemlNamesViewModel()
         : this(null) {
      }

      protected override object NewItem() {
         Name newname = new Name("name");
         // Tries "name" first, then trivial names numbered from the current index plus two. With
         // the first entry selected this gives "name2", "name3" and so on, until Contains finds no
         // match.
         int i = GetCurrentIndex() + 2;
         while (Items.Contains(newname)) {
            newname = new Name("trivial", "name" + i);
            i++;
         }
         return newname;
      }
   }
}
