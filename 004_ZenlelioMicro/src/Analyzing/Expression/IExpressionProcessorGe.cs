/*
 * Internal contract: Initialize over a measurement and graphic elements, then Calculate per
 * element with an object array.
 */
using Zenlelio.Micro.Graphics;
using Zenlelio.Micro.Analyzing.Regions;
using Zenlelio.Micro.Analyzing.Measurement;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Analyzing.Expression
{
  interface IExpressionProcessorGe
  {
    bool Initialize(Measure2d meas, GraphicElementCollection ges);
    int Calculate(GraphicElement ge, object[] array);
  }
}
