/*
 * Hands scripts new setting objects for arithmetic between images, with one factory method per
 * operation. The class has no fields, so its methods are independent and the order of calls does
 * not matter.
 */
using Zenlelio.Micro.Processing;

namespace Zenlelio.Micro.Scripting.ProcessingSettings
{
    public class ArithmeticSettings : System.Runtime.InteropServices.StandardOleMarshalObject
    {
        public AdditionSetting AdditionSetting()
        {
            // Each call returns a fresh instance, so a script that wants to reuse one
            // configuration must keep the returned reference itself.
            return new AdditionSetting();
        }

        public AverageSetting AverageSetting()
        {
            return new AverageSetting();
        }
        public SubtractionSetting SubtractionSetting()
        {
            return new SubtractionSetting();
        }

        public MinimumSetting MinimumSetting()
        {
            return new MinimumSetting();
        }

        public MaximumSetting MaximumSetting()
        {
            return new MaximumSetting();
        }

        public MultiplicationSetting MultiplicationSetting()
        {
            return new MultiplicationSetting();
        }

        public DivisionSetting DivisionSetting()
        {
            return new DivisionSetting();
        }

        public CombineSetting CombineSetting()
        {
            return new CombineSetting();
        }
    }
}
