/*
 * Groups the analysis operations into five families: image to image, image to regions, regions to
 * image, regions to regions and regions to data. All of them are built on one shared analyzer data
 * object. Through the common base, every family reads the same region collection, temporary image
 * pool and measurement object from that analyzer, so work done by one family is seen by the
 * others. The base also times each outermost operation and, unless updates are disabled, reports
 * its duration through the analyzer when it ends.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Processing._Analyzing;
using Zenlelio.Micro.Analyzing.Processing;
using Zenlelio.Micro.Processing._Analyzing.Apl;
using Zenlelio.Micro.Analyzing.Measurement;
using Zenlelio.Micro.Analyzing.Regions;
using Zenlelio.Micro.Data;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Graphics;
using Zenlelio.Micro.Analyzing.Graphics;

namespace Zenlelio.Micro.Analyzing.Apl
{
    public class Analyzer2dFunctions
    {
        Functions2dImageToImage functionsImageToImage = null;
        Functions2dImageToRegions functionsImageToRegions = null;
        Functions2dRegionsToImage functionsRegionsToImage = null;
        Functions2dRegionsToRegions functionsRegionsToRegions = null;
        Functions2dRegionsToData functionsRegionsToData = null;
        /// <summary>
        /// FunctionList orders the families image to image, regions to image, image to regions,
        /// regions to regions, regions to data, which differs from the field order.
        /// </summary>
        ObservableCollection<Functions2dBase> list = new ObservableCollection<Functions2dBase>();

        public Analyzer2dFunctions(Analyzer2dData analyzer2d)
        {
            this.functionsImageToImage = new Functions2dImageToImage(analyzer2d);
            this.functionsImageToRegions = new Functions2dImageToRegions(analyzer2d);
            this.functionsRegionsToImage = new Functions2dRegionsToImage(analyzer2d);
            this.functionsRegionsToRegions = new Functions2dRegionsToRegions(analyzer2d);
            this.functionsRegionsToData = new Functions2dRegionsToData(analyzer2d);

            list.Add(this.functionsImageToImage);
            list.Add(this.functionsRegionsToImage);
            list.Add(this.functionsImageToRegions);
            list.Add(this.functionsRegionsToRegions);
            list.Add(this.functionsRegionsToData);
        }

        public ObservableCollection<Functions2dBase> FunctionList
        {
            get
            {
                return list;
            }
        }

        public Functions2dImageToImage FunctionsImageToImage
        {
            get
            {
                return this.functionsImageToImage;
            }
        }

        public Functions2dRegionsToImage FunctionsRegionsToImage
        {
            get
            {
                return this.functionsRegionsToImage;
            }
        }

        public Functions2dImageToRegions FunctionsImageToRegions
        {
            get
            {
                return this.functionsImageToRegions;
            }
        }

        public Functions2dRegionsToRegions FunctionsRegionsToRegions
        {
            get
            {
                return this.functionsRegionsToRegions;
            }
        }

        public Functions2dRegionsToData FunctionsRegionsToData
        {
            get
            {
                return this.functionsRegionsToData;
            }
        }
    }

    public class Functions2dBase
    {
        private Analyzer2dData analyzer;
        private string functionName;
        private int nestingLevel = 0;
        private StopwatchTracer stopwatchTracer = new StopwatchTracer();

        protected Functions2dBase(Analyzer2dData analyzer)
        {
            this.analyzer = analyzer;
        }

        public Analyzer2dData Analyzer
        {
            get
            {
                return this.analyzer;
            }
        }

        /// <summary>
        /// Reads and writes go straight to the analyzer, so every family built on the same analyzer
        /// shares one collection.
        /// </summary>
        protected internal Regions2dCollection Regions
        {
            get
            {
                return this.analyzer.RegionsCollection;
            }
            internal set
            {
                this.analyzer.RegionsCollection = value;
            }
        }

        protected Functions2dData TempImages
        {
            get
            {
                return this.analyzer.TempImages;
            }
        }

        protected Measure2d Measure
        {
            get
            {
                return this.analyzer.Measure;
            }
        }

        /// <summary>
        /// Only pixel types are compared, not sizes; any mismatch throws InvalidOperationException.
        /// </summary>
        protected static void CheckImages(Image2d imageIn1, Image2d imageOut)
        {
            if (imageIn1.PixelType != imageOut.PixelType)
            {
                throw new InvalidOperationException("Image pixel types should be identical.");
            }
        }

        protected static void CheckImages(Image2d imageIn1, Image2d imageIn2, Image2d imageOut)
        {
            if (imageIn1.PixelType != imageOut.PixelType || imageIn2.PixelType != imageOut.PixelType)
            {
                throw new InvalidOperationException("Image pixel types should be identical.");
            }
        }

        protected static void CheckImages(Image2d imageIn1, Image2d imageIn2, Image2d imageIn3, Image2d imageOut)
        {
            if (imageIn1.PixelType != imageOut.PixelType || imageIn2.PixelType != imageOut.PixelType || imageIn3.PixelType != imageOut.PixelType)
            {
                throw new InvalidOperationException("Image pixel types should be identical.");
            }
        }

        /// <summary>
        /// Only the outermost call records the name and restarts the timer, so nested operations
        /// count toward the outer operation's time. Each call must be paired with EndFunction.
        /// </summary>
        protected void BeginFunction(string functionName)
        {
            if (this.nestingLevel++ == 0)
            {
                this.functionName = functionName;
                this.stopwatchTracer.Restart();
            }
        }

        /// <summary>
        /// Decrements the nesting level, clamped at 0 so an extra call cannot push it negative.
        /// Example: an outer operation named Filter that calls another operation reports once, as
        /// "Filter: 12ms", when the outer EndFunction brings the level back to 0.
        /// </summary>
        protected Image2d EndFunction(Image2d zisImage)
        {
            string imageName = zisImage.Name;
            this.nestingLevel--;
            this.nestingLevel = Math.Max(this.nestingLevel, 0);

            // With updates disabled the timer is left running; the next outermost BeginFunction
            // restarts it.
            if (this.nestingLevel == 0 && !Analyzer.DisableUpdateEvent)
            {
                string message = string.Format("{0}: {1}ms", this.functionName, this.stopwatchTracer.ElapsedMilliseconds);
                Analyzer.RaiseImageDataUpdated(imageName, message);
                this.stopwatchTracer.Stop();
            }

            return zisImage;
        }

        /// <summary>
        /// Raises the regions-updated notification with the set's name and ID and returns the same
        /// set, so the call can end a return statement.
        /// </summary>
        protected Regions2d TouchRegions(Regions2d regs1)
        {
            this.Analyzer.RaiseRegionsUpdated(regs1.Name, regs1.ID);
            return regs1;
        }
    }
}
