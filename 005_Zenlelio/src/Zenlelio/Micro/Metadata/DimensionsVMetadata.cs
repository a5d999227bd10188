/*
 * Holds metadata for a V dimension: an optional start position, axis of rotation and center
 * position, plus a collection of per-index views that each carry keyed values such as an offset
 * and X, Y and Z positions. The two vectors live in private three-element arrays and are exposed
 * as tuples that are copied in both directions. The start position and the view values go through
 * the keyed value store of MetadataStore. Loading dispatches on element names in
 * LoadSingleElement, and saving writes or removes each element in turn. GetAbsoluteAngleForVIndex
 * combines the start position with one view's offset to give an angle for that index.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Metadata
{
	public class DimensionsVMetadata : MetadataStore
	{
		#region Private data members
		/// <summary>
		/// Loading and both setters only ever store a three-element array here, and null means no
		/// axis is defined.
		/// </summary>
		private double[] axisOfRotation;
		private Double[] centerPosition;
		/// <summary>
		/// Created lazily by Views and null until then, which HasViews, AddClonedItems and
		/// ClearCore rely on.
		/// </summary>
		private DimensionVViewCollection viewCollection;
		#endregion

		#region Constructors
		#endregion

		#region Public properties
		public Boolean HasStartPosition
		{
			// NaN counts as unset, since the getter below returns NaN when the key is missing, so
			// a stored NaN is treated the same way.
			get { return this.HasValue("StartPosition") && !Double.IsNaN( this.StartPosition ); }
		}

		public Double StartPosition
		{
			get { return this.GetValue("StartPosition", Double.NaN ); }
			set { this.SetValue("StartPosition", value); }
		}


        /// <summary>
        /// Gets whether axis of rotation is defined.
        /// </summary>
		public Boolean HasAxisOfRotation
		{
			get { return axisOfRotation != null; }
		}

        /// <summary>
        /// Gets whether axis of rotation is in positive X-direction.
        /// </summary>
        public Boolean IsAxisOfRotationAboutPositiveX
        {
            get
            {
                Tuple<double, double, double> axis = this.AxisOfRotation;
                if (axis == null)
                    return false;

                // The other components must be exactly zero: (2, 0, 0) passes, while (1, 0.000001,
                // 0) or a negative X fails.
                return axis.Item1 > 0.0 && axis.Item2 == 0.0 && axis.Item3 == 0.0;
            }
        }

        /// <summary>
        /// Gets whether axis of rotation is in positive Y-direction.
        /// </summary>
        public Boolean IsAxisOfRotationAboutPositiveY
        {
            get
            {
                Tuple<double, double, double> axis = this.AxisOfRotation;
                if (axis == null)
                    return false;
                
                return axis.Item1 == 0.0 && axis.Item2 > 0.0 && axis.Item3 == 0.0;
            }
        }

        /// <summary>
        /// Gets or sets the axis of rotation.
        /// </summary>
		public Tuple<Double, Double, Double> AxisOfRotation
        {
			get
			{
				if(axisOfRotation == null)
					return null;

				// A new tuple is built on each call, and the setter copies into a fresh array, so
				// callers never hold the internal array.
				return new Tuple<double, double, double>(axisOfRotation[0], axisOfRotation[1], axisOfRotation[2]);
			}

			set
			{
				if(value != null)
				{
					axisOfRotation = new double[] { value.Item1, value.Item2, value.Item3 };
					return;
				}

				axisOfRotation = null;
			}
        }

        /// <summary>
        /// Gets whether center position is defined.
        /// </summary>
	    public Boolean HasCenterPosition
	    {
            get { return centerPosition != null; }
	    }

        /// <summary>
        /// Gets or sets the center position.
        /// </summary>
        public Tuple<Double, Double, Double> CenterPosition
        {
            get
            {
                if(centerPosition == null)
                    return null;

                return new Tuple<double, double, double>(centerPosition[0], centerPosition[1], centerPosition[2]);
            }

            set
            {
                if(value != null)
                {
                    centerPosition = new double[] { value.Item1, value.Item2, value.Item3 };
                    return;
                }

                centerPosition = null;
            }
        }

		/// <summary>
		/// Checks the field directly so that it does not create an empty collection, as reading
		/// Views would.
		/// </summary>
		public Boolean HasViews { get { return viewCollection != null && viewCollection.Count > 0; } }

		public DimensionVViewCollection Views 
        {
            get
            {
                if (viewCollection == null)
                    viewCollection = new DimensionVViewCollection();
                return viewCollection;
            } 
        }
		#endregion

		#region Public interface
		/// <summary>
		/// Yields the start position plus the view's offset, or the offset alone when no start
		/// position is set: offset 30 and start 90 give 120. Returns false with NaN when there are
		/// no views, when no view has this index, or when that view has no offset.
		/// </summary>
		public Boolean GetAbsoluteAngleForVIndex( Int32 indexV, out Double angle )
		{
			// Tested first so that the lookup does not allocate a collection through Views.
			if( this.HasViews )
			{
				var viewMetadata = this.Views.Find( indexV );
				if( viewMetadata != null && viewMetadata.HasOffset )
				{
					angle = viewMetadata.Offset;
					if( this.HasStartPosition )
						angle += this.StartPosition;
					return true;
				}
			}
			angle = Double.NaN;
			return false;
		}

		public DimensionsVMetadata Clone()
		{
			var clone = new DimensionsVMetadata();
			this.AddClonedItems( clone );
			// Copies the arrays so that the clone and this instance can change their vectors
			// independently; views are copied inside AddClonedItems.
			clone.axisOfRotation = this.axisOfRotation != null
				? (double[]) this.axisOfRotation.Clone()
				: null;
			clone.centerPosition = this.centerPosition != null
				? (double[]) this.centerPosition.Clone()
				: null;

            return clone;
		}
		#endregion

		#region Protected interface
		protected override Boolean LoadSingleElement( IXStorage st1 )
		{
			// Elements the base class handles take precedence, and only the rest reach the switch.
			if( base.LoadSingleElement( st1 ) )
				return true;

			Boolean readOk = true;
			switch( st1.Name )
			{
				case "AxisOfRotation":
					Double[] axisAsDoubleArray = st1.Value.Trim().GetDoubleArrayFromInvariantString();
					// Fewer than three values leave the field unchanged but still return true,
					// while four values are cut by the resize to their first three.
					if( axisAsDoubleArray == null || axisAsDoubleArray.Count() < 3 )
						break;

					Array.Resize( ref axisAsDoubleArray, 3 );
					this.axisOfRotation = axisAsDoubleArray;
					break;

				case "CenterPosition":
					Double[] centerAsDoubleArray = st1.Value.Trim().GetDoubleArrayFromInvariantString();
					if (centerAsDoubleArray == null || centerAsDoubleArray.Count() < 3)
						break;

					Array.Resize(ref centerAsDoubleArray, 3);
					this.centerPosition = centerAsDoubleArray;
					break;

				case "Views":
					// Goes through Views, so the collection is created before data is loaded into
					// it.
					st1.LoadElementData( this.Views );
					break;

				default:
					// False tells the caller that this element name was not recognised here.
					readOk = false;
					break;
			}
			return readOk;
		}

		protected override void AddClonedItems( MetadataStore store )
		{
			base.AddClonedItems( store );

			DimensionsVMetadata metadata = store as DimensionsVMetadata;
			if( metadata != null )
			{
				// An empty or absent collection is not copied, so the clone's field stays null
				// until its Views is read.
				if( this.HasViews )
					metadata.viewCollection = this.Views.Clone();
			}
		}

		protected override void SaveToXmlCore( IXStorage st )
		{
			base.SaveToXmlCore( st );
			// A null vector removes the element rather than leaving whatever the storage already
			// held.
			if (this.axisOfRotation != null)
				st.SetConvertedElementValue("AxisOfRotation", this.axisOfRotation);
			else
				st.RemoveElement("AxisOfRotation");

			if (this.centerPosition != null)
				st.SetConvertedElementValue("CenterPosition", this.centerPosition);
			else
				st.RemoveElement("CenterPosition");

			// Views are saved only when at least one exists, and otherwise the element is removed.
			st.SaveElementDataOrRemoveElement( "Views", this.viewCollection, this.HasViews );
		}

		protected override void ClearCore()
		{
			base.ClearCore();
			this.viewCollection = null;
			this.axisOfRotation = null;
			this.centerPosition = null;
		}

		protected override String[] GetSchemaPath()
		{
			return new String[] { "Dimensions", "V" };
		}
		#endregion
	}

	public class DimensionVViewCollection : Collection<DimensionVViewMetadata>, IXPersistable
	{
		/// <summary>
		/// Returns the existing view for the index or adds a new one, so repeated calls give the
		/// same instance.
		/// </summary>
		public DimensionVViewMetadata Open( Int32 indexV )
		{
			DimensionVViewMetadata result = this.Find( indexV );
			if( result == null )
			{
				result = new DimensionVViewMetadata( indexV );
				this.Add( result );
			}

			return result;
		}

		/// <summary>
		/// A linear scan that returns the first match, so if Add or loading has put in two views
		/// with the same index, the later one is never found.
		/// </summary>
		public DimensionVViewMetadata Find( Int32 indexV )
		{
			foreach( var viewMetadata in this )
				if( viewMetadata.Index == indexV )
					return viewMetadata;
			return null;
		}

		public DimensionVViewCollection Clone()
		{
			var clone = new DimensionVViewCollection();
			foreach( var viewMetadata in this )
				clone.Add( viewMetadata.Clone() );

			return clone;
		}

		public void LoadFromXml( IXStorage st )
		{
			// Cleared first so that loading replaces the contents instead of appending to them.
			this.Clear();
			foreach( var node in st.GetElements( "View" ) )
			{
				var viewMetadata = new DimensionVViewMetadata();
				viewMetadata.LoadFromXml( node );
				this.Add( viewMetadata );
			}
		}

		public void SaveToXml( IXStorage st )
		{
			// Remove not used list-contents
			st.RemoveNodes();
			// Add entries from the collection
			foreach( var viewMetadata in this )
				st.SaveAddElementData( "View", viewMetadata );
		}
	}

	public class DimensionVViewMetadata : MetadataStore
	{
		#region Private data members
		private Int32 index;
		#endregion

		#region Constructors
		public DimensionVViewMetadata() { }
		public DimensionVViewMetadata( Int32 indexV )
		{
			this.index = indexV;
		}
		#endregion

		#region Public properties
		public Int32 Index
		{
			get { return this.index; }
			set { this.index = value; }
		}

		public Boolean HasOffset
		{
			// A missing key and a stored NaN both count as no offset, matching the NaN default of
			// the getter.
			get { return this.HasValue( "Offset" ) && !Double.IsNaN( this.Offset ); }
		}

		public Double Offset
		{
			get { return this.GetValue( "Offset", Double.NaN ); }
			set { this.SetValue( "Offset", value ); }
		}

		public Boolean HasPositionZ
		{
			get { return this.HasValue( "PositionZ" ) && !Double.IsNaN( this.PositionZ ); }
		}

		public Double PositionZ
		{
			get { return this.GetValue( "PositionZ", Double.NaN ); }
			set { this.SetValue( "PositionZ", value ); }
		}

		public Boolean HasIncrementZ
		{
			get { return this.HasValue( "IncrementZ" ) && !Double.IsNaN( this.IncrementZ ); }
		}

		public Double IncrementZ
		{
			get { return this.GetValue( "IncrementZ", Double.NaN ); }
			set { this.SetValue( "IncrementZ", value ); }
		}

		public Boolean HasSizeZ
		{
			// SizeZ is an integer, so -1 rather than NaN marks a missing value, and any negative
			// stored value also counts as missing.
			get { return this.HasValue( "SizeZ" ) && this.SizeZ >= 0; }
		}

		public Int32 SizeZ
		{
			get { return this.GetValue( "SizeZ", -1 ); }
			set { this.SetValue( "SizeZ", value ); }
		}


        public Boolean HasPositionX
        {
            get { return this.HasValue("PositionX") && !Double.IsNaN(this.PositionX); }
        }

        public Double PositionX
        {
            get { return this.GetValue("PositionX", Double.NaN); }
            set { this.SetValue("PositionX", value); }
        }

        public Boolean HasPositionY
        {
            get { return this.HasValue("PositionY") && !Double.IsNaN(this.PositionY); }
        }

        public Double PositionY
        {
            get { return this.GetValue("PositionY", Double.NaN); }
            set { this.SetValue("PositionY", value); }
        }
		#endregion

		#region Public interface
		public DimensionVViewMetadata Clone()
		{
			// Index is a field rather than a keyed value, so it is passed to the constructor,
			// while AddClonedItems copies the rest.
			var clone = new DimensionVViewMetadata( this.Index );
			this.AddClonedItems( clone );
			return clone;
		}
		#endregion

		#region Protected interface
		protected override void LoadFromXmlCore( IXStorage st )
		{
			base.LoadFromXmlCore( st );
			// A missing V attribute gives index 0.
			this.Index = st.GetAttributeValue( "V", 0 );
		}

		protected override void SaveToXmlCore( IXStorage st )
		{
			base.SaveToXmlCore( st );
			st.SetAttributeValue( "V", this.Index );
		}

		protected override String[] GetSchemaPath()
		{
			return new String[] { "PositionDefinitionV" };
		}
		#endregion
	}
}
