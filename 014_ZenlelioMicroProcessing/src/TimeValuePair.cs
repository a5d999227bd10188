/*
 * A mutable value type that pairs an integer time point with a double value, one sample of a
 * measurement's time course.
 */
namespace Zenlelio.Micro.Processing {
   using System;

   /// <summary>
   /// The TimeValuePair structure represents a value and the time point in context of Time Series Analysis.
   /// </summary>
   /// <example>
   /// This example shows how to use the TimeValuePair.
   ///   <code lang="C#">
   ///   // Get values for each point in time
   ///   FeatureMeasurements roiMeasurements = this.FeaturesMeasurements[key];
   ///   if (roiMeasurements != null) {
   ///      String[] valuesNames = new String[3] { 
   ///         FMKey.Area.ToString(),
   ///         FMKey.MinX.ToString(),
   ///         FMKey.MaxX.ToString() };
   /// 
   ///       foreach (String valueName in valuesNames) {
   ///         TimeValuePair[] timeCourse = roiMeasurements.TimeCourse(valueName)
   ///       }
   ///   }</code>
   /// </example>
   public struct TimeValuePair {
      /// <summary>
      /// In default(TimeValuePair) both the time point and the value are zero.
      /// </summary>
      private int timePoint;
      private double value;

      /// <summary>
      /// Initializes a new instance of the TimeValuePair structure using the specified time point and value.
      /// </summary>
      /// <param name="timePoint">The point in time.</param>
      /// <param name="value">The value.</param>
      public TimeValuePair(
         int timePoint,
         double value) {
         this.timePoint = timePoint;
         this.value = value;
      }

      /// <summary>
      /// Gets or sets the time point in the case of a Time Series Analysis.
      /// </summary>
      public int TimePoint {
         get { return timePoint; }
         // Being a struct, a copy returned from a property or method is changed here, not the
         // original; array elements set by index do change.
         set { timePoint = value; }
      }

      /// <summary>Gets or sets the value.</summary>
      public double Value {
         get { return value; }
         set { this.value = value; }
      }
   }
}
