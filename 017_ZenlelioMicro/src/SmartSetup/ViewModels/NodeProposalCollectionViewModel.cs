/*
 * Builds one NodeProposalViewModel for each node proposal from the engine. It files each one into
 * a flat list, per-light-type lists and root lists, and keeps a dictionary from proposal to view
 * model. SetData clears everything first and then walks the proposals in their collection order.
 * Each new view model looks up its tail through Index, so that dictionary is filled while the walk
 * runs. InitializeCore runs the engine up to expanded physical paths, times that run and then
 * loads the engine's node proposals.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Zenlelio.Micro.SmartSetup.ViewModels
{
  using Zenlelio.Micro.LM;

  public class NodeProposalCollectionViewModel : ProposalCollectionViewModel
  {
    /// <summary>
    /// Maps each engine proposal to its view model; child view models read it during their SetData
    /// to find their tail's view model.
    /// </summary>
    private Dictionary < NodeProposal, NodeProposalViewModel >       index                 = new Dictionary < NodeProposal, NodeProposalViewModel > ();
    private ObservableCollection < NodeProposalViewModel >           items                 = new ObservableCollection < NodeProposalViewModel > ();
    private ObservableCollection < NodeProposalViewModel >           transmittedLightItems = new ObservableCollection < NodeProposalViewModel > ();
    private ObservableCollection < NodeProposalViewModel >           reflectedLightItems   = new ObservableCollection < NodeProposalViewModel > ();
    private ObservableCollection < NodeProposalViewModel >           observationItems      = new ObservableCollection < NodeProposalViewModel > ();
    /// <summary>
    /// Holds the view models of the root proposals; a proposal that is root for more than one light
    /// type is added here once per match.
    /// </summary>
    private ObservableCollection < NodeProposalViewModel >           roots                 = new ObservableCollection < NodeProposalViewModel > ();
    private ObservableCollection < NodeProposalViewModel >           transmittedLightRoots = new ObservableCollection < NodeProposalViewModel > ();
    private ObservableCollection < NodeProposalViewModel >           reflectedLightRoots   = new ObservableCollection < NodeProposalViewModel > ();
    private ObservableCollection < NodeProposalViewModel >           observationRoots      = new ObservableCollection < NodeProposalViewModel > ();

    private NodeProposalCollection nodeProposals;

    #region Constructors

    public NodeProposalCollectionViewModel()
    {
    }
    #endregion Constructors

    #region Properties

    public Dictionary < NodeProposal, NodeProposalViewModel > Index
    {
      get {  return index;  }
    }

    public ObservableCollection < NodeProposalViewModel > Items
    {
      get {  return items; }
    }

    public ObservableCollection < NodeProposalViewModel > TransmittedLightItems
    {
      get {  return transmittedLightItems; }
    }

    public ObservableCollection < NodeProposalViewModel > ReflectedLightItems
    {
      get {  return reflectedLightItems; }
    }

    public ObservableCollection < NodeProposalViewModel > ObservationItems
    {
      get {  return observationItems; }
    }

    public ObservableCollection < NodeProposalViewModel > Roots
    {
      get {  return roots; }
    }

    public ObservableCollection < NodeProposalViewModel > TransmittedLightRoots
    {
      get {  return transmittedLightRoots; }
    }

    public ObservableCollection < NodeProposalViewModel > ReflectedLightRoots
    {
      get {  return reflectedLightRoots; }
    }

    public ObservableCollection < NodeProposalViewModel > ObservationRoots
    {
      get {  return observationRoots; }
    }
    #endregion Properties

    #region Methods

    /// <summary>
    /// Empties the index and all eight lists in place rather than replacing them, so bindings to
    /// the properties keep the same collection objects.
    /// </summary>
    public void Clear()
    {
      index.Clear();
      items.Clear();
      transmittedLightItems.Clear();
      reflectedLightItems.Clear();
      observationItems.Clear();
      roots.Clear();
      transmittedLightRoots.Clear();
      reflectedLightRoots.Clear();
      observationRoots.Clear();
    }

    public void SetData(
      NodeProposalCollection nodeProposals)
    {
      // Clearing happens before the null check, so passing null leaves every list and the index
      // empty.
      this.Clear();
      this.nodeProposals = nodeProposals;

      if (nodeProposals == null)
      {
        return;
      }

      foreach (NodeProposal nodeProposal in nodeProposals.Items)
      {
        NodeProposalViewModel viewModel = new NodeProposalViewModel();
        viewModel.SetData(
            nodeProposal,
            this);

        // The index entry must exist before later proposals are handled, because a successor's
        // SetData looks its tail up here; a proposal is indexed only after its own SetData, so it
        // never finds itself.
        index[nodeProposal] = viewModel;
        this.Items.Add(viewModel);

        if (nodeProposals.TransmittedLightItems.Contains(nodeProposal))
        {
          this.transmittedLightItems.Add(viewModel);
        }

        if (nodeProposals.ReflectedLightItems.Contains(nodeProposal))
        {
          this.reflectedLightItems.Add(viewModel);
        }

        if (nodeProposals.ObservationItems.Contains(nodeProposal))
        {
          this.observationItems.Add(viewModel);
        }

        // The three root checks are independent, not else-if: a proposal that is both
        // TransmittedLightRoot and ObservationRoot lands in Roots twice, and once in each of the
        // two typed root lists.
        if (nodeProposals.TransmittedLightRoot == nodeProposal)
        {
          this.roots.Add(viewModel);
          this.transmittedLightRoots.Add(viewModel);
        }

        if (nodeProposals.ReflectedLightRoot == nodeProposal)
        {
          this.roots.Add(viewModel);
          this.reflectedLightRoots.Add(viewModel);
        }

        if (nodeProposals.ObservationRoot == nodeProposal)
        {
          this.roots.Add(viewModel);
          this.observationRoots.Add(viewModel);
        }
      }
    }
    #endregion Methods

    #region Protected Methods

    protected override void InitializeCore(SmartSetupEngine engine)
    {
      // Only the engine run is timed; building the view models afterwards is outside the
      // measurement. The Time change notice makes bindings re-read the elapsed value after the
      // stopwatch stops.
      this.Stopwatch.Start();
      engine.InitializeEngine(SmartSetupEngineState.NodeProposalsMade);
      this.Stopwatch.Stop();
      this.OnPropertyChanged("Time");

      this.SetData(engine.NodeProposals);
    }
  #endregion Protected Methods
}
}
