/*
 * Holds the measurements of one 3D view, keeps their identifiers unique and chooses the color for
 * the next one. Every inserted measurable has its Modified event relayed through this collection's
 * Modified, and removals unsubscribe it again, so listeners need one subscription for all changes.
 * Auto colors come from a fixed-seed Random and a hue that cycles through six base hues, each
 * jittered within its sixth of the color circle. Visibility combines a stored flag with the render
 * mode's supported features. LoadFromXml and SaveToXml keep the measurables in an "Elements"
 * container, each written through its own WriteElement.
 */
namespace CyriTix.ViewModels
{
    using Zenlelio.Micro;
    using Zenlelio.Micro.Reflection;
    using System;
    using System.Collections.ObjectModel;
    using System.Data;
    using System.IO;
    using System.Linq;
    using System.Runtime.Serialization.Formatters.Binary;
    using System.Windows.Media;
    using System.Xml;
    using System.Xml.Schema;
    using System.Xml.Serialization;

    using Zenlelio.Micro.Reflection;
    using Zenlelio.Micro.Utilities;

    /// <summary>Defines a collection of <see cref="Render3dMeasurable"/> objects.</summary>
    [XmlRoot("Measurables", Namespace = "http://www.zenlelio.example/micro/imaging/view/3D/2011")]
    public class Render3dMeasurableCollection : ObservableCollection<Render3dMeasurable>, IXmlSerializableElement,
        IXmlSerializable, ICloneable, IXPersistable
    {
        /// <summary>The default XML element name for this class.</summary>
        public const string XmlElementName = "Measurables";

        /// <summary>Visibility XML element name.</summary>
        private const string VisibilityXmlElementName = "Visibility";

        /// <summary>A random number generator, which is used to generate auto colors.</summary>
        private readonly Random rnd;

        /// <summary>The color to use for the next measurable.</summary>
        private Color color = new HslColor(0f, 0.9f, 0.5f).ToColor();

        /// <summary>The hue to use for the next measurable.</summary>
        private Hue hue;

        /// <summary>The index of the manipulatable item.</summary>
        private int currentIndex = -1;

        /// <summary>A value indicating whether the measurement objects are visible in this instance.</summary>
        private bool isVisible;

        /// <summary>A value indicating whether the current tool remains active after placing a cursor.</summary>
        private bool isKeepToolEnabled;

        /// <summary>A value indicating whether the measurements are displayed with their length or area.</summary>
        private bool isTextVisible;

        /// <summary>A value indicating whether the measurements shall be drawn always on top of the overlay.</summary>
        private bool drawOnTop;

        /// <summary>A value indicating whether the color of newly created measurements shall be automatically
        ///   assigned.</summary>
        private bool isAutoColor;

        /// <summary>Backing object for <see cref="RenderMode"/>.</summary>
        private Render3dMode mode;

        /// <summary>Initializes a new instance of the <see cref="Render3dMeasurableCollection"/> class.</summary>
        public Render3dMeasurableCollection()
        {
            // The fixed seed gives every new collection the same sequence of auto colors.
            this.rnd = new Random(int.MaxValue);
            // The field initializer runs before this line, so the first auto color is derived from
            // that saturated starting color with the hue at Red, the default value of the Hue
            // enum.
            this.color = this.GetAutoColorCore();
        }

        /// <summary>A copy constructor.</summary>
        /// <param name="other">Another instance to copy the properties from.</param>
        protected Render3dMeasurableCollection(Render3dMeasurableCollection other)
        {
            // This constructor doesn't chain to the public one, so every field, including the
            // random generator, is copied by hand.
            this.mode = other.mode;
            this.isVisible = other.isVisible;
            this.isKeepToolEnabled = other.isKeepToolEnabled;
            this.isTextVisible = other.isTextVisible;
            this.drawOnTop = other.drawOnTop;
            this.color = other.color;
            this.isAutoColor = other.isAutoColor;
            this.hue = other.hue;
            // A serialized copy of the generator continues from the same point in its sequence as
            // the original, so the clone proposes the same next colors without sharing state with
            // it.
            this.rnd = (Random)Clone(other.rnd);

            // Copy all items
            foreach (var item in other)
            {
                // Items are cloned rather than shared; each clone keeps the identifier of its
                // source and is subscribed to by this collection through InsertItem.
                this.Add(item.Clone());
            }

            this.currentIndex = other.currentIndex;
        }

        /// <summary>Triggers when the collection changes.</summary>
        public event EventHandler Modified;

        /// <summary>Gets or sets the index of the item that can be manipulated.</summary>
        /// <value>The interactable item index. This item can be moved by an input cursor.</value>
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
                // Valid values are -1 for no selection up to Count - 1.
                if (value < -1 || value >= this.Count)
                {
                    throw new ArgumentOutOfRangeException("value");
                }

                if (this.currentIndex != value)
                {
                    this.currentIndex = value;
                    this.OnPropertyChanged("CurrentIndex");
                    this.OnPropertyChanged("CurrentItem");
                }
            }
        }

        /// <summary>Gets or sets the current item from the collection.</summary>
        /// <value>The interactable item. This item can be moved by an input cursor.</value>
        /// <remarks>The value is <see langword="null"/> when there is no editable item.</remarks>
        /// <exception cref="ArgumentException"><paramref name="value"/> is not in the collection.</exception>
        public Render3dMeasurable CurrentItem
        {
            get
            {
                if (this.CurrentIndex != -1)
                {
                    return this[this.CurrentIndex];
                }

                return null;
            }

            set
            {
                // Null clears the selection instead of being looked up.
                if (value == null)
                {
                    this.CurrentIndex = -1;
                    return;
                }

                // IndexOf finds the item by equality, so the value must be an item held by this
                // collection; anything else throws.
                var index = this.IndexOf(value);
                if (index == -1)
                {
                    throw new ArgumentException("CurrentItem must be an item in the collection.");
                }

                this.CurrentIndex = index;
            }
        }

        /// <summary>Gets or sets the color to use for the next measurable.</summary>
        public Color NextColor
        {
            get
            {
                return this.color;
            }

            set
            {
                var oldValue = this.color;
                var newValue = value;
                if (oldValue != newValue)
                {
                    this.color = newValue;
                    this.OnPropertyChanged("NextColor");
                }
            }
        }

        /// <summary>Gets or sets a value indicating whether the color of newly created measurements shall be
        ///   automatically assigned.</summary>
        /// <value><see langword="true"/> if the color of newly created measurements is automatically assigned,
        ///   otherwise <see langword="false"/>.</value>
        public bool IsAutoColor
        {
            get
            {
                return this.isAutoColor;
            }

            set
            {
                // The XOR is true only when the value differs from the stored one.
                if (this.isAutoColor ^ value)
                {
                    this.isAutoColor = value;
                    if (value)
                    {
                        // Turning auto color on replaces the next color at once, so the next
                        // measurable doesn't reuse a color picked by hand.
                        this.NextColor = this.GetAutoColor();
                    }

                    this.OnPropertyChanged("IsAutoColor");
                }
            }
        }

        /// <summary>Gets or sets a value indicating whether to keep the current measurement tool active after the user
        ///   has finished creating the shape.</summary>
        /// <value>
        ///   <see langword="true"/> if the tool stays active, otherwise <see langword="false"/>.</value>
        public bool IsKeepToolEnabled
        {
            get
            {
                return this.isKeepToolEnabled;
            }

            set
            {
                var oldValue = this.IsKeepToolEnabled;
                var newValue = value;
                if (oldValue != newValue)
                {
                    this.isKeepToolEnabled = newValue;
                    this.OnPropertyChanged("IsKeepToolEnabled");
                }
            }
        }

        /// <summary>Gets or sets a value indicating whether to display the length of lines or area of polygons.</summary>
        /// <value>
        ///   <see langword="true"/> if the measurements are displayed with length or area, otherwise <see langword="false"/>.</value>
        public bool IsTextVisible
        {
            get
            {
                return this.isTextVisible;
            }

            set
            {
                var oldValue = this.IsTextVisible;
                var newValue = value;
                if (oldValue != newValue)
                {
                    this.isTextVisible = newValue;
                    this.OnPropertyChanged("IsTextVisible");
                }
            }
        }

        /// <summary>Gets or sets a value indicating whether the measurements shall be drawn always on top of the measured points.</summary>
        /// <value><see langword="true"/> if the measurements are drawn always on top of the measured points,
        ///   otherwise <see langword="false"/>.</value>
        public bool IsDrawOnTopEnabled
        {
            get
            {
                return this.drawOnTop;
            }

            set
            {
                var oldValue = this.IsDrawOnTopEnabled;
                var newValue = value;
                // The XOR is true only when the value changes.
                if (oldValue ^ newValue)
                {
                    this.drawOnTop = newValue;
                    this.OnPropertyChanged("IsDrawOnTopEnabled");
                }
            }
        }

        /// <summary>Gets or sets a value indicating whether this measurable collection is visible.</summary>
        /// <value>
        ///   <see langword="true"/> if the objects of the collection are visible, otherwise <see langword="false"/>.</value>
        /// <remarks>
        ///   <para>The value depends on <see cref="RenderMode"/>. The underlying property of this collection is set,
        ///   but alternatively this member returns <see langword="false"/> if the rendering mode doesn't support the
        ///   <see cref="Render3dFeatures.Measurement"/> feature.</para>
        ///  </remarks>
        public bool IsVisible
        {
            get
            {
                // A mode of None counts as supporting measurements; otherwise the mode must report
                // the Measurement feature, and the stored flag must also be set.
                return this.isVisible
                       && (this.mode == Render3dMode.None
                           || (this.mode.GetSupportedFeatures() & Render3dFeatures.Measurement) != 0);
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

        /// <summary>Gets or sets the render mode of the associated overlay.</summary>
        public Render3dMode RenderMode
        {
            get
            {
                return this.mode;
            }

            set
            {
                // The effective visibility is read before and after the mode changes, and
                // IsVisible is announced only when it actually flips.
                if (value != this.RenderMode)
                {
                    var old = this.IsVisible;
                    this.mode = value;
                    if (this.IsVisible ^ old)
                    {
                        this.OnPropertyChanged("IsVisible");
                    }
                }
            }
        }

        /// <summary>Creates a copy of this instance.</summary>
        /// <returns>A copy of this instance.</returns>
        object ICloneable.Clone()
        {
            return this.Clone();
        }

        /// <summary>Creates a copy of this instance.</summary>
        /// <returns>A copy of this instance.</returns>
        public virtual Render3dMeasurableCollection Clone()
        {
            return new Render3dMeasurableCollection(this);
        }

        /// <summary>Writes a representation of the measurement to the specified stream.</summary>
        /// <param name="writer">The XML writer.</param>
        /// <exception cref="ArgumentNullException"><paramref name="writer"/> is <see langword="null"/>.</exception>
        public void WriteElement(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            // The measurables are written inside a "Layer" element through a GraphicLayer3D built
            // from this collection.
            writer.WriteStartElement("Layer");
            new GraphicLayer3D(this).WriteXmlContent(writer);
            writer.WriteEndElement();
        }

        /// <summary>This method is reserved and should not be used.</summary>
        /// <returns>Returns null.</returns>
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>Generates an object from its XML representation.</summary>
        /// <param name="reader">The <see cref="T:System.Xml.XmlReader" /> stream from which the object is deserialized.</param>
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

        /// <summary>Reads the measurement from an XML element.</summary>
        /// <param name="st">An XML storage.</param>
        public void LoadFromXml(IXStorage st)
        {
            // Read visibility
            this.IsVisible = st.GetElementValue(VisibilityXmlElementName, "Visible") == "Visible";

            // Read measurements
            this.Clear();
            // A missing Visibility element defaults to visible. The collection has already been
            // cleared at this point, which unsubscribes the old items, so a missing Elements
            // container leaves it empty.
            var container = st.GetElement("Elements");
            if (container != null)
            {
                var children = container.GetElements();
                foreach (var child in children)
                {
                    // Children whose name or identifier can't be read give null and are skipped; a
                    // child repeating an identifier already loaded makes InsertItem throw.
                    var measurable = Render3dMeasurable.ReadElement(child);
                    if (measurable != null)
                    {
                        this.Add(measurable);
                    }
                }
            }
        }

        /// <summary>Saves the measurement to an XML element.</summary>
        /// <param name="st">An XML storage.</param>
        public void SaveToXml(IXStorage st)
        {
            // Write visibility
            st.SetElementValue(VisibilityXmlElementName, this.IsVisible ? "Visible" : "Hidden");

            // Write measurements
            if (this.Count == 0)
            {
                // An empty collection drops the container, so a later load finds no Elements and
                // stays empty.
                st.RemoveElement("Elements");
                return;
            }

            // An existing container is reused and emptied, so saving twice to the same storage
            // doesn't duplicate the measurables.
            var container = st.GetElement("Elements");
            if (container == null)
            {
                container = st.AddElement("Elements");
            }
            else
            {
                container.RemoveNodes();
            }

            var actualItems = this.Where(item => item != null);
            foreach (var viewModel in actualItems)
            {
                // Each measurable writes its own child element; shapes with too few points are
                // left out by WriteElement.
                viewModel.WriteElement(container);
            }
        }

        /// <summary>Adds a new measurable to this instance.</summary>
        /// <param name="tool">The tool to use with the added measurable.</param>
        /// <returns>The added measurable.</returns>
        public Render3dMeasurable AddMeasurable(Render3dMeasurementTool tool)
        {
            // The new measurable gets the smallest identifier not in use.
            var result = new Render3dMeasurable(this.GetNextIdentifier(), tool);
            // The color is taken before the next one is chosen, so NextColor always shows the
            // color the next measurable will get.
            result.Color = this.NextColor;
            if (this.IsAutoColor)
            {
                this.NextColor = this.GetAutoColor();
            }

            // Adding goes through InsertItem, which subscribes to the item and selects it as the
            // current item.
            this.Add(result);
            return result;
        }

        /// <summary>Returns the measurement by an identifier.</summary>
        /// <param name="identifier">The identifier of a measurement.</param>
        /// <returns>The <see cref="Render3dMeasurable"/> with the specified <paramref name="identifier"/> or
        ///   <see langword="null"/>, if the identifier cannot be found.</returns>
        public Render3dMeasurable GetItemById(int identifier)
        {
            // Returns the first match; InsertItem and SetItem keep identifiers unique, so there is
            // at most one.
            return this.FirstOrDefault(item => item.Identifier == identifier);
        }

        /// <summary>Gets the next color to use with a new measurable.</summary>
        /// <returns>A new color for the user interface.</returns>
        protected virtual Color GetAutoColor()
        {
            // Derived collections can replace the auto color choice; both the constructor and the
            // copy path read the private core directly.
            return this.GetAutoColorCore();
        }

        /// <summary>Returns a new unique identifier.</summary>
        /// <returns>The next unique identifier.</returns>
        protected int GetNextIdentifier()
        {
            var result = 0;
            // Walks the identifiers in ascending order and stops at the first gap: for identifiers
            // 0, 1 and 3 the result is 2, for 0, 1 and 2 it is 3, and for an empty collection it
            // is 0.
            foreach (var id in this.Select(item => item.Identifier).OrderBy(id => id))
            {
                // Identifiers that don't start at 0, such as 2 and 5 loaded from XML, leave result
                // at 0 because the first one already differs.
                if (id != result)
                {
                    break;
                }

                result++;
            }

            return result;
        }

        /// <summary>Inserts an element into the collection at the specified index.</summary>
        /// <param name="index">The zero-based index at which item should be inserted.</param>
        /// <param name="item">The object to insert.</param>
        /// <exception cref="ArgumentNullException"><paramref name="item"/> is <see langword="null"/>.</exception>
        /// <exception cref="ArgumentException">An item with the same identifier already exists in the collection.
        ///   </exception>
        protected override void InsertItem(int index, Render3dMeasurable item)
        {
            // Null items are refused so that every element can be subscribed to and asked for its
            // identifier.
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            // Identifiers must be unique within the collection; adding a clone of an item that is
            // already present throws here.
            if (this.Select(element => element.Identifier).Contains(item.Identifier))
            {
                throw new ArgumentException("An item with the same identifier already exists in the collection.");
            }

            // The item must already be in the list before CurrentIndex is set, because the setter
            // checks the index against Count.
            base.InsertItem(index, item);
            // Changes made inside the item are relayed as this collection's Modified until the
            // item is removed or replaced.
            item.Modified += this.OnItemModified;
            this.OnModified();
            this.CurrentIndex = index;
        }

        /// <summary>Replaces the element at the specified index.</summary>
        /// <param name="index">The zero-based index of the element to replace.</param>
        /// <param name="item">The new value for the element at the specified index. The value can be
        ///   <see langword="null"/> for reference types.</param>
        /// <exception cref="ArgumentNullException"><paramref name="item"/> is <see langword="null"/>.</exception>
        /// <exception cref="ArgumentException">An item with the same identifier already exists at a different index in
        ///   the collection.</exception>
        protected override void SetItem(int index, Render3dMeasurable item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            // The item being replaced may share the new item's identifier, so a measurable can be
            // swapped for its own clone at the same position.
            for (var i = 0; i < this.Count; i++)
            {
                if (i != index && this[i].Identifier == item.Identifier)
                {
                    throw new ArgumentException(
                        "An item with the same identifier already exists at a different index in the collection.");
                }
            }

            // Writing the same object again (reference comparison) skips the resubscription and
            // the Modified event; the slot is only selected.
            if (this.Count <= index || this[index] != item)
            {
                var oldItem = this.Count > index ? this[index] : null;
                base.SetItem(index, item);
                // The new item is subscribed and the replaced one unsubscribed, so only items
                // still in the list report their changes.
                item.Modified += this.OnItemModified;
                if (oldItem != null)
                {
                    oldItem.Modified -= this.OnItemModified;
                }

                this.OnModified();
            }

            this.CurrentIndex = index;
        }

        /// <summary>Moves the item at the specified index to a new location in the collection.</summary>
        /// <param name="oldIndex">The zero-based index specifying the location of the item to be moved.</param>
        /// <param name="newIndex">The zero-based index specifying the new location of the item.</param>
        protected override void MoveItem(int oldIndex, int newIndex)
        {
            // Unlike the measurable's MoveItem, this raises Modified even when the positions are
            // equal.
            base.MoveItem(oldIndex, newIndex);
            this.OnModified();
            this.CurrentIndex = newIndex;
        }

        /// <summary>Removes the item at the specified index.</summary>
        /// <param name="index">The zero-based index of the item to remove.</param>
        protected override void RemoveItem(int index)
        {
            // The item is read before the base removal, because afterwards its index refers to
            // another item or to nothing.
            var item = this.Count > index ? this[index] : null;
            base.RemoveItem(index);
            if (item != null)
            {
                // Unsubscribing stops a removed measurable from raising this collection's Modified
                // if it is edited later.
                item.Modified -= this.OnItemModified;
            }

            this.OnItemsRemoved();
        }

        /// <summary>Removes all items from the collection.</summary>
        protected override void ClearItems()
        {
            if (this.Count > 0)
            {
                // A snapshot is taken because the base clear empties the list, and the items are
                // still needed to unsubscribe from them.
                var items = this.ToArray();
                base.ClearItems();
                foreach (var item in items)
                {
                    item.Modified -= this.OnItemModified;
                }

                this.OnItemsRemoved();
            }
        }

        /// <summary>Raises the PropertyChanged event.</summary>
        /// <param name="propertyName">The Name of the property that is changed.</param>
        protected void OnPropertyChanged(string propertyName)
        {
            this.OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        /// <summary>Clones the specified <paramref name="serializable">object</paramref> using a
        ///   <see cref="BinaryFormatter"/>.</summary>
        /// <param name="serializable">The serializable.</param>
        /// <returns>A copy of <paramref name="serializable"/>.</returns>
        [NotNull]
        private static object Clone(object serializable)
        {
            // BinaryFormatter needs a type marked serializable; the result is an independent deep
            // copy with the same state.
            var formatter = new BinaryFormatter();
            using (var memory = new MemoryStream())
            {
                formatter.Serialize(memory, serializable);
                memory.Flush();
                // The stream is rewound so that Deserialize reads from the start of what was just
                // written.
                memory.Position = 0;
                return formatter.Deserialize(memory);
            }
        }

        /// <summary>Gets the next color to use with a new measurable.</summary>
        /// <returns>A new color for the user interface.</returns>
        private Color GetAutoColorCore()
        {
            // The new color is derived from the current next color, so its saturation and
            // lightness carry over within the limits below.
            var hsl = (HslColor)this.color;
            // Saturation is raised to at least 0.5 so auto colors don't turn gray.
            if (hsl.Saturation < 0.5)
            {
                hsl.Saturation = 0.5F;
            }

            // Lightness is kept between 0.3 and 0.7, away from black and white.
            if (hsl.Lightness < 0.3)
            {
                hsl.Lightness = 0.3F;
            }
            else if (hsl.Lightness > 0.7)
            {
                hsl.Lightness = 0.7F;
            }

            // The enum holds degrees, and dividing by 360 sets the hue as a fraction of the
            // circle: Blue (240) gives about 0.667.
            var hueDegree = (int)this.hue / 360F;
            // Next() returns a value from 0 up to but excluding int.MaxValue, so the offset is
            // from 0 up to 1/6; Blue therefore gives a hue from about 0.667 up to 0.833, inside
            // its sixth of the circle.
            hsl.Hue = hueDegree + this.rnd.Next() / 6F / Int32.MaxValue;
            // The base hue steps Red, Green, Blue, Yellow, Magenta, Cyan and back to Red, so
            // consecutive measurements get clearly different hues.
            switch (this.hue)
            {
                case Hue.Red:
                    this.hue = Hue.Green;
                    break;
                case Hue.Yellow:
                    this.hue = Hue.Magenta;
                    break;
                case Hue.Green:
                    this.hue = Hue.Blue;
                    break;
                case Hue.Cyan:
                    this.hue = Hue.Red;
                    break;
                case Hue.Blue:
                    this.hue = Hue.Yellow;
                    break;
                case Hue.Magenta:
                    this.hue = Hue.Cyan;
                    break;
            }

            return hsl.ToColor();
        }

        /// <summary>Called when an item is removed from the collection.</summary>
        private void OnItemsRemoved()
        {
            // If the selected item was at or beyond the new end of the list, the selection is
            // cleared; removing an earlier item leaves the index unchanged.
            this.OnModified();
            if (this.CurrentIndex >= this.Count)
            {
                this.CurrentIndex = -1;
            }
        }

        /// <summary>Called when the properties of an item in the collection are changed.</summary>
        /// <param name="sender">The event source.</param>
        /// <param name="e">The event arguments.</param>
        private void OnItemModified(object sender, EventArgs e)
        {
            // Relays edits inside a measurable (points, color, name, visibility) as a change of
            // the whole collection.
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

        /// <summary>Defines the base color of measurements.</summary>
        private enum Hue
        {
            /// <summary>Red.</summary>
            Red = 0 * 360 / 6,

            /// <summary>Yellow.</summary>
            Yellow = 1 * 360 / 6,

            /// <summary>Green.</summary>
            Green = 2 * 360 / 6,

            /// <summary>Cyan.</summary>
            Cyan = 3 * 360 / 6,

            /// <summary>Blue.</summary>
            Blue = 4 * 360 / 6,

            /// <summary>Magenta.</summary>
            Magenta = 5 * 360 / 6
        }
    }
}
