/*
 * Holds the name, description and the pre, loop and post script texts of one feedback example as
 * plain properties, with no validation or change notification.
 */
namespace Zenlelio.Micro.Acquisition
{
  /// <summary>
  /// Object which saves the information for an example of an feedback which can be assigned in configurator
  /// </summary>
  public class FeedbackExample
  {
    private string name;

    private string description;

    private string preScript;

    private string loopScript;

    private string postScript;

    /// <summary>
    /// Initializes a new instance of the <see cref="FeedbackExample"/> class.
    /// </summary>
    public FeedbackExample()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="FeedbackExample"/> class.
    /// </summary>
    public FeedbackExample(string name, string description, string preScript, string loopScript, string postScript)
    {
      // Stores the values as given, null included; the parameterless constructor leaves every
      // field null, unlike the empty strings ExperimentFeedbackSetting starts with.
      this.name = name;
      this.description = description;
      this.preScript = preScript;
      this.loopScript = loopScript;
      this.postScript = postScript;
    }

    /// <summary>
    /// Gets or sets the name for the example.
    /// </summary>
    public string Name
    {
      get { return this.name; }
      set { this.name = value; }
    }

    /// <summary>
    /// Gets or sets the description for the example.
    /// </summary>
    public string Description
    {
      get { return this.description; }
      set { this.description = value; }
    }

    /// <summary>
    /// Gets or sets the script for the pre script.
    /// </summary>
    public string PreScript
    {
      get { return this.preScript; }
      set { this.preScript = value; }
    }

    /// <summary>
    /// Gets or sets the script for the loop script.
    /// </summary>
    public string LoopScript
    {
      get { return this.loopScript; }
      set { this.loopScript = value; }
    }

    /// <summary>
    /// Gets or sets the script for the post script.
    /// </summary>
    public string PostScript
    {
      get { return this.postScript; }
      set { this.postScript = value; }
    }
  }
}
