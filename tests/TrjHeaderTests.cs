/*
 * Builds raw header bytes by hand and reads them back through ByteHelperFunctions, whose readers
 * advance a shared ref offset past each field they decode. The first test decodes a two-byte
 * number, a four-byte number and an eight-byte BCD date, then writes a date and decodes it again.
 * The second test checks what happens with an impossible date.
 */
using System;
using ACR.JR2K;
using Xunit;

namespace JR2K.Tests
{
    /// <summary>
    /// The TRJ header fields as the download and open jobs decode them through ByteHelperFunctions.
    /// </summary>
    public class TrjHeaderTests
    {
        [Fact]
        public void DecodesSerialNumberAndBcdDatesOfTheHeader()
        {
            byte[] header = new byte[44];
            header[14] = 0x07; header[15] = 0x00;                               // alt number
            header[16] = 0x45; header[17] = 0x23; header[18] = 0x01; header[19] = 0x00; // serial
            byte[] first = { 0x01, 0x59, 0x30, 0x23, 0x31, 0x12, 0x26, 0x20 };   // tag, 23:30:59 31-12-2026
            Array.Copy(first, 0, header, 28, first.Length);
            int ptr = 14;

            Assert.Equal(7, ByteHelperFunctions.Get2Byte(header, ref ptr));
            // The pointer has moved from 14 to 16. The bytes 45 23 01 00 read least significant
            // first give 0x12345.
            Assert.Equal(0x12345u, ByteHelperFunctions.Get4Byte(header, ref ptr));
            ptr = 28;
            Assert.Equal(new DateTime(2026, 12, 31, 23, 30, 59), ByteHelperFunctions.GetBCDDate8(header, ref ptr));
            // The BCD date takes eight bytes, so the pointer moves from 28 to 36.
            Assert.Equal(36, ptr);

            byte[] written = new byte[8];
            ptr = 0;
            // The writer advances ptr as it fills the array, so ptr is reset to 0 before the bytes
            // are read back.
            ByteHelperFunctions.WriteBCDDatetime(ref written, ref ptr, new DateTime(1999, 2, 3, 4, 5, 6));
            ptr = 0;
            Assert.Equal(new DateTime(1999, 2, 3, 4, 5, 6), ByteHelperFunctions.GetBCDDate8(written, ref ptr));
        }

        [Fact]
        public void InvalidBcdDateFallsBackToNow()
        {
            byte[] bad = { 0x01, 0x00, 0x00, 0x00, 0x01, 0x13, 0x26, 0x20 };  // month 13
            int ptr = 0;
            DateTime decoded = ByteHelperFunctions.GetBCDDate8(bad, ref ptr);
            // The fallback must fall within one minute of UtcNow, which leaves room for the time
            // the test takes to run.
            Assert.InRange(decoded, DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow.AddMinutes(1));
        }
    }
}
