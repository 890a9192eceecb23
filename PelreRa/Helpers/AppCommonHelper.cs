/*
 * Converts int and float values to byte arrays of a chosen length, taking BitConverter's bytes and
 * zero-padding or cutting them to fit.
 */
using System;

namespace PelreRa.Helpers
{
    public static class AppCommonHelper
    {
        public static byte[] IntToByte(int intValue, int lenghtPar)
        {
            return RefactorByte(BitConverter.GetBytes(intValue), lenghtPar);
        }

        public static byte[] FloatToByte(float floatValue, int lenghtPar)
        {
            return RefactorByte(BitConverter.GetBytes(floatValue), lenghtPar);
        }

        /// <summary>
        /// Returns the same array if its length already matches, else a new one. On a little-endian
        /// machine IntToByte(258, 2) gives {2, 1} and IntToByte(5, 6) gives {5, 0, 0, 0, 0, 0}.
        /// </summary>
        public static byte[] RefactorByte(byte[] result, int lenghtPar)
        {
            if (result.Length != lenghtPar)
            {
                byte[] refactorByte = new byte[lenghtPar];

                for (int i = 0; i <= lenghtPar - 1; i++)
                {
                    if (result.Length > i)
                        refactorByte[i] = result[i];
                    else
                        refactorByte[i] = 0;
                }
                result = refactorByte;
            }
            return result;
        }



    }
}
