/*
 * Screen model for analyzing a single image. Its only input, the selected analysis setting, is
 * stored on an Analyze function created with tiling and dirty handling turned off, and
 * IGetFunction returns that function.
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
	[DataContextEntry("AnalyzeViewModel")]
	public class AnalyzeViewModel : AnalyzeViewModelBase, IGetFunction
	{
		private readonly Analyze function;

		public AnalyzeViewModel()
		{
			this.function = new Analyze
			{
				UseTiling = false,
				UseDirtyHandling = false,
			};
		}

		/// <summary>
		/// Storing the setting on the function lets the base class's reload on file change reach
		/// the function.
		/// </summary>
		public override ImageAnalysisSetting? ImageAnalysisSetting
		{
			get { return this.function.ImageAnalysisSetting; }
			set { this.function.ImageAnalysisSetting = value; base.OnPropertyChanged(nameof(this.ImageAnalysisSetting)); }
		}

		#region IGetFunction

		FunctionBase IGetFunction.GetFunction()
		{
			return this.function;
		}

		#endregion

	}
}
