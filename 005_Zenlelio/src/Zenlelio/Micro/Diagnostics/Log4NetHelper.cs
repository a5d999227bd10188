namespace Zenlelio.Micro.Diagnostics
{
  /// <summary>
  /// Wraps log text in the tagged envelope used for remote-monitoring and support-request entries;
  /// every public method prefixes the result with ZenlelioServiceTag on its own line.
  /// </summary>
  public static class Log4NetHelper
  {
    public const string ZenlelioServiceTag = "-ZEISSSERVICE-&";

    public static string GetRemoteMonitoringEventString(string logEntry)
    {
      return GetRemoteMonitoringString(string.Format("<Message>\n{0}\n</Message>", logEntry));
    }

    public static string GetRemoteMonitoringStatusString(string logEntry)
    {
      return GetRemoteMonitoringString(string.Format("<Status>\n{0}\n</Status>", logEntry));
    }

    public static string GetRemoteMonitoringSupportRequestString(string logEntry, string? mail = null, string? phone = null, string? contact=null)
    {
      // Null mail, phone or contact become empty attribute values; the values are inserted as
      // given, so quotes or markup in them are not escaped.
      return GetRemoteMonitoringString(string.Format("<SupportRequest mail=\"{1}\" phone=\"{2}\" contact=\"{3}\">\n{0}\n</SupportRequest>", logEntry, mail, phone, contact));
    }

    private static string GetRemoteMonitoringString(string logEntry)
    {
      // The tag line always comes first, so a consumer can recognise these entries by their
      // opening text alone.
      return $"{ZenlelioServiceTag}\n{logEntry}";
    }
  }
}
