/*
 * Gives Z positions for equidistant widefield and confocal focus stacks. Both stack types share
 * one start and one increment, and each type has its own count of planes.
 */
using System;

namespace Zenlelio.Micro.Acquisition.Processing
{
    internal class GetPosition : IGetPositionForVitroZStack
    {
        private readonly double start;
        private readonly double increment;

        private readonly int maxIndexZWidefield;

        private readonly int maxIndexZConfocal;

        public GetPosition(double start, double increment,
                           int maxIndexZWidefield, int maxIndexZConfocal)
        {
            this.start = start;
            this.increment = increment;

            this.maxIndexZWidefield = maxIndexZWidefield;
            this.maxIndexZConfocal = maxIndexZConfocal;
        }

        private bool IsEquidistantZStack
        {
            get { return true; }
        }

        /// <summary>
        /// The stored maxIndexZ values are returned as plane counts: TryGetZPos rejects any index
        /// equal to or above them, and HeightInformationStore adds the two counts to get the
        /// expected item total.
        /// </summary>
        public int GetNumberOfZs(VitroZStackType stackType)
        {
            switch (stackType)
            {
                case VitroZStackType.Confocal:
                    return maxIndexZConfocal;
                case VitroZStackType.Widefield:
                    return maxIndexZWidefield;
                default:
                    // Only the Confocal and Widefield types are supported; any other value throws.
                    throw new ArgumentException("Unknown stackType.");
            }
        }

        public bool TryGetEquistantInformation(VitroZStackType stackType,
                                               out double start, out double increment)
        {
            if (IsEquidistantZStack)
            {
                // The same start and increment are handed out for both stack types.
                start = this.start;
                increment = this.increment;
                return true;
            }

            start = increment = Double.NaN;
            return false;
        }

        public bool TryGetZPos(VitroZStackType stackType, int indexZ,
                               out double position)
        {
            if (indexZ >= GetNumberOfZs(stackType))
            {
                position = Double.NaN;
                return false;
            }

            // Worked example: with start 10, increment 0.5 and index 3, the result is 10 + 3 × 0.5
            // = 11.5.
            position = start + indexZ*increment;
            return true;
        }
    }
}
