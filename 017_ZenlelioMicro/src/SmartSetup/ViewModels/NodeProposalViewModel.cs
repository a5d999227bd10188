/*
 * Wraps one node proposal for display and links it into a tree: SetData attaches the view model to
 * its tail's view model, which collects it under Successors. Names and device data are read
 * through to the proposal's reference device on every access. The spectrum properties build
 * SpectrumViewModel2 objects lazily on first read and keep them. The input spectrum comes from the
 * tail, while transmittance and output spectra are made once per successor id. BandSpectra and
 * SampledSpectra join input, transmittance and output in that order.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Purl.Net.Exeml;

namespace Zenlelio.Micro.SmartSetup.ViewModels
{
  using Zenlelio.Micro.LM;

	public class NodeProposalViewModel : ProposalViewModel
  {
    #region Private Members

    /// <summary>
    /// View model of the preceding node, or null for a node whose proposal has no tail.
    /// </summary>
    private  NodeProposalViewModel                 tail;
    private  SpectrumViewModel2                    bandInputSpectrum;
    private  SpectrumViewModel2                    sampledInputSpectrum;
    private  List < SpectrumViewModel2 >           bandTransmittanceSpectra;
    private  List < SpectrumViewModel2 >           sampledTransmittanceSpectra;
    private  List < SpectrumViewModel2 >           bandOutputSpectra;
    private  List < SpectrumViewModel2 >           sampledOutputSpectra;
    private  List < SpectrumViewModel2 >           bandSpectra;
    private  List < SpectrumViewModel2 >           sampledSpectra;
    /// <summary>
    /// Filled by the SetData of later nodes whose tail is this node.
    /// </summary>
    private  ObservableCollection
      < NodeProposalViewModel >                    successors = new ObservableCollection < NodeProposalViewModel > ();

    #endregion Private Members

    #region Constructors

    public NodeProposalViewModel()
    {
    }
    #endregion Constructors

    #region Properties

    public NodeProposal Proposal
    {
      get {  return  base.Proposal as NodeProposal; }
    }

    /// <summary>
    /// Appends the combined name tokens in parentheses when there are any: device A with tokens B
    /// gives "A (B)", and with no tokens just "A".
    /// </summary>
    public override string Name
    {
      get
      {   
        if (string.IsNullOrEmpty (this.CombinedNameTokens))
        {
          return              this.DeviceName;
        }

        return   string.Format("{0} ({1})",
          this.DeviceName,
          this.CombinedNameTokens);
      }
    }

    public string DeviceId =>       this.Proposal.ReferenceDevice.ComponentId.Id;
    public string DeviceName =>     this.Proposal.ReferenceDevice.ComponentName;
    public string DeviceNameAndId
    {
      get
      {   return  string.Format ("{0} ({1})", 
                    this.Proposal.ReferenceDevice.ComponentName,
                    this.Proposal.ReferenceDevice.ComponentId);
      }
    }
    
    public NodeProposalViewModel Tail =>
                                    this.tail;

    public ObservableCollection 
      < NodeProposalViewModel > Successors
    {
      get {  return  this.successors; }
    }

    public int Depth                                          
    { 
      get {  return  this.Proposal.Depth; } 
    }

    /// <summary>
    /// Built once on first read and kept. A node without a tail shows BandSpectrum.Zero against the
    /// BandSpectrum.One reference with an empty source name; otherwise the source name is the
    /// tail's head component name and the curve is the proposal's input spectrum.
    /// </summary>
    public SpectrumViewModel2 BandInputSpectrum
    {
      get
      {
        if (this.bandInputSpectrum == null)
        {
          if (this.Proposal.Tail == null)
          {
            bandInputSpectrum = new SpectrumViewModel2(
              "Input",
              string.Empty,
              BandSpectrum.Zero,
              BandSpectrum.One,
              false);
          }
          else
          {
            bandInputSpectrum = new SpectrumViewModel2(
              "Input",
              this.Proposal.Tail.Head.ComponentName,
              this.Proposal.InputBandSpectrum,
              BandSpectrum.One,
              false);
          }
        }

        return this.bandInputSpectrum;
      }
    }

    /// <summary>
    /// Same rule as BandInputSpectrum, using sampled transmittance data instead of band spectra.
    /// </summary>
    public SpectrumViewModel2 SampledInputSpectrum
    {
      get
      {
        if (this.sampledInputSpectrum == null)
        {
          if (this.Proposal.Tail == null)
          {
            sampledInputSpectrum = new SpectrumViewModel2(
              "Input",
              string.Empty,
              TransmittanceDataCollection.Zero,
              TransmittanceDataCollection.One,
              false);
          }
          else
          {
            sampledInputSpectrum = new SpectrumViewModel2(
              "Input",
              this.Proposal.Tail.Head.ComponentName,
              this.Proposal.InputSampledSpectrum,
              TransmittanceDataCollection.One,
              false);
          }
        }

        return this.sampledInputSpectrum;
      }
    }

    /// <summary>
    /// One entry per successor id, in SuccessorIds order; a node without successors still gets one
    /// entry keyed by the empty string. An id missing from TransmittanceBandSpectra falls back to
    /// BandSpectrum.Zero. For example, successors A and B with only A stored give A's spectrum and
    /// a zero curve for B.
    /// </summary>
    public List < SpectrumViewModel2 > BandTransmittanceSpectra
    {
      get
      {
        if (bandTransmittanceSpectra == null)
        {
          bandTransmittanceSpectra = new  List < SpectrumViewModel2 > ();

          List < string > ids;

          if (this.Proposal.SuccessorIds.Count == 0)
          {
            ids = new List <string> {string.Empty};
          }
          else
          {
            ids = this.Proposal.SuccessorIds;
          }

          foreach (string id in ids)
          {
            BandSpectrum spectrum = BandSpectrum.Zero;

            if (this.Proposal.TransmittanceBandSpectra.ContainsKey (id))
            {
              spectrum =                          this.Proposal.TransmittanceBandSpectra [id];
            }

            this.bandTransmittanceSpectra.Add(
              new SpectrumViewModel2(
                "Device", 
                id, 
                spectrum,
                BandSpectrum.One,
                false));
          }
        }

        return this.bandTransmittanceSpectra;
      }
    }

    /// <summary>
    /// Sampled twin of BandTransmittanceSpectra, with the same id rule and a
    /// TransmittanceDataCollection.Zero fallback.
    /// </summary>
    public List < SpectrumViewModel2 > SampledTransmittanceSpectra
    {
      get
      {
        if (this.sampledTransmittanceSpectra == null)
        {
          this.sampledTransmittanceSpectra = new  List < SpectrumViewModel2 > ();

          List < string > ids;

          if (this.Proposal.SuccessorIds.Count == 0)
          {
            ids = new List <string> {string.Empty};
          }
          else
          {
            ids = this.Proposal.SuccessorIds;
          }

          foreach (string id in ids)
          {
            SpectrumDataCollection  spectrum = TransmittanceDataCollection.Zero;

            if (this.Proposal.TransmittanceSampledSpectra.ContainsKey (id))
            {
              spectrum = this.Proposal.TransmittanceSampledSpectra [id];
            }

            this.sampledTransmittanceSpectra.Add (new SpectrumViewModel2 ("Device", id, spectrum, TransmittanceDataCollection.One, false));
          }
        }

        return this.sampledTransmittanceSpectra;
      }
    }

    /// <summary>
    /// Output counterpart of BandTransmittanceSpectra: same per-successor ids and zero fallback,
    /// labelled Output.
    /// </summary>
    public List < SpectrumViewModel2 > BandOutputSpectra
    {
      get
      {
        if (this.bandOutputSpectra == null)
        {
          this.bandOutputSpectra = new  List < SpectrumViewModel2 > ();

          List < string > ids;

          if (this.Proposal.SuccessorIds.Count == 0)
          {
            ids = new List <string> {string.Empty};
          }
          else
          {
            ids = this.Proposal.SuccessorIds;
          }

          foreach (string id in ids)
          {
            BandSpectrum spectrum = BandSpectrum.Zero;

            if (this.Proposal.OutputBandSpectra.ContainsKey (id))
            {
              spectrum = this.Proposal.OutputBandSpectra [id];
            }

            this.bandOutputSpectra.Add (new SpectrumViewModel2 ("Output", id, spectrum, BandSpectrum.One, false));
          }
        }

        return this.bandOutputSpectra;
      }
    }

    public List < SpectrumViewModel2 > SampledOutputSpectra
    {
      get
      {
        if (this.sampledOutputSpectra == null)
        {
          this.sampledOutputSpectra = new  List < SpectrumViewModel2 > ();

          List < string > ids;

          if (this.Proposal.SuccessorIds.Count == 0)
          {
            ids = new List <string> {string.Empty};
          }
          else
          {
            ids = this.Proposal.SuccessorIds;
          }

          foreach (string id in ids)
          {
            SpectrumDataCollection spectrum = TransmittanceDataCollection.Zero;

            if (this.Proposal.OutputSampledSpectra.ContainsKey (id))
            {
              spectrum = this.Proposal.OutputSampledSpectra [id];
            }

            this.sampledOutputSpectra.Add (new SpectrumViewModel2 ("Output", id, spectrum, TransmittanceDataCollection.One, false));
          }
        }

        return this.sampledOutputSpectra;
      }
    }

    /// <summary>
    /// Reading the three lazy properties here triggers their construction. With two successors the
    /// result has five entries: input, two transmittance and two output. The list is cached too,
    /// and it holds the same view model objects as the individual properties.
    /// </summary>
    public List < SpectrumViewModel2 > BandSpectra
    {
      get
      {
        if (this.bandSpectra == null)
        {
          this.bandSpectra = new List < SpectrumViewModel2 > ();
          this.bandSpectra.Add(
            this.BandInputSpectrum);

          this.bandSpectra.AddRange(
            this.BandTransmittanceSpectra);

          this.bandSpectra.AddRange(
            this.BandOutputSpectra);
        }

        return this.bandSpectra;
      }
    }

    public List < SpectrumViewModel2 > SampledSpectra
    {
      get
      {
        if (this.sampledSpectra == null)
        {
          this.sampledSpectra = new List < SpectrumViewModel2 > ();
          this.sampledSpectra.Add(
              this.SampledInputSpectrum);

          this.sampledSpectra.AddRange(
            this.SampledTransmittanceSpectra);

          this.sampledSpectra.AddRange(
            this.SampledOutputSpectra);
        }

        return this.sampledSpectra;
      }
    }
    #endregion Properties

    #region Public Methods

    /// <summary>
    /// Stores the proposal through the base SetData, then links this node under its tail. The
    /// collection view model must already hold the tail in its Index, so tails have to be visited
    /// before their successors. Successors is emptied first, so this node starts without children.
    /// </summary>
    public void SetData(
      NodeProposal nodeProposal,
      NodeProposalCollectionViewModel nodeProposals)
    {
      this.SetData(
        nodeProposal);

      this.successors.Clear ();

      if (nodeProposal.Tail == null)
      {
        this.tail = null;

        return;
      }

      if (nodeProposals.Index.ContainsKey(nodeProposal.Tail))
      {
        this.tail =         nodeProposals.Index [nodeProposal.Tail];
      }

      // Registers this node as a child of its tail; this is how the Successors trees below the
      // root lists are built.
      this.tail.Successors.Add(this);
    }
    #endregion Public Methods
  }
}
