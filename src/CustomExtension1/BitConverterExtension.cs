/*
 * Reads nBytes bytes of data from startOf into an eight-byte buffer in BitConverter's byte order
 * and returns it as a 64-bit integer. The signed reader fills the unused high bytes with 0xFF when
 * the last copied byte has bit 7 set; the unsigned reader leaves them zero.
 */
using System;

namespace CustomExtension1
{
    public static class BitConverterExtension
    {
        public static Int64 ToExtInt64(this byte[] b, byte[] data, uint nBytes, uint startOf)
        {
            byte[] result = BitConverter.GetBytes((Int64)0);

            int i = 0;
            do
            {
                result[i] = data[startOf];
                startOf++;
                i++;
            } while (i < (int)nBytes);

            int dataSign;
            // Example: bytes 0xFE 0xFF with nBytes 2 have bit 7 set in the last byte, so bytes 2-7
            // become 0xFF and a little-endian host returns -2.
            dataSign = result[i-1] & 0x80;

            if((i<8) && (dataSign) == 0x80)
            {
                while(i < 8)
                {
                    result[i] = 0xFF;
                    i++;
                }

            }

            return BitConverter.ToInt64(result, 0);
        }

        public static UInt64 ToExtUInt64(this byte[] b, byte[] data, uint nBytes, uint startOf)
        {
            byte[] result = BitConverter.GetBytes((ulong)0);

            int i = 0;
            do
            {
                result[i] = data[startOf];
                startOf++;
                i++;
            } while (i < (int)nBytes);

            return BitConverter.ToUInt64(result, 0);
        }

    }
}
