/*
 * Converts between strings of '0' and '1' characters, hex digit strings and ints using Convert
 * with base 2 or 16. Binary to hex pads on the left to whole bytes and writes two uppercase digits
 * per byte. Hex to binary writes four bits per digit. FormatDecimalToBinaryString uses
 * DecimalToBinaryString and forces a fixed width.
 */
using System;
using System.Text;

namespace Parser
{
    public class Convertor
    {
        public static string BinaryStringToHexString(string binary)
        {
            StringBuilder result = new StringBuilder(binary.Length / 8 + 1);

            // pad with 0's
            int mod8 = binary.Length % 8;
            // For example, "101" is padded to "00000101", which gives "05".
            if (mod8 != 0)
            {
                // pad to multiple of 8
                binary = binary.PadLeft(((binary.Length / 8) + 1) * 8, '0');
            }

            for (int i = 0; i < binary.Length; i += 8)
            {
                string eightBits = binary.Substring(i, 8);
                result.AppendFormat("{0:X2}", Convert.ToByte(eightBits, 2));
      
            }

            return result.ToString();
        }

        public static string HexStringtoBinaryString(string hex)
        {
            string binary = string.Empty;

            string result = "";
            string sHex = "";
            for (int i = 0; i < hex.Length; i++)
            {
                sHex = hex[i].ToString();
                // Leading zeros are dropped here, so '3' gives "11", which the next line pads to
                // "0011".
                result = Convert.ToString(Convert.ToByte(sHex, 16), 2);
                if (result.Length < 4) result = result.PadLeft(4, '0');
                binary += result;
            }
            return binary;
        }

        public static string DecimalToBinaryString(int Dec)
        {
            // A negative value gives its 32-character two's complement form.
            return Convert.ToString(Dec, 2);
        }

        public static int BinaryStringToDecimal(string Binary)
        {
            return Convert.ToInt32(Binary, 2);
        }

        public static string FormatDecimalToBinaryString(int Value, int sizeOfBit)
        {
            string sResult = DecimalToBinaryString(Value);
            if (sResult.Length < sizeOfBit) 
            {
                sResult = sResult.PadLeft(sizeOfBit, '0');
            }
            else if (sResult.Length > sizeOfBit)
            {
                // Only the low sizeOfBit bits are kept, so 10 ("1010") at width 3 gives "010".
                sResult = sResult.Substring(sResult.Length - sizeOfBit, sizeOfBit);
            }
                
            return sResult;
        }

    }
}
