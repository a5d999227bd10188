/*
 * Screen model for batch analysis of the images in a folder. The selected setting and the image
 * folder are stored on one AnalyzeBatch with tiling and dirty handling turned off, each change is
 * announced to the view, and IGetFunction returns that function.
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
	[DataContextEntry("AnalyzeBatchViewModel")]
	public class AnalyzeBatchViewModel : AnalyzeViewModelBase, IGetFunction
	{
		private readonly AnalyzeBatch function;

		public AnalyzeBatchViewModel()
		{
			this.function = new AnalyzeBatch
			{
				UseTiling = false,
				UseDirtyHandling = false,
			};
		}

		/// <summary>
		/// The base class's reload on file change acts on this function-backed setting.
		/// </summary>
		public override ImageAnalysisSetting? ImageAnalysisSetting
		{
			get { return this.function.ImageAnalysisSetting; }
			set { this.function.ImageAnalysisSetting = value; base.OnPropertyChanged(nameof(this.ImageAnalysisSetting)); }
		}

		public string ImageFolder
		{
			get { return this.function.ImageFolder; }
			set { this.function.ImageFolder = value; base.OnPropertyChanged(nameof(this.ImageFolder)); }
		}

		#region IGetFunction

		FunctionBase IGetFunction.GetFunction()
		{
			return this.function;
		}

		#endregion
	}
}
