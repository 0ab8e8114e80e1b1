/*
 * Checks the rules the device jobs rest on without a device: the CRC, the text form of gas values,
 * the seconds count used for dates, and the block classes that change values while converting to
 * and from the wire. Wire writes a block to memory and hands a reader over the same bytes, so
 * ToStream and FromStream meet as they would over the line.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using DS400;
using VallaTix;
using Xunit;

namespace DS400.Tests
{
    /// <summary>
    /// The rules that the device jobs rest on; a block with a wire form goes through it.
    /// </summary>
    public class RuleTests
    {
        /// <summary>
        /// Writes a block and hands a reader over those bytes, as the device's answer would.
        /// </summary>
        static BinaryReader Wire(Action<BinaryWriter> write)
        {
            MemoryStream ms = new MemoryStream();
            write(new BinaryWriter(ms));
            // Rewound to the start, so FromStream reads the bytes just written.
            ms.Position = 0;
            return new BinaryReader(ms);
        }

        [Fact]
        public void CheckSumOfModbusFrame()
        {
            byte[] frame = { 0x01, 0x03, 0x00, 0x00, 0x00, 0x01, 0x84, 0x0A };
            // The CRC over the first six bytes is 0x0A84; the frame carries it low byte first, as
            // 0x84 then 0x0A.
            Assert.Equal(0x0A84, CheckSum.CRC16MB(frame, 6));

            ushort crc = 0xffff;
            foreach (byte b in frame)
                crc = CheckSum.SumCRC16(b, crc);
            // Running the CRC on over its own two bytes ends at 0, which is how a received frame
            // can be checked in one pass.
            Assert.Equal(0, crc);
        }

        [Fact]
        public void ValPotTextToMantissaAndBack()
        {
            // Invariant culture makes "." the decimal separator, so the parsed values and the
            // texts built back match.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            string[] text = { "12.5", "1234567", "0.125", "-3.5", "9.99999", "0.00001" };
            int[] intVal = { 125, 12345, 125, -35, 10, 1 };
            int[] dzp = { 1, -2, 3, 1, 0, 5 };
            // dzp is the number of decimal places and pot its negative. "1234567" keeps the
            // mantissa 12345 with dzp -2 and comes back as "1234500"; "9.99999" comes back as
            // "10"; "0.00001" comes back in exponent form.
            string[] back = { "12.5", "1234500", "0.125", "-3.5", "10", "1E-05" };
            for (int i = 0; i < text.Length; i++)
            {
                ValPot.StrOrg = text[i];
                Assert.False(ValPot.Error);
                Assert.Equal(intVal[i], ValPot.IntVal);
                Assert.Equal(dzp[i], ValPot.dzp);
                Assert.Equal(-dzp[i], ValPot.pot);
                Assert.Equal(back[i], ValPot.StrOrg);
            }

            // An error leaves IntVal at 0.
            ValPot.StrOrg = "40000";
            Assert.True(ValPot.Error);
            Assert.Equal(0, ValPot.IntVal);
        }

        [Fact]
        public void Sek1980BothWays()
        {
            DateTime t = new DateTime(2024, 3, 15, 10, 20, 30);
            uint sek = Sek1980.ToSek(t);
            // 1394965230 / 86400 = 16145 whole days plus 37230 seconds, which is 10:20:30.
            Assert.Equal(1394965230u, sek);
            Assert.Equal(t, Sek1980.ToDateTime(sek));
            // DateOnly keeps only the whole days of that count: 16145.
            Assert.Equal(16145, Sek1980.DateOnly(t));
            Assert.Equal(t.Date, Sek1980.DateToDateTime(Sek1980.DateOnly(sek)));
        }

        [Fact]
        public void ServiceStateFollowsDateAndDaysToStop()
        {
            ServiceConfig a = new ServiceConfig();
            a.DaysToStop = 200;
            // DaysToStop is capped at 60: a set of 200 reads back as 60.
            Assert.Equal(60, a.DaysToStop);

            // State 0 before the next service date; 1 one day after it with 60 days to stop; 2
            // after 60 days with 60 days to stop; 0 after 60 days when DaysToStop is 0.
            int[] expected = { 0, 1, 2, 0 };
            int[] daysAgo = { -1, 1, 60, 60 };
            for (int i = 0; i < daysAgo.Length; i++)
            {
                a.DaysToStop = (byte)(i == 3 ? 0 : 60);
                a.NextServiceDateWin = DateTime.Today.AddDays(-daysAgo[i]);
                ServiceConfig b = new ServiceConfig();
                // Each case goes through the wire form, so the state is worked out from the bytes
                // read back.
                b.FromStream(Wire(a.ToStream));
                Assert.Equal(expected[i], b.ServiceState);
            }
        }

        [Fact]
        public void FlushGasTimeIsOneOfNoneT50T90()
        {
            DSFlushConfig a = new DSFlushConfig();
            DSFlushConfig b = new DSFlushConfig();

            a.T90 = true;
            b.FromStream(Wire(a.ToStream));
            Assert.True(b.T90);
            Assert.False(b.T50);
            Assert.False(b.TNix);

            // Setting T50 clears T90: the three choices are exclusive.
            a.T50 = true;
            b.FromStream(Wire(a.ToStream));
            Assert.True(b.T50);
            Assert.False(b.T90);

            // Clearing T50 leaves neither, which reads back as TNix.
            a.T50 = false;
            b.FromStream(Wire(a.ToStream));
            Assert.True(b.TNix);

            // A sixth byte of 70 is read as TNix, with T50 and T90 both false.
            b.FromStream(Wire(w => w.Write(new byte[] { 1, 2, 3, 4, 5, 70 })));
            Assert.True(b.TNix);
            Assert.False(b.T50 || b.T90);
        }

        [Fact]
        public void EmptyGasSlotAndEmptyBottle()
        {
            DSGasBottle a = new DSGasBottle();
            a.GasIdStr = "Mix 4";
            a.BottleHoseLength = 5;
            a.GasCount = 2;
            for (int i = 0; i < 2; i++)
            {
                a[i].GasListIDX = i + 1;
                a[i].GasUnit = 1;
                a[i].GasValue = 50;
                a[i].GasPot = -1;
                a[i].GasBump = true;
            }

            // Type 0 in slot 0 and unit 0 in slot 1 each make that slot empty: every field reads
            // back 0, while GasCount stays 2.
            a[0].GasTyp = 0;
            a[1].GasUnit = 0;
            DSGasBottle b = new DSGasBottle();
            b.FromStream(Wire(a.ToStream));
            Assert.Equal(2, b.GasCount);
            Assert.Equal("Mix 4\0\0\0\0\0", b.GasIdStr);
            for (int i = 0; i < 2; i++)
            {
                Assert.Equal(0, b[i].GasTyp);
                Assert.Equal(0, b[i].GasUnit);
                Assert.Equal(0, b[i].GasValue);
                Assert.Equal(0, b[i].GasPot);
                Assert.Equal(0, b[i].GasFlags);
            }

            a[2].GasListIDX = 3;
            a[2].GasUnit = 1;
            // With GasCount 0 the slot set up above is not kept, and the bottle reads back with
            // hose length 2 instead of 5 and the id "-default-" plus one NUL.
            a.GasCount = 0;
            b.FromStream(Wire(a.ToStream));
            Assert.Equal(0, b.GasCount);
            Assert.Equal(0, b[2].GasTyp);
            Assert.Equal(2, b.BottleHoseLength);
            Assert.Equal("-default-\0", b.GasIdStr);
        }

        [Fact]
        public void DebugSDFlagsWithAndWithoutCard()
        {
            DSDebugInfo d = new DSDebugInfo();
            foreach (bool card in new[] { true, false })
            {
                // Two bits are always set; 0x80 is added for the case with no card.
                byte flags = (byte)(0x40 | 0x10 | (card ? 0 : 0x80));
                d.FromStream(Wire(w =>
                {
                    // Layout of the debug block: 16 bytes, the SD flag byte, the sector count as a
                    // uint, and 8 more bytes.
                    w.Write(new byte[16]);
                    w.Write(flags);
                    w.Write(123456u);
                    w.Write(new byte[8]);
                }));
                Assert.Equal(card, d.SDDetect);
                Assert.Equal(card, d.SDWriteProtect);
                Assert.Equal(card, d.SDCRC7);
                Assert.Equal(card, d.SDFAT32);
                Assert.False(d.SDFAT16);
                Assert.False(d.SDFAT12);
                // With bit 0x80 set, every SD flag reads false and the sector count 0, whatever
                // the other bits and the written count.
                Assert.Equal(card ? 123456u : 0u, d.SDSectors);
            }
        }
    }
}
