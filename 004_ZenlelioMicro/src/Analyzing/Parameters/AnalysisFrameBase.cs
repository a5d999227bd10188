/*
 * Holds the frame, viewer and activation flag of a frame-based analysis step and lets derived
 * steps extend copying and XML storage. LoadFromXml and SaveToXml handle Source themselves and
 * then call the Core hooks, so a derived class stores only its own values and can rely on Source
 * being read first. Touch counts changes without raising PropertyChanged, so change counting and
 * UI notification are separate calls.
 */
using System;
using System.Windows;
using System.ComponentModel;
using System.Runtime.CompilerServices;

using Zenlelio.Micro;
using CyriTix;

using Zenlelio.Micro.Analyzing.Regions;

namespace Zenlelio.Micro.Analyzing.Parameters
{
	public class AnalysisFrameBase : AnalysisBaseBase, INotifyPropertyChanged, ICloneable, IXPersistable
	{
        #region members

		// frame
        private int modificationCount;
		private MeasureFrame measureFrame;

		private bool inActivateFrame;

		// attach to a view
		private object viewer;

        #endregion

		public event PropertyChangedEventHandler PropertyChanged;

		// properties
        #region Properties

		public MeasureFrame MeasureFrame
		{
			get { return this.measureFrame; }
			set { this.measureFrame = value; }
		}

		public object Viewer
		{
			get { return this.viewer; }
			set { this.viewer = value; }
		}

		public bool InActivateFrame
		{
			get { return this.inActivateFrame; }
			set { this.inActivateFrame = value; }
		}

		// returns the number of changes
		public virtual int ModificationCount
		{
			get { return this.modificationCount; }
		}

        #endregion

        #region Operators

		public virtual void Activate()
		{
		}

		public virtual void Deactivate()
		{
		}

		/// <summary>
		/// Copies only Source and the frame reference, so both objects share one MeasureFrame; the
		/// viewer and InActivateFrame keep their own values.
		/// </summary>
		public virtual void Copy(AnalysisFrameBase src)
		{
			this.Source = src.Source;
			this.measureFrame = src.MeasureFrame;
		}

		/// <summary>
		/// The base yields null; a real copy comes only from an override.
		/// </summary>
		public virtual object Clone()
		{
			return null;
		}

		void IXPersistable.LoadFromXml(IXStorage st)
		{
			this.Source = st.GetElementValue("Source", string.Empty);
			LoadFromXmlCore(st);
		}

		void IXPersistable.SaveToXml(IXStorage st)
		{
			st.SetElementValue("Source", this.Source);
			SaveToXmlCore(st);
		}

		protected virtual void LoadFromXmlCore(IXStorage st)
		{
		}

		protected virtual void SaveToXmlCore(IXStorage st)
		{
		}

		// called when data in parameter is changed.
		protected void Touch()
		{
			this.modificationCount++;
		}

		protected void OnPropertyChanged(string name)
		{
			if(this.PropertyChanged != null)
				this.PropertyChanged(this, new PropertyChangedEventArgs(name));
		}

        #endregion

    }

}
