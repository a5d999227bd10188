/*
 * Holds the common state of processing panels: the function tree root, the selected function,
 * whether the panel is active, whether its function can be applied, and the FunctionViewModel
 * whose inputs, outputs and preview the panel shows. Derived classes supply the parameter view
 * model and the selected tree item. They react to changes through the OnSelectedFunctionChanged
 * and OnIsActiveChanged hooks. All change notifications pass through the OnPropertyChanged
 * override, so SuspendPropertyChanged silences them until it is cleared, and then one refresh for
 * all properties is raised. DoShowNamingOptions preselects a naming category and opens the naming
 * options window.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Document;

namespace Zenlelio.Micro.Processing.ViewModels
{
    public abstract class ProcessingViewModelBase : ExtendedViewModelBase
    {
        #region Class Members

        /// <summary>
        /// Created once and never replaced, so bindings to FunctionsTree keep pointing at the same
        /// root.
        /// </summary>
        private readonly FunctionTreeItem functionsTree = new FunctionTreeItem("root");
        private FunctionBase selectedFunction;
        private bool isActive;
        private bool isFunctionAvailable;
        /// <summary>
        /// While true, every change notification raised through OnPropertyChanged is dropped.
        /// </summary>
        private bool suspendPropertyChanged;

        private FunctionViewModel functionViewModel;

        /// <summary>
        /// The log used for output.
        /// </summary>
        protected static readonly ILog2 Log = Log4NetWrapper.GetLogger(typeof(ProcessingViewModelBase));

        #endregion


        #region Constructor
        ///<summary>
        /// ProcessingViewModelBase Class Constructor
        ///</summary>
        protected ProcessingViewModelBase()
        {
        }


        #endregion




        #region Public Properties

        /// <summary>
        /// Gets the ParameterViewModel. This property must be implemented in the inheritated class.
        /// </summary>
        /// <returns>The property returns the ParameterViewModel. In this case, the ParameterViewModel is of Type IParameterViewModel.</returns>
        public abstract IParametersViewModel ParameterViewModel { get; }

        /// <summary>
        /// This property returns the actually selected function tree item.
        /// </summary>
        /// <returns>
        /// The property returns a value of Type FunctionTreeItem.
        /// </returns>
        public abstract FunctionTreeItem SelectedFunctionTreeItem { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is active.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is active; otherwise, <c>false</c>.
        /// </value>
        public bool IsActive
        {
            get { return this.isActive; }

            set
            {
                // Only a real change runs the hook and the notification; the hook runs first, so
                // listeners see whatever state it leaves.
                if (this.isActive != value)
                {
                    this.isActive = value;
                    this.OnIsActiveChanged();
                    this.OnPropertyChanged("IsActive");
                }
            }
        }

        /// <summary>
        /// Gets the function tree which is structuring all available functions for this GUI.
        /// </summary>
        public FunctionTreeItem FunctionsTree
        {
            get
            {
                return this.functionsTree;
            }
        }

        /// <summary>
        /// Gets the selected function currently in use by this GUI.
        /// </summary>
        public virtual FunctionBase SelectedFunction
        {
            get { return this.selectedFunction; }

            protected set
            {
                var oldValue = this.selectedFunction;
                var newValue = value;

                // Compared by reference, so assigning an equal but distinct function still counts
                // as a change; the hook receives both values before PropertyChanged is raised.
                if (!ReferenceEquals(oldValue, newValue))
                {
                    this.selectedFunction = newValue;

                    this.OnSelectedFunctionChanged(oldValue, newValue);
                    this.OnPropertyChanged("SelectedFunction");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the currently selected function is applicable.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is applicable; otherwise, <c>false</c>.
        /// </value>
        public bool IsFunctionAvailable
        {
            get { return this.isFunctionAvailable; }

            set
            {
                if (this.isFunctionAvailable != value)
                {
                    this.isFunctionAvailable = value;

                    this.OnPropertyChanged("IsFunctionAvailable");
                }
            }
        }

        /// <summary>
        /// Setting this to false, even when it is already false, raises one notification with an
        /// empty property name, which WPF bindings treat as a change of every property.
        /// </summary>
        protected bool SuspendPropertyChanged
        {
            get { return this.suspendPropertyChanged; }

            set
            {
                this.suspendPropertyChanged = value;

                if (!value)
                {
                    this.OnPropertyChanged(String.Empty);
                }
            }
        }

        public FunctionViewModel FunctionViewModel
        {
            get
            {
                return this.functionViewModel;
            }

            protected set
            {
                var oldValue = this.functionViewModel;
                // On replacement, the previous view model is detached from its function; on the
                // first assignment oldValue is null and this is skipped. This setter raises no
                // PropertyChanged.
                if (oldValue != value)
                {
                    this.functionViewModel = value;

                    if (oldValue != null)
                    {
                        oldValue.Function = null;
                    }
                }
            }
        }

        public IEnumerable<InputPropertyViewModel> Inputs
        {
            // Inputs and Outputs fall back to empty sequences while no FunctionViewModel is set,
            // so bound lists show nothing.
            get { return this.FunctionViewModel != null ? this.FunctionViewModel.Inputs : Enumerable.Empty<InputPropertyViewModel>(); }
        }
        public IEnumerable<OutputPropertyViewModel> Outputs
        {
            get { return this.FunctionViewModel != null ? this.FunctionViewModel.Outputs : Enumerable.Empty<OutputPropertyViewModel>(); }
        }
        public PreviewViewModel Preview
        {
            get { return this.FunctionViewModel != null ? this.FunctionViewModel.Preview : null; }
        }

        public bool IsBatchControlEnabled
        {
            get { return true; }
        }

        public bool IsParametersControlEnabled
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Gets a Flag if GUI elements based on this ViewModel can be enabled / disabled by the user.
        /// </summary>
        public virtual bool EnableSettings
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Makes the entry for preselectedCategoryKey current in the default collection view of
        /// IndexedNames, so controls bound to that collection show it as selected, then opens the
        /// window registered as "NamingOptions".
        /// </summary>
        public static void DoShowNamingOptions(string preselectedCategoryKey)
        {
            var names = ApplicationInfo.Instance.IndexedNames;
            var view = CollectionViewSource.GetDefaultView(names);
            if (view != null)
            {
                view.MoveCurrentTo(names[preselectedCategoryKey]);
            }
            ApplicationContext.ShowWindow("NamingOptions");
        }
        #endregion













        #region Public Methods

        protected virtual void OnSelectedFunctionChanged(FunctionBase oldValue, FunctionBase newValue)
        {
        }

        protected virtual void OnIsActiveChanged()
        {
        }

        /// <summary>
        /// Every notification from this class and its derived classes passes through here, which is
        /// how SuspendPropertyChanged takes effect.
        /// </summary>
        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (!this.SuspendPropertyChanged)
            {
                base.OnPropertyChanged(e);
            }
        }


        #endregion
    }
}
