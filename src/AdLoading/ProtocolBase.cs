/*
 * Base for protocols bound to one Connection. It holds the credentials, login flag and state,
 * registers itself with the ChannelManager on construction, and provides the escaping used by text
 * protocols. Subclasses implement the lifecycle, and all the state queries go through the virtual
 * GetState.
 */
using System;
using UnityEngine;
using AppCore;
using Audio;


namespace AdLoading
{
    using Command = NetworkCommand;

    public abstract class ProtocolBase
    {
        public string Nickname;
        public string Password;
        protected Connection Connection;
        /// <summary>
        /// True by default; GhostserverProtocol.Open overwrites it with its reconnect argument.
        /// </summary>
        protected bool needsLogin;
        protected ProtocolState state;
        private string name;
        private int id;

        public abstract void Initialize();
        public abstract void Close();
        public abstract void ProcessResponse(byte[] buffer);
        public abstract void Open(bool reconnect);

        public abstract void Retry();

        public abstract void Enqueue(Request req);


        public abstract void Update();

        protected ProtocolBase(Connection networkConnection, string hostname, int port)
        {
            // The hostname and port are kept as name and id.
            SetName(hostname);
            SetId(port);

            Connection = networkConnection;
            needsLogin = true;

            state = ProtocolState.IDLE;

            // Registration happens inside the base constructor, before the subclass constructor
            // body runs.
            State.GetState<ChannelManager>().AddChannel(this);
        }

        public string Name()
        {
            return name;
        }

        private void SetName(string value)
        {
            name = value;
        }

        public int Id()
        {
            return id;
        }

        private void SetId(int n)
        {
            id = n;
        }

        public bool IsRetryable()
        {
            return state == ProtocolState.RETRYABLE;
        }

        /// <summary>
        /// unescapes PHP control chars
        /// </summary>
        /// <param name="text">The string.</param>
        public string Unescape(string text)
        {
            text = text.Replace("\\61", "=");
            text = text.Replace("\\38", "&");
            text = text.Replace("\\10", "\n");
            text = text.Replace("\\59", ";");
            // \92 is replaced last so it cannot create a new sequence. Example: "\9261", the
            // escaped form of the text "\61", matches none of the earlier patterns and then
            // becomes "\61".
            text = text.Replace("\\92", "\\");
            return text;
        }

        public string Escape(string text)
        {
            // The backslash is escaped first so the backslashes inserted for later characters are
            // not escaped again. Example: "\=" becomes "\92=" and then "\92\61".
            text = text.Replace("\\", "\\92");
            text = text.Replace("=", "\\61");
            text = text.Replace("&", "\\38");
            text = text.Replace("\n", "\\10");
            text = text.Replace(";", "\\59");
            return text;
        }

        public Connection GetConnection()
        {
            return Connection;
        }

        public virtual ProtocolState GetState()
        {
            return state;
        }

        public bool IsConnected()
        {
            return GetState() == ProtocolState.CONNECTED;
        }

        public bool IsConnecting()
        {
            return GetState() == ProtocolState.CONNECTING;
        }

        public bool IsRetryState()
        {
            return GetState() == ProtocolState.RETRYABLE;
        }

        /// <summary>
        /// Wraps a single command in a new request and queues it through the subclass's Enqueue;
        /// nothing is sent here.
        /// </summary>
        public void SendCommand(Command command)
        {
            var request = new Request();
            request.AddCommand(command);
            Enqueue(request);
        }
    }
}
