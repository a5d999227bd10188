/*
 * Describes one channel for binding: its index, display settings, processing mode, function and
 * the data context of that function's parameters. Every setter except Index raises
 * PropertyChanged, even when the value is unchanged, while Index raises no notification.
 * ChannelColorBrush reads its value through ChannelSetting, so ChannelSetting must be set before
 * the brush is read.
 */
namespace Zenlelio.Micro.Processing.ViewModels
{
	using System.ComponentModel;
	using System.Windows.Media;
	using Imaging.View;



	public class ChannelInfo : INotifyPropertyChanged
	{
		ChannelProcessingMode channelProcessingMode;
		object functionDataContext;
		ImageProcessingFunction function;
		string name;
		ChannelSetting channelSetting;

		public event PropertyChangedEventHandler PropertyChanged;

		public int Index { get; set; }

		public Brush ChannelColorBrush
		{
			// Computed from ChannelSetting, so it throws NullReferenceException while
			// ChannelSetting is null.
			get { return channelSetting.ChannelColorBrush; }
		}

		public ChannelSetting ChannelSetting
		{
			get { return channelSetting; }
			set
			{
				channelSetting = value;
				OnPropertyChanged("ChannelSetting");
			}
		}

		public object FunctionDataContext
		{
			get
			{
				return functionDataContext;
			}

			set
			{
				functionDataContext = value;
				OnPropertyChanged("FunctionDataContext");
			}
		}

		public string Name
		{
			get
			{
				return name;
			}

			set
			{
				name = value;
				OnPropertyChanged("Name");
			}
		}

		public ImageProcessingFunction Function
		{
			get
			{
				return function;
			}

			set
			{
				function = value;
				OnPropertyChanged("Function");
			}
		}

		public ChannelProcessingMode ChannelProcessingMode
		{
			get
			{
				return channelProcessingMode;
			}

			set
			{
				channelProcessingMode = value;
				OnPropertyChanged("ChannelProcessingMode");
			}
		}

		private void OnPropertyChanged(string propertyName)
		{
			if (this.PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
}
