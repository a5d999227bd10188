/*
 * Fixed lookup tables that turn EDSDK property codes into display text and exposure times. Keys
 * are the raw codes the camera reports for ISO speed, shutter speed (Tv), white balance, metering
 * mode and image format. Values are labels or ShutterTimeEntry objects. ShutterTimeEntry holds a
 * time as a number optionally divided by a divider, or marks a Bulb or Invalid setting. It formats
 * a label through ToString and gives ExposureTime in milliseconds. The tables are static and built
 * once, on first use of CanonSLRStatics.
 */
using EDSDKLib;
using System;
using System.Collections.Generic;

namespace Zenlelio.Micro.Cameras.CanonSLRCam
{
    /// <summary>
    /// One shutter-speed setting. For example, denom 1 and divider 8000 print as "1/8000s" and give
    /// 0.125 ms. denom 0.3 with oneThird prints as "0.3s (1/3)" and gives 300 ms.
    /// </summary>
    internal class ShutterTimeEntry
        {
            public enum Type
            {
                Normal,
                Invalid,
                Bulb,
            };

            /// <summary>
            /// Despite its name, this is the numerator of the time in seconds; divider is the
            /// denominator.
            /// </summary>
            private double denom;
            private double divider = 1.0;
            /// <summary>
            /// Adds a " (1/3)" suffix so two SDK codes with the same nominal time get different
            /// labels.
            /// </summary>
            private bool oneThird;

            /// <summary>
            /// Never assigned by the numeric constructors, so it keeps its default, Normal, there.
            /// </summary>
            private Type type;

            public ShutterTimeEntry(double denom, double divider, bool oneThird)
            {
                this.denom = denom;
                this.divider = divider;
                this.oneThird = oneThird;
            }

            public ShutterTimeEntry(double denom, double divider)
            {
                this.denom = denom;
                this.divider = divider;
                this.oneThird = false;
            }

            public ShutterTimeEntry(double denom, bool oneThird)
            {
                this.denom = denom;
                this.divider = 1.0;
                this.oneThird = oneThird;
            }

            public ShutterTimeEntry(double denom)
            {
                this.denom = denom;
                this.divider = 1.0;
                this.oneThird = false;
            }

            /// <summary>
            /// Used for Bulb and Invalid; denom stays 0 and divider keeps its initializer value
            /// 1.0.
            /// </summary>
            public ShutterTimeEntry(Type type)
            {
                this.type = type;
            }
            
            public override String ToString()
            {
                if (type == Type.Bulb)
                    return "Bulb";
                else if (type == Type.Invalid)
                    return "Invalid";

                String tmp;
                // A divider of 1.0 or less prints just the number, e.g. 0.5 gives "0.5s" and 30
                // gives "30s".
                if (this.divider > 1.0)
                {
                    tmp = String.Format("{0}/{1}", denom, divider);
                }
                else
                {
                    tmp = String.Format("{0}", denom);
                }
                tmp += "s";
                if (this.oneThird)
                {
                     tmp += " (1/3)";
                }
                return tmp;
            }

            /// <summary>
            /// Seconds times 1000, e.g. 1/250 gives 4 ms. Bulb and Invalid give 0, so callers
            /// cannot tell them apart from this value alone.
            /// </summary>
            public double ExposureTime
            {
                get
                {
                    if (type == Type.Normal)
                        return this.denom / this.divider *1000;
                    else
                        return 0;
                }
            }
        }

    class CanonSLRStatics
    {
        /// <summary>
        /// Image format codes; long is the underlying type so the values match the 64-bit keys used
        /// in the other tables.
        /// </summary>
        public enum ResolutionType : long
        {
            JPEG8Bit = 0x00000808,
            Raw      = 0x00001010,
        };

        public static Dictionary<Int64, string> ISOSpeedDic
        {
            get { return isoSpeedDic; }
        }

        public static Dictionary<Int64, ShutterTimeEntry> ShutterTimeDic
        {
            get { return shutterTimeDic; }
        }

        public static Dictionary<CanonSLRStatics.ResolutionType, String> ResolutionDic
        {
            get { return resolutionDic; }
        }

        public static Dictionary<int, string> WhiteBalancePresets
        {
            get { return whiteBalancePresets; }
        }

        public static Dictionary<uint, string> MeteringModeDic
        {
            get { return meteringModeDic; }
        }

        /// <summary>
        /// ISO codes rise with sensitivity: full stops are 8 apart (72 is ISO 100, 80 is ISO 200)
        /// and third stops sit in between. 0 means Auto. The all-ones key is stored as the positive
        /// Int64 4294967295, so a lookup must use the raw code as an unsigned value, not a
        /// sign-extended one.
        /// </summary>
        private static Dictionary<Int64, string> isoSpeedDic = new Dictionary<Int64, string>()
        {
            { 0, "Auto" },
            { 40, "ISO 6" },
            { 48, "ISO 12" },
            { 56, "ISO 25" },
            { 64, "ISO 50" },
            { 72, "ISO 100" },
            { 75, "ISO 125" },
            { 77, "ISO 160" },
            { 80, "ISO 200" },
            { 83, "ISO 250" },
            { 85, "ISO 320" },
            { 88, "ISO 400" },
            { 91, "ISO 500" },
            { 93, "ISO 640" },
            { 96, "ISO 800" },
            { 99, "ISO 1000" },
            { 101, "ISO 1250" },
            { 104, "ISO 1600" },
            { 112, "ISO 3200" },
            { 120, "ISO 6400" },
            { 128, "ISO 12800" },
            { 136, "ISO 25600" },
            { 144, "ISO 51200" },
            { 152, "ISO 102400" },
            { 0xffffffff, "Not valid/no settings changes" }
        };

        /// <summary>
        /// Codes run from 160 for 1/8000 s down to 16 for 30 s; a higher code means a shorter time.
        /// 12 is Bulb and the all-ones key is Invalid. Pairs with equal times, such as 92 and 91
        /// for 1/20 s, differ only by the oneThird flag.
        /// </summary>
        private static Dictionary<Int64, ShutterTimeEntry> shutterTimeDic = new Dictionary<Int64, ShutterTimeEntry>()
        {
            { 160, new ShutterTimeEntry(1 , 8000) },
            { 157, new ShutterTimeEntry(1 , 6400) },
            { 156, new ShutterTimeEntry(1 , 6000) },
            { 155, new ShutterTimeEntry(1 , 5000) },
            { 152, new ShutterTimeEntry(1 , 4000) },
            { 149, new ShutterTimeEntry(1 , 3200) },
            { 148, new ShutterTimeEntry(1 , 3000) },
            { 147, new ShutterTimeEntry(1 , 2500) },
            { 144, new ShutterTimeEntry(1 , 2000) },
            { 141, new ShutterTimeEntry(1 , 1600) },
            { 140, new ShutterTimeEntry(1 , 1500) },
            { 139, new ShutterTimeEntry(1 , 1250) },
            { 136, new ShutterTimeEntry(1 , 1000) },
            { 133, new ShutterTimeEntry(1 , 800) },
            { 132, new ShutterTimeEntry(1 , 750) },
            { 131, new ShutterTimeEntry(1 , 640) },
            { 128, new ShutterTimeEntry(1 , 500) },
            { 125, new ShutterTimeEntry(1 , 400) },
            { 124, new ShutterTimeEntry(1 , 350) },
            { 123, new ShutterTimeEntry(1 , 320) },
            { 120, new ShutterTimeEntry(1 , 250) },
            { 117, new ShutterTimeEntry(1 , 200) },
            { 116, new ShutterTimeEntry(1 , 180) },
            { 115, new ShutterTimeEntry(1 , 160) },
            { 112, new ShutterTimeEntry(1 , 125) },
            { 109, new ShutterTimeEntry(1 , 100) },
            { 108, new ShutterTimeEntry(1 , 90) },
            { 107, new ShutterTimeEntry(1 , 80) },
            { 104, new ShutterTimeEntry(1 , 60) },
            { 101, new ShutterTimeEntry(1 , 50) },
            { 100, new ShutterTimeEntry(1 , 45) },
            { 99, new ShutterTimeEntry(1 , 40) },
            { 96, new ShutterTimeEntry(1 , 30) },
            { 93, new ShutterTimeEntry(1 , 25) },
            { 92, new ShutterTimeEntry(1 , 20) },
            { 91, new ShutterTimeEntry(1 , 20, true) },
            { 88, new ShutterTimeEntry(1 , 15) },
            { 85, new ShutterTimeEntry(1 , 13) },
            { 84, new ShutterTimeEntry(1 , 10) },
            { 83, new ShutterTimeEntry(1 , 10, true) },
            { 80, new ShutterTimeEntry(1 , 8) },
            { 77, new ShutterTimeEntry(1 , 6, true) },
            { 76, new ShutterTimeEntry(1 , 6) },
            { 75, new ShutterTimeEntry(1 , 5) },
            { 72, new ShutterTimeEntry(1 , 4) },
            { 69, new ShutterTimeEntry(0.3, true)},
            { 68, new ShutterTimeEntry(0.3)},
            { 67, new ShutterTimeEntry(0.4)},
            { 64, new ShutterTimeEntry(0.5)},
            { 61, new ShutterTimeEntry(0.6)},
            { 60, new ShutterTimeEntry(0.7)},
            { 59, new ShutterTimeEntry(0.8)},
            { 56, new ShutterTimeEntry(1)},
            { 53, new ShutterTimeEntry(1.3)},
            { 52, new ShutterTimeEntry(1.5)},
            { 51, new ShutterTimeEntry(1.6)},
            { 48, new ShutterTimeEntry(2)},
            { 45, new ShutterTimeEntry(2.5)},
            { 44, new ShutterTimeEntry(3)},
            { 43, new ShutterTimeEntry(3.2)},
            { 40, new ShutterTimeEntry(4)},
            { 37, new ShutterTimeEntry(5)},
            { 36, new ShutterTimeEntry(6)},
            { 35, new ShutterTimeEntry(6, true)},
            { 32, new ShutterTimeEntry(8)},
            { 29, new ShutterTimeEntry(10, true)},
            { 28, new ShutterTimeEntry(10)},
            { 27, new ShutterTimeEntry(13)},
            { 24, new ShutterTimeEntry(15)},
            { 21, new ShutterTimeEntry(20, true)},
            { 20, new ShutterTimeEntry(20)},
            { 19, new ShutterTimeEntry(25)},
            { 16, new ShutterTimeEntry(30)},
            { 12, new ShutterTimeEntry(ShutterTimeEntry.Type.Bulb)},
            { 0xffffffff, new ShutterTimeEntry(ShutterTimeEntry.Type.Invalid)}
        };

        /// <summary>
        /// Codes 7 and 8 have no entry, so lookups for them find nothing.
        /// </summary>
        private static Dictionary<int, string> whiteBalancePresets = new Dictionary<int, string>()
        {
            {0 , "AWB"},
            {1 , "Daylight"},
            {2 , "Cloudy"},
            {3 , "Tungsten"},
            {4 , "Flourescent"},
            {5 , "Flash"},
            {6 , "Manual"},
            {9 , "ColorTemperature"}
        };

        /// <summary>
        /// Code 2 has no entry; only the four listed modes have labels.
        /// </summary>
        private static Dictionary<uint, string> meteringModeDic = new Dictionary<uint, string>()
        {
            {1 , "Spot metering"},
            {3 , "Evaluative metering"},
            {4 , "Partial metering"},
            {5 , "Center-weighted averaging metering"}
        };

        /// <summary>
        /// Only JPEG8Bit has a label here; looking up Raw finds no entry.
        /// </summary>
        private static Dictionary<CanonSLRStatics.ResolutionType, String> resolutionDic = new Dictionary<CanonSLRStatics.ResolutionType, String>()
        {
            {CanonSLRStatics.ResolutionType.JPEG8Bit,"8Bit JPEG" },
        };
    }
}
