/*
 * Defines the common writer calls: Write takes analysis data, region instances, region collections
 * and a mode number, and Close ends the output. Both do nothing here, so a writer overrides only
 * the calls it needs.
 */
using Zenlelio.Micro.Analyzing.Apl;
using Zenlelio.Micro.Analyzing.Regions;
using Zenlelio.Micro.Analyzing.Measurement;
using Zenlelio.Micro.Document;
using CyriTix;
using Zenlelio.Micro.Data;
using Zenlelio.Micro.Data.Views;
using Zenlelio.Micro.Core;
using Zenlelio.Micro.Analyzing.Graphics;
using System.Windows;



namespace Zenlelio.Micro.Analyzing.Processing
{
    class AnalyzerResultWriterBase
    {
        #region Methods

        public virtual void Write(Analyzer2dData analyzerData, Region2dInstanceCollection ric, Regions2dCollection regscoll, int mode = 0)
        {
        }

        public virtual void Close()
        {

        }
        #endregion
    }
}
