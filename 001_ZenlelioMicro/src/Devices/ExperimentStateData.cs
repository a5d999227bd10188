/*
 * The progress of a running experiment that the experiment controller sends to its clients under
 * the id "ExperimentState": the state of the run, the current block, and the current index and
 * count of each dimension (channels, tracks, time points, tiles, scenes, z planes, phases), the
 * images acquired and the elapsed times in milliseconds. Every property raises PropertyChanged
 * when its value changes. Clone gives an independent copy, which the controller sends while it
 * keeps updating its own object.
 *
 * The states carry the names the controller and its loops set and the names the clients read;
 * names for the same state stand for the same value (e.g. Executing and Progression, Pausing and
 * Paused, ExecutingStopped and Finalized).
 */
using System;
using System.ComponentModel;

namespace Zenlelio.Micro.Devices
{
    /// <summary>
    /// Each public property is backed by a private field and set through SetValue, so
    /// PropertyChanged fires only when a value really changes. Clone and the constructor that takes
    /// a state write the fields directly and fire nothing. LoadFromXml and SaveToXml store every
    /// field as a child element named like its property.
    /// </summary>
    public class ExperimentStateData : IXPersistable, ICloneable, INotifyPropertyChanged
    {
        /// <summary>
        /// SaveToXml writes the member name and LoadFromXml parses it back. Renaming a member
        /// therefore makes stored or sent states with the old name read as Idle, while renumbering
        /// leaves name-based text readable. Idle is 0, the value of a new object.
        /// </summary>
        public enum State
        {
            Idle = 0,
            Started = 1,
            Preparing = 2,
            Information = 3,
            Progression = 4,
            Paused = 5,
            PauseRequested = 6,
            Resumed = 7,
            Aborting = 8,
            Finalized = 9,
            FinalizedWithError = 10,
            Final = 11,
            StoreImageState = 12
        }

        /// <summary>
        /// Starts as Idle, the default of the enum, when the parameterless constructor is used.
        /// </summary>
        private State experimentState;
        /// <summary>
        /// The strings start empty rather than null, so readers get "" until a value is set. A null
        /// set through a property is kept, and SaveToXml then writes it as "".
        /// </summary>
        private string name = string.Empty;
        private string error = string.Empty;
        private string customMarker = string.Empty;
        /// <summary>
        /// This is a long, like both elapsed times. LoadFromXml reads these three with a long
        /// default (0L), so they are read as long rather than int.
        /// </summary>
        private long timeToNextSnap;
        /// <summary>
        /// AcquisitionBlockCurrent and BlockIndexCurrent are separate values, and both must match
        /// in IsCurrentEqual; nothing here keeps them in step.
        /// </summary>
        private int acquisitionBlockCurrent;
        private int blockIndexCurrent;
        /// <summary>
        /// From here most dimensions come as a Current/Count pair. A new field has to be added to
        /// Clone, LoadFromXml and SaveToXml, and to IsCurrentEqual when it is a position rather
        /// than a count; otherwise it silently drops out of copies, stored data or comparisons.
        /// </summary>
        private int channelsCurrent;
        private int channelsCount;
        private int tracksCurrent;
        private int tracksCount;
        private int timeSeriesCurrent;
        private int timeSeriesCount;
        private int totalTimeSeriesCurrent;
        private int totalTimeSeriesCount;
        private int tilesCurrent;
        private int tilesCount;
        /// <summary>
        /// Has no Current partner, and as a count it takes no part in IsCurrentEqual.
        /// </summary>
        private int cumulatedTilesCount;
        private int scenesCurrent;
        private int scenesCount;
        private int zStackCurrent;
        private int zStackCount;
        private int phaseCurrent;
        private int phaseCount;
        /// <summary>
        /// Both image counters are plain values set by the sender; nothing here derives one from
        /// the other or from the dimension counts.
        /// </summary>
        private int imagesAcquired;
        private int totalImagesAcquired;
        private long elapsedTime;
        private long totalElapsedTime;

        /// <summary>
        /// All fields keep their initial values: Idle, empty strings and zeros. Clone builds its
        /// copy through this constructor.
        /// </summary>
        public ExperimentStateData()
        {
        }

        /// <summary>
        /// Writes the field directly, so no PropertyChanged is raised; no handler could be
        /// subscribed yet anyway.
        /// </summary>
        public ExperimentStateData(State state)
        {
            this.experimentState = state;
        }

        /// <summary>
        /// Raised by SetValue on the thread that sets the property, before the setter returns, so
        /// handlers run on that thread.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        public State ExperimentState
        {
            get { return this.experimentState; }
            // The string passed to SetValue is the name reported in PropertyChanged and must stay
            // equal to the property's name, because listeners match on it; the same holds for
            // every setter below.
            set { this.SetValue(ref this.experimentState, value, "ExperimentState"); }
        }

        /// <summary>
        /// Name of the image file the experiment writes.
        /// </summary>
        public string Name
        {
            get { return this.name; }
            set { this.SetValue(ref this.name, value, "Name"); }
        }

        public string Error
        {
            get { return this.error; }
            set { this.SetValue(ref this.error, value, "Error"); }
        }

        /// <summary>
        /// Text of a marker set by a feedback script.
        /// </summary>
        public string CustomMarker
        {
            get { return this.customMarker; }
            set { this.SetValue(ref this.customMarker, value, "CustomMarker"); }
        }

        /// <summary>
        /// Milliseconds until the next time point is acquired.
        /// </summary>
        public long TimeToNextSnap
        {
            get { return this.timeToNextSnap; }
            set { this.SetValue(ref this.timeToNextSnap, value, "TimeToNextSnap"); }
        }

        public int AcquisitionBlockCurrent
        {
            get { return this.acquisitionBlockCurrent; }
            set { this.SetValue(ref this.acquisitionBlockCurrent, value, "AcquisitionBlockCurrent"); }
        }

        public int BlockIndexCurrent
        {
            get { return this.blockIndexCurrent; }
            set { this.SetValue(ref this.blockIndexCurrent, value, "BlockIndexCurrent"); }
        }

        public int ChannelsCurrent
        {
            get { return this.channelsCurrent; }
            set { this.SetValue(ref this.channelsCurrent, value, "ChannelsCurrent"); }
        }

        public int ChannelsCount
        {
            get { return this.channelsCount; }
            set { this.SetValue(ref this.channelsCount, value, "ChannelsCount"); }
        }

        public int TracksCurrent
        {
            get { return this.tracksCurrent; }
            set { this.SetValue(ref this.tracksCurrent, value, "TracksCurrent"); }
        }

        public int TracksCount
        {
            get { return this.tracksCount; }
            set { this.SetValue(ref this.tracksCount, value, "TracksCount"); }
        }

        public int TimeSeriesCurrent
        {
            get { return this.timeSeriesCurrent; }
            set { this.SetValue(ref this.timeSeriesCurrent, value, "TimeSeriesCurrent"); }
        }

        public int TimeSeriesCount
        {
            get { return this.timeSeriesCount; }
            set { this.SetValue(ref this.timeSeriesCount, value, "TimeSeriesCount"); }
        }

        public int TotalTimeSeriesCurrent
        {
            get { return this.totalTimeSeriesCurrent; }
            set { this.SetValue(ref this.totalTimeSeriesCurrent, value, "TotalTimeSeriesCurrent"); }
        }

        public int TotalTimeSeriesCount
        {
            get { return this.totalTimeSeriesCount; }
            set { this.SetValue(ref this.totalTimeSeriesCount, value, "TotalTimeSeriesCount"); }
        }

        public int TilesCurrent
        {
            get { return this.tilesCurrent; }
            set { this.SetValue(ref this.tilesCurrent, value, "TilesCurrent"); }
        }

        public int TilesCount
        {
            get { return this.tilesCount; }
            set { this.SetValue(ref this.tilesCount, value, "TilesCount"); }
        }

        public int CumulatedTilesCount
        {
            get { return this.cumulatedTilesCount; }
            set { this.SetValue(ref this.cumulatedTilesCount, value, "CumulatedTilesCount"); }
        }

        public int ScenesCurrent
        {
            get { return this.scenesCurrent; }
            set { this.SetValue(ref this.scenesCurrent, value, "ScenesCurrent"); }
        }

        public int ScenesCount
        {
            get { return this.scenesCount; }
            set { this.SetValue(ref this.scenesCount, value, "ScenesCount"); }
        }

        public int ZStackCurrent
        {
            get { return this.zStackCurrent; }
            set { this.SetValue(ref this.zStackCurrent, value, "ZStackCurrent"); }
        }

        public int ZStackCount
        {
            get { return this.zStackCount; }
            set { this.SetValue(ref this.zStackCount, value, "ZStackCount"); }
        }

        public int PhaseCurrent
        {
            get { return this.phaseCurrent; }
            set { this.SetValue(ref this.phaseCurrent, value, "PhaseCurrent"); }
        }

        public int PhaseCount
        {
            get { return this.phaseCount; }
            set { this.SetValue(ref this.phaseCount, value, "PhaseCount"); }
        }

        public int ImagesAcquired
        {
            get { return this.imagesAcquired; }
            set { this.SetValue(ref this.imagesAcquired, value, "ImagesAcquired"); }
        }

        public int TotalImagesAcquired
        {
            get { return this.totalImagesAcquired; }
            set { this.SetValue(ref this.totalImagesAcquired, value, "TotalImagesAcquired"); }
        }

        public long ElapsedTime
        {
            get { return this.elapsedTime; }
            set { this.SetValue(ref this.elapsedTime, value, "ElapsedTime"); }
        }

        public long TotalElapsedTime
        {
            get { return this.totalElapsedTime; }
            set { this.SetValue(ref this.totalElapsedTime, value, "TotalElapsedTime"); }
        }

        /// <summary>
        /// True when both states stand at the same place of the experiment: the same block and
        /// the same current index in every dimension.
        /// </summary>
        public bool IsCurrentEqual(ExperimentStateData other)
        {
            // A null other never matches, so comparing with a missing previous state gives false.
            if (other == null)
            {
                return false;
            }

            // Only the two block fields and the Current index of each dimension are compared;
            // counts, images, times, state, name, error and marker are ignored. For example, two
            // states both at block 2, time point 3 and z plane 5 are equal even if one has
            // ImagesAcquired 10 and the other 11, or one is Progression and the other Paused.
            return (this.BlockIndexCurrent == other.BlockIndexCurrent) &&
                   (this.AcquisitionBlockCurrent == other.AcquisitionBlockCurrent) &&
                   (this.TimeSeriesCurrent == other.TimeSeriesCurrent) &&
                   (this.TotalTimeSeriesCurrent == other.TotalTimeSeriesCurrent) &&
                   (this.ScenesCurrent == other.ScenesCurrent) &&
                   (this.TilesCurrent == other.TilesCurrent) &&
                   (this.ZStackCurrent == other.ZStackCurrent) &&
                   (this.ChannelsCurrent == other.ChannelsCurrent) &&
                   (this.TracksCurrent == other.TracksCurrent) &&
                   (this.PhaseCurrent == other.PhaseCurrent);
        }

        /// <summary>
        /// Fields are assigned in an object initializer, which bypasses the setters, so building
        /// the copy raises no PropertyChanged. The copy also starts with no subscribers, because
        /// the event is not copied. All fields are value types or strings, so later changes to
        /// either object don't reach the other.
        /// </summary>
        public object Clone()
        {
            return new ExperimentStateData
            {
                experimentState = this.experimentState,
                name = this.name,
                error = this.error,
                customMarker = this.customMarker,
                timeToNextSnap = this.timeToNextSnap,
            acquisitionBlockCurrent = this.acquisitionBlockCurrent,
            blockIndexCurrent = this.blockIndexCurrent,
            channelsCurrent = this.channelsCurrent,
            channelsCount = this.channelsCount,
            tracksCurrent = this.tracksCurrent,
            tracksCount = this.tracksCount,
            timeSeriesCurrent = this.timeSeriesCurrent,
            timeSeriesCount = this.timeSeriesCount,
            totalTimeSeriesCurrent = this.totalTimeSeriesCurrent,
            totalTimeSeriesCount = this.totalTimeSeriesCount,
            tilesCurrent = this.tilesCurrent,
            tilesCount = this.tilesCount,
            cumulatedTilesCount = this.cumulatedTilesCount,
            scenesCurrent = this.scenesCurrent,
            scenesCount = this.scenesCount,
            zStackCurrent = this.zStackCurrent,
            zStackCount = this.zStackCount,
            phaseCurrent = this.phaseCurrent,
            phaseCount = this.phaseCount,
            imagesAcquired = this.imagesAcquired,
            totalImagesAcquired = this.totalImagesAcquired,
            elapsedTime = this.elapsedTime,
            totalElapsedTime = this.totalElapsedTime,
            };
        }

        /// <summary>
        /// Every value goes through its setter, so each one that differs from the current value
        /// raises PropertyChanged. An element that is missing resets its property to the default
        /// given here instead of keeping the current value.
        /// </summary>
        public void LoadFromXml(IXStorage st)
        {
            State state;
            // A member name such as "Paused" gives that state; empty or unparsable text gives
            // Idle.
            this.ExperimentState = Enum.TryParse(st.GetElementValue("ExperimentState", string.Empty), out state) ? state : State.Idle;
            this.Name = st.GetElementValue("Name", string.Empty);
            this.Error = st.GetElementValue("Error", string.Empty);
            this.CustomMarker = st.GetElementValue("CustomMarker", string.Empty);
            this.TimeToNextSnap = st.GetElementValue("TimeToNextSnap", 0L);
            this.AcquisitionBlockCurrent = st.GetElementValue("AcquisitionBlockCurrent", 0);
            this.BlockIndexCurrent = st.GetElementValue("BlockIndexCurrent", 0);
            this.ChannelsCurrent = st.GetElementValue("ChannelsCurrent", 0);
            this.ChannelsCount = st.GetElementValue("ChannelsCount", 0);
            this.TracksCurrent = st.GetElementValue("TracksCurrent", 0);
            this.TracksCount = st.GetElementValue("TracksCount", 0);
            this.TimeSeriesCurrent = st.GetElementValue("TimeSeriesCurrent", 0);
            this.TimeSeriesCount = st.GetElementValue("TimeSeriesCount", 0);
            this.TotalTimeSeriesCurrent = st.GetElementValue("TotalTimeSeriesCurrent", 0);
            this.TotalTimeSeriesCount = st.GetElementValue("TotalTimeSeriesCount", 0);
            this.TilesCurrent = st.GetElementValue("TilesCurrent", 0);
            this.TilesCount = st.GetElementValue("TilesCount", 0);
            this.CumulatedTilesCount = st.GetElementValue("CumulatedTilesCount", 0);
            this.ScenesCurrent = st.GetElementValue("ScenesCurrent", 0);
            this.ScenesCount = st.GetElementValue("ScenesCount", 0);
            this.ZStackCurrent = st.GetElementValue("ZStackCurrent", 0);
            this.ZStackCount = st.GetElementValue("ZStackCount", 0);
            this.PhaseCurrent = st.GetElementValue("PhaseCurrent", 0);
            this.PhaseCount = st.GetElementValue("PhaseCount", 0);
            this.ImagesAcquired = st.GetElementValue("ImagesAcquired", 0);
            this.TotalImagesAcquired = st.GetElementValue("TotalImagesAcquired", 0);
            this.ElapsedTime = st.GetElementValue("ElapsedTime", 0L);
            this.TotalElapsedTime = st.GetElementValue("TotalElapsedTime", 0L);
        }

        /// <summary>
        /// Writes the same element names that LoadFromXml reads, so an object saved and loaded
        /// again has the same values. The state goes out as its name, e.g. "Progression".
        /// </summary>
        public void SaveToXml(IXStorage st)
        {
            st.SetElementValue("ExperimentState", this.ExperimentState.ToString());
            // Null strings are written as empty, which LoadFromXml reads back as "", not null.
            st.SetElementValue("Name", this.Name ?? string.Empty);
            st.SetElementValue("Error", this.Error ?? string.Empty);
            st.SetElementValue("CustomMarker", this.CustomMarker ?? string.Empty);
            st.SetElementValue("TimeToNextSnap", this.TimeToNextSnap);
            st.SetElementValue("AcquisitionBlockCurrent", this.AcquisitionBlockCurrent);
            st.SetElementValue("BlockIndexCurrent", this.BlockIndexCurrent);
            st.SetElementValue("ChannelsCurrent", this.ChannelsCurrent);
            st.SetElementValue("ChannelsCount", this.ChannelsCount);
            st.SetElementValue("TracksCurrent", this.TracksCurrent);
            st.SetElementValue("TracksCount", this.TracksCount);
            st.SetElementValue("TimeSeriesCurrent", this.TimeSeriesCurrent);
            st.SetElementValue("TimeSeriesCount", this.TimeSeriesCount);
            st.SetElementValue("TotalTimeSeriesCurrent", this.TotalTimeSeriesCurrent);
            st.SetElementValue("TotalTimeSeriesCount", this.TotalTimeSeriesCount);
            st.SetElementValue("TilesCurrent", this.TilesCurrent);
            st.SetElementValue("TilesCount", this.TilesCount);
            st.SetElementValue("CumulatedTilesCount", this.CumulatedTilesCount);
            st.SetElementValue("ScenesCurrent", this.ScenesCurrent);
            st.SetElementValue("ScenesCount", this.ScenesCount);
            st.SetElementValue("ZStackCurrent", this.ZStackCurrent);
            st.SetElementValue("ZStackCount", this.ZStackCount);
            st.SetElementValue("PhaseCurrent", this.PhaseCurrent);
            st.SetElementValue("PhaseCount", this.PhaseCount);
            st.SetElementValue("ImagesAcquired", this.ImagesAcquired);
            st.SetElementValue("TotalImagesAcquired", this.TotalImagesAcquired);
            st.SetElementValue("ElapsedTime", this.ElapsedTime);
            st.SetElementValue("TotalElapsedTime", this.TotalElapsedTime);
        }

        /// <summary>
        /// Short text for logs; e.g. a running state at block 2 with 40 images gives "Progression
        /// (Block: 2, Images: 40)".
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0} (Block: {1}, Images: {2})", this.ExperimentState, this.BlockIndexCurrent, this.TotalImagesAcquired);
        }

        /// <summary>
        /// Equals(object, object) compares strings, boxed numbers and enums by value, so setting
        /// the same value again returns early without an event. Passing the field by ref lets one
        /// method serve every property type.
        /// </summary>
        private void SetValue<T>(ref T field, T value, string propertyName)
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            // The handler is copied to a local first, so a subscriber removed on another thread
            // between the null check and the call cannot leave a null delegate to invoke.
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
