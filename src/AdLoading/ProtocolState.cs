namespace AdLoading
{
	// Where a protocol is: idle, logging in (two phases), connected, or waiting for a retry after a connection error.
	public enum ProtocolState
	{
		IDLE,
		CONNECTING,
		CONNECTING2,
		CONNECTED,
		RETRYABLE
	}
}
