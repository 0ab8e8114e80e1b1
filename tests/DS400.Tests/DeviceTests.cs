/*
 * Runs each device job through TS400Config over a real serial line to the device on $DS400_PORT
 * and checks the result. Most tests write a block, overwrite the local fields, read the block back
 * and compare, so each assertion proves the values came from the device. xUnit builds a new
 * instance for each test: the constructor subscribes and connects, and Dispose closes the port and
 * unsubscribes. Send collects the events of one command and requires exactly one. The port is
 * static in SerialCom, so the tests cannot run in parallel.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using DS400;
using VallaTix;
using Xunit;

// SerialCom's port is static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DS400.Tests
{
    /// <summary>
    /// Each device job through TS400Config, over the serial line to the stand-in device that
    /// stubs/with-device starts on $DS400_PORT.
    /// </summary>
    public class DeviceTests : IDisposable
    {
        /// <summary>
        /// One instance for all tests, as in the program: a new one would close the shared port.
        /// </summary>
        static readonly TS400Config Ts = new TS400Config();
        /// <summary>
        /// The PC's end of the line; the device registers this name as the adapter's port, which
        /// PortListPutsLastAndAdapterPortFirst relies on.
        /// </summary>
        static readonly string Port = Environment.GetEnvironmentVariable("DS400_PORT");
        /// <summary>
        /// Per instance, so each test sees only the events raised while it runs.
        /// </summary>
        readonly List<DvEvtArgs> events = new List<DvEvtArgs>();

        public DeviceTests()
        {
            // Ts is static and outlives the test instance, so Dispose must unsubscribe; otherwise
            // handlers from earlier tests would keep collecting events.
            Ts.ExchangeEvent += OnExchange;
            Ts.ConnectDevice(Port);
        }

        public void Dispose()
        {
            Ts.ClosePort();
            Ts.ExchangeEvent -= OnExchange;
        }

        void OnExchange(object sender, DvEvtArgs e)
        {
            events.Add(e);
        }

        /// <summary>
        /// Sends one command and checks that it was answered with its own subcommand.
        /// </summary>
        void Exchange(TS400Config.SubComandList sub)
        {
            DvEvtArgs e = Send(sub);
            // A normal answer comes from device address 1 with function 0x48 and repeats the
            // request's subcommand.
            Assert.Equal(new byte[] { 1, 0x48, (byte)sub }, new[] { e.ID, e.CM, e.SubCm });
        }

        DvEvtArgs Send(TS400Config.SubComandList sub)
        {
            // Cleared first, so Assert.Single proves this command raised exactly one event.
            events.Clear();
            Ts.DoTS400Command(sub);
            return Assert.Single(events);
        }

        [Fact]
        public void IdentityWrittenAndReadBack()
        {
            DSConfig c = Ts.DS_Config;
            c.ID = 7;
            c.Serialno_Str = "4711";
            c.Prd_Date_WIN = new DateTime(2025, 1, 2, 3, 4, 5);
            c.HVer = 'C';
            c.DSName = "Dock 7";
            Exchange(TS400Config.SubComandList.DSCnfWrite);

            // Every field is reset before the read, so the assertions below can only pass on
            // values sent back by the device.
            c.ID = 0;
            c.Serialno = 0;
            c.Prd_Date = 0;
            c.HVer = 'A';
            c.DSName = "";
            Exchange(TS400Config.SubComandList.DSCnfRead);
            Assert.Equal(7, c.ID);
            // The serial number is read back as eight digits with leading zeros.
            Assert.Equal("00004711", c.Serialno_Str);
            Assert.Equal(new DateTime(2025, 1, 2, 3, 4, 5), c.Prd_Date_WIN);
            Assert.Equal('C', c.HVer);
            // The name comes back padded with NULs to ten characters.
            Assert.Equal("Dock 7\0\0\0\0", c.DSName);
        }

        [Fact]
        public void GasBottleWrittenAndReadBack()
        {
            DSGasBottle b = Ts.DS_GasBottle;
            b.GasIdStr = "Mix 2";
            b.GasCount = 2;
            string[] values = { "2.5", "100" };
            int[] gases = { 1, 8 };
            for (int i = 0; i < 2; i++)
            {
                b[i].GasListIDX = gases[i];
                b[i].GasUnit = 1;
                // ValPot splits each text into a mantissa and a power of ten, which the slot
                // stores as GasValue and GasPot.
                ValPot.StrOrg = values[i];
                b[i].GasValue = (short)ValPot.IntVal;
                b[i].GasPot = (sbyte)ValPot.pot;
            }
            Exchange(TS400Config.SubComandList.DSGasWrite);

            // Only the count is cleared; the read must set it back to 2 from the device's copy.
            b.GasCount = 0;
            Exchange(TS400Config.SubComandList.DSGasRead);
            Assert.Equal(2, b.GasCount);
            // The gas id is padded with NULs to ten characters, like the name.
            Assert.Equal("Mix 2\0\0\0\0\0", b.GasIdStr);
            for (int i = 0; i < 2; i++)
            {
                Assert.Equal(gases[i], b[i].GasListIDX);
                // GasValueStr rebuilds the text from mantissa and power, so it must equal the text
                // that went in.
                Assert.Equal(values[i], b[i].GasValueStr);
            }
            // Slot 2 was not in use, so it reads back as type 0.
            Assert.Equal(0, b[2].GasTyp);
        }

        [Fact]
        public void ClockSetAndReadBack()
        {
            // The write sends the PC's current time; ActTime is set to a value long past before
            // the read so that only a real read can pass the range check.
            Exchange(TS400Config.SubComandList.DSTimeWrite);
            Ts.DS_ActTime.ActTime = new DateTime(2000, 1, 1);
            Exchange(TS400Config.SubComandList.DSTImeRead);
            // The range allows a second of rounding early and five seconds of exchange time late.
            Assert.InRange((DateTime.Now - Ts.DS_ActTime.ActTime).TotalSeconds, -1, 5);
        }

        [Fact]
        public void FlowWrittenAndReadBack()
        {
            DSFlowConfig f = Ts.DS_Flow;
            f.PWMMax = 900;
            f.PWMStart = 250;
            f.desired = 450;
            f.FlowTimer = 60;
            f.MaxDelta = 12;
            f.MaxError = 3;
            Exchange(TS400Config.SubComandList.DSFlowWrite);

            // All fields are zeroed before the read, for the same reason as in the tests above.
            f.PWMMax = f.PWMStart = f.desired = f.FlowTimer = 0;
            f.MaxDelta = f.MaxError = 0;
            Exchange(TS400Config.SubComandList.DSFlowRead);
            Assert.Equal(new ushort[] { 900, 250, 450, 60, 12, 3 },
                new[] { f.PWMMax, f.PWMStart, f.desired, f.FlowTimer, f.MaxDelta, f.MaxError });
        }

        [Fact]
        public void FlushWrittenAndReadBack()
        {
            DSFlushConfig f = Ts.DS_Flush;
            f.BumpTime = 11;
            f.BumpFlush = 22;
            f.ZPFlush = 33;
            f.CALFlush = 44;
            f.Flush = 55;
            f.T50 = true;
            Exchange(TS400Config.SubComandList.DSFlushWrite);

            f.BumpTime = f.BumpFlush = f.ZPFlush = f.CALFlush = f.Flush = 0;
            // Setting TNix clears T50, so T50 being true after the read must come from the device.
            f.TNix = true;
            Exchange(TS400Config.SubComandList.DSFlushRead);
            Assert.Equal(new byte[] { 11, 22, 33, 44, 55 },
                new[] { f.BumpTime, f.BumpFlush, f.ZPFlush, f.CALFlush, f.Flush });
            Assert.True(f.T50);
        }

        [Fact]
        public void FlagsWrittenAndReadBack()
        {
            FlagConfig f = Ts.DS_Flags;
            f.ActivateBumpAlarm = false;
            f.BumpAlarmOff = true;
            f.OnlyZpt = true;
            f.TestwithoutSD = true;
            f.DeltaBumpDays = 14;
            f.DeltaCalDays = 365;
            Exchange(TS400Config.SubComandList.DSFlagWrite);

            f.BumpAlarmOff = f.OnlyZpt = f.TestwithoutSD = false;
            f.ActivateBumpAlarm = true;
            f.DeltaBumpDays = f.DeltaCalDays = 0;
            Exchange(TS400Config.SubComandList.DSFlagRead);
            Assert.Equal(new[] { false, true, true, true },
                new[] { f.ActivateBumpAlarm, f.BumpAlarmOff, f.OnlyZpt, f.TestwithoutSD });
            Assert.Equal(14, f.DeltaBumpDays);
            Assert.Equal(365, f.DeltaCalDays);
        }

        [Fact]
        public void ServiceDatesWrittenAndReadBack()
        {
            Ts.DS_Service.DaysToStop = 21;
            Ts.DS_NextServDateStr = "";
            // Empty date strings make the write store the next date one year ahead and the last
            // date as today, as the assertions below expect.
            Ts.DS_LastServDateStr = "";
            Exchange(TS400Config.SubComandList.DSServiceWrite);

            Ts.DS_Service.DaysToStop = 0;
            Ts.DS_Service.NextServiceDate = Ts.DS_Service.LastSetDate = 0;
            Exchange(TS400Config.SubComandList.DSServiceRead);
            Assert.Equal(21, Ts.DS_Service.DaysToStop);
            // Both sides use the current culture's short date format.
            Assert.Equal(string.Format("{0:d}", DateTime.Today.AddYears(1)), Ts.DS_NextServDateStr);
            Assert.Equal(string.Format("{0:d}", DateTime.Today), Ts.DS_LastServDateStr);
        }

        [Fact]
        public void CountersReadAsInMemory()
        {
            // The counter and debug tests only read, so they expect the values held in the memory
            // file the device was started with.
            Exchange(TS400Config.SubComandList.DSAirCountRead);
            Exchange(TS400Config.SubComandList.DSGasCountRead);
            DSAirGasCntConfig a = Ts.DS_AIRCount;
            DSAirGasCntConfig g = Ts.DS_GasCount;
            Assert.Equal(new uint[] { 3, 0, 1000, 250, 500 },
                new uint[] { a.HoseLengthAir, a.FilterState, a.LiveTime, a.Count, a.Warning });
            Assert.Equal(new uint[] { 2, 1, 2000, 120, 400 },
                new uint[] { g.HoseLengthAir, g.FilterState, g.LiveTime, g.Count, g.Warning });
        }

        [Fact]
        public void DebugReadAsInMemory()
        {
            Exchange(TS400Config.SubComandList.DSDebugRead);
            DSDebugInfo d = Ts.DS_Debug;
            Assert.Equal(new[] { true, false, true, true, false, true, true, true },
                new[] { d.ValveState, d.Charge400State, d.ChargeState, d.D13Green, d.D13Red,
                        d.Pump, d.OptSen, d.PressureSen });
            Assert.Equal(new short[] { 512, 100, 200, 1240, 480, 0, 350 },
                new[] { d.MicValue, d.PREVal1wire, d.PREVal2wire, d.UBValue, d.FlowValue,
                        d.FlowErrors, d.FlowPWM });
            Assert.True(d.SDDetect && d.SDFAT32 && d.SDCRC7);
            Assert.Equal(7744512u, d.SDSectors);
            Assert.Equal("ON", d.FlowState);
        }

        [Fact]
        public void DeviceErrorAndFailedSend()
        {
            // The device has no block for this subcommand and answers with an error frame: the
            // function with bit 0x80 set (0xC8) and code 1.
            DvEvtArgs e = Send(TS400Config.SubComandList.DSTestResult);
            Assert.Equal(new byte[] { 1, 0xC8, 1 }, new[] { e.ID, e.CM, e.SubCm });

            // With the port closed the send fails at once; the event carries ID 0xFF, CM 0 and
            // SubCm 0xFE. Dispose closes the port again afterwards.
            Ts.ClosePort();
            e = Send(TS400Config.SubComandList.DSCnfRead);
            Assert.Equal(new byte[] { 0xFF, 0, 0xFE }, new[] { e.ID, e.CM, e.SubCm });
        }

        [Fact]
        public void NoAnswerIsATimeOut()
        {
            string dir = Path.Combine(Path.GetTempPath(), "ds400-silent-" + Process.GetCurrentProcess().Id);
            Directory.CreateDirectory(dir);
            string pcEnd = Path.Combine(dir, "pc");
            // socat makes a linked pair of pseudo-terminals; nothing listens on the far end, so a
            // request on the PC end is never answered.
            Process line = Process.Start("socat",
                "pty,raw,echo=0,link=" + pcEnd + " pty,raw,echo=0,link=" + Path.Combine(dir, "far"));
            try
            {
                // Waits at most 100 × 50 ms = 5 s for socat to create the link.
                for (int i = 0; i < 100 && !File.Exists(pcEnd); i++)
                    System.Threading.Thread.Sleep(50);
                // The device port from the constructor is closed first, because SerialCom holds
                // one port.
                Ts.ClosePort();
                Ts.ConnectDevice(pcEnd);

                Stopwatch sw = Stopwatch.StartNew();
                DvEvtArgs e = Send(TS400Config.SubComandList.DSCnfRead);
                Assert.Equal(new byte[] { 0xFF, 0, 0xFF }, new[] { e.ID, e.CM, e.SubCm });
                // A timeout is reported as SubCm 0xFF, and only after about a second of waiting:
                // more than 900 ms and less than 3 s.
                Assert.InRange(sw.ElapsedMilliseconds, 900, 3000);
            }
            finally
            {
                // Runs even when an assertion fails, so socat and its directory do not stay
                // behind; the next test's constructor reconnects to the device.
                Ts.ClosePort();
                line.Kill();
                line.WaitForExit();
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void PortListPutsLastAndAdapterPortFirst()
        {
            string[] extra = { "/dev/ttyACM0", "/dev/ttyACM1", "/dev/ttyACM2", "/dev/ttyACM3" };
            try
            {
                // Empty files under /dev give FillPortList extra candidates; creating them needs
                // write access to /dev.
                foreach (string p in extra)
                    File.WriteAllBytes(p, new byte[0]);
                string[] list = SerialCom.FillPortList((byte)SerialCom.USBIDNo.GfGRS485, "");
                // With no last port, the adapter's registered port comes first and the other
                // candidates are still listed.
                Assert.Equal(Port, list[0]);
                Assert.Contains(extra[3], list);

                list = SerialCom.FillPortList((byte)SerialCom.USBIDNo.GfGRS485, extra[0]);
                // A last port goes before the adapter's port, which then comes second.
                Assert.Equal(new[] { extra[0], Port }, new[] { list[0], list[1] });
            }
            finally
            {
                foreach (string p in extra)
                    File.Delete(p);
            }
        }
    }
}
