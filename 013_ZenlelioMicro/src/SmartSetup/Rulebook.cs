/*
 * Holds one rule collection for each proposal level (general, device, node, path, channel, track
 * and experiment) and moves them between memory and an XML file. LoadRules empties all collections
 * and then reads the file, while SaveRules writes each collection under its own element. Both
 * default to a versioned file in the local application data folder. Each ApplyRules overload runs
 * one level's rules in order against a proposal, logs any rule that throws and goes on with the
 * next. The collection objects are created once with the instance, and afterwards only their Rules
 * lists change.
 */
using System;
using Zenlelio.Micro.Diagnostics;

using Zenlelio.Micro.Document;

namespace Zenlelio.Micro.SmartSetup
{
  public class Rulebook : DocumentBase, IXPersistable
  {
    #region /// Rulebook-file type attributes ............................

    public const string Extension = ".czss";
    public const string DocType = "Rulebook";
    public const string PersistenceElement = "Rulebook";

    #endregion

    /// <summary>
    /// One static logger serves every instance and records the warnings from failing rules.
    /// </summary>
    private static ILog2 log = Log4NetWrapper.GetLogger(typeof(Rulebook));


    #region /// Properties & Fields .......................................

    /// <summary>
    /// Each collection is made with the instance and has only a getter, so callers edit its Rules
    /// list in place rather than replacing it.
    /// </summary>
    private GeneralProposalRules generalRules = new GeneralProposalRules();

    // Getter for Rules-Object
    public GeneralProposalRules GeneralRules
    {
      get { return generalRules; }
    }

    private DeviceProposalRules deviceRules = new DeviceProposalRules();

    // Getter for Rules-Object
    public DeviceProposalRules DeviceRules
    {
      get { return deviceRules; }
    }

    private NodeProposalRules nodeRules = new NodeProposalRules();

    // Getter for Rules-Object
    public NodeProposalRules NodeRules
    {
      get { return nodeRules; }
    }

    private PathProposalRules pathRules = new PathProposalRules();

    // Getter for Rules-Object
    public PathProposalRules PathRules
    {
      get { return pathRules; }
    }

    private ChannelProposalRules channelRules = new ChannelProposalRules();

    // Getter for Rules-Object
    public ChannelProposalRules ChannelRules
    {
      get { return channelRules; }
    }

    private TrackProposalRules trackRules = new TrackProposalRules();

    // Getter for Rules-Object
    public TrackProposalRules TrackRules
    {
      get { return trackRules; }
    }

    private ExperimentProposalRules experimentRules = new ExperimentProposalRules();

    // Getter for Rules-Object
    public ExperimentProposalRules ExperimentRules
    {
      get { return experimentRules; }
    }

    #endregion


    #region /// Constructors .............................................

    /// <summary>
    /// The document type string is handed to the base class, and the collections are already built
    /// by the field initializers.
    /// </summary>
    public Rulebook() : base(DocType)
    {
    }

    #endregion


    #region /// IXPersistable implementation .............................

    /// <summary>
    /// Reads each level from a child element whose name matches the one SaveToXml writes. A missing
    /// element is skipped and leaves that collection as it was, so renaming an element on only one
    /// side drops that level on load.
    /// </summary>
    public void LoadFromXml(IXStorage st)
    {
      IXStorage general = st.GetElement("GeneralRules");
      if (general != null)
        this.generalRules.LoadFromXml(general);

      IXStorage device = st.GetElement("DeviceRules");
      if (device != null)
        this.deviceRules.LoadFromXml(device);

      IXStorage node = st.GetElement("NodeRules");
      if (node != null)
        this.nodeRules.LoadFromXml(node);

      IXStorage path = st.GetElement("PathRules");
      if (path != null)
        this.pathRules.LoadFromXml(path);

      IXStorage channel = st.GetElement("ChannelRules");
      if (channel != null)
        this.channelRules.LoadFromXml(channel);

      IXStorage track = st.GetElement("TrackRules");
      if (track != null)
        this.trackRules.LoadFromXml(track);

      IXStorage experiment = st.GetElement("ExperimentRules");
      if (experiment != null)
        this.experimentRules.LoadFromXml(experiment);
    }

    public void SaveToXml(IXStorage st)
    {
      // The element names here must stay equal to those read in LoadFromXml, and "TrackRules" also
      // equals TrackProposalRules.PersistenceElement.
      st.SaveAddElementData("GeneralRules", this.generalRules);
      st.SaveAddElementData("DeviceRules", this.deviceRules);
      st.SaveAddElementData("NodeRules", this.nodeRules);
      st.SaveAddElementData("PathRules", this.pathRules);
      st.SaveAddElementData("ChannelRules", this.channelRules);
      st.SaveAddElementData("TrackRules", this.trackRules);
      st.SaveAddElementData("ExperimentRules", this.experimentRules);
    }

    #endregion


    #region /// Persistence .............................................

    // common file name for Rulebook persistence
    private const string PersistenceFileName = "SmartSetupRules";
    private const string PersistenceFileExtension = "xml";
    /// <summary>
    /// The version is part of the file name, so changing it makes the code read and write a
    /// different file instead of the old one.
    /// </summary>
    private const string PersistenceFileVersion = "1.1_SP2";

    public static string GetPersistenceFilePath()
    {
      string downloadFolder = ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.LocalAppData);
      // With these constants the name is always "SmartSetupRules_1.1_SP2.xml", placed in the local
      // application data folder.
      string fileName = string.Format("{0}_{1}.{2}", PersistenceFileName, PersistenceFileVersion, PersistenceFileExtension);

      string filePath = System.IO.Path.Combine(downloadFolder, fileName);

      return filePath;
    }

    public void Clear()
    {
      this.experimentRules.Rules.Clear();
      this.trackRules.Rules.Clear();
      this.channelRules.Rules.Clear();
      this.pathRules.Rules.Clear();
      this.nodeRules.Rules.Clear();
      this.deviceRules.Rules.Clear();
      this.generalRules.Rules.Clear();
    }

    /// <summary>
    /// Adds each level's default rules to its existing list without clearing it first. For track
    /// rules, a second call without Clear adds a second set of the four defaults.
    /// </summary>
    public void CreateRules()
    {
      this.generalRules.CreateRules();
      this.deviceRules.CreateRules();
      this.nodeRules.CreateRules();
      this.pathRules.CreateRules();
      this.channelRules.CreateRules();
      this.trackRules.CreateRules();
      this.experimentRules.CreateRules();
    }

    public void LoadRules()
    {
      string fileName = Rulebook.GetPersistenceFilePath();
      LoadRules(fileName);
    }

    public void LoadRules(string fileName)
    {
      // Emptying every collection first means that a level whose element is absent from the file
      // ends up empty instead of keeping earlier rules, since LoadFromXml skips absent elements.
      Clear();

      this.LoadFromXmlFile<Rulebook>(fileName);
    }

    public void SaveRules()
    {
      string fileName = Rulebook.GetPersistenceFilePath();
      SaveRules(fileName);
    }

    public void SaveRules(string fileName)
    {
      // The root element name "Rulebook" is the same string as the PersistenceElement constant.
      this.SaveToXmlFile("Rulebook", fileName);
    }

    #endregion


    #region /// Rule application .........................................

    /// <summary>
    /// Rules run in list order on the same proposal, so each rule sees what earlier rules changed,
    /// and contextSensitive is passed unchanged to every rule. An exception from one rule is logged
    /// with the rule name and does not stop the rest. Whatever that rule changed before throwing
    /// stays on the proposal. The other overloads follow this pattern for their own level.
    /// </summary>
    public void ApplyRules(GeneralProposal proposal, bool contextSensitive)
    {
      foreach (Rule<GeneralProposal> rule in this.generalRules.Rules)
      {
        try
        {
          rule.Execute(proposal, contextSensitive);
        }
        catch (Exception e)
        {
          log.WarnFormat("Exception in general rule [{0}]: {1}", rule.Name, e);
          continue;
        }
      }
    }

    public void ApplyRules(DeviceProposal proposal, bool contextSensitive)
    {
      foreach (Rule<DeviceProposal> rule in this.deviceRules.Rules)
      {
        try
        {
          rule.Execute(proposal, contextSensitive);
        }
        catch(Exception e)
        {
          log.WarnFormat("Exception in device rule [{0}]: {1}", rule.Name, e);
          continue;
        }
      }
    }

    public void ApplyRules(NodeProposal proposal, bool contextSensitive)
    {
      foreach (Rule<NodeProposal> rule in this.nodeRules.Rules)
      {
        try
        {
          rule.Execute(proposal, contextSensitive);
        }
        catch (Exception e)
        {
          log.WarnFormat("Exception in node rule [{0}]: {1}", rule.Name, e);
          continue;
        }
      }
    }

    public void ApplyRules(PathProposal proposal, bool contextSensitive)
    {
      foreach (Rule<PathProposal> rule in this.pathRules.Rules)
      {
        try
        {
          rule.Execute(proposal, contextSensitive);
        }
        catch (Exception e)
        {
          log.WarnFormat("Exception in path rule [{0}]: {1}", rule.Name, e);
          continue;
        }
      }
    }

    public void ApplyRules(ChannelProposal proposal, bool contextSensitive)
    {
      foreach (Rule<ChannelProposal> rule in this.channelRules.Rules)
      {
        try
        {
          rule.Execute(proposal, contextSensitive);
        }
        catch (Exception e)
        {
          log.WarnFormat("Exception in channel rule [{0}]: {1}", rule.Name, e);
          continue;
        }
      }
    }

    public void ApplyRules(TrackProposal proposal, bool contextSensitive)
    {
      foreach (Rule<TrackProposal> rule in this.trackRules.Rules)
      {
        try
        {
          rule.Execute(proposal, contextSensitive);
        }
        catch (Exception e)
        {
          log.WarnFormat("Exception in track rule [{0}]: {1}", rule.Name, e);
          continue;
        }
      }
    }

    public void ApplyRules(ExperimentProposal proposal, bool contextSensitive)
    {
      foreach (Rule<ExperimentProposal> rule in this.experimentRules.Rules)
      {
        try
        {
          rule.Execute(proposal, contextSensitive);
        }
        catch (Exception e)
        {
          log.WarnFormat("Exception in experiment rule [{0}]: {1}", rule.Name, e);
          continue;
        }
      }
    }

    #endregion


    #region /// DocumentBase implementation .....................................

    /// <summary>
    /// The document base's open and save paths are refused, so this document is read and written
    /// only through LoadRules and SaveRules.
    /// </summary>
    protected override void OpenCore(string fileName, bool readOnly, bool loadOnDemand)
    {
      throw new NotSupportedException();
    }

    protected override void SaveCore(string fileName, bool saveCopy)
    {
      throw new NotSupportedException();
    }

    #endregion
  }
}
