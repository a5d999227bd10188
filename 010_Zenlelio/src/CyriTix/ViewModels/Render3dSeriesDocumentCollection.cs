/*
 * Lists animation series documents from the 3D render series subfolder and offers filtered views
 * by series kind. The rotation views pick rotation series whose invariant plane equals the plane
 * GetOrthogonalPlane returns for the given dimension. The other views filter by concrete type.
 */
namespace CyriTix.ViewModels
{
    using System.Collections.Generic;
    using System.Linq;

    using Zenlelio.Micro.Reflection;

    [Zenlelio.Micro.Reflection.PlugIn(typeof(Zenlelio.Micro.Document.IDocumentCollection))]
    public class Render3dSeriesDocumentCollection : Render3dDocumentCollection<Render3dSeriesDocument>
    {
        public static readonly string SubFolder = "3D render series";

        public Render3dSeriesDocumentCollection()
            : base("Render series", SubFolder)
        {
        }

        [NotNull]
        public IEnumerable<Render3dSeriesDocument> TurnAroundX
        {
            get
            {
                // Each view is a lazy query, so every enumeration reflects the collection's
                // current contents. Documents with a null Series match none of the views.
                return this.GetRotationSeries(((ImageDimension)'X').GetOrthogonalPlane());
            }
        }

        [NotNull]
        public IEnumerable<Render3dSeriesDocument> TurnAroundY
        {
            get { return this.GetRotationSeries(((ImageDimension)'Y').GetOrthogonalPlane()); }
        }

        [NotNull]
        public IEnumerable<Render3dSeriesDocument> TurnAroundZ
        {
            get { return this.GetRotationSeries(((ImageDimension)'Z').GetOrthogonalPlane()); }
        }

        [NotNull]
        public IEnumerable<Render3dSeriesDocument> PositionList
        {
            get { return this.Where(doc => doc.Series is Render3dPositionListSeries); }
        }

        [NotNull]
        public IEnumerable<Render3dSeriesDocument> StartStop
        {
            get { return this.Where(doc => doc.Series is Render3dStartStopSeries); }
        }

        [NotNull]
        private IEnumerable<Render3dSeriesDocument> GetRotationSeries(CyriTix.View.ImagePlane invariantPlane)
        {
            return this.Where(doc =>
                                  {
                                      var rotaion = doc.Series as Render3dRotationSeries;
                                      return rotaion != null
                                             && rotaion.InvariantPlane == invariantPlane;
                                  });
        }

        protected override string FileExtension
        {
            get
            {
                return Render3dSeriesDocument.DefaultFileExtension;
            }
        }
    }
}
