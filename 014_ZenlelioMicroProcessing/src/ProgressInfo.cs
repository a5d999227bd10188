/*
 * One reading of a job's progress: percent complete (NaN while indeterminate), message, start
 * time, expected remaining time and the last error. Immutable; the GetProgressInfo helpers give a
 * copy of another reading with only the percentage replaced.
 */
using System;

namespace Zenlelio.Micro
{
    public sealed class ProgressInfo
    {
        public ProgressInfo(double? percentComplete, string message = null, DateTime? timeStarted = null, TimeSpan? expectedRemainingTime = null, Exception lastError = null)
        {
            PercentComplete = percentComplete ?? double.NaN;
            Message = message;
            TimeStarted = timeStarted;
            ExpectedRemainingTime = expectedRemainingTime;
            LastError = lastError;
        }

        /// <summary>No progress yet: 0 percent, no message.</summary>
        public static readonly ProgressInfo Zero = new ProgressInfo(0);

        public ProgressInfo(double percentComplete, ProgressInfo baseInfo)
            : this(percentComplete, baseInfo?.Message, baseInfo?.TimeStarted, baseInfo?.ExpectedRemainingTime, baseInfo?.LastError)
        {
        }

        /// <summary>Percent complete, 0 to 100; NaN while the progress is indeterminate.</summary>
        public double PercentComplete { get; }

        public string Message { get; }

        public DateTime? TimeStarted { get; }

        public TimeSpan? ExpectedRemainingTime { get; }

        public Exception LastError { get; }

        /// <summary>The reading <paramref name="baseInfo"/> with the percentage set to <paramref name="percentComplete"/>.</summary>
        public static ProgressInfo GetProgressInfo(double percentComplete, ProgressInfo baseInfo)
        {
            return new ProgressInfo(percentComplete, baseInfo);
        }

        /// <summary>The reading <paramref name="baseInfo"/> with the percentage of <paramref name="completed"/> out of <paramref name="total"/> items; unchanged while the total is unknown.</summary>
        public static ProgressInfo GetProgressInfo(double completed, double total, ProgressInfo baseInfo)
        {
            if (total <= 0)
            {
                return baseInfo;
            }

            return new ProgressInfo(100.0 * completed / total, baseInfo);
        }
    }
}
