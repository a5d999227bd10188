/*
 * Bindable node of a channel tree holding text, info, a wavelength range, channel and enabled
 * flags, laser lines, a child ChannelTree and a color list. Each scalar setter stores its value
 * and then raises PropertyChanged with the property's name through FireChanged, while the three
 * collection properties are replaced without notification. The child tree and color list are
 * created per instance by field initializers, so every node starts with empty ones, whereas
 * LaserLines starts as null.
 */
namespace Zenlelio.Micro.Controls
{
    using System.ComponentModel;

    public class ChannelItem : INotifyPropertyChanged
    {
        private string stringValue = null;
        private string info = null;

        private double wavelengthStart = 0;
        private double wavelengthEnd = 0;

        private bool ischannel = false;
        private bool isenabled = false;

        /// <summary>
        /// Unlike the child tree and colors, no list is created here, so callers must assign
        /// LaserLines before adding to it.
        /// </summary>
        private LaserLineList laserlines = null;

        public LaserLineList LaserLines
        {
            get { return laserlines; }
            set { laserlines = value; }
        }
        /// <summary>
        /// Exposes the items field declared further down; replacing it raises no PropertyChanged,
        /// so bindings keep showing the old child collection.
        /// </summary>
        public ChannelTree SubService
        {
            get { return items; }
            set { items = value; }
        }

        public ChannelColorList Colors
        {
            get
            {
                return channelColorList;
            }
            set
            {
                channelColorList = value;
            }
        }
        public ChannelItem()
        {
        }

        public ChannelItem(string text)
        {
            stringValue = text;
        }

        public ChannelItem(string text, string info)
        {
            stringValue = text;
            this.info = info;
        }

        /// <summary>
        /// Constructors write the fields directly, so no PropertyChanged is raised while an item is
        /// being built.
        /// </summary>
        public ChannelItem(string text, string info, bool channel, bool enabled)
        {
            stringValue = text;
            this.info = info;
            ischannel = channel;
            isenabled = enabled;
        }

        /// <summary>
        /// Field initializers run before any constructor body, so each of the four constructors
        /// gets its own empty child tree.
        /// </summary>
        ChannelTree items = new ChannelTree();

        ChannelColorList channelColorList = new ChannelColorList();


        /// <summary>
        /// No check ties WavelengthStart to WavelengthEnd; either may be set first and start may
        /// exceed end.
        /// </summary>
        public double WavelengthStart
        {
            get
            {
                return wavelengthStart;
            }
            set
            {
                wavelengthStart = value;
                FireChanged("WavelengthStart");
            }
        }

        public double WavelengthEnd
        {
            get
            {
                return wavelengthEnd;
            }
            set
            {
                wavelengthEnd = value;
                FireChanged("WavelengthEnd");
            }
        }

        public string StringValue
        {
            get
            {
                return stringValue;
            }
            set
            {
                stringValue = value;
                FireChanged("StringValue");
            }
        }

        public string Info
        {
            get
            {
                return info;
            }
            set
            {
                info = value;
                this.FireChanged("Info");
            }
        }

        public bool IsChannel
        {
            get
            {
                return ischannel;
            }
            set
            {
                ischannel = value;
                FireChanged("IsChannel");
            }
        }

        public bool IsEnabled
        {
            get { return isenabled; }
            set
            {
                isenabled = value;
                FireChanged("IsEnabled");
            }
        }

        private void FireChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
    }
}
