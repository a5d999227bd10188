/*
 * Supplies the state shared by every analysis parameter: key, name, source tag, execution and
 * interaction flags, pixel type, bit depth, and a counter of value changes. Derived types override
 * Calculate, OnClick, Clone and the code generators. They hook into XML persistence through
 * LoadFromXmlCore and SaveToXmlCore, which the interface methods call after handling the base
 * fields. Setters raise PropertyChanged by property name; no setter here calls Touch, though
 * derived value setters do.
 */
using System;
using System.Diagnostics;
using System.Windows.Input;
using Zenlelio.Micro.Analyzing.Apl;
using Zenlelio.Micro.Analyzing.Regions;
using CyriTix;
using System.ComponentModel;
using System.Threading;

namespace Zenlelio.Micro.Analyzing.Parameters
{
    /// <summary>
    /// Base class for analysis parameter
    /// </summary>
    [DebuggerDisplay("{GetDebugText()}")]
    public abstract class AnalysisParameterBase : INotifyPropertyChanged, ICloneable, IXPersistable
    {
        #region Constructur
        /// <summary>
        /// A new parameter starts with MustExecute true, which matches the default used when the
        /// element is missing from XML.
        /// </summary>
        public AnalysisParameterBase(string key, string source)
		{
		    Key = key;
            Source = source;
            mustExecute = true;
        }
        #endregion

        #region INotifyPropertyChanged Member
        /// <summary>
        /// Adds and removes handlers with a compare-and-swap loop on sc. The loop retries whenever
        /// another thread replaced the delegate between the read and the swap, so no lock is taken.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged 
        {
            add
            {
                PropertyChangedEventHandler tmp = sc;
                PropertyChangedEventHandler comparand;
                do
                {
                    comparand = tmp;
                    tmp = Interlocked.CompareExchange(ref sc, comparand + value, comparand);
                } while ((object)tmp != (object)comparand);
            }
            remove
            {
                PropertyChangedEventHandler tmp = sc;
                PropertyChangedEventHandler comparand;
                do
                {
                    comparand = tmp;
                    tmp = Interlocked.CompareExchange(ref sc, comparand - value, comparand);
                } while ((object)tmp != (object)comparand);
            }
        }

        private PropertyChangedEventHandler sc;
        #endregion

        #region Properties
        private string name;
        public string Name 
        {
            get { return name; }
            set
            {
                name = value;
                OnPropertyChanged("Name");
            }
        }

        public string NameLocalized
        {
            get
            {
                if ((name != null) && (name.StartsWith("@")))
                {
                    var s = name.Substring(1);
                    string path = s;
                    var pos = s.LastIndexOf('_');
                    if (pos>=0)
                    {
                        path = s.Substring(pos + 1);
                    }
                    return Localizer.Instance.GetString(s, path);
                }
                return name;
            }
        }

        private string key;
        public string Key
        {
        	get { return key; }
            set
            {
                key = value;
                OnPropertyChanged("Key");
            }
        }

        private string source;
        public string Source 
        {
            get { return source; }
            set
            {
                source = value;
                OnPropertyChanged("Source");
            }
        }

	    private bool needImage;
	    public bool NeedImage
	    {
	        get {return needImage; }
	        set
	        {
	            needImage = value;
	        }
	    }

        private bool mustExecute;
        public bool MustExecute
        {
            get { return mustExecute; }
            set
            {
                mustExecute = value;
                OnPropertyChanged("MustExecute");
            }
        }

        private bool isInteractive;
        public bool IsInteractive
        {
            get { return isInteractive; }
            set
            {
                isInteractive = value;
                OnPropertyChanged("IsInteractive");
            }
        }

        private bool isColor;
        public bool IsColor
	    {
            get { return isColor; }
            set
            {
                isColor = value;
                OnPropertyChanged("IsColor");
            }
        }

        private PixelType pixelType;
        public PixelType PixelType
	    {
            get { return pixelType; }
            set
            {
                pixelType = value;
                OnPropertyChanged("PixelType");
            }
        }

        /// <summary>
        /// Zero means not set; the getter then falls back to the component bit count of PixelType.
        /// </summary>
        private int validBits;
        /// <summary>
        /// Numbers of valid bits for type.
        /// </summary>
        public int ValidBits
        {
            get
            {
                if (validBits == 0)
                    return PixelType.GetComponentBitCount();
                return validBits;
            }
            set
            {
                validBits = value;
                OnPropertyChanged("ValidBits");
            }
        }

        /// <summary>
        /// Only Touch raises this counter, and nothing in this class lowers it.
        /// </summary>
        private int modificationCount = 0;
        public int ModificationCount
        {
            get
            {
                return modificationCount;
            }
        }

        /// <summary>
        /// Set when the parameter holds data changed since it was stored (the analysis wizard's
        /// teach mode sets it on the parameters it lists).
        /// </summary>
        public bool IsDataModified { get; set; }
        #endregion

        #region Methods (public)

	    public virtual void OnClick(Analyzer2dData analyzerData, RegionClass rc, int x, int y)
	    {
	    }
	    
        /// <summary>
	    /// Basic calculation method. Should be overridden by child classes to modify the analyzer.
	    /// </summary>
        public virtual void Calculate(Analyzer2dData analyzerData, RegionClass rc)
	    {
	    }

	    public virtual string GenerateCSharpCode()
	    {
	        return string.Empty;
	    }

        public virtual string GeneratePythonCode()
        {
            return string.Empty;
        }

	    /// <summary>
        /// Called when parameters values need to be copied to another instance of the (derived) object.
        /// </summary>
        public virtual void Copy(AnalysisParameterBase src)
	    {
            // Key and Source go through their setters and raise notices, while the other fields
            // are written directly. ValidBits is read through its getter, so a source left at 0
            // hands its derived bit count to the copy as a fixed value.
            Key = src.Key;
            name = src.Name;
            Source = src.Source;
            mustExecute = src.MustExecute;
            isInteractive = src.IsInteractive;
            validBits = src.ValidBits;
            isColor = src.IsColor;
            pixelType = src.PixelType;
	        needImage = src.NeedImage;
	    }

        /// <summary>
        /// Basic clone method. Should be overridden by child classes.
        /// </summary>
        public virtual object Clone()
        {
            return null;
        }
        #endregion

        #region Methods (Xml - Storage) 
        /// <summary>
        /// Called when parameters values should be restored from persistence
        /// </summary>
        /// <param name="st">Look at <see cref="IXStorage"/> for access details</param>
        void IXPersistable.LoadFromXml(IXStorage st)
        {
            // Reads the base fields first, with missing MustExecute and IsInteractive defaulting
            // to true; the derived LoadFromXmlCore runs last.
            Key = st.GetAttributeValue("Key", string.Empty);
            Name = st.GetElementValue("Name", string.Empty);
            Source = st.GetElementValue("Source", string.Empty);
            mustExecute = st.GetElementValue("MustExecute", true);
            isInteractive = st.GetElementValue("IsInteractive", true);
            LoadFromXmlCore(st);
        }

        protected virtual void LoadFromXmlCore(IXStorage st)
        {
        }

        /// <summary>
        /// Name is written only when set, and the two flags only when false, so a value of true is
        /// left out and read back as true by LoadFromXml.
        /// </summary>
        void IXPersistable.SaveToXml(IXStorage st)
        {
            st.SetAttributeValue("Key", Key);
            if (!string.IsNullOrEmpty(name))
                st.SetElementValue("Name", name);
            st.SetElementValue("Source", Source);
            if (!MustExecute)
                st.SetElementValue("MustExecute", MustExecute);
            if (!IsInteractive)
                st.SetElementValue("IsInteractive", IsInteractive);
            SaveToXmlCore(st);
          }

        protected virtual void SaveToXmlCore(IXStorage st)
        {
        }

        #endregion

        #region protected methods

        /// <summary>
        /// Raises PropertyChanged with this object as sender, but only when a handler is attached.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            if (sc != null)
            {
                sc(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Marks a value change; derived setters call it only when the stored value actually
        /// differs.
        /// </summary>
        protected void Touch()
        {
            modificationCount++;
        }

        #endregion

        #region Debug
        /// <summary>
        /// Feeds the DebuggerDisplay attribute with the ToString text.
        /// </summary>
        private string GetDebugText()
        {
            return ToString();
        }
        #endregion
    }
}
