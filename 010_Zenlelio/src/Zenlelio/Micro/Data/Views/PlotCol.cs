/*
 * Describes one plotted series: its display name, the index of its value source, a main brush, a
 * second brush and a visibility flag. Each setter raises PropertyChanged only when the new value
 * differs, and ValuesSource also rejects negative numbers.
 */
using System;

using System.Windows.Media;
using System.Windows;

using Zenlelio.Micro.Reflection;
using System.ComponentModel;
using Zenlelio.Micro.CoreControls;

namespace Zenlelio.Micro.Data.Views
{
    public class PlotCol : INotifyPropertyChanged
    {
        #region Fields

        private string plotName;
        private int valuesSource;
        private Brush plotColor;
		private Boolean visible;
		private Brush opacityColor;
		
        #endregion

        #region Constructors

        public PlotCol()
        {
            // Placeholder name and source 1, no brushes, visible by default.
            plotName = "TestDA";
            valuesSource = 1;
            plotColor = null;
			visible = true; 
			opacityColor = null;
        }
        public PlotCol(string name, int valueSource, Brush color, Boolean visible, Brush color1)
        {
            plotName = name;
            valuesSource = valueSource;
            plotColor = color;
			this.visible = visible;
			opacityColor = color1;
		}

        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Properties

        public string PlotName
        {
            get { return plotName; }
            set
            {
                if (plotName != value)
                {
                    plotName = value;
                    this.OnPropertyChanged("PlotName");
                }
            }
        }

		public Brush PlotColor
		{

			get { return plotColor; }
			set
			{
				// Brush does not overload ==, so this compares references; assigning an equal but
				// different brush instance still notifies.
				if (plotColor != value)
				{
					plotColor = value;
					this.OnPropertyChanged("PlotColor");
				}
			}
		}

		public Brush OpacityColor
		{

			get { return opacityColor; }
			set
			{
				if (opacityColor != value)
				{
					opacityColor = value;
					this.OnPropertyChanged("OpacityColor");
				}
			}
		}

		public int ValuesSource
        {
            get { return valuesSource; }
            set
            {
                // Negative values are silently dropped and the old source stays, so the value
                // never goes below 0 after construction. The constructor itself does no such
                // check.
                if (valuesSource != value && value>=0)
                {
                    valuesSource = value;
                    this.OnPropertyChanged("ValuesSource");
                }
            }
        }

		public Boolean Visible
		{
			get { return visible; }
			set
			{
				if (visible != value)
				{
					visible = value;
					this.OnPropertyChanged("Visible");
				}
			}
		}

		#endregion

		#region Methods

		protected virtual void OnPropertyChanged(string name)
        {
            // With no subscribers the event field is null, and calling it would throw.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        #endregion
    }
}
