/*
 * Drives JR2KComms the way the app does, against the single emulated logger the test assembly
 * shares, so tests run one at a time and each leaves the logger usable for the next. Connect finds
 * the device and binds a new JR2KComms to its path, and Stopped also stops logging so settings
 * writes are accepted. Each read goes through SetSettingsBuffer with one EHidCommand before the
 * matching getters are checked. Tests that start logging stop it again at the end, and
 * SetsTheClock sets the clock back to the current time.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using ACR.JR2K;
using Xunit;

namespace JR2K.Tests
{
    /// <summary>
    /// The comms jobs through JR2KComms as the app calls it, against the logger stand-in in stubs/.
    /// </summary>
    public class CommsTests
    {
        /// <summary>
        /// Queues one bad reply in the emulated logger, for the command byte given, so the next
        /// exchange for it does not echo that command.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern void JR2KStubMisreplyOnce(byte cmd);

        /// <summary>
        /// Needs a logger to be present: with no device found, paths[0] throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private static JR2KComms Connect()
        {
            List<string> paths = new List<string>();
            JR2KComms.GetUSBDevicePaths(ref paths);
            JR2KComms comms = new JR2KComms();
            comms.SetDevicePath(paths[0]);
            return comms;
        }

        /// <summary>
        /// RejectedWriteStatusFailsTheWrite shows a settings write refused while logging, so tests
        /// that write settings start here.
        /// </summary>
        private static JR2KComms Stopped()
        {
            JR2KComms comms = Connect();
            Assert.True(comms.SetStartStopLogger(false));
            return comms;
        }

        /// <summary>
        /// Only the high alarm, its raw limit, the latch, the sample period and the delay vary; the
        /// low-alarm limit stays 0, the other flags stay fixed and the title is always "Freezer 2".
        /// Period and delay behave as seconds: a period of 1 gives 2 to 4 readings in 2.1 s.
        /// </summary>
        private static bool WriteSettingsA(JR2KComms comms, uint samplePeriod, uint delay, bool highAlarm = false, ushort highAlarmRaw = 0, bool latch = false)
        {
            return comms.SetSettingsA(highAlarm, false, true, false, latch, false, false, highAlarmRaw, 0, samplePeriod, delay, "Freezer 2");
        }

        [Fact]
        public void FindsTheLogger()
        {
            List<string> paths = new List<string>();
            JR2KComms.GetUSBDevicePaths(ref paths);
            Assert.Single(paths);
            Assert.Contains("vid_04d8&pid_ef8d", paths[0].ToLowerInvariant());

            // A second search with the path upper-cased as the filter must find the same device,
            // so the filter match ignores case.
            List<string> same = new List<string>();
            JR2KComms.GetUSBDevicePaths(ref same, paths[0].ToUpperInvariant());
            Assert.Equal(paths, same);
        }

        [Fact]
        public void ReadsItsStatus()
        {
            JR2KComms comms = Connect();
            // Each getter below reads the buffer its command filled, so all five reads come first.
            foreach (EHidCommand cmd in new[] { EHidCommand.ReadPrimeSettings, EHidCommand.ReadSettingsA, EHidCommand.ReadSettingsB, EHidCommand.ReadChannelTitle, EHidCommand.ReadClockSettings })
            {
                Assert.True(comms.SetSettingsBuffer(cmd), cmd.ToString());
            }
            Assert.True(comms.GetIsAttached());
            Assert.NotEqual(0u, comms.GetSerialNumberUInt());
            Assert.Equal("0.5", comms.GetFirmwareVersion());
            Assert.True(comms.GetCalibrationDateTime().Year > 2000);
            Assert.InRange(comms.GetADCRaw(), (ushort)1, (ushort)254);
            Assert.InRange(comms.GetSWFBlocks(), (ushort)1, (ushort)50);
            Assert.NotEqual(new DateTime(2000, 1, 1), comms.GetRTCDateTime());
        }

        [Fact]
        public void WritesSettingsAndReadsThemBack()
        {
            JR2KComms comms = Stopped();
            Assert.True(comms.SetSettingsA(true, true, false, false, true, true, true, 1234, 54321, 600, 0, "Walk-in cooler"));
            // The leading space is written on purpose: it reads back as "north".
            Assert.True(comms.SetSettingsB(" north", 12));
            Assert.True(comms.SetChannelTitle("Probe A"));

            Assert.True(comms.SetSettingsBuffer(EHidCommand.ReadSettingsA));
            Assert.True(comms.SetSettingsBuffer(EHidCommand.ReadSettingsB));
            Assert.True(comms.SetSettingsBuffer(EHidCommand.ReadChannelTitle));
            Assert.True(comms.GetIsHighTempLowAdcAlarmEnabled());
            Assert.True(comms.GetIsLowTempHighAdcAlarmEnabled());
            Assert.False(comms.GetIsStopWhenFullMode());
            Assert.True(comms.GetIsAlarmLatched());
            Assert.True(comms.GetIsSpotReadings());
            Assert.True(comms.GetIsApplySpotsToThresholds());
            Assert.True(comms.GetDoNotFlashLED());
            Assert.Equal(1234, comms.GetHighTempLowAdcAlarmRaw());
            Assert.Equal(54321, comms.GetLowTempHighAdcAlarmRaw());
            Assert.Equal(600u, comms.GetSampleRate());
            Assert.Equal("Walk-in cooler", comms.GetLoggerTitlePart1());
            Assert.Equal("north", comms.GetLoggerTitlePart2());
            Assert.Equal(12, comms.GetSWFBlocks());
            Assert.Equal("Probe A", comms.GetChannelTitle());
        }

        [Fact]
        public void SetsTheClock()
        {
            JR2KComms comms = Connect();
            // The clock keeps running after the write, so the read-back is allowed up to 5 s later
            // than the value set.
            DateTime set = new DateTime(2031, 7, 4, 13, 45, 10);
            Assert.True(comms.SetRTClock(set));
            Assert.True(comms.SetSettingsBuffer(EHidCommand.ReadClockSettings));
            Assert.InRange(comms.GetRTCDateTime(), set, set.AddSeconds(5));
            // Puts the shared logger back on the current time for the tests after this one.
            Assert.True(comms.SetRTClock(DateTime.UtcNow));
        }

        [Fact]
        public void StartsCountsAndStopsLogging()
        {
            JR2KComms comms = Stopped();
            Assert.True(WriteSettingsA(comms, 1, 0));
            Assert.True(comms.SetStartStopLogger(true));
            Thread.Sleep(2100);
            Assert.True(comms.SetSettingsBuffer(EHidCommand.ReadPrimeSettings));
            Assert.Equal(ELoggingStates.Logging, comms.GetLoggingStateFromPrimeSettings());
            // One reading a second over 2.1 s; the 2 to 4 range leaves room for timing.
            Assert.InRange(comms.GetNumberOfFileReadingsTaken(), 2u, 4u);

            Assert.True(comms.SetStartStopLogger(false));
            Assert.True(comms.SetSettingsBuffer(EHidCommand.ReadPrimeSettings));
            Assert.Equal(ELoggingStates.StoppedByUser, comms.GetLoggingStateFromPrimeSettings());
        }

        [Fact]
        public void DelayedStartWaitsThenLogs()
        {
            JR2KComms comms = Stopped();
            // Delay 1 s: straight after starting, the logger reports DelayedStart with 1 s left
            // and no readings yet.
            Assert.True(WriteSettingsA(comms, 1, 1));
            Assert.True(comms.SetStartStopLogger(true));
            Assert.True(comms.SetSettingsBuffer(EHidCommand.ReadPrimeSettings));
            Assert.Equal(ELoggingStates.DelayedStart, comms.GetLoggingStateFromPrimeSettings());
            Assert.Equal(1u, comms.GetSecondsToDelayStartFromPrimeSettings());
            Assert.Equal(0u, comms.GetNumberOfFileReadingsTaken());

            // 2.1 s covers the 1 s delay plus at least one 1 s sample.
            Thread.Sleep(2100);
            Assert.True(comms.SetSettingsBuffer(EHidCommand.ReadPrimeSettings));
            Assert.Equal(ELoggingStates.Logging, comms.GetLoggingStateFromPrimeSettings());
            Assert.True(comms.GetNumberOfFileReadingsTaken() > 0);
            Assert.True(comms.SetStartStopLogger(false));
        }

        [Fact]
        public void WritesCalibrationAndSerialNumber()
        {
            JR2KComms comms = Connect();
            // These values are exact in binary floating point, so the exact float comparisons
            // below can hold.
            Assert.True(comms.SetCalibration(-0.5f, 0.25f, 1.5f, 0f));
            Assert.True(comms.SetSerialNumber(777123));
            Assert.True(comms.SetSettingsBuffer(EHidCommand.ReadPrimeSettings));
            Assert.Equal(-0.5f, comms.GetCalibrationLow());
            Assert.Equal(0.25f, comms.GetCalibrationMid());
            Assert.Equal(1.5f, comms.GetCalibrationHigh());
            Assert.Equal(777123u, comms.GetSerialNumberUInt());
        }

        [Fact]
        public void ClearsTheLatchedAlarm()
        {
            JR2KComms comms = Stopped();
            // The limit 65000 lies far above the 1 to 254 raw ADC range ReadsItsStatus expects,
            // and the one-hour period leaves no new sample to change the state, so the latched
            // alarm is already flagged right after start.
            Assert.True(WriteSettingsA(comms, 3600, 0, true, 65000, true));
            Assert.True(comms.SetStartStopLogger(true));
            Assert.True(comms.SetSettingsBuffer(EHidCommand.ReadPrimeSettings));
            Assert.True(comms.GetIsAlarmingFlagged());

            Assert.True(comms.SetSettingsBuffer(EHidCommand.ClearLatchedAlarm));
            Assert.True(comms.SetSettingsBuffer(EHidCommand.ReadPrimeSettings));
            Assert.False(comms.GetIsAlarmingFlagged());
            Assert.True(comms.SetStartStopLogger(false));
        }

        [Fact]
        public void ReadsASpecificAddress()
        {
            JR2KComms comms = Connect();
            Assert.True(comms.SetSettingsBuffer(EHidCommand.ReadPrimeSettings));
            // Reads from address 21; the four bytes returned are put together with BitConverter in
            // the machine's byte order and must equal the serial number read from the prime
            // settings.
            Assert.True(comms.SetSpecificAddressResponse(false, 21));
            byte[] sn = new byte[4];
            for (int i = 0; i < 4; i++) sn[i] = comms.GetSpecificAddressResponse(i);
            Assert.Equal(comms.GetSerialNumberUInt(), BitConverter.ToUInt32(sn, 0));
        }

        [Fact]
        public void RefusesAReplyThatDoesNotEchoTheCommand()
        {
            JR2KComms comms = Connect();
            // With Retries at 1 and one bad reply queued, the read is expected to fail and
            // SettingsA stays null.
            comms.Retries = 1;
            JR2KStubMisreplyOnce(0x04);
            Assert.False(comms.SetSettingsBuffer(EHidCommand.ReadSettingsA));
            Assert.Null(comms.SettingsA);
        }

        [Fact]
        public void RejectedWriteStatusFailsTheWrite()
        {
            JR2KComms comms = Stopped();
            Assert.True(WriteSettingsA(comms, 3600, 0));
            Assert.True(comms.SetStartStopLogger(true));
            // The logger is logging at this point, so this write must be refused.
            Assert.False(comms.SetSettingsB("x", 10));
            // Built by hand, with the response code at index 2: FileSystemBusy fails the check and
            // SWFOutsideOfMax50Min1 passes.
            Assert.False(comms.IsValidResponse(new byte[] { 0, 3, (byte)EBasicResponseCodes.FileSystemBusy }));
            Assert.True(comms.IsValidResponse(new byte[] { 0, 3, (byte)EBasicResponseCodes.SWFOutsideOfMax50Min1 }));
            Assert.True(comms.SetStartStopLogger(false));
        }

        [Fact]
        public void UnknownDevicePathLeavesTheLoggerUnattached()
        {
            JR2KComms comms = new JR2KComms();
            // A path with vendor and product 0000 matches no device, so the read fails, the logger
            // counts as unattached and the serial number reads as 0.
            comms.SetDevicePath(@"\\?\hid#vid_0000&pid_0000#0#{4d1e55b2-f16f-11cf-88cb-001111000030}");
            Assert.False(comms.SetSettingsBuffer(EHidCommand.ReadPrimeSettings));
            Assert.False(comms.GetIsAttached());
            Assert.Equal(0u, comms.GetSerialNumberUInt());
        }
    }
}
