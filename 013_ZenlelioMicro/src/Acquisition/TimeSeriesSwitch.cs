/*
 * Holds one named switch for a time series: display text, an optional color and exactly one
 * selected action taken from a fixed set of eight action objects that the switch creates for
 * itself. The eight actions sit in a read-only collection built once. Every one of them reports
 * its property changes back through this switch as prefixed notifications, whether it is selected
 * or not. Loading from XML reads a child element name, fills the matching entry of that collection
 * and selects it. Saving writes the selected action under the same name, so the two stay in step.
 */
namespace Zenlelio.Micro.Acquisition
{
  using System;
  using System.Collections.ObjectModel;
  using System.Windows.Media;
  using Zenlelio.Micro.Utilities;

  /// <summary>
  /// Represents all configuration data of a time series switch consisting of a name, a shortcut, a description and the switch actions itself. Used for ComboBoxes and serialization.
  /// </summary>
  public sealed class TimeSeriesSwitch : BindableObject, IXPersistable, ICloneable
  {
    private string name;
    private string description;
    private string shortcut;
    private bool useColor;
    /// <summary>
    /// Selected action. The constructor points it at the None entry of allActions, so it is null
    /// only if null is assigned through SwitchAction; the getter then falls back to the first
    /// entry.
    /// </summary>
    private TimeSeriesSwitchAction switchAction;
    /// <summary>
    /// The fixed list of eight actions built by InitializeReadOnlyCollection; each entry is
    /// subscribed to Action_PropertyChanged, so edits to any entry are forwarded as notifications
    /// of this switch.
    /// </summary>
    private ReadOnlyObservableCollection<TimeSeriesSwitchAction> allActions;

    /// <summary>
    /// Initializes a new instance of the <see cref="TimeSeriesSwitch"/> class with a default name.
    /// </summary>
    public TimeSeriesSwitch()
        : this("Name")
    {
        
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="TimeSeriesSwitch"/> class.
    /// </summary>
    /// <param name="name">The name of time series switch.</param>
    public TimeSeriesSwitch(string name)
    {
      // Name is set before the action list exists; its setter only raises a notification, so it
      // does not need the list.
      this.Name = name;

      // The list must be built before the next line indexes it.
      this.InitializeReadOnlyCollection();

      // The switch starts on entry 0, the None action; assigning the field rather than the
      // property means construction raises no SwitchAction notification.
      this.switchAction = this.allActions[0];
    }

    /// <summary>
    /// Gets or sets the name of a time series switch.
    /// </summary>
    /// <value>The unique name.</value>
    public string Name
    {
      get
      {
        return this.name;
      }

      set
      {
        this.name = value;
        // Notifies on every assignment, even when the value is unchanged; the other setters of
        // this class behave the same way.
        this.OnRoutedPropertyChanged("Name", this);
      }
    }

    /// <summary>
    /// Gets or sets the description of time series switch.
    /// </summary>
    /// <value>The description.</value>
    public string Description
    {
      get
      {
        return this.description;
      }

      set
      {
        this.description = value;
        this.OnRoutedPropertyChanged("Description", this);
      }
    }

    /// <summary>
    /// Gets or sets the shortcut of a time series switch. For use in acquisition control 2.0.
    /// </summary>
    /// <value>The shortcut displayed as text in ComboBoxes et cetera.</value>
    public string Shortcut
    {
      get
      {
        return this.shortcut;
      }
      set
      {
        this.shortcut = value;
        this.OnRoutedPropertyChanged("Shortcut", this);
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether time series switch has color or not.
    /// </summary>
    /// <value>If true time series switch has color and vice versa.</value>
    public bool UseColor
    {
      get
      {
        return this.useColor;
      }

      set
      {
        this.useColor = value;
        this.OnRoutedPropertyChanged("UseColor", this);
      }
    }

    /// <summary>
    /// Gets or sets the color of the switch. Used in the acquisition control or colored displays.
    /// </summary>
    /// <value>The color.</value>
    public Color Color
    {
      get
      {
        return this.color;
      }

      set
      {
        // The backing field below starts as LawnGreen, and field initializers run before any
        // constructor body, so every new switch has that color until it is changed or loaded.
        this.color = value;
        this.OnRoutedPropertyChanged("Color", this);
      }
    }

    /// <summary>
    /// The color of the switch.
    /// </summary>
    private Color color = Colors.LawnGreen;

    /// <summary>
    /// Gets or sets the switch action.
    /// </summary>
    /// <value>The action.</value>
    public TimeSeriesSwitchAction SwitchAction
    {
      get
      {
        // Falls back to the None entry at index 0 when null was assigned, so callers such as Clone
        // never get null here; the fallback sets the field without a notification.
        if (this.switchAction == null)
        {
          this.switchAction = AllActions[0];
        }

        return this.switchAction;
      }

      set
      {
        // Accepts any instance, including one that is not an entry of AllActions; such an instance
        // is not subscribed to Action_PropertyChanged.
        this.switchAction = value;
        this.OnRoutedPropertyChanged("SwitchAction", this);
      }
    }

    /// <summary>
    /// Gets the collection of all available time series switch actions. NOTE: Do not add new actions!
    /// </summary>
    /// <value>The collection.</value>
    public ReadOnlyObservableCollection<TimeSeriesSwitchAction> AllActions
    {
      get
      {
        // Taken only if the field is still null; the constructor normally builds the list first.
        if (this.allActions == null)
        {
          this.InitializeReadOnlyCollection();
        }

        return this.allActions;
      }
    }

    #region Public methods

    /// <summary>
    /// Clones this instance.
    /// </summary>
    /// <returns></returns>
    public object Clone()
    {
      // The copy starts from the default constructor, and then the initializer overwrites each
      // setting, raising a notification on the new object each time. The color is rebuilt from its
      // A, R, G and B channels, giving the same value. The copy's list is replaced by clones of
      // this switch's entries, subscribed to the copy, and the clone at the index of the current
      // action is selected.
      TimeSeriesSwitch copy = new TimeSeriesSwitch
      {
        Name = this.name,
        Description = this.description,
        Shortcut = this.shortcut,
        UseColor = this.useColor,
        Color = Color.FromArgb(this.color.A, this.color.R, this.color.G, this.color.B)
      };

      ObservableCollection<TimeSeriesSwitchAction> actionsTemp = new ObservableCollection<TimeSeriesSwitchAction>();
      foreach (TimeSeriesSwitchAction entry in this.AllActions)
      {
        TimeSeriesSwitchAction entryCopy = entry.Clone() as TimeSeriesSwitchAction;
        entryCopy.PropertyChanged += copy.Action_PropertyChanged;
        actionsTemp.Add(entryCopy);
      }

      copy.allActions = new ReadOnlyObservableCollection<TimeSeriesSwitchAction>(actionsTemp);

      int index = this.AllActions.IndexOf(this.SwitchAction);
      copy.SwitchAction = index >= 0 ? copy.allActions[index] : this.SwitchAction.Clone() as TimeSeriesSwitchAction;

      return copy;
    }

    #endregion

    #region IXPersistable Members

    /// <summary>
    /// Loads from XML.
    /// </summary>
    /// <param name="st">The element.</param>
    void IXPersistable.LoadFromXml(IXStorage st)
    {
      // Missing attributes become empty strings and replace whatever the switch held before.
      this.Name = st.GetAttributeValue("Name", string.Empty);
      this.Description = st.GetAttributeValue("Description", string.Empty);
      this.Shortcut = st.GetAttributeValue("Shortcut", string.Empty);
      // Colors.White is passed both as the text used when the element is missing and as the
      // converter's fallback, so a loaded switch does not keep the LawnGreen default.
      this.Color = PropertyConverter.GetColorFromInvariantString(st.GetElementValue("Color", Colors.White.ToString()), Colors.White);
      // UseColor defaults to false when the element is absent.
      this.UseColor = st.GetElementValue("UseColor", false);

      // Without a SwitchAction element, or with one that has no children, the current action is
      // left unchanged.
      IXStorage action = st.GetElement("SwitchAction");

      if (action != null && action.HasElements)
      {
        IXStorage[] elements = action.GetElements();

        // Each recognised child name selects the matching entry of AllActions, loads its data into
        // that entry and makes it the selection. If several children are present, the last
        // recognised one wins, and unknown names are skipped. Example: a single child named
        // Trigger fills the TimeSeriesTriggerAction entry at index 3 and selects it.
        for (int i = 0; i < elements.Length; i++)
        {
          string name = elements[i].Name;

          #region None
          if (name == "None")
          {
            // Reusing the entry from the list, here and in the branches below, keeps the loaded
            // action subscribed to Action_PropertyChanged.
            TimeSeriesNoneAction noneAction = this.GetActionFromReadOnlyCollection<TimeSeriesNoneAction>() as TimeSeriesNoneAction;

            // The list built by this class holds one entry of each of the eight types, so the
            // lookup finds one for every name handled here.
            if (noneAction != null)
            {
              elements[i].LoadElementData(noneAction);

              this.SwitchAction = noneAction;
            }
          }
          #endregion

          #region Set interval
          else if (name == "SetInterval")
          {
            TimeSeriesSetIntervalAction setIntervalAction = this.GetActionFromReadOnlyCollection<TimeSeriesSetIntervalAction>() as TimeSeriesSetIntervalAction;

            if (setIntervalAction != null)
            {
              elements[i].LoadElementData(setIntervalAction);

              this.SwitchAction = setIntervalAction;
            }
          }
          #endregion

          #region As fast as possible
          else if (name == "AsFastAsPossible")
          {
            TimeSeriesAsFastAsPossibleAction asFastAsPossibleAction = 
              this.GetActionFromReadOnlyCollection<TimeSeriesAsFastAsPossibleAction>() as TimeSeriesAsFastAsPossibleAction;

            if (asFastAsPossibleAction != null)
            {
              elements[i].LoadElementData(asFastAsPossibleAction);

              this.SwitchAction = asFastAsPossibleAction;
            }
          }
          #endregion

          #region Trigger
          else if (name == "Trigger")
          {
            TimeSeriesTriggerAction triggerAction = this.GetActionFromReadOnlyCollection<TimeSeriesTriggerAction>() as TimeSeriesTriggerAction;

            if (triggerAction != null)
            {
              elements[i].LoadElementData(triggerAction);

              this.SwitchAction = triggerAction;
            }
          }
          #endregion

          #region Hardware setting
          else if (name == "HardwareSetting")
          {
            TimeSeriesHardwareSettingAction hardwareSettingAction = 
              this.GetActionFromReadOnlyCollection<TimeSeriesHardwareSettingAction>() as TimeSeriesHardwareSettingAction;

            if (hardwareSettingAction != null)
            {
              elements[i].LoadElementData(hardwareSettingAction);

              this.SwitchAction = hardwareSettingAction;
            }
          }
          #endregion

          #region Jump To Previous Block
          else if (name == "JumpToPreviousBlock")
          {
            TimeSeriesJumpToPreviousBlockAction jumpToPreviousBlockAction = 
              this.GetActionFromReadOnlyCollection<TimeSeriesJumpToPreviousBlockAction>() as TimeSeriesJumpToPreviousBlockAction;

            if (jumpToPreviousBlockAction != null)
            {
              elements[i].LoadElementData(jumpToPreviousBlockAction);

              this.SwitchAction = jumpToPreviousBlockAction;
            }
          }
          #endregion

          #region Jump To Next Block
          else if (name == "JumpToNextBlock")
          {
            TimeSeriesJumpToNextBlockAction jumpToNextBlockAction = this.GetActionFromReadOnlyCollection<TimeSeriesJumpToNextBlockAction>() as TimeSeriesJumpToNextBlockAction;

            if (jumpToNextBlockAction != null)
            {
              elements[i].LoadElementData(jumpToNextBlockAction);

              this.SwitchAction = jumpToNextBlockAction;
            }
          }
          #endregion

          #region Jump To Specific Block
          else if (name == "JumpToSpecificBlock")
          {
            TimeSeriesJumpToSpecificBlockAction jumpToSpecificBlockAction = 
              this.GetActionFromReadOnlyCollection<TimeSeriesJumpToSpecificBlockAction>() as TimeSeriesJumpToSpecificBlockAction;

            if (jumpToSpecificBlockAction != null)
            {
              elements[i].LoadElementData(jumpToSpecificBlockAction);

              this.SwitchAction = jumpToSpecificBlockAction;
            }
          }
          #endregion
        }

        // If no action ends up selected, the first entry, the None action, is chosen.
        if (this.switchAction == null && this.AllActions.Count > 0)
        {
          this.SwitchAction = this.allActions[0];
        }
      }
    }

    /// <summary>
    /// Saves to XML.
    /// </summary>
    /// <param name="st">The element.</param>
    void IXPersistable.SaveToXml(IXStorage st)
    {
      // Attribute and element names match those LoadFromXml reads, so a saved switch loads back
      // with the same values.
      st.SetAttributeValue("Name", this.name);
      st.SetAttributeValue("Description", this.description);
      st.SetAttributeValue("Shortcut", this.shortcut);

      st.SetElementValue("UseColor", this.useColor);
      st.SetElementValue("Color", PropertyConverter.GetInvariantStringFromColor(this.color));

      // Reads the field, not the property, so a null selection writes no SwitchAction element at
      // all, and loading that XML keeps whichever action the target switch already has.
      if (this.switchAction != null)
      {
        IXStorage action = st.AddElement("SwitchAction");

        string actionType = string.Empty;

        // Each type maps to the child name LoadFromXml looks for; since is also matches derived
        // types, the first matching branch in this order decides the name.
        if (this.switchAction is TimeSeriesNoneAction)
        {
          actionType = "None";
        }
        else if (this.switchAction is TimeSeriesSetIntervalAction)
        {
          actionType = "SetInterval";
        }
        else if (this.switchAction is TimeSeriesAsFastAsPossibleAction)
        {
          actionType = "AsFastAsPossible";
        }
        else if (this.switchAction is TimeSeriesTriggerAction)
        {
          actionType = "Trigger";
        }
        else if (this.switchAction is TimeSeriesHardwareSettingAction)
        {
          actionType = "HardwareSetting";
        }
        else if (this.switchAction is TimeSeriesJumpToPreviousBlockAction)
        {
          actionType = "JumpToPreviousBlock";
        }
        else if (this.switchAction is TimeSeriesJumpToNextBlockAction)
        {
          actionType = "JumpToNextBlock";
        }
        else if (this.switchAction is TimeSeriesJumpToSpecificBlockAction)
        {
          actionType = "JumpToSpecificBlock";
        }

        // An action of none of the eight types leaves an empty SwitchAction element, which
        // LoadFromXml skips because it has no child elements.
        if (!string.IsNullOrEmpty(actionType))
        {
          action.SaveAddElementData(actionType, this.switchAction);
        }
      }
    }

    #endregion

    #region Private methods

    /// <summary>
    /// Initializes the read only collection.
    /// </summary>
    private void InitializeReadOnlyCollection()
    {
      // Returns at once if the list exists, so a second call neither rebuilds the actions nor
      // subscribes to them twice.
      if (this.allActions != null)
      {
        return;
      }

      ObservableCollection<TimeSeriesSwitchAction> allActionsTemp = new ObservableCollection<TimeSeriesSwitchAction>();

      // The order here fixes the indexes other code relies on: index 0, the None action, is the
      // default selection in the constructor, the SwitchAction getter and LoadFromXml.
      TimeSeriesNoneAction action = new TimeSeriesNoneAction();
      action.PropertyChanged += this.Action_PropertyChanged;
      allActionsTemp.Add(action);

      TimeSeriesSetIntervalAction setIntervalAction = new TimeSeriesSetIntervalAction();
      setIntervalAction.PropertyChanged += this.Action_PropertyChanged;
      allActionsTemp.Add(setIntervalAction);

      TimeSeriesAsFastAsPossibleAction asFastAsPossibleAction = new TimeSeriesAsFastAsPossibleAction();
      asFastAsPossibleAction.PropertyChanged += this.Action_PropertyChanged;
      allActionsTemp.Add(asFastAsPossibleAction);

      TimeSeriesTriggerAction triggerAction = new TimeSeriesTriggerAction();
      triggerAction.PropertyChanged += this.Action_PropertyChanged;
      allActionsTemp.Add(triggerAction);

      TimeSeriesHardwareSettingAction hardwareSettingAction = new TimeSeriesHardwareSettingAction();
      hardwareSettingAction.PropertyChanged += this.Action_PropertyChanged;
      allActionsTemp.Add(hardwareSettingAction);

      TimeSeriesJumpToPreviousBlockAction jumpToPreviousBlockAction = new TimeSeriesJumpToPreviousBlockAction();
      jumpToPreviousBlockAction.PropertyChanged += this.Action_PropertyChanged;
      allActionsTemp.Add(jumpToPreviousBlockAction);

      TimeSeriesJumpToNextBlockAction jumpToNextBlockAction = new TimeSeriesJumpToNextBlockAction();
      jumpToNextBlockAction.PropertyChanged += this.Action_PropertyChanged;
      allActionsTemp.Add(jumpToNextBlockAction);

      TimeSeriesJumpToSpecificBlockAction jumpToSpecificBlockAction = new TimeSeriesJumpToSpecificBlockAction();
      jumpToSpecificBlockAction.PropertyChanged += this.Action_PropertyChanged;
      allActionsTemp.Add(jumpToSpecificBlockAction);

      // The ObservableCollection is reachable only through this wrapper, so no entry can be added
      // or removed after this point.
      this.allActions = new ReadOnlyObservableCollection<TimeSeriesSwitchAction>(allActionsTemp);
    }

    /// <summary>
    /// Raise propertychnaged event if a specific time series switch properties changes.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
    private void Action_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      // Notifications that already carry routing data keep their original source and user state;
      // plain ones are raised again with this switch as the source.
      var args = e as RoutedPropertyChangedEventArgs;

      if (args == null)
      {
        // The forwarded name is the sender's type name, an underscore and the property: a
        // PulseDuration change on the trigger entry becomes TimeSeriesTriggerAction_PulseDuration.
        // Entries that are not selected are forwarded too.
        this.OnRoutedPropertyChanged(sender.GetType().Name + "_" + e.PropertyName, this);
      }
      else
      {
        this.OnRoutedPropertyChanged(sender.GetType().Name + "_" + e.PropertyName, args.OriginalSource, args.UserState);
      }
    }

    /// <summary>
    /// Gets the action from read only collection.
    /// </summary>
    /// <typeparam name="T">Type of the action.</typeparam>
    /// <returns>Action of the specified type.</returns>
    private TimeSeriesSwitchAction GetActionFromReadOnlyCollection<T>()
    {
      // Scans the list in order and returns the first entry that is a T, or null if none is; going
      // through AllActions builds the list on demand.
      foreach (TimeSeriesSwitchAction action in this.AllActions)
      {
        if (action is T)
        {
          return action;
        }
      }

      return null;
    }
    #endregion
  }
}
