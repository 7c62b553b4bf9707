/*
 * Builds the 65-byte HID output reports sent to a JR2K data logger. Each command method allocates
 * a fresh buffer and writes report ID 0 and an EHidCommand code into its first two bytes. It then
 * places parameters at offsets from the matching index enum and pads the remaining bytes with 255,
 * or with 0 where a title is written. Results come back through ref parameters. Some methods also
 * return an empty 65-byte receive buffer. The only state is the JR2KComms owner, which receives
 * prefixed debug and error messages.
 */
using System;
using System.Text;

namespace ACR.JR2K {
	/// <summary>
	/// Holds no state between calls, so its command methods can be called in any order.
	/// </summary>
	internal class CJR2KProtocol {
		#region Declarations
		/// <summary>
		/// Set once by the constructor and used only by the message helpers.
		/// </summary>
		private JR2KComms _parent;
		#endregion
		#region Constructors
		public CJR2KProtocol(JR2KComms parent) { _parent = parent; }
		#endregion
		#region Protocol Methods
		#region Basic Commands
		/// <summary>
		/// Builds a parameterless request for whichever command code is passed. Only bytes 0 and 1
		/// carry data, and bytes 2–64 are 255. The receive buffer is 65 bytes whatever the command.
		/// </summary>
		internal bool GetSettingsCmd(EHidCommand aa_Cmd, ref byte[] aa_CmdBuffer, ref int aa_CmdLength, ref byte[] aa_RetBuffer, ref int aa_RetLength) {
			aa_CmdLength = (int)EPrimeSettingsIndex.TotalLength;
			aa_CmdBuffer = new byte[aa_CmdLength];
			aa_CmdBuffer[(int)EPrimeSettingsIndex.ReportID] = 0;
			aa_CmdBuffer[(int)EPrimeSettingsIndex.CMD] = (byte)aa_Cmd;
			for (int i = 2; i < aa_CmdBuffer.Length; i++) { aa_CmdBuffer[i] = 255; }

			aa_RetLength = (int)EPrimeSettingsIndex.TotalLength;
			aa_RetBuffer = new byte[aa_RetLength];
			aa_RetBuffer[(int)EPrimeSettingsIndex.ReportID] = 0;
			return true;
		}
		/// <summary>
		/// The start address fills bytes 2–5 in BitConverter's machine byte order. Byte 6 is 1 for
		/// external memory and 0 otherwise. Bytes 7–64 become 255.
		/// </summary>
		internal bool GetReadSpecificAddressCmd(bool aa_IsExternal, UInt32 aa_StartAddress, ref byte[] aa_CmdBuffer, ref int aa_CmdLength, ref byte[] aa_RetBuffer, ref int aa_RetLength) {
			aa_CmdLength = (int)EPrimeSettingsIndex.TotalLength;
			aa_CmdBuffer = new byte[aa_CmdLength];
			aa_CmdBuffer[(int)ESpecificAddressIndex.ReportID] = 0;
			aa_CmdBuffer[(int)ESpecificAddressIndex.CMD] = (byte)EHidCommand.ReadSpecificAddress;
			BitConverter.GetBytes(aa_StartAddress).CopyTo(aa_CmdBuffer, (int)ESpecificAddressIndex.StartAddress);
			aa_CmdBuffer[(int)ESpecificAddressIndex.IsExternal] = (byte)(aa_IsExternal?1:0);
			for (int i = (int)ESpecificAddressIndex.IsExternal + 1; i < aa_CmdBuffer.Length; i++) { aa_CmdBuffer[i] = 255; }

			aa_RetLength = (int)EPrimeSettingsIndex.TotalLength;
			aa_RetBuffer = new byte[aa_RetLength];
			aa_RetBuffer[(int)EPrimeSettingsIndex.ReportID] = 0;
			return true;
		}
		/// <summary>
		/// Byte 2 is 1 to start or 0 to stop logging, and 255 padding begins at byte 3. An
		/// exception is written to the console, not passed to the owner, and the method returns
		/// false.
		/// </summary>
		internal bool StartStopLoggerCmd(bool aa_IsStart, ref byte[] aa_CmdBuffer, ref int aa_CmdLength) {
			bool ret = false;
			try {
				aa_CmdLength = (int)EStartStopLoggingIndex.TotalLength;
				aa_CmdBuffer = new byte[aa_CmdLength];
				aa_CmdBuffer[(int)EStartStopLoggingIndex.ReportID] = 0;
				aa_CmdBuffer[(int)EStartStopLoggingIndex.CMD] = (byte)EHidCommand.WriteStartStopLogging;
				if (aa_IsStart) { aa_CmdBuffer[(int)EStartStopLoggingIndex.StartStopSetting] = 1;}
				else {aa_CmdBuffer[(int)EStartStopLoggingIndex.StartStopSetting] = 0;}
				for (int i = (int)EStartStopLoggingIndex.StartStopSetting+1; i < aa_CmdBuffer.Length; i++) { aa_CmdBuffer[i] = 255; }
				ret = true;
			} catch (Exception ex) { Console.Write("StartStopLoggerCmd: ERROR! " + ex.Message); }
			return ret;
		}
		/// <summary>
		/// Date and time fields are written as packed BCD, with the year reduced to its last two
		/// digits. DayOfWeek goes in raw, Sunday 0 to Saturday 6, which already equals its BCD
		/// form. Bytes from 9 onward become 255.
		/// </summary>
		internal bool SetWriteRTClockCmd(DateTime aa_SetTime, ref byte[] aa_CmdBuffer, ref int aa_CmdLength, ref byte[] aa_RetBuffer, ref int aa_RetLength) {
			#pragma warning disable 0219
			aa_CmdLength = (int)EClockSettingsIndex.TotalLength;
			aa_CmdBuffer = new byte[aa_CmdLength];
			aa_CmdBuffer[(int)EClockSettingsIndex.ReportID] = 0;
			aa_CmdBuffer[(int)EClockSettingsIndex.CMD] = (byte)EHidCommand.WriteClockSettings;
			aa_CmdBuffer[(int)EClockSettingsIndex.Year] = EncodeBCD(aa_SetTime.Year % 100);
			aa_CmdBuffer[(int)EClockSettingsIndex.Month] = EncodeBCD(aa_SetTime.Month);
			aa_CmdBuffer[(int)EClockSettingsIndex.Day] = EncodeBCD(aa_SetTime.Day);
			aa_CmdBuffer[(int)EClockSettingsIndex.DayOfWeek] = (byte)aa_SetTime.DayOfWeek;
			aa_CmdBuffer[(int)EClockSettingsIndex.Hour] = EncodeBCD(aa_SetTime.Hour);
			aa_CmdBuffer[(int)EClockSettingsIndex.Minute] = EncodeBCD(aa_SetTime.Minute);
			aa_CmdBuffer[(int)EClockSettingsIndex.Second] = EncodeBCD(aa_SetTime.Second);
			for (int i = (int)EClockSettingsIndex.TestingFirstDataBlock; i < aa_CmdBuffer.Length; i++) { aa_CmdBuffer[i] = 255; }
			aa_RetLength = (int)EClockSettingsIndex.TotalLength;
			aa_RetBuffer = new byte[aa_RetLength];
			aa_RetBuffer[(int)EClockSettingsIndex.ReportID] = 0;

			return true;
		}
		/// <summary>
		/// Packs a value 0–99 into two BCD nibbles: 59 gives (5 &lt;&lt; 4) + 9 = 0x59. Only the
		/// low byte of the input is kept, and inputs above 99 give a high nibble above 9, e.g. 100
		/// gives 0xA0.
		/// </summary>
		private byte EncodeBCD(int val) {
			val &= 0xFF;
			return (byte)(((val/10)<<4)+(val%10));
		}
		#endregion
		#region UnSafe Commands
		/// <summary>
		/// Writes four floats at bytes 2, 6, 10 and 14 and the fixed 32-bit key at 18–21, then
		/// fills bytes 22–64 with 255. No receive buffer is built.
		/// </summary>
		internal bool SetCalibrationCmd(float aa_LowVal, float aa_MidVal, float aa_HighVal, float aa_ExtVal, ref byte[] aa_CmdBuffer, ref int aa_CmdLength) {
			UInt32 key = 0x5B820E3F;
			aa_CmdLength = (int)ECalibrationIndex.TotalLength;
			aa_CmdBuffer = new byte[aa_CmdLength];
			aa_CmdBuffer[(int)ECalibrationIndex.ReportID] = 0;
			aa_CmdBuffer[(int)ECalibrationIndex.CMD] = (byte)EHidCommand.WriteCalibration;

			BitConverter.GetBytes(aa_LowVal).CopyTo(aa_CmdBuffer, (int)ECalibrationIndex.LowCal);
			BitConverter.GetBytes(aa_MidVal).CopyTo(aa_CmdBuffer, (int)ECalibrationIndex.MidCal);
			BitConverter.GetBytes(aa_HighVal).CopyTo(aa_CmdBuffer, (int)ECalibrationIndex.HighCal);
			BitConverter.GetBytes(aa_ExtVal).CopyTo(aa_CmdBuffer, (int)ECalibrationIndex.ExtCal);
			BitConverter.GetBytes(key).CopyTo(aa_CmdBuffer, (int)ECalibrationIndex.Key);
			for (int i = (int)ECalibrationIndex.Unused43; i < aa_CmdBuffer.Length; i++) { aa_CmdBuffer[i] = 255; }
			return true;
		}
		/// <summary>
		/// Byte 2 stays 0, the key fills bytes 3–6 and 255 padding starts at byte 7.
		/// </summary>
		internal bool SetCreateTRJCmd(ref byte[] aa_CmdBuffer, ref int aa_CmdLength) {
			UInt32 key = 0x5B820E3F;
			aa_CmdLength = (int)ECreateTRJIndex.TotalLength;
			aa_CmdBuffer = new byte[aa_CmdLength];
			aa_CmdBuffer[(int)ECreateTRJIndex.ReportID] = 0;
			aa_CmdBuffer[(int)ECreateTRJIndex.CMD] = (byte)EHidCommand.WriteCreateTRJ;
			BitConverter.GetBytes(key).CopyTo(aa_CmdBuffer, (int)ECreateTRJIndex.Key);
			for (int i = (int)ECreateTRJIndex.Unused58; i < aa_CmdBuffer.Length; i++) { aa_CmdBuffer[i] = 255; }
			return true;
		}
		/// <summary>
		/// The serial number fills bytes 2–5 and the key bytes 6–9, and bytes 10–64 are 255.
		/// </summary>
		internal bool SetSerialNumberCmd(UInt32 aa_SN, ref byte[] aa_CmdBuffer, ref int aa_CmdLength) {
			UInt32 key = 0x5B820E3F;
			aa_CmdLength = (int)ESetSNIndex.TotalLength;
			aa_CmdBuffer = new byte[aa_CmdLength];
			aa_CmdBuffer[(int)ESetSNIndex.ReportID] = 0;
			aa_CmdBuffer[(int)ESetSNIndex.CMD] = (byte)EHidCommand.WriteSetSN;
			BitConverter.GetBytes(aa_SN).CopyTo(aa_CmdBuffer, 2);
			BitConverter.GetBytes(key).CopyTo(aa_CmdBuffer, 6);
			for (int i = 10; i < aa_CmdBuffer.Length; i++) { aa_CmdBuffer[i] = 255; }
			return true;
		}
		/// <summary>
		/// Same layout as SetCreateTRJCmd, but with the chip-erase command code.
		/// </summary>
		internal bool SetChipEraseCmd(ref byte[] aa_CmdBuffer, ref int aa_CmdLength) {
			UInt32 key = 0x5B820E3F;
			aa_CmdLength = (int)EChipEraseIndex.TotalLength;
			aa_CmdBuffer = new byte[aa_CmdLength];
			aa_CmdBuffer[(int)EChipEraseIndex.ReportID] = 0;
			aa_CmdBuffer[(int)EChipEraseIndex.CMD] = (byte)EHidCommand.WriteChipErase;
			BitConverter.GetBytes(key).CopyTo(aa_CmdBuffer, (int)EChipEraseIndex.Key);
			for (int i = (int)EChipEraseIndex.Unused58; i < aa_CmdBuffer.Length; i++) { aa_CmdBuffer[i] = 255; }
			return true;
		}

		internal bool SetReAttachUSBCmd(ref byte[] aa_CmdBuffer, ref int aa_CmdLength) {
			aa_CmdLength = (int)EReAttachUSBIndex.TotalLength;
			aa_CmdBuffer = new byte[aa_CmdLength];
			aa_CmdBuffer[(int)EReAttachUSBIndex.ReportID] = 0;
			aa_CmdBuffer[(int)EReAttachUSBIndex.CMD] = (byte)EHidCommand.WriteReAttachUSB;
			for (int i = (int)EReAttachUSBIndex.Unused63; i < aa_CmdBuffer.Length; i++) { aa_CmdBuffer[i] = 255; }

			return true;
		}
		#endregion
		#region Settings Commands
		/// <summary>
		/// The title is trimmed, which throws on null. Any exception is passed to ErrMsg and the
		/// method returns false. On success the full buffer goes to DebugMsg as a hyphen-separated
		/// hex string.
		/// </summary>
		internal bool SetWriteSettingsACmd(bool aa_IsHighTempLowAdcAlarmEnabled, bool aa_IsLowTempHighAdcAlarmEnabled, bool aa_IsSWFMode, bool aa_IsApplySpotsToThresholds, bool aa_IsLatchAlarms, bool aa_IsSpotReading, bool aa_IsNoFlashLED, UInt16 aa_HighTempLowAdcAlarmVal, UInt16 aa_LowTempHighAdcAlarmVal, UInt32 aa_SampleRate, UInt32 aa_DelayStart, string aa_LoggerTitlePart1, ref byte[] aa_CmdBuffer, ref int aa_CmdLength, ref byte[] aa_RetBuffer, ref int aa_RetLength) {
			bool ret = false;
			try {
				aa_CmdLength = (int)EPrimeSettingsIndex.TotalLength;
				aa_CmdBuffer = new byte[aa_CmdLength];
				aa_CmdBuffer[(int)ESettingsAIndex.ReportID] = 0;
				aa_CmdBuffer[(int)ESettingsAIndex.CMD] = (byte)EHidCommand.WriteSettingsA;
				// Each enabled option ORs its mask into a zeroed byte. For example, both alarms
				// enabled in FIFO mode gives 0x04 | 0x08 | 0x10 = 0x1C.
				aa_CmdBuffer[(int)ESettingsAIndex.LoggerStates] = 0x00;

				if (aa_IsLowTempHighAdcAlarmEnabled) {
					aa_CmdBuffer[(int)ESettingsAIndex.LoggerStates] |= (byte)ELoggerStateMasks.LowTempHighAdcAlarmEnabled;
				}
				if (aa_IsHighTempLowAdcAlarmEnabled) {
					aa_CmdBuffer[(int)ESettingsAIndex.LoggerStates] |= (byte)ELoggerStateMasks.HighTempLowAdcAlarmEnabled;
				}
				if (!aa_IsSWFMode) {
					aa_CmdBuffer[(int)ESettingsAIndex.LoggerStates] |= (byte)ELoggerStateMasks.FifoEnabled;	// FIFO++ YES NOT BACKWARDS!
				} 
				if (aa_IsApplySpotsToThresholds) {
					aa_CmdBuffer[(int)ESettingsAIndex.LoggerStates] |= (byte)ELoggerStateMasks.ApplySpotsToThresholds;
				}
				if (aa_IsLatchAlarms) {
					aa_CmdBuffer[(int)ESettingsAIndex.LoggerStates] |= (byte)ELoggerStateMasks.AlarmLatched;
				}
				if (aa_IsSpotReading) {
					aa_CmdBuffer[(int)ESettingsAIndex.LoggerStates] |= (byte)ELoggerStateMasks.SpotReadings;
				}
				// Bit 0x01 of the second state byte matches the 0x0100 NoFlashLED mask when both
				// bytes are read as one little-endian value.
				aa_CmdBuffer[(int)ESettingsAIndex.LoggerStates+1] = 0x00;
				if (aa_IsNoFlashLED) {
					aa_CmdBuffer[(int)ESettingsAIndex.LoggerStates+1] |= 0x01;
				}
				// The low-temperature alarm goes at byte 4 and the high-temperature alarm at byte
				// 6, the reverse of the parameter order.
				BitConverter.GetBytes(aa_LowTempHighAdcAlarmVal).CopyTo(aa_CmdBuffer, (int)ESettingsAIndex.LowTempHighAdcAlarm);
				BitConverter.GetBytes(aa_HighTempLowAdcAlarmVal).CopyTo(aa_CmdBuffer, (int)ESettingsAIndex.HighTempLowAdcAlarm);
				BitConverter.GetBytes(aa_SampleRate).CopyTo(aa_CmdBuffer, (int)ESettingsAIndex.SamplePeriod);
				BitConverter.GetBytes(aa_DelayStart).CopyTo(aa_CmdBuffer, (int)ESettingsAIndex.DelayStart);
				// Zeroing first leaves zero bytes after a short title.
				for (int i = (int)ESettingsAIndex.LoggerTitlePart1; i < aa_CmdBuffer.Length; i++) { aa_CmdBuffer[i] = 0; }
				
				// The byte limit is 65 − 15 = 50, so a 30-character title (60 bytes) is cut to 25
				// characters.
				Encoding.Unicode.GetBytes(GetAdjustedUnicodeString(aa_LoggerTitlePart1.Trim(),(int)ESettingsAIndex.TotalLength-(int)ESettingsAIndex.LoggerTitlePart1)).CopyTo(aa_CmdBuffer, (int)ESettingsAIndex.LoggerTitlePart1);

				aa_RetLength = (int)EPrimeSettingsIndex.TotalLength;
				aa_RetBuffer = new byte[aa_RetLength];
				aa_RetBuffer[(int)EPrimeSettingsIndex.ReportID] = 0;

				DebugMsg("SetWriteSettingsACmd", BitConverter.ToString(aa_CmdBuffer));
				ret = true;
			} catch (Exception ex) { ErrMsg("SetWriteSettingsACmd", ex); }
			return ret;
		}
		/// <summary>
		/// The title is cut to 14 bytes (7 characters), and the rest of its area up to byte 51
		/// stays zero. The 16-bit SWF block count fills bytes 52–53. A null title throws from Trim,
		/// with no catch here.
		/// </summary>
		internal bool SetWriteSettingsBCmd(string aa_LoggerTitlePart2, UInt16 aa_SWFBlocks, ref byte[] aa_CmdBuffer, ref int aa_CmdLength, ref byte[] aa_RetBuffer, ref int aa_RetLength) {
			aa_CmdLength = (int)EPrimeSettingsIndex.TotalLength;
			aa_CmdBuffer = new byte[aa_CmdLength];
			aa_CmdBuffer[(int)ESettingsBIndex.ReportID] = 0;
			aa_CmdBuffer[(int)ESettingsBIndex.CMD] = (byte)EHidCommand.WriteSettingsB;
			for (int i = (int)ESettingsBIndex.LoggerTitlePart2; i < aa_CmdBuffer.Length; i++) { aa_CmdBuffer[i] = 0; }

			Encoding.Unicode.GetBytes(GetAdjustedUnicodeString(aa_LoggerTitlePart2.Trim(), 14)).CopyTo(aa_CmdBuffer, (int)ESettingsBIndex.LoggerTitlePart2);
			BitConverter.GetBytes(aa_SWFBlocks).CopyTo(aa_CmdBuffer, (int)ESettingsBIndex.SWFBlocks);

			aa_RetLength = (int)EPrimeSettingsIndex.TotalLength;
			aa_RetBuffer = new byte[aa_RetLength];
			aa_RetBuffer[(int)EPrimeSettingsIndex.ReportID] = 0;
			return true;
		}
		#pragma warning restore 0219
		/// <summary>
		/// The trimmed title is written from byte 2, limited to 62 − 2 = 60 bytes (30 characters).
		/// Every later byte is 0.
		/// </summary>
		internal bool SetWriteChannelTitleCmd(string aa_ChannelTitle, ref byte[] aa_CmdBuffer, ref int aa_CmdLength, ref byte[] aa_RetBuffer, ref int aa_RetLength) {
			aa_CmdLength = (int)EPrimeSettingsIndex.TotalLength;
			aa_CmdBuffer = new byte[aa_CmdLength];
			aa_CmdBuffer[(int)EChannelTitleIndex.ReportID] = 0;
			aa_CmdBuffer[(int)EChannelTitleIndex.CMD] = (byte)EHidCommand.WriteChannelTitle;
			for (int i = (int)EChannelTitleIndex.ChannelTitle; i < aa_CmdBuffer.Length; i++) { aa_CmdBuffer[i] = 0; }

			Encoding.Unicode.GetBytes(GetAdjustedUnicodeString(aa_ChannelTitle.Trim(), (int)EChannelTitleIndex.Unused11 - (int)EChannelTitleIndex.ChannelTitle)).CopyTo(aa_CmdBuffer, (int)EChannelTitleIndex.ChannelTitle);

			aa_RetLength = (int)EPrimeSettingsIndex.TotalLength;
			aa_RetBuffer = new byte[aa_RetLength];
			aa_RetBuffer[(int)EPrimeSettingsIndex.ReportID] = 0;
			return true;
		}
		#endregion
		#region Utilities
		/// <summary>
		/// A string that is null, empty or within the limit is returned unchanged. Otherwise the
		/// method keeps aa_MaxByteLength / 2 characters, then drops one character at a time while
		/// the UTF-16 byte count still exceeds the limit. For a limit of 50 and 30 characters, it
		/// keeps 25 characters. An odd limit such as 15 keeps 7 characters.
		/// </summary>
		private string GetAdjustedUnicodeString(string aa_StringToCheck, int aa_MaxByteLength) {
			string tempString=aa_StringToCheck;
			if (tempString != null && tempString.Length > 0 && Encoding.Unicode.GetByteCount(tempString) > aa_MaxByteLength) {
				tempString = tempString.Substring(0, aa_MaxByteLength / 2);
				while (Encoding.Unicode.GetByteCount(tempString) > aa_MaxByteLength) { tempString = tempString.Substring(0, tempString.Length - 1); }
			}
			return tempString;
		}
		#endregion
		#endregion
		#region Delegation
		/// <summary>
		/// Both helpers prefix the method name with the class name before forwarding, e.g.
		/// "CJR2KProtocol.SetWriteSettingsACmd".
		/// </summary>
		private void ErrMsg(string hdr, Exception ex) { hdr = "CJR2KProtocol." + hdr; _parent.ErrMsg(hdr, ex); }
		private void DebugMsg(string hdr, string msg) { hdr = "CJR2KProtocol." + hdr; _parent.DebugMsg(hdr, msg); }
		#endregion
	}
}
