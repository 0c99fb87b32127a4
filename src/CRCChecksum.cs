/*
 * Computes the common reflected CRC-32 (polynomial 0x04C11DB7, initial value and final XOR of
 * 0xFFFFFFFF) over a byte array, using a 256-entry lookup table built on the first getCRC call and
 * shared by all later calls.
 */
using UnityEngine;

public class CRCChecksum
{
    public CRCChecksum()
    {

    }

    private static  uint[]   crc32_table;
    private static  uint    ulPolynomial = 0x04c11db7;

    /// <summary>
    /// Each entry reflects its index byte into the top 8 bits, runs eight MSB-first polynomial
    /// steps, then reflects all 32 bits, which gives the table the reflected byte-at-a-time loop in
    /// getCRC needs.
    /// </summary>
    private static void InitCrcTable()
    {
        crc32_table = new uint[256];
        
		for (uint i = 0; i <= 0xFF; i++)
		{
			crc32_table[i] = Reflect(i, 8) << 24;
			for (uint j = 0; j < 8; j++)
			{
				long val = crc32_table[i] & 0x80000000;
				if(val != 0)
				{
					val = ulPolynomial;
				}
				else
				{
					val = 0;
				}
				
				crc32_table[i] = (crc32_table[i] << 1) ^ (uint)val;
			}
			crc32_table[i] = Reflect(crc32_table[i], 32);
		}
    }
    /// <summary>
    /// Reverses the low ch bits of re and drops any higher bits; Reflect(1, 8) is 0x80.
    /// </summary>
    private static uint Reflect(uint re, byte ch)
    {
        uint value = 0;
        for (uint _i = 1; _i < ch + 1; _i++)
        {
            long rbyte = re & 1u;
            uint targetBit = ch - _i;
            if (rbyte != 0)
            {
                value |= (1u << (int)targetBit);
            }
            re >>= 1;
        }

        return value;
    }
    public static long getCRC(byte[] buffer)
    {
        if (crc32_table == null)
            InitCrcTable();

        long crc = 0xFFFFFFFF;
        int len = buffer.Length;
		for (uint i = 0; i < len; i++)
		{
			crc = (crc >> 8) ^ crc32_table[(crc & 0xFF) ^ buffer[i]];
		}
		return crc ^ 0xFFFFFFFF;
    }
}
