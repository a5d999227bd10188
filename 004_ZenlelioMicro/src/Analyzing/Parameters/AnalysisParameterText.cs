/*
 * Stores one free text string as an analysis parameter, with copy and clone, XML load and save
 * that carry unknown elements through a round trip, and C# or Python lines that rebuild the
 * parameter in a script.
 */
using System;
using System.Linq;

namespace Zenlelio.Micro.Analyzing.Parameters
{
  using Zenlelio.Micro.Reflection;

  /// <summary>
  /// A parameter which could store a text string.
  /// </summary>
  [AnalysisParameter("Text", typeof(AnalysisParameterText))]
  public class AnalysisParameterText : AnalysisParameterBase
  {
    /// <summary>
    /// Null until Text is set, copied or loaded, and ToString returns it unchanged, so a fresh
    /// instance prints as null.
    /// </summary>
    private string text;
    /// <summary>
    /// Holds XML elements this class does not recognise, so SaveToXmlCore can write them back.
    /// </summary>
    private IXStorage storage = new XStorage("tmp");
    /// <summary>
    /// Initializes a new instance of the <see cref="AnalysisParameterText"/> class with setting the key of parameter.
    /// </summary>
    /// <param name="key">
    /// The key (name) of this parameter.
    /// </param>
    public AnalysisParameterText(string key)
      : base(key, "Text")
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="AnalysisParameterText"/> class.
    /// </summary>
    public AnalysisParameterText()
      : this(String.Empty)
    {
    }

    /// <summary>
    /// Gets or sets the text.
    /// </summary>
    public string Text
    {
      get
      {
        return this.text;
      }

      set
      {
        // Touch runs only on a real change; the notification is raised on every assignment.
        if (this.text != value)
        {
          this.text = value;
          this.Touch();
        }

        this.OnPropertyChanged("Text");
      }
    }

    /// <summary>
    /// Call to retrieve C# code that serializes this instance.
    /// </summary>
    /// <returns>C# serialized version of this instance.</returns>
    public override string GenerateCSharpCode()
    {
      // Example: key "Note" and text "abc" give the lines AnalysisParameterText p1=new
      // AnalysisParameterText("Note"); then p1.Text = "abc"; then rc.Parameters.Add(p1); each
      // ended by CRLF. The script that runs them must already provide rc.
      string s = string.Format("AnalysisParameterText p1=new AnalysisParameterText(\"{0}\");\r\n", this.Key);
      s += string.Format("p1.Text = \"{0}\";\r\n", this.Text);
      if (this.IsInteractive == true)
      {
        s += string.Format("p1.IsInteractive = true;\r\n");
      }

      s += string.Format("rc.Parameters.Add(p1);\r\n");
      return s;
    }

    /// <summary>
    /// Call to retrieve Python code that serializes this instance.
    /// </summary>
    /// <returns>Python serialized version of this instance.</returns>
    public override string GeneratePythonCode()
    {
      // These are the same lines as the C# version, without semicolons, without the type in the
      // assignment and with Python's True.
      string s = string.Format("p1=AnalysisParameterText(\"{0}\")\r\n", this.Key);
      s += string.Format("p1.Text = \"{0}\"\r\n", this.Text);
      if (this.IsInteractive == true)
      {
        s += string.Format("p1.IsInteractive = True\r\n");
      }

      s += string.Format("rc.Parameters.Add(p1)\r\n");
      return s;
    }

    /// <summary>
    /// Returns a string representation of this instance.
    /// </summary>
    /// <returns>
    /// String representation.
    /// </returns>
    public override string ToString()
    {
      return this.text;
    }

    /// <summary>
    /// To copy from source to this instance
    /// </summary>
    /// <param name="src">
    /// Parameter whose contents are to be copied.
    /// </param>
    public void Copy(AnalysisParameterText src)
    {
      // The field is assigned directly, so copying runs no Touch and raises no notification.
      base.Copy(src);
      this.text = src.Text;
    }

    /// <summary>
    /// Copy this instance into an newly allocated object.
    /// </summary>
    /// <returns>Cloned object.</returns>
    public override object Clone()
    {
      AnalysisParameterText p = new AnalysisParameterText();
      p.Copy(this);
      return p;
    }

    /// <summary>
    /// Load parameters content from xml file.
    /// </summary>
    /// <param name="st">
    /// The storage to load from.
    /// </param>
    protected override void LoadFromXmlCore(IXStorage st)
    {
      base.LoadFromXmlCore(st);
      // The text is reset first, so a stored parameter without a Text element loads as empty
      // rather than keeping an earlier value.
      this.text = string.Empty;
      foreach (IXStorage t in st.GetElements(null))
      {
        switch (t.Name)
        {
          // These names are skipped here, so they do not go into storage and are not written a
          // second time on save.
          case "Name":
          case "Source":
          case "MustExecute":
          case "IsInteractive":
            break;
          case "Text":
            this.text = st.GetElementValue("Text", string.Empty);
            break;
          default:
            this.storage.SetElement(t);
            break;
        }
      }
    }

    /// <summary>
    /// Save parameter content to xml element.
    /// </summary>
    /// <param name="st">
    /// The storage to save to.
    /// </param>
    protected override void SaveToXmlCore(IXStorage st)
    {
      base.SaveToXmlCore(st);
      st.SetElementValue("Text", this.Text);
      // Elements kept from loading are written after Text, so unknown content survives a load and
      // save round trip.
      foreach (IXStorage t in this.storage.GetElements(null))
      {
        st.SetElement(t);
      }
    }
  }
}
