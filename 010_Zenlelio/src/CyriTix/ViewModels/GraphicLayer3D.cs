/*
 * Graphic layer that holds the 3D measurements of a rendered view and stores them in the layer's
 * XML storage under the fixed name "3D Measurements".
 */
namespace CyriTix.ViewModels
{
    using Zenlelio.Micro;
    using Zenlelio.Micro.Graphics;
    using Zenlelio.Micro.Graphics;

    public class GraphicLayer3D
        :
        GraphicLayer
    {
        public const string DefaultName = "3D Measurements";
        private Render3dMeasurableCollection measurements;

        #region constructors

        public GraphicLayer3D()
            : this( null )
        {
        }

        public GraphicLayer3D( Render3dMeasurableCollection measurements )
        {
            this.measurements = measurements;
            if ( this.measurements != null )
            {
                this.measurements.Modified += this.OnModified;
            }
            Name = DefaultName;
        }

        #endregion constructors

        #region properties

        public Render3dMeasurableCollection Measurements
        {
            get
            {
                // Created on first access and subscribed to Modified, so changes to it mark the
                // layer as modified.
                if ( this.measurements == null )
                {
                    this.measurements = new Render3dMeasurableCollection();
                    this.measurements.Modified += this.OnModified;
                }
                return this.measurements;
            }
        }

        public override bool IsEmpty
        {
            // Reads the field rather than the property, so checking for emptiness never creates
            // the collection.
            get { return this.measurements == null || this.measurements.Count == 0; }
        }

        #endregion properties

        #region methods

        protected override void LoadFromXmlCore( IXStorage st )
        {
            // Goes through the property, so loading creates the collection if none exists yet.
            this.Measurements.LoadFromXml( st );
        }

        protected override void SaveToXmlCore( IXStorage st )
        {
            base.SaveToXmlCore( st );
            // Name is always written as DefaultName, after the base class has written its own
            // data; nothing is written for measurements that were never created.
            st.SetAttributeValue( "Name", DefaultName );
            if ( this.measurements != null )
            {
                this.measurements.SaveToXml( st );
            }
        }

        #endregion methods

        #region event handling

        private void OnModified( object sender, System.EventArgs e )
        {
            this.SetModified();
        }

        #endregion event handling
    }
}
