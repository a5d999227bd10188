/*
 * Binds a test function that raises errors on purpose to combo boxes. One box lists error
 * locations from the ErrorLocation enum; two others map bool settings to "No"/"Yes" and "2d"/"3d".
 * Each MetadataListItem property converts between the function's value and the matching list item
 * and notifies only on change.
 */
using System;

using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Processing.ViewModels;

namespace Zenlelio.Micro.Processing.ViewModels
{
    [DataContextEntry("ErrorTesterViewModel")]
    public class ErrorTesterViewModel : BatchableFunctionParametersViewModel<ErrorTester>
    {
        #region Constructor

        /// <summary>
        /// The lists are filled here, before any binding reads the item properties whose getters
        /// depend on them.
        /// </summary>
        public ErrorTesterViewModel(FunctionViewModel functionViewModel)
            : base(functionViewModel)
        {
            // Setup enum collection for combobox
            ErrorLocList = MetadataListItemCollection.ForEnum(typeof(ErrorLocation));

            // Standard boolean combo box
            MetadataListItemCollection boolList = new MetadataListItemCollection();
            // The item values are bools, to match the casts in the DummyProperty and Is3D setters.
            boolList.Add(new MetadataListItem(false, "No"));
            boolList.Add(new MetadataListItem(true, "Yes"));
            this.DummyPropList = boolList;

            // Standard boolean combo box
            MetadataListItemCollection binList = new MetadataListItemCollection();
            binList.Add(new MetadataListItem(false, "2d"));
            binList.Add(new MetadataListItem(true, "3d"));
            this.Is3DList = binList;
        }

        public ErrorTesterViewModel()
            : this(CreateBatchFunctionViewModel())
        {
        }

        #endregion

        #region Members

        public MetadataListItemCollection Is3DList {get; set;} 
        public MetadataListItemCollection ErrorLocList {get; set;}
        public MetadataListItemCollection DummyPropList {get; set;}

        public MetadataListItem ErrorLocation
        {
            // Indexes the list by the enum's integer value, so the item at position N must be the
            // one for value N; the other getters use GetAtValue instead.
            get { return this.ErrorLocList[(int)this.Function.ErrorLocation]; }
            set
            {
                if (!this.Function.ErrorLocation.Equals(value.Value))
                {
                    this.Function.ErrorLocation = (ErrorLocation)value.Value;
                    this.OnPropertyChanged("ErrorLocation");
                }
            }
        }

        public MetadataListItem DummyProperty
        {
            get { return this.DummyPropList.GetAtValue(this.Function.DummyProperty); }
            set
            {
                if (!this.Function.DummyProperty.Equals(value.Value))
                {
                    this.Function.DummyProperty = (bool)value.Value;
                    this.OnPropertyChanged("DummyProperty");
                }
            }
        }

        public MetadataListItem Is3D
        {
            get { return this.Is3DList.GetAtValue(this.Function.Is3D); }
            set
            {
                // Compares the bool with the boxed item value, so selecting the current item
                // leaves the function unchanged and raises no notification.
                if (!this.Function.Is3D.Equals(value.Value))
                {
                    this.Function.Is3D = (bool)value.Value;
                    this.OnPropertyChanged("Is3D");
                }
            }
        }

        #endregion

    }
}
