/*
 * Presents a function's outputs for binding. It forwards the preview and the outputs collection
 * from the FunctionViewModel it wraps, and it works out whether any output is visible. When the
 * function view model raises ChildViewModelUpdateRequested, Update recomputes the naming-button
 * visibility. It then raises PropertyChanged with an empty name so that bindings reread every
 * property. The subscription goes through WeakEventHandler.Wrap, and the second lambda lets the
 * wrapper remove itself from that same event.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing.ViewModels
{
    internal class FunctionOutputViewModel : INotifyPropertyChanged
    {
        [NotNull]
        private readonly FunctionViewModel functionViewModel;


        private Visibility namingButtonVisibility;


        #region Constructors

        public FunctionOutputViewModel([NotNull] FunctionViewModel functionViewModel)
        {
            if (functionViewModel == null)
            {
                throw new ArgumentNullException("functionViewModel");
            }

            this.functionViewModel = functionViewModel;

            this.functionViewModel.ChildViewModelUpdateRequested +=
                WeakEventHandler.Wrap(
                    (sender, e) => this.Update(),
                    handler => functionViewModel.ChildViewModelUpdateRequested -= handler);

            // DEBUG: <RefCount tracking>
            if (ObjectObserver.Instance.TrackUIElements)
            {
                ObjectObserver.Instance.Register(this);
            }
            // DEBUG: </RefCount tracking>
        }

        #endregion

        #region INotifyPropertyChanged Members

        /// <summary>
        /// INotifyPropertyChanged<see cref="PropertyChangedEventHandler"/>.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
        #region Public Properties

        [NotNull]
        public PreviewViewModel Preview
        {
            get
            {
                return this.functionViewModel.Preview;
            }
        }

        public Visibility NamingButtonVisibility
        {
            get { return namingButtonVisibility; }
            // The setter raises no notification of its own. Bindings are refreshed by the
            // empty-name PropertyChanged that Update sends after setting this value.
            private set
            {
                if (namingButtonVisibility != value)
                {
                    namingButtonVisibility = value;
                }
            }
        }

        [NotNull]
        public ReadOnlyObservableCollection<OutputPropertyViewModel> Outputs
        {
            get { return this.functionViewModel.Outputs; }
        }

        /// <summary>
        /// Only outputs whose Visibility is Visible count. A function whose outputs are all hidden
        /// or collapsed reports false, and so does an empty collection.
        /// </summary>
        public bool HasOutputs
        {
            get
            {
                return this.Outputs.Any(o => o.Visibility == Visibility.Visible);
            }
        }

        public void ShowNamingOptions()
        {
            ProcessingViewModelBase.DoShowNamingOptions("Function");
        }

        #endregion

        #region ToString override

        public override string ToString()
        {
            var sb = new StringBuilder();

            // The cast to object lets the null-coalescing fall back to the text "null". For
            // example, a function with three outputs gives "FunctionOutputViewModel { Function =
            // <function text>, 3 Outputs }".
            sb.Append(this.GetType().Name)
                .Append(" { Function = ")
                .Append((object)this.functionViewModel.Function ?? "null")
                .Append(", ")
                .Append(this.Outputs.Count())
                .Append(" Outputs")
                .Append(" }");

            return sb.ToString();
        }

        #endregion


        internal void Update()
        {
            this.UpdateNamingButtonVisibility();

            // An empty property name tells WPF that all properties changed. This refreshes
            // Preview, Outputs, HasOutputs and NamingButtonVisibility at once.
            this.OnPropertyChanged(string.Empty);
        }


        protected void OnPropertyChanged(string name)
        {
            var propertyChanged = this.PropertyChanged;
            if (propertyChanged != null)
            {
                propertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        private void UpdateNamingButtonVisibility()
        {
            int visibleOutputs = this.Outputs.Count(op => op.Visibility == Visibility.Visible);
            // Hidden, rather than Collapsed, keeps the button's layout space when nothing is
            // visible. For example, two outputs with one Visible gives Visible, and two with none
            // Visible gives Hidden.
            this.NamingButtonVisibility = visibleOutputs == 0 ? Visibility.Hidden : Visibility.Visible;
        }
    }
}
