namespace Client
{
	// A part of the profile kept on the server; sent by its lower-case name.
	public enum Property
	{
		APPEARANCE,
		CONTROLS
	}
}
