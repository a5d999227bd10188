/*
 * Holds a view's translation, rotation and scaling vectors and turns them into one homogeneous
 * affine matrix, in normal or inverted form, for 2-D or 3-D data. GetMatrix builds separate
 * rotation, translation and scaling matrices and multiplies them, so points are scaled first, then
 * translated, then rotated; the inverted form undoes these steps in reverse order. The translation
 * vector's length decides the dimension count and whether one angle or three are used. SaveToXml
 * and LoadFromXml write the three vectors and the inverse flag to XML storage and read them back.
 */
using System;

namespace Zenlelio.Micro.Processing
{
    public class Parameters : Zenlelio.Micro.IXPersistable
    {
        Zenlelio.Micro.Processing.Numerics.Vector translation;
        Zenlelio.Micro.Processing.Numerics.Vector rotation;
        Zenlelio.Micro.Processing.Numerics.Vector scaling;
        bool isInverse;

        public Parameters() { }
        /// <summary>
        /// When the translation has fewer than three entries, this constructor keeps only the first
        /// rotation angle and copies it into a new one-element vector; otherwise the given rotation
        /// vector is used as is.
        /// </summary>
        public Parameters(Zenlelio.Micro.Processing.Numerics.Vector translation, Zenlelio.Micro.Processing.Numerics.Vector rotation, Zenlelio.Micro.Processing.Numerics.Vector scaling, bool isInverse)
        {
            this.translation = translation;
            if (translation.Length<3)
            {
                this.rotation = new Zenlelio.Micro.Processing.Numerics.Vector(1);
                this.rotation[0] = rotation[0];
            }
            else
                this.rotation = rotation;
            this.scaling = scaling;
            this.isInverse = isInverse;
        }
        #region Properties
        public Zenlelio.Micro.Processing.Numerics.Vector Translation { get { return translation; } }
        public Zenlelio.Micro.Processing.Numerics.Vector Rotation { get { return rotation; } }
        public Zenlelio.Micro.Processing.Numerics.Vector Scaling { get { return scaling; } }
        public bool IsInverse { get { return isInverse; } }
        #endregion

        public Zenlelio.Micro.Processing.Numerics.Matrix GetMatrix()
        {
            // Returns null until all three vectors are set, for example after a LoadFromXml that
            // lacked one of the elements.
            if (translation == null || scaling == null || rotation == null)
                return null;

            int numDim = translation.Length;
            
            Zenlelio.Micro.Processing.Numerics.Matrix translationMatrix = new Zenlelio.Micro.Processing.Numerics.Matrix(4, 4, true);
            Zenlelio.Micro.Processing.Numerics.Matrix scalingMatrix = new Zenlelio.Micro.Processing.Numerics.Matrix(4, 4, true);

            // With IsInverse every part is inverted: translations are negated, each scale becomes
            // its reciprocal (a zero scale becomes 1), and every sine term changes sign, which
            // turns a rotation by theta into one by minus theta. Example: scale 2 and x
            // translation 5 become 0.5 and -5.
            double inversFactor = this.IsInverse ? -1 : 1;

            for (int i = 0; i < numDim; i++)
            {
                scalingMatrix[i, i] = inversFactor < 0.0 ? (scaling[i] != 0.0) ? (1.0 / scaling[i]) : 1.0 : scaling[i];
                // The translation goes into column numDim, the homogeneous column for this
                // dimension count, so in 2-D it lands in column 2 of the 4x4 matrix.
                translationMatrix[i, numDim] = translation[i] * inversFactor;

            }

            Zenlelio.Micro.Processing.Numerics.Matrix aff;
            if (numDim < 3)
            {
                Zenlelio.Micro.Processing.Numerics.Matrix rotationMatrix = new Zenlelio.Micro.Processing.Numerics.Matrix(4, 4, true);
                // Angles are stored in degrees, so 90 becomes pi/2 here; in 2-D the single angle
                // rotates in the x-y plane.
                double theta = rotation[0] * Math.PI / 180.0;

                rotationMatrix[0, 0] = Math.Cos(theta);
                rotationMatrix[0, 1] = Math.Sin(theta) * -inversFactor;
                rotationMatrix[1, 0] = Math.Sin(theta) * inversFactor;
                rotationMatrix[1, 1] = Math.Cos(theta);

                aff = this.IsInverse ? scalingMatrix * translationMatrix * rotationMatrix : rotationMatrix * translationMatrix * scalingMatrix;
            }
            else
            {
                Zenlelio.Micro.Processing.Numerics.Matrix rotationXMatrix = new Zenlelio.Micro.Processing.Numerics.Matrix(4, 4, true);
                Zenlelio.Micro.Processing.Numerics.Matrix rotationYMatrix = new Zenlelio.Micro.Processing.Numerics.Matrix(4, 4, true);
                Zenlelio.Micro.Processing.Numerics.Matrix rotationZMatrix = new Zenlelio.Micro.Processing.Numerics.Matrix(4, 4, true);

                double thetaX = rotation[0] * Math.PI / 180.0;
                double thetaY = rotation[1] * Math.PI / 180.0;
                double thetaZ = rotation[2] * Math.PI / 180.0;

                rotationXMatrix[1, 1] = Math.Cos(thetaX);
                rotationXMatrix[1, 2] = Math.Sin(thetaX) * -inversFactor;
                rotationXMatrix[2, 1] = Math.Sin(thetaX) * inversFactor;
                rotationXMatrix[2, 2] = Math.Cos(thetaX);

                rotationYMatrix[0, 0] = Math.Cos(thetaY);
                rotationYMatrix[0, 2] = Math.Sin(thetaY) * inversFactor;
                rotationYMatrix[2, 0] = Math.Sin(thetaY) * -inversFactor;
                rotationYMatrix[2, 2] = Math.Cos(thetaY);

                rotationZMatrix[0, 0] = Math.Cos(thetaZ);
                rotationZMatrix[0, 1] = Math.Sin(thetaZ) * -inversFactor;
                rotationZMatrix[1, 0] = Math.Sin(thetaZ) * inversFactor;
                rotationZMatrix[1, 1] = Math.Cos(thetaZ);

                // Matrices apply right to left: points are scaled, translated, then rotated about
                // z, y and finally x; the inverse form applies the inverted parts in reverse order.
                aff = this.IsInverse
                    ? scalingMatrix * translationMatrix * rotationZMatrix * rotationYMatrix * rotationXMatrix
                    : rotationXMatrix * rotationYMatrix * rotationZMatrix * translationMatrix * scalingMatrix;
            }

            return aff.GetZisAffineMatrix(numDim);
        }

        # region Serialization
        /// <summary>
        /// Reads child elements in any order. A missing element leaves its field as it was, and any
        /// unknown element name aborts the load with an ArgumentException. Inverse is true for any
        /// nonzero integer.
        /// </summary>
        public void LoadFromXml(Zenlelio.Micro.IXStorage st)
        {
            foreach (Zenlelio.Micro.IXStorage el in st.GetElements(null))
            {
                switch (el.Name)
                {
                    case "Inverse":
                        int tmpInt = Zenlelio.Micro.Utilities.ObjectToConverters.ObjectToInt(el.Value);
                        this.isInverse = tmpInt != 0;
                        break;
                    case "Translation":
                        this.translation = new Zenlelio.Micro.Processing.Numerics.Vector();
                        this.translation.LoadFromXml(el);
                        break;
                    case "Rotation":
                        this.rotation = new Zenlelio.Micro.Processing.Numerics.Vector();
                        this.rotation.LoadFromXml(el);
                        break;
                    case "Scaling":
                        this.scaling = new Zenlelio.Micro.Processing.Numerics.Vector();
                        this.scaling.LoadFromXml(el);
                        break;
                    default:
                        throw new ArgumentException("Incompatible version");
                }
            }
        }

        /// <summary>
        /// Writes all four elements and expects the three vectors to be set. The flag is stored as
        /// 1 or 0 to match the integer test in LoadFromXml.
        /// </summary>
        public void SaveToXml(Zenlelio.Micro.IXStorage st)
        {
            st.OpenElement("Inverse").SetValue(this.isInverse ? "1" : "0");
            translation.SaveToXml(st.OpenElement("Translation"));
            rotation.SaveToXml(st.OpenElement("Rotation"));
            scaling.SaveToXml(st.OpenElement("Scaling"));
        }
        #endregion
    }
}
