/*
 * Holds an ordered list of key view and lighting positions for an animated 2.5D rendering and, on
 * demand, expands it to one position per output frame by inserting in-between positions.
 * settingList owns the key positions, and any change to it clears interpolatedPositions. When
 * NeedsInterpolation is set, the Positions getter rebuilds interpolatedPositions through
 * InterpolatePositions. Editing methods, ToString and the XML writer all go through Positions, so
 * they see the interpolated list whenever it has exactly NumberOfFrames entries. Boolean
 * properties whose names end in Animated or Animatable are found by reflection and drive XML
 * attributes and change notifications.
 */
namespace CyriTix.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Reflection;
    using System.Text;
    using System.Xml;
    using System.Xml.Linq;

    /// <summary>
    /// Describes a position list of an image to provide areas of interest where to position the objectiv or stage.
    /// </summary>
    public sealed class Image2_5dPositionListSeries : Image2_5dSeries
    {
        #region Static

        /// <summary>
        /// Mask for all animatable properties.
        /// </summary>
        private static readonly string[] AnimatableProperties =
            typeof(Image2_5dPositionListSeries).GetProperties().
                Where((p) => p.Name.EndsWith("Animatable")).Select((p) => p.Name).ToArray();
        /// <summary>
        /// Mask for all animated properties.
        /// </summary>
        private static readonly string[] AnimatedProperties =
            typeof(Image2_5dPositionListSeries).GetProperties().
                Where((p) => p.Name.EndsWith("Animated")).Select((p) => p.Name).ToArray();

        #endregion

        #region Members

        /// <summary>
        /// Local name of the series element, used with the same namespace URI by WriteElement and
        /// Clone.
        /// </summary>
        internal const string XmlElementName = "PositionListSeries";
        /// <summary>
        /// Key positions as entered; the constructor hooks its CollectionChanged event so that
        /// every edit clears the interpolated list.
        /// </summary>
        private readonly ObservableCollection<Position> settingList = new ObservableCollection<Position>();

        private bool isTimeAnimatable;
        private bool isTimeAnimated;
        private bool isLightingAnimated;
        /// <summary>
        /// Set only through NeedsInterpolation; while it is false, Positions returns settingList
        /// and no interpolation runs.
        /// </summary>
        private bool needsInterpolation;
        /// <summary>
        /// Interpolated frames: the key positions from settingList in order, with in-between
        /// positions inserted after each. The Positions getter rebuilds this list when its count or
        /// contents no longer match.
        /// </summary>
        private ObservableCollection<Position> interpolatedPositions = new ObservableCollection<Position>();
        private bool isZScalingAnimated = true;
        private SubsetBounds imageBounds;

        #endregion

        #region C'tors

        /// <summary>
        /// Initializes a new instance of the <see cref="Image2_5dPositionListSeries"/> class.
        /// </summary>
        /// <param name="name">The new series name.</param>
        public Image2_5dPositionListSeries(string name)
        {
            Name = name;
            IsReady = false;

            // Any change to settingList asks WPF commands to re-query CanExecute. It also empties
            // interpolatedPositions, so the next Positions read with interpolation on rebuilds it
            // from the new key positions.
            settingList.CollectionChanged += delegate
            {
                System.Windows.Input.CommandManager.InvalidateRequerySuggested();
                interpolatedPositions.Clear();
            };
            IsPreviewEnabled = false;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the actual positions of the displayed positions.
        /// </summary>
        /// <value>The positions.</value>
        public ObservableCollection<Position> Positions
        {
            get
            {
                // Reading this property may run the whole interpolation. The interpolated list is
                // returned only when it holds exactly NumberOfFrames entries; otherwise the key
                // positions are returned, so callers cannot assume either count.
                if (needsInterpolation)
                {
                    InterpolatePositions();

                    if (interpolatedPositions.Count == NumberOfFrames)
                    {
                        // This is a different collection from settingList. Edits made through it
                        // raise no CollectionChanged on settingList and are lost when
                        // InterpolatePositions next rebuilds the list.
                        return interpolatedPositions;
                    }

                    return settingList;
                }

                return this.settingList;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this series is lighting animated.
        /// </summary>
        /// <value>True if this series is lighting animated; otherwise false.</value>
        public bool IsLightingAnimated
        {
            get
            {
                return this.isLightingAnimated;
            }

            set
            {
                this.isLightingAnimated = value;
                OnPropertyChanged("IsLightingAnimated");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this series is time animated.
        /// </summary>
        /// <value>True if this series is time animated; otherwise false.</value>
        public bool IsTimeAnimated
        {
            get
            {
                return this.isTimeAnimated;
            }

            set
            {
                this.isTimeAnimated = value;
                OnPropertyChanged("IsTimeAnimated");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this series is time animatable.
        /// </summary>
        /// <value>True if this instance is time animatable; otherwise false.</value>
        public bool IsTimeAnimatable
        {
            get
            {
                return this.isTimeAnimatable;
            }

            set
            {
                // Raises no change event itself; bindings learn of changes through
                // RaiseAnimatableChanged. Its name does not end in Animated, so it is neither
                // written to nor read from XML.
                this.isTimeAnimatable = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the series is z-scaling animated.
        /// </summary>
        /// <value>
        /// <c>true</c> if the positions are z-scaling animated; otherwise, <c>false</c>.
        /// </value>
        public bool IsZScalingAnimated
        {
            get
            {
                return this.isZScalingAnimated;
            }

            set
            {
                this.isZScalingAnimated = value;
                OnPropertyChanged("IsZScalingAnimated");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the positions need an interpolation.
        /// </summary>
        public bool NeedsInterpolation
        {
            get
            {
                return needsInterpolation;
            }
            set
            {
                // No change event is raised; the flag only takes effect on the next read of
                // Positions.
                needsInterpolation = value;
            }
        }

        /// <summary>
        /// A minimal allowed number of frames.
        /// </summary>
        public int TotalFramesMin
        {
            get
            {
                // One frame per key position: with 4 key positions at least 4 frames are needed.
                // InterpolatePositions fills the other NumberOfFrames minus this count with
                // in-between frames.
                return settingList.Count;
            }
        }

        /// <summary>
        /// Gets a value indicating whether it is allowed to remove all positions.
        /// </summary>
        public bool CanRemoveAll
        {
            get
            {
                // Reads Positions, so this check can itself trigger an interpolation.
                return Positions.Count > 0;
            }
        }

        /// <summary>
        /// Gets or sets the image bounds.
        /// </summary>
        /// <value>The image bounds.</value>
        internal SubsetBounds ImageBounds
        {
            get
            {
                return this.imageBounds;
            }
            set
            {
                SubsetBounds b = this.ImageBounds;
                SubsetBounds c = value;

                // Only a different instance counts as a change. A distinct object with equal
                // values still raises the notifications, while changing the current instance in
                // place raises nothing.
                if (!ReferenceEquals(b, c))
                {
                    this.imageBounds = value;
                    OnImageBoundsChanged();
                }
            }
        }

        #endregion

        #region MoveUp_

        /// <summary>
        /// Moves the position at selected position one up.
        /// </summary>
        /// <param name="index">The index of the selected position.</param>
        public void MoveUpByLine(int index)
        {
            // Swaps the entries at index - 1 and index by moving the upper one down: with A,B,C
            // and index 2, B is removed and reinserted at 2, giving A,C,B. Each Positions access
            // goes through the getter, so with interpolation on these calls act on the
            // interpolated list.
            if (index > 0 && index < Positions.Count)
            {
                object pos = Positions[index - 1];
                Positions.RemoveAt(index - 1);
                Positions.Insert(index, (Position)pos);
            }
        }

        /// <summary>
        /// Determines if a position can be moved up by a line.
        /// </summary>
        /// <param name="index">The index of the position to move up.</param>
        /// <returns><c>true</c> if the selected position can be moved up; otherwise <c>false</c>.</returns>
        public bool CanMoveUpByLine(int index)
        {
            return (index > 0 && index < Positions.Count);
        }

        #endregion

        #region MoveDown_

        /// <summary>
        /// Moves the position at selected position one down.
        /// </summary>
        /// <param name="index">The index of the selected position.</param>
        public void MoveDownByLine(int index)
        {
            // Swaps index and index + 1 by moving the lower entry up: with A,B,C and index 0, B is
            // removed and reinserted at 0, giving B,A,C. The last index is excluded because no
            // entry lies below it.
            if (index >= 0 && index < Positions.Count - 1)
            {
                object pos = Positions[index + 1];
                Positions.RemoveAt(index + 1);
                Positions.Insert(index, (Position)pos);
            }
        }

        /// <summary>
        /// Determines if a position can be moved down by a line.
        /// </summary>
        /// <param name="index">The index of the position to move down.</param>
        /// <returns><c>true</c> if the selected position can be moved down; otherwise <c>false</c>.</returns>
        public bool CanMoveDownByLine(int index)
        {
            return (index >= 0 && index < Positions.Count - 1);
        }

        #endregion

        #region Delete

        /// <summary>
        /// Deletes the position at selected line.
        /// </summary>
        /// <param name="index">The index of the position to delete.</param>
        public void Delete(int index)
        {
            if (index >= 0 && index < Positions.Count)
            {
                // When Positions is settingList, the removal also clears interpolatedPositions
                // through the constructor's handler. The explicit notification makes bindings
                // re-read Positions, which may now return the other collection.
                Positions.RemoveAt(index);
                OnPropertyChanged("Positions");
            }
        }

        /// <summary>
        /// Determines if a position at the selected index can be deleted.
        /// </summary>
        /// <param name="index">The index of the position to delete.</param>
        /// <returns><c>true</c> if the position can be deleted; otherwise <c>false</c>.</returns>
        public bool CanDelete(int index)
        {
            return index >= 0 && !(index > Positions.Count);
        }

        #endregion

        #region RemoveAll

        /// <summary>
        /// Remove all items of the positions list.
        /// </summary>
        public void RemoveAll()
        {
            // Clears whichever collection Positions returns; when that is settingList, the
            // constructor's handler empties interpolatedPositions as well.
            Positions.Clear();
            OnPropertyChanged("Positions");
        }

        #endregion

        #region ToString

        /// <summary>
        /// Provides a string representation of the series.
        /// </summary>
        /// <returns>String representation.</returns>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            // Produces text such as "3 Positions/10 Frames". The first count is Positions.Count,
            // so with interpolation on it can equal the frame count.
            sb.Append(Positions.Count).Append(" Positions");
            sb.Append('/');
            sb.Append(NumberOfFrames).Append(" Frames");

            return sb.ToString();
        }

        #endregion

        #region XmlWriter

        /// <summary>
        /// Writes the current series as xml to an xml writer.
        /// </summary>
        /// <param name="writer">The xml writer.</param>
        /// <exception cref="System.ArgumentNullException">if <paramref name="writer"/> is null</exception>
        public override void WriteElement(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            // The attributes and content of the element come from the inherited WriteXml.
            writer.WriteStartElement(XmlElementName, "http://www.zenlelio.de/micro/imaging/view/2_5d/2011");
            this.WriteXml(writer);
            writer.WriteEndElement();
        }

        #endregion

        #region Public Abstract Clone  (Image2_5dSeries overriden)

        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <returns>A clone of the instance.</returns>
        public override Image2_5dSeries Clone()
        {
            // Cloning round-trips through XML, so the copy gets the Animated flags and whatever
            // positions WriteXmlCore writes, interpolated ones included. IsTimeAnimatable and
            // NeedsInterpolation are not among them and keep their defaults.
            XElement element = new XElement(XName.Get(XmlElementName, "http://www.zenlelio.de/micro/imaging/view/2_5d/2011"));
            this.WriteToElement(element);

            Image2_5dPositionListSeries image = new Image2_5dPositionListSeries(this.Name);
            image.ReadFromElement(element);

            return image;
        }

        #endregion

        #region Core methods

        /// <summary>
        /// Reads the xml content and fills the object with the according values.
        /// </summary>
        /// <param name="reader">The reader.</param>
        protected override void ReadXmlCore(XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            Type type = this.GetType();          

            while (reader.MoveToNextAttribute())
            {
                // Only attributes named after a property ending in Animated are applied, through
                // that property's setter so its change event fires. XmlConvert.ToBoolean accepts
                // true, false, 1 and 0 and throws on anything else.
                if (AnimatedProperties.Contains(reader.LocalName))
                {
                    type.GetProperty(reader.LocalName).SetValue(this, XmlConvert.ToBoolean(reader.Value), null);
                }
            }

            // Returns from the attribute list to the element itself so its emptiness and content
            // can be examined.
            reader.MoveToElement();
            reader.MoveToContent();

            // An empty element carries no positions: the reader steps past it, and the current
            // list is left unchanged rather than cleared.
            if (reader.IsEmptyElement)
            {
                reader.Read();
                return;
            }

            reader.Read();

            // Existing positions are discarded only when the element has content.
            this.Positions.Clear();

            // The Positions wrapper start tag is consumed; every other element has its own
            // attributes read before the reader moves past it. MoveToContent skips non-content
            // nodes before the next pass.
            while (reader.MoveToContent() == XmlNodeType.Element)
            {
                if (reader.LocalName == "Positions")
                {
                    reader.ReadStartElement();
                    continue;
                }

                Position p = new Position();

                while (reader.MoveToNextAttribute())
                {
                    switch (reader.LocalName)
                    {
                        // Unknown attribute names are ignored, so a Position keeps whatever new
                        // Position() gave it for any value missing from the XML.
                        case "PositionX": p.PositionX = XmlConvert.ToDouble(reader.Value);
                            break;
                        // PositionZ alone is parsed as a decimal and then converted to double.
                        case "PositionZ": p.PositionZ = (double)XmlConvert.ToDecimal(reader.Value);
                            break;
                        case "PositionZoom": p.PositionZoom = XmlConvert.ToDouble(reader.Value);
                            break;
                        case "PositionTime": p.PositionTime = XmlConvert.ToInt32(reader.Value);
                            break;
                        case "PositionZScaling": p.PositionZScaling = XmlConvert.ToDouble(reader.Value);
                            break;
                        case "PositionAmbient": p.PositionAmbient = XmlConvert.ToDouble(reader.Value);
                            break;
                        case "PositionShininess": p.PositionShininess = XmlConvert.ToDouble(reader.Value);
                            break;
                        case "PositionSpecular": p.PositionSpecular = XmlConvert.ToDouble(reader.Value);
                            break;
                        case "PositionLightHeight": p.PositionLightHeight = XmlConvert.ToDouble(reader.Value);
                            break;
                    }
                }

                reader.MoveToElement();
                reader.Skip();

                // Only positions accepted by HasValidValues are kept; rejected ones are dropped
                // without error.
                if (p.HasValidValues())
                {
                    this.Positions.Add(p);
                }
            }

            // Consumes the end tag that stopped the loop, which closes the Positions wrapper when
            // the element is laid out as WriteXmlCore writes it.
            reader.ReadEndElement();
        }

        /// <summary>
        /// Appends the settings to the given parent element.
        /// </summary>
        /// <param name="writer">Parent writer.</param>
        protected override void WriteXmlCore(XmlWriter writer)
        {
            Type type = this.GetType();

            // Writes one attribute per property ending in Animated, named after the property; each
            // such property must be a readable bool or the cast throws. Renaming one changes the
            // attribute name, and ReadXmlCore then ignores the old name in existing files.
            foreach (string item in AnimatedProperties)
            {
                writer.WriteAttributeString(item,
                    XmlConvert.ToString((bool)type.GetProperty(item).GetValue(this, null)));
            }

            // An empty list writes no Positions element at all. The positions written are those
            // Positions returns, so with interpolation on the output holds every interpolated
            // frame rather than just the key positions.
            if (Positions.Count != 0)
            {
                writer.WriteStartElement("Positions", "http://www.zenlelio.de/micro/imaging/view/2_5d/2011");

                foreach (Position p in Positions)
                {
                    writer.WriteStartElement("Position");

                    // XmlConvert writes culture-independent numbers that ReadXmlCore parses back
                    // with the matching XmlConvert methods.
                    writer.WriteAttributeString("PositionX", XmlConvert.ToString(p.PositionX));
                    writer.WriteAttributeString("PositionZ", XmlConvert.ToString(p.PositionZ));
                    writer.WriteAttributeString("PositionZoom", XmlConvert.ToString(p.PositionZoom));
                    writer.WriteAttributeString("PositionTime", XmlConvert.ToString(p.PositionTime));
                    writer.WriteAttributeString("PositionZScaling", XmlConvert.ToString(p.PositionZScaling));
                    writer.WriteAttributeString("PositionAmbient", XmlConvert.ToString(p.PositionAmbient));
                    writer.WriteAttributeString("PositionShininess", XmlConvert.ToString(p.PositionShininess));
                    writer.WriteAttributeString("PositionSpecular", XmlConvert.ToString(p.PositionSpecular));
                    writer.WriteAttributeString("PositionLightHeight", XmlConvert.ToString(p.PositionLightHeight));

                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Called when the property <see cref="Image2_5dSeriesBase.IsPreviewEnabled"/> was changed.
        /// </summary>
        protected override void OnIsPreviewEnabledChanged()
        {
            // A preview state change re-announces every property ending in Animatable before the
            // base handler runs.
            RaiseAnimatableChanged();
            base.OnIsPreviewEnabledChanged();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Returns the index of the second maximum value.
        /// </summary>
        /// <param name="currentMax">Current maximum value.</param>
        /// <param name="list">List of int.</param>
        /// <returns>Returns the index of the second maximum value.</returns>
        private static int FindNextMaxIndex(int currentMax, List<int> list)
        {
            // Scans only the indices after currentMax and returns the last one holding the list
            // maximum, or -1 if none does. For 3,5,5,2,5 and currentMax 1 it checks indices 2 to 4
            // and returns 4.
            int nextMaxIndex = -1;

            for (int i = currentMax + 1; i < list.Count; i++)
            {
                if (list.Max() == list[i])
                {
                    nextMaxIndex = i;
                }
            }

            return nextMaxIndex;
        }

        /// <summary>
        /// Raises the preview features changed.
        /// </summary>
        private void RaisePreviewFeaturesChanged()
        {
            OnPropertyChanged("PreviewFeatures");
            OnPropertyChanged("IsPreviewReady");
        }

        /// <summary>
        /// Raises the animated changed.
        /// </summary>
        private void RaiseAnimatedChanged()
        {
            foreach (string propName in AnimatedProperties)
            {
                OnPropertyChanged(propName);
            }
        }

        /// <summary>
        /// Raises the animatable changed.
        /// </summary>
        private void RaiseAnimatableChanged()
        {
            foreach (string propName in AnimatableProperties)
            {
                OnPropertyChanged(propName);
            }
        }

        /// <summary>
        /// Called when [image bounds changed].
        /// </summary>
        private void OnImageBoundsChanged()
        {
            OnPropertyChanged("AnimatedFeatures");
            RaisePreviewFeaturesChanged();
            RaiseAnimatableChanged();
            RaiseAnimatedChanged();
        }

        /// <summary>
        /// Interpolates the defined frames to the number of frames of the series.
        /// </summary>
        private void InterpolatePositions()
        {
            // Rebuilds only when the cached list has the wrong length or lacks one of the key
            // positions; otherwise the previous interpolation is kept.
            bool allPosFound = true;

            for (int i = 0; i < settingList.Count; i++)
            {
                allPosFound = allPosFound && interpolatedPositions.Contains(settingList[i]);
            }

            if (NumberOfFrames != interpolatedPositions.Count || !allPosFound)
            {
                // Number of in-between frames to create: for 10 output frames and 3 key positions,
                // 7.
                int numInterestingFrames = NumberOfFrames - settingList.Count;
                Position[] positions = new Position[settingList.Count];
                settingList.CopyTo(positions, 0);

                // The list restarts with just the key positions in order; in-between positions are
                // later inserted after each one.
                interpolatedPositions.Clear();
                for (int index = 0; index < settingList.Count; index++)
                {
                    interpolatedPositions.Insert(index, positions[index]);
                }

                if (settingList.Count < 2)
                {
                    return;
                }

                List<int> maxFramesPerSlot = new List<int>();
                List<double> posXSlots = new List<double>();
                List<double> posZSlots = new List<double>();
                List<double> posZScaleSlots = new List<double>();
                List<double> posZoomSlots = new List<double>();
                List<double> posTimeSlots = new List<double>();

                double sumSlotsPosX = 0;
                double sumSlotsPosZ = 0;
                double sumSlotsPosZScale = 0;
                double sumSlotsPosZoom = 0;
                double sumSlotsPosTime = 0;
                bool needsNormalisation = false;

                // create slots for every parameter of the given positions
                for (int i = 1; i <= settingList.Count - 1; i++)
                {
                    // A slot is the gap between two neighbouring key positions. Its size per
                    // parameter is the absolute change across it, and the sums give each
                    // parameter's total change. Lighting values take no part in sizing the slots.
                    double slotSizePosX = System.Math.Abs(settingList[i].PositionX - settingList[i - 1].PositionX);
                    double slotSizePosZ = System.Math.Abs(settingList[i].PositionZ - settingList[i - 1].PositionZ);
                    double slotSizePosZScale = System.Math.Abs(settingList[i].PositionZScaling - settingList[i - 1].PositionZScaling);
                    double slotSizePosZoom = System.Math.Abs(settingList[i].PositionZoom - settingList[i - 1].PositionZoom);
                    double slotSizePosTime = System.Math.Abs(settingList[i].PositionTime - settingList[i - 1].PositionTime);

                    sumSlotsPosX = sumSlotsPosX + slotSizePosX;
                    sumSlotsPosZ = sumSlotsPosZ + slotSizePosZ;
                    sumSlotsPosZScale = sumSlotsPosZScale + slotSizePosZScale;
                    sumSlotsPosZoom = sumSlotsPosZoom + slotSizePosZoom;
                    sumSlotsPosTime = sumSlotsPosTime + slotSizePosTime;

                    posXSlots.Add(slotSizePosX);
                    posZSlots.Add(slotSizePosZ);
                    posZScaleSlots.Add(slotSizePosZScale);
                    posZoomSlots.Add(slotSizePosZoom);
                    posTimeSlots.Add(slotSizePosTime);
                }

                // normalise all slots which belong together
                for (int i = 0; i < settingList.Count - 1; i++)
                {
                    // Each slot becomes its share of the parameter's total change; X changes of 1
                    // and 3 give shares of 0.25 and 0.75.
                    posXSlots[i] = posXSlots[i] / sumSlotsPosX;
                    posZSlots[i] = posZSlots[i] / sumSlotsPosZ;
                    posZScaleSlots[i] = posZScaleSlots[i] / sumSlotsPosZScale;
                    posZoomSlots[i] = posZoomSlots[i] / sumSlotsPosZoom;
                    posTimeSlots[i] = posTimeSlots[i] / sumSlotsPosTime;
                }

                // calculate frame numbers out of normalised slots
                for (int i = 0; i < posXSlots.Count; i++)
                {
                    // Shares become frame counts, and Math.Round rounds halves to even. With 8
                    // in-between frames the shares 0.25 and 0.75 give 2 and 6. Rounded counts need
                    // not add up to numInterestingFrames; the correction loop below settles that.
                    posXSlots[i] = System.Math.Round(posXSlots[i] * numInterestingFrames);
                    posZSlots[i] = System.Math.Round(posZSlots[i] * numInterestingFrames);
                    posZScaleSlots[i] = System.Math.Round(posZScaleSlots[i] * numInterestingFrames);
                    posZoomSlots[i] = System.Math.Round(posZoomSlots[i] * numInterestingFrames);
                    posTimeSlots[i] = System.Math.Round(posTimeSlots[i] * numInterestingFrames);
                }

                // For each parameter, the most frames any one slot asks for. Indices 0 to 4 stand
                // for X, Z, z-scaling, zoom and time, matching the switch below.
                maxFramesPerSlot.Add((int)posXSlots.Max());
                maxFramesPerSlot.Add((int)posZSlots.Max());
                maxFramesPerSlot.Add((int)posZScaleSlots.Max());
                maxFramesPerSlot.Add((int)posZoomSlots.Max());
                maxFramesPerSlot.Add((int)posTimeSlots.Max());

                List<double> interpolatePositions = null;

                // fill slots with 0 elements
                if (maxFramesPerSlot.Max() > 0)
                {
                    // Starts with the parameter whose busiest slot wants the most frames, taking
                    // the first on a tie. numMax holds one entry per parameter sharing that
                    // maximum, and sortedMaxList holds the maxima in ascending order for falling
                    // back to smaller ones.
                    int maxFramesPerOneSlotIndexOf = maxFramesPerSlot.IndexOf(maxFramesPerSlot.Max());
                    List<int> numMax = maxFramesPerSlot.FindAll(item => item == maxFramesPerSlot.Max());
                    int[] copyMaxSlots = new int[maxFramesPerSlot.Count];
                    maxFramesPerSlot.CopyTo(copyMaxSlots);
                    List<int> sortedMaxList = copyMaxSlots.ToList();
                    sortedMaxList.Sort();

                    // getting the interesting list to prefer an min-distance-frame
                    while (!needsNormalisation)
                    {
                        // distance is the change per frame in the candidate's busiest slot; Z
                        // rising by 2 over a slot of 8 frames gives 0.25.
                        double distance = -1;

                        switch (maxFramesPerOneSlotIndexOf)
                        {
                            case 0: // posX 
                                interpolatePositions = posXSlots;
                                int indexMaxPosX = posXSlots.IndexOf(posXSlots.Max());
                                distance = (settingList[indexMaxPosX + 1].PositionX -
                                    settingList[indexMaxPosX].PositionX) / posXSlots.Max();
                                break;
                            case 1: // posZ
                                interpolatePositions = posZSlots;
                                int indexMaxPosZ = posZSlots.IndexOf(posZSlots.Max());
                                distance = (settingList[indexMaxPosZ + 1].PositionZ -
                                    settingList[indexMaxPosZ].PositionZ) / posZSlots.Max();
                                break;
                            case 2: // posZScaling
                                interpolatePositions = posZScaleSlots;
                                int indexMaxPosZScale = posZScaleSlots.IndexOf(posZScaleSlots.Max());
                                distance = (settingList[indexMaxPosZScale + 1].PositionZScaling -
                                    settingList[indexMaxPosZScale].PositionZScaling) / posZScaleSlots.Max();
                                break;
                            case 3: // posZoom
                                interpolatePositions = posZoomSlots;
                                int indexMaxPosZoom = posZoomSlots.IndexOf(posZoomSlots.Max());
                                distance = (settingList[indexMaxPosZoom + 1].PositionZoom -
                                    settingList[indexMaxPosZoom].PositionZoom) / posZoomSlots.Max();
                                break;
                            case 4: // posTime
                                interpolatePositions = posTimeSlots;
                                int indexMaxPosTime = posTimeSlots.IndexOf(posTimeSlots.Max());
                                distance = (settingList[indexMaxPosTime + 1].PositionTime -
                                    settingList[indexMaxPosTime].PositionTime) / posTimeSlots.Max();
                                break;
                        }

                        // A candidate is accepted when its per-frame step is at least 0.1, or at
                        // least 1 for time. Its slot counts then decide how many frames every slot
                        // gets, for all parameters alike.
                        if (System.Math.Abs(distance) >= 0.1 && maxFramesPerOneSlotIndexOf != 4 ||
                             System.Math.Abs(distance) >= 1 && maxFramesPerOneSlotIndexOf == 4) 
                           // if the distance is big enough set the numInterestingFrames on the max
                        {
                            needsNormalisation = true;
                        }
                        else if (numMax.Count > 1)
                        {
                            // A tied parameter further on is tried next. If none is found, the
                            // index becomes -1; the next pass then matches no case, distance stays
                            // -1, and the test above accepts the list chosen last.
                            maxFramesPerOneSlotIndexOf = FindNextMaxIndex(maxFramesPerOneSlotIndexOf, maxFramesPerSlot);

                            if (maxFramesPerOneSlotIndexOf != -1)
                            {
                                numMax.RemoveAt(0);
                                numMax = maxFramesPerSlot.FindAll(item => item == maxFramesPerSlot[maxFramesPerOneSlotIndexOf]);
                            }
                        }
                        else
                        {
                            // With no tie left, the largest maximum is dropped and the next
                            // smaller one is tried, taking the first parameter that holds it. The
                            // search stops once that maximum is below 1 or none remain, keeping
                            // the last list chosen.
                            sortedMaxList.RemoveAt(sortedMaxList.Count - 1);

                            if (sortedMaxList.Count > 0)
                            {
                                int nextMax = sortedMaxList[sortedMaxList.Count - 1];

                                if (maxFramesPerSlot[maxFramesPerSlot.IndexOf(nextMax)] >= 1)
                                {
                                    maxFramesPerOneSlotIndexOf = maxFramesPerSlot.IndexOf(nextMax);
                                    numMax.Clear();
                                    numMax = maxFramesPerSlot.FindAll(item => item == nextMax);
                                }
                                else
                                {
                                    break;
                                }
                            }
                            else
                            {
                                break;
                            }
                        }
                    }

                    // Settles rounding by adding or removing one frame at a time on the slot with
                    // the most frames. Three equal slots and 10 frames round to 3,3,3, and one
                    // frame goes to the first, giving 4,3,3.
                    while (numInterestingFrames != interpolatePositions.Sum())
                    {
                        int indexMax = interpolatePositions.IndexOf(interpolatePositions.Max());

                        if (((numInterestingFrames - (int)interpolatePositions.Sum()) > 0))
                        {
                            interpolatePositions[indexMax] += 1;  // Add one frame where the max exists
                        }
                        else
                        {
                            interpolatePositions[indexMax] -= 1;  // Remove one frame where the max exists
                        }
                    }
                }
                else
                {
                    // When no slot earns a frame, the in-between frames are shared evenly and the
                    // remainder goes to the last slot: 10 frames over 4 slots give 2,2,2,4.
                    interpolatePositions = new List<double>(settingList.Count - 1);
                    int averageDistance = numInterestingFrames / (settingList.Count - 1);

                    for (int i = 0; i < settingList.Count - 1; i++)
                    {
                        interpolatePositions.Insert(i, averageDistance);
                    }

                    if ((averageDistance * interpolatePositions.Count) != numInterestingFrames)
                    {
                        interpolatePositions[interpolatePositions.Count - 1] +=
                            (numInterestingFrames - (averageDistance * interpolatePositions.Count));
                    }
                }
                // tempVal counts frames already inserted for earlier slots, so jumpFrame is where
                // key position i now sits in interpolatedPositions. With slot counts 2 and 3, key
                // 0 stays at 0 and key 1 has moved to 3.
                int tempVal = 0;
                int jumpFrame = -1;
                // get the count of between frames and insert them to the interpolatedPositions-list
                for (int i = 0; i < interpolatePositions.Count; i++)
                {
                    if (interpolatePositions[i] != 0)
                    {
                        // Number of 0.1 steps the value moves across this slot, truncated toward
                        // zero: from 0 to 0.2 gives 2, and from 0 to 1 gives 10.
                        int disPosX = (int)System.Math.Abs((settingList[i + 1].PositionX - 
                            settingList[i].PositionX) / 0.1);

                        int disPosZ = (int)System.Math.Abs((settingList[i + 1].PositionZ - 
                            settingList[i].PositionZ) / 0.1);

                        int disPosZScale = (int)System.Math.Abs((settingList[i + 1].PositionZScaling - 
                            settingList[i].PositionZScaling) / 0.1);

                        int disPosZoom = (int)System.Math.Abs((settingList[i + 1].PositionZoom - 
                            settingList[i].PositionZoom) / 0.1);

                        int disPosTime = (int)System.Math.Abs((settingList[i + 1].PositionTime - 
                            settingList[i].PositionTime) / 0.1);

                        // A value needing more 0.1 steps than the slot has frames is capped at
                        // frames plus one. Its steps then spread across the whole slot, and the
                        // last in-between stays short of the next key: from 0 to 1 over 4 frames,
                        // 10 is capped to 5.
                        if (disPosX > interpolatePositions[i])
                        {
                            disPosX = (int)interpolatePositions[i] + 1;
                        }

                        if (disPosZ > interpolatePositions[i])
                        {
                            disPosZ = (int)interpolatePositions[i] + 1;
                        }

                        if (disPosZScale > interpolatePositions[i])
                        {
                            disPosZScale = (int)interpolatePositions[i] + 1;
                        }

                        if (disPosZoom > interpolatePositions[i])
                        {
                            disPosZoom = (int)interpolatePositions[i] + 1;
                        }

                        if (disPosTime > interpolatePositions[i])
                        {
                            disPosTime = (int)interpolatePositions[i] + 1;
                        }

                        // don't calculate jumpFrame if i = 0
                        if (i != 0)
                        {
                            tempVal = (int)interpolatePositions.Take(i).Sum();
                        }

                        jumpFrame = i != 0 ? i + tempVal : i;

                        // Both neighbours are taken before inserting, so later insertions do not
                        // shift which positions they refer to.
                        Position fromPosition = interpolatedPositions[jumpFrame];
                        Position toPosition = interpolatedPositions[jumpFrame + 1];

                        for (int j = 1; j < interpolatePositions[i] + 1; j++)
                        {
                            Position posInterpolate = new Position();

                            if (disPosX != 0)
                            {
                                // The step counter falls by one as j rises by one, so the divisor
                                // stays at the counter's starting value D. The value moves by (to
                                // - from) / D per frame until D frames are used, then holds at the
                                // target. From 0 to 1 with D 5 over 4 frames gives 0.2, 0.4, 0.6,
                                // 0.8; from 0 to 0.2 with D 2 gives 0.1, 0.2, 0.2, 0.2.
                                posInterpolate.PositionX = (fromPosition.PositionX) + (j) * (toPosition.PositionX - fromPosition.PositionX) / ((disPosX + j) - 1);
                                disPosX--;
                            }
                            else
                            {
                                posInterpolate.PositionX = toPosition.PositionX;
                            }

                            if (disPosZ != 0)
                            {
                                posInterpolate.PositionZ = (fromPosition.PositionZ) + (j) * (toPosition.PositionZ - fromPosition.PositionZ) / ((disPosZ + j) - 1);
                                disPosZ--;
                            }
                            else
                            {
                                posInterpolate.PositionZ = toPosition.PositionZ;
                            }

                            if (disPosZoom != 0)
                            {
                                posInterpolate.PositionZoom = (fromPosition.PositionZoom) + (j) * (toPosition.PositionZoom - fromPosition.PositionZoom) / ((disPosZoom + j) - 1);
                                disPosZoom--;
                            }
                            else
                            {
                                posInterpolate.PositionZoom = toPosition.PositionZoom;
                            }

                            if (disPosTime != 0)
                            {
                                posInterpolate.PositionTime = (fromPosition.PositionTime) + (j) * (toPosition.PositionTime - fromPosition.PositionTime) / ((disPosTime + j) - 1);
                                disPosTime--;
                            }
                            else
                            {
                                posInterpolate.PositionTime = toPosition.PositionTime;
                            }

                            if (disPosZScale != 0)
                            {
                                posInterpolate.PositionZScaling = (fromPosition.PositionZScaling) + (j) * (toPosition.PositionZScaling - fromPosition.PositionZScaling) / ((disPosZScale + j) - 1);
                                disPosZScale--;
                            }
                            else
                            {
                                posInterpolate.PositionZScaling = toPosition.PositionZScaling;
                            }

                            posInterpolate.PositionAmbient = j * (toPosition.PositionAmbient - fromPosition.PositionAmbient) / (interpolatePositions[i] + 1);
                            posInterpolate.PositionAmbient = posInterpolate.PositionAmbient != 0 ? (posInterpolate.PositionAmbient + fromPosition.PositionAmbient) : toPosition.PositionAmbient;

                            posInterpolate.PositionShininess = j * (toPosition.PositionShininess - fromPosition.PositionShininess) / (interpolatePositions[i] + 1);
                            posInterpolate.PositionShininess = posInterpolate.PositionShininess != 0 ? (posInterpolate.PositionShininess + fromPosition.PositionShininess) : toPosition.PositionShininess;

                            posInterpolate.PositionSpecular = j * (toPosition.PositionSpecular - fromPosition.PositionSpecular) / (interpolatePositions[i] + 1);
                            posInterpolate.PositionSpecular = posInterpolate.PositionSpecular != 0 ? (posInterpolate.PositionSpecular + fromPosition.PositionSpecular) : toPosition.PositionSpecular;

                            posInterpolate.PositionLightHeight = j * (toPosition.PositionLightHeight - fromPosition.PositionLightHeight) / (interpolatePositions[i] + 1);
                            posInterpolate.PositionLightHeight = posInterpolate.PositionLightHeight != 0 ? (posInterpolate.PositionLightHeight + fromPosition.PositionLightHeight) : toPosition.PositionLightHeight;

                            // Inserting at jumpFrame + j keeps the new positions in order between
                            // the two neighbouring key positions.
                            interpolatedPositions.Insert(jumpFrame + j, posInterpolate);
                        }
                    }
                }
            }
        }

        #endregion
    }
}
