/*
 * Speaks a line-based text protocol over a Connection and, while login is required, wraps each
 * queued request with a session command. Enqueue only appends to sendQueue. Update polls the
 * connection and feeds received bytes to ProcessResponse; while CONNECTED it sends the head of the
 * queue through the hidden IsConnected, so at most one request is in flight in currentRequest.
 * Outgoing requests are encoded as escaped key=value lines plus a hex digest line, and each reply
 * line is matched to the command at the same index. Login runs in phases: Open sends loginRequest
 * and enters CONNECTING, a reply carrying ERROR_NEWSESSIONID stores the session id and resends in
 * CONNECTING2, and the first error-free reply after that reaches CONNECTED.
 */
using System;
using System.Collections.Generic;
using System.Text;
using AppCore;
using Audio;

namespace AdLoading
{
    using Command = NetworkCommand;

    public class GhostserverProtocol : ProtocolBase
    {
        public string ClientPlatform;
        public string ClientName;
        public string ClientDevice;
        public string ClientDeviceId;
        public string ClientVersion;
        public int SocialNetworkType;
        public string SocialName;
        public string SocialId;
        public string ClientLanguage;
        /// <summary>
        /// The request that was sent and is awaiting its reply. It stays set until ProcessResponse
        /// completes it, so the queue drains one request at a time.
        /// </summary>
        private Request currentRequest;
        /// <summary>
        /// Stamped into every SessionCommand that CreateCommand builds. It is reset to 1 on login
        /// and on a new session id, and incremented once per prepared request.
        /// </summary>
        protected int commandCounter;
        /// <summary>
        /// Holds the first-phase login request; ProcessResponse and SetCommandError target it
        /// instead of currentRequest while state is CONNECTING.
        /// </summary>
        private Request loginRequest;
        /// <summary>
        /// Zero means no session yet; the hidden Name method tests exactly this.
        /// </summary>
        private int sessionId;
        /// <summary>
        /// First in, first out: IsConnected takes index 0 and removes it only after sending.
        /// </summary>
        private List<Request> sendQueue = new List<Request>();

        public GhostserverProtocol(Connection networkConnection, string hostname, int port) : base(networkConnection, hostname, port)
        {
        }

        public override void Initialize()
        {
        }

        public override void Close()
        {
            GameLog.Log(LogCat.NETWORK, "ProtocolGhostserver.Close()");
            Connection.Close();
            state = ProtocolState.IDLE;
        }

        public override void ProcessResponse(byte[] buffer)
        {
            // Null or empty reads are ignored; Update relies on this because it calls here even
            // when Receive returns nothing.
            if (buffer == null || buffer.Length == 0) return;
            var request = currentRequest;
            // During the first login phase the reply belongs to loginRequest, not to whatever
            // currentRequest holds.
            if (state == ProtocolState.CONNECTING) request = loginRequest;
            if (request == null)
            {
                GameLog.LogWarning(LogCat.NETWORK, "error, no active/open request");
                return;
            }

            var s = string.Empty;
            try
            {
                s = Encoding.UTF8.GetString(buffer);
            }
            catch (Exception ex)
            {
                GameLog.LogWarning(LogCat.NETWORK, "Network: could not parse utf8 response, " + ex.Message);
                currentRequest.SetError(Request.Error.ERROR_PROTOCOL);
            }

            GameLog.Log(LogCat.NETWORK, "network receive: " + s);

            // If decoding threw, s is still empty and the reply is dropped here.
            if (s.Length == 0) return;

            // Parses line by line into the request's commands, marking the request with a protocol
            // or command error on the first problem.
            ProcessResponseLines(s, request);

            switch (request.GetError())
            {
                case Request.Error.ERROR_PROTOCOL:
                case Request.Error.ERROR_STOPPED:
                    // Protocol or stop errors end the session: channels for this connection are
                    // removed and an AuthEvent without retry is posted.
                    state = ProtocolState.IDLE;
                    State.GetState<ChannelManager>().RemoveChannelsOf(Connection);
                    Connection.GetOwner().PostEvent(new AuthEvent(false), true, true);
                    break;
                case Request.Error.ERROR_COMMAND:
                    // A reply with ERROR_NEWSESSIONID carries the new session id in field 0 of the
                    // request's error command, and the counter restarts at 1 for it.
                    if (request.GetErrorCode() == Command.ErrorCodes.ERROR_NEWSESSIONID)
                    {
                        commandCounter = 1;

                        request.GetErrorCommand().GetField(0, out sessionId);
                        // Name here is the hidden override; it is false when field 0 yielded a
                        // session id of zero.
                        if (!Name())
                        {
                            GameLog.LogWarning(LogCat.NETWORK, "Network error: could not get session id");
                            request.SetError(Request.Error.ERROR_PROTOCOL);
                            state = ProtocolState.IDLE;
                            if (needsLogin)
                            {
                                State.GetState<ChannelManager>().RemoveChannelsOf(Connection);
                                // AuthEvent(true) marks this failure as retryable for the owner,
                                // unlike the protocol-error branch above.
                                Connection.GetOwner().PostEvent(new AuthEvent(true), true, true);
                            }
                        }
                        else
                        {
                            GameLog.Log(LogCat.NETWORK, "Network: authorize successful, got sessionid");
                            if (needsLogin)
                            {
                                // Entering CONNECTING2 makes later replies go to currentRequest,
                                // and the queue is emptied so nothing queued before the new
                                // session is sent.
                                state = ProtocolState.CONNECTING2;
                                if (sendQueue.Count > 0)
                                    GameLog.LogWarning(LogCat.NETWORK, "Network, error: send queue not empty on connect");
                                sendQueue.Clear();

                                // With nothing pending, an empty request is created so that
                                // PrepareRequest yields one holding only the session command,
                                // which is sent at once. Returning here skips the completion step
                                // below, so the request stays in flight for the second reply.
                                if (currentRequest == null)
                                {
                                    currentRequest = new Request();
                                    GetConnection();
                                    return;
                                }
                            }

                            // A pending request is re-prepared with the new session id and resent;
                            // the early return likewise keeps it in flight.
                            if (currentRequest != null)
                            {
                                GameLog.Log(LogCat.NETWORK, "resending request for second login phase");
                                GetConnection();
                                return;
                            }
                        }
                    }
                    else if (request.GetErrorIndex() == 0) Connection.GetOwner().PostEvent(new CommandErrorEvent(request.GetErrorCode(), request.GetErrorMessage()), true, true);

                    break;
            }

            // Successful SessionCommands in the reply update Nickname, SocialId and the social
            // fields, even when another command failed.
            CopySessionInfo(request);


            // The first error-free reply in CONNECTING2 completes login. Example: Open sends
            // loginRequest; a reply with ERROR_NEWSESSIONID and id 42 moves to CONNECTING2 and
            // triggers a resend; the reply to that resend has error code 0 and reaches this
            // branch, which posts ConnectedEvent.
            if (state == ProtocolState.CONNECTING2 && request.GetError() == Request.Error.ERROR_NONE)
            {
                GameLog.Log(LogCat.NETWORK, "got response to second authorize, setting username.");
                state = ProtocolState.CONNECTED;
                Connection.GetOwner().PostEvent(new ConnectedEvent(), true, true);
            }

            if (currentRequest != null)
            {
                // The error is cleared before Complete, so whatever Complete does sees no error
                // left from this exchange.
                currentRequest.ClearError();
                currentRequest.Complete();
            }
            // Clearing both slots lets the next Update send the head of the queue.
            currentRequest = null;
            loginRequest = null;
        }

        public override void Open(bool reconnect)
        {
            // Opening from a non-idle state is only logged; the open proceeds anyway.
            if (state != ProtocolState.IDLE)
                GameLog.Error("ProtocolGhostserver:Open: state is not idle");

            // Uses the base Name and Id, which hold the hostname and port given to the
            // constructor.
            Connection.Open(base.Name(), base.Id(), null, null);
            // reconnect decides whether a login exchange is needed; false goes straight to
            // CONNECTED and later requests carry no session command.
            needsLogin = reconnect;
            if (needsLogin)
            {
                loginRequest = new Request();
                // A full session command with code 0, meaning no session id; the counter is reset
                // to 1 only after the command is built.
                SessionCommand command = CreateCommand(true, 0);
                commandCounter = 1;
                loginRequest.AddCommand(command);
                var str = EncodeRequest(loginRequest);
                var buffer = Encoding.UTF8.GetBytes(str);
                Connection.Send(buffer);
                state = ProtocolState.CONNECTING;
            }
            else
            {
                state = ProtocolState.CONNECTED;
            }
        }

        public override void Retry()
        {
            // Only Update sets RETRYABLE, on a lost connection, so only that case allows a retry.
            if (state != ProtocolState.RETRYABLE)
            {
                GameLog.LogWarning(LogCat.NETWORK, "called retry, but not in RETRYABLE state");
                return;
            }
            if (currentRequest != null)
            {
                GameLog.Log(LogCat.NETWORK, "retrying last request");
                state = ProtocolState.CONNECTED;
                // The connection's error is cleared first, then the hidden GetConnection
                // re-prepares and resends currentRequest. PrepareRequest drops the old
                // SessionCommand, so the resend carries exactly one fresh one.
                base.GetConnection().ClearError();
                GetConnection();
            }
            else
            {
                GameLog.LogWarning(LogCat.NETWORK, "retrying last request: ERROR");
            }
        }

        public override void Enqueue(Request req)
        {
            sendQueue.Add(req);
        }

        public override void Update()
        {
            // A true result from the connection's Update means it is healthy; Receive may still
            // return nothing.
            if (base.GetConnection().Update())
            {
                var buffer = base.GetConnection().Receive();
                if (buffer != null && buffer.Length > 0)
                    GameLog.Log(LogCat.NETWORK, "update, received " + buffer.Length + " bytes");
                ProcessResponse(buffer);
            }
            else if (state != ProtocolState.RETRYABLE)
            {
                // On failure the pending request is marked ERROR_CONNECTION and
                // ConnectionErrorEvent is posted once, because the RETRYABLE state blocks this
                // branch until Retry resets it.
                if (currentRequest != null)
                {
                    GameLog.Log(LogCat.NETWORK, "setting connection error");
                    currentRequest.SetError(Request.Error.ERROR_CONNECTION);
                }
                state = ProtocolState.RETRYABLE;
                GameLog.Log(LogCat.NETWORK, "sending networkeventconnectionerror");
                Connection.GetOwner().PostEvent(new ConnectionErrorEvent(), true, true);
            }
            // Queued requests are only sent while CONNECTED; the hidden IsConnected here sends
            // rather than tests.
            if (state == ProtocolState.CONNECTED)
                IsConnected();
        }

        /// <summary>
        /// Merges further commands to a request
        /// </summary>
        /// <param name="req"></param>
        /// <returns></returns>
        protected Request PrepareRequest(Request req)
        {
            if (req == null)
                req = new Request();
            req.ClearError();

            // With login required, a new request is built whose first command is a session
            // command, full while no session id exists and short once one does, followed by the
            // caller's non-session commands. Example: [old SessionCommand, X] becomes [new
            // SessionCommand, X], so repeated preparation never stacks session commands.
            if (needsLogin)
            {
                var r = new Request();
                r.AddCommand(CreateCommand(!Name(), sessionId));

                if (req.GetCommandCount() > 0)
                {
                    GameLog.Log(LogCat.NETWORK, "adding " + req.GetCommandCount() + " commands to session request");

                    for (var i = 0; i < req.GetCommandCount(); i++)
                    {
                        GameLog.Log(LogCat.NETWORK, "command: " + req.GetCommand(i).GetName());
                        if (!(req.GetCommand(i) is SessionCommand))
                            r.AddCommand(req.GetCommand(i));
                    }
                }

                // The counter advances once per prepared request, after CreateCommand has read it,
                // so the next session command carries the next number.
                commandCounter++;
                return r;
            }

            commandCounter++;
            return req;
        }

        /// <summary>
        /// parses the responseString and writes the data into the given object
        /// </summary>
        /// <param name="responseString"></param>
        /// <param name="response">a command object with preloaded commandname buffer and buffer and calleraction</param>
        /// <returns></returns>
        protected bool ParseResponseLine(string responseString, Command response)
        {
            // The reply format is name;errorcode;values. Values arrive escaped, so a literal
            // semicolon comes as \59 and does not split here.
            var columns = responseString.Split(';');
            if (columns.Length < 2)
            {
                GameLog.LogWarning(LogCat.NETWORK, "Network: Response command has not enough columns");
                SetCommandError(response, Command.ErrorCodes.ERROR_WRONGARGUMENTS);
                return false;
            }

            // Stored before the name check, so a mismatching reply still records what the server
            // sent.
            response.SetField("commandname", columns[0]);

            if (!response.GetName().Equals(columns[0]))
            {
                GameLog.LogWarning(LogCat.NETWORK, "Network: Response command name and request command name do not match");
                SetCommandError(response, Command.ErrorCodes.ERROR_WRONGCOMMAND);
                return false;
            }

            response.SetField("errorcode", columns[1]);
            var error = false;

            // Any value other than "0" after trimming is an error code. It must parse as an
            // integer and be followed by a message column, or the reply counts as wrong arguments.
            if (columns[1].Trim() != "0")
            {
                error = true;
                int code;
                if (!int.TryParse(columns[1].Trim(), out code))
                {
                    GameLog.LogWarning(LogCat.NETWORK, "Network: response has invalid format, errorcode not int");
                    SetCommandError(response, Command.ErrorCodes.ERROR_WRONGARGUMENTS);
                    return false;
                }

                if (columns.Length < 3)
                {
                    GameLog.LogWarning(LogCat.NETWORK, "Network: response has invalid format, missing error message");
                    SetCommandError(response, Command.ErrorCodes.ERROR_WRONGARGUMENTS);
                    return false;
                }

                SetCommandError(response, (Command.ErrorCodes)code);
                response.SetErrorMessage(Unescape(columns[2]));
            }

            // Example: "getInfo;0;abc;def" stores fields 0=abc and 1=def. "getInfo;7;msg;url" sets
            // error code 7 and message msg, and stores errormessage=msg and errorurl=url instead
            // of 0 and 1.
            for (var i = 0; i < columns.Length - 2; i++)
            {
                var key = i.ToString();
                if (error)
                {
                    if (i == 0) key = "errormessage";
                    else if (i == 1) key = "errorurl";
                }
                response.SetField(key, Unescape(columns[i + 2]));
            }

            // Only fully parsed lines reach CompleteReply; every failure path above returns first.
            response.CompleteReply();
            return true;
        }

        public void ProcessResponseLines(string responseString, Request request)
        {
            // Every reply line ends in '\n', so splitting leaves one empty trailing element. With
            // two commands sent, "a;0\nb;0\n" yields three elements.
            var lines = responseString.Split('\n');

            if (lines.Length > request.GetCommandCount() + 1)
            {
                GameLog.Error("got more response lines than commands sent: " + responseString);
                request.SetError(Request.Error.ERROR_PROTOCOL);
                return;
            }

            // A nonempty last element means the reply did not end in a newline.
            if (lines[lines.Length - 1].Length > 0)
            {
                GameLog.Error("network response: last line is not empty" + responseString);
                request.SetError(Request.Error.ERROR_PROTOCOL);
                return;
            }

            // Line i is matched to command i by position; empty lines are skipped, and fewer lines
            // than commands pass without error.
            for (var i = 0; i < lines.Length; i++)
            {
                if (lines[i].Length == 0)
                    continue; // last line
                ParseResponseLine(lines[i], request.GetCommand(i));
            }
        }

        /// <summary>
        /// Hides the base SendCommand, which enqueues; this one only formats. Example: command x
        /// with parameter a set to "1=2" gives "command=x&amp;a=1\612".
        /// </summary>
        protected new string SendCommand(Command command)
        {
            var str = "command=" + command.GetName();
            for (var i = 0; i < command.GetParameterNames().Count; i++)
            {
                str += "&";
                str += Escape(command.GetParameterNames()[i]) + "=" + Escape(command.GetParameters()[i]);
            }
            return str;
        }

        /// <summary>
        /// The output is the command lines joined by '\n', then '\n' and the hex digest. The digest
        /// covers the commands concatenated with no separators, so it is computed from
        /// encodedString rather than l.
        /// </summary>
        protected string EncodeRequest(Request request)
        {
            var l = string.Empty;
            var encodedString = string.Empty;
            int i;
            for (i = 0; i < request.GetCommandCount(); i++)
            {
                l += SendCommand(request.GetCommand(i));
                encodedString += SendCommand(request.GetCommand(i));
                if (i != (request.GetCommandCount() - 1))
                    l += "\n";
            }

            byte[] crc;
            var cc = Encoding.UTF8.GetBytes(encodedString);
            Compressor.Compute(out crc, cc, cc.Length);
            l += "\n";
            // Each digest byte becomes two lowercase hex digits.
            for (i = 0; i < crc.Length; i++)
                l += crc[i].ToString("x2");

            GameLog.Log(LogCat.NETWORK, "encoded request, length " + l.Length);

            return l;
        }

        /// <summary>
        /// The full form adds the device id, device and platform; the short form sends empty
        /// strings for them. code receives sessionId from PrepareRequest and 0 from Open.
        /// </summary>
        public SessionCommand CreateCommand(bool full, int code)
        {
            if (full)
            {
                return new SessionCommand(ClientName, ClientVersion, Nickname, Password, ClientLanguage, code, commandCounter, ClientDeviceId, ClientDevice, ClientPlatform, SocialId);
            }
            return new SessionCommand(ClientName, ClientVersion, Nickname, Password, ClientLanguage, code, commandCounter, string.Empty, string.Empty, string.Empty, SocialId);
        }

        public void SetCommandError(Command command, Command.ErrorCodes code)
        {
            command.SetErrorCode(code);
            // Errors are charged to loginRequest while CONNECTING and to currentRequest otherwise,
            // matching how ProcessResponse picks the request.
            var request = state == ProtocolState.CONNECTING ? loginRequest : currentRequest;
            if (request != null)
                request.SetError(Request.Error.ERROR_COMMAND);
        }

        protected void CopySessionInfo(Request request)
        {
            for (var i = 0; i < request.GetCommandCount(); i++)
            {
                var command = request.GetCommand(i);
                // Only session commands without an error update the shared identity fields; if
                // there are several, the last one wins.
                if (!(command is SessionCommand)) continue;
                if (command.HasError()) continue;

                var session = command as SessionCommand;
                Nickname = session.Nickname;
                SocialId = session.SocialId;
                SocialNetworkType = session.SocialNetworkType;
                SocialName = session.SocialName;
            }
        }

        /// <summary>
        /// Hides the base Name: inside this class Name() asks whether a session id is held, while
        /// base.Name() still returns the hostname.
        /// </summary>
        public new bool Name()
        {
            return (sessionId != 0);
        }

        public new void Id()
        {

        }

        /// <summary>
        /// Hides the base IsRetryable and, instead of reporting state, replaces loginRequest with
        /// an empty request.
        /// </summary>
        public new void IsRetryable()
        {
            loginRequest = new Request();
        }

        /// <summary>
        /// Hides the base accessor: it prepares currentRequest, adding the session command when
        /// needed, and sends it. PrepareRequest creates an empty request if currentRequest is null.
        /// </summary>
        protected new void GetConnection()
        {
            currentRequest = PrepareRequest(currentRequest);
            var h = EncodeRequest(currentRequest);
            var m = Encoding.UTF8.GetBytes(h);
            Connection.Send(m);
        }

        /// <summary>
        /// Sends the head of sendQueue only when nothing is in flight; that item becomes
        /// currentRequest and is removed from the queue after sending.
        /// </summary>
        protected new void IsConnected()
        {
            if (currentRequest != null)
                return;

            if (sendQueue.Count == 0)
                return;

            currentRequest = PrepareRequest(sendQueue[0]);

            var h = EncodeRequest(currentRequest);
            var m = Encoding.UTF8.GetBytes(h);
            Connection.Send(m);

            sendQueue.RemoveAt(0);
        }

        public enum HttpProtocolErrors
        {
            ERROR_HTTP_OK = 0,
            ERROR_HTTP_NOTAUTHORIZED = 1,
            ERROR_HTTP_NEWSESSIONID = 2,
            ERROR_HTTP_INVALIDVERSION = 3,
            ERROR_HTTP_WRONGNICKNAME = 4,
            ERROR_HTTP_WRONGPASSWORD = 5,
            ERROR_HTTP_ILLEGALTIMESTAMP = 6,
            /// <summary>
            /// Not all required parameters were provided
            /// </summary>
            ERROR_HTTP_WRONGARGUMENTS = 7,
            ERROR_HTTP_INTERNALERROR = 8,
            ERROR_HTTP_EXTERNALERROR = 9,
            ERROR_HTTP_MULTIPLEACCESS = 10,
            ERROR_HTTP_SEASONOVER = 11,
            ERROR_HTTP_INVALIDEDITION = 12,
            ERROR_HTTP_INVALIDCREDIT = 13,
            ERROR_HTTP_NOTOURNAMENT = 14,
            ERROR_HTTP_WRONGCOMMAND = 15,
            ERROR_HTTP_WRONGPACKETHASH = 16,
            ERROR_HTTP_NICK_TAKEN = 47,
            ERROR_HTTP_NICK_SSO = 48
        }
    }
}
