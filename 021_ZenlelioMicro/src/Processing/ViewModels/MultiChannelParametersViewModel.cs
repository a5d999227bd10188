/*
 * Presents a processing function's parameters as two filtered views, one for parameters set per
 * channel and one for shared ones. It also keeps a channel list, built from the first input image,
 * in step with the ImageProcessingFunction. Update rebuilds the channel list when the first input
 * document changes. Selecting a ChannelInfo, or changing any of its properties, writes its index
 * and processing mode into the function. ShowChannelTable switches between per-channel editing and
 * all-channel mode, and leaving per-channel mode resets every channel setting to index -1. The
 * first input is held through a weak reference, so this view model alone does not keep the image
 * in memory.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using CyriTix;
using Zenlelio.Micro.Processing.Controls;
using Zenlelio.Micro.Processing.Reflection;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing.ViewModels
{
    public class MultiChannelParametersViewModel : FunctionParametersViewModel
    {
        /// <summary>
        /// Holds the control assembly's full name and the control type's full name, joined by a
        /// semicolon; the constructor assigns it to FunctionParametersControlSource.
        /// </summary>
        public static readonly string DefaultControlSource = typeof(MultiChannelParametersControl).Assembly + ";" + typeof(MultiChannelParametersControl);

        private CollectionViewSource _channelSpecificParameters = null;
        private CollectionViewSource _notChannelSpecificParameters = null;
        private System.Collections.ObjectModel.ObservableCollection<ChannelInfo> _channels = null;

        // Keep a weak reference to the first input, see GetFirstInput/FirstInput.
        private WeakReference _firstInput = null;

        private ChannelInfo _selectedChannel;
        /// <summary>
        /// False means all-channel mode, which is also the starting state.
        /// </summary>
        private bool _showChannelTable = false;

        [NotNull]
        public ICollectionView ChannelSpecificParameters
        {
            get
            {
                if (_channelSpecificParameters == null)
                {
                    // Both views wrap the same Parameters collection with opposite filters, so
                    // every parameter appears in exactly one of them. Each view is created on
                    // first read and kept, so later reads return the same view.
                    var channelSpecificParameters = new CollectionViewSource
                    {
                        Source = this.Parameters
                    };
                    channelSpecificParameters.Filter += FilterChannelSpecificParameters;
                    _channelSpecificParameters = channelSpecificParameters;
                }
                return _channelSpecificParameters.View;
            }
        }

        [NotNull]
        public ICollectionView NotChannelSpecificParameters
        {
            get
            {
                if (_notChannelSpecificParameters == null)
                {
                    var notChannelSpecificParameters = new CollectionViewSource
                    {
                        Source = this.Parameters
                    };
                    notChannelSpecificParameters.Filter += FilterNotChannelSpecificParameters;
                    _notChannelSpecificParameters = notChannelSpecificParameters;
                }
                return _notChannelSpecificParameters.View;
            }
        }

        [NotNull]
        public System.Collections.ObjectModel.ObservableCollection<ChannelInfo> Channels
        {
            get
            {
                if (_channels == null)
                {
                    _channels = new System.Collections.ObjectModel.ObservableCollection<ChannelInfo>();
                }
                return _channels;
            }
        }

        [CanBeNull]
        public ChannelInfo SelectedChannel
        {
            get 
            {
                return _selectedChannel; 
            }
            set 
            {
                var oldValue = this.SelectedChannel;
                var newValue = value;


                var function = this.Function as ImageProcessingFunction;
                _selectedChannel = newValue;

                // A null selection leaves the function's indices untouched. While the channel
                // table is hidden the overrule index follows the selection too; with the table
                // shown it stays at the -1 set by ShowChannelTable.
                if (function != null && newValue != null)
                {
                    function.MultiChannelParameterIndex = newValue.Index;

                    if (!this.ShowChannelTable)
                    {
                        function.OverruleMultiChannelParameterIndex = newValue.Index;
                    }
                }

                // Notifications and the function-changed callback fire only on an actual change,
                // and the callback is skipped when the selection is cleared.
                if (newValue != oldValue)
                {
                    if (newValue != null)
                    {
                        this.FunctionViewModel.OnFunctionPropertyValueChanged();
                    }
                    this.OnPropertyChanged("SelectedChannel");
                    this.OnPropertyChanged("IsFunctionPropertiesControlEnabled");
                }
            }
        }

        public bool IsFunctionPropertiesControlEnabled
        {
            get
            {
                // Enabled when no channel is selected, when the table is hidden, or when the
                // selected channel is processed. So with the table shown, a selected
                // channel in any other mode disables the property controls.
                return (this.SelectedChannel == null || (this.SelectedChannel.ChannelProcessingMode == ChannelProcessingMode.ProcessChannel || !this.ShowChannelTable));
            }
        }

        public bool ShowAdjustPerChannelCheckBox
        {
            get
            {
                var function = this.Function as ImageProcessingFunction;
                // The per-channel checkbox needs an ImageProcessingFunction, a multichannel first
                // input, a third processing dimension other than C, and a function that reports
                // multichannel property overrides.
                return (function != null
                    && this.IsFirstInputMultiChannel()
                    && !this.IsThirdDimensionC()
                    && function.HasMultiChannelPropertiesOverride());
            }
        }

        public bool ShowChannelTable
        {
            get { return _showChannelTable; }
            set
            {
                if (_showChannelTable != value)
                {
                    _showChannelTable = value;

                    var imageFcn = this.Function as ImageProcessingFunction;
                    if (imageFcn != null)
                    {
                        // Turning the table on clears the overrule index and points the parameter
                        // index at the selected channel, or at channel 0 when none is selected.
                        if (_showChannelTable)
                        {
                            imageFcn.OverruleMultiChannelParameterIndex = -1;
                            imageFcn.MultiChannelParameterIndex = (this.SelectedChannel != null) ? this.SelectedChannel.Index : 0;    
                        }
                        else
                        { 
                            // Clearing FirstInput makes the UpdateChannels call below treat the
                            // input as new, so the channel list is rebuilt after the reset.
                            this.FirstInput = null;
                            this.ResetChannelSettings(imageFcn);
                        }
                    }
                    this.UpdateChannels();

                    this.OnPropertyChanged("ShowChannelTable");
                    this.OnPropertyChanged("IsFunctionPropertiesControlEnabled");
                }
            }
        }

        /// <summary>
        /// Returns the function to all-channel mode. Both indices become -1, the mode becomes
        /// AllChannels and the function is reset; then each per-channel parameter is reset and its
        /// value is written for channel -1.
        /// </summary>
        private void ResetChannelSettings(ImageProcessingFunction imageFcn)
        {
            // When we go to "All Channels", reset all channel properties.
            imageFcn.MultiChannelParameterIndex = -1;
            imageFcn.OverruleMultiChannelParameterIndex = -1;
            imageFcn.ChannelProcessingMode = ChannelProcessingMode.ProcessChannel;
            this.Function.Reset();

            // Set all combined functions to -1 (all channels).
            foreach (SingleFunctionParameterViewModel parameters in this.Parameters)
            {
                if (IsMultiChannel(parameters))
                {
                    parameters.Reset();
                    imageFcn.OverruleMultiChannelParameterIndex = -1;
                    imageFcn.SetChannelParameterValue(parameters.Name, parameters.Value, -1);
                }
            }

            if (this._channelSpecificParameters != null)
            {
                // The per-channel view is refreshed so its rows show the reset values.
                this._channelSpecificParameters.View.Refresh();
            }
        }

        /// <summary>
        /// Gets the current processing function.
        /// </summary>
        /// <value>The function.</value>
        [CanBeNull]
        protected FunctionBase Function
        {
            get { return this.FunctionViewModel.Function; }
        }

        [CanBeNull]
        private ImageDocument FirstInput
        {
            get
            {
                // Returns null both when nothing is stored and when the document has been garbage
                // collected.
                return _firstInput != null
                    ? _firstInput.Target as ImageDocument
                    : null;
            }
            set
            {
                _firstInput = value != null
                    ? new WeakReference(value)
                    : null;
            }
        }

        public bool IsFirstInputMultiChannel()
        {
            // Falls back to reading the inputs when the weak reference is empty or its image has
            // been collected.
            var image = this.FirstInput ?? this.GetFirstInput();
            return image != null && image.Bounds.IsMultiChannel;
        }

        public MultiChannelParametersViewModel(FunctionViewModel functionViewModel)
            : base(functionViewModel)
        {
            this.FunctionParametersControlSource = DefaultControlSource;
        }

        public override void ResetProcessingFunction()
        {
            var function = this.Function as ImageProcessingFunction;
            // Both indices are held at -1 while the base reset runs, so that reset runs with no
            // channel selected; the previous selection is restored afterwards.
            int multiChannelParameterIndex = -1;
            int overruleMultiChannelParameterIndex = -1;
            if (function != null)
            {
                multiChannelParameterIndex = function.MultiChannelParameterIndex;
                overruleMultiChannelParameterIndex = function.OverruleMultiChannelParameterIndex;

                function.MultiChannelParameterIndex = -1;
                function.OverruleMultiChannelParameterIndex = -1;
            }

            base.ResetProcessingFunction();

            if (function != null)
            {
                function.MultiChannelParameterIndex = multiChannelParameterIndex;
                function.OverruleMultiChannelParameterIndex = overruleMultiChannelParameterIndex;
            }
        }

        protected override void Update()
        {
            // Update channel infos
            this.UpdateChannels();


            // An empty property name tells WPF bindings that every property changed.
            this.OnPropertyChanged(string.Empty);
        }

        private static void FilterChannelSpecificParameters(object sender, FilterEventArgs args)
        {
            var parameter = args.Item as SingleFunctionParameterViewModel;
            // An item that is not a SingleFunctionParameterViewModel counts as not per channel, so
            // it lands in the shared view.
            args.Accepted = IsMultiChannel(parameter);
        }

        private static void FilterNotChannelSpecificParameters(object sender, FilterEventArgs args)
        {
            var parameter = args.Item as SingleFunctionParameterViewModel;
            args.Accepted = !IsMultiChannel(parameter);
        }

        private static bool IsMultiChannel(FunctionPropertyViewModel parameter)
        {
            bool isMultiChannel = (parameter != null && parameter.IsMultichannelParameter());
            return isMultiChannel;
        }

        private void OnChannelInfoPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Any property change on a ChannelInfo, not only a mode change, selects that channel
            // and copies its processing mode into the function.
            var channelInfo = sender as ChannelInfo;
            var function = this.Function as ImageProcessingFunction;
            if (channelInfo != null && function != null)
            {
                this.SelectedChannel = channelInfo;
                function.ChannelProcessingMode = channelInfo.ChannelProcessingMode;
                OnPropertyChanged("IsFunctionPropertiesControlEnabled");
            }
        }

        private bool IsThirdDimensionC()
        {
            MultiDimensionalIPFunction function = this.Function as MultiDimensionalIPFunction;
            return function != null && function.Dimension3rd == ThirdProcessingDimension.C;
        }

        private void UpdateChannels()
        {
            // The list is rebuilt only when the first input is a different document object; the
            // same image keeps its channels and its selection.
            var image = this.GetFirstInput();
            if (image == null)
            {
                this.FirstInput = null;

                System.Diagnostics.Debug.WriteLine(this.GetType().Name + ": FirstInput reset, no input.");

                this.ClearChannels();
            }
            else if (image != this.FirstInput)
            {
                this.FirstInput = image;
                System.Diagnostics.Debug.WriteLine(this.GetType().Name + ": FirstInput" + " = " + image);

                this.ClearChannels();

                var function = this.Function as ImageProcessingFunction;
                if (function != null)
                {
                    int displayChannelCount = image.Metadata.DisplaySetting.Channels.Count;
                    // show channels if image is multiple channels
                    if (displayChannelCount > 0)
                    {
                        int channelCount = image.Metadata.DisplaySetting.Channels.Count;
                        ImageDimensionRange channelRange = image.Bounds.GetRange(ImageDimension.C);
                        // Only display-setting indices that the image's channel range contains get
                        // an entry, and Index keeps the display-setting index. For example, three
                        // display channels with a range holding 1 and 2 yield two entries, with
                        // Index 1 and 2.
                        for (int index = 0; index < channelCount; ++index)
                        {
                            // iterate all channels for third dimension as C
                            if (channelRange.Contains(index))
                            {
                                var channelInfo = new ChannelInfo();
                                channelInfo.Name = image.Metadata.DisplaySetting.Channels[index].Name;

                                // Each channel's stored processing mode is read back from the
                                // function, so the table reflects earlier per-channel choices.
                                var processingMode = function.GetChannelParameterValue("ChannelProcessingMode", index);
                                channelInfo.ChannelProcessingMode = (ChannelProcessingMode)processingMode;
                                channelInfo.ChannelSetting = image.Metadata.DisplaySetting.Channels[index];

                                channelInfo.Index = index;
                                // Detached again in ClearChannels.
                                channelInfo.PropertyChanged += OnChannelInfoPropertyChanged;
                                this.Channels.Add(channelInfo);
                            }
                        }

                        //If the image has just one channel don't display the ChannelTable.
                        if (this._channels.Count <= 1)
                            ShowChannelTable = false;

                        // If the table was shown and there is at most one channel, setting
                        // ShowChannelTable to false goes through its setter. That setter re-enters
                        // UpdateChannels and rebuilds the list before this line selects the first
                        // entry.
                        this.SelectedChannel = this.Channels.FirstOrDefault();
                    }
                    else
                    {
                        // With no display channels there is nothing to adjust per channel, so the
                        // table is hidden.
                        this.ShowChannelTable = false;
                    }
                    this.OnPropertyChanged("ShowAdjustPerChannelCheckBox");
                }
            }

            this.OnPropertyChanged("Channels");
        }

        private void ClearChannels()
        {
            foreach (var channel in this.Channels)
            {
                // Handlers are detached before clearing, so removed ChannelInfo objects no longer
                // select themselves through this view model.
                channel.PropertyChanged -= OnChannelInfoPropertyChanged;
            }
            this.Channels.Clear();
        }

        private ImageDocument GetFirstInput()
        {
            // Only the first input is examined: if it is not an ImageDocument the result is null,
            // even when later inputs are images.
            return this.FunctionViewModel.Inputs
                .Select(input => input.Document as ImageDocument)
                .FirstOrDefault();
        }
    }
}
