/*
 * Immutable description of a function, made of a key, description, category and type information,
 * with value equality over all four fields. ToString joins the key and the type information with a
 * space. Equals(object) returns false for any object whose runtime type is not exactly
 * FunctionInfo, such as a FunctionPrimitiveInfo, unless it is the same instance. The typed Equals
 * compares the fields whatever the subclass.
 */
using System;

namespace Zenlelio.Micro
{
   using Zenlelio.Micro.Reflection;

   public class FunctionInfo : IEquatable<FunctionInfo>
   {
      private readonly string key;
      private readonly string description;
      private readonly string category;
      private readonly TypeInformation typeInformation;

      public FunctionInfo(string key, string description, string category, TypeInformation typeInformation)
      {
         this.key                  = key;
         this.description          = description;
         this.category             = category;
         this.typeInformation      = typeInformation;
      }

      public string Key => this.key;

      public string Description => this.description;

      public string Category => this.category;

      public TypeInformation TypeInformation => this.typeInformation;

      public override string ToString()
      {
         return this.key + " " + this.TypeInformation;
      }

      public bool Equals(FunctionInfo other)
      {
         if (ReferenceEquals(null, other))
         {
            return false;
         }
         if (ReferenceEquals(this, other))
         {
            return true;
         }
         // Static object.Equals treats two null fields as equal, so instances that both lack a
         // description or category can still match.
         return Equals(other.key, this.key) && Equals(other.description, this.description) && Equals(other.category, 
            this.category) && Equals(other.typeInformation, this.typeInformation);
      }

      public override bool Equals(object obj)
      {
         if (ReferenceEquals(null, obj))
         {
            return false;
         }
         if (ReferenceEquals(this, obj))
         {
            return true;
         }
         if (obj.GetType() != typeof(FunctionInfo))
         {
            return false;
         }
         return this.Equals((FunctionInfo)obj);
      }

      public override int GetHashCode()
      {
         unchecked
         {
            // Each step multiplies the running hash by 397 and XORs in the next field's hash, with
            // a null field counting as 0. Because the hash uses the same four fields as Equals,
            // equal instances get equal hashes. Unchecked lets the multiplication wrap on overflow
            // instead of throwing in a checked build.
            var result = (this.key != null ? this.key.GetHashCode() : 0);
            result = (result * 397) ^ (this.description != null ? this.description.GetHashCode() : 0);
            result = (result * 397) ^ (this.category != null ? this.category.GetHashCode() : 0);
            result = (result * 397) ^ (this.typeInformation != null ? this.typeInformation.GetHashCode() : 0);
            return result;
         }
      }
   }
}
