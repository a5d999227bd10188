/*
 * Pairs an analysis condition with a class view model so the two can be bound together, and lets
 * callers raise PropertyChanged by name.
 */
using System.ComponentModel;

using Zenlelio.Micro.Analyzing;
using Zenlelio.Micro.Analyzing.Controls;
using Zenlelio.Micro.Analyzing.Parameters;
using Zenlelio.Micro.Analyzing.Regions;

namespace Zenlelio.Micro.Analyzing.ViewModels
{
    /// <summary>
    /// Holds the analysis condition and its class view model.
    /// </summary>
    public class AnalysisConditionViewModel : INotifyPropertyChanged
    {


        #region INotifyPropertyChanged Members

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region AnalysisCondition

        /// <summary>
        /// Gets or sets the analysis condition.
        /// </summary>
        /// <value>The analysis condition.</value>
        public AnalysisConditionBase AnalysisCondition
        {
            // Auto-implemented accessors raise no change notification, so code that replaces
            // AnalysisCondition or ClassViewModel must call OnPropertyChanged with the property
            // name for bindings to refresh.
            get;
            set;
        }

        #endregion

        #region ClassViewModel

        /// <summary>
        /// Gets or sets the class view model.
        /// </summary>
        /// <value>The class view model.</value>
        public ClassViewModel ClassViewModel
        {
            get;
            set;
        }

        #endregion

        /// <summary>
        /// Raises the for property of the <see cref="E:PropertyChanged"/> event.
        /// </summary>
        /// <param name="name">The name.</param>
        public void OnPropertyChanged(string name)
        {
            // With no subscribers the event field is null and nothing is raised; otherwise every
            // handler gets this instance as sender and the given name, which is not checked
            // against real property names.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

    }
}
