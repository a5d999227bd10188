/*
 * Holds the shared state of a tiling analysis parameter object: a source string, an untyped viewer
 * reference, the image analysis setting and an on/off tiling flag, plus a modification counter
 * that subclasses raise through Touch. XML persistence is split in two steps. The explicit
 * IXPersistable methods read or write the Source element and then pass the same storage to the
 * overridable Core hooks, so subclasses add their own elements after Source without handling it
 * themselves.
 */
using System;

namespace Zenlelio.Micro.Analyzing.Parameters
{
	public class AnalysisTilingBase : AnalysisBaseBase, System.ComponentModel.INotifyPropertyChanged, System.ICloneable, IXPersistable
	{
		private int modificationCount;
		private bool inActivateTiling = false;

		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        private object viewer;
        private Zenlelio.Micro.Analyzing.Regions.ImageAnalysisSetting imageAnalysisSetting;

        public object Viewer
        {
            get { return this.viewer; }
            set { this.viewer = value; }
        }

        public Zenlelio.Micro.Analyzing.Regions.ImageAnalysisSetting ImageAnalysisSetting
        {
            get { return this.imageAnalysisSetting; }
            set { this.imageAnalysisSetting = value; }
        }

		public bool InActivateTiling
		{
			get { return inActivateTiling; }
			set { inActivateTiling = value; }
		}

        /// <summary>
        /// The counter is private and changes only through Touch, which increments it, so it never
        /// decreases and callers can compare two readings to tell whether anything was touched in
        /// between.
        /// </summary>
        public virtual int ModificationCount
		{
            get { return this.modificationCount; }
		}

		public virtual void Activate()
		{
		}

		public virtual void Deactivate()
		{
		}

		/// <summary>
		/// Copy transfers only Source, so subclasses holding more state must override it to copy
		/// the rest.
		/// </summary>
		public virtual void Copy(AnalysisTilingBase src)
		{
			this.Source = src.Source;
		}

		public virtual object Clone()
		{
			return null;
		}

		void IXPersistable.LoadFromXml(IXStorage st)
		{
			this.Source = st.GetElementValue("Source", string.Empty);
			this.LoadFromXmlCore(st);
		}

		void IXPersistable.SaveToXml(IXStorage st)
		{
			st.SetElementValue("Source", this.Source);
			this.SaveToXmlCore(st);
		}

		protected virtual void LoadFromXmlCore(IXStorage st)
		{
		}

		protected virtual void SaveToXmlCore(IXStorage st)
		{
		}

		protected void Touch()
		{
			modificationCount++;
		}

        protected void OnPropertyChanged(string name)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(name));
            }
        }
    }
}
