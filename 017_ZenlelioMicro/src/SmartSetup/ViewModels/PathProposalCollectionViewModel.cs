/*
 * Builds one PathProposalViewModel for each path proposal and sorts it into a flat list and into
 * lists for transmitted light, reflected light and observation. It also keeps a dictionary from
 * proposal to view model. SetData always clears first, so each call replaces the previous content,
 * and null leaves everything empty. InitializeCore only runs the engine up to rated coverages; the
 * lists are filled through SetData.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Zenlelio.Micro.SmartSetup.ViewModels
{
  using Zenlelio.Micro.LM;

  public class PathProposalCollectionViewModel : ProposalCollectionViewModel
  { 
    private Dictionary < PathProposal, PathProposalViewModel > index                 = new Dictionary < PathProposal, PathProposalViewModel > ();
    private ObservableCollection < PathProposalViewModel > items                     = new ObservableCollection < PathProposalViewModel > ();
    private ObservableCollection < PathProposalViewModel > transmittedLightItems     = new ObservableCollection < PathProposalViewModel > ();
    private ObservableCollection < PathProposalViewModel > reflectedLightItems       = new ObservableCollection < PathProposalViewModel > ();
    private ObservableCollection < PathProposalViewModel > observationItems          = new ObservableCollection < PathProposalViewModel > ();
    private PathProposalCollection pathProposals;

    #region Constructors
		
    public PathProposalCollectionViewModel()
    {
    }
    #endregion Constructors

    #region Properties

    public Dictionary < PathProposal, PathProposalViewModel > Index
    {
      get {  return  this.index; }
    }

    public ObservableCollection < PathProposalViewModel > Items
    {
      get {  return  this.items; }
    }

    public ObservableCollection < PathProposalViewModel > TransmittedLightItems
    {
      get {  return  this.transmittedLightItems; }
    }

    public ObservableCollection < PathProposalViewModel > ReflectedLightItems
    {
      get {  return  this.reflectedLightItems; }
    }

    public ObservableCollection < PathProposalViewModel > ObservationItems
    {
      get {  return  this.observationItems; }
    }
    #endregion Properties

    #region Public Methods

    /// <summary>
    /// Clears the existing collections in place, so bound views stay attached to the same objects.
    /// </summary>
    public void Clear ()
    {
      this.index.Clear ();
      this.items.Clear ();
      this.transmittedLightItems.Clear ();
      this.reflectedLightItems.Clear ();
      this.observationItems.Clear ();
    }

    public void SetData (PathProposalCollection pathProposals, NodeProposalCollectionViewModel nodeProposals)
    {
      this.Clear ();
      this.pathProposals = pathProposals;

      if (pathProposals == null)
      {
        return;
      }

      foreach (PathProposal pathProposal in pathProposals.Items)
			{
        PathProposalViewModel viewModel = new PathProposalViewModel ();
        viewModel.SetData (pathProposal, nodeProposals);

				this.index [pathProposal] = viewModel;
				this.items.Add (viewModel);

        // The three category checks are independent, so a path listed in several of the engine's
        // categories shows up in each matching list. Membership comes from the engine's category
        // lists, not from the path itself.
        if (pathProposals.TransmittedLightItems.Contains (pathProposal))
        {
          this.transmittedLightItems.Add (viewModel);
        }

        if (pathProposals.ReflectedLightItems.Contains (pathProposal))
        {
          this.reflectedLightItems.Add (viewModel);
        }

        if (pathProposals.ObservationItems.Contains (pathProposal))
        {
          this.observationItems.Add (viewModel);
        }
			}
    }
    #endregion Public Methods

    #region Protected Methods

    /// <summary>
    /// Unlike the node collection, this neither times the run nor loads results into the lists.
    /// </summary>
    protected override void InitializeCore (SmartSetupEngine engine)
    {
      engine.InitializeEngine (SmartSetupEngineState.PathProposalsMade);
    }
    #endregion Protected Methods
  }
}
