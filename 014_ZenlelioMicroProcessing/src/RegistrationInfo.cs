/*
 * Carries the result of registering one view: translation, rotation and scaling vectors plus an
 * RMSE value, where NaN means no RMSE. Fields are set through the constructor or by LoadFromXml,
 * and the properties only read them. SaveToXml writes only the parts that are set, so a
 * default-constructed object stores nothing.
 */
using System;
using System.Linq;

namespace Zenlelio.Micro.Processing
{
    public class RegistrationInfo : Zenlelio.Micro.IXPersistable
    {
        Zenlelio.Micro.Processing.Numerics.Vector translation;
        Zenlelio.Micro.Processing.Numerics.Vector rotation;
        Zenlelio.Micro.Processing.Numerics.Vector scaling;
        double rmse;

        public RegistrationInfo() { rmse = double.NaN; }
        /// <summary>
        /// A null translation is accepted. When the translation has fewer than three entries, only
        /// the first rotation angle is kept, in a new one-element vector.
        /// </summary>
        public RegistrationInfo(Zenlelio.Micro.Processing.Numerics.Vector translation, Zenlelio.Micro.Processing.Numerics.Vector rotation, Zenlelio.Micro.Processing.Numerics.Vector scaling, double rmse)
        {
            this.translation = translation;
            if (translation != null && translation.Length < 3)
            {
                this.rotation = new Zenlelio.Micro.Processing.Numerics.Vector(1);
                this.rotation[0] = rotation[0];
            }
            else
                this.rotation = rotation;

            this.scaling = scaling;
            this.rmse = rmse;
        }

        #region Properties
        /// <summary>
        /// Translation vector, but in pixel sizes
        /// </summary>
        public Zenlelio.Micro.Processing.Numerics.Vector Translation { get { return translation; } }
        /// <summary>
        /// Rotation vector but in degrees
        /// </summary>
        public Zenlelio.Micro.Processing.Numerics.Vector Rotation { get { return rotation; } }
        /// <summary>
        /// Scaling vector where scale values are in "times" of the reference points. e.g a pixel size of 1.5 is 0.5
        /// and is scaled from the reference image.
        /// </summary>
        public Zenlelio.Micro.Processing.Numerics.Vector Scaling { get { return scaling; } }
        /// <summary>
        /// Root mean square error N * Euclidean.
        /// </summary>
        public double Rmse { get { return rmse; } }
        #endregion

        #region Serialization
        /// <summary>
        /// Reads child elements in any order. An absent element keeps its current value, so RMSE
        /// stays NaN after the default constructor, and an unknown name throws an
        /// ArgumentException.
        /// </summary>
        public void LoadFromXml(Zenlelio.Micro.IXStorage st)
        {
            foreach (Zenlelio.Micro.IXStorage el in st.GetElements(null))
            {
                switch (el.Name)
                {
                    case "RMSE":
                        this.rmse = Zenlelio.Micro.Utilities.ObjectToConverters.ObjectToDouble(el.Value, true);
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
        /// Null vectors and a NaN RMSE are skipped, so those parts load back as null and NaN
        /// through LoadFromXml.
        /// </summary>
        public void SaveToXml(Zenlelio.Micro.IXStorage st)
        {
            if (this.translation != null)
                translation.SaveToXml(st.OpenElement("Translation"));

            if (this.rotation != null)
                rotation.SaveToXml(st.OpenElement("Rotation"));

            if (this.scaling != null)
                scaling.SaveToXml(st.OpenElement("Scaling"));

            if (!double.IsNaN(this.rmse))
                st.OpenElement("RMSE").SetValue(this.rmse.ToString());
        }
        #endregion
    }
}
