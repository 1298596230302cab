/*
 * Adapts the ProtocolBase interface to a connection driven elsewhere and supplies static helpers
 * for a binary field format. State is read live from the connection rather than from the state
 * field, the lifecycle and request methods do nothing, and Update only pumps the connection.
 * EncodeCommand and SplitFields are inverse operations over a command byte followed by UTF-8
 * fields separated by 0xff, built on the hand-written EncodeUtf8 and DecodeUtf8.
 */
using System;
using System.Collections;
using UnityEngine;
using System.Text;
using AppCore;
using AdLoading;
using Audio;

namespace AdLoading
{
    using Command = NetworkCommand;

    public class HttpProtocol : ProtocolBase
    {
        public HttpProtocol(Connection networkConnection, string hostname, int port) : base(networkConnection, hostname, port)
        {
        }

        public override void Initialize()
        {
        }

        public override void Close()
        {
        }

        /// <summary>
        /// Overrides the virtual state so that the base IsConnected, IsConnecting and IsRetryState
        /// follow the connection. RETRYABLE is never produced, and an unlisted connection state
        /// throws.
        /// </summary>
        public override ProtocolState GetState()
        {
            switch (Connection.GetState())
            {
                case ConnectionState.DISCONNECTED:
                    return ProtocolState.IDLE;
                case ConnectionState.CONNECTING:
                    return ProtocolState.CONNECTING;
                case ConnectionState.CONNECTED:
                    return ProtocolState.CONNECTED;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public override void ProcessResponse(byte[] buffer)
        {
        }

        public override void Open(bool reconnect)
        {
        }

        public override void Retry()
        {
        }

        public override void Enqueue(Request req)
        {
        }

        public override void Update()
        {
            // GetConnection here is the base accessor, not a sender.
            GetConnection().Update();
        }


        /// <summary>
        /// builds a utf8 binary string of the command byte followed by the 0xff separated arguments
        /// </summary>
        public static byte[] EncodeCommand(byte num, ArrayList array)
        {
            // Each element is turned into text with ToString, so a null element throws.
            var arr = new string[array.Count];
            for (var i = 0; i < arr.Length; i++)
                arr[i] = array[i].ToString();
            return EncodeCommand(num, arr);
        }

        /// <summary>
        /// UTF8 decoder
        /// </summary>
        /// <param name="utf8Bytes">UTF8 bytes</param>
        /// <returns>.NET UTF16 string</returns>
        public static string DecodeUtf8(byte[] utf8Bytes, int index, int count)
        {

            var utf16String = new StringBuilder();

            // Reading utf-8 sequences...
            for (var i = index; i < index + count; i++)
            {
                // Only one-, two- and three-byte sequences are decoded; a byte that starts none of
                // these, or a sequence cut off at the end of the range, is dropped without output.
                var b1 = utf8Bytes[i] & 0xff;

                if (b1 <= 127)
                {
                    utf16String.Append((char)b1);
                }
                else if (((b1 & 0xe0) == 0xc0) && i + 1 < index + count)
                {
                    var b2 = utf8Bytes[i + 1] & 0xff;
                    // Example: 0xC3 0xA9 gives (0x03 << 6) | 0x29 = 0xE9, the character é.
                    var convertedChar = (((b1 & 0x1f) << 6) | (b2 & 0x3f));
                    utf16String.Append((char)convertedChar);
                    i += 1;
                }
                else if (((b1 & 240) == 224) && i + 2 < index + count)
                {
                    var b2 = utf8Bytes[i + 1] & 0xff;
                    var b3 = utf8Bytes[i + 2] & 0xff;
                    // Three-byte sequences combine 4 + 6 + 6 bits into one UTF-16 unit; four-byte
                    // forms are not handled.
                    var convertedChar = (((b1 & 0x0f) << 12) | ((b2 & 0x3f) << 6) | (b3 & 0x3f));
                    utf16String.Append((char)convertedChar);
                    i += 2;
                }
            } // for

            return utf16String.ToString();
        }

        /// <summary>
        /// converts utf16 string to utf8 byte array
        /// </summary>
        public static byte[] EncodeUtf8(string s)
        {
            var stringLength = s.Length;
            // Three bytes per char is the most this encoder writes, so the buffer is large enough;
            // it is trimmed to the used length below.
            var utf8Bytes = new byte[s.Length * 3];

            var utf8EncodedByteCount = 0;

            for (var i = 0; i < stringLength; i++)
            {
                // Each UTF-16 unit is encoded on its own, so a surrogate pair becomes two
                // three-byte sequences. Output bytes never reach 0xfe or 0xff, which keeps the
                // markers used by EncodeCommand distinct from field data.
                var charCode = s[i];
                if ((charCode <= 0x7F))
                {
                    // 7 BIT
                    utf8Bytes[utf8EncodedByteCount] = ((byte)charCode);
                    utf8EncodedByteCount++;
                }
                else if ((charCode <= 0x7FF))
                {
                    // 11 BIT
                    utf8Bytes[utf8EncodedByteCount] = ((byte)((charCode >> 6) & 0x1f | 0xc0));
                    // Example: é (0xE9) gives 0xC0 | 0x03 = 0xC3 and then 0x80 | 0x29 = 0xA9.
                    utf8Bytes[utf8EncodedByteCount + 1] = ((byte)((charCode & 0x3f) | 0x80));
                    utf8EncodedByteCount = utf8EncodedByteCount + 2;
                }
                else
                {
                    // 16 BIT
                    utf8Bytes[utf8EncodedByteCount] = ((byte)(((charCode >> 12) & 15) | 0xe0));
                    utf8Bytes[utf8EncodedByteCount + 1] = ((byte)(((charCode >> 6) & 63) | 0x80));
                    utf8Bytes[utf8EncodedByteCount + 2] = ((byte)((charCode & 63) | 0x80));
                    utf8EncodedByteCount = utf8EncodedByteCount + 3;
                }
            }

            var b = new byte[utf8EncodedByteCount];
            Array.Copy(utf8Bytes, 0, b, 0, utf8EncodedByteCount);

            return b;
        }

        /// <summary>
        /// Splits a binary string with a leading command byte and fields separated by 0xff into a string array
        /// </summary>
        public static string[] SplitFields(byte[] data)
        {
            // Byte 0 is the command byte and is never decoded.
            var len = data.Length;
            if (len < 2)
                return new string[0];  // empty list

            // A lone 0xfe after the command byte is the marker EncodeCommand writes for one empty
            // field, distinguishing it from no fields.
            if ((len == 2) && (data[1] == 0xfe))
                return new string[] {
									String.Empty
								}; // header with empty field
            // The field count is the delimiter count plus one. Example: {5, 0x61, 0xff, 0x62}
            // gives ["a", "b"], and {5, 0xff} gives two empty strings.
            var count = 1;
            for (var i = 1; i < len; i++)
                if (data[i] == 0xff) count++;
            var array = new string[count];

            count = 0;
            int ofs = 1, i1;
            for (i1 = 1; i1 < len; i1++)
            {
                if (data[i1] != 0xff) continue;
                array[count++] = DecodeUtf8(data, ofs, i1 - ofs);
                ofs = i1 + 1;
            }
            // The bytes after the last delimiter form the final field.
            array[count] = DecodeUtf8(data, ofs, i1 - ofs);
            return array;
        }

        protected new string SendCommand(Command command)
        {
            return string.Empty;
        }

        private static byte[] EncodeCommand(byte num, string[] fields)
        { // array-safe implode to utf8 binary string

            // Zero fields encode as just the command byte, and one empty field as the command byte
            // plus 0xfe, mirroring the special cases in SplitFields.
            switch (fields.Length)
            {
                case 0:
                    return new[] { num };
                case 1 when fields[0].Length == 0:
                    return new[] { num, (byte)0xfe };
            }

            // calculate length
            var array = new byte[fields.Length][];
            var length = 0;
            int i, j;
            // Example: ["ab", "c"] gives 2 + 1 + 1 delimiter = 4, so the result is 5 bytes: num,
            // 0x61, 0x62, 0xff, 0x63.
            for (i = 0; i < fields.Length; i++)
            {
                array[i] = EncodeUtf8(fields[i]);
                if (i != 0) ++length;
                length += array[i].Length;
            }

            // copy data and 0xff delimiters
            var r = new byte[1 + length];
            r[0] = num;
            var ofs = 1;
            for (i = 0; i < fields.Length; i++)
            {
                if (i != 0)
                {
                    r[ofs] = 0xff;
                    ++ofs;
                }

                j = array[i].Length;
                Array.Copy(array[i], 0, r, ofs, j);
                ofs += j;
            }
            return r;
        }
    }
}
