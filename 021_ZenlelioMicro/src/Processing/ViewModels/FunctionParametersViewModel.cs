/*
 * Backs the parameter panel of a processing function. It hands the view the FunctionViewModel's
 * parameter list, names the control to load through an assembly-and-type source string, and
 * decides whether the defaults button shows. Copy, paste and their availability are passed to a
 * CopyPasteParameters helper built from the same function view model. Saving and loading XML goes
 * to the function itself when it implements IXPersistable, and otherwise to each parameter in
 * turn. When the function view model requests a child update, DefaultButtonVisibility is announced
 * again so bindings re-read it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;

using JetBrains.Annotations;

using Zenlelio.Micro.Processing.Controls;
using Zenlelio.Micro.Processing.Reflection;

namespace Zenlelio.Micro.Processing.ViewModels
{
    /// <summary>
    /// Represents a view model that exposes the controls for creating the appropriate function parameter inputs and
    /// container controlls for input properties.
    /// </summary>
    public class FunctionParametersViewModel : IParametersViewModel, ICopyPaste, INotifyPropertyChanged, IXPersistable
    {
        /// <summary>
        /// Constant that holds the default control source for the FunctionParametersControl.
        /// </summary>
        [NotNull]
        public static readonly string DefaultControlSource = typeof(FunctionParametersControl).Assembly + ";" + typeof(FunctionParametersControl);

        /// <summary>
        /// Shared with the CopyPasteParameters helper and subscribed to in the constructor; the
        /// parameter list and both XML paths read through it.
        /// </summary>
        [NotNull]
        private readonly FunctionViewModel functionViewModel;

        [NotNull]
        private readonly CopyPasteParameters copyPasteParameters;

        /// <summary>
        /// Set to DefaultControlSource by the constructor; null is allowed, and the setter stores
        /// whatever it is given.
        /// </summary>
        [CanBeNull]
        private string functionParametersControlSource;

        /// <summary>
        /// Defines the visibility for the GetDefaultBtn in the GUI. 
        /// </summary>
        private Visibility? defaultButtonVisibility;

        /// <summary>
        /// Initializes a new instance of the <see cref="FunctionParametersViewModel"/> class.
        /// </summary>
        /// <param name="functionViewModel">
        /// The function view model.
        /// </param>
        public FunctionParametersViewModel(FunctionViewModel functionViewModel)
        {
            this.functionViewModel = functionViewModel;
            copyPasteParameters = new CopyPasteParameters(functionViewModel);
            // The handler is wrapped by WeakEventHandler.Wrap together with a callback that
            // removes it from ChildViewModelUpdateRequested; each raise ends up in Update.
            this.functionViewModel.ChildViewModelUpdateRequested += WeakEventHandler.Wrap(OnChildViewModelUpdateRequested, h => functionViewModel.ChildViewModelUpdateRequested -= h);

            // Assigned through the property so the change check runs; the field is still null
            // here, so the value is stored and PropertyChanged is raised, though nothing can be
            // subscribed yet.
            FunctionParametersControlSource = DefaultControlSource;
        }

        /// <summary>
        /// Gets or sets the DefaultButtonVisibility.
        /// </summary>
        public Visibility? DefaultButtonVisibility
        {
            get
            {
                // An explicitly set value wins. Null falls back to the computed one: Visible when
                // there is at least one parameter, Collapsed when the list is empty.
                return defaultButtonVisibility ?? GetDefaultButtonVisibility();
            }

            set
            {
                // Setting raises no PropertyChanged here; bindings pick the new value up only when
                // Update announces DefaultButtonVisibility.
                defaultButtonVisibility = value;
            }
        }

        /// <summary>
        ///  Gets the function view model.
        /// </summary>
        [NotNull]
        public FunctionViewModel FunctionViewModel
        {
            get
            {
                return functionViewModel;
            }
        }

        /// <summary>
        /// Gets the function view model properties.
        /// </summary>
        public IList<SingleFunctionParameterViewModel> Parameters
        {
            get
            {
                return functionViewModel.Parameters;
            }
        }

        /// <summary>
        /// Gets or sets the function parameters control source.
        /// </summary>
        [CanBeNull]
        public string FunctionParametersControlSource
        {
            get
            {
                return functionParametersControlSource;
            }

            set
            {
                // Compared through the getter, so assigning the same string again raises no
                // notification.
                if (value != FunctionParametersControlSource)
                {
                    functionParametersControlSource = value;
                    OnPropertyChanged("FunctionParametersControlSource");
                }
            }
        }

        /// <summary>
        /// Gets the control for input properties.
        /// </summary>
        /// <returns>The function parameters control data context</returns>
        public object FunctionParametersControlDataContext
        {
            get
            {
                // The view model itself is the data context of the control named by
                // FunctionParametersControlSource.
                return this;
            }
        }

        /// <summary>
        /// Resets the processing function.
        /// </summary>
        public virtual void ResetProcessingFunction()
        {
            this.FunctionViewModel.ResetParameters();
        }

        /// <summary>
        /// Gets a value indicating whether can copy.
        /// </summary>
        public virtual bool CanCopy
        {
            get
            {
                // Availability and the copy and paste actions below all come from the
                // CopyPasteParameters instance created in the constructor for the same function
                // view model.
                return copyPasteParameters.CanCopy;
            }
        }

        /// <summary>
        /// Gets a value indicating whether can paste.
        /// </summary>
        public virtual bool CanPaste
        {
            get
            {
                return copyPasteParameters.CanPaste;
            }
        }

        /// <summary>
        /// Copies the parameters.
        /// </summary>
        public virtual void Copy()
        {
            copyPasteParameters.Copy();
        }

        /// <summary>
        /// Pastes the parameters.
        /// </summary>
        public virtual void Paste()
        {
            copyPasteParameters.Paste();
        }

        /// <summary>
        /// The to string.
        /// </summary>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        public override string ToString()
        {
            var builder = new StringBuilder();
            // Casting Function to object lets ?? fall back to the string "null". With no function
            // and three parameters, the result reads FunctionParametersViewModel { Function =
            // null, 3 Parameters }; a subclass shows its own type name.
            builder
                .Append(GetType().Name)
                .Append(" { ")
                .Append("Function = ")
                .Append((object)functionViewModel.Function ?? "null")
                .Append(", ")
                .Append(Parameters.Count())
                .Append(" Parameters")
                .Append(" }");
            return builder.ToString();
        }

        /// <summary>
        /// The load from Xml.
        /// </summary>
        /// <param name="st">
        /// The storage.
        /// </param>
        public virtual void LoadFromXml(IXStorage st)
        {
            // A function that persists itself takes the whole storage. Otherwise each parameter
            // reads its own child from the same storage.
            var persistable = FunctionViewModel.Function as IXPersistable;
            if (persistable == null)
            {
                foreach (var param in Parameters)
                {
                    param.LoadFromXmlChild(st);
                }
            }
            else
            {
                persistable.LoadFromXml(st);
                // After the function has loaded itself, the function view model is told that
                // property values changed; the per-parameter branch makes no such call.
                FunctionViewModel.OnFunctionPropertyValueChanged();
            }
        }

        /// <summary>
        /// The save to Xml.
        /// </summary>
        /// <param name="st">
        /// The storage.
        /// </param>
        public virtual void SaveToXml(IXStorage st)
        {
            var persistable = FunctionViewModel.Function as IXPersistable;
            if (persistable == null)
            {
                // Each parameter is written on its own. One that throws NotSupportedException is
                // left out of the storage while the rest are still saved; any other exception
                // propagates.
                foreach (var param in Parameters)
                {
                    try
                    {
                        // Can not access underlying properties for some functions.
                        param.SaveToXmlChild(st);
                    }
                    catch (NotSupportedException)
                    {
                    }
                }
            }
            else
            {
                persistable.SaveToXml(st);
            }
        }

        /// <summary>
        /// The on Property changed.
        /// </summary>
        /// <param name="propertyName">
        /// The propertyName name.
        /// </param>
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                // A null name is sent as an empty string, which WPF bindings take as a change of
                // every property.
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName ?? string.Empty));
            }
        }

        /// <summary>
        /// Called to update the control.
        /// </summary>
        protected virtual void Update()
        {
            // Runs for each ChildViewModelUpdateRequested. Announcing the property makes bindings
            // run the getter again, which recomputes the visibility from the current parameter
            // count when no explicit value is set.
            OnPropertyChanged("DefaultButtonVisibility");
        }

        /// <summary>
        /// The get default btn visibility.
        /// </summary>
        /// <returns>
        /// The <see cref="Visibility"/>.
        /// </returns>
        private Visibility GetDefaultButtonVisibility()
        {
            return Parameters.Any() ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// The on child view model update requested.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void OnChildViewModelUpdateRequested(object sender, EventArgs e)
        {
            Update();
        }

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
