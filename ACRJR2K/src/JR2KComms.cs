/*
 * Drives a USB data logger through a write handle and a read handle, both opened on a device path
 * that GetUSBDevicePaths finds through SetupAPI and the caller hands to SetDevicePath. Commands
 * are built by CJR2KProtocol and sent by ContactConn, which attaches through FindAdapters when
 * needed and retries up to Retries times. Replies are either judged by IsValidResponse or cached
 * by SetSettingsBuffer in one of five packet fields. Most Get methods decode fixed offsets from
 * those cached packets, so the matching read must succeed first. Failures go out through
 * SendMemoEvent and SendErrorEvent and become false or default returns instead of exceptions.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Collections.Generic;

using Microsoft.Win32.SafeHandles;

namespace ACR.JR2K
{
    /// <summary>
    /// One instance holds one device connection: its path, both handles, the attached flag, the
    /// cancel flag and the last packets read. No locking is done, so an IsCancelContact value set
    /// from another thread is seen only at the checks inside the exchange loops.
    /// </summary>
    public class JR2KComms
    {

        /// <summary>
        /// Device-interface class passed to SetupDiGetClassDevs and SetupDiEnumDeviceInterfaces in
        /// GetUSBDevicePaths; only present interfaces of this class are enumerated.
        /// </summary>
        private static readonly Guid Interface_Class_Guid = new Guid(0x4d1e55b2, 0xf16f, 0x11cf, 0x88, 0xcb, 0x00, 0x11, 0x11, 0x00, 0x00, 0x30);
        /// <summary>
        /// SetupAPI flags, summed into one mask in GetUSBDevicePaths: present devices only,
        /// enumerated by device interface.
        /// </summary>
        internal const uint DIGCF_PRESENT = 2;
        internal const uint DIGCF_DEVICEINTERFACE = 16;
        /// <summary>
        /// Property code for the hardware ID list read with SetupDiGetDeviceRegistryProperty.
        /// </summary>
        internal const uint SPDRP_HARDWAREID = 1;
        /// <summary>
        /// Win32 error that ends the enumeration loop once the interface index runs past the last
        /// present interface.
        /// </summary>
        internal const uint ERROR_NO_MORE_ITEMS = 259;
        /// <summary>
        /// FindAdapters and OpenCloseFileWithoutBuffering treat a last error equal to this as a
        /// successful CreateFile.
        /// </summary>
        internal const uint ERROR_SUCCESS = 0;
        /// <summary>
        /// The share flags are added rather than OR-ed where they are used; 1 + 2 gives 3, the same
        /// mask, because the two bits don't overlap.
        /// </summary>
        internal const uint FILE_SHARE_READ = 1;
        internal const uint FILE_SHARE_WRITE = 2;
        /// <summary>
        /// Win32 CreateFile flags and access rights written in decimal: 536870912 is 0x20000000,
        /// 1073741824 is 0x40000000 and 2147483648 is 0x80000000.
        /// </summary>
        internal const uint FILE_FLAG_NO_BUFFERING = 536870912;
        internal const uint GENERIC_WRITE = 1073741824;
        internal const uint GENERIC_READ = 2147483648;
        internal const uint OPEN_EXISTING = 3;

        /// <summary>
        /// Both events start with an empty delegate, so SendMemo and SendError can raise them with
        /// no null check even when nothing has subscribed.
        /// </summary>
        public event EventHandler<JR2KCommsMemoArgs> SendMemoEvent = delegate { };
        public event EventHandler<JR2KCommsErrorArgs> SendErrorEvent = delegate { };

        /// <summary>
        /// Set only by FindAdapters, true when both handles opened, and cleared by ResetComms.
        /// While it is false, each ContactConn attempt calls FindAdapters before trying to talk to
        /// the device.
        /// </summary>
        private bool zz_AttachedState = false;

        /// <summary>
        /// Path passed to CreateFile. It is empty after construction and after ResetComms, so a
        /// contact attempt cannot attach until SetDevicePath supplies a path.
        /// </summary>
        private string zz_DevicePath = "";

        /// <summary>
        /// Separate handles for writing to and reading from the same device. WriteReadJR2KA closes
        /// and reopens both after every exchange, so the handle objects change with each call.
        /// </summary>
        private SafeFileHandle zz_WriteHandleToUSBDevice;
        private SafeFileHandle zz_ReadHandleToUSBDevice;

        /// <summary>
        /// Latest reply packets. SetSettingsBuffer makes each one as a fresh array of
        /// IDL_LEN_PACKET_TO_LPC bytes and replaces it on the next read, never writing into it.
        /// Each stays null until it is read, and becomes null again after ResetComms.
        /// </summary>
        private byte[] zz_PrimeSettings;            //65
        private byte[] zz_SettingsA;                //65
        private byte[] zz_SettingsB;                //65
        private byte[] zz_ChannelTitle;             //65
        private byte[] zz_ClockSettings;            //65
        /// <summary>
        /// Four bytes copied by SetSpecificAddressResponse from its reply, starting at reply offset
        /// 2. GetSpecificAddressResponse reads them back one byte at a time.
        /// </summary>
        private byte[] zz_ReadSpecificAddressResponse;  //4 bytes

        /// <summary>
        /// Command builder. It receives this instance at construction and fills the send and reply
        /// buffers for each Set method and each read method.
        /// </summary>
        private CJR2KProtocol zz_Protocol;

        /// <summary>
        /// Byte sizes of title fields that are decoded as UTF-16. The logger title is split into
        /// two halves of 50 bytes (25 characters) each, one half in SettingsA and the other in
        /// SettingsB. The channel title is 60 bytes, or 30 characters.
        /// </summary>
        private readonly int zz_LoggerTitleMaxByteLength = 100;
        private readonly int zz_ChannelTitleMaxByteLength = 60;

        /// <summary>
        /// Number of attempts per ContactConn call. In SetSettingsA it also sets how many passes
        /// resend a write while the file system reports busy.
        /// </summary>
        private int zz_Retries = 3;

        /// <summary>
        /// First ADC raw reading and first stored real-time raw reading seen after a
        /// ReadPrimeSettings. SetSettingsBuffer assigns them only while they have no value, so
        /// later reads don't overwrite them; ResetComms leaves them as they are.
        /// </summary>
        private ushort? _lastADCRaw;
        private ushort? _lastRTRaw;

        /// <summary>
        /// Sets the family-specific flags and creates the protocol helper. No device is opened
        /// here: the handles are first opened by FindAdapters on the first contact attempt.
        /// </summary>
        public JR2KComms()
        {
            zz_Protocol = new CJR2KProtocol(this);

            //NOTE: The following are family-specific and therefore assigned here.
            this.LoggerName = this.FamilyName = "JR2K";
            this.IsUseTimeStart = true;
            this.IsSpotReading = true;
            this.IsRealtimeCapable = true;
            this.TimeDelayStart = DateTime.MinValue;
            this.LoggerType = (int)ELoggerType.JR2K_Generic;

            this.zz_Retries = 3;
        }

        /// <summary>
        /// The SendMemo overloads only wrap their arguments in JR2KCommsMemoArgs. Every path ends
        /// in the single-argument overload, which raises SendMemoEvent synchronously on the calling
        /// thread.
        /// </summary>
        private void SendMemo(string aa_Msg)
        {
            SendMemo(new JR2KCommsMemoArgs(aa_Msg));
        }
        private void SendMemo(string aa_Msg, EJR2KCommsMessageTypes aa_MsgType)
        {
            SendMemo(new JR2KCommsMemoArgs(aa_Msg, aa_MsgType));
        }
        private void SendMemo(string aa_MsgHeader, string aa_Msg, EJR2KCommsMessageTypes aa_MsgType)
        {
            SendMemo(new JR2KCommsMemoArgs(aa_MsgHeader, aa_Msg, aa_MsgType));
        }

        /// <summary>
        /// Diagnostic and error memos prefix the header with the class name, so a header of
        /// ContactConn arrives as JR2KComms.ContactConn.
        /// </summary>
        public void DebugMsg(string hdr, string msg)
        {
            SendMemo("JR2KComms." + hdr, msg, EJR2KCommsMessageTypes.Diagnostic);
        }

        /// <summary>
        /// The error text is the exception message prefixed with ERROR!:. It is sent as a memo of
        /// type Error, not through SendErrorEvent.
        /// </summary>
        public void ErrMsg(string hdr, Exception ex)
        {
            SendMemo("JR2KComms." + hdr, "ERROR!:" + ex.Message, EJR2KCommsMessageTypes.Error);
        }
        public void ErrMsg(string hdr, string msg)
        {
            SendMemo("JR2KComms." + hdr, "ERROR!:" + msg, EJR2KCommsMessageTypes.Error);
        }
        private void SendMemo(string aa_MsgHeader, string aa_MsgHeaderResourced, string aa_Msg, string aa_MsgResourced, EJR2KCommsMessageTypes aa_MsgType)
        {
            SendMemo(new JR2KCommsMemoArgs(aa_MsgHeader, aa_MsgHeaderResourced, aa_Msg, aa_MsgResourced,aa_MsgType));
        }
        private void SendMemo(JR2KCommsMemoArgs aa_MsgArgs)
        {
            SendMemoEvent(this, aa_MsgArgs);
        }

        /// <summary>
        /// Raises SendErrorEvent with the exception wrapped in JR2KCommsErrorArgs. Most public
        /// methods call this from their catch block and then return a default value.
        /// </summary>
        private void SendError(Exception aa_Exception)
        {
            SendError(new JR2KCommsErrorArgs(aa_Exception));
        }
        private void SendError(JR2KCommsErrorArgs aa_ErrorArgs)
        {
            SendErrorEvent(this, aa_ErrorArgs);
        }

        /// <summary>
        /// Checked before each write and each read and at each retry. CloseConnection sets it, and
        /// both ContactConn overloads clear it on entry, so a cancel stops only an exchange that is
        /// already running.
        /// </summary>
        public bool IsCancelContact
        {
            get; set;
        }

        /// <summary>
        /// Forgets the device path, the attachment and every cached packet. The next contact must
        /// therefore attach again, and the getters fail until packets are reread. Handles stay open
        /// here and are closed by the next FindAdapters; the snapshot from StoreCurrentSettings is
        /// kept.
        /// </summary>
        public void ResetComms()
        {
            zz_DevicePath = "";

            zz_AttachedState = false;

            zz_PrimeSettings = null;
            zz_SettingsA = null;
            zz_SettingsB = null;
            zz_ChannelTitle = null;
            zz_ClockSettings = null;
            zz_ReadSpecificAddressResponse = null;
        }

        /// <summary>
        /// Opens a write handle and a read handle on zz_DevicePath and marks the device attached
        /// only when both opens leave last error 0. If just one open succeeded, that handle is
        /// closed, so no half-open pair remains. Example: the write open succeeds and the read open
        /// fails with any error, so attached is false and the write handle is closed.
        /// </summary>
        private void FindAdapters()
        {
            // Handles still open from before a ResetComms are closed, not left to the collector.
            if (zz_WriteHandleToUSBDevice != null) zz_WriteHandleToUSBDevice.Close();
            if (zz_ReadHandleToUSBDevice != null) zz_ReadHandleToUSBDevice.Close();
            zz_WriteHandleToUSBDevice = JR2KServices.CreateFile(zz_DevicePath, GENERIC_WRITE, /*WRITE*/FILE_SHARE_READ + FILE_SHARE_WRITE, IntPtr.Zero, OPEN_EXISTING, 0, IntPtr.Zero);
            // The last error is read right after each CreateFile, before the next call can
            // overwrite it.
            UInt32 myLastErrorWrite = (uint)Marshal.GetLastWin32Error();
            zz_ReadHandleToUSBDevice = JR2KServices.CreateFile(zz_DevicePath, GENERIC_READ, /*READ*/FILE_SHARE_READ + FILE_SHARE_WRITE, IntPtr.Zero, OPEN_EXISTING, 0, IntPtr.Zero);
            UInt32 myLastErrorRead = (uint)Marshal.GetLastWin32Error();

            if (myLastErrorWrite == ERROR_SUCCESS && myLastErrorRead == ERROR_SUCCESS)
            {
                zz_AttachedState = true;
            }
            else
            {
                zz_AttachedState = false;
                if (myLastErrorWrite == ERROR_SUCCESS) zz_WriteHandleToUSBDevice.Close();
                if (myLastErrorRead == ERROR_SUCCESS) zz_ReadHandleToUSBDevice.Close();
            }
        }

        /// <summary>
        /// The ID is derived from the serial number in PrimeSettings, so a successful
        /// ReadPrimeSettings must come first. Without that packet, GetSerialNumberUInt reports its
        /// own error and returns 0, and that 0 is passed on to GetDriveID.
        /// </summary>
        public string GetDriveID()
        {
            string zz_DriveID = "";
            try
            {
                zz_DriveID = JR2KServices.GetDriveID(GetSerialNumberUInt());
            }
            catch (Exception ex)
            {
                SendError(ex);
            }
            return zz_DriveID;
        }

        /// <summary>
        /// Same derivation for a serial number the caller already has. There is no device contact
        /// and no error reporting.
        /// </summary>
        public static string GetDriveID(UInt32 SN)
        {
            return JR2KServices.GetDriveID(SN);
        }




        /// <summary>
        /// Opens the file for reading with no sharing and with FILE_FLAG_NO_BUFFERING, then closes
        /// it at once if the open left last error 0. Nothing is read. A failed open produces no
        /// message unless it throws.
        /// </summary>
        public void OpenCloseFileWithoutBuffering(string aa_Filename)
        {

            try
            {
                SafeFileHandle handleToFile = JR2KServices.CreateFile(aa_Filename, GENERIC_READ, 0, IntPtr.Zero, OPEN_EXISTING, FILE_FLAG_NO_BUFFERING, IntPtr.Zero);
                UInt32 myLastError = (uint)Marshal.GetLastWin32Error();

                if (myLastError == ERROR_SUCCESS)
                {
                    handleToFile.Close();
                }

            }
            catch (Exception ex)
            {
                SendError(ex);
            }
        }

        /// <summary>
        /// Reflects only the last FindAdapters result or ResetComms. It is not refreshed when a
        /// later write or read fails.
        /// </summary>
        public Boolean GetIsAttached()
        {
            return this.zz_AttachedState;
        }

        public void SetDevicePath(string aa_DevicePath)
        {
            this.zz_DevicePath = aa_DevicePath;
        }

        public string GetDevicePath()
        {
            return this.zz_DevicePath;
        }

        /// <summary>
        /// Takes the text between the last '{' and the last '}' in the path. Example: for a{bc},
        /// the start is 1 + 1 = 2 and the length is 4 - 2 = 2, giving bc. With no braces, the start
        /// is 0 and the length is -1, so Substring throws and Error is returned. The same happens
        /// when the last '}' comes before the last '{'.
        /// </summary>
        public string GetDeviceName()
        {
            //Device name is:
            //{Vid_04d8&Pid_i0054}
            //{Vid_04d8&Pid_i0054#7&2146E011&0&2}
            string returnValue = "";
            try
            {
                int firstBraceChar = this.zz_DevicePath.LastIndexOf("{") + 1;
                int lastBraceChar = this.zz_DevicePath.LastIndexOf("}") - firstBraceChar;


                returnValue = this.zz_DevicePath.Substring(firstBraceChar, lastBraceChar);
            }
            catch (Exception)
            {
                returnValue = "Error";
            }

            return returnValue;
        }

        /// <summary>
        /// Family name, a space and GetDeviceName, so a path with no braces yields the family name
        /// followed by Error.
        /// </summary>
        public string GetConnectionName()
        {
            return this.FamilyName + " " + GetDeviceName();
        }

        /// <summary>
        /// Does not close the handles. It only raises the cancel flag that the exchange loops check
        /// between steps.
        /// </summary>
        public void CloseConnection()
        {
            try
            {
                this.IsCancelContact = true;
            }
            catch (Exception ex)
            {
                SendError(ex);
            }
        }

        /// <summary>
        /// Writes IDL_LEN_PACKET_TO_LPC bytes, so aa_SendBuff must hold at least that many. Unlike
        /// WriteReadJR2KA, it keeps the handles open afterwards. Returns the WriteFile result, or
        /// false when cancelled or when an exception occurs.
        /// </summary>
        private Boolean WriteJR2KA(byte[] aa_SendBuff, Int32 aa_SendLength)
        {
            Boolean isGoodContact = false;
            try
            {
                if (!this.IsCancelContact)
                {
                    UInt32 outputPacketSize = JR2KProtocolConstants.IDL_LEN_PACKET_TO_LPC;
                    UInt32 numBytesActuallyWritten = 0;

                    isGoodContact = JR2KServices.WriteFile(zz_WriteHandleToUSBDevice, aa_SendBuff, outputPacketSize, ref numBytesActuallyWritten, IntPtr.Zero);
                }
            }
            catch (Exception ex)
            {
                // An exception raised during a cancel is dropped, so a cancelled exchange raises
                // no error event.
                if (!this.IsCancelContact) SendError(ex);
            }

            return isGoodContact;
        }

        /// <summary>
        /// Writes one packet and then, unless a cancel arrived in the meantime, reads one packet of
        /// the same size into aa_ReceiveBuff. That buffer must already exist with room for
        /// IDL_LEN_PACKET_TO_LPC bytes. Returns true only when both the write and the read succeed.
        /// </summary>
        private Boolean WriteReadJR2KA(byte[] aa_SendBuff, Int32 aa_SendLength,ref byte[] aa_ReceiveBuff, ref Int32 aa_ReceiveLength)
        {
            bool isGoodContact = false;
            try
            {
                if (!this.IsCancelContact)
                {

                    UInt32 outputPacketSize = JR2KProtocolConstants.IDL_LEN_PACKET_TO_LPC;
                    UInt32 numBytesActuallyWritten = 0;
                    if (JR2KServices.WriteFile(zz_WriteHandleToUSBDevice, aa_SendBuff, outputPacketSize, ref numBytesActuallyWritten, IntPtr.Zero))
                    {
                        UInt32 inputPacketSize = JR2KProtocolConstants.IDL_LEN_PACKET_TO_LPC;
                        UInt32 numBytesRead = 0;
                        // The read is skipped if a cancel arrived while the write was running.
                        if (!this.IsCancelContact && JR2KServices.ReadFileManagedBuffer(zz_ReadHandleToUSBDevice, aa_ReceiveBuff, inputPacketSize, ref numBytesRead, IntPtr.Zero))
                        {
                            isGoodContact = true;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                if (!this.IsCancelContact)
                {
                    SendError(ex);
                }
            }
            finally
            {
                // The finally block runs on success, failure and cancel alike. Both handles are
                // closed and then reopened on the same path, and zz_AttachedState is left as it
                // was.
                this.zz_WriteHandleToUSBDevice.Close();
                this.zz_ReadHandleToUSBDevice.Close();

                zz_WriteHandleToUSBDevice = JR2KServices.CreateFile(zz_DevicePath, GENERIC_WRITE, /*WRITE*/FILE_SHARE_READ + FILE_SHARE_WRITE, IntPtr.Zero, OPEN_EXISTING, 0, IntPtr.Zero);
                zz_ReadHandleToUSBDevice = JR2KServices.CreateFile(zz_DevicePath, GENERIC_READ, /*READ*/ FILE_SHARE_READ + FILE_SHARE_WRITE, IntPtr.Zero, OPEN_EXISTING, 0, IntPtr.Zero);
            }

            return isGoodContact;
        }


        public string FamilyName {get;set;}
        public string LoggerName { get; set; }
        public Boolean IsUseTimeStart { get; set; }
        public Boolean IsSpotReading { get; set; }
        public Boolean IsRealtimeCapable { get; set; }
        public DateTime TimeDelayStart { get; set; }
        public int LoggerType { get; set; }

        /// <summary>
        /// Returns the cached array itself, not a copy, so a caller who changes it also changes
        /// what the getters decode.
        /// </summary>
        public byte[] PrimeSettings
        {
            get
            {
                return this.zz_PrimeSettings;
            }
        }

        /// <summary>
        /// Byte length of the whole logger title, 100. This matches the two 50-byte halves decoded
        /// by GetLoggerTitlePart1 and GetLoggerTitlePart2.
        /// </summary>
        public int DescriptionMaxLength
        {
            get
            {
                return this.zz_LoggerTitleMaxByteLength;
            }
        }

        /// <summary>
        /// This is the number of retry attempts
        /// </summary>
        public int Retries
        {
            get
            {
                return this.zz_Retries;
            }
            // A value of 0 or less makes ContactConn return false without any exchange, because
            // its loop never runs.
            set
            {
                this.zz_Retries = value;
            }
        }

        /// <summary>
        /// Like PrimeSettings, this and SettingsB return the live cached arrays.
        /// </summary>
        public byte[] SettingsA
        {
            get
            {
                return this.zz_SettingsA;
            }
        }

        public byte[] SettingsB
        {
            get
            {
                return this.zz_SettingsB;
            }
        }

        /// <summary>
        /// Sends a packet and reads the reply, retrying up to Retries times until one attempt
        /// succeeds or the call is cancelled. A null buffer, or a buffer or length below 2, returns
        /// false at once, because byte 1 is compared when aa_IsCheckCMD is set. An attempt succeeds
        /// when the exchange works, the reply length matches the expected length, and, if checking,
        /// reply byte 1 equals request byte 1.
        /// </summary>
        private Boolean ContactConn(byte[] aa_SendBuff, Int32 aa_SendLength, ref byte[] aa_RetBuffer, ref Int32 aa_RetLength, Boolean aa_IsCheckCMD)
        {
            Boolean zz_Return = false;

            try
            {
                // Clears any earlier cancel so that a new call always starts. A cancel set while
                // the loop runs stops it at the next check.
                this.IsCancelContact = false;
                if (aa_SendBuff != null && aa_SendBuff.Length > 1 && aa_SendLength > 1)
                {
                    // The expected reply length is the caller's aa_RetLength on entry. From the
                    // second attempt on it is refreshed from aa_RetLength, and after the loop it
                    // is written back into aa_RetLength.
                    Int32 initRetLength = aa_RetLength;
                    Boolean adjusted = false;
                    // Example with Retries 3: attempt 1 finds no device and FindAdapters fails;
                    // attempt 2 gets a reply whose byte 1 differs; attempt 3 matches, so the call
                    // returns true. Had attempt 3 failed as well, the call would return false.
                    for (Int32 tryA = 0; tryA < this.Retries; tryA++)
                    {
                        if (this.IsCancelContact || zz_Return)
                        {
                            break;
                        }

                        if (adjusted)
                        {
                            initRetLength = aa_RetLength;
                        }
                        else
                        {
                            adjusted = true;
                        }

                        // An attempt that finds the device unattached tries to open it first, so a
                        // device that appears between attempts can still be reached.
                        if (this.zz_AttachedState == false)
                        {
                            this.FindAdapters();
                        }

                        if (!this.IsCancelContact && this.zz_AttachedState == true)
                        {
                            if (this.WriteReadJR2KA(aa_SendBuff, aa_SendLength, ref aa_RetBuffer, ref aa_RetLength))
                            {
                                if (initRetLength == aa_RetLength)
                                {
                                    if (aa_IsCheckCMD)
                                    {
                                        // Byte 1 of the reply must equal byte 1 of the request. A
                                        // reply with another value there counts as a failed
                                        // attempt and is retried.
                                        zz_Return = (aa_SendBuff[1] == aa_RetBuffer[1]);
                                    }
                                    else
                                    {
                                        zz_Return = true;
                                    }
                                }
                                else
                                {
                                    this.DebugMsg("ContactConn", "Expected:" + initRetLength + " Received:" + aa_RetLength);
                                }

                            }
                            else
                            {
                                this.DebugMsg("ContactConn", "WriteReadJR2KA failure. Device path:" + zz_DevicePath);
                            }
                        }
                        else
                        {
                            this.DebugMsg("ContactConn", "Not attached");
                        }
                    }

                    //Restore out value, since as it may have been modified
                    aa_RetLength = initRetLength;
                }
            }
            catch (Exception ex)
            {
                SendError(ex);
            }

            return zz_Return;
        }


        /// <summary>
        /// Write-only variant for commands that get no reply. It has the same length precondition,
        /// cancel reset and attach-on-demand as the reply variant, and success means WriteFile
        /// reported success. The handles are not reopened afterwards.
        /// </summary>
        private Boolean ContactConn(byte[] aa_SendBuff, Int32 aa_SendLength)
        {
            Boolean isGoodContact = false;

            try
            {
                this.IsCancelContact = false;
                if (aa_SendBuff != null && aa_SendBuff.Length > 1 && aa_SendLength > 1)
                {
                    for (Int32 tryA = 0; tryA < this.zz_Retries; tryA++)
                    {

                        if (this.IsCancelContact || isGoodContact)
                        {
                            break;
                        }

                        if (this.zz_AttachedState == false)
                        {
                            this.FindAdapters();
                        }

                        if (!this.IsCancelContact && this.zz_AttachedState == true)
                        {
                            isGoodContact = WriteJR2KA(aa_SendBuff, aa_SendLength);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (!this.IsCancelContact) SendError(ex);
            }

            return isGoodContact;
        }


        

        /// <summary>
        /// Snapshot slots used by StoreCurrentSettings and RestoreOldSettings.
        /// </summary>
        byte[] zz_oldPrimeSettings;
        byte[] zz_oldSettingsA;
        byte[] zz_oldSettingsB;
        byte[] zz_oldChannelTitle;
        byte[] zz_oldClockSettings;

        /// <summary>
        /// Copies references, not contents. This still works as a snapshot because
        /// SetSettingsBuffer stores new arrays rather than writing into the cached ones.
        /// zz_ReadSpecificAddressResponse is not included.
        /// </summary>
        public void StoreCurrentSettings()
        {
            zz_oldPrimeSettings = zz_PrimeSettings;
            zz_oldSettingsA = zz_SettingsA;
            zz_oldSettingsB = zz_SettingsB;
            zz_oldChannelTitle = zz_ChannelTitle;
            zz_oldClockSettings = zz_ClockSettings;
        }

        /// <summary>
        /// Puts the stored references back. Called before any StoreCurrentSettings, it sets every
        /// cached packet to null.
        /// </summary>
        public void RestoreOldSettings()
        {
            zz_PrimeSettings = zz_oldPrimeSettings;
            zz_SettingsA = zz_oldSettingsA;
            zz_SettingsB = zz_oldSettingsB;
            zz_ChannelTitle = zz_oldChannelTitle;
            zz_ClockSettings = zz_oldClockSettings;

        }

        /// <summary>
        /// Sends the read command built for aa_Cmd, requires the reply to echo the command byte,
        /// and then caches the reply according to the command. Each of the five read commands
        /// copies IDL_LEN_PACKET_TO_LPC bytes into a new array; any other command is judged by its
        /// response code instead. A failed contact leaves the old cached packet in place and
        /// returns false.
        /// </summary>
        public Boolean SetSettingsBuffer(EHidCommand aa_Cmd)
        {
            Boolean zz_Return = false;

            try
            {
                byte[] zz_SendBuff = null;
                Int32 zz_SendLength = 0;

                byte[] zz_RetBuff = null;
                Int32 zz_RetLength = 0;

                // GetSettingsCmd supplies both the request and a reply buffer with its expected
                // length. If it returns false, no contact is attempted.
                if (this.zz_Protocol.GetSettingsCmd(aa_Cmd, ref zz_SendBuff, ref zz_SendLength, ref zz_RetBuff, ref zz_RetLength))
                {
                    zz_Return = this.ContactConn(zz_SendBuff, zz_SendLength, ref zz_RetBuff, ref zz_RetLength, true);
                }

                if (zz_Return)
                {
                    switch (aa_Cmd)
                    {
                        case EHidCommand.ReadSettingsA:
                            // Storing a new array each time leaves earlier references unchanged,
                            // such as the snapshot taken by StoreCurrentSettings.
                            this.zz_SettingsA = new byte[JR2KProtocolConstants.IDL_LEN_PACKET_TO_LPC];
                            Array.Copy(zz_RetBuff, 0, this.zz_SettingsA, 0, JR2KProtocolConstants.IDL_LEN_PACKET_TO_LPC);
                            this.DebugMsg("SetSettingsBuffer(A)",BitConverter.ToString(this.zz_SettingsA));
                            break;
                        case EHidCommand.ReadSettingsB:
                            this.zz_SettingsB = new byte[JR2KProtocolConstants.IDL_LEN_PACKET_TO_LPC];
                            Array.Copy(zz_RetBuff, 0, this.zz_SettingsB, 0, JR2KProtocolConstants.IDL_LEN_PACKET_TO_LPC);
                            break;
                        case EHidCommand.ReadChannelTitle:
                            this.zz_ChannelTitle = new byte[JR2KProtocolConstants.IDL_LEN_PACKET_TO_LPC];
                            Array.Copy(zz_RetBuff, 0, this.zz_ChannelTitle, 0, JR2KProtocolConstants.IDL_LEN_PACKET_TO_LPC);
                            break;
                        case EHidCommand.ReadPrimeSettings:
                            this.zz_PrimeSettings = new byte[JR2KProtocolConstants.IDL_LEN_PACKET_TO_LPC];
                            Array.Copy(zz_RetBuff, 0, this.zz_PrimeSettings, 0, JR2KProtocolConstants.IDL_LEN_PACKET_TO_LPC);

                            // These getters decode the packet just stored, so they must run after
                            // the copy above.
                            ushort currentADCRaw = this.GetADCRaw();
                            ushort storedRTRaw = this.GetStoredRTRaw();

                            // Only the first readings after construction are kept; later
                            // ReadPrimeSettings calls leave both values unchanged.
                            if (!this._lastADCRaw.HasValue)
                            {
                                this._lastADCRaw = currentADCRaw;
                            }
                            if (!this._lastRTRaw.HasValue)
                            {
                                this._lastRTRaw = storedRTRaw;
                            }
                            break;
                        case EHidCommand.ReadClockSettings:
                            this.zz_ClockSettings = new byte[JR2KProtocolConstants.IDL_LEN_PACKET_TO_LPC];
                            Array.Copy(zz_RetBuff, 0, this.zz_ClockSettings, 0, JR2KProtocolConstants.IDL_LEN_PACKET_TO_LPC);
                            break;
                        // Commands other than the five reads succeed only when the response code
                        // is accepted, even after good contact.
                        default:
                            zz_Return = IsValidResponse(zz_RetBuff);
                            break;
                    }
                }

            }
            catch (Exception ex)
            {
                // An exception, for example from a reply shorter than the copy length, makes the
                // result false. It is reported as an error memo rather than through
                // SendErrorEvent.
                this.ErrMsg("SetSettingsBuffer(" + aa_Cmd.ToString() + ")", ex);
                zz_Return = false;
            }
            return zz_Return;
        }

        /// <summary>
        /// Reads the response code at EBasicResponseIndex.Response. OK is accepted. Six codes that
        /// report a value adjusted by the device are accepted with a warning memo.
        /// NotValidWhileLogging, FileSystemBusy and any unknown code are rejected with an error
        /// memo. A null or too-short buffer throws inside the method and yields false.
        /// </summary>
        public bool IsValidResponse(byte[] resp)
        {
            bool isValid = false;
            try
            {
                EBasicResponseCodes code = (EBasicResponseCodes)resp[(int)EBasicResponseIndex.Response];
                switch (code)
                {
                    case EBasicResponseCodes.OK:
                        isValid = true;
                        break;
                    case EBasicResponseCodes.SamplePeriodSetToMultipleOf10:
                    case EBasicResponseCodes.DelayedStartSetToMultipleOf10:
                    case EBasicResponseCodes.MaxAveragesExceededAndResetToMax:
                    case EBasicResponseCodes.SWFOutsideOfMax50Min1:
                    case EBasicResponseCodes.SamplePeriodResetToMax:
                    case EBasicResponseCodes.DelayedStartResetToMax:
                        isValid = true;
                        this.DebugMsg("IsValidResponse", "Warning:" + code.ToString());
                        break;
                    case EBasicResponseCodes.NotValidWhileLogging:
                    case EBasicResponseCodes.FileSystemBusy:
                    default:
                        isValid = false;
                        this.ErrMsg("IsValidResponse", "Invalid Response:" + code.ToString());
                        break;
                }
            }
            catch (Exception ex)
            {
                this.ErrMsg("IsValidResponse", ex);
            }

            return isValid;
        }

        /// <summary>
        /// Requests four bytes at aa_StartAddress, passing aa_IsExternal through to the builder,
        /// checks the echoed command byte, and keeps reply bytes 2 to 5. If contact fails, the
        /// earlier response stays.
        /// </summary>
        public Boolean SetSpecificAddressResponse(Boolean aa_IsExternal, UInt32 aa_StartAddress)
        {
            Boolean zz_Return = false;

            try
            {
                byte[] zz_SendBuff = null;
                Int32 zz_SendLength = 0;

                byte[] zz_RetBuff = null;
                Int32 zz_RetLength = 0;

                if (this.zz_Protocol.GetReadSpecificAddressCmd(aa_IsExternal, aa_StartAddress, ref zz_SendBuff, ref zz_SendLength, ref zz_RetBuff, ref zz_RetLength))
                {
                    zz_Return = this.ContactConn(zz_SendBuff, zz_SendLength, ref zz_RetBuff, ref zz_RetLength, true);
                }

                if (zz_Return)
                {
                    zz_ReadSpecificAddressResponse = new byte[4];
                    // Reply bytes 0 and 1 come before the data, and byte 1 is the echo that
                    // ContactConn checked. A reply shorter than 6 bytes makes this copy throw.
                    Array.Copy(zz_RetBuff, 2, this.zz_ReadSpecificAddressResponse, 0, 4);
                }
            }
            catch (Exception ex)
            {
                // zz_Return can be true here only when contact succeeded and the copy then threw,
                // which is the case this memo names. Otherwise only the error is sent.
                if (zz_Return)
                {
                    SendMemo("Array Copy error after good contact.");
                    zz_Return = false;
                }
                SendError(ex);
            }
            return zz_Return;
        }

        /// <summary>
        /// The high nibble is the major number and the low nibble the minor number: byte 0x23 gives
        /// 2.3, and 0x1A gives 1.10. Without PrimeSettings, 0.0 is returned and the error is sent.
        /// </summary>
        public string GetProtocolVersion()
        {
            string zz_Return = "0.0";


            try
            {
                zz_Return = (this.zz_PrimeSettings[(int)EPrimeSettingsIndex.ProtocolVersion] >> 4).ToString() + "." + (this.zz_PrimeSettings[(int)EPrimeSettingsIndex.ProtocolVersion] & 0xf).ToString();
            }
            catch (Exception ex)
            {
                zz_Return = "0.0";
                SendError(ex);
            }
            return zz_Return;
        }

        /// <summary>
        /// Assembles two bytes with the low byte first. Example: 0x34 followed by 0x12 gives
        /// 0x1234, which is 4660. Returns 0 if PrimeSettings is missing or too short.
        /// </summary>
        public UInt16 GetADCRaw()
        {
            UInt16 zz_Return = 0;

            try
            {
                UInt16 zz_Low = this.zz_PrimeSettings[(int)EPrimeSettingsIndex.ADCRawReading];
                UInt16 zz_High = (UInt16)(this.zz_PrimeSettings[(int)EPrimeSettingsIndex.ADCRawReading + 1] << 8);

                zz_Return = (UInt16)(zz_High + zz_Low);
            }
            catch (Exception ex)
            {
                zz_Return = 0;
                SendError(ex);
            }
            return zz_Return;
        }

        /// <summary>
        /// The float is read from four bytes at LowCal in the host's byte order, which BitConverter
        /// uses. The Mid, High and Ext getters do the same at their own offsets and also return 0
        /// on failure.
        /// </summary>
        public float GetCalibrationLow()
        {
            float zz_Return = 0;

            try
            {
                zz_Return = BitConverter.ToSingle(this.zz_PrimeSettings, (int)EPrimeSettingsIndex.LowCal);
            }
            catch (Exception ex)
            {
                zz_Return = 0;
                SendError(ex);
            }
            return zz_Return;
        }

        public float GetCalibrationMid()
        {
            float zz_Return = 0;

            try
            {
                zz_Return = BitConverter.ToSingle(this.zz_PrimeSettings, (int)EPrimeSettingsIndex.MidCal);
            }
            catch (Exception ex)
            {
                zz_Return = 0;
                SendError(ex);
            }
            return zz_Return;
        }

        public float GetCalibrationHigh()
        {
            float zz_Return = 0;

            try
            {
                zz_Return = BitConverter.ToSingle(this.zz_PrimeSettings, (int)EPrimeSettingsIndex.HighCal);
            }
            catch (Exception ex)
            {
                zz_Return = 0;
                SendError(ex);
            }
            return zz_Return;
        }

        public float GetCalibrationExt()
        {
            float zz_Return = 0;

            try
            {
                zz_Return = BitConverter.ToSingle(this.zz_PrimeSettings, (int)EPrimeSettingsIndex.ExtCal);
            }
            catch (Exception ex)
            {
                zz_Return = 0;
                SendError(ex);
            }
            return zz_Return;
        }

        /// <summary>
        /// 0 is returned both on failure and when the packet holds 0. Either way a diagnostic memo
        /// shows the raw packet, or an empty dump when PrimeSettings is null.
        /// </summary>
        public UInt32 GetSerialNumberUInt()
        {
            UInt32 zz_Return = 0;

            try
            {
                zz_Return = BitConverter.ToUInt32(this.zz_PrimeSettings, (int)EPrimeSettingsIndex.SN);
            }
            catch (Exception ex)
            {
                zz_Return = 0;
                SendError(ex);
            }
            if (zz_Return == 0)
            {
                this.DebugMsg("GetSerialNumberUInt","SN=0! " + BitConverter.ToString(this.zz_PrimeSettings ?? new byte[0]));
            }
            return zz_Return;
        }

        /// <summary>
        /// Year, month and day are stored as packed BCD, two decimal digits per byte: 0x12 decodes
        /// to 1*10 + 2 = 12, and the year has 2000 added. An impossible value, such as month 0x13,
        /// makes the constructor throw, and the default from the first line is returned.
        /// </summary>
        public DateTime GetCalibrationDateTime()
        {
            DateTime zz_Return = new DateTime(2000, 1, 1, 0, 0, 0);

            try
            {
                zz_Return = new DateTime(2000 + (((this.zz_PrimeSettings[(int)EPrimeSettingsIndex.CalYear] & 0xf0) >> 4) * 10) + (this.zz_PrimeSettings[(int)EPrimeSettingsIndex.CalYear] & 0xf), ((this.zz_PrimeSettings[(int)EPrimeSettingsIndex.CalMonth] & 0xf0) >> 4) * 10 + (this.zz_PrimeSettings[(int)EPrimeSettingsIndex.CalMonth] & 0xf), ((this.zz_PrimeSettings[(int)EPrimeSettingsIndex.CalDay] & 0xf0) >> 4) * 10 + (this.zz_PrimeSettings[(int)EPrimeSettingsIndex.CalDay] & 0xf));
            }
            catch (Exception ex)
            {
                zz_Return = new DateTime(2000, 1, 1, 0, 0, 0);
                SendError(ex);
            }
            return zz_Return;
        }


        /// <summary>
        /// Four bytes at FirmwareInfo, read in host byte order and returned raw.
        /// </summary>
        public UInt32 GetFirmwareInfo()
        {
            UInt32 zz_Return = 0;

            try
            {
                zz_Return = BitConverter.ToUInt32(this.zz_PrimeSettings, (int)EPrimeSettingsIndex.FirmwareInfo);
            }
            catch (Exception ex)
            {
                zz_Return = 0;
                SendError(ex);
            }
            return zz_Return;
        }

        /// <summary>
        /// The byte is cast to EErrorCodes as it is, so values with no named member pass straight
        /// through. Any value other than None logs the whole packet.
        /// </summary>
        public EErrorCodes GetErrorCode()
        {
            EErrorCodes zz_Return = EErrorCodes.None;

            try
            {
                zz_Return = (EErrorCodes)this.zz_PrimeSettings[(int)EPrimeSettingsIndex.ErrorCodes];

                if (zz_Return != EErrorCodes.None)
                {
                    this.DebugMsg("GetErrorCode", "Prime:" + BitConverter.ToString(this.zz_PrimeSettings));
                }

            }
            catch (Exception ex)
            {
                zz_Return = EErrorCodes.None;
                SendError(ex);
            }
            return zz_Return;
        }




        /// <summary>
        /// The info-code flags share one byte. Each of the three getters masks its own bit, so
        /// several flags can be set at once.
        /// </summary>
        public Boolean GetIsMemoryBusy()
        {
            Boolean zz_Return = false;

            try
            {


                zz_Return = ((this.zz_PrimeSettings[(int)EPrimeSettingsIndex.InfoCodes] & (byte)EInfoCodeMasks.MemoryBusy) != 0);
            }
            catch (Exception ex)
            {
                zz_Return = false;
                SendError(ex);
            }
            return zz_Return;
        }

        public Boolean GetIsWriteProtected()
        {
            Boolean zz_Return = false;

            try
            {


                zz_Return = ((this.zz_PrimeSettings[(int)EPrimeSettingsIndex.InfoCodes] & (byte)EInfoCodeMasks.WriteProtected) != 0);
            }
            catch (Exception ex)
            {
                zz_Return = false;
                SendError(ex);
            }
            return zz_Return;
        }

        public Boolean GetIsAlarmingFlagged()
        {
            Boolean zz_Return = false;

            try
            {


                zz_Return = ((this.zz_PrimeSettings[(int)EPrimeSettingsIndex.InfoCodes] & (byte)EInfoCodeMasks.AlarmingFlagged) != 0);
            }
            catch (Exception ex)
            {
                zz_Return = false;
                SendError(ex);
            }
            return zz_Return;
        }

        /// <summary>
        /// Same nibble split as GetProtocolVersion, applied to the FirmwareVersion byte.
        /// </summary>
        public string GetFirmwareVersion()
        {
            string zz_Return = "0.0";


            try
            {
                zz_Return = (this.zz_PrimeSettings[(int)EPrimeSettingsIndex.FirmwareVersion] >> 4).ToString() + "." + (this.zz_PrimeSettings[(int)EPrimeSettingsIndex.FirmwareVersion] & 0xf).ToString();
            }
            catch (Exception ex)
            {
                zz_Return = "0.0";
                SendError(ex);
            }
            return zz_Return;
        }

        public UInt32 GetNumberOfFileReadingsTaken()
        {
            UInt32 zz_Return = 0;

            try
            {
                zz_Return = BitConverter.ToUInt32(this.zz_PrimeSettings, (int)EPrimeSettingsIndex.NumFileReadingsTaken);
            }
            catch (Exception ex)
            {
                zz_Return = 0;
                SendError(ex);
            }
            return zz_Return;
        }

        /// <summary>
        /// Reads two bytes but keeps only the low byte, which on a little-endian host is the byte
        /// at LoggerStates itself. StoppedByUser is also the failure value, so a failed read looks
        /// like a stopped logger.
        /// </summary>
        public ELoggingStates GetLoggingStateFromPrimeSettings()
        {
            ELoggingStates zz_Return = ELoggingStates.StoppedByUser;

            try
            {
                UInt16 zz_State = (UInt16)(BitConverter.ToUInt16(this.zz_PrimeSettings, (int)EPrimeSettingsIndex.LoggerStates) & 0x00ff);
                zz_Return = (ELoggingStates)zz_State;
            }
            catch (Exception ex)
            {
                zz_Return = ELoggingStates.StoppedByUser;
                SendError(ex);
            }

            return zz_Return;
        }

        /// <summary>
        /// Reads four bytes and keeps the low 24 bits. Example on a little-endian host: bytes 10 0E
        /// 00 FF give 0xFF000E10, which masks to 0x000E10, or 3600.
        /// </summary>
        public UInt32 GetSecondsToDelayStartFromPrimeSettings()
        {
            UInt32 zz_Return = 0;
           
            try
            {
                zz_Return = BitConverter.ToUInt32(this.zz_PrimeSettings, (int)EPrimeSettingsIndex.DelayStart) & 0x00ffffff;
            }
            catch (Exception ex)
            {
                zz_Return = 0;
                SendError(ex);
            }
            return zz_Return;
        }

        /// <summary>
        /// Returns the full 32 bits, with no mask, unlike the delay field.
        /// </summary>
        public UInt32 GetSecondsOfDormancy()
        {
            UInt32 zz_Return = 0;

            try
            {
                zz_Return = BitConverter.ToUInt32(this.zz_PrimeSettings, (int)EPrimeSettingsIndex.DormantCount);
            }
            catch (Exception ex)
            {
                zz_Return = 0;
                SendError(ex);
            }
            return zz_Return;
        }

        /// <summary>
        /// Fills the tokens in order so the catch can tell how far decoding got. When cnt has
        /// passed 5, the sixth slot was reached, typically because all six values decoded and the
        /// DateTime constructor rejected them; the values are then reported. Earlier failures, such
        /// as a null packet, send the exception instead, and slots never filled stay -1. On failure
        /// the result is the current UTC time, not the fixed default the other date getters use.
        /// </summary>
        public DateTime GetStoredRTDateTime()
        {
            DateTime zz_Return = new DateTime(2000, 1, 1, 0, 0, 0);

            Int32[] tokens = new Int32[] { -1, -1, -1, -1, -1, -1};
            Int32 cnt = 0;

            try
            {

                // cnt++ is evaluated as the index before the right side runs, so cnt already
                // counts a slot whose decode then throws.
                tokens[cnt++] = 2000 + DecodeBCD(this.zz_PrimeSettings[(int)EPrimeSettingsIndex.StoredRTYear]);    //index 0 is Year
                tokens[cnt++] = DecodeBCD(this.zz_PrimeSettings[(int)EPrimeSettingsIndex.StoredRTMonth]);           //index 1 is Month
                tokens[cnt++] = DecodeBCD(this.zz_PrimeSettings[(int)EPrimeSettingsIndex.StoredRTDay]);           //index 2 is Day
                tokens[cnt++] = DecodeBCD(this.zz_PrimeSettings[(int)EPrimeSettingsIndex.StoredRTHour]);           //index 3 is Hour
                tokens[cnt++] = DecodeBCD(this.zz_PrimeSettings[(int)EPrimeSettingsIndex.StoredRTMinute]);           //index 4 is Minute
                tokens[cnt++] = DecodeBCD(this.zz_PrimeSettings[(int)EPrimeSettingsIndex.StoredRTSecond]);           //index 5 is Second

                zz_Return = new DateTime(tokens[0], tokens[1], tokens[2], tokens[3], tokens[4], tokens[5]);
            }
            catch (Exception ex)
            {
                zz_Return = DateTime.UtcNow;
                if(cnt > 5)
                {
                    SendGetStoredRTDateTimeErrorReport(tokens);
                }
                else
                {
                    SendError(ex);
                }
                
            }
            return zz_Return;
        }

        /// <summary>
        /// Packed BCD, with tens in the high nibble and units in the low nibble: 0x59 gives 5*10 +
        /// 9 = 59. Nibbles above 9 are not rejected, so 0x1A gives 1*10 + 10 = 20.
        /// </summary>
        private Int32 DecodeBCD(byte bcd)
        {
            return ((bcd & 0xf0) >> 4) * 10 + (bcd & 0x0f);
        }

        /// <summary>
        /// Formats the six tokens into one error memo. aa_DTParams must have at least six entries,
        /// or the catch sends the exception instead.
        /// </summary>
        private void SendGetStoredRTDateTimeErrorReport(Int32[] aa_DTParams)
        {
            try
            {
                SendMemo(string.Format("{0}{1}{2}{3}{4}{5}{6}",
                   "Stored RealTime DateTime Conversion Failed with the following values:",
                   string.Format(" Year(2000+({0})),", aa_DTParams[0]),
                   string.Format(" Month({0}),", aa_DTParams[1]),
                   string.Format(" Day({0});", aa_DTParams[2]),
                   string.Format(" Hour({0}),", aa_DTParams[3]),
                   string.Format(" Minute({0}),", aa_DTParams[4]),
                   string.Format(" Second({0}).", aa_DTParams[5])
                   ),
                   EJR2KCommsMessageTypes.Error);
            }
            catch(Exception ex)
            {
                SendError(ex);
            }
        }

        /// <summary>
        /// Same little-endian two-byte assembly as GetADCRaw, at StoredRTRawReading.
        /// </summary>
        public UInt16 GetStoredRTRaw()
        {
            UInt16 zz_Return = 0;

            try
            {
                UInt16 zz_Low = this.zz_PrimeSettings[(int)EPrimeSettingsIndex.StoredRTRawReading];
                UInt16 zz_High = (UInt16)(this.zz_PrimeSettings[(int)EPrimeSettingsIndex.StoredRTRawReading + 1] << 8);

                zz_Return = (UInt16)(zz_High + zz_Low);
            }
            catch (Exception ex)
            {
                zz_Return = 0;
                SendError(ex);
            }
            return zz_Return;
        }

        
        //Other Settings
        public Boolean GetIsHighTempLowAdcAlarmEnabled()
        {
            Boolean zz_Return = false;

            try
            {
                // LoggerStates in SettingsA is a 16-bit word of flags read in host byte order.
                // Each of these getters tests one mask bit and returns false when SettingsA has
                // not been read.
                zz_Return = ((BitConverter.ToUInt16(this.zz_SettingsA, (int)ESettingsAIndex.LoggerStates) & (ushort)ELoggerStateMasks.HighTempLowAdcAlarmEnabled) != 0);
            }
            catch (Exception ex)
            {
                zz_Return = false;
                SendError(ex);
            }
            return zz_Return;
        }

        public Boolean GetIsLowTempHighAdcAlarmEnabled()
        {
            Boolean zz_Return = false;

            try
            {
                zz_Return = ((BitConverter.ToUInt16(this.zz_SettingsA, (int)ESettingsAIndex.LoggerStates) & (ushort)ELoggerStateMasks.LowTempHighAdcAlarmEnabled) != 0);
            }
            catch (Exception ex)
            {
                zz_Return = false;
                SendError(ex);
            }
            return zz_Return;
        }

        public Boolean GetIsStopWhenFullMode()
        {
            Boolean zz_Return = false;

            try
            {
                // Inverted test: true when the FifoEnabled bit is clear. A failed read also
                // returns false, the same result as when FIFO is set.
                zz_Return = ((BitConverter.ToUInt16(this.zz_SettingsA, (int)ESettingsAIndex.LoggerStates) & (ushort)ELoggerStateMasks.FifoEnabled) == 0);
            }
            catch (Exception ex)
            {
                zz_Return = false;
                SendError(ex);
            }
            return zz_Return;
        }

        public Boolean GetIsApplySpotsToThresholds()
        {
            Boolean zz_Return = false;

            try
            {
                zz_Return = ((BitConverter.ToUInt16(this.zz_SettingsA, (int)ESettingsAIndex.LoggerStates) & (ushort)ELoggerStateMasks.ApplySpotsToThresholds) != 0);
            }
            catch (Exception ex)
            {
                zz_Return = false;
                SendError(ex);
            }
            return zz_Return;
        }

        public Boolean GetIsAlarmLatched()
        {
            Boolean zz_Return = false;

            try
            {
                zz_Return = ((BitConverter.ToUInt16(this.zz_SettingsA, (int)ESettingsAIndex.LoggerStates) & (ushort)ELoggerStateMasks.AlarmLatched) != 0);
            }
            catch (Exception ex)
            {
                zz_Return = false;
                SendError(ex);
            }
            return zz_Return;
        }

        public Boolean GetIsSpotReadings()
        {
            Boolean zz_Return = false;

            try
            {
                zz_Return = ((BitConverter.ToUInt16(this.zz_SettingsA, (int)ESettingsAIndex.LoggerStates) & (ushort)ELoggerStateMasks.SpotReadings) != 0);
            }
            catch (Exception ex)
            {
                zz_Return = false;
                SendError(ex);
            }
            return zz_Return;
        }

        public Boolean GetDoNotFlashLED()
        {
            Boolean zz_Return = false;

            try
            {
                zz_Return = ((BitConverter.ToUInt16(this.zz_SettingsA, (int)ESettingsAIndex.LoggerStates) & (ushort)ELoggerStateMasks.NoFlashLED) != 0);
            }
            catch (Exception ex)
            {
                zz_Return = false;
                SendError(ex);
            }
            return zz_Return;
        }

        /// <summary>
        /// The threshold values are returned exactly as stored, with no conversion.
        /// </summary>
        public UInt16 GetHighTempLowAdcAlarmRaw()
        {
            UInt16 zz_Return = 0;

            try
            {
                zz_Return = BitConverter.ToUInt16(this.zz_SettingsA, (int)ESettingsAIndex.HighTempLowAdcAlarm);
            }
            catch (Exception ex)
            {
                zz_Return = 0;
                SendError(ex);
            }
            return zz_Return;
        }

        public UInt16 GetLowTempHighAdcAlarmRaw()
        {
            UInt16 zz_Return = 0;

            try
            {
                zz_Return = BitConverter.ToUInt16(this.zz_SettingsA, (int)ESettingsAIndex.LowTempHighAdcAlarm);
            }
            catch (Exception ex)
            {
                zz_Return = 0;
                SendError(ex);
            }
            return zz_Return;
        }

        /// <summary>
        /// Uses the same 24-bit mask as the delay fields, so the top byte of the four read is
        /// dropped.
        /// </summary>
        public UInt32 GetSampleRate()
        {
            UInt32 zz_Return = 0;

            try
            {
                zz_Return = BitConverter.ToUInt32(this.zz_SettingsA, (int)ESettingsAIndex.SamplePeriod) & 0x00ffffff;
            }
            catch (Exception ex)
            {
                zz_Return = 0;
                SendError(ex);
            }
            return zz_Return;
        }

        public UInt32 GetSecondsToDelayStartFromSettingsA()
        {
            UInt32 zz_Return = 0;

            try
            {
                zz_Return = BitConverter.ToUInt32(this.zz_SettingsA, (int)ESettingsAIndex.DelayStart) & 0x00ffffff;
            }
            catch (Exception ex)
            {
                zz_Return = 0;
                SendError(ex);
            }
            return zz_Return;
        }

        /// <summary>
        /// Decodes zz_LoggerTitleMaxByteLength / 2 = 50 bytes as UTF-16 little-endian, giving up to
        /// 25 characters, then trims whitespace and then NUL padding. If fewer than 50 bytes follow
        /// the offset, an empty string is returned and the error is sent.
        /// </summary>
        public string GetLoggerTitlePart1()
        {
            string zz_Return = "";

            try
            {
                zz_Return = Encoding.Unicode.GetString(this.zz_SettingsA, (int)ESettingsAIndex.LoggerTitlePart1, this.zz_LoggerTitleMaxByteLength / 2).Trim().Trim(new char[] { '\0' });
            }
            catch (Exception ex)
            {
                zz_Return = "";
                SendError(ex);
            }
            return zz_Return;
        }
        /// <summary>
        /// Second half of the title, decoded the same way from SettingsB. Together the two halves
        /// span the 100 bytes reported by DescriptionMaxLength.
        /// </summary>
        public string GetLoggerTitlePart2()
        {
            string zz_Return = "";

            try
            {
                zz_Return = Encoding.Unicode.GetString(this.zz_SettingsB, (int)ESettingsBIndex.LoggerTitlePart2, this.zz_LoggerTitleMaxByteLength / 2).Trim().Trim(new char[] { '\0' });
            }
            catch (Exception ex)
            {
                zz_Return = "";
                SendError(ex);
            }
            return zz_Return;
        }

        public UInt16 GetSWFBlocks()
        {
            UInt16 zz_Return = 0;

            try
            {
                zz_Return = BitConverter.ToUInt16(this.zz_SettingsB, (int)ESettingsBIndex.SWFBlocks);
            }
            catch (Exception ex)
            {
                zz_Return = 0;
                SendError(ex);
            }
            return zz_Return;
        }

        /// <summary>
        /// Decodes the full 60-byte field rather than half of it as the title parts do, so up to 30
        /// characters.
        /// </summary>
        public string GetChannelTitle()
        {
            string zz_Return = "";

            try
            {
                zz_Return = Encoding.Unicode.GetString(this.zz_ChannelTitle, (int)EChannelTitleIndex.ChannelTitle, this.zz_ChannelTitleMaxByteLength).Trim().Trim(new char[] { '\0' });
            }
            catch (Exception ex)
            {
                zz_Return = "";
                SendError(ex);
            }
            return zz_Return;
        }

        /// <summary>
        /// Each clock field is packed BCD decoded by DecodeBCD, with 2000 added to the year. An
        /// invalid combination throws in the constructor and returns the fixed default.
        /// </summary>
        public DateTime GetRTCDateTime()
        {
            DateTime zz_Return = new DateTime(2000, 1, 1, 0, 0, 0);

            try
            {

                int Year = DecodeBCD(this.zz_ClockSettings[(int)EClockSettingsIndex.Year]) + 2000;

                int Month = DecodeBCD(this.zz_ClockSettings[(int)EClockSettingsIndex.Month]);



                int Day = DecodeBCD(this.zz_ClockSettings[(int)EClockSettingsIndex.Day]);

                int Hour = DecodeBCD(this.zz_ClockSettings[(int)EClockSettingsIndex.Hour]);

                int Minute = DecodeBCD(this.zz_ClockSettings[(int)EClockSettingsIndex.Minute]);

                int Second = DecodeBCD(this.zz_ClockSettings[(int)EClockSettingsIndex.Second]);

                zz_Return = new DateTime(Year, Month, Day, Hour, Minute, Second);
            }
            catch (Exception ex)
            {
                zz_Return = new DateTime(2000, 1, 1, 0, 0, 0);
                SendError(ex);
            }
            return zz_Return;
        }

        /// <summary>
        /// The testing getters read counters from the clock packet, so ReadClockSettings must have
        /// succeeded first. A 0 returned on failure cannot be told apart from a stored 0.
        /// </summary>
        public UInt16 GetTestingFirstDataBlock()
        {
            UInt16 zz_Return = 0;

            try
            {
                zz_Return = BitConverter.ToUInt16(this.zz_ClockSettings, (int)EClockSettingsIndex.TestingFirstDataBlock);
            }
            catch (Exception ex)
            {
                zz_Return = 0;
                SendError(ex);
            }
            return zz_Return;
        }

        public byte GetTestingFirstDataPage()
        {
            byte zz_Return = 0;

            try
            {
                zz_Return = this.zz_ClockSettings[(int)EClockSettingsIndex.TestingFirstDataPage];
            }
            catch (Exception ex)
            {
                zz_Return = 0;
                SendError(ex);
            }
            return zz_Return;
        }

        public UInt16 GetTestingCurrentDataBlock()
        {
            UInt16 zz_Return = 0;

            try
            {
                zz_Return = BitConverter.ToUInt16(this.zz_ClockSettings, (int)EClockSettingsIndex.TestingCurrentDataBlock);
            }
            catch (Exception ex)
            {
                zz_Return = 0;
                SendError(ex);
            }
            return zz_Return;
        }

        public byte GetTestingCurrentDataPage()
        {
            byte zz_Return = 0;

            try
            {
                zz_Return = this.zz_ClockSettings[(int)EClockSettingsIndex.TestingCurrentDataPage];
            }
            catch (Exception ex)
            {
                zz_Return = 0;
                SendError(ex);
            }
            return zz_Return;
        }

        public byte GetTestingDataBlocksInFile()
        {

            byte zz_Return = 0;

            try
            {
                zz_Return = this.zz_ClockSettings[(int)EClockSettingsIndex.TestingDataBlocksInFile];
            }
            catch (Exception ex)
            {
                zz_Return = 0;
                SendError(ex);
            }
            return zz_Return;
        }

        public UInt16 GetTestingMaxDataBlocksPerFile()
        {
            UInt16 zz_Return = 0;

            try
            {
                zz_Return = BitConverter.ToUInt16(this.zz_ClockSettings, (int)EClockSettingsIndex.TestingMaxDataBlocksPerFile);
            }
            catch (Exception ex)
            {
                zz_Return = 0;
                SendError(ex);
            }
            return zz_Return;
        }

        /// <summary>
        /// An aa_Index0to3 outside 0 to 3, or calling this before any response has been read,
        /// returns 0 and sends the error.
        /// </summary>
        public byte GetSpecificAddressResponse(Int32 aa_Index0to3)
        {
            byte zz_Return = 0;

            try
            {
                zz_Return = this.zz_ReadSpecificAddressResponse[aa_Index0to3];
            }
            catch (Exception ex)
            {
                zz_Return = 0;
                SendError(ex);
            }
            return zz_Return;
        }

        /// <summary>
        /// Builds a SettingsA write and resends it while the device answers FileSystemBusy. The
        /// outer loop makes up to Retries passes, each a full ContactConn with its own retries, so
        /// Retries 3 allows up to 9 attempts. An accepted response, or any rejection other than
        /// busy, ends the loop; a failed contact starts another pass. The do-while always makes at
        /// least one pass.
        /// </summary>
        public Boolean SetSettingsA(Boolean aa_IsHighTempLowAdcAlarmEnabled,
                                    Boolean aa_IsLowTempHighAdcAlarmEnabled,
                                    Boolean aa_IsSWFMode,
                                    Boolean aa_IsApplySpotsToThresholds,
                                    Boolean aa_IsLatchAlarms,
                                    Boolean aa_IsSpotReading,
                                    Boolean aa_IsNoFlashLED,
                                    UInt16 aa_HighTempLowAdcAlarmVal,
                                    UInt16 aa_LowTempHighAdcAlarmVal,
                                    UInt32 aa_SampleRate,
                                    UInt32 aa_DelayStart,
                                    string aa_LoggerTitlePart1)
        {
            Boolean zz_Return = false;

            try
            {
                aa_IsApplySpotsToThresholds = aa_IsSpotReading; //Apply spots to thresholds is apparently no longer an independant option

                byte[] zz_SendBuff = null;
                Int32 zz_SendLength = 0;

                byte[] zz_RetBuff = null;
                Int32 zz_RetLength = 0;

                if (this.zz_Protocol.SetWriteSettingsACmd(aa_IsHighTempLowAdcAlarmEnabled,
                                                          aa_IsLowTempHighAdcAlarmEnabled,
                                                          aa_IsSWFMode,
                                                          aa_IsApplySpotsToThresholds,
                                                          aa_IsLatchAlarms,
                                                          aa_IsSpotReading,
                                                          aa_IsNoFlashLED,
                                                          aa_HighTempLowAdcAlarmVal,
                                                          aa_LowTempHighAdcAlarmVal,
                                                          aa_SampleRate,
                                                          aa_DelayStart,
                                                          aa_LoggerTitlePart1,
                                                          ref zz_SendBuff, ref zz_SendLength, ref zz_RetBuff, ref zz_RetLength))
                {
                    int tries  = 0;
                    do
                    {
                        tries++;
                        if (this.ContactConn(zz_SendBuff, zz_SendLength, ref zz_RetBuff, ref zz_RetLength, true))
                        {

                            zz_Return = this.IsValidResponse(zz_RetBuff);
                            if (zz_Return)
                            {
                                // The loop is left by pushing tries past Retries; there is no
                                // break.
                                tries = this.Retries + 1;
                            }
                            else if (zz_RetBuff[(int)EBasicResponseIndex.Response] != (byte)EBasicResponseCodes.FileSystemBusy)
                            {
                                tries = this.Retries + 1;
                            }
                        }
                    } while (tries <= this.Retries);
                }
            }
            catch (Exception ex)
            {
                if (zz_Return)
                {
                    SendMemo("Array Copy error after good contact.");
                    zz_Return = false;
                }
                SendError(ex);
            }
            return zz_Return;
        }

        /// <summary>
        /// Writes the second title half and the SWF block count with one ContactConn call, and the
        /// response code decides success.
        /// </summary>
        public Boolean SetSettingsB(string aa_LoggerTitlePart2, UInt16 aa_SWFBlocks)
        {
            Boolean zz_Return = false;

            try
            {
                byte[] zz_SendBuff = null;
                Int32 zz_SendLength = 0;

                byte[] zz_RetBuff = null;
                Int32 zz_RetLength = 0;

                if (this.zz_Protocol.SetWriteSettingsBCmd(aa_LoggerTitlePart2, aa_SWFBlocks, ref zz_SendBuff, ref zz_SendLength, ref zz_RetBuff, ref zz_RetLength))
                {
                    if (this.ContactConn(zz_SendBuff, zz_SendLength, ref zz_RetBuff, ref zz_RetLength, true))
                    {
                        zz_Return = this.IsValidResponse(zz_RetBuff);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrMsg("SetSettingsB", ex);
                if (zz_Return)
                {
                    SendMemo("Array Copy error after good contact.");
                    zz_Return = false;
                }
                SendError(ex);
            }
            return zz_Return;
        }

        public Boolean SetChannelTitle(string aa_ChannelTitle)
        {
            Boolean zz_Return = false;

            try
            {
                byte[] zz_SendBuff = null;
                Int32 zz_SendLength = 0;

                byte[] zz_RetBuff = null;
                Int32 zz_RetLength = 0;

                if (this.zz_Protocol.SetWriteChannelTitleCmd(aa_ChannelTitle, ref zz_SendBuff, ref zz_SendLength, ref zz_RetBuff, ref zz_RetLength))
                {
                    if (this.ContactConn(zz_SendBuff, zz_SendLength, ref zz_RetBuff, ref zz_RetLength, true))
                    {
                        zz_Return = this.IsValidResponse(zz_RetBuff);
                    }
                }
            }
            catch (Exception ex)
            {
                if (zz_Return)
                {
                    SendMemo("Array Copy error after good contact.");
                    zz_Return = false;
                }
                SendError(ex);
            }

            return zz_Return;
        }

        /// <summary>
        /// Unlike the other writes, this method creates the reply buffer and its expected length
        /// itself, because StartStopLoggerCmd builds only the request. Success rests on contact and
        /// the echoed command byte alone, with no IsValidResponse call.
        /// </summary>
        public Boolean SetStartStopLogger(Boolean aa_IsStart)
        {
            Boolean zz_Return = false;

            try
            {
                byte[] zz_SendBuff = null;
                Int32 zz_SendLength = 0;

                byte[] zz_RetBuff = new byte[JR2KProtocolConstants.IDL_LEN_PACKET_TO_LPC];
                Int32 zz_RetLength = JR2KProtocolConstants.IDL_LEN_PACKET_TO_LPC;


                if (this.zz_Protocol.StartStopLoggerCmd(aa_IsStart, ref zz_SendBuff, ref zz_SendLength))
                {
                    zz_Return = this.ContactConn(zz_SendBuff, zz_SendLength, ref zz_RetBuff, ref zz_RetLength, true);
                }
                // Logs zz_RetLength bytes of the reply whether or not contact succeeded;
                // ContactConn restores that length to the full packet size.
                this.DebugMsg("SetStartStopLogger", "start?:" + aa_IsStart.ToString() + " result:" + zz_Return.ToString() + " response:" + BitConverter.ToString(zz_RetBuff, 0, zz_RetLength));
            }
            catch (Exception ex)
            {
                SendError(ex);
            }

            return zz_Return;
        }




        /// <summary>
        /// Clock write with the echo check; the response code then decides success.
        /// </summary>
        public Boolean SetRTClock(DateTime aa_SetTime)
        {
            Boolean zz_Return = false;

            try
            {
                byte[] zz_SendBuff = null;
                Int32 zz_SendLength = 0;

                byte[] zz_RetBuff = null;
                Int32 zz_RetLength = 0;

                if (this.zz_Protocol.SetWriteRTClockCmd(aa_SetTime, ref zz_SendBuff, ref zz_SendLength, ref zz_RetBuff, ref zz_RetLength))
                {
                    if (this.ContactConn(zz_SendBuff, zz_SendLength, ref zz_RetBuff, ref zz_RetLength, true))
                    {
                        zz_Return = this.IsValidResponse(zz_RetBuff);
                    }
                }
            }
            catch (Exception ex)
            {
                if (zz_Return)
                {
                    SendMemo("Array Copy error after good contact.");
                    zz_Return = false;
                }
                SendError(ex);
            }

            return zz_Return;
        }




        /// <summary>
        /// Write-only: success means the packet was written. No reply is read, so a rejection by
        /// the device is not visible here.
        /// </summary>
        public Boolean SetCalibration(float aa_LowVal, float aa_MidVal, float aa_HighVal, float aa_ExtVal)
        {
            Boolean zz_Return = false;

            try
            {
                byte[] zz_SendBuff = null;
                Int32 zz_SendLength = 0;
                if (this.zz_Protocol.SetCalibrationCmd(aa_LowVal, aa_MidVal, aa_HighVal, aa_ExtVal, ref zz_SendBuff, ref zz_SendLength))
                {
                    zz_Return = this.ContactConn(zz_SendBuff, zz_SendLength);
                }
            }
            catch (Exception ex)
            {
                SendError(ex);
            }

            return zz_Return;

        }

        /// <summary>
        /// Like SetCalibration, success is the write result alone.
        /// </summary>
        public Boolean SetSerialNumber(UInt32 aa_SN)
        {
            Boolean zz_Return = false;

            try
            {
                byte[] zz_SendBuff = null;
                Int32 zz_SendLength = 0;

                if (this.zz_Protocol.SetSerialNumberCmd(aa_SN, ref zz_SendBuff, ref zz_SendLength))
                {
                    zz_Return = this.ContactConn(zz_SendBuff, zz_SendLength);
                }
            }
            catch (Exception ex)
            {
                SendError(ex);
            }

            return zz_Return;
        }


        /// <summary>
        /// Write-only command with no arguments, using the same success rule as SetCalibration;
        /// SetChipErase and SetReAttachUSB follow the same pattern.
        /// </summary>
        public Boolean SetCreateTRJ()
        {
            Boolean zz_Return = false;

            try
            {
                byte[] zz_SendBuff = null;
                Int32 zz_SendLength = 0;

                if (this.zz_Protocol.SetCreateTRJCmd(ref zz_SendBuff, ref zz_SendLength))
                {
                    zz_Return = this.ContactConn(zz_SendBuff, zz_SendLength);
                }
            }
            catch (Exception ex)
            {
                SendError(ex);
            }

            return zz_Return;

        }

        public Boolean SetChipErase()
        {
            Boolean zz_Return = false;

            try
            {
                byte[] zz_SendBuff = null;
                Int32 zz_SendLength = 0;

                if (this.zz_Protocol.SetChipEraseCmd(ref zz_SendBuff, ref zz_SendLength))
                {
                    zz_Return = this.ContactConn(zz_SendBuff, zz_SendLength);
                }
            }
            catch (Exception ex)
            {
                SendError(ex);
            }

            return zz_Return;

        }

        public Boolean SetReAttachUSB()
        {
            Boolean zz_Return = false;

            try
            {
                byte[] zz_SendBuff = null;
                Int32 zz_SendLength = 0;

                if (this.zz_Protocol.SetReAttachUSBCmd(ref zz_SendBuff, ref zz_SendLength))
                {
                    zz_Return = this.ContactConn(zz_SendBuff, zz_SendLength);
                }
            }
            catch (Exception ex)
            {
                SendError(ex);
            }

            return zz_Return;

        }


        /// <summary>
        /// Adds the paths of present device interfaces of Interface_Class_Guid whose hardware ID
        /// contains one of the two VID/PID strings, ignoring case. When aa_FindThisPath is given,
        /// only a path equal to it (ignoring case) is added, and the search stops there.
        /// Enumeration ends at no-more-items, at a failed detail query, or after 1000 devices.
        /// Exceptions are swallowed, so the list may be partly filled. aa_AdapterList must not be
        /// null.
        /// </summary>
        public static void GetUSBDevicePaths(ref List<string> aa_AdapterList, string aa_FindThisPath = null)
        {
            try
            {

                IntPtr hdi = System.IntPtr.Zero;
                Guid interfaceClassGuid = Interface_Class_Guid;
                // Returns a device information set for the present interfaces of the class. It
                // must be released with SetupDiDestroyDeviceInfoList, which each exit from the
                // loop below calls.
                hdi = JR2KServices.SetupDiGetClassDevs(ref interfaceClassGuid, System.IntPtr.Zero, System.IntPtr.Zero, DIGCF_PRESENT + DIGCF_DEVICEINTERFACE);
                if (hdi != System.IntPtr.Zero)
                {



                    SP_DEVICE_INTERFACE_DATA interfaceData = new SP_DEVICE_INTERFACE_DATA();
                    SP_DEVICE_INTERFACE_DETAIL_DATA interfaceDetailData = new SP_DEVICE_INTERFACE_DETAIL_DATA();
                    SP_DEVINFO_DATA sdid = new SP_DEVINFO_DATA();

                    // The IDs to match are lowercased inside the loop before comparison with the
                    // lowercased hardware ID.
                    String sDeviceID = "Vid_04d8&Pid_0054";
                    String sDeviceID2 = "vid_04d8&pid_ef8d";

                    IntPtr zz_Value = IntPtr.Zero;

                    UInt32 devIndex = 0;
                    UInt32 regDataType;
                    UInt32 sizeBuff;
                    UInt32 nRequiredBytes;
                    UInt32 bufferSize;

                    UInt32 ctr = 0;
                    // Upper bound on the indexes tried, so the loop ends even if enumeration never
                    // reports no-more-items.
                    const UInt32 MAX_NUM_DEVICES_TO_SEARCH = 1000;

                    bool lastDevice = false;
                    while (lastDevice == false)
                    {
                        regDataType = 0;
                        sizeBuff = 0;
                        bufferSize = 0;
                        nRequiredBytes = 0;

                        // cbSize must be set before each call for SetupAPI to accept the
                        // structure.
                        interfaceData.cbSize = (uint)Marshal.SizeOf(interfaceData);
                        bool worked = JR2KServices.SetupDiEnumDeviceInterfaces(hdi, System.IntPtr.Zero, ref interfaceClassGuid, devIndex, ref interfaceData);

                        // The loop ends when the last error is no-more-items, whether or not the
                        // call itself reported failure.
                        if (!worked && Marshal.GetLastWin32Error() == (int)ERROR_NO_MORE_ITEMS)
                        {
                            JR2KServices.SetupDiDestroyDeviceInfoList(hdi);
                            lastDevice = true;
                            break;
                        }
                        else if (Marshal.GetLastWin32Error() == (int)ERROR_NO_MORE_ITEMS)
                        {
                            JR2KServices.SetupDiDestroyDeviceInfoList(hdi);
                            lastDevice = true;
                            break;
                        }

                        if (!lastDevice)
                        {
                            sdid.cbSize = (uint)Marshal.SizeOf(sdid);
                            // SetupDiEnumDeviceInfo is called with the same index, and the
                            // hardware ID of the device it returns decides the match.
                            JR2KServices.SetupDiEnumDeviceInfo(hdi, devIndex, ref sdid);


                            // Two-call pattern: the first call, with no buffer, only reports the
                            // needed size in sizeBuff; the second call fills a buffer of that
                            // size.
                            JR2KServices.SetupDiGetDeviceRegistryProperty(hdi, ref sdid, SPDRP_HARDWAREID, ref regDataType, IntPtr.Zero, 0, ref sizeBuff);
                            zz_Value = Marshal.AllocHGlobal((Int32)sizeBuff);
                            JR2KServices.SetupDiGetDeviceRegistryProperty(hdi, ref sdid, SPDRP_HARDWAREID, ref regDataType, zz_Value, sizeBuff, ref nRequiredBytes);

                            // The property is a list of NUL-separated strings. PtrToStringUni
                            // stops at the first NUL, so only the first hardware ID is tested.
                            String hardwareID = Marshal.PtrToStringUni(zz_Value);
                            Marshal.FreeHGlobal(zz_Value);
                            
                            hardwareID = hardwareID.ToLowerInvariant();
                            sDeviceID = sDeviceID.ToLowerInvariant();
                            sDeviceID2 = sDeviceID2.ToLowerInvariant();

                            // Uses Contains rather than equality, so extra text around the VID/PID
                            // pair, such as a revision suffix, still matches.
                            if (hardwareID.Contains(sDeviceID) || hardwareID.Contains(sDeviceID2))
                            {
                                interfaceDetailData.cbSize = (uint)Marshal.SizeOf(interfaceDetailData);
                                // The first detail call only reports the needed size in
                                // bufferSize; its false return is expected and ignored.
                                JR2KServices.SetupDiGetDeviceInterfaceDetail(hdi, ref interfaceData, System.IntPtr.Zero, 0, ref bufferSize, System.IntPtr.Zero);

                                IntPtr detailDataBuffer = System.IntPtr.Zero;
                                detailDataBuffer = Marshal.AllocHGlobal((Int32)(bufferSize));

                                // cbSize must be the size of the fixed header that
                                // SetupDiGetDeviceInterfaceDetail expects, not the managed struct
                                // size set above: 6 in a 32-bit process, 8 in a 64-bit one.
                                interfaceDetailData.cbSize = (uint)(IntPtr.Size == 8 ? 8 : 6);
                                Marshal.StructureToPtr(interfaceDetailData, detailDataBuffer, false);

                                // In the filled buffer, the path follows the 4-byte cbSize field,
                                // which is why it is read from offset 4. The buffer is freed right
                                // after the string is copied out.
                                if (JR2KServices.SetupDiGetDeviceInterfaceDetail(hdi, ref interfaceData, detailDataBuffer, bufferSize, System.IntPtr.Zero, System.IntPtr.Zero))
                                {

                                    // Get path to this device
                                    String pathName = Marshal.PtrToStringUni(IntPtr.Add(detailDataBuffer, 4));
                                    Marshal.FreeHGlobal(detailDataBuffer);

                                    // With a target path, non-matching paths are skipped and the
                                    // search continues. Without one, every matching device is
                                    // added.
                                    if (aa_FindThisPath != null)
                                    {
                                        if (aa_FindThisPath.ToLower() == pathName.ToLower())
                                        {
                                            aa_AdapterList.Add(pathName);
                                            lastDevice = true;
                                            JR2KServices.SetupDiDestroyDeviceInfoList(hdi);
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        aa_AdapterList.Add(pathName);
                                    }
                                }
                                else
                                {
                                    // A failed detail query ends the whole search, not just the
                                    // check of this device.
                                    JR2KServices.SetupDiDestroyDeviceInfoList(hdi);
                                    Marshal.FreeHGlobal(detailDataBuffer);
                                    lastDevice = true;
                                    break;
                                }
                            }
                            devIndex = devIndex + 1;
                            ctr++;
                            // ctr counts every index examined, matching or not. Reaching 1000
                            // frees the list, and lastDevice ends the loop.
                            if (ctr == MAX_NUM_DEVICES_TO_SEARCH)
                            {
                                JR2KServices.SetupDiDestroyDeviceInfoList(hdi);
                                lastDevice = true;
                            }
                        }
                    }
                }
            }
            catch
            {
            }
        }
    }
}
