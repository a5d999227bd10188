/*
 * Carries the outcome of one integral computation: how many integrand evaluations were made,
 * separate counters for overrun, roundoff and bad-integrand errors, the last error code and a
 * status text.
 */
#region Using directives

using System;

#endregion

namespace Zenlelio.Micro.Processing.Numerics
{
  /// <summary>
  /// Provides status information after the computation of an integral.
  /// </summary>
  public struct IntegrationStatus
  {
    /// <summary>
    /// Description of the error status of the computation.
    /// </summary>
    public string ErrorStatus;

    /// <summary>
    /// Number of integrand evaluations needed to do the computation.
    /// </summary>
    public long Evaluations;

    /// <summary>
    /// Maximum number of evaluations limit was tried to be exceeded.
    /// </summary>
    public long OverrunErrors;

    /// <summary>
    /// Roundoff error detected.
    /// </summary>
    public long RoundoffErrors;

    /// <summary>
    /// Integrand was ill behaved in the integration range.
    /// </summary>
    public long BadIntegrandErrors;

    /// <summary>
    /// Last error value.
    /// </summary>
    public int LastError;

    /// <summary>
    /// Returns a <see cref="System.String"/> that represents this instance.
    /// </summary>
    /// <returns>
    /// A <see cref="System.String"/> that represents this instance.
    /// </returns>
    public override string ToString()
    {
      // Reports the three error counters as a single sum, so the kinds cannot be told apart in
      // this text; formatting follows the current UI culture.
      return String.Format(System.Globalization.CultureInfo.CurrentUICulture, "Evaluations:{0} Errors:{1} Status:{2}",
        Evaluations, OverrunErrors + RoundoffErrors + BadIntegrandErrors, ErrorStatus);
    }
  }
}
