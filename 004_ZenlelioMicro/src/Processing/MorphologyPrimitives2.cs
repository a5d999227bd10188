/*
 * Defines the concrete morphology operators as small subclasses of MorphologyBasics, each named
 * for the UI by its Function attribute. Each constructor picks the operation and tunes which
 * settings the metadata shows. Most operators only set Operation to a fixed name and set the
 * ShowAll mode of the Binary entry. Thinning and Exoskeleton instead add their own properties and
 * override BuildHMTOperatorString to encode those settings into a token string. The constructors
 * index the "Binary", "Converge", "StructureElement", "Count" and "Input2" metadata entries that
 * the base constructor must already have created, so each one relies on the base running first.
 */
using System.Windows;
using System.Xml.Serialization;
using Zenlelio.Micro;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Processing.Components;
using Zenlelio.Micro.Processing.Primitives;

namespace Zenlelio.Micro.Processing
{
	/// <summary>
	/// Erode, Dilate, Open and Close set the Binary entry to ShowAllMode.ShowNever, while TopHatWhite,
	/// TopHatBlack and Gradient set it to True; apart from the Operation name, that is the only
	/// difference between these seven classes.
	/// </summary>
	[Function("Erode")]
    public class Erode : MorphologyBasics
    {
        public Erode()
        {
            Operation = "Erode";
            Metadata["Binary"].ShowAll = ShowAllMode.ShowNever;
        }
    }

	[Function("Dilate")]
    public class Dilate : MorphologyBasics
    {
        public Dilate()
        {
            Operation = "Dilate";
            Metadata["Binary"].ShowAll = ShowAllMode.ShowNever;
        }
    }

	[Function("Open")]
    public class Open : MorphologyBasics
    {
        public Open()
        {
            Operation = "Open";
            Metadata["Binary"].ShowAll = ShowAllMode.ShowNever;
        }
    }

	[Function("Close")]
    public class Close : MorphologyBasics
    {
        public Close()
        {
            Operation = "Close";
            Metadata["Binary"].ShowAll = ShowAllMode.ShowNever;
        }
    }

	[Function("TopHatWhite")]
    public class TopHatWhite : MorphologyBasics
    {
        public TopHatWhite()
        {
            Operation = "TopHatWhite";
            Metadata["Binary"].ShowAll = ShowAllMode.ShowAlways;
        }
    }

	[Function("TopHatBlack")]
    public class TopHatBlack : MorphologyBasics
    {
        public TopHatBlack()
        {
            Operation = "TopHatBlack";
            Metadata["Binary"].ShowAll = ShowAllMode.ShowAlways;
        }
    }

	[Function("Gradient")]
    public class Gradient : MorphologyBasics
    {
        public Gradient()
        {
            Operation = "Gradient";
            Metadata["Binary"].ShowAll = ShowAllMode.ShowAlways;
        }
    }

	[Function("UltimateErode")]
    public class UltimateErode : MorphologyBasics
    {
        public UltimateErode()
            : base()
		{
			Operation = "UltimateErode";

			// Converge is fixed to false and its entry set to Never, so this operator always runs
			// with the inherited Converge option switched off.
			this.Converge = false;
			this.Metadata["Converge"].ShowAll = ShowAllMode.ShowNever;
        }
    }

	[Function("Thinning")]
	public class Thinning : MorphologyBasics
	{
		public Thinning()
			: base()
		{
            this.ThinningElement = ThinningElement.Arcelli;
            // The metadata default, Arcelli, matches the value assigned just above; keep the two
            // in step if the default changes.
            this.Metadata.Add(new FunctionPropertyMetadata(
                                  "TmThinningElement",
                                  "TmThinning_ThinningElement",
                                  MetadataListItemCollection.ForEnum(typeof(ThinningElement)),
                                  ThinningElement.Arcelli,
                                  ShowAllMode.ShowNever));

            // The Prune entry has to be added here, before the Id swap below, because the swap
            // reads the entries for both Prune and Converge.
            this.Prune = false;
            this.Metadata.Add(new FunctionPropertyMetadata("Prune", null, false, ShowAllMode.ShowNever));

            this.Converge = false;
            this.Metadata["Converge"].ShowAll = ShowAllMode.ShowNever;

            // Assiging switchAttributes is not useful for the Thinning operator, so the Prune and Converge attributes are
            // switched. That means, the Converge property is listed before Prune on UI
            var tempPruning = this.Metadata["Prune"].Id;
            var tempConverge = this.Metadata["Converge"].Id;
            this.Metadata["Prune"].Id = tempConverge;
            this.Metadata["Converge"].Id = tempPruning;

			// CompatAV4 gets ShowAllMode.ShowNever, unlike the ThinningElement and Prune entries,
			// which are set to Never.
			this.CompatAV4 = false;
			this.Metadata.Add(new FunctionPropertyMetadata(
                                  "CompatAV4",
								  null,
                                  false,
                                  ShowAllMode.ShowNever));
            Metadata["StructureElement"].ShowAll = ShowAllMode.ShowAlways;
        }

        #region Exposed properties and fields

        [FunctionProperty]
		public ThinningElement ThinningElement { get; set; }

		[FunctionProperty]
		public bool Prune { get; set; }

		[FunctionProperty]
		public bool CompatAV4 { get; set; }

		#endregion Exposed properties and fields

		/// <summary>
		/// Builds a space-separated string of four tokens; for example, Levialdi with Prune true
		/// and CompatAV4 false gives "Thin Lev Pru ---". A ThinningElement value other than the two
		/// listed adds no token, which leaves only three tokens.
		/// </summary>
		public override string BuildHMTOperatorString()
		{
			string operation = "Thin";

            switch (ThinningElement)
            {
                case ThinningElement.Arcelli:
                    operation += " Arc";
                    break;
                case ThinningElement.Levialdi:
                    operation += " Lev";
                    break;
            }
            operation += Prune ? " Pru" : " ---";
            operation += CompatAV4 ? " AV4" : " ---";
            return operation;
        }
    }

	[Function("Exoskeleton")]
	public class Exoskeleton : MorphologyBasics
	{
		public Exoskeleton()
			: base()
		{
			this.Converge = false;
			this.Metadata["Converge"].ShowAll = ShowAllMode.ShowNever;

			this.CompatAV4 = false;
			this.Metadata.Add(new FunctionPropertyMetadata(
                                  "CompatAV4",
								  null,
                                  false,
                                  ShowAllMode.ShowNever));
            Metadata["StructureElement"].ShowAll = ShowAllMode.ShowAlways;
        }

        #region Exposed properties and fields

		[FunctionProperty]
		public bool CompatAV4 { get; set; }

		#endregion Exposed properties and fields

		/// <summary>
		/// Returns "Skiz AV4" when CompatAV4 is true and "Skiz ---" otherwise; Converge is fixed to
		/// false in the constructor, so it adds no token here.
		/// </summary>
		public override string BuildHMTOperatorString()
		{
			string operation = "Skiz";
			operation += CompatAV4 ? " AV4" : " ---";

			return operation;
		}
	}

	[Function("GrayReconstruction", "Gray reconstruction of objects using a limiting mask image.")]
	public class GrayReconstruction : MorphologyBasics
	{
		public GrayReconstruction()
		{
			this.Operation = "GrayReconstruction";
			// Unlike UltimateErode, Thinning and Exoskeleton, this operator shows Count, sets
			// Converge to true and hides the Input2 entry with Never.
			this.Metadata["Count"].ShowAll = ShowAllMode.ShowAlways;
			this.Converge = true;

            var metadata = this.Metadata["Input2"];
            metadata.ShowAll = ShowAllMode.ShowNever;
		}
	}
}
