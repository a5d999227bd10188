/*
 * Holds the choice of classifier for a teaching step, together with the classifier data that
 * belongs to it, and keeps both through copying and XML storage. Setting ClassifierType decides
 * MustRegionsTeach, which is true for MinDist, Maha, Bayes and RandomForest and false otherwise.
 * On load, the ClassifierType element gives a type string, and that string picks the classifier
 * data class the Classifier element is loaded into. On save, both are written back, the data only
 * when it exists. Clicks in the image are ignored.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace Zenlelio.Micro.Analyzing.Parameters
{
  using Zenlelio.Micro.Analyzing.Apl;
  using Zenlelio.Micro.Analyzing.Classify;
  using Zenlelio.Micro.Analyzing.Regions;
  using Zenlelio.Micro.Reflection;
  using Zenlelio.Micro.Utilities;

  /// <summary>
  /// A parameter to specify teaching in classifier.
  /// </summary>
  [AnalysisParameter("ParameterTeachClassifier", typeof(AnalysisParameterTeachClassifier))]
  public class AnalysisParameterTeachClassifier : AnalysisParameterBaseInteractive
  {
    /// <summary>
    /// These strings are the names listed in ClassifierTypes and also the suffix appended to the
    /// classifier data class name when a stored Classifier element is loaded, so renaming one
    /// changes which class is looked up.
    /// </summary>
    internal const string ClassifierTypeCMeans = "CMeans";
    internal const string ClassifierTypeKMeans = "KMeans";
    internal const string ClassifierTypeMinimumDistance = "MinDist";
    internal const string ClassifierTypeMahalanobis = "Maha";
    internal const string ClassifierTypeBayes = "Bayes";
    internal const string ClassifierTypeRandomForest = "RandomForest";

    /// <summary>
    /// Filled once in the constructor with one mode per classifier constant; nothing in this class
    /// adds or removes entries afterwards.
    /// </summary>
    private ObservableCollection<AnalysisParameterMode> classifierTypes;

    private string classifierType;

    private bool mustRegionsTeach;

    private ClassifierDataBase classifierData;

    /// <summary>
    /// Initializes a new instance of the <see cref="AnalysisParameterTeachClassifier"/> class.
    /// </summary>
    public AnalysisParameterTeachClassifier()
      : this(String.Empty)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="AnalysisParameterTeachClassifier"/> class with setting the key of parameter.
    /// </summary>
    /// <param name="key">
    /// The key (name) of this parameter.
    /// </param>
    public AnalysisParameterTeachClassifier(string key)
      : this(key, "ParameterTeachClassifier")
    {
    }

    private IXStorage storage = new XStorage("tmp");
    /// <summary>
    /// Initializes a new instance of the <see cref="AnalysisParameterTeachClassifier"/> class with setting the key of parameter and the parameter's type.
    /// </summary>
    /// <param name="key">
    /// The key (name) of this parameter.
    /// </param>
    /// <param name="source">
    /// The parameter's type.
    /// </param>
    protected AnalysisParameterTeachClassifier(string key, string source)
      : base(key, source)
    {
      // This goes through the ClassifierType setter with MinDist, so a new instance starts with
      // MustRegionsTeach set to true.
      this.InitializeClassifierTypes();
    }

    /// <summary>
    /// Gets or sets a value indicating whether must regions teach.
    /// </summary>
    public bool MustRegionsTeach
    {
      get
      {
        return this.mustRegionsTeach;
      }

      // There is no Touch here; the value follows from ClassifierType, and the notification is
      // raised on every assignment.
      set
      {
        this.mustRegionsTeach = value;
        this.OnPropertyChanged("MustRegionsTeach");
      }
    }

    /// <summary>
    /// Gets the classifier types.
    /// </summary>
    /// <value>
    /// The classifier types.
    /// </value>
    public ObservableCollection<AnalysisParameterMode> ClassifierTypes
    {
      get
      {
        return this.classifierTypes;
      }
    }

    /// <summary>
    /// Gets or sets a classifier's type.
    /// </summary>
    /// <value>
    /// The classifier's type.
    /// </value>
    public string ClassifierType
    {
      get
      {
        return this.classifierType;
      }

      set
      {
        // Touch runs only on a real change, but the teaching flag and the notification below run
        // on every assignment, even for the same value.
        if (this.classifierType != value)
        {
          this.classifierType = value;
          this.Touch();
        }

        // MinDist, Maha, Bayes and RandomForest set MustRegionsTeach to true; CMeans, KMeans and
        // any other value, including null, set it to false. For example, assigning "Bayes" gives
        // true and "KMeans" gives false.
        switch (this.classifierType)
        {
          case ClassifierTypeMinimumDistance:
          case ClassifierTypeMahalanobis:
          case ClassifierTypeBayes:
          case ClassifierTypeRandomForest:
            this.MustRegionsTeach = true;
            break;
          default:
            this.MustRegionsTeach = false;
            break;
        }

        this.OnPropertyChanged("ClassifierType");
      }
    }

    /// <summary>
    /// Gets or sets the classifier data.
    /// </summary>
    internal ClassifierDataBase ClassifierData
    {
      get
      {
        return this.classifierData;
      }

      set
      {
        // Touch only on a real change; the notification is raised every time.
        if (this.classifierData != value)
        {
          this.classifierData = value;
          this.Touch();
        }

        this.OnPropertyChanged("ClassifierData");
      }
    }

    /// <summary>
    /// Event handler to notify that a user have clicked somewhere.
    /// </summary>
    /// <param name="analyzerData">
    /// The analyzer data.
    /// </param>
    /// <param name="rc">
    /// The selected region class.
    /// </param>
    /// <param name="x">
    /// The x coordinate.
    /// </param>
    /// <param name="y">
    /// The y coordinate.
    /// </param>
    public override void OnClick(Analyzer2dData analyzerData, RegionClass rc, int x, int y)
    {
    }

    /// <summary>
    /// To copy from source to this instance
    /// </summary>
    /// <param name="src">
    /// Parameter whose contents are to be copied.
    /// </param>
    public void Copy(AnalysisParameterTeachClassifier src)
    {
      // Fields are assigned directly, so neither Touch nor change notifications run.
      // ClassifierData is assigned as it is, not rebuilt.
      base.Copy(src);
      this.classifierType = src.ClassifierType;
      this.mustRegionsTeach = src.MustRegionsTeach;
      this.classifierData = src.ClassifierData;
      foreach (IXStorage t in src.storage.GetElements(null))
        this.storage.SetElement(t);
    }

    /// <summary>
    /// Copy this instance into an newly allocated object.
    /// </summary>
    /// <returns>Cloned object</returns>
    public override object Clone()
    {
      // The new instance starts with MinDist from its constructor before Copy overwrites the type
      // field.
      AnalysisParameterTeachClassifier p = new AnalysisParameterTeachClassifier();
      p.Copy(this);
      return p;
    }

    /// <summary>
    /// Load parameters content from xml file.
    /// </summary>
    /// <param name="st">
    /// The storage to load from.
    /// </param>
    protected override void LoadFromXmlCore(IXStorage st)
    {
      base.LoadFromXmlCore(st);
      // This is the default when no ClassifierType element is stored; it is set on the field, so
      // no Touch or notification runs.
      this.classifierType = ClassifierTypeKMeans;
      this.mustRegionsTeach = false;
      string className;
      ClassifierDataBase classifierData;
      // Elements are handled in stored order. SaveToXmlCore writes ClassifierType before
      // Classifier, so the type is already known when the class name is built; if Classifier came
      // first, the name would be built from KMeans.
      foreach (IXStorage t in st.GetElements(null))
      {
        switch (t.Name)
        {
          case "Name":
            break;
          case "ClassifierType":
            // The value is read by name from st rather than from t and goes through the setter, so
            // MustRegionsTeach follows the loaded type.
            this.ClassifierType = st.GetElementValue("ClassifierType", ClassifierTypeKMeans);
            break;
          case "Classifier":
            // The class name is this prefix plus the type string, e.g. type Bayes gives the name
            // ending in ClassifierDataBayes.
            className = "Zenlelio.Micro.Processing;Zenlelio.Micro.Analyzing.Classify.ClassifierData";
            className += this.ClassifierType;
            classifierData = (ClassifierDataBase)Zenlelio.Micro.Utilities.Helpers.ObjectFromSource(className);
            // When no object comes back, no data is loaded and ClassifierData is still set, to
            // null, which clears any earlier value.
            if (classifierData != null)
            {
              t.LoadElementData(classifierData);
            }

            this.ClassifierData = classifierData;
            break;
          default:
            this.storage.SetElement(t);
            break;
        }
      }
    }

    /// <summary>
    /// Save parameter content to xml element.
    /// </summary>
    /// <param name="st">
    /// The storage to save to.
    /// </param>
    protected override void SaveToXmlCore(IXStorage st)
    {
      base.SaveToXmlCore(st);
      st.SetElementValue("ClassifierType", this.classifierType);
      // The Classifier element is written only when data exists; loading XML without it leaves
      // ClassifierData as it was.
      if (this.ClassifierData != null)
      {
        st.SaveElementData("Classifier", this.ClassifierData);
      }
    }

    #region Private methods
    /// <summary>
    /// Initialize the classifier type.
    /// </summary>
    private void InitializeClassifierTypes()
    {
      // The order of these additions is the order the modes appear in ClassifierTypes.
      this.classifierTypes = new ObservableCollection<AnalysisParameterMode>();
      this.classifierTypes.Add(new AnalysisParameterMode(ClassifierTypeCMeans));
      this.classifierTypes.Add(new AnalysisParameterMode(ClassifierTypeKMeans));
      this.classifierTypes.Add(new AnalysisParameterMode(ClassifierTypeMinimumDistance));
      this.classifierTypes.Add(new AnalysisParameterMode(ClassifierTypeMahalanobis));
      this.classifierTypes.Add(new AnalysisParameterMode(ClassifierTypeBayes));
      this.classifierTypes.Add(new AnalysisParameterMode(ClassifierTypeRandomForest));

      this.ClassifierType = ClassifierTypeMinimumDistance;
    }
    #endregion
  }
}
