namespace Zenlelio.Micro.Metadata
{
using System;
using Zenlelio.Micro.Utilities;

/// <summary>
/// Class describing tube lens metadata.
/// </summary>
public class InstrumentTubeLensMetadata : InstrumentMetadataStore
{
   /// <summary>
   /// The name is saved as an XML attribute, not through the value store, so Clone and the XML
   /// hooks copy it by hand.
   /// </summary>
   private string name;
   #region Public properties

   /// <summary>
   /// Gets or sets the tube lens name.
   /// </summary>
   public string Name
   {
      get { return this.name; }
      set { this.name = value; }
   }

   /// <summary>
   /// Gets or sets the tube lens type.
   /// </summary>
   public string Type
   {
      get { return this.GetValue("Type", string.Empty); }
      set { this.SetValue("Type", value); }
   }

   /// <summary>
   /// Gets or sets the tube lens magnification factor.
   /// </summary>
   public double Magnification
   {
      get { return this.GetValue("Magnification", double.NaN); }
      set { this.SetValue("Magnification", value); }
   }
   #endregion Public properties

   /// <summary>
   /// Clones this instance.
   /// </summary>
   public InstrumentTubeLensMetadata Clone()
   {
      InstrumentTubeLensMetadata clone = new InstrumentTubeLensMetadata();
      this.AddClonedItems(clone);
      return clone;
   }

   protected override void AddClonedItems(MetadataStore store)
   {
      // The base copies the stored values; the name field is added here because the base does not
      // hold it.
      base.AddClonedItems(store);
      InstrumentTubeLensMetadata clone = store as InstrumentTubeLensMetadata;
      if (clone != null)
      {
         clone.name = this.name;
      }
   }

   protected override void LoadFromXmlCore(IXStorage st)
   {
      base.LoadFromXmlCore(st);
      // A missing attribute loads as an empty string, and an empty name is not written back.
      this.name = st.GetAttributeValue("Name", string.Empty);
   }

   protected override void SaveToXmlCore(IXStorage st)
   {
      base.SaveToXmlCore(st);

      if (!string.IsNullOrEmpty(this.name))
      {
         st.SetAttributeValue("Name", this.name);
      }
   }

   protected override string[] GetSchemaPath()
   {
      return new string[] { "InstrumentTubeLens" };
   }
}
}
