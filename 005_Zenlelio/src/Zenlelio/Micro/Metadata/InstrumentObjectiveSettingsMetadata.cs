namespace Zenlelio.Micro.Metadata
{
using Zenlelio.Micro.Utilities;

/// <summary>
/// Class describing objective settings.
/// </summary>
public class InstrumentObjectiveSettingsMetadata : MetadataStore
{
   private ObjectReference objectiveRef;

   #region Public properties

   /// <summary>
   /// Gets a value indicating whether there's a valid objective reference.
   /// </summary>
   public bool HasObjectiveRef
   {
      // A reference object with an empty id counts as none; reading ObjectiveRef creates an empty
      // reference.
      get { return this.objectiveRef != null && !string.IsNullOrEmpty(this.objectiveRef.Id); }
   }

   /// <summary>
   /// Gets or sets the objective reference.
   /// </summary>
   public ObjectReference ObjectiveRef
   {
      get
      {
         if (this.objectiveRef == null)
         {
            this.objectiveRef = new ObjectReference();
         }

         return this.objectiveRef;
      }

      set { this.objectiveRef = value; }
   }

   /// <summary>
   /// Gets or sets the correction collar value.
   /// </summary>
   public double CorrectionCollar
   {
      get { return this.GetValue("CorrectionCollar", double.NaN); }
      set { this.SetValue("CorrectionCollar", value); }
   }

   /// <summary>
   /// Gets or sets the immersion medium.
   /// </summary>
   public string Medium
   {
      get { return this.GetValue("Medium", string.Empty); }
      set { this.SetValue("Medium", value); }
   }

   /// <summary>
   /// Gets or sets the refractive index value.
   /// </summary>
   public double RefractiveIndex
   {
      get { return this.GetValue("RefractiveIndex", double.NaN); }
      set { this.SetValue("RefractiveIndex", value); }
   }
   #endregion Public properties

   /// <summary>
   /// Retrieves the <see cref="InstrumentObjectiveMetadata"/> for this settings object.
   /// </summary>
   /// <param name="instrumentMetadata">The instrument metadata.</param>
   /// <returns>Returns <see cref="InstrumentObjectiveMetadata"/> specified for this settings, returns <c>null</c> if not found.</returns>
   public InstrumentObjectiveMetadata GetObjective(InstrumentMetadata instrumentMetadata)
   {
      if (this.HasObjectiveRef)
      {
         string objectiveId = this.objectiveRef.Id;
         // Returns null if there is no reference, no instrument metadata, or no objectives.
         if (instrumentMetadata != null && instrumentMetadata.HasObjectives)
         {
            return instrumentMetadata.Objectives.Find(objectiveId);
         }
      }

      return null;
   }

   /// <summary>
   /// Retrieves the immersion refractive index value. Pure objective immersion media mappings are applied too.
   /// </summary>
   public double GetImmersionRefractiveIndexAllowBestGuess()
   {
      // An explicit refractive index always wins over the value mapped from the medium name.
      double value = this.RefractiveIndex;
      if (!double.IsNaN(value))
      {
         return value;
      }

      return InstrumentObjectiveMetadata.GetImmersionRefractiveIndexForMedium(this.Medium);
   }

   /// <summary>
   /// Clones this instance.
   /// </summary>
   public InstrumentObjectiveSettingsMetadata Clone()
   {
      InstrumentObjectiveSettingsMetadata clone = new InstrumentObjectiveSettingsMetadata();
      if (this.objectiveRef != null)
      {
         clone.objectiveRef = this.objectiveRef.Clone();
      }

      this.AddClonedItems(clone);
      return clone;
   }

   protected override bool LoadSingleElement(IXStorage st1)
   {
      if (base.LoadSingleElement(st1))
      {
         return true;
      }

      bool loaded = true;
      switch (st1.Name)
      {
         case "ObjectiveRef":
            // The ObjectiveRef getter creates the reference before loading into it.
            st1.LoadElementData(this.ObjectiveRef);
            break;
         default:
            loaded = false;
            break;
      }

      return loaded;
   }

   protected override void SaveToXmlCore(IXStorage st)
   {
      base.SaveToXmlCore(st);
      // The element is removed when there is no reference, so a stale one does not remain.
      st.SaveElementDataOrRemoveElement("ObjectiveRef", this.objectiveRef);
   }

   protected override string[] GetSchemaPath()
   {
      return new string[] { "InstrumentObjectivSettings" };
   }
}
}
