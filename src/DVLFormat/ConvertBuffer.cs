/*
 * Turns a PD0 ensemble buffer into a 47-byte PD4 record, and reshapes an ASONDV byte stream.
 * ConvertPD0ToPD4 first fills the output with placeholder values. It then cuts out each segment
 * listed in the header, marshals it into the struct that matches its two-byte ID, and writes
 * selected fields to fixed output positions. The 16-bit checksum is written last because it covers
 * every byte before it. ParseASONDV copies a fixed prefix and suffix and widens each nine-byte
 * group by one byte.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using CustomExtension1;

namespace DVLFormat
{
    public class ConvertBuffer
    {
        private const ushort FIXEDLEADER = 0x0000;                      /* fixed leader id */
        private const ushort VARIABLELEADER = 0x0080;                   /* variable leader id */
        private const ushort BOTTOMTRACK = 0x0600;                      /* bottom track id */
        /// <summary>
        /// The record is these 45 checksummed bytes plus two checksum bytes, hence the 47-byte
        /// allocation.
        /// </summary>
        private const int PD4_LENGTH = 45;                              /* Length of ASDV Bytes to checksum*/

        public static byte[]
            ConvertPD0ToPD4(byte[] inBuffer)
        {
            byte[] outBuffer=new byte[47];
            /* Validate inputs */
            if (inBuffer == null)
            {
                return null;
            }
            /* Initialize variables */
            FixLeaderType fixLeader;
            VarLeaderType varLeader;
            BottomTrackType bottomTrack;

            HeaderType header = new HeaderType(inBuffer);

            outBuffer[0] = header.ID;
            outBuffer[1] = header.DataSource;
            CopyUnsignedValueToBuffer(PD4_LENGTH, ref outBuffer, 2, 2);
            // Velocity slots 5-12 default to 0x8000, which a little-endian host stores as 0x00
            // 0x80 and reads back as Int16.MinValue; they keep that value when no bottom-track
            // segment appears.
            CopySignedValueToBuffer(0x8000, ref outBuffer, 5, 2);
            CopySignedValueToBuffer(0x8000, ref outBuffer, 7, 2);
            CopySignedValueToBuffer(0x8000, ref outBuffer, 9, 2);
            CopySignedValueToBuffer(0x8000, ref outBuffer, 11, 2);
            // These defaults set every bit that the bottom-track flag expressions can produce: all
            // eight bits of byte 21 and bits 0-4 of byte 34.
            outBuffer[21] = 0xFF;
            outBuffer[34] = 0x1F;
            for (int headerCount = 0; headerCount<header.NDataTypes; headerCount++)
            {
                ushort dataTypeID = Convert.ToUInt16(inBuffer.ToExtUInt64(inBuffer, 2, header.Offset[headerCount]));
                
                // A segment runs to the next offset, or to the end of the input for the last one;
                // offsets 20 and 79 in a 200-byte buffer give segments of 59 and 121 bytes.
                int arrayLength = (((headerCount+1) < header.NDataTypes)?header.Offset[headerCount+1]:inBuffer.Length) - header.Offset[headerCount];
                byte[] arrayBuffer=new byte[arrayLength];

                // The copy lets ByteArrayToStructure map from index 0. A recognized segment
                // shorter than its struct throws ArgumentException.
                Array.Copy(inBuffer,header.Offset[headerCount], arrayBuffer, 0, arrayLength);

                // Any other ID is skipped. If an ID repeats, the later segment overwrites the
                // fields.
                switch (dataTypeID)
                {
                    case FIXEDLEADER:
                        fixLeader = ByteArrayToStructure<FixLeaderType>(arrayBuffer);
                        /*CoordinateTransform EmmmBxZxx*/
                        byte coordTransform = Convert.ToByte(
                        (((fixLeader.CoordSystemParms & 0x18) << 3) |
                         ((fixLeader.CoordSystemParms & 0x04) << 3) |
                         ((fixLeader.CoordSystemParms & 0x02) << 3) |
                         (fixLeader.Configuration & 0x007)));
                        // Bits 3-4 of CoordSystemParms move to bits 6-7, bit 2 to bit 5 and bit 1
                        // to bit 4, and the low three Configuration bits fill bits 0-2. Example:
                        // 0x1E and 0x0005 give 0xC0|0x20|0x10|0x05 = 0xF5; the result never
                        // exceeds 0xF7, so Convert.ToByte cannot overflow.
                        outBuffer[4] = coordTransform;
                        break;
                    case VARIABLELEADER:
                        varLeader = ByteArrayToStructure<VarLeaderType>(arrayBuffer);
                        /*System Setup+Hour*/
                        outBuffer[35] = varLeader.RecordingTime.Hour;
                        /*System Setup+Min*/
                        outBuffer[36] = varLeader.RecordingTime.Minute;
                        /*System Setup+Second*/
                        outBuffer[37] = varLeader.RecordingTime.Second;
                        /*System Setup+Sec100*/
                        outBuffer[38] = varLeader.RecordingTime.Sec100;
                        /*System Interval+BIT Result*/
                        CopyUnsignedValueToBuffer(varLeader.BITResult, ref outBuffer, 39, 2);
                        /*Speed of Sound*/
                        CopyUnsignedValueToBuffer(varLeader.SpeedOfSound, ref outBuffer, 41, 2);
                        /*Temperature*/
                        CopySignedValueToBuffer(varLeader.Temperature, ref outBuffer, 43, 2);
                        break;
                    case BOTTOMTRACK:
                        // Velocities overwrite the 0x8000 defaults. Each range slot gets its
                        // 16-bit range only when the matching MSB byte is zero, and 0 otherwise.
                        bottomTrack = ByteArrayToStructure<BottomTrackType>(arrayBuffer);
                        /*Vx*/
                        CopySignedValueToBuffer(bottomTrack.VelocityX, ref outBuffer, 5, 2);
                        /*Vy*/
                        CopySignedValueToBuffer(bottomTrack.VelocityY, ref outBuffer, 7, 2);
                        /*Vz*/
                        CopySignedValueToBuffer(bottomTrack.VelocityZ, ref outBuffer, 9, 2);
                        /*Ve*/
                        CopySignedValueToBuffer(bottomTrack.VelocityE, ref outBuffer, 11, 2);

                        /*Rx*/
                        CopyUnsignedValueToBuffer(
                            bottomTrack.RangeMSB_B1 == 0 ? (ulong)(bottomTrack.RangeX + (bottomTrack.RangeMSB_B1 << 16)) : 0,
                            ref outBuffer, 13, 2);
                        /*Ry*/
                        CopyUnsignedValueToBuffer(
                            bottomTrack.RangeMSB_B2 == 0 ? (ulong)(bottomTrack.RangeY + (bottomTrack.RangeMSB_B2 << 16)) : 0,
                            ref outBuffer, 15, 2);
                        /*Rz*/
                        CopyUnsignedValueToBuffer(
                            bottomTrack.RangeMSB_B3 == 0 ? (ulong)(bottomTrack.RangeZ + (bottomTrack.RangeMSB_B3 << 16)) : 0,
                            ref outBuffer, 17, 2);
                        /*Re*/
                        CopyUnsignedValueToBuffer(
                            bottomTrack.RangeMSB_B4 == 0 ? (ulong)(bottomTrack.RangeE + (bottomTrack.RangeMSB_B4 << 16)) : 0,
                            ref outBuffer, 19, 2);

                        // Odd bits 1, 3, 5 and 7 flag amplitude below AmplitudeMin for beams 1-4,
                        // and even bits 0, 2, 4 and 6 flag correlation below CorrelationMin; a low
                        // amplitude on beam 2 alone gives 0x08.
                        outBuffer[21] = (Convert.ToByte(((bottomTrack.Amplitude_B4 < bottomTrack.AmplitudeMin ? 1 : 0) << 7) |
                                                        ((bottomTrack.Amplitude_B3 < bottomTrack.AmplitudeMin ? 1 : 0) << 5) |
                                                        ((bottomTrack.Amplitude_B2 < bottomTrack.AmplitudeMin ? 1 : 0) << 3) |
                                                        ((bottomTrack.Amplitude_B1 < bottomTrack.AmplitudeMin ? 1 : 0) << 1) |
                                                        ((bottomTrack.Correlation_B4 < bottomTrack.CorrelationMin ? 1 : 0) << 6) |
                                                        ((bottomTrack.Correlation_B3 < bottomTrack.CorrelationMin ? 1 : 0) << 4) |
                                                        ((bottomTrack.Correlation_B2 < bottomTrack.CorrelationMin ? 1 : 0) << 2) |
                                                        ((bottomTrack.Correlation_B1 < bottomTrack.CorrelationMin ? 1 : 0))));

                        CopySignedValueToBuffer(bottomTrack.RefLayerVel_B1, ref outBuffer, 22, 2);
                        CopySignedValueToBuffer(bottomTrack.RefLayerVel_B2, ref outBuffer, 24, 2);
                        CopySignedValueToBuffer(bottomTrack.RefLayerVel_B3, ref outBuffer, 26, 2);
                        CopySignedValueToBuffer(bottomTrack.RefLayerVel_B4, ref outBuffer, 28, 2);
                        CopyUnsignedValueToBuffer(bottomTrack.RefWaterLayerNear, ref outBuffer, 30, 2);
                        CopyUnsignedValueToBuffer(bottomTrack.RefWaterLayerFar, ref outBuffer, 32, 2);
                        // The degraded flag is 1 when any of the four reference-layer velocities
                        // equals Int16.MinValue.
                        byte QualityDegraded = ((bottomTrack.RefLayerVel_B1 != Int16.MinValue) && (bottomTrack.RefLayerVel_B2 != Int16.MinValue) && (bottomTrack.RefLayerVel_B3 != Int16.MinValue) && (bottomTrack.RefLayerVel_B4 != Int16.MinValue))?(byte)0x00:(byte)0x01;
                        // Bits 0-3 carry the per-beam correlation flags and bit 4 carries the
                        // degraded flag; a low beam 4 plus a degraded layer gives 0x18.
                        outBuffer[34] = (Convert.ToByte(((bottomTrack.Correlation_B4 < bottomTrack.CorrelationMin ? 1 : 0) << 3) |
                                                        ((bottomTrack.Correlation_B3 < bottomTrack.CorrelationMin ? 1 : 0) << 2) |
                                                        ((bottomTrack.Correlation_B2 < bottomTrack.CorrelationMin ? 1 : 0) << 1) |
                                                        ((bottomTrack.Correlation_B1 < bottomTrack.CorrelationMin ? 1 : 0)) |
                                                        (QualityDegraded << 4)));
                        break;
                }
            }

            // Bytes 0-44 are summed in 16 bits, so the sum wraps modulo 65536, and it is stored in
            // bytes 45-46.
            ushort checksum = 0;

            for (int i = 0; i < PD4_LENGTH; i++)
                    checksum += outBuffer[i];

            CopyUnsignedValueToBuffer(checksum, ref outBuffer, PD4_LENGTH, 2);

            return outBuffer;
        }

        /// <summary>
        /// Writes the first size bytes of the eight-byte BitConverter form, which are the low-order
        /// bytes on a little-endian host, so larger values are truncated: 0x12345 with size 2
        /// writes 0x45 0x23. Size 0 still writes one byte, and a size above 8 throws.
        /// </summary>
        private static void CopyUnsignedValueToBuffer(UInt64 value, ref byte[] OutBuffer, int index, int size)
        {
            byte[] bytes = BitConverter.GetBytes(value);

            int i = 0;
            do
            {
                OutBuffer[index] = bytes[i];
                index++;
                i++;
            } while (i < size);
        }

        /// <summary>
        /// Negative values keep their two's-complement low bytes, so -2 with size 2 writes 0xFE
        /// 0xFF.
        /// </summary>
        private static void CopySignedValueToBuffer(Int64 value, ref byte[] OutBuffer, int index, int size)
        {
            byte[] bytes = BitConverter.GetBytes(value);

            int i = 0;
            do
            {
                OutBuffer[index] = bytes[i];
                index++;
                i++;
            } while (i < size);


        }

        /// <summary>
        /// The array is pinned so the garbage collector cannot move it while Marshal.PtrToStructure
        /// copies the explicit-layout fields out of it.
        /// </summary>
        private static T ByteArrayToStructure<T>(byte[] bytes) where T : struct
        {
            if (bytes == null || bytes.Length < Marshal.SizeOf(typeof(T)))
            {
                throw new ArgumentException("Buffer is too short for " + typeof(T).Name, nameof(bytes));
            }
            var handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            var structure = (T)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(T));
            handle.Free();
            return structure;
        }

        /// <summary>
        /// Output is bytes 0-17 unchanged, ten bytes per nine-byte group, then two trailing bytes;
        /// two groups need at least 38 input bytes and give 40 output bytes.
        /// </summary>
        public static byte[] ParseASONDV(byte[] inBuffer)
        {
            List<byte> outBuffer = new List<byte>();

            byte[] temp=new byte[14];


            Array.Copy(inBuffer, 0, temp, 0, 14);

            outBuffer.AddRange(temp);
            outBuffer.Add(inBuffer[14]);
            outBuffer.Add(inBuffer[15]);
            outBuffer.Add(inBuffer[16]);
            outBuffer.Add(inBuffer[17]);

            // The group count is the high nibble of byte 15, so it ranges from 0 to 15.
            byte numAnc = Convert.ToByte((inBuffer[15] & 0xf0) >> 4);

            for (int i = 0; i < numAnc; i++)
            {
                outBuffer.Add(inBuffer[18+(i*9)]);
                outBuffer.Add(inBuffer[19 + (i * 9)]);
                // The low nibble is sign-extended as a 4-bit value and the high nibble follows as
                // its own byte, so 0x3A yields 0xFA and then 0x03.
                if ((inBuffer[20 + (i * 9)] & 0x08) == 0x08)
                {
                    outBuffer.Add(Convert.ToByte((inBuffer[20 + (i * 9)] & 0x0F) | 0xF0));
                }
                else
                {
                    outBuffer.Add(Convert.ToByte(inBuffer[20 + (i * 9)] & 0x0F));
                }
                outBuffer.Add(Convert.ToByte((inBuffer[20 + (i * 9)] & 0xF0) >> 4));
                outBuffer.Add(inBuffer[21 + (i * 9)]);
                outBuffer.Add(inBuffer[22 + (i * 9)]);
                outBuffer.Add(inBuffer[23 + (i * 9)]);
                outBuffer.Add(inBuffer[24 + (i * 9)]);

                outBuffer.Add(inBuffer[25 + (i * 9)]);
                outBuffer.Add(inBuffer[26 + (i * 9)]);

            }
            // The two bytes after the last group are appended unchanged.
            outBuffer.Add(inBuffer[18 + (numAnc*9)]);
            outBuffer.Add(inBuffer[19 + (numAnc * 9)]);

            return outBuffer.ToArray();
        }
    }
}
