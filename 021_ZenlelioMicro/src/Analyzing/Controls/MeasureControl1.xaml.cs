/*
 * Hosts a feature-selection panel: a text box pre-filled with measurement names, two buttons that
 * ask the shared FeatureManager to select or deselect its valid features, and a custom routed
 * command bound in the markup. The feature lists are read from the FeatureManager singleton on
 * every access, so the control keeps no copies of them. Only the chosen feature is stored locally,
 * and setting it raises no change notification.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Zenlelio.Micro.Analyzing.Parameters;
using Zenlelio.Micro.CoreControls;
using System.ComponentModel;
using Zenlelio.Micro.Controls;
using CyriTix;
using Zenlelio.Micro.Application;

namespace Zenlelio.Micro.Analyzing.Controls
{
  public partial class MeasureControl1 : INotifyPropertyChanged
  {
    AvailableMeasurementFeatureInfo
      selectedFeature;

    public MeasureControl1()
    {
      InitializeComponent();
    }    

    public void ExecutedCustomCommand(object sender, ExecutedRoutedEventArgs e)
    {
      ExtendedMessageBox.Show("Custom Command Executed");
    }

    /// <summary>
    /// The command is enabled only when the event source is a Control; any other source, including
    /// a null one, leaves it disabled.
    /// </summary>
    public void CanExecuteCustomCommand(object sender, CanExecuteRoutedEventArgs e)
    {
        Control control = e.Source as Control;
        if (control != null)
        {
            e.CanExecute = true;
        }
        else
        {
            e.CanExecute = false;
        }
    }

    /// <summary>
    /// Static so the markup can reach it through x:Static in its command binding.
    /// </summary>
    public static RoutedCommand CustomRoutedCommand = new RoutedCommand();
    
    private void UserControl_Initialized(object sender, EventArgs e)
    {
      // Filled once, when the control is initialized, with one name per line; each name is
      // preceded by a line break, so the text begins with an empty first line.
      TextBox1.Text = "\r\nArea" +
        "\r\nPerimeter" +
        "\r\nCenterX" +
        "\r\nCenterY" +
        "\r\nFeretX" +
        "\r\nFeretY" +
        "\r\nMean" +
        "\r\nStd";    
    }

    public void Play()
    {
      FontSize = 80;
    }

    public void MyStop()
    {
      FontSize = 30;    
    }

    /// <summary>
    /// Both lists are fetched from the singleton on each get, so a binding sees whatever collection
    /// FeatureManager holds at that moment.
    /// </summary>
    public AvailableMeasurementFeatureInfoCollection AvailableFeatures
    {
      get
      {
        return FeatureManager.Instance.AvailableFeatures;
      }
    }

    public AvailableMeasurementFeatureInfoCollection ValidFeatures
    {
      get
      {
        return FeatureManager.Instance.ValidFeatures;        
      }
    }

    public AvailableMeasurementFeatureInfo SelectedFeature
    {
      get
      {
        return selectedFeature;
      }
      set
      {
        selectedFeature = value;
      }
    }

    #region INotifyPropertyChanged Members

    protected void OnPropertyChanged(string name)
    {
      if(PropertyChanged!=null)
      {
        PropertyChanged(this, new PropertyChangedEventArgs(name));
      }
    }
    public event PropertyChangedEventHandler PropertyChanged;

    #endregion

    private void OnExec(object sender, RoutedEventArgs e)
    {
      CyriTix.ImageDocument document = DocumentContainerArea.Instance.CurrentDocument as ImageDocument;

    }

    private void TextBox1_TextChanged(object sender, TextChangedEventArgs e)
    {
     // Only the first change is examined, and only when it inserts exactly one character; the
     // offset is then that character's index, and an inserted 'x' causes the mouse position
     // relative to the text box to be written to the console.
     if((e.Changes!=null)&&(e.Changes.Count>0))
     {
       TextChange tChange = e.Changes.ElementAt(0);
       if(tChange.AddedLength==1)
       {
          int index = tChange.Offset;
          if(TextBox1.Text[index]=='x')
          {
            Point p = Mouse.GetPosition(TextBox1);
            Console.WriteLine(p.X+", "+p.Y);
            TextBox1.GetRectFromCharacterIndex(index);
          }
       }
     }
    }

    /// <summary>
    /// Test and Reset differ only in the flag passed to SelectValidFeatures: true selects the valid
    /// features and false deselects them.
    /// </summary>
    private void Test_Click(object sender, RoutedEventArgs e)
    {
      FeatureManager.Instance.SelectValidFeatures(true);
    }

    private void Reset_Click(object sender, RoutedEventArgs e)
    {
      FeatureManager.Instance.SelectValidFeatures(false);
    }




  }
}
