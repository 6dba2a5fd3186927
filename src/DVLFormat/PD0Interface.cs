using System;
using System.Runtime.InteropServices;
using CustomExtension1;

namespace DVLFormat
{
    /// <summary>
    /// Parsed field by field, since the length of the offset table depends on NDataTypes.
    /// </summary>
    public class HeaderType
    {
        public byte ID;
        public byte DataSource;
        public UInt16 ChecksumOffset;
        public byte Spare;
        public byte NDataTypes;
        public UInt16[] Offset;

        /// <summary>
        /// inBuffer must hold at least 6 + 2 × NDataTypes bytes, e.g. 12 for three sections, or an
        /// index throws. ConvertPD0ToPD4 uses the offsets as absolute positions in this same
        /// buffer.
        /// </summary>
        public HeaderType(byte [] inBuffer)
        {
            ID = inBuffer[0];
            DataSource = inBuffer[1];
            // A 2-byte unsigned read is at most 65535, so Convert.ToUInt16 cannot overflow here or
            // below.
            ChecksumOffset = Convert.ToUInt16(BitConverterExtension.ToExtUInt64(inBuffer, inBuffer, 2, 2));
            Spare = inBuffer[4];
            NDataTypes = inBuffer[5];
            // Zero sections give an empty table, and the PD4 record then holds only its defaults.
            Offset = new UInt16[NDataTypes];
            for (int i=0;i<NDataTypes;i++)
            {
                // Entry i sits at 6 + 2i, so entry 2 is bytes 10-11.
                Offset[i] = Convert.ToUInt16(BitConverterExtension.ToExtUInt64(inBuffer, inBuffer, 2, (UInt32)(6+(i*2))));
            }
        }
    }

    /// <summary>
    /// The explicit offsets mirror a fixed leader section from its ID onward, and the fields cover
    /// bytes 0 to 35. ByteArrayToStructure rejects a shorter section. Multi-byte fields are read in
    /// host byte order.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct FixLeaderType
    {
        /* Byte Offset  Type               Description*/
        /*      0       2 bytes,UInt16,     Leader ID*/
        [FieldOffset(0)] public UInt16 ID;
        /*      2       2 bytes,unsigned,   CPU Firmware Version # */
        [FieldOffset(2)] public VersionType CPUFirmware;
        /*      4       2 bytes,unsigned,   Configuration*/
        [FieldOffset(4)] public UInt16 Configuration;
        /*      6       1 byte,char,        DummyDataFlag*/
        [FieldOffset(6)] public byte DummyDataFlag;
        /*      7       1 byte,unsigned     lag*/
        [FieldOffset(7)] public byte Lag;
        /*      8       1 byte,unsigned     # beams */
        [FieldOffset(8)] public byte NBeams;
        /*      9       1 byte,unsigned     # bins*/
        [FieldOffset(9)] public byte NBins;
        /*      10      2 bytes,unsigned,   Pings per Ensemble */
        [FieldOffset(10)] public UInt16 PingsPerEnsemble;
        /*      12      2 bytes,unsigned,   Depth Cell Length (cm) */
        [FieldOffset(12)] public UInt16 BinLength;
        /*      14      2 bytes,unsigned,   Blank after Transmit (cm) */
        [FieldOffset(14)] public UInt16 BlankAfterTransmit;
        /*      16      1 byte,unsigned,    Profiling Mode */
        [FieldOffset(16)] public byte ProfilingMode;
        /*      17      1 byte,unsigned,    low correlation threshold */
        [FieldOffset(17)] public byte PctCorrelationLow;
        /*      18      1 byte, unsigned    code repitition */
        [FieldOffset(18)] public byte NCodeRepetitions;
        /*      19      1 byte,             % good min*/
        [FieldOffset(19)] public byte PctGoodMin;
        /*      20      2 bytes,            error velocity max*/
        [FieldOffset(20)] public UInt16 ErrVelocityMax;
        /*      22      3 bytes,unsigned,   time in ensemble */
        [FieldOffset(22)] public TimeType TimeBetweenPings;
        /*      25      1 byte,             coord xform'ed s/w,s/ss instruments */
        [FieldOffset(25)] public byte CoordSystemParms;
        /*      26      2 bytes, signed     heading aligment */
        [FieldOffset(26)] public Int16 HeadingAlignment;
        /*      28      2 bytes,signed      heading bias */
        [FieldOffset(28)] public Int16 HeadingBias;
        /*      30      1 byte,             sensor source */
        [FieldOffset(30)] public byte SensorSource;
        /*      31      1 bytes,            sensors in use */
        [FieldOffset(31)] public byte AvailableSensors;
        /*      32      2 bytes, unsigned,  distance to first bin */
        [FieldOffset(32)] public UInt16 DistanceToBin1Middle;
        /*      34      2 bytes, unsigned   transmit length */
        [FieldOffset(34)] public UInt16 TransmitLength;
    }

    /// <summary>
    /// Mirrors a variable leader section whose fields cover bytes 0 to 41. Spare1 fills byte 11, so
    /// BITResult starts at 12 after the 7-byte clock. ConvertPD0ToPD4 copies only the clock's hour
    /// to hundredths, BITResult, SpeedOfSound and Temperature.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct VarLeaderType
    {
        /* Byte Offset  Type               Description*/
        /*      0       2 bytes,UInt16,     Leader ID*/
        [FieldOffset(0)] public UInt16 ID;
        /*      2       2 bytes,unsigned,   Ensemble Number */
        [FieldOffset(2)] public UInt16 EnsembleNumber;
        /*      4       7 bytes,            Real Time Clock */
        [FieldOffset(4)] public DateTimeType RecordingTime;
        /*      11      1 byte,             Extra Padding*/
        [FieldOffset(11)] public byte Spare1;
        /*      12      2 bytes,unsigned,   BIT Result */
        [FieldOffset(12)] public UInt16 BITResult;
        /*      14      2 bytes,unsigned,   Speed of Sound (m/s)*/
        [FieldOffset(14)] public UInt16 SpeedOfSound;
        /*      16      2 bytes,unsigned,   Depth of transducer (0.1 m)*/
        [FieldOffset(16)] public UInt16 Depth;
        /*      18      2 bytes,unsigned,   heading */
        [FieldOffset(18)] public UInt16 Heading;
        /*      20      2 bytes,signed      Pitch (0.01 Deg)*/
        [FieldOffset(20)] public Int16 Pitch;
        /*      22      2 bytes,signed      Roll (0.01 Deg)*/
        [FieldOffset(22)] public Int16 Roll;
        /*      24      2 bytes,unsigned    Salinity (0.001 ppt) */
        [FieldOffset(24)] public UInt16 Salinity;
        /*      26      2 bytes,signed      Temperature (0.01 Deg) */
        [FieldOffset(26)] public Int16 Temperature;
        /*      28      3, bytes,unsigned,  MPT minute, sec, 0.01s */
        [FieldOffset(28)] public TimeType MaxTimeBetweenPings;
        /*      31      1 byte,             heading std dev (0..255 deg) */
        [FieldOffset(31)] public byte HeadingStddev;
        /*      32      1 byte,             pitch std dev (0..255 deg) */
        [FieldOffset(32)] public byte PitchStddev;
        /*      33      1 byte,             roll std dev (0..255 deg) */
        [FieldOffset(33)] public byte RollStddev;
        /*      34      1 byte,unsigned     Vmeas1 */
        [FieldOffset(34)] public byte VMeas1;
        /*      35      1 byte,unsigned     Vmeas2 */
        [FieldOffset(35)] public byte VMeas2;
        /*      36      1 byte,unsigned     Vmeas3 */
        [FieldOffset(36)] public byte VMeas3;
        /*      37      1 byte,unsigned     Vmeas4 */
        [FieldOffset(37)] public byte VMeas4;
        /*      38      1 byte,unsigned     Vmeas5 */
        [FieldOffset(38)] public byte VMeas5;
        /*      39      1 byte,unsigned     Vmeas6 */
        [FieldOffset(39)] public byte VMeas6;
        /*      40      1 byte,unsigned     Vmeas7 */
        [FieldOffset(40)] public byte VMeas7;
        /*      41      1 byte,unsigned     Vmeas8 */
        [FieldOffset(41)] public byte VMeas8;
    }

    /// <summary>
    /// Mirrors a bottom track section whose fields cover bytes 0 to 80; ByteArrayToStructure
    /// rejects a shorter section.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct BottomTrackType
    {
        /* Byte Offset  Type   Description*/
        /*      0       2 bytes,UInt16,     Leader ID */
        [FieldOffset(0)] public UInt16 ID;
        /*      2       2 bytes,UInt16,     pings per ensemble */
        [FieldOffset(2)] public UInt16 PingsPerEnsemble;
        /*      4       2 bytes,UInt16,     Delay before reaquire */
        [FieldOffset(4)] public UInt16 EnsembleDelay;
        /*      6       1 byte,unsigned,    corr mag min */
        [FieldOffset(6)] public byte CorrelationMin;
        /*      7       1 byte,unsigned,    eval amp min */
        [FieldOffset(7)] public byte AmplitudeMin;
        /*      8       1 byte,unsigned,    percent good min */
        [FieldOffset(8)] public byte PctGoodMin;
        /*      9       1 byte, unsigned    bottom track mode */
        [FieldOffset(9)] public byte BTMode;
        /*      10      2 bytes,long,       error velocity maximum */
        [FieldOffset(10)] public UInt16 ErrVelocityMax;
        /*      12      2 bytes,UInt16,     number of search pings */
        [FieldOffset(12)] public UInt16 NSearchPings;
        /*      14      2 bytes,UInt16,     Number of Track Pings */
        [FieldOffset(14)] public UInt16 NTrackPings;
        /*      16      2 bytes,UInt16      Range X */
        [FieldOffset(16)] public UInt16 RangeX;
        /*      18      2 bytes,UInt16,     Range Y*/
        [FieldOffset(18)] public UInt16 RangeY;
        /*      20      2 bytes,UInt16,     Range Z*/
        [FieldOffset(20)] public UInt16 RangeZ;
        /*      22      2 bytes,UInt16,     Range E*/
        [FieldOffset(22)] public UInt16 RangeE;
        /*      24      2 bytes,Signed      Velocity X */
        [FieldOffset(24)] public Int16 VelocityX;
        /*      26      2 bytes,Signed      Velocity Y */
        [FieldOffset(26)] public Int16 VelocityY;
        /*      28      2 bytes,Signed      Velocity Z */
        [FieldOffset(28)] public Int16 VelocityZ;
        /*      30      2 bytes,Signed      Velocity E */
        [FieldOffset(30)] public Int16 VelocityE;
        /*      32      4 bytes,unsigned,   correlation magnitude */
        [FieldOffset(32)] public byte Correlation_B1;
        /// <summary>
        /// Each correlation byte, B1 included, is compared with CorrelationMin to set flags in PD4
        /// bytes 21 and 34.
        /// </summary>
        [FieldOffset(33)] public byte Correlation_B2;
        [FieldOffset(34)] public byte Correlation_B3;
        [FieldOffset(35)] public byte Correlation_B4;
        /*      36      4 bytes,unsigned,   evaluation amplitude */
        [FieldOffset(36)] public byte Amplitude_B1;
        /// <summary>
        /// Each amplitude byte, B1 included, is compared with AmplitudeMin to set flags in PD4 byte
        /// 21.
        /// </summary>
        [FieldOffset(37)] public byte Amplitude_B2;
        [FieldOffset(38)] public byte Amplitude_B3;
        [FieldOffset(39)] public byte Amplitude_B4;
        /*      40      4 bytes,unsigned,   percent good*/
        [FieldOffset(40)] public byte PctGood_B1;
        [FieldOffset(41)] public byte PctGood_B2;
        [FieldOffset(42)] public byte PctGood_B3;
        [FieldOffset(43)] public byte PctGood_B4;
        /*      44      2 bytes,unsigned,   Reference Layer Min for water mass mode */
        [FieldOffset(44)] public UInt16 RefWaterLayerMin;
        /*      46      2 bytes,unsigned,   Reference Layer Near for water mass mode */
        [FieldOffset(46)] public UInt16 RefWaterLayerNear;
        /*      48      2 bytes,unsigned,   Reference Layer Far for water mass mode */
        [FieldOffset(48)] public UInt16 RefWaterLayerFar;
        /*      50      2 bytes,unsigned,   Reference Layer Velocity for water mass mode */
        [FieldOffset(50)] public Int16 RefLayerVel_B1;
        /// <summary>
        /// The reference layer velocities, B1 included, are signed; Int16.MinValue in any of them
        /// sets the PD4 quality-degraded bit.
        /// </summary>
        [FieldOffset(52)] public Int16 RefLayerVel_B2;
        [FieldOffset(54)] public Int16 RefLayerVel_B3;
        [FieldOffset(56)] public Int16 RefLayerVel_B4;
        /*      58      4 bytes,unsigned,   Reference Layer Corr for water mass mode */
        [FieldOffset(58)] public byte RefCorrelation_B1;
        [FieldOffset(59)] public byte RefCorrelation_B2;
        [FieldOffset(60)] public byte RefCorrelation_B3;
        [FieldOffset(61)] public byte RefCorrelation_B4;
        /*      62      4 bytes,unsigned,   Reference Layer Intensity for water mass mode */
        [FieldOffset(62)] public byte RefIntensity_B1;
        [FieldOffset(63)] public byte RefIntensity_B2;
        [FieldOffset(64)] public byte RefIntensity_B3;
        [FieldOffset(65)] public byte RefIntensity_B4;
        /*      66      4 bytes,unsigned,   Reference Layer Percent Good for water mass mode */
        [FieldOffset(66)] public byte RefPctGood_B1;
        [FieldOffset(67)] public byte RefPctGood_B2;
        [FieldOffset(68)] public byte RefPctGood_B3;
        [FieldOffset(69)] public byte RefPctGood_B4;
        /*      70      2 bytes, unsigned   max tracking depth */
        [FieldOffset(70)] public UInt16 MaxTrackingDepth;
        /*      72      4 bytes,unsigned,   Reference Layer Amp for water mass mode */
        [FieldOffset(72)] public byte RefAmplitude_B1;
        [FieldOffset(73)] public byte RefAmplitude_B2;
        [FieldOffset(74)] public byte RefAmplitude_B3;
        [FieldOffset(75)] public byte RefAmplitude_B4;
        /*      76      1 byte, unsigned    gain */
        [FieldOffset(76)] public byte Gain;
        /*      77      4 bytes, unsigned   MSB of range */
        [FieldOffset(77)] public byte RangeMSB_B1;
        /// <summary>
        /// Each RangeMSB byte, B1 included, pairs with the range field of the same index; any
        /// nonzero value makes that range 0 in the PD4 record.
        /// </summary>
        [FieldOffset(78)] public byte RangeMSB_B2;
        [FieldOffset(79)] public byte RangeMSB_B3;
        [FieldOffset(80)] public byte RangeMSB_B4;
    }

    /// <summary>
    /// Occupies fixed leader bytes 2-3.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct VersionType
    {
        [FieldOffset(0)] public byte Version;
        [FieldOffset(1)] public byte Revision;
    }

    /// <summary>
    /// Three bytes, used at fixed leader bytes 22-24 and at variable leader bytes 28-30.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct TimeType
    {
        [FieldOffset(0)] public byte Minute;
        [FieldOffset(1)] public byte Second;
        [FieldOffset(2)] public byte Sec100;
    }

    /// <summary>
    /// Seven bytes at variable leader bytes 4-10; only Hour through Sec100 reach the PD4 record.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct DateTimeType
    {
        [FieldOffset(0)]
        public byte Year;
        [FieldOffset(1)]
        public byte Month;
        [FieldOffset(2)]
        public byte Day;
        [FieldOffset(3)]
        public byte Hour;
        [FieldOffset(4)]
        public byte Minute;
        [FieldOffset(5)]
        public byte Second;
        [FieldOffset(6)]
        public byte Sec100;
    }
}
