/*
 * Shows a boolean function parameter as a checkbox whose state is the parameter value. Update
 * inspects the parameter's value metadata; when that allows only one boolean, it forces the box to
 * that value and disables it. The nested factory selects this view model for bool-typed
 * properties.
 */
using System;
using System.Linq;

using Zenlelio.Micro.Processing.Reflection;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing.ViewModels
{
    public class CheckboxParameterViewModel : SingleFunctionParameterViewModel
    {
        bool canChoose = true;

        public CheckboxParameterViewModel([NotNull]IFunctionProperty functionProperty)
            : base(functionProperty)
        {
        }

        public string Content
        {
            get { return this.LocalizedName; }
        }

        public bool IsChecked
        {
            // Value must hold a boxed bool; unboxing null or any other type throws.
            get { return (bool)Value; }
            set
            {
                Value = value;
            }
        }

        public override bool IsEnabled
        {
            // Enabled only when the base allows it and the metadata leaves a choice.
            get { return base.IsEnabled && this.CanChoose; }
        }

        public string Uid
        {
            get { return "FuncProps_" + this.Name + "_CheckUID"; }
        }

        private bool CanChoose
        {
            get
            {
                return this.canChoose;
            }
            set
            {
                if (this.canChoose != value)
                {
                    this.canChoose = value;
                    // IsEnabled is derived from CanChoose, so its change is announced.
                    OnPropertyChanged("IsEnabled");
                }
            }
        }

        public static IFunctionPropertyViewModelFactory GetFactory()
        {
            return factory.Value;
        }

        /// <summary>
        /// Lazy creates the single shared factory on the first GetFactory call, with thread-safe
        /// initialization by default.
        /// </summary>
        static readonly Lazy<Factory> factory = new Lazy<Factory>();

        [UsedImplicitly]
        sealed class Factory : IFunctionPropertyViewModelFactory
        {
            public bool CanCreateViewModel(IFunctionProperty functionProperty)
            {
                return (functionProperty.PropertyType == typeof(bool));
            }

            public FunctionPropertyViewModel TryCreateViewModel(IFunctionProperty functionProperty)
            {
                if (!CanCreateViewModel(functionProperty))
                {
                    return null;
                }
                return new CheckboxParameterViewModel(functionProperty);
            }
        }

        public override void Update()
        {
            base.Update();
            this.CanChoose = this.ForceValue((this.Metadata.ValueMetadata as MetadataListItemCollection));
        }

        private bool ForceValue(MetadataListItemCollection items)
        {
            bool canChoose = true;
            if (items != null)
            {
                // Collects the distinct boolean values among the metadata items, ignoring values
                // of other types. For example, true, true gives one value, so the box is checked
                // and disabled, while true, false or no items leave it enabled and unchanged.
                bool[] usedValues = items.Select(item => item.Value).OfType<bool>().Distinct().ToArray();
                if (usedValues.Length == 1)
                {
                    canChoose = false;
                    this.IsChecked = usedValues[0];
                }
            }
            return canChoose;
        }
    }
}
