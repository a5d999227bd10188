/*
 * Wraps one Divisor value, d1 unless given, and exposes it both as the enum and as its name
 * string, so d4 gives "d4".
 */
namespace CZItoTIFFBatchConverter
{
    public class DivisorClass
    {
        public DivisorClass() { }

        public DivisorClass(CZItoTIFFConverter.Divisor div) { DivEnum = div;  }

        public CZItoTIFFConverter.Divisor DivEnum {
            get
            {
                return _div;
            }
            set
            {
                _div = value;
            }
        }
        public string DivString
        {
            get { return _div.ToString(); }
        }

        private CZItoTIFFConverter.Divisor _div = CZItoTIFFConverter.Divisor.d1;
    }
}
