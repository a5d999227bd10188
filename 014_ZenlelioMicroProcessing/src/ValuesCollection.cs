/*
 * Holds a list of values that share one runtime type and stores them as two XML attributes.
 * ValueType names the type, and Values holds each item's invariant-culture string, joined with
 * '|'. Loading resolves the type, splits the text and converts each piece through that type's
 * TypeConverter, appending the results. Saving rejects a list of mixed types with
 * ArrayTypeMismatchException.
 */
namespace Zenlelio.Micro.Processing {
   using System;
   using System.Collections.Generic;
   using System.ComponentModel;
   using System.Diagnostics.CodeAnalysis;
   using System.Linq;
   using System.Text;
   using Zenlelio.Micro;
   using Zenlelio.Micro.Utilities;


   /// <summary>ValueCollection class.</summary>
   public class ValuesCollection : List<Object>, IXPersistable {

      /// <summary>String delimiter used in the xml to store values.</summary>
      private const char StringDelimiter = '|';

      /// <summary>Load Values from XML.</summary>
      /// <param name="st">Storage object.</param>
      public void LoadFromXml(IXStorage st) {
         // A type name that cannot be resolved gives null, and loading then stops and leaves the
         // list as it is.
         Type valueType = Type.GetType(st.GetAttributeValue(
            "ValueType", string.Empty));

         if (valueType == null) {
            return;
         }

         string values = st.GetAttributeValue("Values", string.Empty);

         if (string.IsNullOrEmpty(values)) {
            return;
         }

         try {
            // Example: Values "1|2|3" with ValueType Int32 appends the boxed integers 1, 2 and 3.
            string[] valuesList = values.Split(StringDelimiter);
            TypeConverter typeConverter =
               TypeDescriptor.GetConverter(valueType);

            if (typeConverter != null) {
               foreach (string value in valuesList) {
                  // Items are appended to whatever the list already holds, so loading twice
                  // duplicates them.
                  Add(typeConverter.ConvertFromInvariantString(value));
               }
            }
         }
         catch (Exception exception) {
            throw exception;
         }
      }

      /// <summary>Save Values to XML.</summary>
      /// <param name="st">Storage object.</param>
      public void SaveToXml(IXStorage st) {
         // An empty list writes neither attribute, which LoadFromXml treats as nothing to load.
         if (this.Count <= 0) {
            return;
         }

         try {
            // Every element must be non-null, since GetType is called on each one.
            var firstValueType = this[0].GetType();

            // Confirm if all the values are of the same type.
            var same = this.All(value => firstValueType == value.GetType());

            if (same) {
               TypeConverter typeConverter =
                  TypeDescriptor.GetConverter(firstValueType);

               if (typeConverter != null) {
                  StringBuilder valuesBuilder = new StringBuilder();
                  for (int i = 0; i < Count; i++) {
                     valuesBuilder.Append(
                        typeConverter.ConvertToInvariantString(this[i]));

                     // The delimiter goes only between items, so [1, 2, 3] becomes "1|2|3" with no
                     // trailing '|'.
                     if (i != Count - 1) {
                        valuesBuilder.Append(StringDelimiter);
                     }
                  }

                  // The written type name must be one that Type.GetType in LoadFromXml can
                  // resolve, or reloading yields no values.
                  st.SetAttributeValue(
                     "ValueType",
                     PropertyConverter.GetInvariantStringFromType(
                     firstValueType));

                  st.SetAttributeValue("Values", valuesBuilder.ToString());
               }
            }
            else {
               // Mixed types fail before either attribute is written, so the storage is left
               // untouched.
               throw new ArrayTypeMismatchException();
            }
         }
         catch (Exception exception) {
            throw exception;
         }
      }
   }
}
