/*
 * Feeds rotation, scaling and per-row and per-column tile displacement measurements into separate
 * RunningStat accumulators, and hands their means and rotation spread to other threads. One shared
 * ReaderWriterLockSlim guards every add and read, so pushes take it exclusively while rotation and
 * scaling reads can share it. A cycle runs Reset, then the stitching job pushes values, then
 * callers read the estimates. Callers must test results with double.IsNaN before applying them as
 * corrections.
 */
using System;
using System.Threading;

namespace Zenlelio.Micro.Acquisition.Processing
{
    /// <summary>
    ///     Estimates global stitching parameters.
    /// </summary>
    /// <remarks>
    ///     Intended for use as singleton inside an MtbAcquisitionEngine.
    /// </remarks>
    /// <example>
    ///     Should usually look something like this:
    /// <code>
    /// estimator.Reset();
    /// stitchingJob.Execute();
    /// 
    /// // get estimate after something like this:
    /// var rotationEst = estimator.GetRotationValueMean();
    /// </code>
    /// </example>
    public class StitchingParametersEstimator
    {

        /// <summary>
        /// One lock guards all six accumulators, so Push, Clear and mean reads never interleave on
        /// the same RunningStat. Each Enter is paired with the matching Exit in the same method.
        /// The read and write variants must stay matched, because ReaderWriterLockSlim throws when
        /// a mode that is not held is exited.
        /// </summary>
        private readonly ReaderWriterLockSlim readerWriterLock = new ReaderWriterLockSlim();

        /// <summary>
        /// Rotation and scaling are the only accumulators that Reset empties.
        /// </summary>
        private readonly RunningStat rotationStat = new RunningStat();
        private readonly RunningStat scalingStat = new RunningStat();

        /// <summary>
        /// Displacement is kept per axis and per direction, by column and by row. The X and Y of
        /// one direction can be pushed together or separately, so their value counts may differ.
        /// </summary>
        private readonly RunningStat displacementInXperColumn = new RunningStat();
        private readonly RunningStat displacementInYperColumn = new RunningStat();
        private readonly RunningStat displacementInXperRow = new RunningStat();
        private readonly RunningStat displacementInYperRow = new RunningStat();

        /// <summary>
        /// Gets the number of values for the rotation estimator
        /// </summary>
        public int RotationValueCount
        {
            get
            {
                return rotationStat.NumberOfDataValues;
            }
        }

        /// <summary>
        ///     Reset the rotation and scaling statistics.
        /// </summary>
        public void Reset()
        {
            // Both clears happen under one write lock, so no reader sees one statistic emptied and
            // the other not. The displacement accumulators are left untouched and keep every value
            // pushed since construction.
            readerWriterLock.EnterWriteLock();
            rotationStat.Clear();
            scalingStat.Clear();
            readerWriterLock.ExitWriteLock();
        }

        /// <summary>
        /// Add a rotation value to rotation estimator
        /// </summary>
        /// <param name="val"></param>
        public void AddRotationValue(double val)
        {
            readerWriterLock.EnterWriteLock();
            rotationStat.Push(val);
            readerWriterLock.ExitWriteLock();
        }

        /// <summary>
        /// Add a scaling value to scaling estimator
        /// </summary>
        /// <param name="val"></param>
        public void AddScalingValue(double val)
        {
            readerWriterLock.EnterWriteLock();
            scalingStat.Push(val);
            readerWriterLock.ExitWriteLock();
        }

        /// <summary>
        /// Add a combined displacementX/displacementY per Column value to the displacementPerColumn estimator
        /// </summary>
        /// <param name="valueX"></param>
        /// <param name="valueY"></param>
        public void AddDisplacementInXandYperColumnValue(double valueX, double valueY)
        {
            // Both pushes share one write lock, so GetDisplacementPerColumn sees either neither or
            // both values of the pair.
            readerWriterLock.EnterWriteLock();
            displacementInXperColumn.Push(valueX);
            displacementInYperColumn.Push(valueY);
            readerWriterLock.ExitWriteLock();
        }

        /// <summary>
        /// Add a displacemenX per Column value to displacementPerColumn estimator
        /// </summary>
        /// <param name="value"></param>
        public void AddDisplacementInXperColumnValue(double value)
        {
            readerWriterLock.EnterWriteLock();
            displacementInXperColumn.Push(value);
            readerWriterLock.ExitWriteLock();
        }

        /// <summary>
        /// Add a displacemenY per Column value to displacementPerColumn estimator
        /// </summary>
        /// <param name="value"></param>
        public void AddDisplacementInYperColumnValue(double value)
        {
            readerWriterLock.EnterWriteLock();
            displacementInYperColumn.Push(value);
            readerWriterLock.ExitWriteLock();
        }

        /// <summary>
        /// Add a combined displacementX/displacementY per Row value to the displacementPerROW estimator
        /// </summary>
        /// <param name="valueX"></param>
        /// <param name="valueY"></param>
        public void AddDisplacementInXandYperRowValue(double valueX, double valueY)
        {
            readerWriterLock.EnterWriteLock();
            displacementInXperRow.Push(valueX);
            displacementInYperRow.Push(valueY);
            readerWriterLock.ExitWriteLock();
        }

        /// <summary>
        /// Add a deviationX per Row value to displacementPerRow estimator
        /// </summary>
        /// <param name="value"></param>
        public void AddDeviationInXperRowValue(double value)
        {
            // This pushes into the same row X accumulator that AddDisplacementInXandYperRowValue
            // feeds, so values from both methods are averaged together.
            readerWriterLock.EnterWriteLock();
            displacementInXperRow.Push(value);
            readerWriterLock.ExitWriteLock();
        }

        /// <summary>
        /// Add a deviationY per Row value to displacementPerRow estimator
        /// </summary>
        /// <param name="value"></param>
        public void AddDeviationInYperRowValue(double value)
        {
            readerWriterLock.EnterWriteLock();
            displacementInYperRow.Push(value);
            readerWriterLock.ExitWriteLock();
        }

        /// <summary>
        /// Return DisplacementX and DisplacementY per Row mean values.
        /// </summary>
        /// <returns>double tuple</returns>
        public Tuple<double, double> GetDisplacementPerRow()
        {
            // Both means are read inside one lock, so no push can land between the X read and the
            // Y read. Each element falls back to NaN on its own, so one can be NaN while the other
            // is a number.
            readerWriterLock.EnterWriteLock();
            var response = new Tuple<double, double>(GetMeanOrNaN(displacementInXperRow), GetMeanOrNaN(displacementInYperRow));
            readerWriterLock.ExitWriteLock();
            return response;
        }

        /// <summary>
        /// Return DisplacementX and DisplacementY per Column mean values.
        /// </summary>
        /// <returns>double tuple</returns>
        public Tuple<double, double> GetDisplacementPerColumn()
        {
            readerWriterLock.EnterWriteLock();
            var response = new Tuple<double, double>(GetMeanOrNaN(displacementInXperColumn), GetMeanOrNaN(displacementInYperColumn));
            readerWriterLock.ExitWriteLock();
            return response;
        }

        /// <summary>
        /// Return rotation estimator mean value.
        /// </summary>
        /// <returns></returns>
        public double GetRotationValueMean()
        {
            readerWriterLock.EnterReadLock();
            // The mean needs at least one value: with nothing pushed since the last Reset, the
            // result is NaN.
            double value = rotationStat.NumberOfDataValues > 0 ? rotationStat.GetMean() : double.NaN;
            readerWriterLock.ExitReadLock();
            return value;
        }

        /// <summary>
        /// Return scaling estimator mean value.
        /// </summary>
        /// <returns></returns>
        public double GetScalingValueMean()
        {
            readerWriterLock.EnterReadLock();
            double value = scalingStat.NumberOfDataValues > 0 ? scalingStat.GetMean() : double.NaN;
            readerWriterLock.ExitReadLock();
            return value;
        }

        /// <summary>
        /// Return rotation estimator standard deviation.
        /// </summary>
        /// <returns></returns>
        public double GetRotationStandardDeviation()
        {
            readerWriterLock.EnterReadLock();
            // With zero values the result is NaN. Otherwise the spread comes straight from
            // RunningStat.GetStandardDeviation, including whatever that returns for a single
            // value.
            double value = rotationStat.NumberOfDataValues > 0 ? rotationStat.GetStandardDeviation() : double.NaN;
            readerWriterLock.ExitReadLock();
            return value;
        }

        /// <summary>
        /// Return mean and standard deviation of rotation estimator at once (in one lock).
        /// </summary>
        /// <returns>Tuple of rotation estimator mean and standard deviation</returns>
        public Tuple<double, double> GetMeanAndStdDevRotation()
        {
            readerWriterLock.EnterReadLock();
            // Mean and spread are read under the same read lock, so both always describe the same
            // set of values.
            double mean = rotationStat.NumberOfDataValues > 0 ? rotationStat.GetMean() : double.NaN;
            double stdDev = rotationStat.NumberOfDataValues > 0 ? rotationStat.GetStandardDeviation() : double.NaN;
            readerWriterLock.ExitReadLock();

            return new Tuple<double, double>(mean, stdDev);
        }

        /// <summary>
        /// Requires more than one value and is only called while its callers hold the lock. With
        /// zero or one displacement pushed on an axis, that axis reports NaN. From two values on,
        /// for example 3.0 and 5.0, it reports their mean, 4.0.
        /// </summary>
        private static double GetMeanOrNaN(RunningStat stat)
        {
            return stat.NumberOfDataValues > 1 ? stat.GetMean() : double.NaN;
        }
    }
}
