/*
 * Exposes the scale bar function's orientation, corner alignment and border distance to a WPF
 * screen. It translates between the function's enum values and the list items a combo box shows.
 * Each setter writes straight into Function and raises a notification only when the value changes.
 * ResetFunctionParameters restores bottom-right, horizontal placement through those same setters.
 */
using System.Drawing;
using System.Windows.Controls;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Processing.ViewModels;

namespace Zenlelio.Micro.Processing.ViewModels
{
	/// <summary>
	/// WPF DataContext for a draw scale bar function
	/// </summary>
	[DataContextEntry("DrawScaleBarIntoImageViewModel")]
	public sealed class DrawScaleBarIntoImageViewModel :
		BatchableFunctionParametersViewModel<DrawScaleBarIntoImage>
	{
		/// <summary>
		/// Built once per instance from the enum members; the getters below return the item whose
		/// value matches the function's current setting.
		/// </summary>
		private readonly MetadataListItemCollection orientationList =
			MetadataListItemCollection.ForEnum(typeof(System.Windows.Controls.Orientation));
		private readonly MetadataListItemCollection alignmentList =
			MetadataListItemCollection.ForEnum(typeof(ContentAlignment));


		#region Constructors & Destructors
		public DrawScaleBarIntoImageViewModel(FunctionViewModel functionViewModel)
			: base(functionViewModel)
		{
			this.ResetFunctionParameters();
		}

		public DrawScaleBarIntoImageViewModel() :
			this(CreateBatchFunctionViewModel())
		{}
		#endregion


		#region Public properties
		public MetadataListItem Orientation
		{
			get { return this.OrientationList.GetAtValue(this.Function.Orientation); }
			set
			{
				// Compares the function's enum with the item's boxed value, so picking the current
				// item raises no notification.
				if (!this.Function.Orientation.Equals(value.Value))
				{
					this.Function.Orientation = (System.Windows.Controls.Orientation)value.Value;
					this.OnPropertyChanged("Orientation");
				}
			}
		}

		public MetadataListItem Alignment
		{
			get { return this.AlignmentList.GetAtValue(this.Function.Alignment); }
			set
			{
				if (!this.Function.Alignment.Equals(value.Value))
				{
					this.Function.Alignment = (ContentAlignment)value.Value;
					this.OnPropertyChanged("Alignment");
				}
			}
		}

		public int DistanceFromBorder
		{
			get { return this.Function.DistanceFromBorder; }
			set
			{
				if (this.Function.DistanceFromBorder != value)
				{
					this.Function.DistanceFromBorder = value;
					this.OnPropertyChanged("DistanceFromBorder");
				}
			}
		}

		[NotNull]
		public MetadataListItemCollection OrientationList
		{
			get
			{
				return this.orientationList;
			}
		}

		public MetadataListItemCollection AlignmentList
		{
			get { return this.alignmentList; }
		}
		#endregion


		#region Overrides from FunctionParameterViewModel
		/// <summary>
		/// Resets this view model and the underlying function to there default parameters
		/// </summary>
		public override void ResetFunctionParameters()
		{
			// The base reset runs first. Alignment and orientation then go through the property
			// setters, which notify only when the value differs from what the function already
			// holds.
			base.ResetFunctionParameters();

			this.Alignment = this.AlignmentList.GetAtValue(ContentAlignment.BottomRight);
			this.Orientation = this.OrientationList.GetAtValue(System.Windows.Controls.Orientation.Horizontal);
		}
		#endregion
	}
} // Zenlelio.Micro.Processing.ViewModels
