using Zenlelio.Micro;

namespace CyriTix
{
using System.Linq;
using Zenlelio.Micro.Common;
using Zenlelio.Micro.Data;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Utilities;

/// <summary>
/// Class describing the subblock attachment schema.
/// </summary>
public class ImageSubBlockAttachmentSchema : IXPersistable
{
   private string dataFormat;

   private string name;

   /// <summary>
   /// Gets or sets the data format string.
   /// </summary>
   public string DataFormat
   {
      get
      {
         return this.dataFormat;
      }

      set
      {
         this.dataFormat = value;
      }
   }

   /// <summary>
   /// Gets or sets the name of this attachment.
   /// </summary>
   public string Name
   {
      get
      {
         return this.name;
      }

      set
      {
         this.name = value;
      }
   }

   /// <summary>
   /// Clones this instance.
   /// </summary>
   /// <returns>The cloned object.</returns>
   public ImageSubBlockAttachmentSchema Clone()
   {
      return new ImageSubBlockAttachmentSchema
      {
         dataFormat = this.dataFormat,
         name = this.name,
      };
   }

   /// <summary>
   /// Loads from a XML structure.
   /// </summary>
   /// <param name="st">The XML storage object.</param>
   public void LoadFromXml(IXStorage st)
   {
      foreach (IXStorage childSt in st.GetElements())
      {
         switch (childSt.Name)
         {
            case "DataFormat":
               // The value is read by name from the parent, so with repeated elements of one name
               // each read returns the same value.
               this.DataFormat = st.GetElementValue(childSt.Name, string.Empty);
               break;
            case "Name":
               this.Name = st.GetElementValue(childSt.Name, string.Empty);
               break;
         }
      }
   }

   /// <summary>
   /// Saves to a XML structure.
   /// </summary>
   /// <param name="st">The XML storage object.</param>
   public void SaveToXml(IXStorage st)
   {
      // Null or whitespace values are left out, and loading leaves such fields as they were.
      if (!string.IsNullOrWhiteSpace(this.dataFormat))
      {
         st.SetElementValue("DataFormat", this.dataFormat);
      }

      if (!string.IsNullOrWhiteSpace(this.name))
      {
         st.SetElementValue("Name", this.name);
      }
   }
}
}
