using System.IO;

namespace CyriTix
{
    public partial class BinaryData
    {
        /// <summary>
        /// Replaces the content by the image saved as a CZI file (an image attachment, e.g. a PSF),
        /// the form GetImageDocument opens again; the data format becomes "CZI".
        /// </summary>
        public void SetData(ImageDocument document)
        {
            string fileName = Path.Combine(Path.GetTempPath(), System.Guid.NewGuid().ToString("N") + ".czi");
            try
            {
                document.Save(fileName, new ImageSavingOptions { RememberFileName = false });
                this.SetData(File.ReadAllBytes(fileName));
                this.DataFormat = "CZI";
            }
            finally
            {
                File.Delete(fileName);
            }
        }
    }
}
