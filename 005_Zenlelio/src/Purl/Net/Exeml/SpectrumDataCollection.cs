/*
 * Holds a spectrum as a list of points with positive wavelengths (X) kept in ascending order, one
 * point per wavelength, and exposes it through generic and non-generic list interfaces, change
 * notification and XML serialization. Single-point edits locate their place with a binary search
 * that compares wavelengths only, so a point at an existing wavelength overwrites the stored one
 * and list indexes passed to Insert are ignored. Mutators call WritePreamble before and
 * WritePostscript after changing the data, and report changes through OnCollectionChanged, which
 * also drops the cached Maximum. GetValueAt interpolates linearly between stored points, and the
 * merge operations build a common wavelength grid from it. XML holds a wavelength list or range
 * followed by luminescence values, or absorbance values for ExtinctionDataCollection instances.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Purl.Net.Exeml {
    /// <summary>
    /// Represents a data series for a spectrum with arbitrary but strictly increasing wavelengths.
    /// </summary>
    public class SpectrumDataCollection : Element, IList<Point>, IList, IXmlSerializableElement, IXmlSerializable, INotifyCollectionChanged {

        #region Overrides

        /// <see cref="Freezable.CreateInstanceCore()"/>
        public override ExemlFreezable Clone() {
            // Copies through the protected constructor, so the clone gets its own list holding the
            // same points and the same absorbance type.
            return new SpectrumDataCollection(this);
        }

        #endregion Overrides

        #region Non-public

        /// <summary>
        /// Used by Clone. The point list is copied into a new List, so later edits to either
        /// collection leave the other alone. The absorbance type is carried over, while
        /// CollectionChanged subscribers are not copied.
        /// </summary>
        protected SpectrumDataCollection(SpectrumDataCollection other) {
            if (other == null) {
                throw new ArgumentNullException("other");
            }
            this.data = new List<Point>(other.data);
            this.absType = other.absType;
        }

        /// <summary>
        /// Helper for Add when no point has this wavelength. index is the insertion point decoded
        /// from BinarySearch and can equal Count, in which case the point is appended; one Add
        /// event carries that index.
        /// </summary>
        private void Insert(int index, Point point) {
            WritePreamble();
            if (index >= Count) {
                this.data.Add(point);
            } else {
                this.data.Insert(index, point);
            }
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, point, index));
            WritePostscript();
        }

        /// <summary>
        /// Calculates a new spectrum by evaluating a binary operation on the current and another spectrum.
        /// </summary>
        /// <param name="other">The other spectrum.</param>
        /// <param name="operation">The operation.</param>
        /// <returns>A new spectrum.</returns>
        protected Point[] CalculateMergedSpectrum(SpectrumDataCollection other, Func<double, double, double> operation) {
            if (other == null) {
                throw new ArgumentNullException("other");
            }
            if (operation == null) {
                throw new ArgumentNullException("operation");
            }
            // Union drops wavelengths present in both spectra, and Sort restores ascending order.
            // Example: this has (400,1),(600,3) and other has (500,2), so the grid is 400, 500,
            // 600. This spectrum interpolates to 2 at 500, while other reads 0 at 400 and 600
            // because GetValueAt is zero outside its range, so a sum gives
            // (400,1),(500,4),(600,3).
            var wavelengths = this.data.Select(p => p.X).Union(other.Select(p => p.X)).ToArray();
            Array.Sort(wavelengths);
            var newData = from xi in wavelengths
                          select new Point(xi, operation(this.GetValueAt(xi), other.GetValueAt(xi)));
            // ToArray evaluates the lazy query now. Callers hand the result to Reset, which clears
            // this.data first, and a lazy query run after that would read an emptied list.
            return newData.ToArray();
        }

        /// <summary>
        /// Bulk operations report one Reset event instead of an event per item.
        /// </summary>
        private void OnCollectionReset() {
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>
        /// The cached Maximum is invalidated before any handler runs, so handlers that read Maximum
        /// get a fresh value. Then CollectionChanged is raised, followed by property notifications
        /// for Count and Maximum. EmissionDataCollection subscribes to CollectionChanged to drop
        /// its cached Color.
        /// </summary>
        protected virtual void OnCollectionChanged(NotifyCollectionChangedEventArgs args) {
            this.max = null;
            if (this.CollectionChanged != null) {
                this.CollectionChanged(this, args);
            }
            OnPropertyChanged("Count");
            OnPropertyChanged("Maximum");
        }

        private static double[] ReadDoubleList(XmlReader reader) {
            reader.Read();
            reader.MoveToContent();
            var content = reader.ReadContentAsString();
            var values = content.ToDoubleList();
            reader.ReadEndElement();
            return values;
        }

        /// <summary>
        /// Returns a double array which is the same as the specified array in the beginning but has
        /// the specified length. Any following new entries are filled with NaN.
        /// </summary>
        private static double[] FillWithNaN(double[] tooShort, int length) {
            // length must be at least tooShort.Length, otherwise CopyTo throws. Example: {1, 2}
            // with length 4 gives {1, 2, NaN, NaN}.
            var longer = new double[length];
            tooShort.CopyTo(longer, 0);
            for (var i = tooShort.Length; i < length; i++) {
                longer[i] = double.NaN;
            }
            return longer;
        }

        /// <summary>
        /// A new collection starts with two points of intensity 1, at 200 and 1000, rather than
        /// empty. Reset and ReadXml with content replace them, but an empty &lt;data/&gt; element
        /// leaves them in place.
        /// </summary>
        private System.Collections.Generic.List<Point> data = new System.Collections.Generic.List<Point> {
            new Point(200.0, 1.0),
            new Point(1000.0, 1.0)
        };
        /// <summary>
        /// Cached result of Maximum. null means it must be recomputed, and OnCollectionChanged sets
        /// it back to null.
        /// </summary>
        private System.Nullable<Point> max        = null;
        /// <summary>
        /// Written and read only for ExtinctionDataCollection instances, as the type attribute of
        /// &lt;absorbance&gt;.
        /// </summary>
        private AbsorbanceType         absType;

        #endregion Non-public

        #region Public

        #region Constructor

        public SpectrumDataCollection() {

        }

        #endregion Constructor

        #region Operations

        /// <summary>
        /// spectrum1 is checked here, while spectrum2 and operation are checked inside
        /// CalculateMergedSpectrum. The result is a new T whose default points are replaced, so
        /// neither input is modified.
        /// </summary>
        public static T Merge<T>(T spectrum1, T spectrum2, Func<double, double, double> operation) where T : SpectrumDataCollection, new() {
            if (spectrum1 == null) {
                throw new ArgumentNullException("spectrum1");
            }
            var result = new T();
            result.Reset(spectrum1.CalculateMergedSpectrum(spectrum2, operation));
            return result;
        }

        public static T Sum<T>(T spectrum1, T spectrum2) where T : SpectrumDataCollection, new() {
            return Merge<T>(spectrum1, spectrum2, (y1, y2) => y1 + y2);
        }

        public static T Product<T>(T spectrum1, T spectrum2) where T : SpectrumDataCollection, new() {
            return Merge<T>(spectrum1, spectrum2, (y1, y2) => y1 * y2);
        }

        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope")]
        public void MultiplyIntensities(SpectrumDataCollection other) {
            // The merged array is fully built before Reset clears this spectrum, so the product
            // can still read this spectrum's old points.
            this.Reset(CalculateMergedSpectrum(other, (y1, y2) => y1 * y2));
        }

        /// <summary>
        /// Zero is allowed and sets every intensity to 0, while negative, NaN and infinite factors
        /// are rejected before anything changes.
        /// </summary>
        public void MultiplyIntensities(double factor) {
            if (factor < 0.0) {
                throw new ArgumentOutOfRangeException("factor", "Factor must be greater than or equal to zero.");
            }
            if (double.IsNaN(factor) || double.IsInfinity(factor)) {
                throw new ArgumentException("Factor must be a finite value.", "factor");
            }
            // ToArray materializes the scaled points before Reset clears the list being
            // enumerated. Wavelengths are unchanged, so Reset keeps the same order and the same
            // number of points.
            Reset(this.Select(p => new Point(p.X, p.Y * factor)).ToArray());
        }

        /// <summary>
        /// Adds the given spectrum to this one by adding up the y-values at each wavelength.
        /// This spectrum is changed accordingly.
        /// </summary>
        /// <param name="other">The other spectrum.</param>
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope")]
        public void AddIntensities(SpectrumDataCollection other) {
            this.Reset(CalculateMergedSpectrum(other, (y1, y2) => y1 + y2));
        }

        /// <summary>
        /// Adds the given value to all y-values of this spectrum.
        /// If the value would be negative, values less than 0 are set to 0.
        /// </summary>
        /// <param name="value">The value.</param>
        public void AddToIntensities(double value) {
            // Example: with value -0.5, intensities 0.3 and 2 become 0 and 1.5, the first clamped
            // by Math.Max.
            Reset(this.Select(p => new Point(p.X, Math.Max(0.0, p.Y + value))).ToArray());
        }

        /// <summary>
        /// Trapezoidal rule over the stored points, walking from the last point to the first. Each
        /// neighbouring pair adds its width times the sum of its two intensities, and the total is
        /// halved once at the end. Example: (400,1),(600,3) gives 200 × 4 × 0.5 = 400. Empty and
        /// single-point spectra return 0.
        /// </summary>
        public double Integrate() {
            double sum = 0;
            var i = this.data.Count;
            if (i != 0) {
                var prev = this.data[--i];
                while (i != 0) {
                    var next = this.data[--i];
                    sum += (prev.X - next.X) * (prev.Y + next.Y);
                    prev = next;
                }
                sum *= 0.5;
            }
            return sum;
        }

        #endregion Operations

        #region Properties

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public int Count {
            get {
                return this.data.Count;
            }
        }

        /// <summary>
        /// IsReadOnly and IsFixedSize both follow the frozen state inherited from Element.
        /// </summary>
        public bool IsReadOnly {
            get {
                return IsFrozen;
            }
        }

        /// <summary>
        /// Computed lazily over the whole range and cached until the next collection change. See
        /// GetMaximumInRange for the value returned when no intensity is above zero.
        /// </summary>
        public Point Maximum {
            get {
                if (!this.max.HasValue) {
                    this.max = GetMaximumInRange(double.NegativeInfinity, double.PositiveInfinity);
                }
                return this.max.Value;
            }
        }

        /// <summary>
        /// No internal locking is done. SyncRoot is the collection itself, so callers that share an
        /// instance across threads must lock on it themselves.
        /// </summary>
        public bool IsSynchronized {
            get {
                return false;
            }
        }

        public bool IsFixedSize {
            get {
                return IsFrozen;
            }
        }

        public object SyncRoot {
            get {
                return this;
            }
        }

        /// <summary>
        /// Setting replaces the point at index while keeping wavelengths sorted and unique.
        /// Intensities of zero or below are stored as 0. Assigning a point equal to the stored one
        /// does nothing and raises no event.
        /// </summary>
        public Point this[int index] {
            get {
                return this.data[index];
            }
            set {
                WritePreamble();
                if (value.X <= 0.0) {
                    throw new ArgumentOutOfRangeException("value", "Wavelength must be greater than zero.");
                }
                var oldValue = this.data[index];
                var newValue = value.Y <= 0.0 ? new Point(value.X, 0.0) : value;
                if (oldValue == newValue) { // noting to do
                    return;
                }
                // Same wavelength keeps the index. Otherwise BinarySearch runs on the list that
                // still holds the old point, so an insertion point of index or index + 1 means the
                // order survives an in-place write. Example: with wavelengths 200, 500, 1000,
                // setting index 1 to 600 gives ~2, which is index + 1, so the point is replaced in
                // place.
                var posForNewValue = newValue.X == oldValue.X ? index : BinarySearch(newValue);
                if (posForNewValue < 0) {
                    posForNewValue = ~posForNewValue;
                } else if (posForNewValue != index) {
                    posForNewValue = -1; // another point already holds this wavelength
                }
                // Any other position takes the RemoveAt-then-Add path, which raises two events: a
                // new wavelength past a neighbour, or one already held by another point (-1). In
                // the duplicate case Add overwrites that other point, so Count drops by one.
                // Example: with wavelengths 200, 500, 1000, setting index 1 to 1100 gives ~3, so
                // the point moves to the end.
                if (posForNewValue == index || posForNewValue == index + 1) {
                    this.data[index] = newValue; // no change in position
                    OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, newValue, oldValue, index));
                    WritePostscript();
                }
                else {
                    this.RemoveAt(index); // remove and add, since assigning it to another index
                    Add(newValue);
                }
            }
        }

        /// <summary>
        /// Rejects anything that is not a Point, null included, then applies the same
        /// sorted-replace rules as the typed indexer.
        /// </summary>
        object IList.this[int index] {
            get {
                return this.data[index];
            }
            set {
                if (!(value is Point)) {
                    throw new ArgumentException("Value must be a System.Windows.Point.", "value");
                }
                this[index] = (Point) value;
            }
        }

        /// <summary>
        /// WritePreamble runs on every set, but WritePostscript runs only when the type actually
        /// changes.
        /// </summary>
        internal AbsorbanceType ExtinctionType {
            get {
                return this.absType;
            }
            set {
                WritePreamble();
                if (this.absType != value) {
                    this.absType = value;
                    WritePostscript();
                }
            }
        }

        #endregion Properties

        #region XML serialization

        /// <summary>
        /// Wraps WriteXml in a &lt;data&gt; element in the Exeml namespace. WriteXml alone writes
        /// only the child elements, as IXmlSerializable expects.
        /// </summary>
        public void WriteElement(XmlWriter writer) {
            if (writer == null) {
                throw new ArgumentNullException("writer");
            }
            writer.WriteStartElement("data", Xml.Namespace);
            WriteXml(writer);
            writer.WriteEndElement();
        }

        public void WriteXml(XmlWriter writer) {
            if (writer == null) {
                throw new ArgumentNullException("writer");
            }
            // Points are copied into arrays so they can be adjusted for output without changing
            // the collection. Non-positive wavelengths become NaN and negative intensities become
            // 0, each with a trace warning.
            var n           = Count;
            var wavelengths = new double[n];
            var values      = new double[n];
            {
                for (var i = 0; i < n; i++)  {
                    var point = this.data[i];
                    var wavelength = point.X;
                    if (wavelength <= 0.0) {
                        Trace.TraceWarning("SpectrumDataCollection.WriteXml(): Replacing non-positive wavelength " + wavelength + " with NaN.");
                        wavelength = double.NaN;
                    }
                    wavelengths[i] = wavelength;
                    var y = point.Y;
                    if (y < 0.0) {
                        Trace.TraceWarning("SpectrumDataCollection.WriteXml(): Replacing negative value " + y + " with 0.0.");
                        y = 0.0;
                    }
                    values[i] = y;
                }
            }
            // An empty spectrum is written as two zero-intensity points at 200 and 1000, so
            // reading it back yields those two points rather than an empty collection.
            if (n == 0) {
                wavelengths = new [] { 200d, 1000d };
                values = new [] { 0d, 0d };
                n = 2;
            }
            { // Wavelengths
                // The explicit conversion gives either a WavelengthRange, written as its own
                // element, or null. When it is null, the wavelengths are written as a
                // space-separated list in a <wavelength> element.
                var range = (WavelengthRange) wavelengths;
                if (range != null) {
                    range.WriteElement(writer);
                } else {
                    writer.WriteStartElement("wavelength", Xml.Namespace);
                    writer.WriteString(wavelengths.ToSpaceSeparatedString());
                    writer.WriteEndElement();
                }
            }
            // The element depends on the runtime type. ExtinctionDataCollection instances write
            // <absorbance>, with a type attribute built from the enum name by putting a space
            // before each capital, lowercasing and trimming; a name such as OneTwo becomes "one
            // two". All other instances write <luminescence>.
            var xml = this is ExtinctionDataCollection ?
                      new XElement(XName.Get("absorbance", Xml.Namespace),
                                   new XAttribute("type", Regex.Replace(ExtinctionType.ToString(), "([A-Z])", " $1").ToLowerInvariant().Trim()),
                                   new XText(values.ToSpaceSeparatedString())) :
                      new XElement(XName.Get("luminescence", Xml.Namespace),
                                   new XText(values.ToSpaceSeparatedString()));
            // Use .WriteTo() to avoid the namespace prefix "a0".
            xml.WriteTo(writer);
        }

        /// <summary>
        /// Expects the reader on &lt;data&gt;. An empty element is consumed and nothing changes, so
        /// the current points stay. Otherwise the content must start with &lt;wavelength-range&gt;
        /// or &lt;wavelength&gt;, followed by &lt;luminescence&gt;, or &lt;absorbance&gt; for
        /// ExtinctionDataCollection instances, and the points are then replaced through Reset.
        /// </summary>
        public void ReadXml(XmlReader reader) {
            if (reader == null) {
                throw new ArgumentNullException("reader");
            }
            WavelengthRange     wavelengthRange = null;
            double[]            wavelengths     = null;
            double[]            values          = null;
            reader.CheckExemlStartElement("data");
            if (reader.IsEmptyElement) { // no points
                reader.Read();
                return;
            }
            reader.Read();
            reader.MoveToContent();
            if (reader.IsStartElement()) {
                if (reader.NamespaceURI == Xml.Namespace) {
                    if (reader.LocalName == "wavelength-range") {
                        wavelengthRange = new WavelengthRange();
                        wavelengthRange.ReadXml(reader);
                    } else if (reader.LocalName == "wavelength") {
                        wavelengths = ReadDoubleList(reader);
                        // Every listed wavelength must be positive. A zero or negative one stops
                        // parsing with a parse exception carrying the reader position.
                        foreach (var lambda in wavelengths) {
                            if (lambda <= 0.0) {
                                throw new ExemlParseException(reader.BaseURI, reader as IXmlLineInfo, "Encountered a zero or negative wavelength: " + lambda);
                            }
                        }
                    }
                }
            }
            // Also reached when the first child is in another namespace or has another name.
            if (wavelengthRange == null && wavelengths == null) {
                throw ExemlParseException.UnexpectedContent(reader, reader.Name, "<wavelength> or <wavlength-range>");
            }
            reader.MoveToContent();
            var absorbance = new Absorbance();
            if (this is ExtinctionDataCollection) {
                reader.CheckExemlStartElement("absorbance");
                absorbance.ReadXml(reader);
                values = absorbance.Value.ToDoubleList();
                ExtinctionType = absorbance.AbsorbanceType;
            } else {
                reader.CheckExemlStartElement("luminescence");
                values = ReadDoubleList(reader);
            }
            if (wavelengths == null) {
                // A range yields points spaced evenly from From to To, one per value.
                Reset(wavelengthRange.From, wavelengthRange.To, values);
            } else {
                // The shorter array is padded with NaN to the common length, which Reset(double[],
                // double[]) requires. Reset(Point[]) then drops points with a NaN wavelength and
                // stores NaN intensities as 0. Example: three wavelengths and two values give a
                // third point with intensity 0, while two wavelengths and three values drop the
                // third value.
                var l = Math.Max(wavelengths.Length, values.Length);
                if (wavelengths.Length < l) {
                    wavelengths = FillWithNaN(wavelengths, l);
                }
                else if (values.Length < l) {
                    values = FillWithNaN(values, l);
                }
                Reset(wavelengths, values);
            }
            // </data> must follow the values directly, otherwise the check fails.
            reader.MoveToContent();
            reader.CheckExemlEndElement("data");
            reader.ReadEndElement();
        }

        /// <summary>
        /// Returning null is the usual IXmlSerializable convention for GetSchema.
        /// </summary>
        XmlSchema IXmlSerializable.GetSchema() {
            return null;
        }

        #endregion XML serialization

        #region IEnumerable<Point>

        IEnumerator IEnumerable.GetEnumerator() {
            return ((IEnumerable) this.data).GetEnumerator();
        }

        /// <summary>
        /// Returns the List&lt;Point&gt; enumerator, so changing the collection during enumeration
        /// makes the next MoveNext throw InvalidOperationException.
        /// </summary>
        public IEnumerator<Point> GetEnumerator() {
            // NOTE: this.data.ToArray() can not be used here as we expect
            // the underlying collection to be mutable. The enumerator which ToArray()
            // generates is not synchronized with changes to the underlying collection.
            return this.data.GetEnumerator();
        }

        #endregion IEnumerable<Point>

        #region IList<Point>

        /// <summary>
        /// The wavelength must be positive, and intensities of zero or below are stored as 0. A
        /// point at an existing wavelength replaces the stored one with a Replace event. A new
        /// wavelength goes to its sorted position through Insert.
        /// </summary>
        public void Add(Point item) {
            WritePreamble();
            if (item.X <= 0.0) {
                throw new ArgumentOutOfRangeException("item", "Wavelength must be greater than zero.");
            }
            // Change invalid Y value to 0 since a spectrum can be incomplete
            var value = item.Y <= 0.0 ? new Point(item.X, 0.0) : item;
            var index = BinarySearch(value);
            if (index >= 0) {
                // Override element at 'index' with 'value'
                var oldValue = this.data[index];
                this.data[index] = value;
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, value, oldValue, index));
                WritePostscript();
            } else {
                Insert(~index, value);
            }
        }

        public void Add(double wavelength, double value) {
            Add(new Point(wavelength, value));
        }

        /// <summary>
        /// Adds many points with one Reset event. Non-positive wavelengths are skipped and
        /// intensities not above zero, NaN included, become 0. OrderBy is stable, so when a
        /// wavelength repeats within items, the last one in input order overwrites the earlier ones
        /// and any stored point.
        /// </summary>
        public void Add(IEnumerable<Point> items) {
            WritePreamble();
            // We append or change each element which is what we have to do with incremental insertions.
            foreach (var p in items.Cast<Point>().Where(p => p.X > 0.0).OrderBy(p => p.X).Select(p => p.Y > 0.0 ? p : new Point(p.X, 0.0))) {
                var i = BinarySearch(p);
                if (i >= 0) {
                    this.data[i] = p; // overwrite invalid or existing values
                }
                else {
                    this.data.Insert(~i, p);
                }
            }
            // Counts the original items, so Reset is raised even if every item was skipped, and no
            // event is raised when items is empty. items is enumerated twice.
            if (items.Count() > 0) {
                OnCollectionReset();
            }
            WritePostscript();
        }

        public void Add(IEnumerable items) {
            Add(items.OfType<Point>());
        }

        /// <summary>
        /// Only an exact match of wavelength and intensity is removed. A point at the same
        /// wavelength with a different intensity stays, and false is returned. WritePostscript runs
        /// only after a removal.
        /// </summary>
        public bool Remove(Point item) {
            WritePreamble();
            var isRemoved = false;
            var i = BinarySearch(item);
            if (i >= 0 && this.data[i] == item) {
                this.data.RemoveAt(i);
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, i));
                isRemoved = true;
                WritePostscript();
            }
            return isRemoved;
        }

        /// <summary>
        /// Each point is removed only on an exact match, and others are ignored. A Reset event is
        /// raised even when nothing was removed.
        /// </summary>
        public void Remove(IEnumerable<Point> items) {
            if (items == null) {
                throw new ArgumentNullException("items");
            }
            WritePreamble();
            foreach (var p in items) {
                var i = BinarySearch(p);
                if (i >= 0 && this.data[i] == p) {
                    this.data.RemoveAt(i);
                }
            }
            OnCollectionReset();
            WritePostscript();
        }

        public void Remove(IEnumerable items) {
            if (items == null) {
                throw new ArgumentNullException("items");
            }
            Remove(items.OfType<Point>());
        }

        /// <summary>
        /// Removes whatever point has this wavelength, whatever its intensity.
        /// </summary>
        public bool Remove(double wavelength) {
            var i = BinarySearch(wavelength);
            var isRemoved = i >= 0;
            if (isRemoved) {
                RemoveAt(i);
            }
            return isRemoved;
        }

        /// <summary>
        /// The item is read first so the Remove event can carry it. An index out of range throws
        /// from the indexer before anything changes.
        /// </summary>
        public void RemoveAt(int index) {
            WritePreamble();
            var item = this[index];
            this.data.RemoveAt(index);
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, index));
            WritePostscript();
        }

        /// <summary>
        /// Leaves the collection truly empty, unlike a new instance, which holds two default
        /// points.
        /// </summary>
        public void Clear() {
            WritePreamble();
            this.data.Clear();
            OnCollectionReset();
            WritePostscript();
        }

        public void CopyTo(Point[] array, int arrayIndex) {
            this.data.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Matches both wavelength and intensity, whereas IndexOf(Point) matches on wavelength
        /// only.
        /// </summary>
        public bool Contains(Point item) {
            var i = BinarySearch(item);
            return i >= 0 && this[i] == item;
        }

        /// <param name="newData">A n x 2 array where in each row the first column denotes the wavelength value and the second column denotes the y-value.</param>
        public void Reset(double[,] newData) {
            if (newData == null) {
                throw new ArgumentNullException("newData");
            }
            if (newData.GetLength(1) != 2) {
                throw new ArgumentException("data must be an n x 2 array", "newData");
            }
            // Each row becomes one point. Rows need not be sorted or unique, because
            // Reset(Point[]) sorts them and removes duplicates.
            var n = newData.GetLength(0);
            var d = new Point[n];
            for (var i = n-1; i >= 0; i--) {
                d[i] = new Point(newData[i, 0], newData[i, 1]);
            }
            Reset(d);
        }

        /// <summary>
        /// Pairs wavelengths[i] with values[i]. The arrays must have equal length, and the points
        /// are then normalized by Reset(Point[]).
        /// </summary>
        public void Reset(double[] wavelengths, double[] values) {
            if (wavelengths == null) {
                throw new ArgumentNullException("wavelengths");
            }
            if (values == null) {
                throw new ArgumentNullException("values");
            }
            var length = wavelengths.Length;
            if (length != values.Length) {
                throw new ArgumentException("wavelength and values arrays must have equal lengths.", "values");
            }
            var newData = new Point[length];
            for (var i = length-1; i >= 0; i--) {
                newData[i] = new Point(wavelengths[i], values[i]);
            }
            Reset(newData);
        }

        /// <summary>
        /// Replaces all points. Duplicate wavelengths keep the first point in input order, then
        /// non-positive and NaN wavelengths are dropped, points are sorted, and intensities not
        /// above zero, NaN included, become 0. Example: (500,1),(300,2),(500,4),(-1,5) becomes
        /// (300,2),(500,1).
        /// </summary>
        public void Reset(Point[] points) {
            if (points == null) {
                throw new ArgumentNullException("points");
            }
            WritePreamble();
            this.data.Clear();
            // The input length is an upper bound on the number of points kept.
            this.data.Capacity = points.Length;
            this.data.AddRange(points.Distinct(compareByWavelength)
                                     .Cast<Point>()
                                     .Where(p => p.X > 0.0)
                                     .OrderBy(p => p.X)
                                     .Select(p => p.Y > 0.0 ? p : new Point(p.X, 0.0)));
            OnCollectionReset();
            WritePostscript();
        }

        /// <summary>
        /// Evenly distributes the items in the array.
        /// </summary>
        private class SpectralDataEnumerable : IEnumerable<Point> {
            public SpectralDataEnumerable(double minWavelength, double maxWavelength, double[] values) {
                this.values = values;
                this.minWavelength = minWavelength;
                this.maxWavelength = maxWavelength;
                this.n = values.Length;
            }

            /// <summary>
            /// Spreads n points from minWavelength to maxWavelength inclusive, with step (max −
            /// min) / (n − 1). Example: 400 to 700 with four values gives 400, 500, 600, 700. A
            /// single value sits at minWavelength, and negative values become 0.
            /// </summary>
            public IEnumerator<Point> GetEnumerator() {
                var step = n > 1 ? (this.maxWavelength - this.minWavelength) / (n - 1) : 0.0;
                var w0 = minWavelength;
                for (var i = 0; i != n; i++) {
                    yield return new Point(w0 + i*step, values[i] < 0.0 ? 0.0 : values[i]);
                }
            }

            IEnumerator IEnumerable.GetEnumerator() {
                return GetEnumerator();
            }

            private readonly double[] values;
            private readonly double minWavelength;
            private readonly double maxWavelength;
            private readonly int n;
        }

        /// <summary>
        /// values must be non-empty, minWavelength must be positive, and maxWavelength must exceed
        /// minWavelength; equal bounds are allowed only for a single value. The generated
        /// wavelengths already ascend, so no sorting or duplicate removal happens here.
        /// </summary>
        public void Reset(double minWavelength, double maxWavelength, double[] values) {
            if (values == null) {
                throw new ArgumentNullException("values");
            }
            if (values.Length == 0) {
                throw new ArgumentException("value may not be empty.", "values");
            }
            if (minWavelength <= 0.0) {
                throw new ArgumentOutOfRangeException("minWavelength", "minWavelength must be greater than zero.");
            }
            if (maxWavelength < minWavelength || (values.Length > 1 && maxWavelength == minWavelength)) {
                throw new ArgumentOutOfRangeException("maxWavelength", "maxWavelength must be greater than minWavelength.");
            }
            WritePreamble();
            this.data.Clear();
            this.data.Capacity = values.Length;
            this.data.AddRange(new SpectralDataEnumerable(minWavelength, maxWavelength, values));
            OnCollectionReset();
            WritePostscript();
        }

        /// <summary>
        /// The index is ignored: the point goes to its sorted position or replaces the point at its
        /// wavelength.
        /// </summary>
        void IList<Point>.Insert(int index, Point item) {
            Add(item);
        }

        /// <summary>
        /// Looks up by wavelength only. Math.Max turns any negative complement into -1 when the
        /// wavelength is absent.
        /// </summary>
        public int IndexOf(Point item) {
            return Math.Max(-1, BinarySearch(item.X));
        }

        #endregion IList<Point>

        #region IList

        /// <summary>
        /// Returns the position the point ended up at, found again by its wavelength.
        /// </summary>
        int IList.Add(object value) {
            if (!(value is Point)) {
                throw new ArgumentException("Value must be a System.Windows.Point.", "value");
            }
            var p = (Point) value;
            Add(p);
            return IndexOf(p);
        }

        public bool Contains(object value) {
            return value is Point && Contains((Point) value);
        }

        void ICollection.CopyTo(Array array, int index) {
            ((ICollection) this.data).CopyTo(array, index);
        }

        /// <summary>
        /// Unlike IndexOf(Point), this uses the list's own equality, so only a point with the same
        /// wavelength and intensity is found. Non-Point values give -1.
        /// </summary>
        public int IndexOf(object value) {
            return ((IList) this.data).IndexOf(value);
        }

        /// <summary>
        /// The index is ignored, and the value goes through IList.Add, which places it by
        /// wavelength.
        /// </summary>
        void IList.Insert(int index, object value) {
            ((IList) this).Add(value);
        }

        /// <summary>
        /// Values that are not Points are ignored without an error.
        /// </summary>
        public void Remove(object value) {
            if (value is Point) {
                Remove((Point) value);
            }
        }

        #endregion IList

        #region Spectrum operations

        /// <summary>
        /// Performs a binary search on this spectrum's list of wave lengths.
        /// </summary>
        /// <param name="point">The point to-be-inserted.</param>
        /// <returns>Returns the index of the specified value in the generic list, if value is found.
        /// If value is not found and the point to-be-inserted is smaller than one or more elements in this collection,
        /// a negative number which is the bitwise complement of the index of all elements that are larger than point is returned.
        /// If value is not found and value is greater than any of the point in this collection,
        /// a negative number which is the bitwise complement of (the index of the last element plus 1) is returned.</returns>
        public int BinarySearch(Point point) {
            // Compares wavelengths only, so the point's intensity plays no part. The result is
            // meaningful only because the list is kept sorted by wavelength.
            return this.data.BinarySearch(point, compareByWavelength);
        }

        /// <summary>
        /// Performs a binary search on this spectrum's list of wave lengths for the specified wavelength.
        /// </summary>
        /// <param name="wavelength">The target wavelength.</param>
        /// <returns>The index of the wavelength if it is present; otherwise the bitwise complement
        /// of the index of the first larger wavelength (or of the count, if there is none).</returns>
        public int BinarySearch(double wavelength) {
            // The comparer ignores intensity, so 0.0 does not affect the result.
            return BinarySearch(new Point(wavelength, 0.0));
        }

        /// <summary>
        /// Returns the data point with the maximum y value in the specified spectral range.
        /// </summary>
        public Point GetMaximumInRange(double fromWavelength, double toWavelength) {
            // Both ends are inclusive: a missing start moves to the first larger wavelength and a
            // missing end to the last smaller one. Example: with wavelengths 200, 500, 1000, the
            // range 300 to 900 gives index 1 and last 1. Infinite bounds cover the whole list.
            var index = BinarySearch(fromWavelength);
            if (index < 0) {
                index = ~index;
            }
            var last = BinarySearch(toWavelength);
            if (last < 0) {
                last = ~last - 1;
            }
            // Only strictly larger intensities replace the current maximum, so ties keep the first
            // point. If no point in range is above zero, or the range or collection is empty,
            // (0,0) is returned rather than a stored point.
            var maximum = new Point(0.0, 0.0);
            for (var i = index; i <= last; i++) {
                if (this.data[i].Y > maximum.Y) {
                    maximum = this.data[i];
                }
            }
            return maximum;
        }

        /// <summary>
        /// Exact hits return the stored intensity. Wavelengths before the first or after the last
        /// point give 0, and between two points the value is interpolated linearly.
        /// </summary>
        public double GetValueAt(double wavelength) {
            if (Count == 0) {
                return 0.0;
            }
            var index = BinarySearch(wavelength);
            double value;
            Point p0, p1;
            if (index >= 0) {
                value = this[index].Y;
            } else if (~index >= Count) {
                value = 0.0;
            } else if (~index == 0) {
                value = 0.0;
            } else {
                index = ~index;
                p0 = this[index-1];
                p1 = this[index];
                // Example: p0 = (400,1) and p1 = (600,3) at 450 give 1 + (3 − 1) × 50 / 200 = 1.5.
                value = p0.Y + (p1.Y - p0.Y) * (wavelength - p0.X) / (p1.X - p0.X);
            }
            return value;
        }

        #endregion Spectrum operations

        /// <summary>
        /// Orders and equates points by wavelength alone. It serves as the comparer for
        /// BinarySearch and as the equality comparer for Distinct in Reset, and the hash code uses
        /// the wavelength so both roles agree.
        /// </summary>
        private sealed class PointComparer : IComparer<Point>, IEqualityComparer<Point> {
            public int Compare(Point a, Point b) {
                // Math.Sign throws ArithmeticException when the difference is NaN, so a NaN
                // wavelength cannot be searched for.
                return Math.Sign(a.X - b.X);
            }

            public bool Equals(Point x, Point y) {
                return x.X == y.X;
            }

            public int GetHashCode(Point obj) {
                return obj.X.GetHashCode();
            }
        }

        /// <summary>
        /// One instance is shared by all collections, and it holds no state.
        /// </summary>
        private static PointComparer compareByWavelength = new PointComparer();

        #endregion Public
    }

}
