/*
 * Runs the game server exchange as one HTTP POST per block. Open only records the host as the URL
 * and marks the connection CONNECTED. Send starts a request, Update polls it and stores the reply
 * body or a failure, and Receive hands that body out once.
 */
using AppCore;

namespace AdLoading
{
	// The game server connection of a state: each block sent is one HTTP POST to the server's URL, its reply body
	// the block received.
	public class HttpConnection : Connection
	{
		private string url;
		private ConnectionState state = ConnectionState.DISCONNECTED;
		private SimpleHttpRequest request;
		private byte[] received;
		private bool failed;

		public HttpConnection(State owner) : base(owner)
		{
		}

		public override ConnectionState GetState()
		{
			return state;
		}

		public override void Open(string host, int port, string user, string password)
		{
			url = host;
			state = ConnectionState.CONNECTED;
			failed = false;
			GameLog.Log(LogCat.NETWORK, "connection to game server " + url);
		}

		public override void Send(byte[] data)
		{
			received = null;
			request = new SimpleHttpRequest();
			request.Start(url, data);
		}

		public override bool Update()
		{
			// A failure stays set, so Update keeps returning false until ClearError or Close
			// resets it.
			if (request != null && request.IsDone()) {
				failed = request.Error() != null;
				received = failed ? null : request.ResponseBody();
				request = null;
			}
			return !failed;
		}

		public override byte[] Receive()
		{
			// Receive clears the stored block, so each reply can be taken only once.
			byte[] data = received;
			received = null;
			return data;
		}

		public override void Disconnect()
		{
			Close();
		}

		public override void Close()
		{
			request = null;
			received = null;
			failed = false;
			state = ConnectionState.DISCONNECTED;
		}

		public override void ClearError()
		{
			failed = false;
		}
	}
}
