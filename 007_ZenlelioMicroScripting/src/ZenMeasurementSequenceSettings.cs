/*
 * Script view of the application's InteractiveMeasurementSequences category. It reports the count,
 * gets and sets the active sequence, tests membership by file name, looks sequences up by name or
 * file name, adds them and deletes them. No state is stored here; ApplicationDocumentManager is
 * read on every call. Each program found is returned in a new ZenMeasurementSequenceSetting
 * wrapper. A lookup that misses creates a new wrapper and calls its Load, which adds the
 * extension, resolves the folder, checks the category once more, and only then opens the file and
 * registers it.
 */
namespace Zenlelio.Micro.Scripting
{
    using Zenlelio.Micro.Analyzing;
    using Zenlelio.Micro.Application;
    using Zenlelio.Micro.Scripting.Core;
    using System.Runtime.InteropServices;

    /// <summary>
    /// ZenMeasurementSequenceSettings
    /// </summary>
    public class ZenMeasurementSequenceSettings : StandardOleMarshalObject
    {
        /// <summary>
        ///  Initializes a new instance of the <see cref="ZenMeasurementSequenceSettings"/> class.
        /// </summary>
        public ZenMeasurementSequenceSettings()
        {
        }

        /// <summary>
        /// Gets the number of sequences of a measurement sequence collection.
        /// </summary>
        /// <value>The number of sequences.</value>
        public int Count
        {
            get
            {
                return ApplicationDocumentManager.Instance.Categories[DocumentCategories.InteractiveMeasurementSequences].Count;
            }
        }

        /// <summary>
        /// Gets or sets the active measurement sequence of a measurement sequence collection.
        /// </summary>
        /// <value>The active Measurement sequence.</value>
        public ZenMeasurementSequenceSetting ActiveMeasurementSequenceSetting
        {
            get
            {
                // The getter returns null when there is no current item or it is not an
                // InteractiveMeasureProgram.
                InteractiveMeasureProgram currentMeasurementSequenceSetting = ApplicationDocumentManager.Instance.Categories[DocumentCategories.InteractiveMeasurementSequences].CurrentItem as InteractiveMeasureProgram;
                if (currentMeasurementSequenceSetting != null)
                {
                    return new ZenMeasurementSequenceSetting(currentMeasurementSequenceSetting);
                }

                return null;
            }

            set
            {
                // A setting whose program file name is not yet listed is added before being made
                // current. A setting that is already listed is only made current.
                if (this.Contains(value))
                {
                    ApplicationDocumentManager.Instance.Categories[DocumentCategories.InteractiveMeasurementSequences].CurrentItem = value.Core;
                }
                else
                {
                    this.Add(value);
                    ApplicationDocumentManager.Instance.Categories[DocumentCategories.InteractiveMeasurementSequences].CurrentItem = value.Core;
                }
            }
        }

        /// <summary>
        /// Adds the specified measurement sequence.
        /// </summary>
        /// <param name="measurementSequenceSetting">The measurement sequence.</param>
        public void Add(ZenMeasurementSequenceSetting measurementSequenceSetting)
        {
            // A disposed program is not added, and no error is raised.
            if (!measurementSequenceSetting.Core.IsDisposed)
            {
                ApplicationDocumentManager.Instance.Categories[DocumentCategories.InteractiveMeasurementSequences].Add(measurementSequenceSetting.Core);
            }
        }

        /// <summary>
        /// Contains the specified measurement sequence.
        /// </summary>
        /// <param name="measurementSequenceSetting">The measurement sequence.</param>
        /// <returns>
        /// <c>true</c> if the measurement sequence is already located in
        /// the collection.
        /// </returns>
        public bool Contains(ZenMeasurementSequenceSetting measurementSequenceSetting)
        {
            foreach (InteractiveMeasureProgram document in ApplicationDocumentManager.Instance.Categories[DocumentCategories.InteractiveMeasurementSequences])
            {
                // Only file names are compared, so a separately opened program with the same
                // FileName already counts as contained.
                if (document.FileName == measurementSequenceSetting.Core.FileName)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Gets the measurement sequence.
        /// </summary>
        /// <param name="name">The name of the measurement sequence (without file extension).</param>
        /// <returns>
        /// A measurement sequence.
        /// </returns>
        public ZenMeasurementSequenceSetting GetByName(string name)
        {
            // The stored Name may be either the bare name or the name with the program extension;
            // the first program matching either form is returned.
            string fileName = name + InteractiveMeasureProgram.Extension;
            foreach (InteractiveMeasureProgram doc in ApplicationDocumentManager.Instance.Categories[DocumentCategories.InteractiveMeasurementSequences])
            {
                if (doc.Name == name)
                {
                    return new ZenMeasurementSequenceSetting(doc);
                }
                else if (doc.Name == fileName)
                {
                    return new ZenMeasurementSequenceSetting(doc);
                }
            }

            // When nothing matches, Load receives the bare name. A name without a folder ends up
            // under the program subfolder of My Documents, and the category is searched again
            // there before the file is opened.
            ZenMeasurementSequenceSetting set = new ZenMeasurementSequenceSetting();
            set.Load(name);
            return set;
        }

        /// <summary>
        /// Gets the measurement sequence.
        /// </summary>
        /// <param name="fileName">The name of the measurement sequence (with file extension).</param>
        /// <returns>
        /// A measurement sequence.
        /// </returns>
        public ZenMeasurementSequenceSetting GetByFileName(string fileName)
        {
            foreach (InteractiveMeasureProgram doc in ApplicationDocumentManager.Instance.Categories[DocumentCategories.InteractiveMeasurementSequences])
            {
                // This needs an exact match with the stored FileName; the argument is not
                // normalised before the comparison.
                if (doc.FileName == fileName)
                {
                    return new ZenMeasurementSequenceSetting(doc);
                }
            }

            // A miss sends the file name through Load, which may still find the program in the
            // category after adding the extension.
            ZenMeasurementSequenceSetting set = new ZenMeasurementSequenceSetting();
            set.Load(fileName);
            return set;
        }

        /// <summary>
        /// Delete the specified measurement sequence (file).
        /// </summary>
        /// <param name="measurementSequenceSetting">The measurement sequence.</param>
        public void Delete(ZenMeasurementSequenceSetting measurementSequenceSetting)
        {
            // ZenMeasurementSequenceSetting.Delete throws when the category holds one program or
            // fewer, and switches the current choice to Default when the deleted program was
            // current.
            measurementSequenceSetting.Delete();
        }
    }
}
