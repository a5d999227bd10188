using System;
using System.ComponentModel;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Zenlelio.Micro.BusinessObjects {
  /// <summary>
  /// Bindable experiment node. Each item owns its own child ExperimentTree, which starts empty.
  /// </summary>
  public class ExperimentItem : INotifyPropertyChanged {
    private String text;
    private ExperimentTree items = new ExperimentTree();
    private String info;
    private static ImageSource defaultThumbnail;
    /// <summary>
    /// Until set, a new item has rating 3, all three feature flags on and 3 channels.
    /// </summary>
    private int rating = 3;
    private bool isZStack = true;
    private bool isTimeLapse = true;
    private bool isMultiChannel = true;
    private int channelCount = 3;


    /// <summary>
    /// Runs once before first use. Every item without its own thumbnail shares this single image
    /// instance.
    /// </summary>
    static ExperimentItem() {
      // Load default thumbnail
      BitmapImage im = new BitmapImage();
      im.BeginInit();
      im.UriSource = new Uri("pack://application:,,,/Zenlelio.Micro.Controls;component/Images/sample.gif");
      im.EndInit();
      defaultThumbnail = im;
    }
    /// <summary>
    /// Initializes a new instance of the <see cref="ExperimentItem"/> class.
    /// </summary>
    public ExperimentItem() {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ExperimentItem"/> class.
    /// </summary>
    /// <param name="text"></param>
    public ExperimentItem(String text) {
      this.text = text;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ExperimentItem"/> class.
    /// </summary>
    /// <param name="text"></param>
    /// <param name="info"></param>
    public ExperimentItem(String text, String info) {
      this.text = text;
      this.info = info;
    }


    /// <summary>
    /// Unlike the other properties, replacing the tree raises no change notification.
    /// </summary>
    public ExperimentTree Items {
      get { return items; }
      set { items = value; }
    }

    /// <summary>
    /// Associated document
    /// </summary>
    public Object Document {
      get { return document; }
      set {
        document = value;
        FireChanged("Document");
      }
    }
    private Object document;

    /// <summary>
    /// Text of item
    /// </summary>
    public String Text {
      get { return text; }
      set {
        text = value;
        FireChanged("Text");
      }
    }

    /// <summary>
    /// Info of item
    /// </summary>
    public String Info {
      get { return info; }
      set {
        info = value;
        FireChanged("Info");
      }
    }

    /// <summary>
    /// Image of item
    /// </summary>
    public ImageSource Thumbnail {
      get { // Return a default value
        // A null thumbnail falls back to the shared default, so reading after setting null returns
        // the default rather than null.
        if (thumbnail == null)
          thumbnail = defaultThumbnail;
        return thumbnail;
      }
      set {
        thumbnail = value;
        FireChanged("Thumbnail");
      }
    }
    private ImageSource thumbnail;

    /// <summary>
    /// Experiment rating
    /// </summary>
    public int Rating {
      get { return rating; }
      set {
        // No range check is made. Any int is stored, and the event fires even when the value is
        // unchanged.
        rating = value;
        FireChanged("Rating");
      }
    }

    /// <summary>
    /// Z-Stack feature
    /// </summary>
    public bool IsZStack {
      get { return isZStack; }
      set {
        isZStack = value;
        FireChanged("IsZStack");
      }
    }

    /// <summary>
    /// Time-lapse feature
    /// </summary>
    public bool IsTimeLapse {
      get { return isTimeLapse; }
      set {
        isTimeLapse = value;
        FireChanged("IsTimeLapse");
      }
    }

    /// <summary>
    /// Multi-channel feature
    /// </summary>
    public bool IsMultiChannel {
      get { return isMultiChannel; }
      set {
        isMultiChannel = value;
        FireChanged("IsMultiChannel");
      }
    }

    /// <summary>
    /// Channel count
    /// </summary>
    public int ChannelCount {
      get { return channelCount; }
      set {
        channelCount = value;
        FireChanged("ChannelCount");
      }
    }

    #region Private Methods

    /// <summary>
    /// Notified about change
    /// </summary>
    /// <param name="name"></param>
    void FireChanged(String name) {
      // Copies the delegate to a local so an unsubscribe between the check and the call cannot
      // cause a null reference.
      PropertyChangedEventHandler handler = PropertyChanged;
      if (handler != null)
        handler(this, new PropertyChangedEventArgs(name));
    }
    #endregion

    #region pPublic Events

    /// <summary>
    /// Event for property changed
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged;
    #endregion
  }
}
