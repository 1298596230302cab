namespace AdLoading
{
	// Where a connection is.
	public enum ConnectionState
	{
		DISCONNECTED,
		CONNECTING,
		CONNECTED
	}
}
