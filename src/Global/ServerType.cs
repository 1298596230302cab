// The kind of a package's server; the project's GsServer picks one.
public enum ServerType
{
	LIVE,
	TEST
}
