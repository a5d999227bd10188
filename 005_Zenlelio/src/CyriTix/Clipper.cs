namespace CyriTix
{
    /// <summary>
    /// Encapsulates static methods with float, int, uint, uint16_t, or uint8_t arguments that clip its argument into 
    /// the valid target value range  
    /// </summary>
    public class Clipper
    {
        /// <summary>
        /// Clips an int value into an 8 bit unsigned integer range 
        /// </summary>
        /// <remarks>
        /// Maps range -infinity..0 into zero, and range 255..+infinity into 255
        /// </remarks>
        /// <param name="input">the int value to be clipped</param>
        /// <returns>the clipped value as uint8_t</returns>
        public static byte ClipByte(int input)
        {
            // Values at or above 255 map to 255, and values at or below 0 map to 0. For example,
            // 300 gives 255 and -3 gives 0.
            return input < 255 ? (input > 0 ? (byte)input : (byte)0) : (byte)255;
        }

        /// <summary>
        /// Clips a float value into an 8 bit unsigned integer range 
        /// </summary>
        /// <remarks>
        /// Maps range -infinity..-0.5 into zero, and range 255.5..+infinity into 255. Adds .5 to input values before rounding 
        /// to ensure that the floating point values are quantized normal
        /// </remarks>
        /// <param name="input">the float value to be clipped</param>
        /// <returns>the clipped and rounded value as uint8_t</returns>
        public static byte ClipByte(float input)
        {
            // Adding 0.5 before truncating rounds half up. For example, 254.4 becomes 254.9 and
            // then 254, and -0.4 becomes 0.1 and then 0. A NaN input fails both comparisons and
            // yields 255.
            return input < (255F - .5F) ? (input > -.5F ? (byte)(input + .5F) : (byte)0) : (byte)255;
        }

        /// <summary>
        /// Clips an int value into a 16 bit unsigned integer range 
        /// </summary>
        /// <remarks>
        /// Maps range -infinity..0 into zero, and range 65535..+infinity into 65535
        /// </remarks>
        /// <param name="input">the int value to be clipped</param>
        /// <returns>the clipped value as uint16_t</returns>
        public static ushort ClipWord(int input)
        {
            // Values at or above 65535 map to 65535, and negative values map to 0.
            return input < 65535 ? (input > 0 ? (ushort)input : (ushort)0) : (ushort)65535;
        }

        /// <summary>
        /// Clips a float value into a 16 bit unsigned integer range 
        /// </summary>
        /// <remarks>
        /// Maps range -infinity..-0.5 into zero, and range 65535.5..+infinity into 65535. Adds .5 to input values before rounding 
        /// to ensure that the floating point values are quantized normal
        /// </remarks>
        /// <param name="input">the float value to be clipped</param>
        /// <returns>the clipped and rounded value as uint16_t</returns>
        public static ushort ClipWord(float input)
        {
            // This uses the same rounding as ClipByte. Inputs from 65534.5 upward give 65535, and
            // a NaN input also yields 65535.
            return input < (65535F - .5F) ? (input > -.5F ? (ushort)(input + .5F) : (ushort)0) : (ushort)65535;
        }
    }
}
