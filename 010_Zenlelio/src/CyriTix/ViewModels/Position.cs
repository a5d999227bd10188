/*
 * Holds one set of view values (x and z position, zoom, time, z scaling and lighting values) as
 * plain get/set properties with no checks. Time and the four lighting values start at -1 and the
 * others at 0, and these starting values mean unset. HasValidValues is true as soon as any field
 * differs from its starting value: a new Position gives false, and setting only PositionTime to 0
 * gives true.
 */
namespace CyriTix.ViewModels
{
    public class Position
    {
        private double positionX;
        private double positionZ;
        private double positionZoom;
        private int positionTime = -1;
        private double positionZScaling;
        private double positionAmbient = -1;
        private double positionShininess = -1;
        private double positionSpecular = -1;
        private double positionLightHeight = -1;

        public double PositionX
        {
            get { return positionX; }
            set { positionX = value; }
        }

        public double PositionZ
        {
            get { return positionZ; }
            set { positionZ = value; }
        }

        public double PositionZoom
        {
            get { return positionZoom; }
            set { positionZoom = value; }
        }

        public int PositionTime
        {
            get { return positionTime; }
            set { positionTime = value; }
        }

        public double PositionZScaling
        {
            get { return positionZScaling; }
            set { positionZScaling = value; }
        }

        public double PositionAmbient
        {
            get { return positionAmbient; }
            set { positionAmbient = value; }
        }

        public double PositionShininess
        {
            get { return positionShininess; }
            set { positionShininess = value; }
        }

        public double PositionSpecular
        {
            get { return positionSpecular; }
            set { positionSpecular = value; }
        }

        public double PositionLightHeight
        {
            get { return positionLightHeight; }
            set { positionLightHeight = value; }
        }

        /// <summary>
        /// True if any value differs from its unset default
        /// </summary>
        public bool HasValidValues()
        {
            // Doubles are compared exactly, so a value only close to 0 or -1 still counts as set,
            // and NaN always counts as set.
            return positionX != 0
                || positionZ != 0
                || positionZoom != 0
                || positionTime != -1
                || positionZScaling != 0
                || positionAmbient != -1
                || positionShininess != -1
                || positionSpecular != -1
                || positionLightHeight != -1;
        }
    }
}
