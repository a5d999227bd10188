/*
 * Holds the settings for one analysis run: the MeasureFeedback passed to the constructor, the
 * names of the input image, output image and result table, and the accessors resolved for the
 * input image. The name properties notify bound views through OnPropertyChanged. Changing the
 * input name discards both accessor fields, so an accessor is never kept for a name it was not set
 * for.
 */
using Zenlelio.Micro.Analyzing.Extra;
using CyriTix;

namespace Zenlelio.Micro.Analyzing.ViewModels
{
    public class AnalyzerExecuterViewModel : ViewModelBase
    {
        public AnalyzerExecuterViewModel(MeasureFeedback analyzerData)
        {
            AnalyzerData = analyzerData;
        }

        private MeasureFeedback analyzerData;

        public MeasureFeedback AnalyzerData
        { 
            get
            { return analyzerData;} 
            set 
            { this.analyzerData = value;}
        }    

        private string inputImageName = "Input";

        public string InputImageName
        { 
            get
            { return inputImageName; }
            set
            {
                if (inputImageName != value)
                {
                    inputImageName = value;
                    // Both accessor fields belong to the previous input name, so they are dropped
                    // here. OutputImageName has no such cache to clear.
                    inputImageAccessorCollection = null;
                    inputImageAccessor = null;
                    OnPropertyChanged("InputImageName");
                }
            }
        }
  
        private string outputImageName = "Output";

        public string OutputImageName
        {
            get 
            { return outputImageName; }
            set 
            { 
                if (outputImageName != value)
                {
                    outputImageName = value;
                    OnPropertyChanged("OutputImageName");
                }
            }
        }



        private string dataTableName = "DataTable";

        public string DataTableName
        {
            get { return dataTableName; }
            set
            {
                // Unlike the other name setters, this one does not compare first, so every
                // assignment raises a change, even one with the same value.
                dataTableName = value;                 
                OnPropertyChanged("DataTableName");
            }
        }


        private ImageAccessor inputImageAccessor;

        public ImageAccessor InputImageAccessor
        {
            get { return this.inputImageAccessor; }
            set { this.inputImageAccessor = value; }
        }


        private ImageAccessorCollection inputImageAccessorCollection;

        public ImageAccessorCollection InputImageAccessorCollection
        {
            get { return this.inputImageAccessorCollection; }
            private set { this.inputImageAccessorCollection = value; }
        }
    }
}
