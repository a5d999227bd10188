/*
 * List editor for properties; a new property gets the first name not yet in the list.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows;
using Microsoft.Win32;
using System.Linq;
using Purl.Net.Exeml;

namespace Zenlelio.Micro.ViewModels {
   public class ExemlPropertiesViewModel : ExemlListViewModel {
      public ExemlPropertiesViewModel(IList list)
         : base(list) {
      }

      public ExemlPropertiesViewModel()
         : this(null) {
      }

      protected override object NewItem() {
         ExemlProperty newProperty = new ExemlProperty();
         // Starts from a default property, then numbered pairs from the current index plus two.
         // With nothing selected this gives "name1"/"value1", then "name2"/"value2".
         int i = GetCurrentIndex() + 2;
         while (Contains(newProperty.Name)) {
            newProperty = new ExemlProperty("name" + i, "value" + i);
            i++;
         }
         return newProperty;
      }

      private bool Contains(string name) {
         bool b = false;
         // A keyed collection is searched by key directly. Any other list is scanned, and entries
         // that are not properties are skipped.
         if (Items is KeyedCollection<string, ExemlProperty>) {
            b = ((KeyedCollection<string, ExemlProperty>)Items).Contains(name);
         } else {
            foreach (object obj in Items) {
               ExemlProperty property = obj as ExemlProperty;
               if (property != null && property.Name == name) {
                  b = true;
                  break;
               }
            }
         }
         return b;
      }
   }
}
