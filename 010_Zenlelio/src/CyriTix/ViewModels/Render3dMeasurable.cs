/*
 * Holds the points of one drawn measurement (angle, line, polyline or polygon) as an observable
 * list and derives its length and angle from them. Point changes go through the overridden
 * InsertItem, SetItem, MoveItem, RemoveItem and ClearItems, which enforce the tool's point limit,
 * move the selected index and raise Modified. Property setters raise PropertyChanged only on a
 * real change and also raise Modified, so a single Modified subscription sees every edit.
 * LoadFromXml and SaveToXml map the shape to an element named after the tool with a "3D" suffix,
 * and ReadElement relies on that suffix to recover the tool.
 */
namespace CyriTix.ViewModels
{
    using Zenlelio.Micro;
    using Zenlelio.Micro.Reflection;
    using System;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Text;
    using System.Windows.Media;
    using System.Windows.Media.Media3D;
    using System.Xml;
    using System.Xml.Schema;
    using System.Xml.Serialization;

    using Zenlelio.Micro.Reflection;

    /// <summary>Defines the information about measurements displayed in 3D.</summary>
    public sealed class Render3dMeasurable : ObservableCollection<Point3D>, IXmlSerializableElement, IXmlSerializable,
        IXPersistable, ICloneable
    {
        /// <summary>The tool (shape) used to create the measurement.</summary>
        private readonly Render3dMeasurementTool tool;

        /// <summary>An application wide unique identifier of the <see cref="Render3dMeasurable"/>.</summary>
        private readonly int identifier;

        /// <summary>The color of the measurement object.</summary>
        private Color color = Colors.White;

        /// <summary>A value indicating whether this object is visible.</summary>
        private bool isVisible = true;

        /// <summary>The index of the point in the collection that is currently selected for manipulation.</summary>
        private int currentIndex = -1;

        /// <summary>Private backing object for custom rendering information.</summary>
        private object rendererData;

        /// <summary>Private backing object for the name of this instance.</summary>
        private string name;

        /// <summary>Initializes a new instance of the <see cref="Render3dMeasurable"/> class.</summary>
        /// <param name="identifier">An application wide unique identifier of the <see cref="Render3dMeasurable"/>.</param>
        /// <param name="tool">The tool (shape) used to create the measurement.</param>
        /// <exception cref="ArgumentException">
        ///   <para><paramref name="tool"/> isn't <see cref="Render3dMeasurementTool.Angle"/>,
        ///   <see cref="Render3dMeasurementTool.Line"/>, <see cref="Render3dMeasurementTool.Polyline"/> or
        ///   <see cref="Render3dMeasurementTool.Polygon"/>.</para>
        /// </exception>
        public Render3dMeasurable(int identifier, Render3dMeasurementTool tool)
        {
            // Only the four drawable tools are accepted; any other value throws before a field is
            // set, so every instance has a known tool and a defined point limit.
            switch (tool)
            {
                case Render3dMeasurementTool.Angle:
                case Render3dMeasurementTool.Line:
                case Render3dMeasurementTool.Polyline:
                case Render3dMeasurementTool.Polygon:
                    this.identifier = identifier;
                    this.tool = tool;
                    // Length is computed from the points on every read, so each collection change
                    // (add, replace, move, remove, clear) must announce a new Length to bound
                    // views.
                    this.CollectionChanged +=
                        (sender, e) => this.OnPropertyChanged("Length");
                    break;

                default:
                    throw new ArgumentException("Cannot create a Measurable with the " + tool + " tool.");
            }
        }

        /// <summary>A copy constructor.</summary>
        /// <param name="other">The measurable to copy.</param>
        private Render3dMeasurable(Render3dMeasurable other)
            : this(other.identifier, other.tool)
        {
            // The identifier is copied unchanged, so the parent collection's duplicate identifier
            // check rejects a clone added beside its original; the Modified subscribers aren't
            // copied because the event belongs to each instance.
            this.color = other.color;
            this.isVisible = other.isVisible;
            this.name = other.name;

            // Copy the collection.
            foreach (var item in other)
            {
                // Each Add runs through InsertItem, so the copy gets the same point limit check
                // and Modified notifications as any other insert.
                this.Add(item);
            }

            this.currentIndex = other.currentIndex;
        }

        /// <summary>Triggers when the measurable is changed.</summary>
        public event EventHandler Modified;

        /// <summary>Gets or sets the index of the item, which can be manipulated.</summary>
        /// <value>
        ///   <para>The interactable item index.</para>
        ///   <para>This item can be moved by an input cursor.</para>
        /// </value>
        /// <remarks>The index is -1 when there is no editable item.</remarks>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="value"/> is less than -1 or not in the range
        ///   of the collection.</exception>
        public int CurrentIndex
        {
            get
            {
                return this.currentIndex;
            }

            set
            {
                // Valid values are -1 (nothing selected) up to Count - 1; with three points, -1,
                // 0, 1 and 2 are accepted and 3 throws.
                if (value < -1 || value >= this.Count)
                {
                    throw new ArgumentOutOfRangeException("value");
                }

                // Both CurrentIndex and the derived CurrentItem are announced, because CurrentItem
                // has no field of its own.
                if (this.currentIndex != value)
                {
                    this.currentIndex = value;
                    this.OnPropertyChanged("CurrentIndex");
                    this.OnPropertyChanged("CurrentItem");
                }
            }
        }

        /// <summary>Gets the current item from the collection.</summary>
        /// <value>The current object from the collection.</value>
        /// <remarks>Returns null if the collection is empty or there is no selected item.</remarks>
        public Point3D? CurrentItem
        {
            get
            {
                // CurrentIndex is kept within the list by the setter, RemoveItem and ClearItems, so
                // the indexer here gets a valid position whenever the index isn't -1.
                if (this.CurrentIndex != -1)
                {
                    return this[this.CurrentIndex];
                }

                return null;
            }
        }

        /// <summary>Gets or sets custom rendering information.</summary>
        /// <value>Rendering information, which a renderer assigns or reads from while drawing.</value>
        [CanBeNull]
        public object RendererData
        {
            get
            {
                return this.rendererData;
            }

            set
            {
                var oldValue = this.rendererData;
                var newValue = value;
                // The values are of type object, so this is a reference comparison; a different
                // object with equal content still counts as a change.
                if (oldValue != newValue)
                {
                    this.rendererData = newValue;
                    this.OnPropertyChanged("RendererData");
                    this.OnModified();
                }
            }
        }

        /// <summary>Gets an application wide unique identifier of the <see cref="Render3dMeasurable"/>.</summary>
        public int Identifier
        {
            get
            {
                return this.identifier;
            }
        }

        /// <summary>Gets or sets the user defined name of the measurement.</summary>
        /// <value>The user defined name of the measurement. If no name is assigned the method returns the localized
        ///   name of <see cref="Tool"/>.</value>
        [NotNull]
        public string Name
        {
            get
            {
                // A null name means none was assigned, and the localized tool name is shown
                // instead; SaveToXml writes a name only when this field is set.
                return this.name ?? this.Tool.ToLocalizedString();
            }

            set
            {
                // The comparison uses the public Name, which includes the fallback; assigning the
                // localized tool name while no name is set changes nothing and leaves the field
                // null.
                var oldValue = this.Name;
                var newValue = value;
                if (oldValue != newValue)
                {
                    this.name = newValue;
                    this.OnPropertyChanged("Name");
                    this.OnModified();
                }
            }
        }

        /// <summary>Gets the tool (shape) used to create the measurement.</summary>
        public Render3dMeasurementTool Tool
        {
            get
            {
                return this.tool;
            }
        }

        /// <summary>Gets the measured perimeter length in millimeters.</summary>
        /// <value>The measured perimeter length in millimeters.</value>
        /// <remarks>Returns 0 if there are less than two points. The perimeter includes the closing line of
        ///   polygons.</remarks>
        public double Length
        {
            get
            {
                // Adds up the distances between consecutive points; for a line from (0,0,0) to
                // (3,4,0) the result is 5.
                var perimeter = 0d;
                for (var i = 1; i < this.Count; i++)
                {
                    perimeter += (this[i] - this[i - 1]).Length;
                }

                // Polygons also add the edge from the last point back to the first: the triangle
                // (0,0,0), (3,0,0), (3,4,0) gives 3 + 4 + 5 = 12. With one point the loop and this
                // step add nothing.
                if (this.IsClosed && this.Count > 1)
                {
                    perimeter += (this[0] - this[this.Count - 1]).Length;
                }

                return perimeter;
            }
        }

        /// <summary>Gets the measured angle between two lines in degrees.</summary>
        /// <value>The measured angle in degrees, or NaN if this instance has less than three points or the tool isn't
        ///   <see cref="Render3dMeasurementTool.Angle"/>.</value>
        /// <remarks>The first point is the start of the first line, the second point is the common point of the two
        ///   lines and the third points is the end of the second line.</remarks>
        public double Angle
        {
            get
            {
                // Check if enough points are available
                if (this.Count < 3 || this.Tool != Render3dMeasurementTool.Angle)
                {
                    return Double.NaN;
                }

                // Both vectors start at the middle point, and Vector3D.AngleBetween returns
                // degrees: for (1,0,0), (0,0,0), (0,1,0) the result is 90.
                return Vector3D.AngleBetween(this[0] - this[1], this[2] - this[1]);
            }
        }

        /// <summary>Gets or sets the color of this object.</summary>
        /// <value>The color of this object.</value>
        public Color Color
        {
            get
            {
                return this.color;
            }

            set
            {
                var oldValue = this.color;
                var newValue = value;
                // Modified is raised as well as PropertyChanged so that the owning collection
                // relays the change and the stored state is known to differ.
                if (oldValue != newValue)
                {
                    this.color = newValue;
                    this.OnPropertyChanged("Color");
                    this.OnModified();
                }
            }
        }

        /// <summary>Gets or sets a value indicating whether to display this measurable.</summary>
        /// <value>
        ///   <see langword="true"/> if visible, otherwise <see langword="false"/>.</value>
        public bool IsVisible
        {
            get
            {
                return this.isVisible;
            }

            set
            {
                var oldValue = this.isVisible;
                var newValue = value;
                if (oldValue != newValue)
                {
                    this.isVisible = newValue;
                    this.OnPropertyChanged("IsVisible");
                    this.OnModified();
                }
            }
        }

        /// <summary>Gets a value indicating whether the last point is connected with first.</summary>
        /// <value>
        ///   <see langword="true"/> if this instance represents a polygon, otherwise <see langword="false"/>.</value>
        private bool IsClosed
        {
            get
            {
                // Only polygons are treated as closed; this decides whether Length includes the
                // closing edge.
                return this.Tool == Render3dMeasurementTool.Polygon;
            }
        }

        /// <summary>Reads a <see cref="Render3dMeasurable"/> from a measurement Xml element.</summary>
        /// <param name="st">A Xml storage, where the name of the element is of <see cref="Render3dMeasurementTool"/> and
        ///   the first attribute contains the identifier.</param>
        /// <returns>The instantiated <see cref="Render3dMeasurable"/> or <see langword="null"/>, if the name can't be
        ///   recognized as a type of <see cref="Render3dMeasurementTool"/>.</returns>
        public static Render3dMeasurable ReadElement(IXStorage st)
        {
            Render3dMeasurable result = null;
            // Element names are the tool name followed by "3D" (see GetXmlElementName), so the
            // last two characters are dropped: "Polygon3D" becomes "Polygon". Names shorter than
            // two characters become an empty string, which doesn't parse.
            var name = st.Name.Trim();
            var toolName = name.Substring(0, Math.Max(0, name.Length - 2));
            Render3dMeasurementTool tool;
            if (Enum.TryParse(toolName, out tool))
            {
                // A missing Id attribute yields -1, and any negative identifier makes the element
                // count as unreadable, so null is returned and nothing is created.
                var identifier = st.GetAttributeValue("Id", -1);
                if (identifier >= 0)
                {
                    result = new Render3dMeasurable(identifier, tool);
                    result.LoadFromXml(st);
                }
            }

            return result;
        }

        /// <summary>Loads the properties from a Xml measurement element.</summary>
        /// <param name="st">A Xml storage, where the name of the element is of <see cref="Render3dMeasurementTool"/> and
        ///   the first attribute contains the identifier.</param>
        /// <exception cref="ArgumentNullException"><paramref name="st"/> is <see langword="null"/>.</exception>
        public void LoadFromXml(IXStorage st)
        {
            if (st == null)
            {
                throw new ArgumentNullException("st");
            }

            // Read attributes
            var attr = st.GetElement("Attributes");
            if (attr != null)
            {
                // Only the exact text "Visible" makes the shape visible; any other value hides it,
                // and a missing element keeps the current setting.
                var text = attr.GetElementValue("Visibility");
                if (text != null)
                {
                    this.IsVisible = text == "Visible";
                }

                // Read color
                text = attr.GetElementValue("Stroke");
                if (text != null)
                {
                    // ColorConverter accepts the "#AARRGGBB" text that SaveToXml writes; a result
                    // that isn't a Color leaves the current color unchanged.
                    var brush = ColorConverter.ConvertFromString(text);
                    if (brush is Color)
                    {
                        this.Color = (Color)brush;
                    }
                }

                // Read name
                text = attr.GetElementValue("Name");
                // Blank or whitespace names are ignored, so the shape keeps its tool name
                // fallback.
                if (!String.IsNullOrWhiteSpace(text))
                {
                    this.Name = text.Trim();
                }
            }

            // Read geometry
            attr = st.GetElement("Geometry");
            if (attr != null)
            {
                // Load points
                var text = attr.GetElementValue("Points3D");
                if (text != null)
                {
                    text = text.Trim();
                    // The points are stored as whitespace separated numbers, three per point; with
                    // seven tokens two points are read and the seventh token is ignored.
                    var tokens = System.Text.RegularExpressions.Regex.Split(text, @"\s+");
                    var count = tokens.Length / 3;
                    if (count > 0)
                    {
                        // Existing points are cleared only when at least one complete point was
                        // found; an empty Points3D text leaves the current points as they are,
                        // because splitting an empty string gives one empty token and a count of
                        // 0.
                        this.Clear();
                    }

                    // Constrain the maximum number of points to not cause runtime exception, when the input is wrong.
                    var max = Math.Min(this.GetMaxPoints(), count) * 3;
                    for (var i = 0; i < max; )
                    {
                        // XmlConvert parses with the invariant XML number format, matching
                        // SaveToXml; a token that isn't a number throws and stops loading with the
                        // points read so far kept.
                        var point = new Point3D(
                            XmlConvert.ToDouble(tokens[i++]),
                            XmlConvert.ToDouble(tokens[i++]),
                            XmlConvert.ToDouble(tokens[i++]));
                        this.Add(point);
                    }
                }
            }
        }

        /// <summary>Saves the shape in the specified <paramref name="st">storage</paramref>.</summary>
        /// <param name="st">The storage to save to.</param>
        /// <exception cref="ArgumentNullException"><paramref name="st"/> is <see langword="null"/>.</exception>
        public void SaveToXml(IXStorage st)
        {
            if (st == null)
            {
                throw new ArgumentNullException("st");
            }

            // Removing the existing content first makes a repeated save replace the element
            // instead of adding a second copy of every child.
            st.RemoveNodes();

            // Write id
            st.SetAttributeValue("Id", this.Identifier);

            // Add the known features
            var child = st.AddElement("Features");
            child = child.AddElement("Feature");
            // Angle shapes are described by an Angle feature and all other tools by Length,
            // matching the two values this class can compute.
            var featureName = this.Tool == Render3dMeasurementTool.Angle ? "Angle" : "Length";
            child.AddElementValue("Name", featureName);
            child.AddElementValue("Expression", "Features." + featureName);

            // Write attributes
            child = st.AddElement("Attributes");
            child.AddElementValue("Visibility", this.IsVisible ? "Visible" : "Hidden");
            // Each channel is written as two uppercase hex digits in alpha, red, green, blue
            // order; white is saved as "#FFFFFFFF", which LoadFromXml reads back through
            // ColorConverter.
            child.AddElementValue(
                "Stroke",
                "#" + this.Color.A.ToString("X2") + this.Color.R.ToString("X2") + this.Color.G.ToString("X2")
                    + this.Color.B.ToString("X2"));
            child.AddElementValue("MeasureEnabled", "true");
            // The name is written only when one was assigned, so a shape still showing its tool
            // name loads back without a stored name.
            if (this.name != null)
            {
                child.AddElementValue("Name", this.Name);
            }

            // Write geometry
            if (this.Count > 0)
            {
                child = st.AddElement("Geometry");
                // Each point goes on its own line as "X Y Z" in XmlConvert format, the same layout
                // LoadFromXml splits on whitespace.
                var points = new StringBuilder("\n");
                foreach (var point in this)
                {
                    points.Append(XmlConvert.ToString(point.X)).Append(' ');
                    points.Append(XmlConvert.ToString(point.Y)).Append(' ');
                    points.AppendLine(XmlConvert.ToString(point.Z));
                }

                child.AddElementValue("Points3D", points.ToString());
            }
        }

        /// <summary>Writes the element.</summary>
        /// <param name="st">The parent storage.</param>
        /// <exception cref="ArgumentNullException"><paramref name="st"/> is <see langword="null"/>.</exception>
        public void WriteElement(IXStorage st)
        {
            if (st == null)
            {
                throw new ArgumentNullException("st");
            }

            // Shapes with fewer points than the tool needs (an angle with two points, a line with
            // one) are left out of the output entirely.
            if (this.Count >= this.GetMinPoints())
            {
                var child = st.AddElement(this.GetXmlElementName());
                this.SaveToXml(child);
            }
        }

        /// <summary>Writes the element.</summary>
        /// <param name="writer">The parent writer.</param>
        /// <exception cref="ArgumentNullException"><paramref name="writer"/> is <see langword="null"/>.</exception>
        public void WriteElement(System.Xml.XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            if (this.Count >= this.GetMinPoints())
            {
                // Uses the same "<Tool>3D" element name as the storage overload, so ReadElement
                // can recover the tool from either output.
                writer.WriteStartElement(this.GetXmlElementName());
                this.WriteXml(writer);
                writer.WriteEndElement();
            }
        }

        /// <summary>This method is reserved and should not be used.</summary>
        /// <returns>Returns null.</returns>
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>Generates an object from its XML representation.</summary>
        /// <param name="reader">The <see cref="T:System.Xml.XmlReader" /> stream from which the object is deserialized. </param>
        /// <exception cref="ArgumentNullException"><paramref name="reader"/> is <see langword="null"/>.</exception>
        public void ReadXml(XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            this.ReadXmlContent(reader);
        }

        /// <summary>Converts an object into its XML representation.</summary>
        /// <param name="writer">The <see cref="T:System.Xml.XmlWriter" /> stream to which the object is serialized. </param>
        /// <exception cref="ArgumentNullException"><paramref name="writer"/> is <see langword="null"/>.</exception>
        public void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            this.WriteXmlContent(writer);
        }

        /// <summary>Create a copy of the measurable.</summary>
        /// <returns>A copy of this measurable.</returns>
        object ICloneable.Clone()
        {
            return this.Clone();
        }

        /// <summary>Create a copy of the measurable.</summary>
        /// <returns>A copy of this measurable.</returns>
        public Render3dMeasurable Clone()
        {
            return new Render3dMeasurable(this);
        }

        /// <summary>Returns the name of the XML element.</summary>
        /// <returns>The name of the XML element.</returns>
        [NotNull]
        private string GetXmlElementName()
        {
            // ReadElement removes exactly these two trailing characters to get the tool name back.
            return this.Tool.ToString() + "3D";
        }

        /// <summary>Inserts an item into the collection at the specified index.</summary>
        /// <param name="index">The index of the item.</param>
        /// <param name="item">The item to insert.</param>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="index"/> is bigger than the maximum number
        ///   of points required by <see cref="Render3dMeasurable.Tool"/>.</exception>
        protected override void InsertItem(int index, Point3D item)
        {
            // Angles hold at most three points and lines two, so adding a third point to a line
            // throws here before the list changes. Insert and Add pass an index of at most Count,
            // so a full list also covers any index past the limit.
            if (this.Count >= this.GetMaxPoints())
            {
                throw new ArgumentOutOfRangeException("index");
            }

            // The angle is captured before the insert so a change can be announced; while the
            // angle is NaN the comparison is always unequal, because NaN never equals itself.
            var oldAngle = this.Angle;
            base.InsertItem(index, item);
            this.CurrentIndex = index;
            this.OnModified();
            // The angle is derived from the points, so a change in it has to be announced
            // separately from the collection change.
            if (this.Angle != oldAngle)
            {
                this.OnPropertyChanged("Angle");
            }
        }

        /// <summary>Replaces the item at the specified index.</summary>
        /// <param name="index">The index.</param>
        /// <param name="item">The new item.</param>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="index"/> is bigger than the maximum number
        ///   of points required by <see cref="Render3dMeasurable.Tool"/>.</exception>
        protected override void SetItem(int index, Point3D item)
        {
            if (index >= this.GetMaxPoints())
            {
                throw new ArgumentOutOfRangeException("index");
            }

            var oldAngle = this.Angle;
            // Writing a point equal to the current one doesn't touch the list and raises no
            // Modified, but the index below still selects that point.
            if (this.Count <= index || this[index] != item)
            {
                base.SetItem(index, item);
                this.OnModified();
            }

            // Replacing a point selects it, so a cursor dragging a point keeps that point as the
            // current item.
            this.CurrentIndex = index;
            if (this.Angle != oldAngle)
            {
                this.OnPropertyChanged("Angle");
            }
        }

        /// <summary>Moves the item at the specified index to a new location in the collection.</summary>
        /// <param name="oldIndex">The zero-based index specifying the location of the item to be moved.</param>
        /// <param name="newIndex">The zero-based index specifying the new location of the item.</param>
        protected override void MoveItem(int oldIndex, int newIndex)
        {
            // A move to the same position changes nothing in the list; only the selection is
            // updated.
            if (oldIndex != newIndex)
            {
                base.MoveItem(oldIndex, newIndex);
                this.OnModified();
            }

            // The moved point stays selected at its new position.
            this.CurrentIndex = newIndex;
        }

        /// <summary>Removes the item at the specified index.</summary>
        /// <param name="index">The zero-based index of the item to remove.</param>
        protected override void RemoveItem(int index)
        {
            // The selection is cleared first when it would fall past the new end, so handlers of
            // the CollectionChanged and Modified events raised by the base removal see a valid index.
            if (this.CurrentIndex >= this.Count - 1)
            {
                this.CurrentIndex = -1;
            }

            base.RemoveItem(index);
            this.OnModified();
        }

        /// <summary>Removes all items from the collection.</summary>
        protected override void ClearItems()
        {
            // Clearing an already empty list is skipped, so no change notification or Modified
            // event is raised for it.
            if (this.Count > 0)
            {
                this.CurrentIndex = -1;
                base.ClearItems();
                this.OnModified();
            }
        }

        /// <summary>Called when a property is changed.</summary>
        /// <param name="propertyName">The name of the property, which is changed.</param>
        private void OnPropertyChanged(string propertyName)
        {
            this.OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>Called when the collection, or the properties of a mutable item in the collection are changed.</summary>
        /// <param name="e">The event arguments.</param>
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // The base raises CollectionChanged first (and with it the Length notification), then
            // Modified follows for every kind of list change.
            base.OnCollectionChanged(e);
            this.OnModified();
        }

        /// <summary>Raises the <see cref="Modified"/> event.</summary>
        private void OnModified()
        {
            // Copying the delegate to a local keeps the null check and the call working on the
            // same list of handlers.
            var handler = this.Modified;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>Returns the minimum number points needed to draw the tool.</summary>
        /// <returns>The minimum number points needed to draw the tool.</returns>
        private int GetMinPoints()
        {
            // An angle needs three points and all other tools two; WriteElement uses this to skip
            // unfinished shapes.
            return this.Tool == Render3dMeasurementTool.Angle ? 3 : 2;
        }

        /// <summary>Returns the maximum number points needed to draw the tool.</summary>
        /// <returns>The maximum number points needed to draw the tool.</returns>
        private int GetMaxPoints()
        {
            // Polylines and polygons have no practical upper bound; int.MaxValue lets the
            // comparisons in InsertItem, SetItem and LoadFromXml pass for them.
            switch (this.Tool)
            {
                case Render3dMeasurementTool.Angle:
                    return 3;

                case Render3dMeasurementTool.Line:
                    return 2;

                default:
                    return int.MaxValue;
            }
        }
    }
}
