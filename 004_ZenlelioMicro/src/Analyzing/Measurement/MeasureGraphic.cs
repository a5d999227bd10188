/*
 * Builds three rectangles in a cleared collection, each with a small feature script that fills
 * numbered array slots, then measures every element. It then appends a perimeter line to the first
 * rectangle's script and measures them all again. Each measuring pass generates and initializes
 * its own processor before calculating.
 */
using System;
using Zenlelio.Micro.Analyzing.Expression;

using Zenlelio.Micro.Graphics;

namespace Zenlelio.Micro.Analyzing.Measurement
{
    static class MeasureGraphic
    {
        public static void MeasureGe(Measure2d meas, GraphicElementCollection ges)
        {
            // Clearing first makes ges[0] in AddGes2 always the 10 by 10 rectangle added here.
            ges.Clear();
            AddGes1(ges);
            MeasureGe1(meas, ges);
            AddGes2(ges);
            MeasureGe1(meas,ges);
        }

        private static void AddGes1(GraphicElementCollection ges)
        {
            if (ges == null) return;
            RectangleGraphics rg = new RectangleGraphics();
            rg.SetRectangle(100, 100, 10, 10);
            ElementFeatureInfo stIndex = new ElementFeatureInfo();
            stIndex.FeaturesString = "\r\nArray[0]=Feature.Area1()+1;\r\nArray[1]=Math.Sqrt(Feature.AcpX());\r\nArray[2]=Feature.AcpY();\r\n";
            rg.Metadata.ElementInfo = stIndex;
            ges.Add(rg);

            rg = new RectangleGraphics();
            rg.SetRectangle(110, 110, 20, 20);
            stIndex = new ElementFeatureInfo();
            stIndex.FeaturesString = "\r\nArray[0]=Feature.Area1()+1;\r\nArray[1]=Math.Sqrt(Feature.AcpX());\r\nArray[2]=Feature.AcpY();\r\n";
            rg.Metadata.ElementInfo = stIndex;
            ges.Add(rg);

            rg = new RectangleGraphics();
            rg.SetRectangle(200, 200, 100, 100);
            stIndex = new ElementFeatureInfo();
            // This script fills slots in a different order from the first two rectangles.
            stIndex.FeaturesString = "\r\nArray[0]=Feature.AcpX();\r\nArray[1]=Feature.AcpY();\r\nArray[2]=Feature.Area1();\r\n";
            rg.Metadata.ElementInfo = stIndex;
            ges.Add(rg);

        }
        private static void AddGes2(GraphicElementCollection ges)
        {
            if (ges == null) return;
            RectangleGraphics rg = ges[0] as RectangleGraphics;
            // The appended line writes slot 3, after slots 0 to 2 that the script already fills.
            rg.Metadata.ElementInfo.FeaturesString = rg.Metadata.ElementInfo.FeaturesString + "\r\nArray[3]=Feature.Perimeter();\r\n";

        }
        private static void MeasureGe1(Measure2d meas, GraphicElementCollection ges)
        {
            if (ges == null) return;

            IExpressionProcessorGe processor = ExpressionGe.GenerateProgram(meas, ges);
            if (processor == null) return;

            // If initialization fails, the pass ends before any element is calculated.
            if (!processor.Initialize(meas, ges)) return;

            // The same array is passed for every element; the scripts use only slots 0 to 3 of its
            // 256.
            object[] arry = new object[256];

            for (int i = 0; i < ges.Count; i++)
            {
                processor.Calculate(ges[i], arry);
            }

        }

    }
}
