/*
 * Carries the context passed to every action and transition condition of a state machine: the
 * triggering and last event, the tray and slide position being worked on, a free payload and
 * parent, the event a parent machine waits for, and wizard request details. State.Start reads
 * CurrentEvent from it to trigger child machines, so one instance flows through the entry, do and
 * exit actions of nested machines. The constructors differ only in which fields they fill, and
 * Clone gives a separate copy when a machine needs its own data.
 */
using System;
namespace Zenlelio.Micro.Acquisition
{
  public class FsmData
  {
    #region Data

    private string name;
    private FsmEvent currentEvent;
    private FsmEvent lastEvent;
    private object data;
    private int trayPos;
    private int slidePos;
    private object parent;
    private FsmEvent parentExpectedFinishedTrigger; // Event the Parent(FSM) is looking for to proceed to next FSM!
    private bool wizardRequest;
    private string resultFile4Wizard;
    private string requestType;
    #endregion //Data

    #region Constructors
    /// <summary>
    /// Constructor.
    /// </summary>
    public FsmData()
    {
      // The name stays null and both positions stay 0; only events and wizard fields get explicit
      // defaults.
      this.currentEvent = FsmEvent.NoEvent;
      this.lastEvent = FsmEvent.NoEvent;
      this.parentExpectedFinishedTrigger = FsmEvent.NoEvent;
      this.parent = null;
      this.wizardRequest = false;
      this.resultFile4Wizard = String.Empty;
      this.requestType = String.Empty;
    }

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="name">Name of this FiniteStateMachine</param>
    public FsmData(string name)
    {
      // The parent stays null and the positions stay 0.
      this.name = name;
      this.currentEvent = FsmEvent.NoEvent;
      this.lastEvent = FsmEvent.NoEvent;
      this.parentExpectedFinishedTrigger = FsmEvent.NoEvent;
      this.wizardRequest = false;
      this.resultFile4Wizard = String.Empty;
      this.requestType = String.Empty;
    }

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="name">Name of this FiniteStateMachine</param>
    /// <param name="traypos">Tray position of slide in magazine.</param>
    /// <param name="slidepos">Slide physical position on the tray.</param>
    /// <param name="fromParentExpectedEvent">Event the parent(FSM) is looking for before proceeding to next, (Standard = "eventFinished").</param>
    public FsmData(string name, int traypos, int slidepos, string fromParentExpectedEvent = "eventFinished")
    {
      this.name = name;
      this.currentEvent = FsmEvent.NoEvent;
      this.lastEvent = FsmEvent.NoEvent;
      this.TrayPos = traypos;
      this.SlidePos = slidepos;
      // The expected event is looked up by name in Events.FsmEvents, so the name must be one
      // registered there; the default is "eventFinished".
      this.parentExpectedFinishedTrigger = Events.FsmEvents[fromParentExpectedEvent];
      this.wizardRequest = false;
      this.resultFile4Wizard = String.Empty;
      this.requestType = String.Empty;
    }

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="name">Name of this FiniteStateMachine</param>
    /// <param name="traypos">Tray position of slide in magazine.</param>
    /// <param name="slidepos">Slide physical position on the tray.</param>
    /// <param name="fromParentExpectedEvent">Event the parent(FSM) is looking for before proceeding to next, (Standard = "eventFinished").</param>
    /// <param name="copyWizardRequestDatafrom">copy wizard data from this data.</param>
    public FsmData(string name, int traypos, int slidepos, FsmData copyWizardRequestDatafrom, string fromParentExpectedEvent = "eventFinished")
    {
      this.name = name;
      this.currentEvent = FsmEvent.NoEvent;
      this.lastEvent = FsmEvent.NoEvent;
      this.TrayPos = traypos;
      this.SlidePos = slidepos;
      this.parentExpectedFinishedTrigger = Events.FsmEvents[fromParentExpectedEvent];
      // Only the three wizard fields are taken from the other data; copyWizardRequestDatafrom must
      // not be null.
      this.wizardRequest = copyWizardRequestDatafrom.WizardRequest;
      this.resultFile4Wizard = copyWizardRequestDatafrom.ResultFile4Wizard;
      this.requestType = copyWizardRequestDatafrom.RequestType;
    }

    #endregion //Constructors

    #region Methods
    /// <summary>
    /// Creates a new object that is a copy of the current instance.
    /// </summary>
    /// <returns> A new object that is a copy of this instance.</returns>
    public FsmData Clone()
    {
      // A field-by-field copy: data, parent and the event objects are shared by reference, and
      // because events compare by reference the copy triggers the same transitions as the
      // original.
      FsmData retval = new FsmData()
                       {
                         name = this.name, 
                         currentEvent = this.currentEvent, 
                         lastEvent = this.lastEvent, 
                         data = this.data, 
                         trayPos = this.trayPos, 
                         slidePos = this.slidePos, 
                         parent = this.parent,
                         parentExpectedFinishedTrigger = this.parentExpectedFinishedTrigger,
                         wizardRequest = this.wizardRequest,
                         resultFile4Wizard = this.resultFile4Wizard,
                         requestType = this.requestType
                       };
      return retval;
    }
    #endregion //Methods

    #region Properties

    /// <summary>
    /// Name of object
    /// </summary>
    public string Name
    {
      get { return name; }
      set { name = value; }
    }

    /// <summary>
    /// Current event which has triggered the FSM.
    /// </summary>
    public FsmEvent CurrentEvent
    {
      get { return currentEvent; }
      // State.Start triggers child machines with this event right after starting them, so it must
      // be set before a state with children is entered.
      set { currentEvent = value; }
    }

    /// <summary>
    /// Last traced event.
    /// </summary>
    public FsmEvent LastEvent
    {
      get { return lastEvent; }
      set { lastEvent = value; }
    }

    /// <summary>
    /// Associated data of this state
    /// </summary>
    public object Data
    {
      get { return data; }
      set { data = value; }
    }

    /// <summary>
    /// Parent which holds this object.
    /// </summary>
    public object Parent 
    {
      get { return parent; }
      set { parent = value; }
    }

    /// <summary>
    /// Tray in which this slide is mounted
    /// </summary>
    public int TrayPos
    {
      get { return trayPos; }
      set { trayPos = value; }
    }

    /// <summary>
    /// physical position in tray
    /// </summary>
    public int SlidePos
    {
      get { return slidePos; }
      set { slidePos = value; }
    }

    /// <summary>
    /// Event which is expected by the parent (FSM) to finish the FSM
    /// </summary>
    public FsmEvent ParentExpectedFinishedTrigger
    {
      get { return parentExpectedFinishedTrigger; }
      // Starts as NoEvent when the constructor gets no event name.
      set { parentExpectedFinishedTrigger = value; }
    }

    /// <summary>
    /// Should a wizard form be called?
    /// </summary>
    public Boolean WizardRequest
    {
      get { return wizardRequest; }
      set { wizardRequest = value; }
    }

    /// <summary>
    /// Results of wizard.
    /// </summary>
    public string ResultFile4Wizard
    {
      get { return resultFile4Wizard; }
      set { resultFile4Wizard = value; }
    }

    /// <summary>
    /// Machine call reason.
    /// </summary>
    public string RequestType
    {
      get { return requestType; }
      set { requestType = value; }
    }
    #endregion //Proprties
  } // FsmData
} // Zenlelio.Micro.Acquisition
