/*
 * Turns raw bytes into .NET values: a string made by widening each byte to a char until the first
 * zero byte, and an int built from decimal digit bytes.
 */
using System;

namespace SQLParser
{
    public class DataConverter
    {
        //byte array to string, mainly for checking characters
        public unsafe static string BytesToString(byte[] b)
        {
            // The early return is needed because taking &b[0] on an empty array throws.
            if (b.Length == 0)
            {
                return "";
            }
            char[] data = new char[b.Length];
            fixed (byte* pB = &b[0])
            {
                fixed (char* pC = &data[0])
                {
                    byte* curB = pB;
                    byte* endB = pB + b.Length;
                    char* curC = (char*)pC;
                    // Copying stops at the first zero byte, and the unused trailing '\0' chars are
                    // trimmed on return.
                    while (curB < endB && *curB != 0)
                    {
                        *curC = (char)*curB;
                        curB++;
                        curC++;
                    }
                }
            }
            return new String(data).TrimEnd('\0');
        }

        //ASCII digits of an integer literal to int
        public static int AsciiToInt(byte[] b)
        {
            int value = 0;
            for (int i = 0; i < b.Length; i++)
            {
                // For bytes "42": 0*10+4 gives 4, then 4*10+2 gives 42.
                value = value * 10 + (b[i] - '0');
            }
            return value;
        }
    }
}
