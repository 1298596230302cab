namespace AdLoading
{
	// A web request (base of SimpleHttpRequest).
	public abstract class MagicWww
	{
	}
}
