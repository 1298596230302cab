namespace AdLoading
{
	// The transport under a protocol: opened on a host, sends blocks of bytes, hands back what arrives, and posts
	// the protocol's events to the state that owns it.
	public abstract class Connection
	{
		private readonly State owner;

		protected Connection(State owner)
		{
			this.owner = owner;
		}

		public State A()
		{
			return owner;
		}

		public abstract ConnectionState a();

		public abstract void A(string host, int port, string user, string password);

		public abstract void A(byte[] data);

		// false once sending or receiving failed
		public abstract bool Update();

		// the next received block, or null
		public abstract byte[] b();

		// disconnects (the game quits)
		public abstract void B();

		public abstract void C();

		// forgets a failure, before the protocol sends again
		public abstract void c();
	}
}
