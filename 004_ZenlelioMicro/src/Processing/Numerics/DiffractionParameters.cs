/*
 * Bundles the values used for diffraction calculations into a struct whose numeric fields cannot
 * change after construction. One constructor derives defaults from nA alone, and the other takes
 * every value explicitly. IsValid and IsAxialSymmetric test relations between fields, and ==,
 * Equals and GetHashCode give value equality that agrees across all three.
 */
namespace Zenlelio.Micro.Processing.Numerics
{
    public struct DiffractionParameters
    {

        public enum Propagation { 
            ToSample, 
            FromSample,
        }

        public readonly double NAp;
        public readonly double W;
        public readonly double Ni;
        public readonly double Ng;
        public readonly double Ns;
        public readonly double Tg;
        public readonly double Ts;
        public readonly double NiD;
        public readonly double NgD;
        public readonly double TgD;
        public readonly double TiD;
        public readonly Propagation Direction;
        /// <summary>
        /// PupilFunction and UseAplanaticCorrection are the only fields that can change after
        /// construction; both constructors set them to null and true.
        /// </summary>
        public DiffractionIntegral.PupilFunction PupilFunction;
        public bool UseAplanaticCorrection;


        public DiffractionParameters(double nA, double w)
        {
            NAp = nA;
            W = w;
            // Ni and NiD become 1.515 when nA exceeds 1.0. Example: nA = 1.4 gives 1.4 / 1.515 ≤
            // 1, so IsValid stays true, whereas a value of 1.0 would make it false.
            Ni = nA > 1.0 ? 1.515 : 1.0;
            Ng = 1.515;
            Ns = 1.330;
            Tg = 170.0;
            Ts = 0.0;
            NiD = nA > 1.0 ? 1.515 : 1.0;
            NgD = 1.515;
            TiD = 160.0;
            TgD = 170.0;
            Direction = Propagation.FromSample;
            PupilFunction = null;
            UseAplanaticCorrection = true;
        }

        public DiffractionParameters(double nA, double w, double ni, double ng, double ns, double tg, double ts, double niD, double ngD, double tiD, double tgD, Propagation direction)
        {
            NAp = nA;
            W = w;
            Ni = ni;
            Ng = ng;
            Ns = ns;
            Tg = tg;
            Ts = ts;
            NiD = niD;
            NgD = ngD;
            TiD = tiD;
            TgD = tgD;
            Direction = direction;
            PupilFunction = null;
            UseAplanaticCorrection = true;
        }


        public bool IsValid
        {
            get
            {
                // This compares NAp with NiD only, and it is true when the ratio is exactly 1.
                return NAp / NiD <= 1.0;
            }
        }

        public bool IsAxialSymmetric
        {
            get
            {
                // Requires each D field to equal its counterpart, and also either Ns equal to Ni
                // or Ts equal to zero.
                return NiD == Ni && NgD == Ng && TgD == Tg && (Ns == Ni || Ts == 0.0);
            }
        }

        public static bool operator ==(DiffractionParameters a, DiffractionParameters b)
        {
            // Doubles are compared exactly, so values that differ only by rounding make two
            // instances unequal.
            return a.Direction == b.Direction &&
                   a.NAp == b.NAp &&
                   a.Ng == b.Ng &&
                   a.NgD == b.NgD &&
                   a.Ni == b.Ni &&
                   a.NiD == b.NiD &&
                   a.Ns == b.Ns &&
                   a.Tg == b.Tg &&
                   a.TgD == b.TgD &&
                   a.TiD == b.TiD &&
                   a.Ts == b.Ts &&
                   a.W == b.W && 
                   a.PupilFunction == b.PupilFunction && 
                   a.UseAplanaticCorrection == b.UseAplanaticCorrection;
        }

        public static bool operator !=(DiffractionParameters a, DiffractionParameters b)
        {
            return !(a == b);
        }

        public override int GetHashCode()
        {
            // Each double is truncated to int before the XOR, so values with the same integer part
            // hash alike; for example Ng = 1.515 and NgD = 1.515 give 1 ^ 1 and cancel out. Equal
            // instances still always hash equal.
            return (int)this.Direction ^
                   (int)this.NAp ^
                   (int)this.Ng ^
                   (int)this.NgD ^
                   (int)this.Ni ^
                   (int)this.NiD ^
                   (int)this.Ns ^
                   (int)this.Tg ^
                   (int)this.TgD ^
                   (int)this.TiD ^
                   (int)this.Ts ^
                   (int)this.W;
        }

        public override bool Equals(object obj)
        {
            return (obj is DiffractionParameters && this == (DiffractionParameters)obj);
        }

        public override string ToString()
        {
            // Shows only NAp, W and Ni, formatted with the current UI culture.
            return string.Format(System.Globalization.CultureInfo.CurrentUICulture, "NA={0:g4} W={1:g4} ni={2:g4}...", this.NAp, this.W, this.Ni);
        }

 
    }
    
}
