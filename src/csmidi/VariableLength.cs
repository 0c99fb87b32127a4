using UnityEngine;

namespace csmidi
{
    internal static class VariableLength
    {
        /// <summary>
        /// <para>SUMMARY</para>
        /// This is a haphazard way to convert an integer into a byte which can
        /// be written into a midi file. Should work ok.
        /// </summary>
        /// <param name="value"></param>
        internal static byte[] ConvertToVariableLength(long value)
        {
            int curSizeToUse = 0;
            byte[] retA = new byte[curSizeToUse + 1];
            retA[curSizeToUse] = (byte)(value & 0x7F);
            curSizeToUse++;

            value >>= 7;
            while (value != 0)
            {
                System.Array.Resize(ref retA, curSizeToUse + 1);
                // Groups are stored lowest first and reversed at the end, so the first stored
                // group, with bit 7 clear, ends up last.
                retA[curSizeToUse] = (byte)((value & 0x7F) | 0x80);
                value >>= 7;
                curSizeToUse++;
            }
            System.Array.Reverse(retA);
            return retA;
        }

        /// <summary>
        /// <para>SUMMARY</para>
        /// This is a haphazard way to convert a byte to a half decent size measurement :/
        /// </summary>
        /// <param name="values"></param>
        internal static long ConvertToLong(byte[] values)
        {
            long retA = 0L;
            for (int i = 0; i < values.Length; i++)
            {
                retA <<= 7;
                retA |= (byte)(values[i] & 0x7F);
            }
            return retA;
        }

    } // End-of-class VariableLength
} // end_namespace csmidi
