using System;
using System.Text;

namespace ACR.JR2K
{
    /// <summary>
    /// Little-endian readers and writers over byte arrays. Each call advances ptr by the bytes it
    /// used, so fields can be read or written in sequence. Running past the end throws, and ptr may
    /// already be partly advanced.
    /// </summary>
    public static class ByteHelperFunctions
    {
        #region byte buffer getting

        /// <summary>
        /// get a ushort from a buffer
        /// </summary>
        /// <param name="b">the buffer</param>
        /// <param name="ptr">the start area </param>
        /// <returns>the value</returns>
        public static ushort Get2Byte(byte[] b, ref int ptr)
        {
            // The low byte comes first, and C# evaluates operands left to right, so the ptr++
            // order is fixed. For example, {0x34, 0x12} gives 0x1234.
            ushort s = (ushort)(b[ptr++] + (b[ptr++] << 8));
            return (s);
        }

        public static uint Get4Byte(byte[] b, ref int ptr)
        {
            // A top byte of 0x80 or more makes the int sum negative. The unchecked cast to uint
            // keeps the bit pattern, so {0,0,0,0x80} gives 0x80000000.
            uint s = (uint)(b[ptr++] + (b[ptr++] << 8) + (b[ptr++] << 16) + (b[ptr++] << 24));
            return (s);
        }

        public static ulong Get8Byte(byte[] b, ref int ptr)
        {
            // The upper bytes are shifted as ulong, because an int shift of 32 or more would wrap
            // around.
            ulong s = (ulong)(b[ptr++] + ((ulong)b[ptr++] << 8) + ((ulong)b[ptr++] << 16) 
            + ((ulong)b[ptr++] << 24) + ((ulong)b[ptr++] << 32) + ((ulong)b[ptr++] << 40)
            + ((ulong)b[ptr++] << 48) + ((ulong)b[ptr++] << 56) );
            return (s);
        }

        /// <summary>
        /// The 16 bytes become 32 hex digits, and the Guid string constructor takes them in written
        /// order. For example, bytes 00 11 22 33 ... give "00112233-...". new Guid(byte[]) would
        /// instead read the first three groups little-endian.
        /// </summary>
        public static Guid GetGUID(byte[] b, ref int ptr)
        {
            byte[] newb = new byte[16];
            System.Buffer.BlockCopy(b, ptr, newb, 0, 16); // 16-byte guid
            ptr += 16; // as a 32char hex string
            return new Guid(ToHex(newb));
        }

        /// <summary>
        /// Upper-case hex, two characters per byte, high nibble first. An empty array gives "".
        /// </summary>
        public static string ToHex(byte[] b)
       {
          char[] a={'0','1','2','3','4','5','6','7','8','9','A','B','C','D','E','F'};
          string s="";
          for(int x=0;x<b.Length;x++)
          {
            s+=a[b[x]>>4];
            s+=a[b[x]&0xf];
          }
          return s;
       }

        public static float GetSingle(byte[] b, ref int ptr)
        {
            // BitConverter uses machine byte order, which is little-endian on x86 and x64 Windows.
            float s = System.BitConverter.ToSingle(b, ptr);
            ptr += 4;
            return s;
        }
        public static double GetDouble(byte[] b, ref int ptr)
        {
            double s = System.BitConverter.ToDouble(b, ptr);
            ptr += 8;
            return s;
        }

        /// <summary>
        /// get a tagged BCD date/time (seconds, minutes, hours, day, month, year);
        /// returns the current UTC time if the bytes are not a valid date
        /// </summary>
        /// <param name="b"></param>
        /// <param name="ptr"></param>
        /// <returns></returns>
        public static DateTime GetBCDDate8(byte[] b, ref int ptr)
        {
            try
            {
                // The tag byte is skipped without being checked.
                ptr += 1; // skip tag

                int seconds = GetBCD(b[ptr++]);
                int minutes = GetBCD(b[ptr++]);
                int hours = GetBCD(b[ptr++]);
                int dayOfMonth = GetBCD(b[ptr++]);
                int month = GetBCD(b[ptr++]);

                // The year is two BCD bytes, low pair first, so 0x34 then 0x12 give 1234. A bad
                // field or short buffer falls to the catch, with ptr advanced by whatever was
                // read.
                return new DateTime(GetBCD(b[ptr++]) + 100* GetBCD(b[ptr++]), month, dayOfMonth, hours,minutes,seconds);
            }
            catch
            {
                return (DateTime.UtcNow);
            }
        }

        /// <summary>
        /// Decodes one packed BCD byte, high nibble as tens. For example, 0x59 gives 59.
        /// </summary>
        public static int GetBCD(byte b) { return (b & 0xf) + 10 * (b >> 4); }

        /// <summary>
        /// Parses an OLE Automation date from the bytes; returns the current time on failure
        /// </summary>
        /// <param name="b"></param>
        /// <param name="ptr"></param>
        /// <returns></returns>
        public static DateTime GetOADate(byte[] b, ref int ptr)
        {
            // On failure the result is local Now. If fewer than 8 bytes remain, ptr does not move.
            // If the double is outside the OLE Automation range, ptr has already moved 8.
            DateTime utc = DateTime.Now;
            try
            {
                double ol = BitConverter.ToDouble(b, ptr);
                ptr += 8;
                utc = DateTime.FromOADate(ol);

            }
            catch(Exception )
            {
                utc = DateTime.Now;

            }
             
            return utc;
        }

        /// <summary>
        /// Reads 10 bytes: a 2-byte millisecond count, then second, minute, hour, day, month, a
        /// 2-byte year and one skipped byte. The result is marked as UTC.
        /// </summary>
        public static DateTime GetPCTime(byte[] b, ref int ptr)
        {
            int year=0;
            int month=0 ;
            int day = 0;
            int hour = 0;
            int minutes = 0;
            int sec = 0;
            int milsec = 0;

            //get the pc time and just keep it as GMT
            DateTime dt = DateTime.Now;
            try
            {
                milsec = b[ptr++];
                milsec += b[ptr++] << 8;
                sec = b[ptr++];
                minutes = b[ptr++];
                hour = b[ptr++];
                day = b[ptr++];
                month = b[ptr++];
                year = b[ptr++];
                year += b[ptr++] << 8;
                ptr++;
                dt = new DateTime(year, month, day, hour, minutes, sec, milsec,DateTimeKind.Utc);
            }
            catch (Exception e)
            {
                // Invalid fields are rethrown wrapped in a new exception. By then ptr has already
                // advanced.
                throw new Exception("GetPCTime", e);
            }

            return dt;
        }

        /// <summary>
        /// Get a 16-bit (unicode) string from the buffer.
        /// Reading stops at a null character; if length is given (in characters)
        /// it limits the read, otherwise the rest of the buffer is used.
        /// start is always advanced by the full field size.
        /// </summary>
        /// <param name="b"></param>
        /// <param name="start"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public static string GetString16(byte[] b, 
            ref int start , 
            int length = -1)
        {
            string s = "";
            int i = 0;
            int blen = b.Length;
            int c = 0;
            int idxb = start;
           
            
            // length counts characters, so the field is 2*length bytes; for example, length 16
            // spans 32 bytes. The field is cut to the whole characters left in the buffer.
            if (length > -1) 
                blen =  length; /* set to the defined buffer length marking the end of the 
                    string, as this must be a string buffer specifier in the packet structure
                    in C code and thus defines the space from start */
            if ((start + blen * 2) > b.Length) 
                blen = (b.Length - start) / 2; // don't exceed the buffer end

            for (i = 0; i < blen; i++)
            {
                c = b[idxb++] ;
                c += b[idxb++] << 8;
                if (c == 0)
                    break; 
                // Each 16-bit unit is appended as a single char, low byte first.
                s +=  ((char)c).ToString();
            }
            // start moves by the whole field even when a null ended the text early, which keeps
            // the following fields aligned.
            start += blen*2;

            return s;
        }



        /// <summary>
        /// Reads one byte per character, mapping each byte straight to the char of the same code,
        /// not decoding UTF-8. Reading stops at a null or at the end of the field.
        /// </summary>
        public static string GetString(byte[] b, 
            ref int start , 
            int length = -1)
        {
            string s = "";
            int i, cnt;
            
            if ( length == -1 ) 
                cnt = b.Length;
            else cnt = start + length; /* set to the defined buffer length marking the end of the 
                    string, as this must be a string buffer specifier in the packet structure
                    in C code and thus defines the space from start */
            if (cnt > b.Length) 
                cnt = b.Length; // don't exceed the buffer end
            if (start >= 0)
            {
                for (i = start; i < cnt; i++)
                {
                    byte c = b[i];
                    if (c == 0)
                        break;
                    s += ((char)c).ToString();
                }
            }
            // Only a positive length advances start; with the default of -1, start stays put. A
            // negative start reads nothing.
            if (length > 0) 
                start += length; // move length, useful for fixed length fields
            return s;
        }


        #endregion

        #region No stream packing, put it into the buffer

        /// <summary>
        /// return the BCD byte for a value from 0 to 99
        /// </summary>
        /// <param name="v"></param>
        /// <returns></returns>
        public static byte SetBCD(int v)
        {
            // v must be 0-99 to give valid BCD. For example, 59 gives 0x59.
            byte a, b;
            a = (byte)(v / 10);
            b = (byte)(v % 10);
            return (byte)((a << 4) | b);
        }


        public static void Write2Byte(byte[] b, ref int ptr, ushort v)
        {
            b[ptr++] = (byte)(v);
            b[ptr++] = (byte)(v >> 8);
        }

        public static void Write4Byte(byte[] b, ref int ptr, uint v)
        {
            b[ptr++] = (byte)(v);
            b[ptr++] = (byte)(v >> 8);
            b[ptr++] = (byte)(v >> 16);
            b[ptr++] = (byte)(v >> 24);
        }

        public static void Write8Byte(byte[] b, ref int ptr, ulong v)
        { 
            b[ptr++] = (byte)(v);
            b[ptr++] = (byte)(v >> 8);
            b[ptr++] = (byte)(v >> 16);
            b[ptr++] = (byte)(v >> 24);
            b[ptr++] = (byte)(v >> 32);
            b[ptr++] = (byte)(v >> 40);
            b[ptr++] = (byte)(v >> 48);
            b[ptr++] = (byte)(v >> 56);
        }

        public static void WriteSingle(byte[] b, ref int ptr, float v)
        {
            // Uses machine byte order, the same as GetSingle and GetDouble, so values round-trip.
            byte[] buf = BitConverter.GetBytes(v);
            for (int i = 0; i < 4; i++) b[ptr++] = buf[i];
            
        }
        public static void WriteDouble(byte[] b, ref int ptr, double v)
        {
            byte[] buf = BitConverter.GetBytes(v);
            for (int i = 0; i < 8; i++) b[ptr++] = buf[i];
        }
        /// <summary>
        /// write the null-padded string of length bytes;
        /// </summary>
        /// <param name="b"></param>
        /// <param name="ptr"></param>
        /// <param name="Length"></param>
        /// <param name="s"></param>
        public static void WriteString(byte[] b, ref int ptr, int Length, String s, bool isUnicode = false)
        {
            int i;

            // Always writes exactly Length bytes, cutting the string short or padding it with
            // nulls. A string that fills the field leaves no terminating null.
            if (isUnicode == true)
            {
                // In Unicode mode Length is in bytes. Each char is written low byte first.
                if ((Length % 2) == 1)
                    throw new  ArgumentException("Must be even number of bytes", "Length");
                for (i = 0; i < Length / 2; i++)
                {
                    char c;
                    if (i < s.Length)          // still in string proper
                        c = s[i];
                    else c = (char)0; // always maintain the null character at the end of the buffer

                    b[ptr++] = (byte)(c);
                    b[ptr++] = (byte)(c >> 8);
                }
            }
            else
            {
                for (i = 0; i < Length; i++)
                {
                    if (i < s.Length)          // still in string proper
                        b[ptr++] = (byte)s[i];
                    else b[ptr++] = (byte)0; // always maintain the null character at the end of the buffer
                }
            }
        }

        /// <summary>
        /// Uses the same layout as GetBCDDate8. The tag byte is stepped over rather than written,
        /// so the caller must fill it in. Year 1234 is written as 0x34 then 0x12.
        /// </summary>
        public static void WriteBCDDatetime(ref byte[] b, ref int ptr, DateTime dt)
        {
            ptr += 1; // tag!
            
            b[ptr++] = SetBCD(dt.Second);
            b[ptr++] = SetBCD(dt.Minute);
            b[ptr++] = SetBCD(dt.Hour);
            b[ptr++] = SetBCD(dt.Day);
            b[ptr++] = SetBCD(dt.Month);
            b[ptr++] = SetBCD(dt.Year % 100);
            b[ptr++] = SetBCD(dt.Year / 100);
        }
        #endregion
     }
}
