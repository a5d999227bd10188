/*
 * Screen model for batch analysis that writes results to files. It reads images from ImageFolder
 * and writes into DataFolder under BaseName, and AppendData is passed on to the function as it
 * stands. All of these, along with the selected setting, are stored on one AnalyzeToFileBatch
 * created with tiling and dirty handling turned off. Each setter raises a change notice, and
 * IGetFunction returns that instance.
 */
using System;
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
	[DataContextEntry("AnalyzeToFileBatchViewModel")]
	public class AnalyzeToFileBatchViewModel : AnalyzeViewModelBase, IGetFunction
	{
		private readonly AnalyzeToFileBatch function;

		public AnalyzeToFileBatchViewModel()
		{
			this.function = new AnalyzeToFileBatch
			{
				UseTiling = false,
				UseDirtyHandling = false,
			};
		}

		/// <summary>
		/// The selected setting lives on the function, so the base class's reloads on file change
		/// update what the batch will run with.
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

		public String DataFolder
		{
			get { return this.function.DataFolder; }
			set { this.function.DataFolder = value; base.OnPropertyChanged(nameof(this.DataFolder)); }
		}

		public Boolean AppendData
		{
			get { return this.function.AppendData; }
			set { this.function.AppendData = value; base.OnPropertyChanged(nameof(this.AppendData)); }
		}

		public String BaseName
		{
			get { return this.function.BaseName; }
			set { this.function.BaseName = value; base.OnPropertyChanged(nameof(this.BaseName)); }
		}

		#region IGetFunction

		/// <summary>
		/// Gives callers the same function instance that the properties write to.
		/// </summary>
		FunctionBase IGetFunction.GetFunction()
		{
			return this.function;
		}

		#endregion
	}
}
