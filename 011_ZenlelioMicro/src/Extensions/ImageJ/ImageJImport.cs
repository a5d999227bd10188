/*
 * Imports a file by having ImageJ open FilePath. Only FilePath is restored from storage; other
 * settings keep their constructor values, and strategy and format keep following the extension
 * defaults, while the inherited SaveToXml still writes all six.
 */
using System;
using Zenlelio.Micro;
using CyriTix;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.ImageJPlugin;

namespace Zenlelio.Micro.Extensions.ImageJ
{
    /// <summary>
    /// Implements an import function
    /// </summary>
    public class ImageJImport : ImageJRoutineBase
    {
        /// <summary>
        /// Loads the parameters for a xml storage.
        /// </summary>
        /// <param name="st">The xml stored parameters.</param>
        /// <exception cref="System.ArgumentNullException">if st is null</exception>
        public override void LoadFromXml(IXStorage st)
        {
            if (st == null)
            {
                throw new ArgumentNullException("st");
            }

            FilePath = st.GetElementValue<string>("FilePath", null);
        }

        /// <inheritdoc/>
        protected override void ProcessImageInImageJ()
        {
            ImageJCaller.Open(this.FilePath);
        }
    }
}
