/*
 * Holds the value range, format and name of an image subblock's data, plus opaque raw decoder
 * settings, and reads and writes them as XML elements through IXStorage. NaN in the four range
 * fields and zero in the valid bit count stand for "not set": LoadFromXml passes these as
 * defaults, and SaveToXml writes each value only when it is set. As a result, unset values leave
 * no element behind. Clone copies every field, but the raw decoder parameter storage stays shared
 * by reference.
 */
using Zenlelio.Micro;

namespace CyriTix
{
using Zenlelio.Micro.Common;
using Zenlelio.Micro.Data;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Utilities;

/// <summary>
/// Class describing the subblock data schema.
/// </summary>
public class ImageSubBlockDataSchema : IXPersistable
{
   /// <summary>
   /// NaN marks an unset value. SaveToXml skips NaN fields, and nothing here checks that min, max,
   /// low and high are ordered.
   /// </summary>
   private double minValue = double.NaN;

   private double maxValue = double.NaN;

   private double lowValue = double.NaN;

   private double highValue = double.NaN;

   private string dataFormat;

   private string name;

   /// <summary>
   /// Gets or sets the valid bits per pixel count.
   /// </summary>
   public int ValidBitsPerPixel
   {
      get
      {
         return this.validBitsPerPixel;

      }

      set
      {
         this.validBitsPerPixel = value;
      }
   }

   /// <summary>
   /// Gets or sets the low value based on the scaling percentage.
   /// </summary>
   public double LowValue
   {
      get
      {
         return this.lowValue;
      }

      set
      {
         this.lowValue = value;
      }
   }

   /// <summary>
   /// Gets or sets the high value based on the scaling percentage.
   /// </summary>
   public double HighValue
   {
      get
      {
         return this.highValue;
      }

      set
      {
         this.highValue = value;
      }
   }

   /// <summary>
   /// Gets or sets the minimum value missing any scaling percentage.
   /// </summary>
   public double MinValue
   {
      get
      {
         return this.minValue;
      }

      set
      {
         this.minValue = value;
      }
   }

   /// <summary>
   /// Gets or sets the maximum value missing any scaling percentage.
   /// </summary>
   public double MaxValue
   {
      get
      {
         return this.maxValue;
      }

      set
      {
         this.maxValue = value;
      }
   }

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

   // The name must describe the contained thing very well. It's hard to define the semantic uniq identified things.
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
   /// Zero means unset. SaveToXml writes the count only when it is positive, so a negative value is
   /// dropped on save as well.
   /// </summary>
   private int validBitsPerPixel;

   /// <summary>
   /// A decoder-specific XML subtree that this class only stores and writes back. It never reads
   /// into it.
   /// </summary>
   private IXStorage rawDecoderParameters;

   private string rawDecoderContextId;

   public IXStorage RawDecoderParameters
   {
      get { return this.rawDecoderParameters; }
      set { this.rawDecoderParameters = value; }
   }

   public string RawDecoderContextId
   {
      get { return this.rawDecoderContextId; }
      set { this.rawDecoderContextId = value; }
   }

   /// <summary>
   /// The assignments go straight to the fields, bypassing the setters. rawDecoderParameters is an
   /// interface reference, so the clone and the source point at the same storage object, and
   /// changes made through one are seen by the other.
   /// </summary>
   public ImageSubBlockDataSchema Clone()
   {
      return new ImageSubBlockDataSchema
      {
         highValue = this.highValue,
         lowValue = this.lowValue,
         minValue = this.minValue,
         maxValue = this.maxValue,
         dataFormat = this.dataFormat,
         name = this.name,
         validBitsPerPixel = this.validBitsPerPixel,
         rawDecoderContextId = this.rawDecoderContextId,
         rawDecoderParameters = this.rawDecoderParameters,
      };
   }

   /// <summary>
   /// Child elements with other names are ignored. Properties whose element is absent keep their
   /// current value, so loading into a used instance overlays values rather than resetting them.
   /// </summary>
   public void LoadFromXml(IXStorage st)
   {
      foreach (IXStorage childSt in st.GetElements())
      {
         switch (childSt.Name)
         {
            case "DataFormat":
               this.DataFormat = st.GetElementValue(childSt.Name, string.Empty);
               break;
            case "Name":
               this.Name = st.GetElementValue(childSt.Name, string.Empty);
               break;
            case "MinValue":
               this.MinValue = st.GetElementValue(childSt.Name, double.NaN);
               break;
            case "MaxValue":
               this.MaxValue = st.GetElementValue(childSt.Name, double.NaN);
               break;
            case "LowValue":
               this.LowValue = st.GetElementValue(childSt.Name, double.NaN);
               break;
            case "HighValue":
               this.HighValue = st.GetElementValue(childSt.Name, double.NaN);
               break;
            case "ValidBitsPerPixel":
               this.ValidBitsPerPixel = st.GetElementValue(childSt.Name, 0);
               break;
            // The wrapper element holds the parameter storage as its first child. Only that first
            // child is kept, and an empty or missing wrapper leaves the previous parameters in
            // place.
            case "RawDecoderParameters":
               IXStorage rpStorage = st.GetElement(childSt.Name);
               if (rpStorage != null)
               {
                  var complexStorages = rpStorage.GetElements();
                  if (complexStorages.Length > 0)
                  {
                     this.RawDecoderParameters = complexStorages[0];
                  }
               }

               break;
            case "RawDecoderContextId":
               this.RawDecoderContextId = st.GetElementValue(childSt.Name, string.Empty);
               break;
         }

      }
   }

   public void SaveToXml(IXStorage st)
   {
      // Null or whitespace strings are left out. If such a schema is loaded back, it sees those
      // names as absent and keeps whatever it already had.
      if (!string.IsNullOrWhiteSpace(this.dataFormat))
      {
         st.SetElementValue("DataFormat", this.dataFormat);
      }

      if (!string.IsNullOrWhiteSpace(this.name))
      {
         st.SetElementValue("Name", this.name);
      }

      if (!double.IsNaN(this.minValue))
      {
         st.SetElementValue("MinValue", this.minValue);
      }

      if (!double.IsNaN(this.maxValue))
      {
         st.SetElementValue("MaxValue", this.maxValue);
      }

      if (!double.IsNaN(this.lowValue))
      {
         st.SetElementValue("LowValue", this.lowValue);
      }

      if (!double.IsNaN(this.highValue))
      {
         st.SetElementValue("HighValue", this.highValue);
      }

      // For example, 12 is written, while 0 or -1 produces no element.
      if (this.validBitsPerPixel > 0)
      {
         st.SetElementValue("ValidBitsPerPixel", this.validBitsPerPixel);
      }

      if (this.rawDecoderParameters != null)
      {
         // The stored subtree goes inside a "RawDecoderParameters" wrapper, which matches the
         // shape LoadFromXml unwraps.
         st.OpenElement("RawDecoderParameters").SetValue(this.rawDecoderParameters);
      }

      // Unlike the other strings, only null is skipped here, so an empty context id is still
      // written out.
      if (this.rawDecoderContextId != null)
      {
         st.SetElementValue("RawDecoderContextId", this.rawDecoderContextId);
      }
   }
}
}
