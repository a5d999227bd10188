/*
 * Screen model for analyzing one image and writing results to a data folder under a base name. The
 * settings, folder and name are stored directly on an AnalyzeToFile function created with tiling
 * and dirty handling turned off, and each setter raises a change notice. IGetFunction returns that
 * same instance, so it already carries every value the user entered.
 */
using Zenlelio.Micro;
using Zenlelio.Micro.GUI;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Analyzing;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Analyzing.Regions;
using Zenlelio.Micro.Analyzing.Processing;
using Zenlelio.Micro.Processing.ViewModels;
#nullable enable

namespace Zenlelio.Micro.Analyzing.ViewModels
{
	[DataContextEntry("AnalyzeToFileViewModel")]
	public class AnalyzeToFileViewModel : AnalyzeViewModelBase, IGetFunction
	{
		private readonly AnalyzeToFile function;

		public AnalyzeToFileViewModel()
		{
			this.function = new AnalyzeToFile
			{
				UseTiling = false,
				UseDirtyHandling = false,
			};
		}

		/// <summary>
		/// Storing the selection on the function means the base class's lazy loading and file
		/// handlers also read and write the function's setting.
		/// </summary>
		public override ImageAnalysisSetting? ImageAnalysisSetting
		{
			get { return this.function.ImageAnalysisSetting; }
			set { this.function.ImageAnalysisSetting = value; base.OnPropertyChanged(nameof(this.ImageAnalysisSetting)); }
		}

		public string DataFolder
		{
			get { return this.function.DataFolder; }
			set { this.function.DataFolder = value; base.OnPropertyChanged(nameof(this.DataFolder)); }
		}

		public string BaseName
		{
			get { return this.function.BaseName; }
			set { this.function.BaseName = value; base.OnPropertyChanged(nameof(this.BaseName)); }
		}

		#region IGetFunction

		/// <summary>
		/// Returns the live function and not a copy, so later edits on this view model still reach
		/// it.
		/// </summary>
		FunctionBase IGetFunction.GetFunction()
		{
			return this.function;
		}

		#endregion
	}
}
