/*
 * Gives the whole application one lazily created, shared instance of this class through Instance;
 * the class holds no other state or behavior.
 */
using System;

namespace Zenlelio.Micro.Acquisition.ViewModels
{
    public class TransactedExperimentHelper
    {
        #region Singleton

        private static readonly Lazy<TransactedExperimentHelper> lazyInstance =
            new Lazy<TransactedExperimentHelper>(() => new TransactedExperimentHelper());

        public static TransactedExperimentHelper Instance
        {
            get
            {
                return lazyInstance.Value;
            }
        }

        #endregion
    }
}
