/*
 * Holds one selectable pair of image axes with a display label for a gallery; only IsSelected can
 * change after construction, and it raises PropertyChanged on every assignment.
 */
using System.Windows;
using System.ComponentModel;
using CyriTix;
using Zenlelio.Micro;
using Zenlelio.Micro.GUI;

namespace CyriTix.ViewModels
{
	/// <summary>
	/// Represents a selectable pair of axes for a 3D image gallery.
	/// </summary>
	public class ImageGalleryDimension : INotifyPropertyChanged
	{
		private ImageDimension axisX;
		private ImageDimension axisY;
		private string text;
		private bool selected;

        /// <summary>
        /// Initializes a new instance of the <see cref="ImageGalleryDimension"/> class.
        /// </summary>
		public ImageGalleryDimension(ImageDimension axisX, ImageDimension axisY, string text, bool selected)
		{
			this.axisX = axisX;
			this.axisY = axisY;
			this.text = text;
			this.selected = selected;
		}


		#region Properties
		/// <summary>
		/// Gets the x axis dimension.
		/// </summary>
		/// <value>The x axis dimension.</value>
		public ImageDimension AxisX
		{
			get { return axisX; }
		}


		/// <summary>
		/// Gets the y axis dimension.
		/// </summary>
		/// <value>The y axis dimension.</value>
		public ImageDimension AxisY
		{
			get { return axisY; }
		}


		/// <summary>
		/// Gets the text.
		/// </summary>
		/// <value>The text.</value>
		public string Text
		{
			get { return text; }
		}


		/// <summary>
		/// Gets or sets a value indicating whether this instance is selected.
		/// </summary>
		/// <value><c>true</c> if this instance is selected; otherwise, <c>false</c>.</value>
		public bool IsSelected
		{
			get { return selected; }
			set
			{
				// No equality check is made, so assigning the current value still raises a
				// notification.
				selected = value;
				OnPropertyChanged("IsSelected");
			}
		}
		#endregion Properties


		/// <summary>
		/// Occurs when a property value changes.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;


		/// <summary>
		/// Raises the <see cref="E:PropertyChanged"/> event.
		/// </summary>
		/// <param name="propertyName">Name of the property.</param>
		public void OnPropertyChanged(string propertyName)
		{
			// Public, so code outside this class can raise the event for any property name.
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
