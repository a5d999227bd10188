/*
 * Models one tray of the scanner magazine for data binding: its name and position, type, LED and
 * working state, the slides on it and a per-position occupancy list. Most setters raise
 * PropertyChanged only on a real change. Selection and processing-state changes of single slides
 * are forwarded as routed events through the slide collection, which is created on first use.
 * UpdateAndGetTrayItemWorkingState derives the working state from the tray type and the slides'
 * processing states and stores it, so the stored value reflects the slides only as of the last
 * call.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using Zenlelio.Micro.Document;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Devices;

namespace Zenlelio.Micro.Acquisition
{
  /// <summary>
  /// Class to hold tray specific data like slides which are loaded on tray and the presets for each slide.
  /// </summary>
  public class TrayItem : BindableObject
  {
    #region Data
    private string trayName;
    private int position;
    private SlideScannerTrayTypes type;
    private SlideScannerTrayWorkingState trayWorkingState;
    /// <summary>
    /// Starts at 0; together with the occupancy list length it caps which positions can be read or
    /// written.
    /// </summary>
    private int maxSlideCount;
    private int numOfMountedSlides;
    /// <summary>
    /// Stays null until SlideItems is first read, which creates it and attaches the item-changed
    /// handler once.
    /// </summary>
    private SlideItemsCollection slideItems = null;
    /// <summary>
    /// Indexed by zero-based slide position; it starts empty, so every position reads as
    /// unavailable until entries are added or a list is assigned.
    /// </summary>
    private List<bool> slideOccupancy = new List<bool>();
    private bool showSlides;
    private SlideScannerSlotLEDState ledState;
    private bool startGUIAnimation;
    #endregion //Data

    #region Constructors
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="trayName">Name of tray</param>
    /// <param name="trayPos"> Position of tray</param>
    public TrayItem(string trayName, int trayPos)
    {
      // Type, working state and LED state keep their enum default values; slides are shown by
      // default.
      this.trayName = trayName;
      position = trayPos;
      maxSlideCount = 0;
      numOfMountedSlides = 0;
      showSlides = true;
    }
    #endregion //Constructors

    #region Properties
    /// <summary>
    /// TrayName of related SidePort
    /// </summary>
    public string TrayName
    {
      get
      {
        return trayName;
      }
    }

    /// <summary>
    /// Tray position
    /// </summary>
    public int Position
    {
      get
      {
        return position;
      }
    }

    /// <summary>
    /// Tray type
    /// </summary>
    public SlideScannerTrayTypes Type
    {
      get
      {
        return type;
      }
      set
      {
        if (type != value)
        {
          type = value;
          OnPropertyChanged("Type");
        }
      }
    }

    /// <summary>
    /// name of tray as String
    /// </summary>
    public string TypeName
    {
      get
      {
        // Type values without a case keep this fallback text.
        string tmpTypeName = "unknown";
        switch (type)
        {
          case SlideScannerTrayTypes.SlideScannerTray1SB:
            tmpTypeName = SlideScannerTrayTypes.SlideScannerTray1SB.ToLocalizedString();
            break;
          case SlideScannerTrayTypes.SlideScannerTray1Adapt1xxx:
            tmpTypeName = SlideScannerTrayTypes.SlideScannerTray1Adapt1xxx.ToLocalizedString();
            break;
          case SlideScannerTrayTypes.SlideScannerTray4SB:
            tmpTypeName = SlideScannerTrayTypes.SlideScannerTray4SB.ToLocalizedString();
            break;
          case SlideScannerTrayTypes.SlideScannerTray1Adapt4xx:
            tmpTypeName = SlideScannerTrayTypes.SlideScannerTray1Adapt4xx.ToLocalizedString();
            break;
          case SlideScannerTrayTypes.SlideScannerTray1SB_OC:
            tmpTypeName = SlideScannerTrayTypes.SlideScannerTray1SB_OC.ToLocalizedString();
            break;
          case SlideScannerTrayTypes.SlideScannerTray1SB_VM:
            tmpTypeName = SlideScannerTrayTypes.SlideScannerTray1SB_VM.ToLocalizedString();
            break;
          case SlideScannerTrayTypes.SlideScannerTray4SB_VM:
            tmpTypeName = SlideScannerTrayTypes.SlideScannerTray4SB_VM.ToLocalizedString();
            break;
          case SlideScannerTrayTypes.SlideScannerTrayNoTray:
            tmpTypeName = SlideScannerTrayTypes.SlideScannerTrayNoTray.ToLocalizedString();
            break;
        }
        return tmpTypeName;
      }
    }

    /// <summary>
    /// Written by UpdateAndGetTrayItemWorkingState; notification is raised only when the value
    /// differs, so repeated updates with the same result stay silent.
    /// </summary>
    public SlideScannerTrayWorkingState TrayWorkingState
    {
      get { return this.trayWorkingState; }
      set
      {
        if (this.trayWorkingState != value)
        {
          this.trayWorkingState = value;
          this.OnPropertyChanged("TrayWorkingState");
        }
      }
    }
    /// <summary>
    /// Decides whether the information of the slides of this tray 
    /// and the snapshot image of in the slide overview containig these details 
    /// "should be shown modal" by f.ex. a health&safety warning dialog?
    /// </summary>
    public bool ShowSlides
    {
      get
      {
        return showSlides;
      }
      set
      {
        // Raises ShowSlides on every assignment, even when the value is unchanged, unlike the
        // setters that compare first.
        showSlides = value;
        OnPropertyChanged("ShowSlides");
      }
    }

    /// <summary>
    /// List of slides of tray
    /// </summary>
    public SlideItemsCollection SlideItems
    {
      get
      {
        // Lazy creation means the handler is attached only when this getter runs; code that reads
        // the slideItems field directly sees null until then.
        if (slideItems == null)
        {
          slideItems = new SlideItemsCollection();
          slideItems.CollectionItemPropertyChanged += new PropertyChangedEventHandler(SlideItems_CollectionItemPropertyChanged);
        }
        return slideItems;
      }
    }

    /// <summary>
    /// Get slide item with given position.
    /// </summary>
    /// <param name="position">Position.</param>
    /// <returns>Slide item or null.</returns>
    public SlideItem GetSlideItem(int position)
    {
      // Linear search that returns the first slide with that frame position, or null when none
      // matches, e.g. on an empty tray.
      foreach (var si in SlideItems)
      {
        if (si.SlideOnFramePos == position)
        {
          return si;
        }
      }
      return null;
    }

    /// <summary>
    /// Maximum number of slides for this tray
    /// </summary>
    public int MaxSlideCount
    {
      get
      {
        return maxSlideCount;
      }
      set
      {
        if (maxSlideCount != value)
        {
          maxSlideCount = value;
          OnPropertyChanged("MaxSlideCount");
        }
      }
    }

    /// <summary>
    /// Number of mounted slides (including error slides) of tray
    /// </summary>
    public int NumOfMountedSlides
    {
      get
      {
        return numOfMountedSlides;
      }
      set
      {
        if (numOfMountedSlides != value)
        {
          numOfMountedSlides = value;
          OnPropertyChanged("NumOfMountedSlides");
        }
      }
    }

    /// <summary>
    /// Indicates whether tray has any mounted slide
    /// </summary>
    public bool HasSlides
    {
      get
      {
        // Based on the NumOfMountedSlides counter, not on SlideItems.Count, so the two can
        // disagree until the counter is set.
        return NumOfMountedSlides > 0;
      }
    }

    /// <summary>
    /// Reflects the tray LED state (r,g,b)
    /// </summary>
    public SlideScannerSlotLEDState LEDState
    {
      get
      {
        return ledState;
      }
      set
      {
        if (ledState != value)
        {
          ledState = value;
          OnPropertyChanged("LEDState");
        }
      }
    }

    /// <summary>
    /// Is this an hidden tray - means is not shown in visualization?
    /// </summary>
    public Boolean IsHiddenTray
    {
      get
      {
        Boolean retVal = false;
        // Only the NoTray type is hidden; every real tray type is shown.
        if (type == SlideScannerTrayTypes.SlideScannerTrayNoTray)
        {
          retVal = true;
        }
        return retVal;
      }
    }

    /// <summary>
    /// Is Pos1 available?
    /// </summary>
    public bool Pos1Available
    {
      get
      {
        // Pos1 to Pos4 map to zero-based indexes 0 to 3; none of these setters raises a change
        // notification.
        return GetSlideAvailability(0);
      }
      set
      {
        SetSlideAvailability(0, value);
      }
    }

    /// <summary>
    /// Is Pos2 available?
    /// </summary>
    public bool Pos2Available
    {
      get
      {
        return GetSlideAvailability(1);
      }
      set
      {
        SetSlideAvailability(1, value);
      }
    }

    /// <summary>
    /// Is Pos3 available?
    /// </summary>
    public bool Pos3Available
    {
      get
      {
        return GetSlideAvailability(2);
      }
      set
      {
        SetSlideAvailability(2, value);
      }
    }

    /// <summary>
    /// Is Pos4 available?
    /// </summary>
    public bool Pos4Available
    {
      get
      {
        return GetSlideAvailability(3);
      }
      set
      {
        SetSlideAvailability(3, value);
      }
    }

    /// <summary>
    /// Start GUI animation
    /// </summary>
    public bool StartGUIAnimation
    {
      get { return startGUIAnimation; }
      set
      {
        startGUIAnimation = value;
        OnPropertyChanged("StartGUIAnimation");
      }
    }

    /// <summary>
    /// Helper method to get the availability of a slide from the occupancy list.
    /// </summary>
    /// <param name="Position">Slide position on tray</param>
    internal bool GetSlideAvailability(int Position)
    {
      // Reads only when the position is below both MaxSlideCount and the list length; e.g. with
      // MaxSlideCount 1 and a four-entry list, position 1 reads false.
      if (slideOccupancy != null && maxSlideCount > Position && slideOccupancy.Count > Position)
      {
        return slideOccupancy[Position];
      }
      return false;
    }

    /// <summary>
    /// Helper method to set the availability of a slide in the occupancy list.
    /// </summary>
    /// <param name="Position">Slide position on tray</param>
    /// <param name="value">value</param>
    internal void SetSlideAvailability(int Position, bool value)
    {
      // Uses the same bounds as the getter; out-of-range and unchanged writes are ignored, and no
      // notification is raised either way.
      if (slideOccupancy != null && maxSlideCount > Position && slideOccupancy.Count > Position)
      {
        if (slideOccupancy[Position] != value)
        {
          slideOccupancy[Position] = value;
        }
      }
    }

    /// <summary>
    /// Does this Tray have available slides?
    /// </summary>
    public List<bool> SlideOccupancy
    {
      get { return slideOccupancy; }
      // Replaces the list reference itself; after assigning null every position reads false and
      // every write does nothing.
      set { slideOccupancy = value; }
    }

    #endregion //Properties

    #region "Methods"

    /// <summary>
    /// Update this TrayItem's working state.
    /// </summary>
    public SlideScannerTrayWorkingState UpdateAndGetTrayItemWorkingState()
    {
      // Some tray types are always Uncertain; for the others the result depends on the slides.
      switch (this.type)
      {
        case SlideScannerTrayTypes.SlideScannerTray1SB:
        case SlideScannerTrayTypes.SlideScannerTray1SB_OC:
        case SlideScannerTrayTypes.SlideScannerTrayNoTray:
        case SlideScannerTrayTypes.SlideScannerTray4SB_VM:
          // These types report Uncertain regardless of their slides.
          TrayWorkingState = SlideScannerTrayWorkingState.Uncertain;
          break;
        case SlideScannerTrayTypes.SlideScannerTray1Adapt1xxx:
        case SlideScannerTrayTypes.SlideScannerTray4SB:
        case SlideScannerTrayTypes.SlideScannerTray1Adapt4xx:
        case SlideScannerTrayTypes.SlideScannerTray1SB_VM:
          // A tray of a slide-evaluating type with no slides is also Uncertain.
          if (this.SlideItems.Count == 0)
          {
            TrayWorkingState = SlideScannerTrayWorkingState.Uncertain;
          }
          else
          {
            // The scan starts from Idle and checks each slide in collection order for error first,
            // then not yet processed, then waiting for input.
            SlideScannerTrayWorkingState tmp = SlideScannerTrayWorkingState.Idle;
            foreach (var item in this.SlideItems)
            {
              if (item.SlideProcessingState == SlideState.Slide_Error)
              {
                // visualization should show something
                tmp = SlideScannerTrayWorkingState.Error;
                // An error ends the scan at once, so later slides cannot change the result.
                break;
              }
              else if (item.SlideProcessingState < SlideState.Slide_Finished)
              {
                // visualization should show arrow
                tmp = SlideScannerTrayWorkingState.Busy;
                // The first slide below Slide_Processed ends the scan as Busy, even if a later
                // slide is in error.
                break;
              }
              else if (item.SlideProcessingState == SlideState.Slide_Previewed ||
                        item.SlideProcessingState == SlideState.Slide_InputRequired)
              {
                // visualization has to show a question mark
                tmp = SlideScannerTrayWorkingState.JobsPending;
              }
            }
            // JobsPending does not break the loop, so a later error or unprocessed slide still
            // overrides it; e.g. Previewed followed by Slide_Error gives Error.
            TrayWorkingState = tmp;
          }
          break;
      }
      // For type values with no case the stored state is returned unchanged.
      return TrayWorkingState;
    }

    /// <summary>
    /// Helper method: Select/unselect all slides of the tray for the processing.
    /// </summary>
    /// <param name="bSelect">Flag which indicates if all slides will be selected or unselected for the processing.</param>
    public void SelectAllSlides4Processing(Boolean bSelect = true)
    {
      // Iterates SlideItems, which creates the collection on first use;
      // each assignment is forwarded as a routed event if the slide raises
      // IsSelectedforProcessing.
      foreach (SlideItem slide in this.SlideItems)
      {
        slide.IsSelectedforProcessing = bSelect;
      }
    }

    /// <summary>
    /// Helper method: Set profile2Use for all slides of the tray.
    /// </summary>
    /// <param name="profile"> Scan Profile.</param>
    public void SetProfile2Use4AllSlides(ScanProfile profile)
    {
      // A null profile is ignored, and every slide keeps its current Profile2Use.
      if (profile != null)
      {
        foreach (SlideItem slide in this.SlideItems)
        {
          slide.Profile2Use = profile;
        }//for
      }
    }

    /// <summary>
    /// Handle property changed events from sub objects (Slide) by raising additional routed events.
    /// </summary>
    /// <param name="sender">Changed object.</param>
    /// <param name="e">Change description.</param>
    private void SlideItems_CollectionItemPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // Only these two slide properties are forwarded, with the slide as sender; other slide
      // changes are not passed on.
      if (e.PropertyName == "IsSelectedforProcessing" || e.PropertyName == "SlideProcessingStateValue")
      {
        OnRoutedPropertyChanged(e.PropertyName, sender);
      }
    }
    #endregion
  } // TrayItem
} // Zenlelio.Micro.Acquisition
