/*
 * Takes a snapshot of a region set by saving it to a new temporary file, and later rebuilds a
 * fresh Regions2d from that file under the stored class name.
 */
namespace Zenlelio.Micro.Analyzing.ViewModels
{
    /// <summary>
    /// Represents an undo item for regions.
    /// </summary>
    public class UndoItemRegion
    {
        private string fileName;
        private string regionClassName;

        public UndoItemRegion(Regions.Regions2d regions, string name)
        {
            this.regionClassName = name;
            this.fileName = System.IO.Path.GetTempFileName();
            regions.Save(this.fileName);
        }

        ~UndoItemRegion()
        {
            if (this.fileName == null)
            {
                return;
            }

            try
            {
                System.IO.File.Delete(this.fileName);
            }
            catch (System.IO.IOException)
            {
            }
            catch (System.UnauthorizedAccessException)
            {
            }
        }

        /// <summary>
        /// The returned object and the out parameter are the same new instance.
        /// </summary>
        public Regions.Regions2d Get(out string regionClassName, out Regions.Regions2d regions)
        {
            regionClassName = this.regionClassName;
            regions = new Regions.Regions2d(regionClassName, 0);
            regions.Load(this.fileName);
            return regions;
        }
    }
}
