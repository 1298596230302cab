using System;
using System.Linq;
using System.Collections.Generic;
using System.Text;

namespace AdLoading
{
    using CommandQueue = Request;

    /// <summary>
    /// This class realizes a plaintext network protocol: batches of key-value commands are sent as text lines,
    /// incoming messages are sorted by their first byte.
    /// </summary>
    public class MmxProtocol : ProtocolBase
    {
        // some byte constants for sorting the incoming messages
        private const byte BatchResponse = 0x31;                   // 1 -> batch response message
        /// <summary>
        /// Type bytes 0x31 to 0x33 are the ASCII digits 1 to 3 in front of each message.
        /// </summary>
        private const byte GameStartNotification = 0x32;           // 2 -> start of game notification
        private const byte ShutdownNotification = 0x33;            // 3 -> global shutdown / disconnection notification

        // the pending request = current batch command
        private CommandQueue pendingRequest = null;

        // the batch commands in turn: the first is the pending one until its response came, the others wait for it
        private List<CommandQueue> queuedRequests = new List<CommandQueue>();

        #region Constructor

        /// <summary>
        /// The contructor
        /// </summary>
        /// <param name="connection">the connection which provides the communication interface</param>
        /// <param name="name">the name of this protocol instance</param>
        /// <param name="id">the id of this protocol instance</param>
        public MmxProtocol(Connection connection, string name, int id) : base(connection, name, id)
        {
            // really nothing more to be done
        }

        #endregion

        /// <summary>
        /// Initializes the protocol on its connection.
        /// </summary>
        public override void Initialize()
        {
            // Clears a failure left on the connection so the protocol can send again.
            Connection.ClearError();
        }

        /// <summary>
        /// Called when the network protocol wants to close the connection, for example when the game quit or an error occured.
        /// </summary>
        public override void Close()
        {
            // close the connection
            Connection.Close();
        }

        /// <summary>
        /// This method queues a command request in batch style mode (batch command 1) for the other end.
        /// </summary>
        /// <param name="request">the command to send</param>
        public override void Enqueue(CommandQueue request)
        {
            // add the command to the batch queue, it is sent right now if no request is pending
            queuedRequests.Add(request);
            // Only one batch is in flight at a time. Later ones go out when the pending one's
            // response arrives.
            if (pendingRequest == null)
            {
                SendNextRequest();
            }
        }

        /// <summary>
        /// Called if any message has been arrived.
        /// </summary>
        /// <param name="message">the message, should not be null</param>
        public override void ProcessResponse(byte[] message)
        {
            // An empty message has no type byte and is dropped.
            if (message.Length == 0) { return; }

            // get the response and determine the response-type-byte
            byte type = message[0];
            // cut the remaining bytes
            byte[] content = new byte[message.Length - 1];
            // content is the message without its type byte. For a one-byte message it is empty.
            for (int index = 0; index < content.Length; index++)
            {
                content[index] = message[index + 1];
            }

            // perform things related to what message has been received
            switch (type)
            {
                // A batch response without content returns before the queue is touched, so the
                // pending request stays in flight until Retry or another response.
                case BatchResponse:       // batch command 1: data response
                    // sanity check:
                    if (message.Length == 1) { return; }                          // content of the batch command was missing

                    CommandQueue current = null;
                    // The head of the queue is the pending request while one is in flight, so the
                    // response is matched to it.
                    if (queuedRequests.Count > 0)
                    {
                        current = queuedRequests[0];
                    }

                    // no queued request?
                    if (current == null)
                    {
                        AppCore.GameLog.Log(LogCat.NETWORK, "ProtocolMmx: batch request cancelled", null);        // we cannot print more information here
                    }
                    // error reading the message?
                    else if (!DecodeBatchResponse(content))                     // decode the response bytes to read out the single responses
                    {   // failure in communication
                        // The request is still dropped from the queue below, but without Complete,
                        // so its commands' owners are not told.
                        AppCore.GameLog.LogWarning(LogCat.NETWORK, "ProtocolMmx: batch response hat errors, closing connection", null);
                        Close();
                    }
                    else
                    {
                        // Complete tells the owner of each answered or failed command of its
                        // result.
                        pendingRequest.Complete();                                   // complete the pending request, we got the answer
                    }

                    // remove this command from the batch queue
                    if (queuedRequests.Count > 0)
                    {
                        // The head is removed whatever the outcome, so a failed batch is not
                        // resent from here.
                        queuedRequests.RemoveAt(0);
                    }
                    pendingRequest = null;                                    // and send the next one
                    SendNextRequest();

                    break;
                case GameStartNotification:                // server: start of game notification
                    FormResponse response = DecodeNotification(content);        // read out contents of the message
                    if (response != null)                                        // message was ok
                    {
                        // The game start fields are posted to the connection's owner as a
                        // DataEvent.
                        Connection.GetOwner().PostEvent(new DataEvent(response), true, true);   // pass message on, game is starting...
                    }

                    break;
                case ShutdownNotification:             // server: global shutdown
                    // Only an event is posted here; the connection is left open for the owner to
                    // handle.
                    Connection.GetOwner().PostEvent(new ConnectionErrorEvent(), true, true);    // notify, connection will be closed
                    break;
                default:                                                    // the response is not understood
                    AppCore.GameLog.Error("ProtocolMMX: an undefined response value was received");
                    break;
            }
        }

        /// <summary>
        /// Opens the connection.
        /// </summary>
        /// <param name="needsLogin">true if a login is needed</param>
        public override void Open(bool needsLogin)
        {
            this.needsLogin = needsLogin;
            // The protocol's name is passed as the host and its id as the port. With
            // HttpConnection the name becomes the URL.
            Connection.Open(Name(), Id(), null, null);
        }

        /// <summary>
        /// Sends the pending request once more.
        /// </summary>
        public override void Retry()
        {
            // Resends the same batch, encoded afresh. Does nothing when no batch is pending.
            if (pendingRequest != null)
            {
                byte[] data = EncodeRequest(pendingRequest);
                Connection.Send(data);
            }
        }

        /// <summary>
        /// Method which manages the connection and hands the received messages to the protocol.
        /// </summary>
        public override void Update()
        {
            // Polling the connection first lets a reply that has just finished be received in this
            // same update.
            GetConnection().Update();

            // read out received messages and input them in the protocol
            byte[] message = GetConnection().Receive();
            // Drains every block already received, so several responses can be handled in one
            // update.
            while (message != null)
            {
                ProcessResponse(message);
                message = GetConnection().Receive();
            }
        }

        /// <summary>
        /// This method returns the state of a high level state machine. See the ProtocolState-enum for further information.
        /// </summary>
        /// <returns>A ProtocolState value</returns>
        public override ProtocolState GetState()
        {
            switch (Connection.GetState())
            {
                case ConnectionState.DISCONNECTED:  // the connection is idle, this implies a disconnect
                    return ProtocolState.IDLE;
                case ConnectionState.CONNECTING:
                    return ProtocolState.CONNECTING;
                case ConnectionState.CONNECTED:
                    return ProtocolState.CONNECTED;
                default:
                    return ProtocolState.IDLE;       // unknown state: should be not reachable
            }
        }

        /// <summary>
        /// Encodes all key-value pairs of a command into one string.
        /// </summary>
        /// <param name="command">the command to encode</param>
        protected string SendCommand(NetworkCommand command)
        {
            // Only the parameters are written, in the order they were added, e.g. nick and code
            // give nick=...&code=... with no trailing divider.
            string text = string.Empty;
            for (int i = 0; i < command.GetParameterNames().Count; i++)  // encode the current commands value by value
            {
                text += Escape(command.GetParameterNames()[i]) + '=' + Escape(command.GetParameters()[i]);
                if (i != command.GetParameterNames().Count - 1)       // not the last pair, so insert a divider
                {
                    text += '&';             // thus &-symbol as divider, cannot interfere with key-value-pairs
                }
            }
            return text;
        }

        /// <summary>
        /// Internal method which takes a string in MMX network protocol format and
        /// reads out all listed key-value pairs into the given command.
        /// </summary>
        /// <param name="command">the command where all read out values will be written in</param>
        /// <param name="data">the string in MMX network protocol format</param>
        /// <returns>true on sucess, false if a pair could not be decoded</returns>
        private bool DecodeInto(NetworkCommand command, string data)
        {
            // Each pair must hold exactly one '='. A value containing '=', or an empty line, fails
            // the whole response.
            string[] pairs = data.Split('&');
            foreach (string pair in pairs)
            {
                string[] parts = pair.Split('=');
                if (parts.Length != 2)
                {
                    AppCore.GameLog.LogWarning(LogCat.NETWORK, "ProtocolMmx: could not decode response " + pair, null);
                    return false;
                }
                // Fields set before a failing pair stay on the command.
                command.SetField(parts[0], parts[1]);
            }
            // CompleteReply runs only after every pair has parsed.
            command.CompleteReply();                    // all pairs read: the command takes its values

            return true;
        }

        /// <summary>
        /// decodes a batch command response byte string and writes the single responses into the pending request
        /// </summary>
        /// <param name="data">the message from the server</param>
        /// <returns>true on success</returns>
        private bool DecodeBatchResponse(byte[] data)
        {
            string text;
            try
            {
                text = Encoding.UTF8.GetString(data);
            }
            catch (Exception exception)
            {
                AppCore.GameLog.LogWarning(LogCat.NETWORK, "Network: could not parse utf8 response, " + exception.Message, null);
                pendingRequest.SetError(CommandQueue.Error.ERROR_PROTOCOL);
                return false;
            }
            // split the command block in command1\ncommand2\n ....
            string[] lines = text.Split('\n');

            if (lines.Length > pendingRequest.GetCommandCount())      // got more response commands than send
            {
                AppCore.GameLog.LogWarning(LogCat.NETWORK, "ProtocolMmx: got more response lines than commands sent", null);
                return false;
            }
            if (lines.Length < pendingRequest.GetCommandCount())   // not all command resposes have been covered
            {
                AppCore.GameLog.LogWarning(LogCat.NETWORK, "ProtocolMmx: not all commands have been answered", null);
                return false;
            }
            // get out all single responses and write their contents to their individual commands
            for (int index = 0; index < pendingRequest.GetCommandCount(); index++)
            {
                // A null slot keeps its line position, but that line is not parsed.
                if (pendingRequest.GetCommand(index) == null)   // no command to take the response data, so just continue
                {
                    continue;
                }
                if (!DecodeInto(pendingRequest.GetCommand(index), lines[index]))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// decodes a start game message byte string and returns the result, might return null
        /// </summary>
        /// <param name="data">the message from the server</param>
        /// <returns>the result (or null)</returns>
        private FormResponse DecodeNotification(byte[] data)
        {
            string text;
            try
            {
                text = Encoding.UTF8.GetString(data);
            }
            catch (Exception exception)
            {
                AppCore.GameLog.LogWarning(LogCat.NETWORK, "Network: could not parse utf8 response, " + exception.Message, null);
                pendingRequest.SetError(CommandQueue.Error.ERROR_PROTOCOL);
                return null;
            }
            // split the command block in command1\ncommand2 ....
            string[] lines = text.Split('\n');

            FormResponse response = new FormResponse();
            // Only the first line is read. The response is returned whether or not every pair
            // decoded.
            DecodeInto(response, lines[0]);

            return response;
        }

        /// <summary>
        /// This method encodes a batch of commands into a byte array which can be sent
        /// </summary>
        /// <param name="request">the commands to send, will not be changed after that</param>
        /// <returns>byte array containing a serialized version ready to send to the other end</returns>
        private byte[] EncodeRequest(CommandQueue request)
        {
            // Commands are joined by LF with none after the last, matching the line split in
            // DecodeBatchResponse.
            string text = string.Empty;
            for (int i = 0; i < request.GetCommandCount(); i++)  // encode all contained commands
            {
                text += SendCommand(request.GetCommand(i));
                if (i != request.GetCommandCount() - 1)     // not the last command, so insert the batch command divider
                {
                    text += '\n';          // thus the LF-character
                }
            }

            byte[] data = Encoding.UTF8.GetBytes(text);

            return data;
        }

        /// <summary>
        /// gets the next command from the queue (if any) and sends it
        /// </summary>
        private void SendNextRequest()
        {
            // Prevents a second send while a response is still outstanding.
            if (pendingRequest != null)      // prevent multiple executions
            {
                return;
            }
            if (queuedRequests.Count == 0)
            {
                return;
            }
            // The request stays at the head of the queue while pending. The batch-response branch
            // removes it.
            pendingRequest = queuedRequests[0];
            byte[] data = EncodeRequest(pendingRequest);
            Connection.Send(data);
        }
    }
}
