/*
 * Wraps up to three overall setup proposals (best signal, best speed and best compromise) as
 * SmartProposalViewModel2 objects, each bound to the experiment proposal collection passed in.
 * SetData clears, then adds each proposal that is present, in that fixed order, to Items and to
 * its own category list. A dictionary maps each proposal to its view model. A missing proposal
 * leaves its category list empty.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Zenlelio.Micro.SmartSetup.ViewModels
{
  using Zenlelio.Micro.LM;

  public class SmartProposalCollectionViewModel : ProposalCollectionViewModel
  {
    private SmartProposalCollection                             smartProposals;
    private Dictionary < SmartProposal, SmartProposalViewModel2 > index                     = new Dictionary < SmartProposal, SmartProposalViewModel2 > ();
    private ObservableCollection < SmartProposalViewModel2 >    items                       = new ObservableCollection < SmartProposalViewModel2 > ();
    private ObservableCollection < SmartProposalViewModel2 >    bestSignalItems             = new ObservableCollection < SmartProposalViewModel2 > ();
    private ObservableCollection < SmartProposalViewModel2 >    bestSpeedItems              = new ObservableCollection < SmartProposalViewModel2 > ();
    private ObservableCollection < SmartProposalViewModel2 >    bestCompromiseItems         = new ObservableCollection < SmartProposalViewModel2 > ();
		
    #region Constructors

    public SmartProposalCollectionViewModel ()
    {
    }
    #endregion Constructors

    #region Properties
    #region 01 - Own

    public Dictionary < SmartProposal, SmartProposalViewModel2 > Index
    {
      get {  return  this.index; }
    }

    public ObservableCollection < SmartProposalViewModel2 > Items
    {
      get {  return  this.items; }
    }

    public ObservableCollection < SmartProposalViewModel2 > BestSignalItems
    {
      get {  return  this.bestSignalItems; }
    }

    public ObservableCollection < SmartProposalViewModel2 > BestSpeedItems
    {
      get {  return  this.bestSpeedItems; }
    }

    public ObservableCollection < SmartProposalViewModel2 > BestCompromiseItems
    {
      get {  return  this.bestCompromiseItems; }
    }
    #endregion 01 - Own
    #endregion Properties

    #region Public Methods

    /// <summary>
    /// Clears in place, keeping the same collection instances for bindings.
    /// </summary>
    public void Clear ()
    {
      this.index.Clear ();
      this.items.Clear ();
      this.bestSignalItems.Clear ();
      this.bestSpeedItems.Clear ();
      this.bestCompromiseItems.Clear ();
    }

    public void SetData (
      SmartProposalCollection smartProposals,
      ExperimentProposalCollectionViewModel experimentProposals
    )
    {
      // Passing null leaves all lists and the index empty after the clear.
      this.Clear ();
      this.smartProposals = smartProposals;

      if (smartProposals == null)
      {
        return;
      }

      // Each category builds its own view model even when the engine returns the same proposal
      // object for two categories. For example, if BestSignalProposal and BestSpeedProposal are
      // one object, Items holds two view models and each category list holds one. Index keeps only
      // the later speed view model, because the assignment overwrites.
      if (smartProposals.BestSignalProposal != null)
      {
        SmartProposal smartProposal = smartProposals.BestSignalProposal;
        SmartProposalViewModel2 viewModel = new SmartProposalViewModel2 ();
        viewModel.SetData (
          smartProposal,
          experimentProposals);

        this.index [smartProposal] = viewModel;
        this.items.Add (viewModel);
        this.bestSignalItems.Add (viewModel);
      }

      if (smartProposals.BestSpeedProposal != null)
      {
        SmartProposal smartProposal = smartProposals.BestSpeedProposal;
        SmartProposalViewModel2 viewModel = new SmartProposalViewModel2 ();
        viewModel.SetData(
          smartProposal,
          experimentProposals);

        this.index [smartProposal] = viewModel;
        this.items.Add (viewModel);
        this.bestSpeedItems.Add (viewModel);
      }

      // Handled last, so a compromise proposal that repeats an earlier one takes over that
      // proposal's Index entry.
      if (smartProposals.BestCompromiseProposal != null)
      {
        SmartProposal smartProposal = smartProposals.BestCompromiseProposal;
        SmartProposalViewModel2 viewModel = new SmartProposalViewModel2();
        viewModel.SetData(
          smartProposal,
          experimentProposals);

        this.index [smartProposal] = viewModel;
        this.items.Add (viewModel);
        this.bestCompromiseItems.Add (viewModel);
      }
    }
    #endregion Public Methods
  }
}
