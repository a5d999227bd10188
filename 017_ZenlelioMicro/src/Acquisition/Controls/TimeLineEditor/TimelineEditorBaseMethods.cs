/*
 * Converts between a duration and a distance on the timeline at the current view unit (ms, s, min,
 * h, days or cycles). It also converts milliseconds to and from a count of any of these units, and
 * swaps template action or phase-mode objects in a shared collection for clones. The distance
 * methods treat unitSize as distance per one view unit, so ConvertTimeToDistance and
 * ConvertDistanceToMS are inverses for the same arguments. A zero cycleDurationMS or unitSize is
 * replaced by 1 before use, so no conversion divides by zero.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Zenlelio.Micro;

namespace Zenlelio.Micro.Acquisition.Controls.TimeLineEditor
{
    public class TimelineEditorBaseMethods
    {
        public static double ConvertTimeToDistance(TimeSpan span, TimeUnitExtended timeLineViewLevel, double unitSize, double cycleDurationMS)
        {
            if (cycleDurationMS == 0)
            {
                cycleDurationMS = 1;
            }
            if (unitSize == 0)
            {
                unitSize = 1;
            }
            // If the view level matches none of the cases, the result is one unitSize. For
            // example, 90 s viewed in Min with unitSize 20 gives 1.5 × 20 = 30. Likewise, 500 ms
            // in Cycles with 100 ms cycles and unitSize 10 gives 5 × 10 = 50.
            double distance = unitSize;
            switch (timeLineViewLevel)
            {
                case TimeUnitExtended.ms:
                    distance = span.TotalMilliseconds * unitSize;
                    break;
                case TimeUnitExtended.s:
                    distance = span.TotalSeconds * unitSize;
                    break;
                case TimeUnitExtended.min:
                    distance = span.TotalMinutes * unitSize;
                    break;
                case TimeUnitExtended.h:
                    distance = span.TotalHours * unitSize;
                    break;
                case TimeUnitExtended.days:
                    distance = span.TotalDays * unitSize;
                    break;
                case TimeUnitExtended.Cycles:
                    distance = (span.TotalMilliseconds / cycleDurationMS) * unitSize;
                    break;
            }
            return distance;
        }
        /// <summary>
        /// Turns a count of view units into milliseconds. For example, 2.5 Min gives 150000, and 3
        /// Cycles of 250 ms gives 750.
        /// </summary>
        public static double GetTimeSpanInMs(TimeUnitExtended timeLineViewLevel, double timeNumber, double cycleDurationMS)
        {
            if (cycleDurationMS == 0)
            {
                cycleDurationMS = 1;
            }
            double timeSpanMs = 0;
            switch (timeLineViewLevel)
            {
                case TimeUnitExtended.ms:
                    timeSpanMs = timeNumber;
                    break;
                case TimeUnitExtended.s:
                    timeSpanMs = timeNumber * 1000;
                    break;
                case TimeUnitExtended.min:
                    timeSpanMs = timeNumber * 60000;
                    break;
                case TimeUnitExtended.h:
                    timeSpanMs = timeNumber * 60 * 60000;
                    break;
                case TimeUnitExtended.days:
                    timeSpanMs = (timeNumber) * 24 * 60 * 60000;
                    break;
                case TimeUnitExtended.Cycles:
                    timeSpanMs = timeNumber * cycleDurationMS;
                    break;
            }
            // Negative input is clamped to zero here, so this method never returns a negative
            // duration. ConvertDistanceToMS does not clamp.
            if (timeSpanMs < 0)
            {
                timeSpanMs = 0;
            }
            return timeSpanMs;
        }

        public TimeSpan ConvertDistanceToTime(double distance, TimeUnitExtended timeLineViewLevel, double unitSize, double cycleDurationMS)
        {
            double timeSpanMilliseconds = ConvertDistanceToMS(distance, timeLineViewLevel, unitSize, cycleDurationMS);
            // The milliseconds are scaled by 10000 ticks per millisecond before rounding to whole
            // ticks, so fractional milliseconds are kept. For example, 1234.9 ms becomes
            // 12,349,000 ticks.
            long span = (long)Math.Round(timeSpanMilliseconds * 10000);
            return new TimeSpan(span);
        }

        /// <summary>
        /// Divides the distance by unitSize to get a count of view units, then scales that count to
        /// milliseconds. For example, 30 in Min with unitSize 20 gives 1.5 min, which is 90000 ms.
        /// An unmatched view level returns 0.
        /// </summary>
        public static double ConvertDistanceToMS(double distance, TimeUnitExtended timeLineViewLevel, double unitSize, double cycleDurationMS)
        {
            double timeSpanMilliseconds = 0;
            if (cycleDurationMS == 0)
            {
                cycleDurationMS = 1;
            }
            if (unitSize == 0)
            {
                unitSize = 1;
            }
            switch (timeLineViewLevel)
            {
                case TimeUnitExtended.ms:
                    timeSpanMilliseconds = distance / unitSize;
                    break;
                case TimeUnitExtended.s:
                    var durationInSec = distance / unitSize;
                    timeSpanMilliseconds = durationInSec * 1000;
                    break;
                case TimeUnitExtended.min:
                    var durationInMin = distance / unitSize;
                    timeSpanMilliseconds = durationInMin * 60000;
                    break;
                case TimeUnitExtended.h:
                    var durationInHou = distance / unitSize;
                    timeSpanMilliseconds = durationInHou * 60 * 60000;
                    break;
                case TimeUnitExtended.days:
                    var durationInDays = distance / unitSize;
                    timeSpanMilliseconds = durationInDays * 24 * 60 * 60000;
                    break;
                case TimeUnitExtended.Cycles:
                    timeSpanMilliseconds = (distance / unitSize) * cycleDurationMS;
                    break;
            }
            return timeSpanMilliseconds;
        }

        /// <summary>
        /// Each divisor is milliseconds per output unit: 86400000 = 24 × 60 × 60000. For example,
        /// 7,200,000 ms in H gives 2.
        /// </summary>
        public static double ConvertMsToOtherTimeType(double durationInMS, TimeUnitExtended outputLevel, double cycleDurationMS)
        {
            if (cycleDurationMS == 0)
            {
                cycleDurationMS = 1;
            }
            double computedDuration = 0;
            switch (outputLevel)
            {
                case TimeUnitExtended.ms:
                    computedDuration = durationInMS;
                    break;
                case TimeUnitExtended.s:
                    computedDuration = durationInMS / 1000;
                    break;
                case TimeUnitExtended.min:
                    computedDuration = durationInMS / 60000;
                    break;
                case TimeUnitExtended.h:
                    computedDuration = durationInMS / 3600000;
                    break;
                case TimeUnitExtended.days:
                    computedDuration = durationInMS / 86400000;
                    break;
                case TimeUnitExtended.Cycles:
                    computedDuration = durationInMS / cycleDurationMS;
                    break;
            }
            return computedDuration;
        }

        /// <summary>
        /// Finds the first entry whose runtime type exactly equals checkAction's type, so
        /// subclasses do not match. It puts a clone of checkAction at that same index and returns
        /// the clone. With no match, the first entry is returned unchanged. An empty collection
        /// makes allActions[0] throw ArgumentOutOfRangeException.
        /// </summary>
        public static TimelineEditorAction GetActionInstance(TimelineEditorAction checkAction, ObservableCollection<TimelineEditorAction> allActions)
        {
            TimelineEditorAction newAction = null;
            // The count is read once. This is sound because remove-then-insert keeps the count the
            // same, and the loop stops at the first match.
            for (int i = allActions.Count, actIndex = 0; actIndex < i; actIndex++)
            {
                if (checkAction.GetType() == allActions[actIndex].GetType())
                {
                    // RemoveAt followed by Insert raises two change notifications on the
                    // ObservableCollection: a removal, then an addition at the same index.
                    allActions.RemoveAt(actIndex);
                    allActions.Insert(actIndex, (TimelineEditorAction)checkAction.Clone());
                    newAction = allActions[actIndex];
                    break;
                }
            }
            if (newAction == null)
            {
                newAction = allActions[0];
            }
            return newAction;
        }
        /// <summary>
        /// Follows the same type-match-and-replace pattern as GetActionInstance, but for phase
        /// modes. The first mode is returned unchanged when no type matches.
        /// </summary>
        public static TimeLineEditorPhaseMode SetPhaseModeInstance(TimeLineEditorPhaseMode checkPhaseMode, ObservableCollection<TimeLineEditorPhaseMode> allPhaseModes)
        {
            TimeLineEditorPhaseMode newPhaseMode = null;
            for (int i = allPhaseModes.Count, actIndex = 0; actIndex < i; actIndex++)
            {
                if (checkPhaseMode.GetType() == allPhaseModes[actIndex].GetType())
                {
                    allPhaseModes.RemoveAt(actIndex);
                    allPhaseModes.Insert(actIndex, (TimeLineEditorPhaseMode)checkPhaseMode.Clone());
                    newPhaseMode = allPhaseModes[actIndex];
                    break;
                }
            }
            if (newPhaseMode == null)
            {
                newPhaseMode = allPhaseModes[0];
            }
            return newPhaseMode;
        }
    }
}
