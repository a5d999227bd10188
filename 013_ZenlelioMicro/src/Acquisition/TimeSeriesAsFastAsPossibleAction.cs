/*
 * Stateless switch action whose only data is its localized display name; cloning returns a fresh
 * instance, and XML load and save read and write nothing.
 */
namespace Zenlelio.Micro.Acquisition
{
  #region Using Directives

  using Zenlelio.Micro.LM;






  #endregion

  /// <summary>
  /// Switch mode as fast as possible.
  /// </summary>
  public class TimeSeriesAsFastAsPossibleAction : TimeSeriesSwitchAction
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="TimeSeriesAsFastAsPossibleAction"/> class.
    /// </summary>
    public TimeSeriesAsFastAsPossibleAction()
    {
      this.DisplayName = Localizer.Instance.GetString("TimeSeriesControl_AsFastAsPossibleAction", "As fast as possible");
    }

    /// <inheritdoc />
    public override object Clone()
    {
      // No fields are copied because there is no state; the new instance gets its display name
      // from its constructor.
      var mode = new TimeSeriesAsFastAsPossibleAction();

      return mode;
    }

    /// <inheritdoc />
    protected override void LoadFromXmlCore(IXStorage st)
    {
    }

    /// <inheritdoc />
    protected override void SaveToXmlCore(IXStorage st)
    {
    }
  }
}
