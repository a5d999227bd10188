/*
 * Exposes a parameter as editable text. Plain string parameters are edited directly. Any other
 * type is accepted when its TypeConverter can convert both to and from string; it is then wrapped
 * in a property that reads and writes the value as an invariant-culture string and reports string
 * as its type and default. The factory also marks the editor as multiline when the string default
 * contains a carriage return or line feed.
 */
namespace Zenlelio.Micro.Processing.ViewModels
{
    using System;
    using System.ComponentModel;
    using Zenlelio.Micro.Processing.Reflection;
    using Zenlelio.Micro.Reflection;

    public class TextParameterViewModel : SingleFunctionParameterViewModel
    {
        private bool isMultiline;

        public TextParameterViewModel(IFunctionProperty functionProperty)
            : base(functionProperty)
        {
        }

        public string Uid
        {
            get { return "FuncProps_" + Name + "_TextUID"; }
        }

        public string Text
        {
            // A null value shows as an empty string, so setting "" after null counts as no change
            // and leaves Value null.
            get { return this.Value == null ? string.Empty : this.Value.ToString(); }

            set
            {
                if (this.Text != value)
                {
                    this.Value = value;
                    this.OnPropertyChanged("Text");
                }
            }
        }

        public override bool IsEnabled
        {
            // True for string and for object-typed properties; wrapped properties report string,
            // so converted types stay enabled too.
            get { return this.PropertyType.IsAssignableFrom(typeof(string)) && base.IsEnabled; }
        }

        public bool IsMultiline
        {
            get
            {
                return this.isMultiline;
            }

            set
            {
                if (this.IsMultiline != value)
                {
                    this.isMultiline = value;
                    this.OnPropertyChanged("IsMultiline");
                }
            }
        }

        public static IFunctionPropertyViewModelFactory GetFactory()
        {
            return factory.Value;
        }

        private static readonly Lazy<Factory> factory = new Lazy<Factory>();

        /// <summary>
        /// This class is used by the static method <see cref="GetFactory"/>.
        /// </summary>
        [UsedImplicitly]
        private sealed class Factory : IFunctionPropertyViewModelFactory
        {
            #region IFunctionPropertyViewModelFactory Members
            public FunctionPropertyViewModel TryCreateViewModel(IFunctionProperty functionProperty)
            {
                TextParameterViewModel viewModel = null;

                if (CanCreateViewModelImpl(functionProperty, out TypeConverter converter))
                {
                    // Plain string properties pass through unwrapped; the converter is non-null
                    // exactly when wrapping is needed.
                    var wrappedProperty = converter is null
                        ? functionProperty : new FunctionPropertyWrapper(functionProperty, converter);
                    var defaultValue = wrappedProperty.Metadata.GetDefaultValue<string>();
                    viewModel = new TextParameterViewModel(wrappedProperty)
                    {
                        IsMultiline = defaultValue != null && defaultValue.IndexOfAny(this.newlines) != -1
                    };
                }

                return viewModel;
            }

            public bool CanCreateViewModel(IFunctionProperty functionProperty)
            {
                return CanCreateViewModelImpl(functionProperty, out TypeConverter _);
            }

            private static bool CanCreateViewModelImpl(IFunctionProperty functionProperty, out TypeConverter converter)
            {
                if (!functionProperty.IsParameter())
                {
                    converter = null;
                    return false;
                }

                if (functionProperty.PropertyType == typeof(string))
                {
                    converter = null;
                    return true;
                }

                // TypeDescriptor.GetConverter falls back to the plain TypeConverter, which cannot
                // convert from string, so types without a dedicated converter are rejected; int is
                // accepted through Int32Converter.
                converter = TypeDescriptor.GetConverter(functionProperty.PropertyType);
                return converter.CanConvertTo(typeof(string)) && converter.CanConvertFrom(typeof(string));
            }

            private readonly char[] newlines = { '\r', '\n' };

            #endregion

            private sealed class FunctionPropertyWrapper : FunctionPropertyWrapperBase
            {
                private readonly FunctionPropertyMetadata metadata;
                private readonly TypeConverter converter;

                public FunctionPropertyWrapper(IFunctionProperty coreProperty, TypeConverter converter)
                    : base(coreProperty)
                {
                    if (converter is null)
                    {
                        throw new ArgumentNullException("converter");
                    }

                    this.converter = converter;
                    var coreMetadata = coreProperty.Metadata;
                    var defaultValue = coreMetadata.DefaultValue;
                    if (defaultValue != null)
                    {
                        // The default is stored as invariant text, so a double default of 0.5
                        // becomes "0.5" in any culture.
                        defaultValue = converter.ConvertToInvariantString(defaultValue);
                    }

                    // Built once; the fields that can change are copied from the core metadata on
                    // every read below.
                    this.metadata = new FunctionPropertyMetadata(this.Name, null, defaultValue, coreMetadata.ShowAll);
                }

                public override FunctionPropertyMetadata Metadata
                {
                    get
                    {
                        var coreMetadata = base.Metadata;
                        this.metadata.Visibility = coreMetadata.Visibility;
                        this.metadata.IsEnabled = coreMetadata.IsEnabled;
                        this.metadata.Id = coreMetadata.Id;
                        this.metadata.ShowAll = coreMetadata.ShowAll;
                        return this.metadata;
                    }
                }

                public override object Value
                {
                    get
                    {
                        // Invariant conversion keeps the text independent of the UI culture, so
                        // 1.5 reads "1.5" even where a comma is the decimal separator.
                        return this.converter.ConvertToInvariantString(base.Value);
                    }

                    set
                    {
                        // The cast accepts only a string or null. Parsing is left to the
                        // converter, and text it cannot read fails there before the core value is
                        // touched.
                        base.Value = this.converter.ConvertFromInvariantString((string)value);
                    }
                }

                public override Type PropertyType
                {
                    get { return typeof(string); }
                }
            }
        }
    }
}
