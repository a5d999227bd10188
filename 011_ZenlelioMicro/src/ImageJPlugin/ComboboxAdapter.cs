/*
 * Keeps a list of display labels and a parallel list of values for a drop-down, with one shared
 * index selecting both. A generator supplies the label/value pairs once, at construction. The enum
 * variant turns member names into spaced labels, and the bool variant offers True and False.
 * Setting the selection by label or by value looks up the matching index, and every change of that
 * index raises change events for all three selection properties.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;

namespace Zenlelio.Micro.ImageJPlugin {
   /// <summary>
   ///   Provides a ViewModel used for binding to combo boxes.
   /// </summary>
   public class ComboboxAdapter<T> : INotifyPropertyChanged {
      /// <summary>
      /// Same length and order as values, because the constructor adds to both in one loop, so
      /// position i in one list matches position i in the other.
      /// </summary>
      private readonly ObservableCollection<string> items;
      private readonly List<T> values;
      /// <summary>
      /// Starts at 0, so the first entry is selected until a setter changes it; with no entries at
      /// all, the selection getters throw.
      /// </summary>
      private int selected;

      public ComboboxAdapter(Func<IEnumerable<Tuple<T, string>>> generator) {
         items = new ObservableCollection<string>();
         values = new List<T>();

         foreach (Tuple<T, string> item in generator.Invoke()) {
            values.Add(item.Item1);
            items.Add(item.Item2);
         }
      }

      public ObservableCollection<string> ItemsSource {
         get { return items; }
      }

      internal int Selected {
         get { return selected; }
         set {
            if (selected == value) {
               return;
            }

            selected = value;
            // SelectedItem and SelectedValue are both read through this index, so bindings to them
            // must be told about the change as well.
            OnPropertyChanged("Selected");
            OnPropertyChanged("SelectedItem");
            OnPropertyChanged("SelectedValue");
         }
      }

      public string SelectedItem {
         get { return items[Selected]; }
         set {
            // The label match ignores case; when nothing matches, the selection stays as it was
            // and no event is raised.
            for (var i = 0; i < items.Count; i++) {
               if (items[i].Equals(value, StringComparison.InvariantCultureIgnoreCase)) {
                  Selected = i;
                  return;
               }
            }
         }
      }

      public T SelectedValue {
         get { return values[Selected]; }
         set {
            for (var i = 0; i < items.Count; i++) {
               // A value with no match leaves the selection unchanged and raises no event.
               if (values[i].Equals(value)) {
                  Selected = i;
                  return;
               }
            }
         }
      }

      public event PropertyChangedEventHandler PropertyChanged;

      protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null) {
         // Copied to a local so that a handler removed between the null check and the call can't
         // cause a null reference.
         PropertyChangedEventHandler handler = PropertyChanged;
         if (handler != null) {
            handler.Invoke(this, new PropertyChangedEventArgs(propertyName));
         }
      }
   }

   /// <summary>
   ///   Provides a ViewModel used for binding to combo boxes.
   /// </summary>
   public class ComboboxEnumAdapter<TE>: ComboboxAdapter<TE>
      where TE: struct {
      public ComboboxEnumAdapter()
         : base(GenerateEnum) {
      }

      private static IEnumerable<Tuple<TE, string>> GenerateEnum() {
         Type type = typeof(TE);
         // For an enum type, the public static members are its named constants.
         MemberInfo[] members = type.GetMembers(BindingFlags.Public | BindingFlags.Static);
         foreach (MemberInfo item in members) {
            string name = item.Name;
            // Splits camel case and underscores, e.g. "DarkRed" becomes "Dark Red" and "Auto_Mode"
            // becomes "Auto Mode".
            string label = Regex.Replace(name, "([a-z])([A-Z])", "$1 $2")
                                .Replace("_", " ");
            TE parsed;
            Enum.TryParse(name, out parsed);
            yield return new Tuple<TE, string>(parsed, label);
         }
      }
   }

   /// <summary>
   ///   Provides a ViewModel used for binding to combo boxes.
   /// </summary>
   public class ComboboxBoolAdapter: ComboboxAdapter<bool> {
      public ComboboxBoolAdapter()
         : base(GenerateBool) {
      }

      private static IEnumerable<Tuple<bool, string>> GenerateBool() {
         yield return new Tuple<bool, string>(true, "True");
         yield return new Tuple<bool, string>(false, "False");
      }
   }
}
