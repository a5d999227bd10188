/*
 * Base of every interactive analysis setting: it keeps the identity (Key, Source, Name), the
 * execution flags and the pixel format the step works on. Setters of the notifying properties
 * raise PropertyChanged with the property name, which the owning collection forwards as
 * ItemChanged, while Touch separately counts changes that alter the parameter set. XML handling is
 * split: the interface methods read and write the shared values, then call LoadFromXmlCore or
 * SaveToXmlCore for a derived type's own values. Copy follows the same layering, and Clone is left
 * to derived types.
 */
using System;
using System.Text;
using System.ComponentModel;

using Zenlelio.Micro;
using CyriTix;
using Zenlelio.Micro.Analyzing;
using Zenlelio.Micro.Analyzing.Regions;
using Zenlelio.Micro.Analyzing.Apl;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Analyzing.Parameters
{
	/// <summary>
	/// The settings associated with a segmentation
	/// </summary>
	[System.Diagnostics.DebuggerDisplay("{GetDebugText()}")]
	public abstract class AnalysisInteractiveParameterBase : INotifyPropertyChanged, ICloneable, IXPersistable
	{
        #region members

		// global
        private string name;
        private bool isInteractive;
        private int modificationCount;

		// kernel settings
		private bool mustExecute;
        private bool isColor;
        private bool needImage;

		private PixelType pixelType;
        private int validBits;

		#endregion

		/// <summary>
		/// MustExecute starts true, matching the default LoadFromXml uses when the element is
		/// absent.
		/// </summary>
		public AnalysisInteractiveParameterBase(string key,string source)
		{
			this.Key = key;
			this.Source = source;
			this.mustExecute = true;
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public string Name
		{
			set
			{
				this.name = value;
				OnPropertyChanged("Name");
			}
			get
			{
				return this.name;
			}
		}

		public string NameLocalized
		{
			get
			{
				if( !string.IsNullOrEmpty(name) )
				{
					if( name.StartsWith("@") )
					{
						var nameText = name.Substring(1);

						var pos = nameText.LastIndexOf('_');
						string defaultText = nameText;
						if( pos >= 0 )
							defaultText = nameText.Substring(pos + 1);

						return Localizer.Instance.GetString(nameText, defaultText);
					}
				}
				return name;
			}

		}

        public string Key { get; set; }

        public string Source { get; set; }

		public bool NeedImage
		{
			get { return this.needImage; }
			set { this.needImage = value; }
		}

		public bool MustExecute
		{
			set
			{
				this.mustExecute = value;
				OnPropertyChanged("MustExecute");
			}
			get
			{
				return this.mustExecute;
			}
		}

		public bool IsInteractive
		{
			set
			{
				this.isInteractive = value;
				OnPropertyChanged( "IsInteractive" );
			}
			get
			{
				return this.isInteractive;
			}
		}

		public bool IsColor
		{
			set
			{
				this.isColor = value;
				OnPropertyChanged("IsColor");
			}
			get  
			{
                return this.isColor;
			}
		}

		public PixelType PixelType
		{
			set
			{
				this.pixelType = value;
				OnPropertyChanged("PixelType");
			}
			get
			{
				return this.pixelType;
			}
		}

		/// <summary>
		/// Zero means unset: the getter then reports the component bit count of PixelType, so the
		/// value follows later PixelType changes.
		/// </summary>
		public int ValidBits
		{
			set
			{
				this.validBits = value;
				OnPropertyChanged("ValidBits");
			}
			get
			{
				if( validBits == 0 )
					return PixelHelper.GetComponentBitCount(PixelType);

				return this.validBits;
			}
		}

		/// <summary>
		/// 変更された回数をしめす。
		/// </summary>
		public int ModificationCount
		{
			get { return this.modificationCount; }
		}

		public virtual void Reset()
		{
        }

		/// <summary>
		/// Local segementationのために、選択部分の半自動セグメンテーションを行う。
		/// </summary>
		public virtual void SemiSegment()
		{
		}

		/// <summary>
		/// Local segementationのために、選択部分の半自動セグメンテーションを行う。
		/// </summary>
		public virtual void SemiSegment(Analyzer2dData analyzerData, Analyzer2dParameter ap, int x, int y)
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
        
		public void RaisePropertyChanged(string propertyName)
		{
			OnPropertyChanged(propertyName);
		}

		/// <summary>
		/// Assigns fields directly, so no PropertyChanged is raised; IsColor, NeedImage, PixelType
		/// and ValidBits are not copied.
		/// </summary>
		public virtual void Copy(AnalysisInteractiveParameterBase src)
		{
			this.Key = src.Key;
			this.name = src.Name;
			this.Source = src.Source;
			this.mustExecute = src.MustExecute;
			this.isInteractive = src.IsInteractive;
		}

		public virtual object Clone()
		{
			return null;
		}

		void IXPersistable.LoadFromXml(IXStorage st)
		{
			// Name goes through its setter and so raises PropertyChanged; the two flags are set on
			// the fields without notification.
			this.Key = st.GetAttributeValue("Key", string.Empty);
			this.Name = st.GetElementValue("Name",string.Empty);
			this.Source = st.GetElementValue("Source",string.Empty);
			this.mustExecute = st.GetElementValue("MustExecute",true);
			this.isInteractive = st.GetElementValue("IsInteractive",true);

			LoadFromXmlCore(st);
		}

		void IXPersistable.SaveToXml(IXStorage st)
		{
			st.SetAttributeValue("Key",this.Key);

			if( !string.IsNullOrEmpty(this.name) )
				st.SetElementValue("Name",this.name);

			st.SetElementValue("Source",this.Source);
			// The flags are written only when false; an absent element loads as true, so the
			// default needs no XML.
			if(!MustExecute)
				st.SetElementValue("MustExecute",MustExecute);
			if(!IsInteractive)
				st.SetElementValue("IsInteractive",IsInteractive);

			SaveToXmlCore(st);
		}

		protected virtual void LoadFromXmlCore(IXStorage st)
		{
		}

		protected virtual void SaveToXmlCore(IXStorage st)
		{
		}

		protected void OnPropertyChanged(string name)
		{
			if(this.PropertyChanged != null)
				this.PropertyChanged(this, new PropertyChangedEventArgs(name));
		}
		/// <summary>
		/// パラメータ構成に影響がる場合、Touchします。
		/// </summary>
		protected void Touch()
		{
			this.modificationCount++;
		}

		private string GetDebugText()
		{
			return ToString();
		}
	}
	
}
