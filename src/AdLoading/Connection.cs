namespace AdLoading
{
	// The transport under a protocol: opened on a host, sends blocks of bytes, hands back what arrives, and posts
	// the protocol's events to the state that owns it.
	public abstract class Connection
	{
		/// <summary>
		/// The state that receives the protocol's events. It is fixed at construction.
		/// </summary>
		private readonly State owner;

		protected Connection(State owner)
		{
			this.owner = owner;
		}

		public State GetOwner()
		{
			return owner;
		}

		public abstract ConnectionState GetState();

		public abstract void Open(string host, int port, string user, string password);

		public abstract void Send(byte[] data);

		// false once sending or receiving failed
		public abstract bool Update();

		// the next received block, or null
		public abstract byte[] Receive();

		// disconnects (the game quits)
		public abstract void Disconnect();

		/// <summary>
		/// Close is what the protocol calls when it gives up. Disconnect is what ChannelManager
		/// calls on quit or disable.
		/// </summary>
		public abstract void Close();

		// forgets a failure, before the protocol sends again
		public abstract void ClearError();
	}
}
