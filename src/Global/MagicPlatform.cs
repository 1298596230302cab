/// <summary>
/// Platform families and Unity build targets, as plain enums.
/// </summary>
public enum MagicPlatform
{
	DESKTOP,
	MOBILE,
	WEBPLAYER
}

public enum MagicBuildTarget
{
	StandaloneWindows,
	StandaloneOSX,
	StandaloneLinux,
	WebPlayerStreamed,
	Android,
	iPhone
}
