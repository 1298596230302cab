/*
 * Performs one HTTP/1.1 GET or POST over a raw TCP socket with asynchronous callbacks, for callers
 * that poll IsDone and then read Error or ResponseBody. Start checks the scheme, builds the
 * request bytes and connects. OnConnected sends, OnSent starts receiving, and each OnReceived
 * appends to received, parses the header block once it is complete, then tries to finish the body
 * by Content-Length or by chunked decoding. Every failure goes through Fail, which sets both
 * errorMessage and done, so IsDone is true on error as well as on success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using AppCore;
using UnityEngine;

namespace AdLoading
{
    public class SimpleHttpRequest : MagicWww
    {
        /// <summary>
        /// Per-read scratch buffer; each read is copied into received before the next read starts.
        /// </summary>
        private readonly byte[] receiveBuffer = new byte[65536];
        /// <summary>
        /// All bytes received so far, header and body, reallocated on every read.
        /// </summary>
        private byte[] received;
        private bool failureLogged;

        private byte[] body;
        private int chunkOffset;
        private List<byte[]> chunks;
        private List<IPAddress> addresses;
        private Socket socket;
        private string errorMessage;
        private bool done;
        private Dictionary<string, string> headers;
        /// <summary>
        /// Index in received where the body starts, set when the header block is found.
        /// </summary>
        private int bodyOffset;
        private UriBuilder requestUri;
        private byte[] requestData;

        /* public API */

        public SimpleHttpRequest() {}

        public byte[] ResponseBody()
        {
            return body;
        }

        public string Error()
        {
            CheckFailure();

            return errorMessage;
        }

        public bool IsDone()
        {
            CheckFailure();

            return done;
        }

        public void Start(string uri, byte[] data)
        {
            this.requestUri = new UriBuilder(uri);
            // Only plain http is accepted; other schemes fail before any socket is created.
            if (!requestUri.Scheme.Equals("http", StringComparison.OrdinalIgnoreCase))
            {
                Fail("invalid uri scheme " + uri);
                return;
            }
            BuildRequest(data);

            if (socket != null)
            {
                GameLog.LogWarning("request already started", null);
                return;
            }

            addresses = new List<IPAddress>();

            try
            {
                // The host must be a literal IP address; a host name makes Parse throw, which
                // fails the request.
                addresses.Add(IPAddress.Parse(requestUri.Host));
            }
            catch (Exception e)
            {
                Fail(e.GetType().Name + ": " + e.Message);
                return;
            }

            ConnectNext();
        }

        public void Start(string host)
        {
            Start(host, null);
        }

        private void ConnectNext()
        {
            // Takes the next address and connects over IPv4 TCP; OnConnected calls this again
            // while addresses remain.
            var address = addresses[0];
            addresses.RemoveAt(0);
            var endpoint = new IPEndPoint(address, requestUri.Port);

            socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            socket.BeginConnect(endpoint, OnConnected, null);
        }

        private string ReadHeaderBlock()
        {
            // The header block ends at the first blank line. Example: with "\r\n\r\n" at index
            // 100, bytes 0 to 99 are the header text and the body starts at 104.
            var l = FindBytes("\r\n\r\n", received);
            if (l < 0)
                return null;

            var b1 = new byte[l];
            Array.Copy(received, b1, l);

            bodyOffset = l + 4;

            return Encoding.ASCII.GetString(b1);
        }

        /// <summary>
        /// Naive scan from offset that returns the first match index, or -1, including when data is
        /// shorter than the pattern.
        /// </summary>
        private int FindBytes(string substr, byte[] data, int offset = 0)
        {
            var b = Encoding.ASCII.GetBytes(substr);

            for (var i = offset; i <= data.Length - b.Length; i++)

                if (!b.Where((byte t, int t1) => data[i + t1] != t).Any())
                    return i;
            return -1;
        }

        private void BuildRequest(byte[] data)
        {
            var request = new StringBuilder();
            if (data == null)
            {
                // The request line carries the full URI; the Host header includes the port only
                // when it is not 80.
                request.Append("GET ");
                request.Append(requestUri.Uri);
                request.Append(" HTTP/1.1\r\nHost: ");
                request.Append(requestUri.Host);

                if (requestUri.Port != 80)
                {
                    request.Append(":");
                    request.Append(requestUri.Port);
                }

                request.Append("\r\n\r\n");
                var header = Encoding.ASCII.GetBytes(request.ToString());

                requestData = new byte[header.Length];

                Array.Copy(header, 0, requestData, 0, header.Length);
            }
            else
            {
                request.Append("POST ");
                request.Append(requestUri.Uri);
                request.Append(" HTTP/1.1\r\nHost: ");
                request.Append(requestUri.Host);
                if (requestUri.Port != 80)
                {
                    request.Append(":");
                    request.Append(requestUri.Port);
                }

                request.Append("\r\n");
                // Posted data follows the header as form-encoded bytes, with Content-Length set to
                // its byte count.
                request.Append("Content-Type: application/x-www-form-urlencoded\r\n");
                request.Append("Content-Length: ");
                request.Append(data.Length);
                request.Append("\r\n\r\n");

                var header = Encoding.ASCII.GetBytes(request.ToString());

                requestData = new byte[header.Length + data.Length];
                Array.Copy(header, 0, requestData, 0, header.Length);
                Array.Copy(data, 0, requestData, header.Length, data.Length);
            }

            LogRaw(requestData);
        }

        private void CheckFailure()
        {
            // A failure is logged once, on the first Error or IsDone call after it, together with
            // any raw bytes received.
            if (errorMessage != null && !failureLogged)
            {
                failureLogged = true;

                if (received != null)
                    LogRaw(received);

                GameLog.Log(LogCat.NETWORK, "MagicWww request failed, error = " + errorMessage);
            }
        }

        private static void LogRaw(byte[] lines)
        {
            var start = 0;
            // Logs in 512-byte pieces. Example: 1100 bytes are logged as 512, 512 and 76; an empty
            // array still logs one empty piece.
            var j = 512;
            do
            {
                var buffer = new byte[j >= lines.Length - start ? lines.Length - start : j];
                Array.Copy(lines, start, buffer, 0, buffer.Length);
                GameLog.A(LogCat.NETWORK_RAW, Encoding.ASCII.GetString(buffer));
                start += j;
            } while (start < lines.Length);
        }

        private void OnConnected(IAsyncResult result)
        {
            try
            {
                socket.EndConnect(result);
                // If the socket is not connected, the next address is tried, and the request fails
                // when none remain.
                if (socket.Connected)
                    socket.BeginSend(requestData, 0, requestData.Length, SocketFlags.None, OnSent, null);
                else if (addresses.Count == 0)
                    Fail("Unable to connect to host");
                else
                    ConnectNext();
            }
            catch (Exception e)
            {
                Fail("Unable to connect to host, " + e.GetType().Name + ": " + e.Message);
            }
        }

        private void OnReceived(IAsyncResult result)
        {
            try
            {
                var l = socket.EndReceive(result);
                // A read of zero bytes means the peer closed the stream before the response was
                // complete.
                if (l > 0)
                {
                    byte[] lines;
                    if (received == null)
                    {
                        lines = new byte[l];
                    }
                    else
                    {
                        lines = new byte[received.Length + l];
                        Array.Copy(received, 0, lines, 0, received.Length);
                    }

                    // New bytes go at the end of the enlarged array, after the earlier data.
                    Array.Copy(receiveBuffer, 0, lines, lines.Length - l, l);

                    received = lines;

                    // Headers are parsed at most once. Until the blank line arrives ProcessHeader
                    // returns without setting headers, and a failure there stops further reads.
                    if (headers == null)
                    {
                        ProcessHeader();
                        if (errorMessage != null)
                            return;
                    }
                    if (headers != null)
                        ProcessBody();
                    // Reading continues until ProcessBody sets done.
                    if (!done)
                        socket.BeginReceive(receiveBuffer, 0, receiveBuffer.Length, SocketFlags.None, OnReceived, null);
                }

                else if (errorMessage == null)
                {
                    Fail("not all data received");
                }
            }
            catch (Exception e)
            {
                Fail("Unable to receive from host, " + e.GetType().Name + ": " + e.Message);
            }
        }

        private void OnSent(IAsyncResult result)
        {
            try
            {
                var l = socket.EndSend(result);
                // Receiving starts only if the whole request went out in one send.
                if (l == requestData.Length)
                {
                    socket.BeginReceive(receiveBuffer, 0, receiveBuffer.Length, SocketFlags.None, OnReceived, null);
                }
                else
                {
                    Fail("Not all data sent to host " + l + "/" + requestData.Length);
                }
            }
            catch (Exception e)
            {
                Fail("Unable to send to host, " + e.GetType().Name + ": " + e.Message);
            }
        }

        private Dictionary<string, string> ParseHeaders(string s, int offset)
        {
            var str = s.Substring(offset);
            var d = new Dictionary<string, string>();
            // Each line must split on ": " into exactly two parts, or the whole block is rejected.
            // A repeated name keeps its last value, and keys keep their case, matched exactly in
            // ProcessBody.
            var lines = str.Split(new[] {"\r\n"}, StringSplitOptions.None);
            foreach (var line in lines)
            {
                var l = line.Split(new[] {": "}, StringSplitOptions.None);
                if (l == null || l.Length != 2)
                    return null;
                d[l[0]] = l[1];
            }
            return d;
        }

        private bool ParseStatusLine(string statusLine, out int statusCode, out int offset)
        {
            offset = -1;
            statusCode = -1;
            // Example: "HTTP/1.1 200 OK\r\n..." has spaces at 8 and 12, so the code is parsed from
            // "200", and offset points just past the first "\r\n", where the header lines start.
            if (!statusLine.StartsWith("HTTP/"))
                return false;
            var i = statusLine.IndexOf(' ');
            if (i < 0)
                return false;
            var j = statusLine.IndexOf(' ', i + 1);
            if (j < 0)
                return false;

            // Parsed in base 10; a negative result rejects the status line.
            statusCode = GameLog.ParseInt(statusLine.Substring(i + 1, j - i - 1), -1, 10);
            if (statusCode < 0)
                return false;

            offset = statusLine.IndexOf("\r\n", j + 1);
            if (offset < 0)
                return false;
            offset = offset + 2;
            return true;
        }

        private void Fail(string s)
        {
            // done is set together with the message so that polling callers stop waiting on
            // failure.
            errorMessage = s;
            done = true;
        }

        private string AsciiString(byte[] data, int offset, int length)
        {
            var l = new byte[length];
            Array.Copy(data, offset, l, 0, length);
            return Encoding.ASCII.GetString(l);
        }

        private void ProcessBody()
        {
            var chunked = false;
            string header;
            // Chunked encoding takes priority over Content-Length, and only the exact value
            // "chunked" selects it.
            if (headers.TryGetValue("Transfer-Encoding", out header) && header.Equals("chunked"))
                chunked = true;

            if (chunked)
            {
                ProcessChunkedBody();
                return;
            }

            string contentLength;
            if (!headers.TryGetValue("Content-Length", out contentLength))
            {
                Fail("missing http header Content-Length");
                return;
            }

            var pos = GameLog.ParseInt(contentLength, -1, 10);
            if (pos < 0)
            {
                Fail("invalid Content-Length");
                return;
            }

            // Completes once at least Content-Length bytes follow the header; the body then takes
            // every byte after bodyOffset.
            if (received.Length >= pos + bodyOffset)
            {
                socket.Close();
                body = new byte[received.Length - bodyOffset];
                Array.Copy(received, bodyOffset, body, 0, body.Length);
                done = true;
            }
        }

        private void ProcessChunkedBody()
        {
            // chunkOffset persists between reads, so chunks already parsed are not parsed again
            // when more data arrives.
            if (chunks == null)
            {
                chunks = new List<byte[]>();
                chunkOffset = bodyOffset;
            }

            while (true)
            {
                // Each chunk is a hex size line, CRLF, the data and another CRLF, so a complete
                // chunk needs i + 4 + len bytes. Example: "5\r\nhello\r\n" at offset 0 gives i =
                // 1, data at 3 to 7, and the next chunk at 1 + 5 + 4 = 10.
                var i = FindBytes("\r\n", received, chunkOffset);
                if (i < 0)
                    return;

                var str = AsciiString(received, chunkOffset, i - chunkOffset);

                var len = GameLog.ParseInt(str, -1, 16);
                // A size of zero ends the body, and bytes after it are not read. A negative parse
                // result, like a chunk not yet fully received, ends this pass without failing.
                if (len == 0)
                    break;
                if (len < 0)
                    return;

                if ((i + 4 + len) > received.Length)
                    return;

                var t = new byte[len];
                Array.Copy(received, i + 2, t, 0, len);
                chunks.Add(t);

                chunkOffset = i + len + 4;
            }

            // Chunks are joined into one body array in arrival order.
            socket.Close();
            var length = 0;
            foreach (var chunk in chunks)
                length += chunk.Length;
            body = new byte[length];

            var start = 0;
            foreach (var chunk in chunks)
            {
                Array.Copy(chunk, 0, body, start, chunk.Length);
                start += chunk.Length;
            }

            chunks = null;
            done = true;
        }

        private void ProcessHeader()
        {
            var statusLine = ReadHeaderBlock();
            if (statusLine == null)
                return;

            int offset;
            int statusCode;
            if (!ParseStatusLine(statusLine, out statusCode, out offset))
            {
                Fail("server response is no valid HTTP");
                return;
            }

            // Any status other than 200, including redirects, fails the request.
            if (statusCode != 200)
            {
                Fail("http request failed, errorcode " + statusCode);
                return;
            }

            // Header lines start after the status line, at the offset ParseStatusLine returned.
            headers = ParseHeaders(statusLine, offset);
            if (headers == null)
                Fail("http request failed, could not parse attributes");
        }
    }
}
