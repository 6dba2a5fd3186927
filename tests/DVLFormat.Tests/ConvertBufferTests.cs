/*
 * Builds PD0 ensembles byte by byte and checks the PD4 record that ConvertBuffer.ConvertPD0ToPD4
 * derives from them, along with how ParseASONDV splits ancillary records. Ensemble lays out the
 * header and offsets for whatever data types it is given. The leader and bottom track helpers
 * return fixed field values, which the tests drop or alter to reach each case.
 */
using System;
using System.Collections.Generic;
using Xunit;

namespace DVLFormat.Tests
{
    public class ConvertBufferTests
    {
        /// <summary>
        /// Writes the low 16 bits little-endian, so -150 lands as 0x6A 0xFF.
        /// </summary>
        private static void Put(byte[] buffer, int index, int value)
        {
            buffer[index] = (byte)value;
            buffer[index + 1] = (byte)(value >> 8);
        }

        /* PD0 ensemble: header (ID, data source, checksum offset, spare, data type count, offsets), the data types, the checksum */
        private static byte[] Ensemble(params byte[][] dataTypes)
        {
            List<byte> buffer = new List<byte> { 0x7F, 0x7F, 0, 0, 0, (byte)dataTypes.Length };
            // Data starts after the 6 header bytes and two offset bytes per type, so the first
            // test's four types get offsets 14, 50, 92 and 96.
            int offset = 6 + 2 * dataTypes.Length;
            foreach (byte[] dataType in dataTypes)
            {
                buffer.Add((byte)offset);
                buffer.Add((byte)(offset >> 8));
                offset += dataType.Length;
            }
            foreach (byte[] dataType in dataTypes)
            {
                buffer.AddRange(dataType);
            }
            byte[] result = new byte[buffer.Count + 2];
            buffer.CopyTo(result);
            // Bytes 2-3 hold the length without the two zero checksum bytes, which is 177 for the
            // first test.
            Put(result, 2, buffer.Count);
            return result;
        }

        private static byte[] FixedLeader()
        {
            byte[] b = new byte[36];
            Put(b, 4, 0x4A5D);          /* configuration: frequency bits 101 */
            b[25] = 0x1F;               /* coordinate transform bits */
            return b;
        }

        private static byte[] VariableLeader()
        {
            byte[] b = new byte[42];
            // 0x0080 is the variable leader ID; its time bytes, 0x0102, 1500 and -150 reappear
            // near the end of the PD4 record.
            Put(b, 0, 0x0080);
            b[7] = 12; b[8] = 34; b[9] = 56; b[10] = 78;
            Put(b, 12, 0x0102);
            Put(b, 14, 1500);
            Put(b, 26, -150);
            return b;
        }

        private static byte[] BottomTrack()
        {
            byte[] b = new byte[81];
            // 0x0600 is the bottom track ID; every beam's correlation of 100 and amplitude of 80
            // clear the minimums below.
            Put(b, 0, 0x0600);
            b[6] = 64;                  /* correlation min */
            b[7] = 30;                  /* amplitude min */
            for (int beam = 0; beam < 4; beam++)
            {
                Put(b, 16 + 2 * beam, 1000 + beam);
                b[32 + beam] = 100;
                b[36 + beam] = 80;
                Put(b, 50 + 2 * beam, 10 * (beam + 1));
            }
            Put(b, 52, -20);            /* negative reference velocity is valid */
            // Velocities 100, -200, 300 and -4 become PD4 bytes 5-12, and the layer bounds 320 and
            // 800 become bytes 30-33.
            Put(b, 24, 100); Put(b, 26, -200); Put(b, 28, 300); Put(b, 30, -4);
            Put(b, 46, 320); Put(b, 48, 800);
            return b;
        }

        [Fact]
        public void ConvertPD0ToPD4_BuildsTheRecordAndChecksum()
        {
            byte[] velocity = { 0x00, 0x01, 1, 2 };
            byte[] pd4 = ConvertBuffer.ConvertPD0ToPD4(Ensemble(FixedLeader(), VariableLeader(), velocity, BottomTrack()));

            // 0x2D is the 47-byte record less its checksum; after the velocities and ranges
            // 1000-1003 come a zero status byte, the reference velocities with beam 2 at -20, the
            // layer bounds and a second zero status byte.
            byte[] expected = {
                0x7F, 0x7F, 0x2D, 0x00, 0xF5,
                0x64, 0x00, 0x38, 0xFF, 0x2C, 0x01, 0xFC, 0xFF,
                0xE8, 0x03, 0xE9, 0x03, 0xEA, 0x03, 0xEB, 0x03,
                0x00,
                0x0A, 0x00, 0xEC, 0xFF, 0x1E, 0x00, 0x28, 0x00,
                0x40, 0x01, 0x20, 0x03,
                0x00,
                0x0C, 0x22, 0x38, 0x4E,
                0x02, 0x01,
                0xDC, 0x05,
                0x6A, 0xFF,
                0x35, 0x0F };
            Assert.Equal(expected, pd4);
        }

        [Fact]
        public void ConvertPD0ToPD4_NullOrNoBottomTrackKeepsDefaults()
        {
            Assert.Null(ConvertBuffer.ConvertPD0ToPD4(null));

            byte[] pd4 = ConvertBuffer.ConvertPD0ToPD4(Ensemble(FixedLeader(), VariableLeader()));

            // Without bottom track, velocities are expected to stay 0x8000, ranges zero, and
            // status bytes 21 and 34 at 0xFF and 0x1F.
            Assert.Equal(new byte[] { 0x00, 0x80, 0x00, 0x80, 0x00, 0x80, 0x00, 0x80 }, pd4[5..13]);
            Assert.Equal(new byte[8], pd4[13..21]);
            Assert.Equal(0xFF, pd4[21]);
            Assert.Equal(0x1F, pd4[34]);
        }

        [Fact]
        public void ConvertPD0ToPD4_FlagsLowCorrelationLowAmplitudeAndRangeOverflow()
        {
            byte[] bottomTrack = BottomTrack();
            bottomTrack[32] = 10;           /* beam 1 correlation below min */
            bottomTrack[39] = 5;            /* beam 4 amplitude below min */
            Put(bottomTrack, 54, 0x8000);   /* beam 3 reference velocity bad */
            bottomTrack[78] = 1;            /* beam 2 range MSB */

            byte[] pd4 = ConvertBuffer.ConvertPD0ToPD4(Ensemble(FixedLeader(), bottomTrack));

            // The four faults set above give status bytes 0x81 and 0x11; beam 1 keeps its range of
            // 1000 despite low correlation, while beam 2's range drops to zero.
            Assert.Equal(0x81, pd4[21]);
            Assert.Equal(0x11, pd4[34]);
            Assert.Equal(new byte[] { 0xE8, 0x03, 0x00, 0x00 }, pd4[13..17]);
        }

        [Fact]
        public void ConvertPD0ToPD4_ShortLeaderThrows()
        {
            Assert.Throws<ArgumentException>(() =>
                ConvertBuffer.ConvertPD0ToPD4(Ensemble(new byte[20], VariableLeader())));    /* 20-byte fixed leader (ID 0) */
        }

        [Fact]
        public void ParseASONDV_SplitsByteTwoOfEachRecord()
        {
            byte[] message = new byte[18 + 2 * 9 + 2];
            for (int i = 0; i < 18; i++)
            {
                message[i] = (byte)i;
            }
            message[15] = 0x2F;             /* two ancillary records */
            byte[] records = { 0x40, 0x41, 0x9A, 0x43, 0x44, 0x45, 0x46, 0x47, 0x48,
                               0x50, 0x51, 0x35, 0x53, 0x54, 0x55, 0x56, 0x57, 0x58, 0xEE, 0xFF };
            records.CopyTo(message, 18);

            byte[] result = ConvertBuffer.ParseASONDV(message);

            Assert.Equal(message[..18], result[..18]);
            // Each record's third byte splits into its low nibble, sign-extended, and its high
            // nibble, unsigned: 0x9A gives 0xFA, 0x09 and 0x35 gives 0x05, 0x03, so each record
            // grows by one byte and 0xEE 0xFF follow unchanged.
            Assert.Equal(new byte[] { 0x40, 0x41, 0xFA, 0x09, 0x43, 0x44, 0x45, 0x46, 0x47, 0x48,
                                      0x50, 0x51, 0x05, 0x03, 0x53, 0x54, 0x55, 0x56, 0x57, 0x58, 0xEE, 0xFF }, result[18..]);
        }

        [Fact]
        public void ParseASONDV_NoRecordsCopiesTheMessage()
        {
            byte[] message = new byte[20];
            message[15] = 0x0F;
            message[18] = 0xAB;
            message[19] = 0xCD;

            // With byte 15 at 0x0F nothing is split, so the message is expected back whole.
            Assert.Equal(message, ConvertBuffer.ParseASONDV(message));
        }
    }
}
