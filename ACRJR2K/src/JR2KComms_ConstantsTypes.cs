/*
 * Defines the JR2K HID protocol's command codes, response and error codes, and the bit masks for
 * state and info bytes. Index enums give each field's starting byte in a 65-byte report: a
 * report-ID byte plus 64 payload bytes. Most index enums chain each member from the previous
 * field's width, so resizing a field shifts every later member. CJR2KProtocol builds its command
 * buffers from these offsets.
 */
namespace ACR.JR2K {
	#region Enums
	public enum EErrorCodes : byte {
		None = 0x00,
		OverTemperature = 0x01,
		Reset = 0x02
	}
	public enum ELoggingStates : ushort {
		StoppedByUser=0x0000,
		StoppedFull=0x0001,
		Logging=0x0002,
		Error=0x0003,
		Unknown4=0x0004,
		Unknown5=0x0005,
		DelayedStart=0x0006,
		Unknown7=0x0007
	}
	public enum EBasicResponseCodes : byte {
		OK = 0x00,
		NotValidWhileLogging = 0x01,
		FileSystemBusy = 0x02,
		SamplePeriodSetToMultipleOf10 = 0x03,
		DelayedStartSetToMultipleOf10 = 0x04,
		MaxAveragesExceededAndResetToMax = 0x05,
		SWFOutsideOfMax50Min1 = 0x06,
		SamplePeriodResetToMax = 0x07,
		DelayedStartResetToMax = 0x08,
		CommandUnknown = 0x09,
		InvalidPassword = 0x0A,
		Uninit = 0xFF
	}
	/// <summary>
	/// Members after Status take implicit sequential values, Diagnostic 1 through Error 9, so
	/// inserting a member renumbers the ones after it.
	/// </summary>
	public enum EJR2KCommsMessageTypes {
		Status = 0,
		Diagnostic, Extra,
		Unlogged,
		UnmarkedInfo, MarkedInfo, Confirmed, Unconfirmed,
		Warning,
		Error
	}
	/// <summary>
	/// Each value is cast straight into byte 1 of a command buffer. The codes are not listed in
	/// numeric order.
	/// </summary>
	public enum EHidCommand : byte {
		ReadPrimeSettings = 0x00,
		WriteSettingsA = 0x01,
		ReadSettingsA = 0x02,
		WriteSettingsB = 0x03,
		ReadSettingsB = 0x04,
		WriteChannelTitle = 0x05,
		ReadChannelTitle = 0x06,
		WriteStartStopLogging = 0x09,
		ClearLatchedAlarm = 0x0B,
		WriteClockSettings = 0x07,
		ReadClockSettings = 0x08,

		WriteReAttachUSB = 0xA0,
		WriteCalibration = 0x0A,
		WriteChipErase   = 0xAB,
		WriteCreateTRJ   = 0xAF,
		ReadSpecificAddress = 0xBB,

		// Risky! Set SN
		WriteSetSN = 0xC1
	}
	/// <summary>
	/// Only masks below 0x0100 fit the single state byte that SetWriteSettingsACmd ORs into.
	/// LoggingStates covers bits 0–1.
	/// </summary>
	internal enum ELoggerStateMasks : ushort {
		None = 0x0000,
		LoggingStates = 0x0003,
		LowTempHighAdcAlarmEnabled = 0x0004,
		HighTempLowAdcAlarmEnabled = 0x0008,
        FifoEnabled = 0x0010, //THIS IS BACKWARDS, SET = FIFO!!
		ApplySpotsToThresholds = 0x0020,
		AlarmLatched = 0x0040,
		SpotReadings = 0x0080,
		NoFlashLED = 0x0100
	}
	/// <summary>
	/// Bits combine, so 0x05 means MemoryBusy and AlarmingFlagged together.
	/// </summary>
	[System.Flags]
	internal enum EInfoCodeMasks : byte {
		None = 0x00,
		MemoryBusy = 0x01,
		WriteProtected = 0x02,
		AlarmingFlagged = 0x04
	}
	internal enum ELoggerType {  // Needs to be sequential in case a new type is introduced
		JR2K_Generic = 300
	}
	/// <summary>
	/// Floats sit at 2, 6, 10 and 14, the key at 18, and 43 unused bytes run from 22 to 64.
	/// </summary>
	internal enum ECalibrationIndex : byte {
		ReportID = 0,
		CMD = 1,
		LowCal = 2,
		MidCal = LowCal + 4,
		HighCal = MidCal + 4,
		ExtCal = HighCal + 4,
		Key = ExtCal + 4,
		Unused43 = Key + 4,
		TotalLength = 65
	}
	/// <summary>
	/// The title spans bytes 2–61, which is 60 bytes or 30 UTF-16 characters.
	/// </summary>
	internal enum EChannelTitleIndex : byte {
		ReportID = 0,
		CMD = 1,
		ChannelTitle = CMD + 1,
		Unused11 = ChannelTitle + 60,
		TotalLength = 65
	}
	/// <summary>
	/// Byte 2 is unused, the key fills bytes 3–6, and the last 58 bytes start at 7.
	/// </summary>
	internal enum ECreateTRJIndex : byte {
		ReportID = 0,
		CMD = 1,
		Unused1 = 2,
		Key = 3,
		Unused58 = Key + 4,
		TotalLength = 65
	}
	/// <summary>
	/// Same layout as ECreateTRJIndex.
	/// </summary>
	internal enum EChipEraseIndex : byte {
		ReportID = 0,
		CMD = 1,
		Unused1 = 2,
		Key = 3,
		Unused58 = Key + 4,
		TotalLength = 65
	}
	internal enum EReAttachUSBIndex : byte {
		ReportID = 0,
		CMD = 1,
		Unused63 = 2,
		TotalLength = 65
	}
    internal enum ESetSNIndex : byte {
        ReportID = 0,
        CMD = 1,
        SN = 3,
        Key = 7,
        Unused54 = Key + 4,
        TotalLength = 65
    }
	internal enum ESpecificAddressIndex : byte {
		ReportID = 0,
		CMD = 1,
		StartAddress = 2,
		IsExternal = StartAddress + 4,
		TotalLength = 65
	}
	/// <summary>
	/// Date fields are one BCD byte each at 2–8. The Testing fields follow from byte 9, with
	/// two-byte blocks and one-byte pages, up to byte 19.
	/// </summary>
	internal enum EClockSettingsIndex : byte {
		ReportID = 0,
		CMD = 1,
		Year = 2,
		Month = 3,
		Day = 4,
		DayOfWeek = 5,
		Hour = 6,
		Minute = 7,
		Second = 8,
		TestingFirstDataBlock = 9,
		TestingFirstDataPage = TestingFirstDataBlock + 2,
		Unused1 = TestingFirstDataPage + 1,
		TestingCurrentDataBlock = Unused1 + 1,
		TestingCurrentDataPage = TestingCurrentDataBlock + 2,
		TestingDataBlocksInFile = TestingCurrentDataPage + 1,
		TestingMaxDataBlocksPerFile = TestingDataBlocksInFile + 1,
		Unused56 = TestingMaxDataBlocksPerFile + 2,
		TotalLength = 65
	}
	/// <summary>
	/// Calibration floats sit at 5, 9, 13 and 17, the serial number at 21 and the one-byte logger
	/// state at 39. The stored date bytes sit at 48–53, and 9 unused bytes start at 56.
	/// </summary>
	internal enum EPrimeSettingsIndex : byte {
		ReportID = 0,
		CMD = 1,
		ProtocolVersion = CMD + 1,
		ADCRawReading = ProtocolVersion + 1,
		LowCal = ADCRawReading + 2,
		MidCal = LowCal + 4,
		HighCal = MidCal + 4,
		ExtCal = HighCal + 4,
		SN = ExtCal + 4,
		CalYear = SN + 4,
		CalMonth = CalYear + 1,
		CalDay = CalMonth + 1,
		FirmwareInfo = CalDay + 1,
		ErrorCodes = FirmwareInfo + 4,
		InfoCodes = ErrorCodes + 1,
		FirmwareVersion = InfoCodes + 1,
		NumFileReadingsTaken = FirmwareVersion + 1,
		LoggerStates = NumFileReadingsTaken + 4,
		DelayStart = LoggerStates + 1,
		DormantCount = DelayStart + 4,
		StoredRTYear = DormantCount + 4,
		StoredRTMonth = StoredRTYear + 1,
		StoredRTDay = StoredRTMonth + 1,
		StoredRTHour = StoredRTDay + 1,
		StoredRTMinute = StoredRTHour + 1,
		StoredRTSecond = StoredRTMinute + 1,
		StoredRTRawReading = StoredRTSecond + 1,
		Unused9 = StoredRTRawReading + 2,
		TotalLength = 65
	}
	/// <summary>
	/// A single status byte at 2 is followed by 62 unused bytes.
	/// </summary>
	internal enum EBasicResponseIndex : byte {
		ReportID = 0,
		CMD = 1,
		Response = 2,
		Unused62 = 3,
		TotalLength = 65
	}
	internal enum EStartStopLoggingIndex : byte {
		ReportID = 0,
		CMD = 1,
		StartStopSetting = 2,
		Unused61 = StartStopSetting + 2,
		TotalLength = 65
	}
	/// <summary>
	/// The state field uses bytes 2–3, the alarms 4–5 and 6–7, the sample period starts at 8 and
	/// the delay start at 11. The title starts at 15, leaving 50 bytes.
	/// </summary>
	internal enum ESettingsAIndex : byte {
		ReportID = 0,
		CMD = 1,
		LoggerStates = 2,
		LowTempHighAdcAlarm = LoggerStates + 2,
		HighTempLowAdcAlarm = LowTempHighAdcAlarm + 2,
		SamplePeriod = HighTempLowAdcAlarm + 2,
		DelayStart = SamplePeriod + 3,
		LoggerTitlePart1 = DelayStart + 4,
		TotalLength = 65
	}
	/// <summary>
	/// The title spans bytes 2–51 and the 16-bit SWF block count fills bytes 52–53.
	/// </summary>
	internal enum ESettingsBIndex : byte {
		ReportID = 0,
		CMD = 1,
		LoggerTitlePart2 = CMD + 1,
		SWFBlocks = LoggerTitlePart2 + 50,
		Unused11 = SWFBlocks + 2,
		TotalLength = 65
	}

	internal enum EEventID {
		ChannelEngAlarmLow = 0,
		ChannelEngAlarmHigh = 1,
		ChannelRawAlarmLow = 2,
		ChannelRawAlarmHigh = 3,
		ChannelRawRealtime = 4,
		ChannelEngRealtime = 5,
		ChannelEngMin = 6,
		ChannelEngMax = 7
	}
	#endregion
}
