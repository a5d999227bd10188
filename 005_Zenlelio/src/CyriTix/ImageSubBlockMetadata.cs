using Zenlelio.Micro;

namespace CyriTix
{
using System;
using System.Linq;
using System.Text;
using Zenlelio.Micro.Common;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Utilities;

/// <summary>
/// Class describing the metadata of an image subblock.
/// </summary>
public class ImageSubBlockMetadata : IXPersistable
{
   private CustomAttributeElementCollection tags;

   private ImageSubBlockDataSchema dataSchema;

   private ImageSubBlockAttachmentSchema attachmentSchema;

   /// <summary>
   /// The owner is held weakly, so this metadata does not keep its subblock alive; a collected
   /// owner just skips the pre-save and post-load hooks.
   /// </summary>
   private WeakReference ownerReference;

   /// <summary>
   /// Initializes a new instance of the <see cref="ImageSubBlockMetadata"/> class.
   /// Default ctor for setting and receiving properties.
   /// </summary>
   public ImageSubBlockMetadata()
   {
   }

   /// <summary>
   /// Initializes a new instance of the <see cref="ImageSubBlockMetadata"/> class.
   /// Ctor for internal use, which stores the reference to the owner.
   /// </summary>
   /// <param name="owner">The owner.</param>
   public ImageSubBlockMetadata(ImageSubBlock owner)
   {
      this.ownerReference = new WeakReference(owner);
   }

   #region Properties

   /// <summary>
   /// Gets or sets the focus position.
   /// </summary>
   /// <value>
   /// The focus position.
   /// </value>
   public double FocusPosition
   {
      get
      {
         // Numeric tags are stored as invariant-culture strings; a missing or empty tag reads as
         // NaN, which ToString uses to mean not set.
         string value = this.Tags["FocusPosition"];
         if (!string.IsNullOrEmpty(value))
         {
            return ObjectToConverters.ObjectToDouble(value, true);
         }

         return double.NaN;
      }

      set
      {
         this.Tags["FocusPosition"] = value.ToString(System.Globalization.CultureInfo.InvariantCulture);
      }
   }

   /// <summary>
   /// Gets or sets the stage x position.
   /// </summary>
   /// <value>
   /// The stage x position.
   /// </value>
   public double StageXPosition
   {
      get
      {
         string value = this.Tags["StageXPosition"];
         if (!string.IsNullOrEmpty(value))
         {
            return ObjectToConverters.ObjectToDouble(value, true);
         }

         return double.NaN;
      }

      set
      {
         this.Tags["StageXPosition"] = value.ToString(System.Globalization.CultureInfo.InvariantCulture);
      }
   }

   /// <summary>
   /// Gets or sets the stage y position.
   /// </summary>
   /// <value>
   /// The stage y position.
   /// </value>
   public double StageYPosition
   {
      get
      {
         string value = this.Tags["StageYPosition"];
         if (!string.IsNullOrEmpty(value))
         {
            return ObjectToConverters.ObjectToDouble(value, true);
         }

         return double.NaN;
      }

      set
      {
         this.Tags["StageYPosition"] = value.ToString(System.Globalization.CultureInfo.InvariantCulture);
      }
   }

   /// <summary>
   /// Gets or sets the Roi center x offset.
   /// </summary>
   /// <value>
   /// The Roi center x offset.
   /// </value>
   public double RoiCenterOffsetX
   {
      get
      {
         string value = this.Tags["RoiCenterOffsetX"];
         if (!string.IsNullOrEmpty(value))
         {
            return ObjectToConverters.ObjectToDouble(value, true);
         }

         return double.NaN;
      }

      set
      {
         this.Tags["RoiCenterOffsetX"] = value.ToString(System.Globalization.CultureInfo.InvariantCulture);
      }
   }

   /// <summary>
   /// Gets or sets the Roi center y-Offset.
   /// </summary>
   /// <value>
   /// The Roi center y-Offset.
   /// </value>
   public double RoiCenterOffsetY
   {
      get
      {
         string value = this.Tags["RoiCenterOffsetY"];
         if (!string.IsNullOrEmpty(value))
         {
            return ObjectToConverters.ObjectToDouble(value, true);
         }

         return double.NaN;
      }

      set
      {
         this.Tags["RoiCenterOffsetY"] = value.ToString(System.Globalization.CultureInfo.InvariantCulture);
      }
   }

   /// <summary>
   /// Gets or sets the Roi rotation.
   /// </summary>
   /// <value>
   /// The Roi rotation.
   /// </value>
   public double RoiRotation
   {
      get
      {
         string value = this.Tags["RoiRotation"];
         if (!string.IsNullOrEmpty(value))
         {
            return ObjectToConverters.ObjectToDouble(value, true);
         }

         return double.NaN;
      }

      set
      {
         this.Tags["RoiRotation"] = value.ToString(System.Globalization.CultureInfo.InvariantCulture);
      }
   }

   /// <summary>
   /// Gets or sets the acquisition time.
   /// </summary>
   /// <value>
   /// The acquisition time.
   /// </value>
   public DateTime AcquisitionTime
   {
      get
      {
         string value = this.Tags["AcquisitionTime"];
         // An older key is read when AcquisitionTime is missing and copied into AcquisitionTime,
         // so this getter can change Tags.
         if (string.IsNullOrEmpty(value))
         {
            // Tag originally not handled as field, but just tag. Cope with that situation.
            value = this.Tags["CameraImageAcquisitionTime"];
            if (!string.IsNullOrEmpty(value))
            {
               this.Tags["AcquisitionTime"] = value;
            }
         }

         if (!string.IsNullOrEmpty(value))
         {
            // An unparsable string, like a missing one, gives DateTime.MinValue.
            DateTime dateTime = PropertyConverter.GetDateTimeFromRoundTripFormatString(value, DateTime.MinValue);
            return dateTime;
         }

         return DateTime.MinValue;
      }

      set
      {
         this.Tags["AcquisitionTime"] = PropertyConverter.GetRoundTripFormatStringFromDateTime(value);
      }
   }

   /// <summary>
   /// Gets or sets the working distance.
   /// </summary>
   /// <value>
   /// The working distance.
   /// </value>
   public double WorkingDistance
   {
      get
      {
         string value = this.Tags["WorkingDistance"];
         if (!string.IsNullOrEmpty(value))
         {
            return ObjectToConverters.ObjectToDouble(value, true);
         }

         return double.NaN;
      }

      set
      {
         this.Tags["WorkingDistance"] = value.ToString(System.Globalization.CultureInfo.InvariantCulture);
      }
   }

   /// <summary>
   /// Gets or sets the phase angle.
   /// </summary>
   /// <value>
   /// The phase angle.
   /// </value>
   public double PhaseAngle
   {
      get
      {
         string value = this.Tags["PhaseAngle"];
         if (!string.IsNullOrEmpty(value))
         {
            return ObjectToConverters.ObjectToDouble(value, true);
         }

         return double.NaN;
      }

      set
      {
         this.Tags["PhaseAngle"] = value.ToString(System.Globalization.CultureInfo.InvariantCulture);
      }
   }

   /// <summary>
   /// Gets the custom attribute elements.
   /// </summary>
   public CustomAttributeElementCollection Tags
   {
      // Created on first access, so reading Tags makes it exist; HasTags checks the field instead
      // so that an unused instance stays empty.
      get
      {
         if (this.tags == null)
         {
            this.tags = new CustomAttributeElementCollection();
         }

         return this.tags;
      }
   }

   /// <summary>
   /// Gets the data schema.
   /// </summary>
   public ImageSubBlockDataSchema DataSchema
   {
      get
      {
         if (this.dataSchema == null)
         {
            this.dataSchema = new ImageSubBlockDataSchema();
         }

         return this.dataSchema;
      }
   }

   /// <summary>
   /// Gets the attachment schema.
   /// </summary>
   public ImageSubBlockAttachmentSchema AttachmentSchema
   {
      get
      {
         if (this.attachmentSchema == null)
         {
            this.attachmentSchema = new ImageSubBlockAttachmentSchema();
         }

         return this.attachmentSchema;
      }
   }

   /// <summary>
   /// Gets a custom XML string.
   /// </summary>
   public string Xml
   {
      get
      {
         return this.GetXmlString("METADATA");
      }
   }

   /// <summary>
   /// Gets a value indicating whether this <see cref="ImageSubBlockMetadata"/> has tags.
   /// </summary>
   public bool HasTags
   {
      get
      {
         // Used by Clone and SaveToXml to skip an empty tag collection, and to avoid creating one.
         return this.tags != null && this.tags.Count > 0;
      }
   }

   /// <summary>
   /// Gets a value indicating whether this instance has any attachment schema data.
   /// </summary>
   public bool HasAttachmentSchema
   {
      get { return this.attachmentSchema != null; }
   }

   /// <summary>
   /// Gets a value indicating whether this instance has any data schema data.
   /// </summary>
   public bool HasDataSchema
   {
      get { return this.dataSchema != null; }
   }

   #endregion Properties

   /// <summary>
   /// Sets the owner.
   /// </summary>
   /// <param name="owner">The owner.</param>
   public void SetOwner(ImageSubBlock owner)
   {
      this.ownerReference = new WeakReference(owner);
   }

   /// <summary>
   /// Clones this instance.
   /// </summary>
   /// <returns>Returns the cloned metadata object.</returns>
   public ImageSubBlockMetadata Clone()
   {
      // The owner reference is not copied, so a clone has no owner until SetOwner is called.
      var metadata = new ImageSubBlockMetadata();
      if (this.HasTags)
      {
         metadata.tags = this.tags.Clone();
      }

      if (this.HasDataSchema)
      {
         metadata.dataSchema = this.dataSchema.Clone();
      }

      if (this.HasAttachmentSchema)
      {
         metadata.attachmentSchema = this.attachmentSchema.Clone();
      }

      return metadata;
   }

   /// <summary>
   /// Merges this instance with the specified <paramref name="other"/> instance.
   /// </summary>
   /// <param name="other">The other.</param>
   public void Merge(ImageSubBlockMetadata other)
   {
      // Tags are merged key by key, but both schemas are replaced whole by copies of the other's.
      if (other.HasTags)
      {
         this.Tags.Merge(other.Tags);
      }

      if (other.HasDataSchema)
      {
         this.dataSchema = other.dataSchema.Clone();
      }

      if (other.HasAttachmentSchema)
      {
         this.attachmentSchema = other.attachmentSchema.Clone();
      }
   }

   #region IXPersistable Members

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
            // Both element names load into the same tag collection; saving always writes "Tags".
            case "CustomAttributes":
            case "Tags":
               childSt.LoadElementData(this.Tags);
               break;
            case "DataSchema":
               childSt.LoadElementData(this.DataSchema);
               break;
            case "AttachmentSchema":
               childSt.LoadElementData(this.AttachmentSchema);
               break;
         }
      }

      // Runs after all child elements have loaded so the owner sees the complete metadata.
      if (this.ownerReference != null)
      {
         var o = this.ownerReference.Target as ImageSubBlock;
         if (o != null)
         {
            o.PostLoadMetadata();
         }
      }
   }

   /// <summary>
   /// Saves to a XML structure.
   /// </summary>
   /// <param name="st">The XML storage object.</param>
   public void SaveToXml(IXStorage st)
   {
      // The owner may write its state into the tags before they are saved, so this must come
      // first.
      if (this.ownerReference != null)
      {
         var o = this.ownerReference.Target as ImageSubBlock;
         if (o != null)
         {
            o.PreSaveMetadata();
         }
      }

      if (this.HasTags)
      {
         st.SaveElementData("Tags", this.tags);
      }

      if (this.HasDataSchema)
      {
         st.SaveElementData("DataSchema", this.dataSchema);
      }

      if (this.HasAttachmentSchema)
      {
         st.SaveElementData("AttachmentSchema", this.attachmentSchema);
      }
   }

   #endregion

   /// <summary>
   /// Returns an usable string representing this object.
   /// </summary>
   /// <returns>Returns a string representing this instance.</returns>
   public override string ToString()
   {
      var sb = new StringBuilder();
      if (!double.IsNaN(this.StageXPosition))
      {
         sb.Append("X: ").AppendFormat("{0:G4}", this.StageXPosition);
      }

      if (!double.IsNaN(this.StageYPosition))
      {
         if (sb.Length > 0)
         {
            sb.Append("; ");
         }

         sb.Append("Y: ").AppendFormat("{0:G4}", this.StageYPosition);
      }

      if (!double.IsNaN(this.FocusPosition))
      {
         if (sb.Length > 0)
         {
            sb.Append("; ");
         }

         sb.Append("Z: ").AppendFormat("{0:G4}", this.FocusPosition);
      }

      // With no position set, the full XML is shown instead.
      if (sb.Length == 0)
      {
         sb.Append(this.Xml);
      }

      return sb.ToString();
   }
}
}
