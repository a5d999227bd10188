/*
 * Lets scripts list, open, select and remove acquisition experiments by working on the Experiments
 * category of the shared document manager. Every read wraps the HardwareExperiment in a new
 * ZenExperiment. Membership is decided by file name rather than object identity, so separate
 * wrappers around the same file count as one experiment. Lookups by name or file name search the
 * opened experiments first; if none matches, they load a new experiment and do not add it to the
 * collection. Setting the active experiment first triggers the one-time acquisition tab
 * initialization, then adds the experiment if needed and makes it current.
 */
using System;
using System.Runtime.InteropServices;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Scripting.ProcessingSettings;
using Zenlelio.Micro.Scripting.Core;

namespace Zenlelio.Micro.Scripting
{
    public class ZenExperiments : StandardOleMarshalObject    {
        public ZenExperiments()
        {
        }

        /// <summary>
        /// the number of all opened experiments
        /// </summary>
        public int Count
        {
            get { return ApplicationDocumentManager.Instance.Categories[DocumentCategories.Experiments].Count; }
        }

        /// <summary>
        /// The current active experiment. If null, no active experiment exists.
        /// </summary>
        public ZenExperiment ActiveExperiment
        {
            get
            {
                // The as-cast gives null both when nothing is current and when the current item is
                // not a HardwareExperiment. Each read wraps the core in a new ZenExperiment, so
                // two reads return different objects.
                HardwareExperiment exp = ApplicationDocumentManager.Instance.Categories[DocumentCategories.Experiments].CurrentItem as HardwareExperiment;
                if (exp != null) return new ZenExperiment(exp);
                else return null;
            }

            set
            {
                // initialize acquisition tab if not initalized
                InitializeAcquisitionTab();

                //set experimnet 
                if (Contains(value))
                    ApplicationDocumentManager.Instance.Categories[DocumentCategories.Experiments].CurrentItem = value.Core;
                else
                {
                    // Adding before assigning keeps the current item a member of the category.
                    Add(value);
                    ApplicationDocumentManager.Instance.Categories[DocumentCategories.Experiments].CurrentItem = value.Core;
                }
            }
        }

        /// <summary>
        /// Adds an experiment to the experiment collection.
        /// </summary>
        /// <param name="experiment">The experiment to add.</param>
        public void Add(ZenExperiment experiment)
        {
            // A disposed core is skipped without an error, so the call does nothing for it.
            if (!experiment.Core.IsDisposed)
                ApplicationDocumentManager.Instance.Categories[DocumentCategories.Experiments].Add(experiment.Core);
        }

        /// <summary>
        /// Deletes the specified experiment from the experiment collection and disposes it of all its reource (see ZenExperiment.Delete()).
        /// </summary>
        /// <param name="experiment">The experiment to delete.</param>
        public void Delete(ZenExperiment experiment)
        {
            experiment.Delete();
        }

        /// <summary>
        /// Checks whether the specified experiment is in the experiment collection.
        /// </summary>
        /// <param name="experiment">The experiment to check.</param>
        /// <returns>true if the experiment is in the experiment collection; otherwise, false.</returns>
        public bool Contains(ZenExperiment experiment)
        {
            // The foreach casts every item of the category to HardwareExperiment. The match is an
            // exact, case-sensitive comparison of file names.
            foreach (HardwareExperiment exp in ApplicationDocumentManager.Instance.Categories[DocumentCategories.Experiments])
            {
                if (exp.FileName == experiment.Core.FileName)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the experiment with the specified name, if it is opened;
        /// otherwise returns a new experiment which loads the experiment file with the given name.
        /// </summary>
        /// <param name="name">The name of the requested experiment.</param>
        /// <returns>The requested experiment.</returns>
        public ZenExperiment GetByName(String name)
        {
            // Example: with name "Scan", an opened experiment matches if its Name is "Scan" or
            // "Scan" followed by the experiment extension. Name, not FileName, is compared in both
            // cases.
            String filename = name + HardwareExperiment.FileExtension;

            foreach (HardwareExperiment exp in ApplicationDocumentManager.Instance.Categories[DocumentCategories.Experiments])
            {
                if (exp.Name == name)                    
                    return new ZenExperiment(exp);
                else if(exp.Name == filename)
                    return new ZenExperiment(exp);
            }

            // No opened experiment matched, so a new one is loaded from the given name and
            // returned without being added to the category.
            ZenExperiment newExp = new ZenExperiment();
            newExp.Load(name);
            return newExp;
        }

        /// <summary>
        /// Returns the experiment with the specified file name, if it is opened;
        /// otherwise returns a new experiment which loads the experiment file with the given file name.
        /// </summary>
        /// <param name="fileName">The file name of the requested experiment.</param>
        /// <returns>The requested experiment.</returns>
        public ZenExperiment GetByFileName(String fileName)
        {
            foreach (HardwareExperiment exp in ApplicationDocumentManager.Instance.Categories[DocumentCategories.Experiments])
            {
                if (exp.FileName == fileName)
                    return new ZenExperiment(exp);
            }

            // Same fallback as GetByName: the loaded experiment is not added to the category.
            ZenExperiment newExp = new ZenExperiment();
            newExp.Load(fileName);
            return newExp;
        }

        private void InitializeAcquisitionTab()
        {
            // The boolean result is discarded. The call is made for its side effect: only the
            // first call in the process sends the InitializeAcquisitionTab request, and later
            // calls reuse the cached answer.
            InteractiveScriptingProvider.Instance.CanProcessRequests();
        }
    }
}
