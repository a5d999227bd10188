/*
 * Describes a camera path that runs from a start rotation and zoom to a stop rotation and zoom
 * over NumberOfFrames frames. The start and stop rotations can be set whole or angle by angle, and
 * each change raises notifications for both the angle and its rotation, so bindings on either stay
 * current. ActualAnglesX, ActualAnglesZ and ActualZoomValues compute the value for each frame
 * every time they are read. Settings are stored as Start and Stop elements that carry a Zoom
 * attribute, and Clone copies a series by writing it into an XElement and reading that into a new
 * instance. After NumberOfFrames changes, the series counts as ready only when it has more than
 * one frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Xml;
using System.Xml.Serialization;

namespace CyriTix.ViewModels
{
    [XmlRoot( "StartStopSeries", Namespace = "http://www.zenlelio.de/micro/imaging/view/2_5d/2011" )]
    public sealed class Image2_5dStartStopSeries : Image2_5dSeries
    {
        internal const string XmlElementName = "StartStopSeries";

        private const string SeriesXmlNamespace = "http://www.zenlelio.de/micro/imaging/view/2_5d/2011";

        #region fields

        /// <summary>
        /// Start rotation; the angle properties and ReadXmlCore read and write it in place.
        /// </summary>
        private Render3dRotation start;

        private Render3dRotation stop;

        /// <summary>
        /// Zoom at the first frame; 100 by default, and its setter keeps it above zero.
        /// </summary>
        private double startZoom = 100.0;

        private double stopZoom = 100.0;

        /// <summary>
        /// The one flag behind both IsStartSelected and IsStopSelected, so exactly one of the two
        /// is always true.
        /// </summary>
        private bool isStartSelected = true;

        #endregion fields

        #region constructors

        public Image2_5dStartStopSeries()
        {
            // Ready from construction; OnNumberOfFramesChanged sets this again whenever the frame
            // count changes.
            IsReady = true;
        }

        public Image2_5dStartStopSeries( string name )
        {
            Name = name;
            IsReady = true;
        }

        #endregion constructors

        #region properties

        public bool IsStartSelected
        {
            get { return this.isStartSelected; }
            set
            {
                var oldValue = this.IsStartSelected;
                var newValue = value;
                // Both notifications are raised, because IsStopSelected is derived from this flag.
                if ( oldValue != newValue )
                {
                    this.isStartSelected = newValue;
                    this.OnPropertyChanged( "IsStartSelected" );
                    this.OnPropertyChanged( "IsStopSelected" );
                }
            }
        }

        public bool IsStopSelected
        {
            get { return !this.IsStartSelected; }
            set { this.IsStartSelected = !value; }
        }

        public Render3dRotation RotationStart
        {
            get { return this.start; }
            set
            {
                var oldValue = this.RotationStart;
                var newValue = value;
                // The center of every assigned rotation is set to the origin before it is compared
                // and stored.
                newValue.CenterX = 0.0;
                newValue.CenterY = 0.0;
                newValue.CenterZ = 0.0;
                if ( oldValue != newValue )
                {
                    // The three start angles are raised as well, because they read from this
                    // rotation.
                    this.start = newValue;
                    this.OnPropertyChanged( "RotationStart" );
                    this.OnPropertyChanged( "StartAngleX" );
                    this.OnPropertyChanged( "StartAngleY" );
                    this.OnPropertyChanged( "StartAngleZ" );
                }
            }
        }

        public Render3dRotation RotationStop
        {
            get { return this.stop; }
            set
            {
                var oldValue = this.RotationStop;
                var newValue = value;
                newValue.CenterX = 0.0;
                newValue.CenterY = 0.0;
                newValue.CenterZ = 0.0;
                if ( oldValue != newValue )
                {
                    this.stop = newValue;
                    this.OnPropertyChanged( "RotationStop" );
                    this.OnPropertyChanged( "StopAngleX" );
                    this.OnPropertyChanged( "StopAngleY" );
                    this.OnPropertyChanged( "StopAngleZ" );
                }
            }
        }

        public double StartZoom
        {
            get { return this.startZoom; }
            set
            {
                var oldValue = this.StartZoom;
                // Clamped to at least double.Epsilon, so zero or negative input becomes the
                // smallest positive double and the interpolation never starts or ends at zero
                // zoom.
                var newValue = Math.Max( double.Epsilon, value );
                if ( oldValue != newValue )
                {
                    this.startZoom = newValue;
                    this.OnPropertyChanged( "StartZoom" );
                }
            }
        }

        public double StopZoom
        {
            get { return this.stopZoom; }
            set
            {
                var oldValue = this.StopZoom;
                var newValue = Math.Max( double.Epsilon, value );
                if ( oldValue != newValue )
                {
                    this.stopZoom = newValue;
                    this.OnPropertyChanged( "StopZoom" );
                }
            }
        }

        public double StartAngleX
        {
            get { return this.start.AngleX; }
            set
            {
                // Changes the angle inside the start rotation and also raises RotationStart, so
                // bindings on the whole rotation refresh too.
                if ( this.start.AngleX != value )
                {
                    this.start.AngleX = value;
                    this.OnPropertyChanged( "StartAngleX" );
                    this.OnPropertyChanged( "RotationStart" );
                }
            }
        }

        public double StartAngleY
        {
            get { return this.start.AngleY; }
            set
            {
                if ( this.start.AngleY != value )
                {
                    this.start.AngleY = value;
                    this.OnPropertyChanged( "StartAngleY" );
                    this.OnPropertyChanged( "RotationStart" );
                }
            }
        }

        public double StartAngleZ
        {
            get { return this.start.AngleZ; }
            set
            {
                if ( this.start.AngleZ != value )
                {
                    this.start.AngleZ = value;
                    this.OnPropertyChanged( "StartAngleZ" );
                    this.OnPropertyChanged( "RotationStart" );
                }
            }
        }

        public double StopAngleX
        {
            get { return this.stop.AngleX; }
            set
            {
                if ( this.stop.AngleX != value )
                {
                    this.stop.AngleX = value;
                    this.OnPropertyChanged( "StopAngleX" );
                    this.OnPropertyChanged( "RotationStop" );
                }
            }
        }

        public double StopAngleY
        {
            get { return this.stop.AngleY; }
            set
            {
                if ( this.stop.AngleY != value )
                {
                    this.stop.AngleY = value;
                    this.OnPropertyChanged( "StopAngleY" );
                    this.OnPropertyChanged( "RotationStop" );
                }
            }
        }

        public double StopAngleZ
        {
            get { return this.stop.AngleZ; }
            set
            {
                if ( this.stop.AngleZ != value )
                {
                    this.stop.AngleZ = value;
                    this.OnPropertyChanged( "StopAngleZ" );
                    this.OnPropertyChanged( "RotationStop" );
                }
            }
        }

        public DoubleCollection ActualAnglesX
        {
            get
            {
                IEnumerable<double> angles = null;
                // A negative frame count is treated as zero. With two or more frames the angles
                // are evenly spaced and include both ends: start 0, stop 90 and 4 frames give step
                // 90 / 3 = 30 and the values 0, 30, 60, 90.
                switch ( Math.Max( this.NumberOfFrames, 0 ) )
                {
                    case 0:
                        angles = Enumerable.Empty<double>();
                        break;
                    case 1:
                        angles = Enumerable.Repeat( this.StartAngleX, 1 );
                        break;
                    default:
                        var start = this.StartAngleX;
                        var end = this.StopAngleX - this.StartAngleX;
                        // This branch runs only with at least two frames, so the divisor is always
                        // 1 or more.
                        var step = end / ( this.NumberOfFrames - 1 );
                        angles = Enumerable.Range( 0, this.NumberOfFrames ).Select( i => start + i * step );
                        break;
                }
                return new DoubleCollection( angles );
            }
        }

        public DoubleCollection ActualAnglesZ
        {
            get
            {
                IEnumerable<double> angles = null;
                switch ( Math.Max( this.NumberOfFrames, 0 ) )
                {
                    case 0:
                        angles = Enumerable.Empty<double>();
                        break;
                    case 1:
                        angles = Enumerable.Repeat( this.StartAngleZ, 1 );
                        break;
                    default:
                        var start = this.StartAngleZ;
                        var end = this.StopAngleZ - this.StartAngleZ;

                        // The branches below choose the signed span from the signs of both angles.
                        // For example, start 30 and stop -60 take the mixed-sign branch, giving
                        // end = -(30 + 60) = -90; with 4 frames, step = -30 and the values are 30,
                        // 0, -30, -60.
                        var negative = this.StartAngleZ > this.StopAngleZ;

                        if ( this.StartAngleZ < 0.0 && this.StopAngleZ < 0.0 )
                        {
                            // Both angles negative, for example start -10 and stop -40: negative
                            // is true, end = 40 - 10 = 30 and becomes -30, so 4 frames give -10,
                            // -20, -30, -40.
                            if ( negative )
                            {
                                end = Math.Abs( this.StopAngleZ ) - Math.Abs( this.StartAngleZ );
                                end *= -1.0;
                            }
                            else
                            {
                                end = Math.Abs( this.StartAngleZ ) - Math.Abs( this.StopAngleZ );
                            }
                        }
                        else if ( this.StartAngleZ > 0.0 && this.StopAngleZ > 0.0 )
                        {
                            if ( negative )
                            {
                                end = this.StartAngleZ - this.StopAngleZ;
                                end *= -1.0;
                            }
                            else
                            {
                                end = this.StopAngleZ - this.StartAngleZ;
                            }
                        }
                        else if ( this.StartAngleZ < 0.0 && this.StopAngleZ > 0.0 )
                        {
                            end = this.StopAngleZ + Math.Abs( this.StartAngleZ );
                        }
                        else if ( this.StartAngleZ > 0.0 && this.StopAngleZ < 0.0 )
                        {
                            end = this.StartAngleZ + Math.Abs( this.StopAngleZ );
                            end *= -1.0;
                        }
                        else if ( this.StopAngleZ == 0.0 )
                        {
                            if ( this.StartAngleZ < 0.0 )
                            {
                                end = Math.Abs( this.StartAngleZ );
                            }
                            else if ( this.StartAngleZ > 0.0 )
                            {
                                end = this.StartAngleZ;
                                end *= -1.0;
                            }
                        }
                        else if ( this.StartAngleZ == 0.0 )
                        {
                            if ( this.StopAngleZ < 0.0 )
                            {
                                end = Math.Abs( this.StopAngleZ );
                                end *= -1.0;
                            }
                            else if ( this.StopAngleZ > 0.0 )
                            {
                                end = this.StopAngleZ;
                            }
                        }

                        var step = end / ( this.NumberOfFrames - 1 );

                        angles = Enumerable.Range( 0, this.NumberOfFrames ).Select( i => start + i * step );
                        break;
                }
                return new DoubleCollection( angles );
            }
        }

        public DoubleCollection ActualZoomValues
        {
            get
            {
                IEnumerable<double> result = null;
                switch ( Math.Max( this.NumberOfFrames, 0 ) )
                {
                    case 0:
                        result = Enumerable.Empty<double>();
                        break;
                    case 1:
                        result = Enumerable.Repeat( this.StartZoom, 1 );
                        break;
                    default:
                        var start = this.StartZoom;
                        var end = this.StopZoom - this.StartZoom;
                        var step = end / ( this.NumberOfFrames - 1 );
                        // Zoom is interpolated linearly in the same way: StartZoom 100, StopZoom
                        // 200 and 5 frames give step 25 and the values 100, 125, 150, 175, 200.
                        result = Enumerable.Range( 0, this.NumberOfFrames ).Select( k => start + k * step );
                        break;
                }
                return new DoubleCollection( result );
            }
        }

        #endregion properties

        #region methods

        public override void WriteElement( XmlWriter writer )
        {
            if ( writer == null )
            {
                throw new ArgumentNullException( "writer" );
            }
            // Opens a StartStopSeries element in the series namespace, lets WriteXml fill it and
            // then closes it; a null writer throws.
            writer.WriteStartElement( XmlElementName, SeriesXmlNamespace );
            this.WriteXml( writer );
            writer.WriteEndElement();
        }

        protected override void ReadXmlCore( XmlReader reader )
        {
            if ( reader == null )
            {
                throw new ArgumentNullException( "reader" );
            }

            // An empty element leaves every setting unchanged.
            if ( reader.IsEmptyElement )
            {
                reader.Read();
                return;
            }
            var end = reader.Name;
            reader.Read();
            reader.MoveToContent();
            while ( reader.Name != end && !reader.EOF )
            {
                if ( reader.IsStartElement( "Start", SeriesXmlNamespace ) )
                {
                    // The Zoom attribute is read while the reader is still on the Start element,
                    // before the rotation reads it; when the attribute is missing, the current
                    // zoom is kept.
                    var startZoomText = reader.GetAttribute( "Zoom" );
                    if ( startZoomText != null )
                    {
                        this.StartZoom = XmlConvert.ToDouble( startZoomText );
                    }
                    // Reads straight into the field, bypassing the RotationStart setter, so the
                    // notifications are raised here by hand.
                    this.start.ReadXml( reader );
                    this.OnPropertyChanged( "RotationStart" );
                    this.OnPropertyChanged( "StartAngleX" );
                    this.OnPropertyChanged( "StartAngleY" );
                    this.OnPropertyChanged( "StartAngleZ" );
                }
                else if ( reader.IsStartElement( "Stop", SeriesXmlNamespace ) )
                {
                    var stopZoomText = reader.GetAttribute( "Zoom" );
                    if ( stopZoomText != null )
                    {
                        this.StopZoom = XmlConvert.ToDouble( stopZoomText );
                    }
                    this.stop.ReadXml( reader );
                    this.OnPropertyChanged( "RotationStop" );
                    this.OnPropertyChanged( "StopAngleX" );
                    this.OnPropertyChanged( "StopAngleY" );
                    this.OnPropertyChanged( "StopAngleZ" );
                }
                else
                {
                    // Unknown nodes are skipped one node at a time until the series element's end
                    // tag is reached.
                    reader.Read();
                }
                reader.MoveToContent();
            }
            reader.ReadEndElement();
        }

        protected override void WriteXmlCore( XmlWriter writer )
        {
            if ( writer == null )
            {
                throw new ArgumentNullException( "writer" );
            }

            // Each rotation is written inside its own Start or Stop element, with the zoom as an
            // attribute formatted by XmlConvert, which does not depend on culture.
            writer.WriteStartElement( "Start", SeriesXmlNamespace );
            writer.WriteAttributeString( "Zoom", XmlConvert.ToString( this.StartZoom ) );
            var rotationStart = this.RotationStart;
            rotationStart.WriteXml( writer );
            writer.WriteEndElement();
            writer.WriteStartElement( "Stop", SeriesXmlNamespace );
            writer.WriteAttributeString( "Zoom", XmlConvert.ToString( this.StopZoom ) );
            this.RotationStop.WriteXml( writer );
            writer.WriteEndElement();
        }

        public override Image2_5dSeries Clone()
        {
            // Copies by writing this series into a new XElement and reading it back into a new
            // series that gets the same name through its constructor.
            var root = new System.Xml.Linq.XElement( System.Xml.Linq.XName.Get( XmlElementName, SeriesXmlNamespace ) );
            this.WriteToElement( root );
            Image2_5dSeries result = new Image2_5dStartStopSeries( this.Name );
            result.ReadFromElement( root );
            return result;
        }

        protected override void OnNumberOfFramesChanged( int oldValue, int newValue )
        {
            // 0 or 1 frames mark the series as not ready; the base handling runs afterwards.
            this.IsReady = newValue > 1;
            base.OnNumberOfFramesChanged( oldValue, newValue );
        }

        #endregion methods
    }
}
