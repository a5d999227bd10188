/*
 * Turns a duration into short readable text, picking the largest fitting unit from hours down to
 * microseconds.
 */
using System;

namespace Zenlelio.Micro.Utilities;

public static class TimeStringFormatter
{
    public static string SecondsToString(double durationSec)
    {
        var ms = durationSec * 1000;
        return MillisecondsToString(ms);
    }

    public static string MillisecondsToString(double durationMs)
    {
        var span = TimeSpan.FromMilliseconds(durationMs);

        if (span.TotalHours >= 1)
            return
                $"{(long)span.TotalHours} h {span.Minutes} min";
        if (span.Minutes > 0)
            return
                $"{span.Minutes} min {span.Seconds} s";
        // Example: 2500 ms has Seconds 2 and Milliseconds 500, giving "2.50 s". By contrast, 90000
        // ms already returned above as "1 min 30 s".
        if (span.Seconds > 0)
            return
                $"{(span.Seconds + span.Milliseconds / 1000d):n2} s";
        if (span.Milliseconds > 0)
            return
                $"{durationMs:n2} ms";

        // Reached when the whole-millisecond part is zero; for example, 0.25 ms gives "250.00 µs".
        return
            // 1 Microsecond = 1/1,000th Millisecond
            $"{durationMs * 1000d:n2} µs";
    }
}
